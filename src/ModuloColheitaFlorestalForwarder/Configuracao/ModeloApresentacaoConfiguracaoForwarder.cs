/*
 * Edits a forwarder controller's configuration on one screen: it mirrors the GPS-to-sensor offset
 * from the controller's work session and saves PWM values back to the controlling device. The
 * constructor subscribes to the shared application model's PropertyChanged. Each time that model
 * reports a non-null Controlador, the X and Y offsets are copied into bindable properties, and
 * OnRunStarting runs the same handler once. The save command reads the device over the bus,
 * overwrites four PWM parameters from the editable copy and writes the device back, ending the
 * process if the write is not confirmed. The back command pops this screen.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Infraestrutura;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.TiposControlador;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalForwarder.Configuracao;

public class ModeloApresentacaoConfiguracaoForwarder : PresentationModelBase<Void, Void>
{
    /// <summary>
    /// Message bus handed to both repository calls made by the save command, the read and the
    /// write.
    /// </summary>
    private readonly Bus bus;
    /// <summary>
    /// Shows the read and write error dialogs raised during save.
    /// </summary>
    private readonly MessageDialog messageDialog;
    /// <summary>
    /// Used only by the back command to pop this screen.
    /// </summary>
    private readonly NavigationController navigationController;

    public ModeloApresentacaoConfiguracaoForwarder(
        Bus bus,
        MessageDialog messageDialog,
        NavigationController navigationController,
        ModeloAplicacaoControladorColheitaFlorestalForwarderManual modeloAplicacaoControladorColheitaFlorestalForwarderManual)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
        this.navigationController = navigationController;
        ModeloAplicacaoControladorColheitaFlorestalForwarderManual = modeloAplicacaoControladorColheitaFlorestalForwarderManual;
        // The handler filters by property name, so only Controlador changes refresh the offsets
        // and other notifications from the model are ignored.
        ModeloAplicacaoControladorColheitaFlorestalForwarderManual.PropertyChanged += OnModeloApresentacaoControladorPropertyChanged;

        // FuncaoSalvar is async void, so invoking the command returns at its first await. The
        // read, the write and the dialogs then finish later without the command waiting on them.
        ComandoSalvar = new SynchronizedCommand(FuncaoSalvar, SynchronizationBehavior.MainThread);
        ComandoVoltar = new SynchronizedCommand(FuncaoVoltar, SynchronizationBehavior.MainThread);
    }

    public ModeloAplicacaoControladorColheitaFlorestalForwarderManual ModeloAplicacaoControladorColheitaFlorestalForwarderManual
    {
        get;
        set
        {
            // Assigning the same instance again raises no notification, so bound views refresh
            // only on a real change.
            if (Equals(field, value)) return;

            field = value;

            OnPropertyChanged(nameof(ModeloAplicacaoControladorColheitaFlorestalForwarderManual));
        }
    }

    public ICommand ComandoSalvar
    {
        get;
        set
        {
            if (Equals(field, value)) return;

            field = value;

            OnPropertyChanged(nameof(ComandoSalvar));
        }
    }

    public ICommand ComandoVoltar
    {
        get;
        set
        {
            if (Equals(field, value)) return;

            field = value;

            OnPropertyChanged(nameof(ComandoVoltar));
        }
    }


    public Solribex.Mathematics.Model.Dimensions.Length.Metre MetreGpsAteOSensorX
    {
        get;
        set
        {
            // Compared with the Metre type's == operator; when it reports equal, no
            // PropertyChanged is raised.
            if (field == value) return;
            field = value;
            OnPropertyChanged(nameof(MetreGpsAteOSensorX));

        }
    }

    public Solribex.Mathematics.Model.Dimensions.Length.Metre MetreGpsAteOSensorY
    {
        get;
        set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged(nameof(MetreGpsAteOSensorY));
        }
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunStarting(Void input)
    {
        // A controller loaded before the screen opened is shown at once.
        OnModeloApresentacaoControladorPropertyChanged(this, new PropertyChangedEventArgs(nameof(ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador)));
        return Task.CompletedTask;
    }

    private void OnModeloApresentacaoControladorPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador))
            return;

        // While no controller is loaded, the offsets keep their previous values rather than being
        // reset.
        if (ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador is null)
            return;

        // Example: a work session displacement of X = 1.2 m and Y = -0.4 m becomes
        // MetreGpsAteOSensorX = 1.2 m and MetreGpsAteOSensorY = -0.4 m, each raising its own
        // notification only if it changed.
        MetreGpsAteOSensorX = ModeloAplicacaoControladorColheitaFlorestalForwarderManual
            .Controlador
            .ConfiguracaoControlador
            .SessaoDeTrabalho.Deslocamento.X;

        MetreGpsAteOSensorY = ModeloAplicacaoControladorColheitaFlorestalForwarderManual
            .Controlador
            .ConfiguracaoControlador
            .SessaoDeTrabalho.Deslocamento.Y;
    }

    private async void FuncaoSalvar()
    {
        // With no identity or no controller loaded, the save does nothing and shows no message.
        if (ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Identidade is not null &&
            ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador is not null)
        {
            // The device identity is passed as both of the first two arguments; the controller
            // type's number is converted into the harvesting enum, so both must keep
            // matching numeric values.
            var resultado = await RepositorioDispositivoControlandoColheitaFlorestal
                .Obter(
                    bus,
                    ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Identidade.IdentidadeDispositivo,
                    ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Identidade.IdentidadeDispositivo,
                    (IdentidadeTipoControladorColheitaFlorestal)ModeloAplicacaoControladorColheitaFlorestalForwarderManual.IdentidadeTipoControlador.Valor)
                .NoSync();

            // When reading fails, nothing is saved and the warnings are shown.
            if (resultado.TryGetValue(out var dispositivoControlando, out var avisos))
            {
                // Only these four PWM values are taken from the editable parameters; every other
                // field of the device read from the bus is written back as it was read.
                dispositivoControlando.Parametros.ValorPwmDireita = ModeloAplicacaoControladorColheitaFlorestalForwarderManual.ParametrosEditavel.ValorPwmDireita;
                dispositivoControlando.Parametros.ValorPwmEsquerda = ModeloAplicacaoControladorColheitaFlorestalForwarderManual.ParametrosEditavel.ValorPwmEsquerda;
                dispositivoControlando.Parametros.ValorPwmCima = ModeloAplicacaoControladorColheitaFlorestalForwarderManual.ParametrosEditavel.ValorPwmCima;
                dispositivoControlando.Parametros.ValorPwmBaixo = ModeloAplicacaoControladorColheitaFlorestalForwarderManual.ParametrosEditavel.ValorPwmBaixo;

                // The write targets the same device identity used for the read.
                var avisoAlterado =
                    await RepositorioDispositivoControlandoColheitaFlorestal.Alterar(
                        bus,
                        ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Identidade.IdentidadeDispositivo,
                        dispositivoControlando).NoSync();

                // Any result other than DispositivoControladorAlterado counts as failure; on
                // success nothing is shown and the screen stays open.
                if (avisoAlterado is not AvisosDispositivoControlando.DispositivoControladorAlterado)
                {
                    // The dialog text is the warning's ToString value, and the dialog is awaited
                    // before the screen is finished.
                    await messageDialog.ShowAsync(avisoAlterado.ToString(),
                        "Erro Trocando Deslocamento Fechando Aplicacao", EventLevel.Error).WithSync();
                    // Finish runs before Environment.Exit so the screen's closing logic is awaited
                    // first; the process then exits with code 1.
                    await Finish(Void.Value).WithSync();
                    Environment.Exit(1);
                }
            }
            else
                await messageDialog.ShowAsync(avisos.ToString(), "Erro Lendo Controlador", EventLevel.Error).WithSync();
        }
    }

    private void FuncaoVoltar()
    {
        // PopAsync's task is not awaited, so the command returns at once and a failure in
        // navigation is not observed here.
        navigationController.PopAsync(this);
    }
}
