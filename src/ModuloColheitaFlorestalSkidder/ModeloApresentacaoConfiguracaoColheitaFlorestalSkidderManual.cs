/*
 * Screen model for configuring the manual skidder application. At run start, the base class
 * handles the device session, after which the skidder navigation screen is pushed through its
 * factory. The inherited back function follows once the push task completes. Its configuration
 * identity is the application identity paired with the fixed value 4.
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

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder
{
    public class ModeloApresentacaoConfiguracaoColheitaFlorestalSkidderManual : ModeloApresentacaoConfiguracaoColheitaFlorestal
    {
        /// <summary>
        /// The factory is retained so that Create can be called each time a run starts, rather than
        /// building a presenter once in the constructor.
        /// </summary>
        private readonly Factory<PresenterBase<ModeloApresentacaoNavegacaoSkidder, ICommand, Void>> fabricaTelaNavegacaoSkidder;
        
        public ModeloApresentacaoConfiguracaoColheitaFlorestalSkidderManual(Bus bus, MessageDialog messageDialog, System.Threading.SynchronizationContext synchronizatonContext, NavigationController navigationController, ModeloAplicacaoControladorColheitaFlorestalSkidderManual skidderManual, Factory<PresenterBase<ModeloApresentacaoNavegacaoSkidder, ICommand, Void>> fabricaTelaNavegacaoSkidder, MonitorDispositivos monitorDispositivos) : base(bus, messageDialog, synchronizatonContext, navigationController, skidderManual, monitorDispositivos)
        {
            this.fabricaTelaNavegacaoSkidder = fabricaTelaNavegacaoSkidder;

            // This controller also goes to the base constructor; the property exposes it with its
            // concrete skidder type.
            ModeloAplicacaoControladorColheitaFlorestalSkidderManual = skidderManual;
        }

        public ModeloAplicacaoControladorColheitaFlorestalSkidderManual ModeloAplicacaoControladorColheitaFlorestalSkidderManual { get; }
        /// <summary>
        /// Recreated on every access from IdentidadeAplicativo and the constant 4, which sets it
        /// apart from the 1, 2 and 3 used by the sibling screens.
        /// </summary>
        protected override IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo => new IdentidadeConfiguracaoAplicativo(IdentidadeAplicativo, 4);

        protected override Task OnRunStarting(SessaoDoDispositivo input)
        {
            base.OnRunStarting(input);
            // The task returned here covers the navigation, so run start completes only when the
            // push and the back step have both finished.
            return NavegarParaNavegacaoSkidder();
        }
        private async Task NavegarParaNavegacaoSkidder()
        {
            // ComandoInicializar is sent as the pushed screen's input, and the next await calls
            // FuncaoVoltar only after this push task has completed.
            await NavigationController.PushAsync(fabricaTelaNavegacaoSkidder.Create(),
                ComandoInicializar).WithSync();
            await FuncaoVoltar().WithSync();
        }
    }
}
