/*
 * Shows the controller's GPS speed on an operation screen and lets the user go back. The
 * constructor subscribes to the shared application model's PropertyChanged. Whenever that model
 * reports StatusControlador while a controller is loaded, the speed is copied into a bindable
 * property, with values under 1 shown as 0. The back command awaits popping this screen from
 * navigation.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalForwarder.Configuracao;

public class ModeloApresentacaoConfiguracaoOperacaoForwarder : PresentationModelBase<Void, Void>
{
    private readonly NavigationController navigationController;

    public ModeloApresentacaoConfiguracaoOperacaoForwarder(
        NavigationController navigationController,
        ModeloAplicacaoControladorColheitaFlorestalForwarderManual modeloAplicacaoControladorColheitaFlorestalForwarderManual)
    {
        this.navigationController = navigationController;
        ModeloAplicacaoControladorColheitaFlorestalForwarderManual = modeloAplicacaoControladorColheitaFlorestalForwarderManual;

        ComandoVoltar = new SynchronizedCommand(Voltar, SynchronizationBehavior.MainThread);
        ModeloAplicacaoControladorColheitaFlorestalForwarderManual.PropertyChanged += EventoInformacaoGpsOnPropertyChanged;
    }

    /// <summary>
    /// Set once in the constructor, so it is get-only and raises no notification.
    /// </summary>
    public ICommand ComandoVoltar { get; }

    public ModeloAplicacaoControladorColheitaFlorestalForwarderManual ModeloAplicacaoControladorColheitaFlorestalForwarderManual
    {
        get;
        set
        {
            if (Equals(field, value)) return;

            field = value;

            OnPropertyChanged(nameof(ModeloAplicacaoControladorColheitaFlorestalForwarderManual));
        }
    }

    public float VelocidadeInformacaoGps
    {
        get;
        set
        {
            // Exact float comparison: any difference, however small, raises PropertyChanged.
            if (field == value) return;
            field = value;
            OnPropertyChanged(nameof(VelocidadeInformacaoGps));
        }
    }

    protected override Task OnRunStarting(Void input)
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    private void EventoInformacaoGpsOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // nameof yields only "StatusControlador", so this matches that name when the application
        // model itself raises it. Controlador is tested first so the reads below never dereference
        // a null controller.
        if (ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador is null ||
            e.PropertyName != nameof(ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador.StatusControlador))
            return;

        // Speeds below 1 are clamped to zero, negative ones included: 0.7 becomes 0, 1 stays 1 and
        // 3.4 stays 3.4.
        VelocidadeInformacaoGps = ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador
                                       .StatusControlador.Velocidade.Value >= 1
            ? ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador.StatusControlador.Velocidade
                .Value
            : 0;
    }

    private async void Voltar()
    {
        await navigationController.PopAsync(this).WithSync();
    }
}
