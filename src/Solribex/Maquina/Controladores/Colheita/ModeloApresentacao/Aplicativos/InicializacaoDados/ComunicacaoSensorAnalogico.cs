/*
 * Brings up a simulated precise position sensor that is driven by analog inputs, talking to the
 * device over a message bus. A caller sets a serial port and baud rate, either by scanning or from
 * application parameters, and one of the LigarSensorPosicaoAnalogicoPorCompleto overloads opens
 * the electronic network with them and subscribes to analog-input status changes. The first status
 * notification drives discovery: analog inputs are listed and bound to axes, then the position
 * sensor gets its starting position, speeds and input bindings before its identity is looked up.
 * Later notifications only copy status onto the X or Y input. Bus replies other than success are
 * shown through the message dialog.
 */
using System.Collections.ObjectModel;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Infraestrutura.Native;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.Aplicativos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloBasico;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.Colheita.ModeloApresentacao.Aplicativos.InicializacaoDados;

/// <summary>
/// Holds the state that the steps share (device identity, port settings, axis inputs and sensor
/// identity), so the order in which they run matters; Dispose releases the bus subscription.
/// </summary>
public class ComunicacaoSensorAnalogico : IDisposable
{
    private readonly MessageDialog messageDialog;
    private readonly SerialPortFactory serialPortFactory;
    /// <summary>
    /// Holds the status-event subscription; ConectarPortaSerial checks whether it is empty before
    /// subscribing.
    /// </summary>
    private DisposableContainer disposableContainer;
    /// <summary>
    /// Set by the first status notification so that discovery and sensor setup run once; nothing
    /// here resets it, so a reconnection does not repeat them.
    /// </summary>
    bool inicializado = false;

    public ComunicacaoSensorAnalogico(Bus bus, MessageDialog messageDialog, SerialPortFactory serialPortFactory)
    {
        this.Bus = bus;
        this.messageDialog = messageDialog;
        this.serialPortFactory = serialPortFactory;
        disposableContainer = new DisposableContainer();
        IdentidadeDispositivo = new IdentidadeDispositivo();

        // A no-op subscriber keeps the event non-null, so ConectarSensorPosicaoAnalogico can raise
        // it without a null check.
        SensorAnalogicoInitialized += (_, _) => { };
    }
    public event EventHandler? SensorAnalogicoInitialized;
    public ObservableCollection<string> Portas { get; } = [];
    /// <summary>
    /// Latitude and longitude are in degrees and become the sensor's starting position only when
    /// ConectarSensorPosicaoAnalogico runs, so changes must be made before the first status
    /// notification.
    /// </summary>
    public double Latitude { get; set; } = -23;
    public double Longitude { get; set; } = -47;
    /// <summary>
    /// Only the parameters overload of LigarSensorPosicaoAnalogicoPorCompleto changes this; the
    /// other paths connect at 115200.
    /// </summary>
    public uint BaundrateSelecionado { get; private set; } = 115200;
    public Bus Bus { get; set; }
    public IdentidadeDispositivo IdentidadeDispositivo { get; set; }
    public string PortaSelecionada { get; set; } = string.Empty;
    public EntradaAnalogica EntradaAnalogicaEixoX { get; set; } = new();
    public EntradaAnalogica EntradaAnalogicaEixoY { get; set; } = new();
    public EntradaAnalogica EntradaAnalogicaEixoZ { get; set; } = new();
    public KilometrePerHour VelocidadeLinear { get; set; }
    public ArcDegreePerSecond VelocidadeAngular { get; set; }
    public ObservableCollection<IdentidadeComponente> SensoresAnalogicos { get; } = [];
    /// <summary>
    /// The reference configuration: ValidarConfigEntradaAnalogica compares each input's
    /// configuration with it and sends it when they differ.
    /// </summary>
    public ConfiguracaoEntradaAnalogica ConfiguracaoEntradaAnalogicaPadrao { get; private set; } = new();
    public SensorPosicaoPreciso SensorPosicaoPrecisoAnalogico { get; private set; } = new();
    /// <summary>
    /// Becomes true only after a position sensor has been found on the bus.
    /// </summary>
    public bool PosicaoConectado { get; set; }
    public async Task ConectarPortaSerial()
    {
        // The device identity, port and baud rate must already be set; the
        // LigarSensorPosicaoAnalogicoPorCompleto overloads set them before calling this.
        AvisosSessaoDoDispositivo resultConexao = await Bus.Send(new ConectarRedeEletronica(IdentidadeDispositivo,
                                                                                            new Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados.RedeDispositivo(),
                                                                                            PortaSelecionada,
                                                                                            BaundrateSelecionado,
                                                                                            false)
                                                                                        ).WithSync();
        if (resultConexao != AvisosSessaoDoDispositivo.Sucesso)
            await messageDialog.ShowAsync(resultConexao.ToString(), "PortaFechada", EventLevel.Error).WithSync();

        // The handler is registered even when the connection fails, once however often this is
        // called; it is released only by Dispose.
        if (!disposableContainer.Any())
            disposableContainer.Add(Bus.RegisterEventHandler<StatusEntradaAnalogicaAlterado>(TaskStatusEntradaAnalogicaAlterado));

    }
    public Task AtualizarPortaSerial()
    {
        // The collection is cleared and refilled rather than replaced, and PortaSelecionada is
        // overwritten even if a port had already been chosen.
        Portas.Clear();
        Portas.AddRange(serialPortFactory.GetPortNames());
        // Takes the first port found, or the fixed default path when none is found; the parameters
        // overload falls back to the same path.
        PortaSelecionada = Portas.FirstOrDefault("dev/ttyHSL0");
        return Task.CompletedTask;
    }
    public async Task BuscarAnalogicas()
    {
        ObterTodosComponentesConectados obter = new(IdentidadeDispositivo,
                                                        FabricaIdentidadeTipoComponente.EntradaAnalogica);
        var consulta = await Bus.Send(obter).WithSync();
        // On failure the previous list and axis bindings are left as they were.
        if (!consulta.TryGetValue(out Componente[] componentes, out var aviso))
            await messageDialog.ShowAsync(aviso.ToString(), "Erro ao Buscar Entradas Analogicas", EventLevel.Error).WithSync();
        else
        {
            SensoresAnalogicos.Clear();
            SensoresAnalogicos.AddRange(componentes.Select(x => x.Identidade));
            // With fewer than three inputs the list is refreshed but no axis is rebound. For
            // example, values 11, 12 and 13 bind X, Y and Z, while 11 and 12 alone bind nothing.
            if (SensoresAnalogicos.Count >= 3)
            {
                foreach (var item in SensoresAnalogicos)
                {
                    // Inputs with other values stay in the list without an axis; if two inputs
                    // share a value, the later one wins.
                    if (item.Valor == 11) { EntradaAnalogicaEixoX.Identidade = item; continue; }
                    if (item.Valor == 12) { EntradaAnalogicaEixoY.Identidade = item; continue; }
                    if (item.Valor == 13) { EntradaAnalogicaEixoZ.Identidade = item; continue; }
                }
            }
        }
    }
    public async Task ConectarSensorPosicaoAnalogico()
    {
        // All three setup messages are sent even when an earlier one fails.
        AvisosComponenteSimulado avisos = await Bus.Send(new AlterarSensorPosicaoPrecisoAnalogico(
                                                                    IdentidadeDispositivo,
                                                                    new Position2D(new ArcDegree(Latitude), new ArcDegree(Longitude)))).WithSync();
        AvisosComponenteSimulado aviso = await Bus.Send(new AlterarSensorPosicaoPrecisoAnalogico(
                                                                    IdentidadeDispositivo,
                                                                    VelocidadeLinear,
                                                                    VelocidadeAngular)).WithSync();
        // The third message binds the sensor to the analog inputs with Y passed before X. The
        // first failure of the position, speed and input messages is reported.
        AvisosComponenteSimulado avisoEntradas = await Bus.Send(new AlterarSensorPosicaoPrecisoAnalogico(
                                                                                IdentidadeDispositivo,
                                                                                EntradaAnalogicaEixoY.Identidade,
                                                                                EntradaAnalogicaEixoX.Identidade)).WithSync();
        // Example: position Sucesso, speed failing, inputs failing gives the speed failure.
        aviso = new[] { avisos, aviso, avisoEntradas }.FirstOrDefault(a => a != AvisosComponenteSimulado.Sucesso, AvisosComponenteSimulado.Sucesso);
        // A setup failure is shown, but the sensor lookup below still runs.
        if (aviso != AvisosComponenteSimulado.Sucesso)
        {
            await messageDialog.ShowAsync(aviso.ToString(),
                                          $"Erro na Inicializacao do Sensor Posicao Preciso Analogico", EventLevel.Error).WithSync();
        }
        ObterTodosComponentesConectados obter = new(IdentidadeDispositivo,
                                                    FabricaIdentidadeTipoComponente.SensorPosicaoPreciso);
        Result<Componente[], AvisosComponente> consulta = await Bus.Send(obter).WithSync();


        // An empty list counts as a failure, so the method returns before PosicaoConectado is set
        // or the event is raised.
        if (!consulta.TryGetValue(out Componente[]? componentes, out var error) || componentes.Length == 0)
        {
            await messageDialog.ShowAsync(error.ToString(), "Erro: Nenhum sensor de posicao encontrado", EventLevel.Error).WithSync();
            return;
        }
        // When several sensors are listed, the last one is kept.
        SensorPosicaoPrecisoAnalogico.Identidade = componentes.LastOrDefault().Identidade;
        PosicaoConectado = true;
        // Raised only on this success path, after the identity and flag are set.
        SensorAnalogicoInitialized(this, EventArgs.Empty);
    }
    /// <summary>
    /// Adopts the given device, rescans ports and takes the first one; setup then continues from
    /// the status handler once notifications arrive.
    /// </summary>
    public async Task LigarSensorPosicaoAnalogicoPorCompleto(IdentidadeDispositivo identidadeDispositivo)
    {
        IdentidadeDispositivo = identidadeDispositivo;
        await AtualizarPortaSerial().WithSync();
        await ConectarPortaSerial().WithSync();
    }
    /// <summary>
    /// Takes the device, port and baud rate from the application parameters without rescanning,
    /// falling back to the default port and 115200 when either is null.
    /// </summary>
    public async Task LigarSensorPosicaoAnalogicoPorCompleto(DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> dispositivoAplicativo)
    {
        IdentidadeDispositivo = dispositivoAplicativo.Identidade.IdentidadeDispositivo;
        PortaSelecionada = dispositivoAplicativo.Parametros.Porta ?? "dev/ttyHSL0";
        BaundrateSelecionado = dispositivoAplicativo.Parametros.Baudrate ?? 115200;
        await ConectarPortaSerial().WithSync();
    }
    /// <summary>
    /// Keeps the current device identity and only rescans and connects.
    /// </summary>
    public async Task LigarSensorPosicaoAnalogicoPorCompleto()
    {
        await AtualizarPortaSerial().WithSync();
        await ConectarPortaSerial().WithSync();
    }
    /// <summary>
    /// Releases only the status subscription; no disconnect message is sent.
    /// </summary>
    public void Dispose()
    {
        disposableContainer.Dispose();
    }
    /// <summary>
    /// Must follow BuscarAnalogicas, since it walks the identities listed there; inputs 11 and 12
    /// replace the X and Y objects with the ones read from the bus, and Z is left alone.
    /// </summary>
    public async Task TaskConfiguracaoEntradaAnalogica()
    {
        if (SensoresAnalogicos != null && SensoresAnalogicos.Count > 0)
        {
            foreach (var identidade in SensoresAnalogicos)
            {
                ObterEntradaAnalogica obter = new(IdentidadeDispositivo, identidade);
                Result<EntradaAnalogica, AvisosEntradaAnalogica> consulta = await Bus.Send(obter).WithSync();
                // A failed read is shown and the loop moves on to the next input.
                if (!consulta.TryGetValue(out EntradaAnalogica? componente, out var aviso))
                {
                    await messageDialog.ShowAsync(consulta.ToString(), $"Erro ao Consultar EntAnal: {identidade}", EventLevel.Error).WithSync();
                    continue;
                }
                if (componente.Identidade.Valor == 11)
                {
                    // The fetched object replaces the old one, so later status notifications
                    // update this instance.
                    EntradaAnalogicaEixoX = componente;
                    await ValidarConfigEntradaAnalogica(EntradaAnalogicaEixoX).WithSync();
                }
                if (componente.Identidade.Valor == 12)
                {
                    EntradaAnalogicaEixoY = componente;
                    await ValidarConfigEntradaAnalogica(EntradaAnalogicaEixoY).WithSync();
                }
            }
        }
    }
    /// <summary>
    /// Runs for each StatusEntradaAnalogicaAlterado notification once ConectarPortaSerial has
    /// subscribed it.
    /// </summary>
    private async Task TaskStatusEntradaAnalogicaAlterado(StatusEntradaAnalogicaAlterado notification, CancellationToken cancellationToken)
    {
        // The first notification serves only as the sign that the network is up: it triggers
        // discovery and sensor setup, and its status value is not applied.
        if (!inicializado)
        {
            inicializado = true;
            await BuscarAnalogicas().WithSync();
            await ConectarSensorPosicaoAnalogico().WithSync();
            return;
        }
        // Later notifications are matched by identity to X, then Y; Z and other inputs are
        // ignored.
        if (notification.IdentidadeComponente == EntradaAnalogicaEixoX.Identidade) { EntradaAnalogicaEixoX.Status = notification.StatusEntradaAnalogica; return; }
        if (notification.IdentidadeComponente == EntradaAnalogicaEixoY.Identidade) { EntradaAnalogicaEixoY.Status = notification.StatusEntradaAnalogica; return; }

    }
    private async Task ValidarConfigEntradaAnalogica(EntradaAnalogica entradaAnalogica)
    {
        // When the configuration already matches the default, no message is sent.
        if (entradaAnalogica.Configuracao == ConfiguracaoEntradaAnalogicaPadrao) return;
        ConfigurarEntradaAnalogica alterar = new(IdentidadeDispositivo, entradaAnalogica.Identidade, ConfiguracaoEntradaAnalogicaPadrao);
        AvisosEntradaAnalogica consulta = await Bus.Send(alterar).WithSync();
        // A rejected configuration is shown and the input keeps its previous configuration object.
        if (consulta != AvisosEntradaAnalogica.Sucesso)
            await messageDialog.ShowAsync(consulta.ToString(), $"Erro na Configurar", EventLevel.Error).WithSync();
    }
}
