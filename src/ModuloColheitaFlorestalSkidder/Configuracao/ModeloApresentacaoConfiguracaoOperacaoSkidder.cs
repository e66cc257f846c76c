/*
 * Backs an operation configuration screen for the manual skidder by exposing the controller
 * application model, a back command and a GPS speed derived from controller status updates. The
 * constructor subscribes to the application model's PropertyChanged. Each StatusControlador
 * notification rewrites VelocidadeInformacaoGps, which in turn notifies the view. The back command
 * is a SynchronizedCommand that pops this model from the NavigationController; it is rebuilt on
 * each run start and disposed on run finish.
 */
using System.ComponentModel;
using System.Windows.Input;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder.Configuracao;

public class ModeloApresentacaoConfiguracaoOperacaoSkidder : PresentationModelBase<Void, Void>
{
    private readonly NavigationController navigationController;

    private ICommand comandoVoltar;
    private ModeloAplicacaoControladorColheitaFlorestalSkidderManual modeloAplicacaoControladorColheitaFlorestalSkidderManual;
    /// <summary>
    /// Last speed given to the view, held at 0 for readings under 1.
    /// </summary>
    private float velocidadeInformacaoGps;

    public ModeloApresentacaoConfiguracaoOperacaoSkidder(NavigationController navigationController,
        ModeloAplicacaoControladorColheitaFlorestalSkidderManual modeloAplicacaoControladorColheitaFlorestalSkidderManual)
    {
        this.navigationController = navigationController;
        ModeloAplicacaoControladorColheitaFlorestalSkidderManual =
            modeloAplicacaoControladorColheitaFlorestalSkidderManual;

        ComandoVoltar = new SynchronizedCommand(TaskComandoVoltar);
        // The handler is attached to the instance passed in here, so speed updates follow that
        // object's notifications.
        ModeloAplicacaoControladorColheitaFlorestalSkidderManual.PropertyChanged += EventoInformacaoGpsOnPropertyChanged;
    }


    public ICommand ComandoVoltar
    {
        get => comandoVoltar;
        private set
        {
            if (Equals(comandoVoltar, value))
                return;

            comandoVoltar = value;
            OnPropertyChanged(nameof(ComandoVoltar));
        }
    }
    public ModeloAplicacaoControladorColheitaFlorestalSkidderManual ModeloAplicacaoControladorColheitaFlorestalSkidderManual
    {
        get => modeloAplicacaoControladorColheitaFlorestalSkidderManual;
        set
        {
            if (Equals(modeloAplicacaoControladorColheitaFlorestalSkidderManual, value))
                return;

            modeloAplicacaoControladorColheitaFlorestalSkidderManual = value;
            OnPropertyChanged(nameof(ModeloAplicacaoControladorColheitaFlorestalSkidderManual));
        }
    }

    public float VelocidadeInformacaoGps
    {
        get => velocidadeInformacaoGps;
        set
        {
            // Exact comparison, so consecutive sub-1 readings all map to 0 and raise
            // PropertyChanged only the first time.
            if (velocidadeInformacaoGps == value)
                return;

            velocidadeInformacaoGps = value;
            OnPropertyChanged(nameof(VelocidadeInformacaoGps));
        }
    }

    protected override Task OnRunStarting(Void input)
    {
        // A fresh command is built on every run because OnRunFinishing disposes the previous one;
        // reusing it after a second start would hand the view a disposed command. The one built
        // by the constructor is disposed here as it is replaced.
        ((SynchronizedCommand)ComandoVoltar).Dispose();
        ComandoVoltar = new SynchronizedCommand(TaskComandoVoltar);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Releases the current back command at the end of a run; OnRunStarting builds its replacement.
    /// </summary>
    protected override Task OnRunFinishing()
    {
        ((SynchronizedCommand)ComandoVoltar).Dispose();
        return Task.CompletedTask;
    }

    private void EventoInformacaoGpsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Without a controller there is no status to read, so notifications are ignored until one
        // is set.
        if (ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador is null)
            return;

        // Only notifications named StatusControlador are handled; any other property change on the
        // application model leaves the speed as it was.
        if (e.PropertyName != nameof(ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.StatusControlador))
            return;

        // Readings below 1 are shown as 0: a Velocidade of 0.6 gives 0, while 1 gives 1 and 12.5
        // gives 12.5.
        VelocidadeInformacaoGps = ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.StatusControlador
            .Velocidade.Value >= 1
            ? ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.StatusControlador.Velocidade.Value
            : 0;
    }

    private async void TaskComandoVoltar()
    {
        // Pops this presentation model from the navigation controller; async void lets the command
        // start it without a returned task.
        await navigationController.PopAsync(this).WithSync();
    }
}
