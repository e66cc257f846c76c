/*
 * Backs a feller operation screen that shows the GPS speed reported in the controller's status and
 * offers a back command. It listens to the application model's PropertyChanged. On each
 * StatusControlador change with a controller present, it copies the speed and replaces values
 * below 1 with 0.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalFeller.Configuracao;

public class ModeloApresentacaoConfiguracaoOperacaoFeller : PresentationModelBase<Void, Void>
{
    private readonly NavigationController navigationController;

    private ModeloAplicacaoControladorColheitaFlorestalFellerManual modeloAplicacaoControladorColheitaFlorestalFellerManual;
    public ModeloAplicacaoControladorColheitaFlorestalFellerManual ModeloAplicacaoControladorColheitaFlorestalFellerManual
    {
        get => modeloAplicacaoControladorColheitaFlorestalFellerManual;

        set
        {
            if (Equals(modeloAplicacaoControladorColheitaFlorestalFellerManual, value))
                return;

            modeloAplicacaoControladorColheitaFlorestalFellerManual = value;

            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Defaults to 0, and OnRunStarting loads nothing, so the screen shows 0 until the first
    /// StatusControlador change arrives.
    /// </summary>
    private float velocidadeInformacaoGps;
    public float VelocidadeInformacaoGps
    {
        get => velocidadeInformacaoGps;

        set
        {
            if (velocidadeInformacaoGps == value)
                return;

            velocidadeInformacaoGps = value;

            OnPropertyChanged();
        }
    }

    public ModeloApresentacaoConfiguracaoOperacaoFeller(NavigationController navigationController, ModeloAplicacaoControladorColheitaFlorestalFellerManual modeloAplicacaoControladorColheitaFlorestalFellerManual)
    {
        this.navigationController = navigationController;
        this.ModeloAplicacaoControladorColheitaFlorestalFellerManual = modeloAplicacaoControladorColheitaFlorestalFellerManual;

        this.ComandoVoltar = new SynchronizedCommand(Voltar, SynchronizationBehavior.KeepLastInvoke, true);
        // Subscribes after the property has been set, so the handler is attached to the instance
        // passed in.
        ModeloAplicacaoControladorColheitaFlorestalFellerManual.PropertyChanged += EventoInformacaoGpsOnPropertyChanged;
    }


    /// <summary>
    /// Get-only and assigned once in the constructor, so it raises no change notification and needs
    /// none.
    /// </summary>
    public ICommand ComandoVoltar { get; }

    protected override Task OnRunStarting(Void input)
    {
        return Task.CompletedTask;
    }
    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    private void EventoInformacaoGpsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // The null check runs first; nameof is resolved at compile time to the text
        // StatusControlador, so it never dereferences the controller.
        if (ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador == null ||
            e.PropertyName != nameof(ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.StatusControlador))
            return;

        // Speeds under 1 are shown as zero, so 0.6 becomes 0 while 1.0 and 12.5 pass through
        // unchanged; the setter then notifies only if the shown value changed.
        VelocidadeInformacaoGps = ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.StatusControlador.Velocidade.Value >= 1f
            ? ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.StatusControlador.Velocidade.Value
            : 0f;
    }

    /// <summary>
    /// This awaits the pop, unlike the Feller configuration screen, which starts the pop without awaiting it.
    /// </summary>
    private async void Voltar()
    {
        await navigationController.PopAsync(this).WithSync();
    }
}
