/*
 * Screen model for configuring the manual feller application. When a run starts it lets the base
 * class handle the device session, then pushes the feller navigation screen. Once that push
 * completes, it runs the inherited back function. Its configuration identity pairs the application
 * identity with the fixed value 3.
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

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalFeller
{
    public class ModeloApresentacaoConfiguracaoColheitaFlorestalFellerManual : ModeloApresentacaoConfiguracaoColheitaFlorestal
    {
        /// <summary>
        /// The factory is kept instead of a presenter because Create is called on every run start,
        /// not once at construction.
        /// </summary>
        private readonly Factory<PresenterBase<ModeloApresentacaoNavegacaoFeller, ICommand, Void>> fabricaTelaNavegacaoFeller;

        public ModeloApresentacaoConfiguracaoColheitaFlorestalFellerManual(Bus bus, MessageDialog messageDialog, System.Threading.SynchronizationContext synchronizatonContext, NavigationController navigationController, ModeloAplicacaoControladorColheitaFlorestalFellerManual fellerManual, Factory<PresenterBase<ModeloApresentacaoNavegacaoFeller, ICommand, Void>> fabricaTelaNavegacaoFeller, MonitorDispositivos monitorDispositivos) : base(bus, messageDialog, synchronizatonContext, navigationController, fellerManual, monitorDispositivos)
        {
            this.fabricaTelaNavegacaoFeller = fabricaTelaNavegacaoFeller;

            // The same controller also goes to the base constructor; this property exposes it as
            // its concrete feller type.
            ModeloAplicacaoControladorColheitaFlorestalFellerManual = fellerManual;
        }

        public ModeloAplicacaoControladorColheitaFlorestalFellerManual ModeloAplicacaoControladorColheitaFlorestalFellerManual { get; }
        /// <summary>
        /// Built anew on each read from the inherited IdentidadeAplicativo and the constant 3,
        /// which sets this variant apart from the sibling screens.
        /// </summary>
        protected override IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo => new IdentidadeConfiguracaoAplicativo(IdentidadeAplicativo, 3);

        protected override Task OnRunStarting(SessaoDoDispositivo input)
        {
            base.OnRunStarting(input);
            // Returning the navigation task means the run start completes only after both the push
            // and the back step have finished.
            return NavegarParaNavegacaoFeller();
        }
        
        
        private async Task NavegarParaNavegacaoFeller()
        {
            // ComandoInicializar is passed as the pushed screen's input. FuncaoVoltar is called
            // only after this await, so the back step always follows the push.
            await NavigationController.PushAsync(fabricaTelaNavegacaoFeller.Create(), ComandoInicializar).WithSync();
            await FuncaoVoltar().WithSync();
        }
    }
}
