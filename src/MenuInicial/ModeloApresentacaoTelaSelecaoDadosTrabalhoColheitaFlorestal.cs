/*
 * Shows a screen for one controller type and one job, with buttons for alarms, maps and indicators
 * plus a back command. OnRunStarting copies both identities out of the input tuple. Each button
 * handler compares the stored controller type with identities built from ColheitaFlorestal and the
 * numbers 1 to 4. On a match it pushes a new presenter from the matching factory onto the
 * navigation stack. The indicator screens also get the stored job identity as their input, while
 * the alarm and map screens take no input.
 */
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial.Dados;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder.Configuracao;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial;

/// <summary>
/// The input is a pair of controller type and job identity. The output is Void, so this screen
/// hands no result back to the screen that pushed it.
/// </summary>
public class ModeloApresentacaoTelaSelecaoDadosTrabalhoColheitaFlorestal : PresentationModelBase<Tuple<IdentidadeTipoControlador, IdentidadeTrabalho>, Void> {

    /// <summary>
    /// This controller handles every push these buttons make and the pop that the back command
    /// makes.
    /// </summary>
    private readonly NavigationController navigationController;

    /// <summary>
    /// The class holds factories instead of presenters, so each button click builds a fresh
    /// presenter. The two report factories take an IdentidadeTrabalho as presenter input, and the
    /// alarm and map factories take Void.
    /// </summary>
    private readonly Factory<PresenterBase<ModeloApresentacaoAlarmes, Void, Void>> fabricaApresentacaoAlarmes;
    private readonly Factory<PresenterBase<ModeloApresentacaoConfiguracaoMapaHarvester, Void, Void>> fabricaApresentacaoMapaHarvester;
    private readonly Factory<PresenterBase<ModeloApresentacaoConfiguracaoMapaSkidder, Void, Void>> fabricaApresentacaoMapaSkidder;
    private readonly Factory<PresenterBase<ModuloColheitaFlorestalHarvester.Dados.ModeloApresentacaoRelatorio, IdentidadeTrabalho, Void>> fabricaApresentacaoRelatorioHarvester;
    private readonly Factory<PresenterBase<Dados.ModeloApresentacaoRelatorio, IdentidadeTrabalho, Void>> fabricaApresentacaoRelatorio;

    /// <summary>
    /// These two fields hold the values the handlers read. Until OnRunStarting runs, they hold the
    /// default-constructed identities set in the constructor.
    /// </summary>
    private IdentidadeTipoControlador identidadeTipoControlador;
    private IdentidadeTrabalho identidadeTrabalho;

    public ModeloApresentacaoTelaSelecaoDadosTrabalhoColheitaFlorestal(NavigationController navigationController,
                    Factory<PresenterBase<ModeloApresentacaoAlarmes, Void, Void>> fabricaApresentacaoAlarmes,
                    Factory<PresenterBase<ModeloApresentacaoConfiguracaoMapaHarvester, Void, Void>> fabricaApresentacaoMapaHarvester,
                    Factory<PresenterBase<ModeloApresentacaoConfiguracaoMapaSkidder, Void, Void>> fabricaApresentacaoMapaSkidder,
                    Factory<PresenterBase<ModuloColheitaFlorestalHarvester.Dados.ModeloApresentacaoRelatorio, IdentidadeTrabalho, Void>> fabricaApresentacaoRelatorioHarvester,
                    Factory<PresenterBase<Dados.ModeloApresentacaoRelatorio, IdentidadeTrabalho, Void>> fabricaApresentacaoRelatorio) {

        this.navigationController = navigationController;
        this.fabricaApresentacaoAlarmes = fabricaApresentacaoAlarmes;
        this.fabricaApresentacaoMapaHarvester = fabricaApresentacaoMapaHarvester;
        this.fabricaApresentacaoMapaSkidder = fabricaApresentacaoMapaSkidder;
        this.fabricaApresentacaoRelatorioHarvester = fabricaApresentacaoRelatorioHarvester;
        this.fabricaApresentacaoRelatorio = fabricaApresentacaoRelatorio;

        // Default instances mean a handler never reads a null field, even if it runs before
        // OnRunStarting.
        identidadeTipoControlador = new IdentidadeTipoControlador();
        identidadeTrabalho = new IdentidadeTrabalho();

        // Each command wraps one private handler. The handlers read the fields rather than
        // parameters, so they act on the most recent run input.
        ComandoVoltar = new SynchronizedCommand(Voltar);BtnAlarmes = new SynchronizedCommand(FuncaoBtnAlarmes);BtnMapas = new SynchronizedCommand(FuncaoBtnMapas);BtnIndicadores = new SynchronizedCommand(FuncaoBtnIndicadores);

    }

    /// <summary>
    /// The setter raises PropertyChanged only when a different command object is assigned, so bound
    /// views refresh only on a real change.
    /// </summary>
    public ICommand ComandoVoltar { get => field; set { if(Equals(field, value)) return ; field = value ; OnPropertyChanged(nameof(ComandoVoltar));  } }

    public ICommand BtnAlarmes { get => field; set { if(Equals(field, value)) return ; field = value ; OnPropertyChanged(nameof(BtnAlarmes));  } }

    public ICommand BtnMapas { get => field; set { if(Equals(field, value)) return ; field = value ; OnPropertyChanged(nameof(BtnMapas));  } }

    public ICommand BtnIndicadores { get => field; set { if(Equals(field, value)) return ; field = value ; OnPropertyChanged(nameof(BtnIndicadores));  } }


    /// <summary>
    /// Item1 decides which screens the buttons open, and Item2 is forwarded to the indicator
    /// screens. A null tuple would throw here, because Item1 is read on it.
    /// </summary>
    protected override Task OnRunStarting(Tuple<IdentidadeTipoControlador, IdentidadeTrabalho> input) {
        identidadeTipoControlador = input.Item1;
        identidadeTrabalho = input.Item2;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Nothing is released here, so both identities keep their values after the run ends.
    /// </summary>
    protected override Task OnRunFinishing() {
        return Task.CompletedTask;
    }

    /// <summary>
    /// The command awaits the pop, so it sees when the pop completes and any failure of it.
    /// </summary>
    private async Task Voltar() {
        await navigationController.PopAsync(this).WithSync();
    }

    /// <summary>
    /// Types 1 and 4 both open the same alarms screen. Types 3 and 2 return without navigating, and
    /// any other identity matches no branch and also does nothing. The comparisons depend on the ==
    /// operator of IdentidadeTipoControlador. For example, an input built from ColheitaFlorestal
    /// and 4 fails the first three tests and then pushes a new alarms presenter.
    /// </summary>
    private async void FuncaoBtnAlarmes() {

        if (identidadeTipoControlador == new IdentidadeTipoControlador(Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 1)) {
            await navigationController.PushAsync(fabricaApresentacaoAlarmes.Create()).WithSync();
        } else if (identidadeTipoControlador == new IdentidadeTipoControlador(Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 3)) {
            return;
        } else if (identidadeTipoControlador == new IdentidadeTipoControlador(Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 2)) {
            return;
        } else if (identidadeTipoControlador == new IdentidadeTipoControlador(Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 4)) {
            await navigationController.PushAsync(fabricaApresentacaoAlarmes.Create()).WithSync();
        }
    }

    /// <summary>
    /// Type 1 opens the Harvester map configuration and type 4 opens the Skidder one. Types 3 and 2
    /// do nothing. Each push creates a new presenter from its factory, so no map screen state
    /// carries over between clicks.
    /// </summary>
    private async void FuncaoBtnMapas() {

        if (identidadeTipoControlador == new IdentidadeTipoControlador(Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 1)) {
            await navigationController.PushAsync(fabricaApresentacaoMapaHarvester.Create()).WithSync();
        } else if (identidadeTipoControlador == new IdentidadeTipoControlador(Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 3)) {
            return;
        } else if (identidadeTipoControlador == new IdentidadeTipoControlador(Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 2)) {
            return;
        } else if (identidadeTipoControlador == new IdentidadeTipoControlador(Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 4)) {
            await navigationController.PushAsync(fabricaApresentacaoMapaSkidder.Create()).WithSync();
        }
    }

    /// <summary>
    /// This uses the same dispatch as the maps button, but it pushes a report presenter with the
    /// stored job identity as its input. Type 1 uses the Harvester report factory and type 4 uses
    /// the other report factory. The report therefore shows the job that was passed in when this
    /// screen started.
    /// </summary>
    private async void FuncaoBtnIndicadores() {

        if (identidadeTipoControlador == new IdentidadeTipoControlador(Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 1)) {
            await navigationController.PushAsync(fabricaApresentacaoRelatorioHarvester.Create(), identidadeTrabalho).WithSync();
        } else if (identidadeTipoControlador == new IdentidadeTipoControlador(Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 3)) {
            return;
        } else if (identidadeTipoControlador == new IdentidadeTipoControlador(Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 2)) {
            return;
        } else if (identidadeTipoControlador == new IdentidadeTipoControlador(Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 4)) {
            await navigationController.PushAsync(fabricaApresentacaoRelatorio.Create(), identidadeTrabalho).WithSync();
        }
    }
}
