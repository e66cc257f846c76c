/*
 * Shows a screen for one controller type that leads either to that type's configuration screen or,
 * through a job-management screen, to the job data selection screen. OnRunStarting stores the
 * controller type. The configuration button compares it with identities built from
 * ColheitaFlorestal and 1 to 4 and pushes one of four configuration presenters, all created once
 * in the constructor. The job button first pushes a new job-management presenter, passing it the
 * last job identity, and awaits its result. It pushes
 * ModeloApresentacaoTelaSelecaoDadosTrabalhoColheitaFlorestal with a tuple of controller type and
 * job only when that result is not null.
 */
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarTrabalho;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalForwarder.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalFeller.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder.Configuracao;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial;

/// <summary>
/// The input is the controller type, and the screen returns nothing to its caller.
/// </summary>
public class ModeloApresentacaoTelaSelecaoInstalacaoColheitaFlorestal : PresentationModelBase<IdentidadeTipoControlador, Void> {

    private readonly NavigationController navigationController;

    /// <summary>
    /// These configuration presenters are built once and reused on every click, unlike the two
    /// factories below, which make a new presenter for each use.
    /// </summary>
    private readonly PresenterBase<ModeloApresentacaoConfiguracaoHarvester, Void, Void>                  apresentacaoConfiguracaoHarvester;
    private readonly PresenterBase<ModeloApresentacaoConfiguracaoForwarder, Void, Void>                  apresentacaoConfiguracaoForwarder;
    private readonly PresenterBase<ModeloApresentacaoConfiguracaoFeller, Void, Void>                  apresentacaoConfiguracaoFeller;
    private readonly PresenterBase<ModeloApresentacaoConfiguracaoSkidder, Void, Void>                  apresentacaoConfiguracaoSkidder;

    /// <summary>
    /// A new data selection presenter is created for each job that the management screen returns.
    /// </summary>
    private readonly Factory <PresenterBase<ModeloApresentacaoTelaSelecaoDadosTrabalhoColheitaFlorestal, Tuple<IdentidadeTipoControlador, IdentidadeTrabalho>, Void>> fabricaApresentacaoTelaSelecaoDadosTrabalho;

    private readonly Factory <PresenterBase<ModeloApresentacaoGerenciamentoTrabalho, IdentidadeTrabalho, IdentidadeTrabalho>> fabricaApresentacaoGerenciamentoTrabalho;

    private IdentidadeTipoControlador identidadeTipoControlador;
    /// <summary>
    /// The constructor does not set this field, so the first management push receives null. Each
    /// later push receives whatever the previous management screen returned.
    /// </summary>
    private IdentidadeTrabalho identidadeTrabalho;

    public ModeloApresentacaoTelaSelecaoInstalacaoColheitaFlorestal(
                    NavigationController navigationController,
                    Factory<PresenterBase<ModeloApresentacaoConfiguracaoHarvester, Void , Void>> fabricaApresentacaoConfiguracaoHarvester,
                    Factory<PresenterBase<ModeloApresentacaoConfiguracaoForwarder, Void , Void>> fabricaApresentacaoConfiguracaoForwarder,
                    Factory<PresenterBase<ModeloApresentacaoConfiguracaoFeller, Void , Void>> fabricaApresentacaoConfiguracaoFeller,
                    Factory<PresenterBase<ModeloApresentacaoConfiguracaoSkidder, Void , Void>> fabricaApresentacaoConfiguracaoSkidder,
                    Factory <PresenterBase<ModeloApresentacaoGerenciamentoTrabalho, IdentidadeTrabalho, IdentidadeTrabalho>> fabricaApresentacaoGerenciamentoTrabalho,
                    Factory <PresenterBase<ModeloApresentacaoTelaSelecaoDadosTrabalhoColheitaFlorestal, Tuple<IdentidadeTipoControlador, IdentidadeTrabalho>, Void>> fabricaApresentacaoTelaSelecaoDadosTrabalho) {

        this.navigationController = navigationController;

        // The controller type holds this default value until OnRunStarting replaces it.
        identidadeTipoControlador = new IdentidadeTipoControlador();

        // The handlers read identidadeTipoControlador and identidadeTrabalho from fields, so they
        // depend on OnRunStarting having run.
        ComandoVoltar = new SynchronizedCommand(Voltar);BtnConfiguracao = new SynchronizedCommand(FuncaoBtnConfiguracao);BtnDadosTrabalho = new SynchronizedCommand(FuncaoBtnDadosTrabalho);

        this.fabricaApresentacaoTelaSelecaoDadosTrabalho = fabricaApresentacaoTelaSelecaoDadosTrabalho;

        this.fabricaApresentacaoGerenciamentoTrabalho = fabricaApresentacaoGerenciamentoTrabalho;

        // Because these presenters are created here, pushing the same type twice reuses one
        // presenter instance and any state it keeps.
        apresentacaoConfiguracaoHarvester = fabricaApresentacaoConfiguracaoHarvester.Create();
        apresentacaoConfiguracaoForwarder = fabricaApresentacaoConfiguracaoForwarder.Create();
        apresentacaoConfiguracaoFeller = fabricaApresentacaoConfiguracaoFeller.Create();
        apresentacaoConfiguracaoSkidder = fabricaApresentacaoConfiguracaoSkidder.Create();
    }

    public ICommand ComandoVoltar { get => field; set { if(Equals(field, value)) return ; field = value ; OnPropertyChanged(nameof(ComandoVoltar));  } }
    
    public ICommand BtnConfiguracao { get => field; set { if(Equals(field, value)) return ; field = value ; OnPropertyChanged(nameof(BtnConfiguracao));  } }
    
    public ICommand BtnDadosTrabalho { get => field; set { if(Equals(field, value)) return ; field = value ; OnPropertyChanged(nameof(BtnDadosTrabalho));  } }

    /// <summary>
    /// Both buttons use this stored type. Calling this again with a new type redirects the buttons
    /// on later clicks.
    /// </summary>
    protected override Task OnRunStarting(IdentidadeTipoControlador input) {
        identidadeTipoControlador = input;
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing() {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Removes this screen from the navigation stack.
    /// </summary>
    private async void Voltar() {
        await navigationController.PopAsync(this).WithSync();
    }
    
    /// <summary>
    /// Each of the four numbers maps to its own configuration presenter, and any other identity
    /// does nothing. For example, a type built from ColheitaFlorestal and 3 fails the tests for 1
    /// and 2 and then pushes the Feller configuration presenter.
    /// </summary>
    private async void FuncaoBtnConfiguracao() {

        if (identidadeTipoControlador == new IdentidadeTipoControlador(Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 1)) {
            await navigationController.PushAsync(apresentacaoConfiguracaoHarvester).WithSync();
        } else if (identidadeTipoControlador == new IdentidadeTipoControlador(Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 2)) {
            await navigationController.PushAsync(apresentacaoConfiguracaoForwarder).WithSync();
        } else if (identidadeTipoControlador == new IdentidadeTipoControlador(Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 3)) {
            await navigationController.PushAsync(apresentacaoConfiguracaoFeller).WithSync();
        } else if (identidadeTipoControlador == new IdentidadeTipoControlador(Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 4)) {
            await navigationController.PushAsync(apresentacaoConfiguracaoSkidder).WithSync();
        }
    }
    
    private async void FuncaoBtnDadosTrabalho() {

        // The awaited push returns the management screen's output. That output overwrites the
        // stored job, so the next click starts the management screen from it.
        identidadeTrabalho = await navigationController.PushAsync(fabricaApresentacaoGerenciamentoTrabalho.Create(), identidadeTrabalho).WithSync();

        // A null result skips the data screen and also clears the remembered job for the next
        // click.
        if (identidadeTrabalho != null) {
            // The tuple order must match what the data screen's OnRunStarting unpacks: Item1 is
            // the controller type and Item2 is the job.
            await navigationController.PushAsync(fabricaApresentacaoTelaSelecaoDadosTrabalho.Create(), new Tuple<IdentidadeTipoControlador, IdentidadeTrabalho>(identidadeTipoControlador, identidadeTrabalho)).WithSync();
        }
    }
}
