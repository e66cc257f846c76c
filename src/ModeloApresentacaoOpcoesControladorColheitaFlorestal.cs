/*
 * A presentation model for a forest-harvesting options screen that builds on
 * AplicativoColheitaFlorestal, handing that base the bus, dialog, navigation controller,
 * synchronization context and four factories for presenters that take a SessaoDoDispositivo. It
 * adds two bindable commands. One pops this model off the navigation stack. The other pushes the
 * presenter made by fabricaApresentacaoSelecaoTelaConfiguracao, creating it on first use and
 * reusing it afterwards.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalFeller;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalForwarder;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal;

public class ModeloApresentacaoOpcoesControladorColheitaFlorestal : AplicativoColheitaFlorestal<
    ModeloApresentacaoColheitaFlorestalHarvester,
    ModeloApresentacaoColheitaFlorestalForwarder,
    ModeloApresentacaoColheitaFlorestalFeller,
    ModeloApresentacaoColheitaFlorestalSkidder>
{
     /// <summary>
     /// Kept here as well as passed to the base, but only the push in TaskBtnConfiguracao reads it;
     /// the pop goes through the NavigationController member instead.
     /// </summary>
     private readonly NavigationController navigationController;
    private readonly Factory<PresenterBase<ModeloApresentacaoSelecaoTelaConfiguracao, IdentidadeAplicativo, Void>>
        fabricaApresentacaoSelecaoTelaConfiguracao;


    /// <summary>
    /// Null until the configuration command first runs, then holds the same presenter instance for
    /// every later push.
    /// </summary>
    private PresenterBase<ModeloApresentacaoSelecaoTelaConfiguracao, IdentidadeAplicativo, Void>?
        apresentacaoSelecaoTelaConfiguracao;


    private ICommand? _btnVoltar;
    private ICommand? _btnConfiguracao;

    public ICommand? BtnVoltar
    {
        get => _btnVoltar;
        set
        {
            // The static Equals also accepts null on either side, so reassigning the same command,
            // or null over null, raises no PropertyChanged.
            if (Equals(_btnVoltar, value)) return;
            _btnVoltar = value;
            OnPropertyChanged();
        }
    }
    
    public ICommand? BtnConfiguracao
    {
        get => _btnConfiguracao;
        set
        {
            if (Equals(_btnConfiguracao, value)) return;
            _btnConfiguracao = value;
            OnPropertyChanged();
        }
    }

    public ModeloApresentacaoOpcoesControladorColheitaFlorestal(
        Bus bus, 
        MessageDialog messageDialog, 
        NavigationController navigationController,
        SynchronizationContext synchronizatonContext,
        Factory<PresenterBase<ModeloApresentacaoColheitaFlorestalHarvester, SessaoDoDispositivo, Void>>
            fabrica1,
        Factory<PresenterBase<ModeloApresentacaoColheitaFlorestalForwarder, SessaoDoDispositivo, Void>>
            fabrica2,
        Factory<PresenterBase<ModeloApresentacaoColheitaFlorestalFeller, SessaoDoDispositivo, Void>>
            fabrica3,
        Factory<PresenterBase<ModeloApresentacaoColheitaFlorestalSkidder, SessaoDoDispositivo, Void>>
            fabrica4, 
        
       Factory<PresenterBase<ModeloApresentacaoSelecaoTelaConfiguracao, IdentidadeAplicativo, Void>>
           fabricaApresentacaoSelecaoTelaConfiguracao)
        : base(bus, messageDialog, navigationController,synchronizatonContext, fabrica1, fabrica2, fabrica3, fabrica4)
    {
        this.navigationController = navigationController;
        this.fabricaApresentacaoSelecaoTelaConfiguracao = fabricaApresentacaoSelecaoTelaConfiguracao;
        // Assigned through the property setters so bindings get change notification, and only
        // after both fields are stored, because TaskBtnConfiguracao reads the factory.
        BtnVoltar = new SynchronizedCommand(TaskBtnVoltar);
        BtnConfiguracao = new SynchronizedCommand(TaskBtnConfiguracao);
    }

    private async Task TaskBtnVoltar()
    {
        await NavigationController.PopAsync(this).WithSync();
    }

    private async Task TaskBtnConfiguracao()
    {
        apresentacaoSelecaoTelaConfiguracao ??= fabricaApresentacaoSelecaoTelaConfiguracao.Create();
        
        // FabricaIdentidadeAplicativo.ColheitaFlorestal fills the presenter's IdentidadeAplicativo
        // parameter, matching the generic type of the factory.
        await navigationController.PushAsync(
            apresentacaoSelecaoTelaConfiguracao,
            FabricaIdentidadeAplicativo.ColheitaFlorestal).WithSync();
    }
}
