/*
 * Home screen model of the forestry application, with no input and no result. Its constructor
 * wraps two handlers in SynchronizedCommand. One handler pushes a new options screen. The other
 * builds a controller type identity from the press parameter and pushes the installation selection
 * screen with it as input. Each handler awaits its push, so a press lasts as long as the screen it
 * opened, and the start and finish hooks do nothing.
 */
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial;

/// <summary>
/// Home screen. It opens the options screen, or the installation screen for the controller type
/// whose ColheitaFlorestal code (1 to 4) is the command parameter.
/// </summary>
public class ModeloApresentacaoTelaInicialColheitaFlorestal : PresentationModelBase<Void, Void> {

    private readonly NavigationController navigationController;

    /// <summary>
    /// Create is called on each press, not once here, so every push gets its own presenter.
    /// </summary>
    private readonly Factory <PresenterBase<ModeloApresentacaoOpcoesControladorColheitaFlorestal, Void, Void>> fabricaApresentacaoOpcoesControlador;

    private readonly Factory <PresenterBase<ModeloApresentacaoTelaSelecaoInstalacaoColheitaFlorestal, IdentidadeTipoControlador, Void>> fabricaApresentacaoTelaSelecaoInstalacao;

    public ModeloApresentacaoTelaInicialColheitaFlorestal(
                    NavigationController navigationController,
                    Factory <PresenterBase<ModeloApresentacaoOpcoesControladorColheitaFlorestal, Void, Void>> fabricaApresentacaoOpcoesControlador,
                    Factory <PresenterBase<ModeloApresentacaoTelaSelecaoInstalacaoColheitaFlorestal, IdentidadeTipoControlador, Void>> fabricaApresentacaoTelaSelecaoInstalacao) {

        this.navigationController = navigationController;
        this.fabricaApresentacaoOpcoesControlador = fabricaApresentacaoOpcoesControlador;
        this.fabricaApresentacaoTelaSelecaoInstalacao = fabricaApresentacaoTelaSelecaoInstalacao;

        BtnOpcoes = new SynchronizedCommand(FuncaoBtnOpcoes);BtnInstalacao = new SynchronizedCommand(FuncaoBtnInstalacao);
    }

    /// <summary>
    /// Raises PropertyChanged only when a different command is assigned; Equals also handles a null
    /// old or new value.
    /// </summary>
    public ICommand BtnOpcoes { get => field; set { if(Equals(field, value)) return ; field = value ; OnPropertyChanged(nameof(BtnOpcoes));  } }

    public ICommand BtnInstalacao { get => field; set { if(Equals(field, value)) return ; field = value ; OnPropertyChanged(nameof(BtnInstalacao));  } }

    protected override Task OnRunStarting(Void input) {
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing() {
        return Task.CompletedTask;
    }

    private async Task FuncaoBtnOpcoes() {
        await navigationController.PushAsync(fabricaApresentacaoOpcoesControlador.Create()).WithSync();
    }

    /// <summary>
    /// The parameter is the controller type code, given as a number or its text.
    /// </summary>
    private async Task FuncaoBtnInstalacao(object parametro) {
        // Convert.ToInt32 takes 2 or "2" alike and gives 0 for null; text that is not a number
        // throws before anything is pushed. The type is always placed under the forestry
        // application type.
        IdentidadeTipoControlador identidadeTipoControlador = new(FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, Convert.ToInt32(parametro, CultureInfo.InvariantCulture));
        await navigationController.PushAsync(fabricaApresentacaoTelaSelecaoInstalacao.Create(), identidadeTipoControlador).WithSync();
    }
}
