/*
 * Backs the harvester configuration screen. It shows the GPS-to-sensor offsets of the current
 * controller and saves the editable PWM values to the stored device record. One handler copies the
 * offsets from Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento, and it is fed
 * both by the PropertyChanged subscription made in the constructor and by OnRunStarting. Saving
 * goes through the bus: the device record is read, its PWM parameters are overwritten from
 * ParametrosEditavel, and the record is written back. ComandoVoltar only pops this screen from the
 * navigation stack.
 */
using System.ComponentModel;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Controladores.Mensagens.ModuloBase.EventosControlador;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.TiposControlador;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester.Configuracao
{
    public class ModeloApresentacaoConfiguracaoHarvester : PresentationModelBase<Void, Void>
    {
        private readonly Bus bus;
        private readonly MessageDialog messageDialog;
        private readonly NavigationController navigationController;
        private ModeloAplicacaoControladorColheitaFlorestalHarvesterManual modeloAplicacaoControladorColheitaFlorestalHarvesterManual;
        private ICommand comandoSalvar;
        private ICommand comandoVoltar;
        /// <summary>
        /// Filled only by the Controlador handler below, from the controller's Deslocamento; the
        /// view reads them through the public properties.
        /// </summary>
        private Metre metreGpsAteOSensorX;
        private Metre metreGpsAteOSensorY;
 
        public ModeloApresentacaoConfiguracaoHarvester(Bus bus,
            MessageDialog messageDialog,
            NavigationController navigationController,
            ModeloAplicacaoControladorColheitaFlorestalHarvesterManual modeloAplicacaoControladorColheitaFlorestalHarvesterManual)
        {
            this.bus = bus;
            this.messageDialog = messageDialog;
            this.navigationController = navigationController;
            // Goes through the setter, so PropertyChanged is raised here. The argument must not be
            // null, because the subscription that follows dereferences it through the property.
            ModeloAplicacaoControladorColheitaFlorestalHarvesterManual = modeloAplicacaoControladorColheitaFlorestalHarvesterManual;
            // Subscribing here keeps the offsets up to date when Controlador changes; a controller
            // already set is copied when the screen opens.
            this.ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.PropertyChanged += this.OnModeloApresentacaoControladorPropertyChanged;

            // Both commands are created once here; nothing else in this class assigns them, though
            // the public setters allow it.
            ComandoSalvar = new SynchronizedCommand(FuncaoSalvar);
            ComandoVoltar = new SynchronizedCommand(FuncaoVoltar);
        }

        public ModeloAplicacaoControladorColheitaFlorestalHarvesterManual ModeloAplicacaoControladorColheitaFlorestalHarvesterManual
        {
            get => this.modeloAplicacaoControladorColheitaFlorestalHarvesterManual;
            set
            {
                // Equals guard: assigning an equal value raises no PropertyChanged, so bound views
                // are not refreshed for nothing.
                if (Equals(this.modeloAplicacaoControladorColheitaFlorestalHarvesterManual, value))
                    return;
                this.modeloAplicacaoControladorColheitaFlorestalHarvesterManual = value;
                OnPropertyChanged(nameof(ModeloAplicacaoControladorColheitaFlorestalHarvesterManual));
            }
        }

        public ICommand ComandoSalvar
        {
            get => this.comandoSalvar;
            set
            {
                if (Equals(this.comandoSalvar, value))
                    return;
                this.comandoSalvar = value;
                OnPropertyChanged(nameof(ComandoSalvar));
            }
        }

        public ICommand ComandoVoltar
        {
            get => this.comandoVoltar;
            set
            {
                if (Equals(this.comandoVoltar, value))
                    return;
                this.comandoVoltar = value;
                OnPropertyChanged(nameof(ComandoVoltar));
            }
        }

        public Metre MetreGpsAteOSensorX
        {
            get => this.metreGpsAteOSensorX;
            set
            {
                // Metre is compared with ==, so copying an unchanged offset from the controller
                // raises no notification.
                if (this.metreGpsAteOSensorX == value)
                    return;
                this.metreGpsAteOSensorX = value;
                OnPropertyChanged(nameof(MetreGpsAteOSensorX));
            }
        }

        public Metre MetreGpsAteOSensorY
        {
            get => this.metreGpsAteOSensorY;
            set
            {
                if (this.metreGpsAteOSensorY == value)
                    return;
                this.metreGpsAteOSensorY = value;
                OnPropertyChanged(nameof(MetreGpsAteOSensorY));
            }
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        protected override Task OnRunStarting(Void input)
        {
            // Builds event arguments naming Controlador so that the handler's name filter lets the
            // call through. The handler ignores the sender, so passing this screen is enough.
            OnModeloApresentacaoControladorPropertyChanged(this, new PropertyChangedEventArgs(nameof(ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador)));
            return Task.CompletedTask;
        }

        private void OnModeloApresentacaoControladorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Controlador changes matter; every other notification from the application model
            // is ignored here.
            if (!(e.PropertyName == nameof(ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador)))
                return;

            // With no controller, the offsets keep whatever values they last held instead of being
            // reset.
            if (ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador == null)
                return;

            // X and Y are copied separately, so each raises its own notification only when its
            // value differs.
            this.MetreGpsAteOSensorX = ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
            this.MetreGpsAteOSensorY = ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
        }

        private async void FuncaoSalvar()
        {
            #region código nova colheita
            // Without both Identidade and Controlador, the save does nothing and shows no message.
            if (ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Identidade != null && ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador != null)
            {
                // The controller type id is taken from IdentidadeTipoControlador.Valor and cast to
                // the forest-harvest controller type the repository call expects.
                var resultado = await RepositorioDispositivoControlandoColheitaFlorestal.Obter(bus, ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Identidade.IdentidadeDispositivo, (IdentidadeTipoControladorColheitaFlorestal)ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.IdentidadeTipoControlador.Valor).NoSync();

                // When the record is not found the save is skipped and the error is shown.
                if(resultado.TryGetValue(out var dispositivoControlando, out var avisos))
                {
                    // Only the four ValorPwm fields are copied onto the fetched record; every
                    // other parameter keeps the value read from storage.
                    dispositivoControlando.Parametros.ValorPwmDireita = ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.ParametrosEditavel.ValorPwmDireita;
                    dispositivoControlando.Parametros.ValorPwmEsquerda = ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.ParametrosEditavel.ValorPwmEsquerda;
                    dispositivoControlando.Parametros.ValorPwmCima = ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.ParametrosEditavel.ValorPwmCima;
                    dispositivoControlando.Parametros.ValorPwmBaixo = ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.ParametrosEditavel.ValorPwmBaixo;

                    // Writes the whole modified record back under the same device identity used
                    // for the read.
                    var avisoAlterado = await RepositorioDispositivoControlandoColheitaFlorestal.Alterar(bus, ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Identidade.IdentidadeDispositivo, dispositivoControlando).NoSync();

                    // Any warning other than Nenhum is treated as fatal: the operator sees it, the
                    // screen finishes, and the process exits with code 1.
                    if (avisoAlterado != AvisosDispositivoControlando.Nenhum)
                    {
                        await messageDialog.ShowAsync(avisoAlterado.ToString(), "Erro Trocando Deslocamento Fechando Aplicacao", EventLevel.Error, MessageDialogResult.Ok).WithSync();
                        await this.Finish(Void.Value).WithSync();
                        Environment.Exit(1);
                    }
                }
                else
                    await messageDialog.ShowAsync(avisos.ToString(), "Erro Lendo Controlador", EventLevel.Error).WithSync();
            }
            
            #endregion
        }

        /// <summary>
        /// Leaves without saving: edits stay in the shared application model and nothing is written
        /// to the device record.
        /// </summary>
        private void FuncaoVoltar()
        {
            navigationController.PopAsync(this);
        }
    }
}
