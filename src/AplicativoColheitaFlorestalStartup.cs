using System.Threading.Tasks;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal
{
    /// <summary>
    /// Start-up of the forestry application: the host runs it once its container is built, and it
    /// opens the home screen.
    /// </summary>
    public class AplicativoColheitaFlorestalStartup : IApplicationStartup
    {
        private readonly NavigationController navigationController;
        private readonly Factory<PresenterBase<ModeloApresentacaoTelaInicialColheitaFlorestal, Void, Void>> fabricaTelaInicial;

        public AplicativoColheitaFlorestalStartup(NavigationController navigationController, Factory<PresenterBase<ModeloApresentacaoTelaInicialColheitaFlorestal, Void, Void>> fabricaTelaInicial)
        {
            this.navigationController = navigationController;
            this.fabricaTelaInicial = fabricaTelaInicial;
        }

        /// <summary>
        /// Completes once the home screen is open; the home screen stays open while the application runs.
        /// </summary>
        public Task Start()
        {
            _ = navigationController.PushAsync(fabricaTelaInicial.Create());
            return Task.CompletedTask;
        }
    }
}
