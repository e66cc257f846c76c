/*
 * Defines the shared base for forest-harvesting apps in two generic forms, one with four
 * configuration page types and one with five, and both forms start up in the same way. Each form
 * reports the harvesting application identity and holds a device-application record whose changes
 * raise a property-changed notification. When a run starts, the base startup runs first. The
 * record is then fetched through the bus for the session's device. On success the record is stored
 * and configuration page 0 is initialised. On failure an error dialog is shown and the app
 * navigates back.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Solribex.Dominio.Mensagens;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.DispositivoAplicativos;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal
{
    /// <summary>
    /// Four-page form: its constructor passes the four page factories to the base and fills every
    /// remaining factory parameter of that base with null.
    /// </summary>
    public abstract class AplicativoColheitaFlorestal<TConfig1,
							TConfig2,
							TConfig3,
						TConfig4> : ModeloApresentacaoAplicativo<TConfig1,
							TConfig2,
							TConfig3,
						TConfig4> where TConfig1 : ModeloApresentacaoConfiguracaoColheitaFlorestal
					where TConfig2 : ModeloApresentacaoConfiguracaoColheitaFlorestal
					where TConfig3 : ModeloApresentacaoConfiguracaoColheitaFlorestal
					where TConfig4 : ModeloApresentacaoConfiguracaoColheitaFlorestal
    {

        public override IdentidadeAplicativo IdentidadeAplicativo => FabricaIdentidadeAplicativo.ColheitaFlorestal;

        /// <summary>
        /// Holds the device-application record that backs the public property, with harvesting
        /// parameters as its type argument.
        /// </summary>
        private DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> _dispositivoAplicativo;
        public DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> DispositivoAplicativo
        {
            get => _dispositivoAplicativo;
            private set
            {
                // An assignment that compares equal by == returns early, so re-assigning the
                // current record raises no notification.
                if (DispositivoAplicativo == value) return;
                _dispositivoAplicativo = value;
                OnPropertyChanged(nameof(DispositivoAplicativo));
            }
        }
        /// <summary>
        /// The base takes the synchronization context before the navigation controller, which is
        /// the reverse of this constructor's parameter order.
        /// </summary>
        protected AplicativoColheitaFlorestal(Bus bus, MessageDialog messageDialog, NavigationController navigationController, SynchronizationContext synchronizatonContext, Factory<PresenterBase<TConfig1, SessaoDoDispositivo, Void>> fabrica1, Factory<PresenterBase<TConfig2, SessaoDoDispositivo, Void>> fabrica2, Factory<PresenterBase<TConfig3, SessaoDoDispositivo, Void>> fabrica3, Factory<PresenterBase<TConfig4, SessaoDoDispositivo, Void>> fabrica4) : base(bus, messageDialog, synchronizatonContext, navigationController, fabrica1, fabrica2, fabrica3, fabrica4, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null)
        {
            // Starts with a fresh empty record, so the property has a value before OnRunStarting
            // loads the stored one.
            DispositivoAplicativo = new DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>();
        }

        protected async override Task OnRunStarting(Void input)
        {
            // Base startup is awaited first, and the session identity is read only after it
            // completes.
            await base.OnRunStarting(input).WithSync();

            // The session's device identity is passed as both identifier arguments, and the call
            // returns a result that holds either a record or an error.
            var result = await RepositorioDispositivoAplicativoColheitaFlorestal.ObterOuInicializar(Bus, SessaoDoDispositivo.Identidade.IdentidadeDispositivo, SessaoDoDispositivo.Identidade.IdentidadeDispositivo).WithSync();

            // TryGetValue returns false and gives the error when the lookup failed.
            if (!result.TryGetValue(out var dispositivoAplicativo, out var error))
            {
                await MessageDialog.ShowAsync("Dispositivo Aplicativo Nao Dadastrado", error.ToString(), EventLevel.Error).WithSync();
                // On this path the empty record from the constructor stays in place, and no
                // configuration page is initialised.
                VoltarComBackButtonPress();
            }
            else
            {
                // The loaded record goes through the setter, so bound views are notified before
                // configuration begins.
                DispositivoAplicativo = dispositivoAplicativo;
                // Configuration always starts at index 0, after the record is in place.
                await InicializarConfiguracao(0).WithSync();
            }
        }

    }

    /// <summary>
    /// Base for harvesting apps with five configuration pages, the first being the page with no
    /// machine; it starts as the four-page base does.
    /// </summary>
    public abstract class AplicativoColheitaFlorestal<TConfig0,
                            TConfig1,
                            TConfig2,
                            TConfig3,
                        TConfig4> : ModeloApresentacaoAplicativo<TConfig0,
                            TConfig1,
                            TConfig2,
                            TConfig3,
                        TConfig4> where TConfig0 : ModeloApresentacaoConfiguracaoColheitaFlorestal
                    where TConfig1 : ModeloApresentacaoConfiguracaoColheitaFlorestal
                    where TConfig2 : ModeloApresentacaoConfiguracaoColheitaFlorestal
                    where TConfig3 : ModeloApresentacaoConfiguracaoColheitaFlorestal
                    where TConfig4 : ModeloApresentacaoConfiguracaoColheitaFlorestal
    {

        public override IdentidadeAplicativo IdentidadeAplicativo => FabricaIdentidadeAplicativo.ColheitaFlorestal;

        /// <summary>
        /// Backing field for the five-page form's record, with the same type as in the four-page
        /// form.
        /// </summary>
        private DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> _dispositivoAplicativo;
        public DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> DispositivoAplicativo
        {
            get => _dispositivoAplicativo;
            private set
            {
                // As in the four-page form, assigning an equal record is ignored and no
                // notification is raised.
                if (DispositivoAplicativo == value) return;
                _dispositivoAplicativo = value;
                OnPropertyChanged(nameof(DispositivoAplicativo));
            }
        }

        /// <summary>
        /// All five factories, including the one for page 0, go to the base with no null padding.
        /// </summary>
        protected AplicativoColheitaFlorestal(Bus bus, MessageDialog messageDialog, NavigationController navigationController, SynchronizationContext synchronizatonContext, Factory<PresenterBase<TConfig0, SessaoDoDispositivo, Void>> fabrica0, Factory<PresenterBase<TConfig1, SessaoDoDispositivo, Void>> fabrica1, Factory<PresenterBase<TConfig2, SessaoDoDispositivo, Void>> fabrica2, Factory<PresenterBase<TConfig3, SessaoDoDispositivo, Void>> fabrica3, Factory<PresenterBase<TConfig4, SessaoDoDispositivo, Void>> fabrica4) : base(bus, messageDialog, synchronizatonContext, navigationController, fabrica0, fabrica1, fabrica2, fabrica3, fabrica4)
        {
            // Same empty placeholder as in the four-page form, so the property is never null
            // before startup.
            DispositivoAplicativo = new DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>();
        }

        protected async override Task OnRunStarting(Void input)
        {
            await base.OnRunStarting(input).WithSync();

            // Same lookup as in the four-page form: the device identity is passed twice through
            // the bus.
            var result = await RepositorioDispositivoAplicativoColheitaFlorestal.ObterOuInicializar(Bus, SessaoDoDispositivo.Identidade.IdentidadeDispositivo, SessaoDoDispositivo.Identidade.IdentidadeDispositivo).WithSync();

            if (!result.TryGetValue(out var dispositivoAplicativo, out var error))
            {
                await MessageDialog.ShowAsync("Dispositivo Aplicativo Nao Dadastrado", error.ToString(), EventLevel.Error).WithSync();
                // Navigates back after the error dialog closes, and the placeholder record is left
                // unchanged.
                VoltarComBackButtonPress();
            }
            else
            {
                DispositivoAplicativo = dispositivoAplicativo;
                // In this form, index 0 is the page built by fabrica0.
                await InicializarConfiguracao(0).WithSync();
            }
        }
    }
}
