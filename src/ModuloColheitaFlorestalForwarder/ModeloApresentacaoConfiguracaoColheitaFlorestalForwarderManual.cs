/*
 * Screen model for configuring the manual forwarder application. On run start it delegates the
 * device session to the base class, then pushes the forwarder navigation screen built by a
 * factory. After that push finishes, it invokes the inherited back function. The configuration
 * identity combines the application identity with the fixed value 2.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalForwarder
{
    public class ModeloApresentacaoConfiguracaoColheitaFlorestalForwarderManual : ModeloApresentacaoConfiguracaoColheitaFlorestal
    {
        /// <summary>
        /// The factory is stored rather than a ready presenter, so a presenter is requested through
        /// Create each time a run starts.
        /// </summary>
        private readonly Factory<PresenterBase<ModeloApresentacaoNavegacaoForwarder, ICommand, Void>> fabricaTelaNavegacaoForwarder;
        
        public ModeloApresentacaoConfiguracaoColheitaFlorestalForwarderManual(Bus bus, MessageDialog messageDialog, System.Threading.SynchronizationContext synchronizatonContext, NavigationController navigationController, ModeloAplicacaoControladorColheitaFlorestalForwarderManual forwarderManual, Factory<PresenterBase<ModeloApresentacaoNavegacaoForwarder, ICommand, Void>> fabricaTelaNavegacaoForwarder, MonitorDispositivos monitorDispositivos) : base(bus, messageDialog, synchronizatonContext, navigationController, forwarderManual, monitorDispositivos)
        {
            this.fabricaTelaNavegacaoForwarder = fabricaTelaNavegacaoForwarder;

            // The controller is also passed to the base constructor; this property keeps it typed
            // as the forwarder controller for direct use.
            ModeloAplicacaoControladorColheitaFlorestalForwarderManual = forwarderManual;
        }

        public ModeloAplicacaoControladorColheitaFlorestalForwarderManual ModeloAplicacaoControladorColheitaFlorestalForwarderManual { get; }
        /// <summary>
        /// Evaluated on each access, so a new identity object is created each time; the constant 2
        /// distinguishes it from the feller (3), harvester (1) and skidder (4) screens.
        /// </summary>
        protected override IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo => new IdentidadeConfiguracaoAplicativo(IdentidadeAplicativo, 2);

        protected override Task OnRunStarting(SessaoDoDispositivo input)
        {
            base.OnRunStarting(input);
            // The caller awaits this navigation task, not the base call, so run start ends once
            // navigation and the back step are done.
            return NavegarParaNavegacaoForwarder();
        }
        private async Task NavegarParaNavegacaoForwarder()
        {
            // Two awaits in sequence: the forwarder screen is pushed with ComandoInicializar as
            // input, and FuncaoVoltar starts only when that push task completes.
            await NavigationController.PushAsync(fabricaTelaNavegacaoForwarder.Create(),
                ComandoInicializar).WithSync();
            await FuncaoVoltar().WithSync();
        }
    }
}
