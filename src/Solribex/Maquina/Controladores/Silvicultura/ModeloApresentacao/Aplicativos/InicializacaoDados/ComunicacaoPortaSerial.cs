/*
 * Connects a device's electronic network through a serial port by sending a ConectarRedeEletronica
 * command on the bus, and falls back to a simulated controller when the command fails or throws.
 * When the connection succeeds, handlers are registered for digital position sensor and position
 * marker status events. The first such event marks the port as initialized, raises
 * PortaSerialInitialized and removes the registrations. LigarPortaSerialPorCompleto refreshes the
 * list of port names before connecting, so the selected port is either present or replaced. The
 * inicializado flag is shared by the fallback paths and the event handlers, and the handlers raise
 * the event only while it is false.
 */
using System.Collections.ObjectModel;

using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Infraestrutura.Native;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Eventos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.InicializacaoDados;

public class ComunicacaoPortaSerial : IDisposable
{
    private readonly MessageDialog messageDialog;
    private readonly SerialPortFactory serialPortFactory;
    /// <summary>
    /// Holds the event-handler registrations made after a successful connection;
    /// PortaSerialInitializedInvoke disposes it after the first notification, and Dispose disposes
    /// it as well.
    /// </summary>
    private DisposableContainer disposableContainer;
    /// <summary>
    /// Guards PortaSerialInitializedInvoke so the event handlers raise PortaSerialInitialized at
    /// most once; the fallback paths set it directly without checking it.
    /// </summary>
    private bool inicializado;

    public ComunicacaoPortaSerial(
        Bus bus,
        MessageDialog messageDialog,
        SerialPortFactory serialPortFactory)
    {
        this.Bus = bus;
        this.messageDialog = messageDialog;
        this.serialPortFactory = serialPortFactory;
        this.disposableContainer = [];
        this.IdentidadeDispositivo = new IdentidadeDispositivo();
        // Starts with an empty handler, so the event has a subscriber before any caller attaches
        // one.
        this.PortaSerialInitialized = (obj, e) => { };
        PortaSelecionada = string.Empty;
    }

    public ObservableCollection<string> Portas { get; } = [];
    public double Latitude { get; set; } = -23;
    public double Longitude { get; set; } = -47;
    public Bus Bus { get; set; }
    public IdentidadeDispositivo IdentidadeDispositivo { get; set; }
    public string PortaSelecionada { get; set; }
    /// <summary>
    /// Baud rate passed to ConectarRedeEletronica; the setter is private and nothing in this class
    /// changes it.
    /// </summary>
    public uint BaundrateSelecionado { get; private set; } = 115200;
    public KilometrePerHour VelocidadeLinear { get; set; }
    public ArcDegreePerSecond VelocidadeAngular { get; set; }
    public event EventHandler PortaSerialInitialized;
    public bool TRCConecta { get; set; }

    public TrcControle? TrcControle { get; private set; }

    public void Dispose()
    {
        this.disposableContainer.Dispose();
    }

    public async System.Threading.Tasks.Task ConectarPortaSerial()
    {
        try
        {
            AvisosSessaoDoDispositivo resultConexao =
                await this.Bus.Send
                (
                    command: new ConectarRedeEletronica
                    (
                        identidadeDispositivo: this.IdentidadeDispositivo,
                        redeDispositivo: new RedeDispositivo(tipo: RedeDispositivo.Tipo.Eletronica),
                        porta: this.PortaSelecionada,
                        baundRate: this.BaundrateSelecionado,
                        emular: false
                    )
                ).WithSync();

            // Any result other than Ok is treated as a failed connection: two warning dialogs are
            // shown, then the class proceeds as if a simulated controller were ready, marking
            // itself initialized and raising PortaSerialInitialized at once.
            if (resultConexao is not AvisosSessaoDoDispositivo.Ok)
            {
                await this.messageDialog.ShowAsync
                (
                    message: $"{resultConexao}",
                    title: "PortaFechada",
                    level: EventLevel.Warning,
                    buttons: MessageDialogResult.Ok
                ).WithSync();

                await this.messageDialog.ShowAsync
                (
                    message: "Inicializar Controlador Simulado",
                    title: "PortaFechada",
                    level: EventLevel.Warning,
                    buttons: MessageDialogResult.Ok
                ).WithSync();

                this.inicializado = true;
                TRCConecta = true;
                PortaSerialInitialized?.Invoke(this, EventArgs.Empty);
            }

            else
            {
                // On success, initialization waits until the device reports a position sensor or
                // marker change; the registrations are kept in the container so they can be
                // removed after the first notification.
                this.disposableContainer.Add
                (
                    this.Bus.RegisterEventHandler<StatusSensorDigitalDePosicaoAlterado>
                    (
                        onNotification: TaskStatusSensorDigitalDePosicaoAlterado
                    )
                );

                this.disposableContainer.Add
                (
                    this.Bus.RegisterEventHandler<StatusMarcadorDePosicaoAlterado>
                    (
                        onNotification: TaskStatusMarcadorDePosicaoAlterado
                    )
                );
            }
        }
        catch
        {
            // Any exception from the send or from the dialogs lands here and takes the same
            // simulated-controller path, but shows only the second dialog.
            await this.messageDialog.ShowAsync
            (
                message: "Inicializar Controlador Simulado",
                title: "PortaFechada",
                level: EventLevel.Warning,
                buttons: MessageDialogResult.Ok
            ).WithSync();
            this.inicializado = true;
            TRCConecta = true;
            PortaSerialInitialized?.Invoke(this, EventArgs.Empty);
        }

    }

    public System.Threading.Tasks.Task AtualizarPortaSerial()
    {
        Portas.Clear();
        Portas.AddRange(this.serialPortFactory.GetPortNames());
        // If the previously selected port is not among the names just read from the factory, the
        // selection is replaced with "COM7".
        if (!Portas.Contains(PortaSelecionada))
        {
            PortaSelecionada = "COM7";
        }
        // Completes synchronously; returning a Task lets callers await it in sequence with
        // ConectarPortaSerial.
        return System.Threading.Tasks.Task.CompletedTask;
    }

    public async System.Threading.Tasks.Task LigarPortaSerialPorCompleto(
        IdentidadeDispositivo identidadeDispositivo)
    {
        // Replaces the identity before connecting, so the ConectarRedeEletronica command carries
        // the device passed in.
        this.IdentidadeDispositivo = identidadeDispositivo;
        await AtualizarPortaSerial().WithSync();
        await ConectarPortaSerial().WithSync();
    }

    public async System.Threading.Tasks.Task LigarPortaSerialPorCompleto()
    {
        await AtualizarPortaSerial().WithSync();
        await ConectarPortaSerial().WithSync();
    }

    private async System.Threading.Tasks.Task TaskObterContinuo()
    {
        bool buscando = true;
        ObterTodasTrcControle obter = new(this.IdentidadeDispositivo);
        // Only the seconds field of the clock (0–59) is used, so elapsed time is computed modulo
        // 60. With time = 58 and timeInic = 4, (4 - 58 + 60) % 60 = 6, which exceeds 5 and
        // triggers a query.
        int time = DateTime.Now.Second;
        int timeInic = DateTime.Now.Second;
        // Keeps polling until a query succeeds and returns at least one TrcControle. Only the
        // first one is stored in the property.
        while (buscando)
        {
            timeInic = DateTime.Now.Second;
            if ((timeInic - time + 60) % 60 > 5)
            {
                time = timeInic;
                Result<TrcControle[], AvisosTrcControle> resultado = await this.Bus.Send(obter).WithSync();
                // A failed result or an empty array leaves buscando true, so the next query waits
                // for another interval of more than five seconds.
                if (resultado.TryGetValue(out TrcControle[]? trcControles, out _))
                {
                    if (trcControles.Length > 0)
                    {
                        TrcControle = trcControles.FirstOrDefault();
                        buscando = false;
                    }
                }
            }
        }

    }

    /// <summary>
    /// Both notification handlers ignore the notification content and cancellation token and only
    /// call PortaSerialInitializedInvoke.
    /// </summary>
    private System.Threading.Tasks.Task TaskStatusSensorDigitalDePosicaoAlterado(
        StatusSensorDigitalDePosicaoAlterado notification,
        CancellationToken cancellationToken) => this.PortaSerialInitializedInvoke();

    private System.Threading.Tasks.Task TaskStatusMarcadorDePosicaoAlterado(
        StatusMarcadorDePosicaoAlterado notification,
        CancellationToken cancellationtoken) => this.PortaSerialInitializedInvoke();

    private System.Threading.Tasks.Task PortaSerialInitializedInvoke()
    {
        // The first notification sets the flag, raises the event and disposes the registrations,
        // so later notifications of either type are ignored. If inicializado is already true, for
        // example after the fallback path, no event is raised here.
        if (this.inicializado is false)
        {
            this.inicializado = true;
            TRCConecta = true;
            PortaSerialInitialized?.Invoke(this, EventArgs.Empty);
            this.disposableContainer.Dispose();
            return System.Threading.Tasks.Task.CompletedTask;
        }

        else
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }

    private async System.Threading.Tasks.Task TaskTRCControleAlterado(
        TrcControleAlterada notification,
        CancellationToken cancellationToken)
    {
        // Only controllers whose configured identity is not Eletronica are reconfigured; a
        // controller already set to Eletronica produces no command.
        if (notification.TrcControle.Configuracao.Identidade.Valor != IdentidadeTrcControle.Tipo.Eletronica)
        {
            await TaskConfigurarTRCControleFertilizacaoEletronica(notification.TrcControle).WithSync();
        }
    }

    private async System.Threading.Tasks.Task TaskConfigurarTRCControleFertilizacaoEletronica(
        TrcControle trcControle)
    {
        // Changes the received controller's configuration in place before sending it, so that
        // instance reports Eletronica even if the command fails.
        trcControle.Configuracao.Identidade = new IdentidadeTrcControle(IdentidadeTrcControle.Tipo.Eletronica);
        ConfigurarTrcControle comandoConfiguracao = new
        (
            identidadeDispositivo: IdentidadeDispositivo,
            identidadeMicrocontrolador: trcControle.IdentidadeMicrocontrolador,
            configuracaoTrcControle: trcControle.Configuracao
        );
        AvisosTrcControle resultadoComandoConfiguracao =
            await this.Bus.Send(command: comandoConfiguracao).WithSync();
        // A non-Ok result is only written to debug output; no exception or dialog follows.
        if (resultadoComandoConfiguracao is not AvisosTrcControle.Ok)
        {
            System.Diagnostics.Debug.WriteLine("Deu Ruim ... Eletronica com falha na alteração da TRC: " + resultadoComandoConfiguracao.ToString());
        }
    }
}
