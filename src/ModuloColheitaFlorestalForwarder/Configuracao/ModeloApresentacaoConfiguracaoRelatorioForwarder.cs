/*
 * Loads the forwarder report's alarm list: the forest-harvesting application-type alarms for the
 * controller model's device are fetched over the bus and added to an observable list. Run start
 * and finish do nothing, so loading happens only when CarregarRelatorio is called. The list is
 * filled only while empty, so later calls keep the first successful result.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo.Consulta;
using Solribex.Presentation.View.UseCase;
using System.Collections.Generic;
using System.Linq;
using Solribex.Maquina.Controladores.ModeloAplicacao;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalForwarder.Configuracao
{
    public class ModeloApresentacaoConfiguracaoRelatorioForwarder : PresentationModelBase<Void, Void>
    {
        // Infraestrutura.
        private readonly Bus bus;

        // Dados do controlador.
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ModeloAplicacaoControladorColheitaFlorestalForwarderManual modeloAplicacaoControlador;

        /// <summary>
        ///     Inicializa com os dados iniciais.
        /// </summary>
        /// <param name="bus">Barramento de comandos.</param>
        /// <param name="modeloAplicacaoControladorColheitaFlorestalForwarderManual">Modelo do Controlador Colheita Florestal Forwarder Manual.</param>
        public ModeloApresentacaoConfiguracaoRelatorioForwarder(
            Bus bus,
            ModeloAplicacaoControladorColheitaFlorestalForwarderManual modeloAplicacaoControladorColheitaFlorestalForwarderManual)
        {
            this.bus = bus;
            ModeloAplicacaoControladorColheitaFlorestalForwarderManual = modeloAplicacaoControladorColheitaFlorestalForwarderManual;
            // Created once and never replaced, so bindings to ListaAlarmes stay valid; its
            // ObservableCollection lets the view see added items.
            ListaAlarmes = new System.Collections.ObjectModel.ObservableCollection<Alarme>();
        }

        public ModeloAplicacaoControladorColheitaFlorestalForwarderManual ModeloAplicacaoControladorColheitaFlorestalForwarderManual
        {
            get => modeloAplicacaoControlador;
            set
            {
                // Reassigning the same controller model raises no notification.
                if (Equals(modeloAplicacaoControlador, value))
                    return;

                modeloAplicacaoControlador = value;
                OnPropertyChanged(nameof(ModeloAplicacaoControladorColheitaFlorestalForwarderManual));
            }
        }

        public IList<Alarme> ListaAlarmes { get; }

        /// <summary>
        ///     Carrega dados do relatório.
        /// </summary>
        public async void CarregarRelatorio()
        {
            // Without an identity there is no device to query, so the report stays empty.
            if (ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Identidade == null)
                return;

            // The method is async void, so callers cannot await the load or observe its
            // exceptions.
            await CarregarTodosAlarmes().WithSync();
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        protected override Task OnRunStarting(Void input)
        {
            return Task.CompletedTask;
        }

        private async Task CarregarTodosAlarmes()
        {
            // Loads only into an empty list; a non-empty list means a previous call already
            // succeeded.
            if (ListaAlarmes != null && ListaAlarmes.Count == 0)
            {
                // Comando
                var comandoObterTodosAlarmes = new ObterTodosAlarmesTipoAplicacao(
                    ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Identidade.IdentidadeDispositivo,
                    FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 0, int.MaxValue);

                var retornoObterTodosAlarmes = await bus.Send(comandoObterTodosAlarmes).WithSync();
                // On failure the warnings are dropped and the list stays empty, so a later call
                // tries again.
                if (!retornoObterTodosAlarmes.TryGetValue(out var alarmes, out var avisos))
                {
                    return;
                }

                // Appends the returned items after copying them to a new list.
                ListaAlarmes.AddRange(alarmes.Itens.ToArray().ToList());
            }
        }
    }
}
