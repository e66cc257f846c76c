/*
 * Screen model for configuring the manual harvester application. When a run begins, the base class
 * receives the device session, and the harvester navigation screen is then pushed. The inherited
 * back function runs once that push task completes. Its configuration identity joins the
 * application identity with the fixed value 1.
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

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester
{
    public class ModeloApresentacaoConfiguracaoColheitaFlorestalHarvesterManual : ModeloApresentacaoConfiguracaoColheitaFlorestal
    {
        /// <summary>
        /// The factory is held instead of a single presenter because Create is invoked at every run
        /// start.
        /// </summary>
        private readonly Factory<PresenterBase<ModeloApresentacaoNavegacaoHarvester, ICommand, Void>> fabricaTelaNavegacaoHarvester;

        public ModeloApresentacaoConfiguracaoColheitaFlorestalHarvesterManual(Bus bus, MessageDialog messageDialog, System.Threading.SynchronizationContext synchronizatonContext, NavigationController navigationController, ModeloAplicacaoControladorColheitaFlorestalHarvesterManual harvesterManual, Factory<PresenterBase<ModeloApresentacaoNavegacaoHarvester, ICommand, Void>> fabricaTelaNavegacaoHarvester, MonitorDispositivos monitorDispositivos) : base(bus, messageDialog, synchronizatonContext, navigationController, harvesterManual, monitorDispositivos)
        {
            this.fabricaTelaNavegacaoHarvester = fabricaTelaNavegacaoHarvester;

            // The base constructor receives this same controller; the property keeps it available
            // with its harvester-specific type.
            ModeloAplicacaoControladorColheitaFlorestalHarvesterManual = harvesterManual;
        }

        public ModeloAplicacaoControladorColheitaFlorestalHarvesterManual ModeloAplicacaoControladorColheitaFlorestalHarvesterManual { get; }
        /// <summary>
        /// A new identity is produced on each read, combining IdentidadeAplicativo with 1; that
        /// constant is what separates this configuration from the other harvesting variants.
        /// </summary>
        protected override IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo => new IdentidadeConfiguracaoAplicativo(IdentidadeAplicativo, 1);

        protected override Task OnRunStarting(SessaoDoDispositivo input)
        {
            base.OnRunStarting(input);
            // The base handling runs first, and the task returned is the navigation one, so run
            // start finishes only after the push and the back step.
            return NavegarParaNavegacaoHarvester();
        }

        private async Task NavegarParaNavegacaoHarvester()
        {
            // The pushed screen receives ComandoInicializar as its input. FuncaoVoltar is awaited
            // after this line, so the back step cannot start before the push completes.
            await NavigationController.PushAsync(fabricaTelaNavegacaoHarvester.Create(),
                ComandoInicializar).WithSync();
            await FuncaoVoltar().WithSync();
        }
    }
}
