/*
 * Starts or stops the simulated position sensor of a harvest device according to the sensor type
 * chosen and whether precise positioning is wanted. Both public overloads check the device
 * identity, branch first on the precise flag and then on the sensor type, and hand off to private
 * helpers that either send an AlterarSensorPosicao message on the bus or call the shared analog
 * sensor communication object. The serial helpers take port, baud rate and antenna type from the
 * stored application device, each falling back to a default when missing. A start whose returned
 * warning is not Ok opens a message dialog, while the stop helpers discard the reply. The overload
 * that takes the whole application device also sets and switches on the shared serial port after
 * its switch, whichever branch ran.
 */
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.DispositivoAplicativos;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.InicializacaoDados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloBasico;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Presentation.View;
using Solribex.Validation;

namespace Solribex.Maquina.Controladores.Colheita.ModeloApresentacao.Aplicativos.InicializacaoDados;

/// <summary>
/// Holds no state of its own besides the four injected collaborators, so the same instance can be
/// reused for any number of devices; every call works only from the arguments and from what the
/// repository returns.
/// </summary>
public class SelecaoTipoSensorPosicao
{
    /// <summary>
    /// Carries every command and repository query; each start and stop helper goes through it, and
    /// the repository calls receive it as their first argument.
    /// </summary>
    private readonly Bus bus;
    /// <summary>
    /// Shows start failures only; none of the stop paths report anything to the user.
    /// </summary>
    private readonly MessageDialog messageDialog;
    /// <summary>
    /// Used only by the analog start helpers, which delegate the whole start to it instead of
    /// sending a bus message themselves.
    /// </summary>
    private readonly ComunicacaoSensorAnalogico comunicacaoSensorAnalogico;
    /// <summary>
    /// Shared serial communication object whose selected port is overwritten by the device-based
    /// overload on every call, so the last call decides which port it holds.
    /// </summary>
    private readonly ComunicacaoPortaSerial comunicacaoPortaSerial;

    public SelecaoTipoSensorPosicao(Bus bus, MessageDialog messageDialog, ComunicacaoSensorAnalogico comunicacaoSensorAnalogico, ComunicacaoPortaSerial comunicacaoPortaSerial)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
        this.comunicacaoSensorAnalogico = comunicacaoSensorAnalogico;
        this.comunicacaoPortaSerial = comunicacaoPortaSerial;
    }

    /// <summary>
    /// Entry point keyed by device identity only; serial start and stop load the stored parameters
    /// through the repository, while the analog, file and FlightGear paths need nothing beyond the
    /// identity.
    /// </summary>
    public async Task SelecionarTipoSensorPosicao(IdentidadeDispositivo identidadeDispositivo, TipoSensorPosicao tipoSensorPosicao, bool inicializar = true, bool posicaoPreciso = true)
    {
        // A null identity makes the call a silent no-op, which also keeps the Requires.NotNull
        // checks in the helpers from throwing on this path.
        if (identidadeDispositivo == null)
            return;

        // The precise flag changes only the start helper that is picked; every stop call is the
        // same in both halves.
        if (posicaoPreciso)
        {
            switch (tipoSensorPosicao)
            {
                // Both analog start variants end in the same
                // LigarSensorPosicaoAnalogicoPorCompleto call, so here the precise flag makes no
                // difference in behaviour.
                case TipoSensorPosicao.SensorPosicaoAnalogico:
                    if (inicializar)
                        await InicializarSensorAnalogicoPreciso(identidadeDispositivo).WithSync();
                    else
                        await FinalizarSensorAnalogico(identidadeDispositivo).WithSync();
                    break;
                case TipoSensorPosicao.SensorPosicaoArquivo:
                    if (inicializar)
                        await InicializarSetupArquivoColheitaPreciso(identidadeDispositivo).WithSync();
                    else
                        await FinalizarSetupArquivoColheita(identidadeDispositivo).WithSync();
                    break;
                case TipoSensorPosicao.SensorPosicaoFlightGear:
                    if (inicializar)
                        await InicializarSetupFlightGearColheitaPreciso(identidadeDispositivo).WithSync();
                    else
                        await FinalizarSetupFlightGearColheita(identidadeDispositivo).WithSync();
                    break;
                // All listed serial receiver types share one helper; the concrete receiver sent
                // with the command comes from the stored TipoAntena, not from this
                // tipoSensorPosicao value.
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialPADRING:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialAGRODENS:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSPAPS:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC11:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC212LG256:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC211LEICA:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_S050_IN:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_SW201_C1:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_SW200_C2:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_SW202_C3:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_IDMACH_C4:
                    if (inicializar)
                        await InicializarSetupPortaSerialColheitaPreciso(identidadeDispositivo).WithSync();
                    else
                        await FinalizarSetupPortaSerialColheita(identidadeDispositivo).WithSync();
                    break;
                // These network and bus types fall through with no command, and any type not
                // listed, including SensorPosicaoDesconhecido, is ignored the same way, with no
                // exception and no dialog.
                case TipoSensorPosicao.SensorPosicaoPrecisoTcp:
                case TipoSensorPosicao.SensorPosicaoPrecisoI2C:
                case TipoSensorPosicao.SensorPosicaoPrecisoSPI:
                case TipoSensorPosicao.SensorPosicaoPrecisoCAN:
                case TipoSensorPosicao.SensorPosicaoPrecisoUDP:
                    break;
            }
        }
        else
        {
            switch (tipoSensorPosicao)
            {
                case TipoSensorPosicao.SensorPosicaoAnalogico:
                    if (inicializar)
                        await InicializarSensorAnalogico(identidadeDispositivo).WithSync();
                    else
                        await FinalizarSensorAnalogico(identidadeDispositivo).WithSync();
                    break;
                // The non-precise file start differs from the precise one only in the number
                // passed with the command, 50 here against 20 there.
                case TipoSensorPosicao.SensorPosicaoArquivo:
                    if (inicializar)
                        await InicializarSetupArquivoColheita(identidadeDispositivo).WithSync();
                    else
                        await FinalizarSetupArquivoColheita(identidadeDispositivo).WithSync();
                    break;
                case TipoSensorPosicao.SensorPosicaoFlightGear:
                    if (inicializar)
                        await InicializarSetupFlightGearColheita(identidadeDispositivo).WithSync();
                    else
                        await FinalizarSetupFlightGearColheita(identidadeDispositivo).WithSync();
                    break;
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialPADRING:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialAGRODENS:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSPAPS:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC11:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC212LG256:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC211LEICA:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_S050_IN:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_SW201_C1:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_SW200_C2:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_SW202_C3:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_IDMACH_C4:
                    if (inicializar)
                        await InicializarSetupPortaSerialColheita(identidadeDispositivo).WithSync();
                    else
                        await FinalizarSetupPortaSerialColheita(identidadeDispositivo).WithSync();
                    break;
                case TipoSensorPosicao.SensorPosicaoPrecisoTcp:
                case TipoSensorPosicao.SensorPosicaoPrecisoI2C:
                case TipoSensorPosicao.SensorPosicaoPrecisoSPI:
                case TipoSensorPosicao.SensorPosicaoPrecisoCAN:
                case TipoSensorPosicao.SensorPosicaoPrecisoUDP:
                    break;
            }
        }
    }


    /// <summary>
    /// Same routing as the identity overload, but the analog and serial helpers receive the device
    /// object and use its parameters directly instead of looking them up again.
    /// </summary>
    public async Task SelecionarTipoSensorPosicao(DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> dispositivoAplicativo, TipoSensorPosicao tipoSensorPosicao, bool inicializar = true, bool posicaoPreciso = true)
    {
        // Only the nested identity is checked; dispositivoAplicativo and its Identidade must not
        // be null, since they are dereferenced before the check can return.
        if (dispositivoAplicativo.Identidade.IdentidadeDispositivo == null)
            return;

        if (posicaoPreciso)
        {
            switch (tipoSensorPosicao)
            {
                case TipoSensorPosicao.SensorPosicaoAnalogico:
                    // The analog start gets the whole device object, so the analog communication
                    // object can read the parameters without a repository lookup.
                    if (inicializar)
                        await InicializarSensorAnalogicoPreciso(dispositivoAplicativo).WithSync();
                    else
                        await FinalizarSensorAnalogico(dispositivoAplicativo.Identidade.IdentidadeDispositivo).WithSync();
                    break;
                case TipoSensorPosicao.SensorPosicaoArquivo:
                    if (inicializar)
                        await InicializarSetupArquivoColheitaPreciso(dispositivoAplicativo.Identidade.IdentidadeDispositivo).WithSync();
                    else
                        await FinalizarSetupArquivoColheita(dispositivoAplicativo.Identidade.IdentidadeDispositivo).WithSync();
                    break;
                case TipoSensorPosicao.SensorPosicaoFlightGear:
                    if (inicializar)
                        await InicializarSetupFlightGearColheitaPreciso(dispositivoAplicativo.Identidade.IdentidadeDispositivo).WithSync();
                    else
                        await FinalizarSetupFlightGearColheita(dispositivoAplicativo.Identidade.IdentidadeDispositivo).WithSync();
                    break;
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialPADRING:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialAGRODENS:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSPAPS:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC11:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC212LG256:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC211LEICA:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_S050_IN:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_SW201_C1:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_SW200_C2:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_SW202_C3:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_IDMACH_C4:
                    // Serial start and stop use the in-memory parameters as given; unlike the
                    // identity path, a stored 9600 baud rate is not rewritten to 115200 here.
                    if (inicializar)
                        await InicializarSetupPortaSerialColheitaPreciso(dispositivoAplicativo).WithSync();
                    else
                        await FinalizarSetupPortaSerialColheita(dispositivoAplicativo).WithSync();
                    break;
                case TipoSensorPosicao.SensorPosicaoPrecisoTcp:
                case TipoSensorPosicao.SensorPosicaoPrecisoI2C:
                case TipoSensorPosicao.SensorPosicaoPrecisoSPI:
                case TipoSensorPosicao.SensorPosicaoPrecisoCAN:
                case TipoSensorPosicao.SensorPosicaoPrecisoUDP:
                    break;
            }
        }
        else
        {
            switch (tipoSensorPosicao)
            {
                // Analog stop still goes through the identity, since FinalizarSensorAnalogico
                // needs nothing else.
                case TipoSensorPosicao.SensorPosicaoAnalogico:
                    if (inicializar)
                        await InicializarSensorAnalogico(dispositivoAplicativo).WithSync();
                    else
                        await FinalizarSensorAnalogico(dispositivoAplicativo.Identidade.IdentidadeDispositivo).WithSync();
                    break;
                case TipoSensorPosicao.SensorPosicaoArquivo:
                    if (inicializar)
                        await InicializarSetupArquivoColheita(dispositivoAplicativo.Identidade.IdentidadeDispositivo).WithSync();
                    else
                        await FinalizarSetupArquivoColheita(dispositivoAplicativo.Identidade.IdentidadeDispositivo).WithSync();
                    break;
                case TipoSensorPosicao.SensorPosicaoFlightGear:
                    if (inicializar)
                        await InicializarSetupFlightGearColheita(dispositivoAplicativo.Identidade.IdentidadeDispositivo).WithSync();
                    else
                        await FinalizarSetupFlightGearColheita(dispositivoAplicativo.Identidade.IdentidadeDispositivo).WithSync();
                    break;
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialPADRING:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialAGRODENS:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSPAPS:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC11:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC212LG256:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC211LEICA:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_S050_IN:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_SW201_C1:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_SW200_C2:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_SW202_C3:
                case TipoSensorPosicao.SensorPosicaoPrecisoSerialSWALLOW_IDMACH_C4:
                    if (inicializar)
                        await InicializarSetupPortaSerialColheita(dispositivoAplicativo).WithSync();
                    else
                        await FinalizarSetupPortaSerialColheita(dispositivoAplicativo).WithSync();
                    break;
                case TipoSensorPosicao.SensorPosicaoPrecisoTcp:
                case TipoSensorPosicao.SensorPosicaoPrecisoI2C:
                case TipoSensorPosicao.SensorPosicaoPrecisoSPI:
                case TipoSensorPosicao.SensorPosicaoPrecisoCAN:
                case TipoSensorPosicao.SensorPosicaoPrecisoUDP:
                    break;
            }
        }

        // Runs after the switch in every case, including stops, file, FlightGear, network types
        // and unlisted types; with no stored port, a fixed fallback port string is assigned
        // instead.
        comunicacaoPortaSerial.PortaSelecionada = dispositivoAplicativo.Parametros.Porta ?? "dev/ttyHSL0";

        // The port must be assigned before this call, which switches on the serial link for the
        // device identity on the port just set.
        await comunicacaoPortaSerial.LigarPortaSerialPorCompleto(dispositivoAplicativo.Identidade.IdentidadeDispositivo).WithSync();
    }

    #region Tipo de Sensor Preciso Por Porta Serial

    /// <summary>
    /// Non-precise serial start for the identity overload; identidadeDispositivo serves both as the
    /// device key and as the second lookup argument of ObterOuInicializar.
    /// </summary>
    private async Task InicializarSetupPortaSerialColheita(IdentidadeDispositivo identidadeDispositivo)
    {
        Requires.NotNull(identidadeDispositivo, nameof(identidadeDispositivo));

        // The lookup result is only used through TryGetValue below; when no device comes back, the
        // command is built entirely from defaults.
        var consultaDispAplicativo = await RepositorioDispositivoAplicativoColheitaFlorestal.ObterOuInicializar(bus, identidadeDispositivo, identidadeDispositivo).WithSync();

        AvisosComponenteSimulado avisosSensorPosicao;

        // The out avisos value is not read; a failed lookup simply selects the all-defaults branch
        // below.
        if (consultaDispAplicativo.TryGetValue(out DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>? dispositivoAplicativo, out AvisosDispositivoAplicativo avisos))
        {
            // Normalises the stored baud rate: a stored 9600 becomes 115200, is persisted with
            // Alterar and then sent; a stored 57600 is sent unchanged; a null is sent as 115200 by
            // the ?? below but is not persisted.
            if (dispositivoAplicativo.Parametros.Baudrate == 9600)
            {
                dispositivoAplicativo.Parametros.Baudrate = 115200;
                // Persisting before sending keeps the repository and the started sensor on the
                // same baud rate, so a later stop that reads the repository reuses 115200.
                await RepositorioDispositivoAplicativoColheitaFlorestal.Alterar(bus, identidadeDispositivo, dispositivoAplicativo).WithSync();
            }

            // Each missing field takes its own default, so a device with a port but no antenna
            // type still starts on its own port with the default receiver type.
            avisosSensorPosicao =
                await bus.Send(new AlterarSensorPosicaoSerial(identidadeDispositivo, true, dispositivoAplicativo.Parametros.Porta ?? "dev/ttyHSL1", dispositivoAplicativo.Parametros.Baudrate ?? 115200,
                    true, dispositivoAplicativo.Parametros.TipoAntena ?? TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC211LEICA)).WithSync();
        }
        else
        {
            // Used when the lookup yields no device: fixed port, 115200 baud and the default
            // receiver type, with nothing written back to the repository.
            avisosSensorPosicao =
                await bus.Send(new AlterarSensorPosicaoSerial(identidadeDispositivo, true, "dev/ttyHSL1", 115200, true, TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC211LEICA)).WithSync();
        }

        // Any warning other than Ok shows a dialog whose text is the warning's enum name; the
        // method still completes normally and the caller sees no error.
        if (avisosSensorPosicao != AvisosComponenteSimulado.Ok)
            await messageDialog.ShowAsync("Erro ao iniciar Simulador de Sensor de Posicao Serial", avisosSensorPosicao.ToString()).WithSync();
    }


    /// <summary>
    /// Device-object variant of the non-precise serial start; no lookup and no baud normalisation,
    /// only the per-field defaults.
    /// </summary>
    private async Task InicializarSetupPortaSerialColheita(DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> dispositivoAplicativo)
    {
        // As in the identity-based overload, a failed start is shown with the warning.
        AvisosComponenteSimulado avisosSensorPosicao = await bus.Send(new AlterarSensorPosicaoSerial(dispositivoAplicativo.Identidade.IdentidadeDispositivo, true, dispositivoAplicativo.Parametros.Porta ?? "dev/ttyHSL1", dispositivoAplicativo.Parametros.Baudrate ?? 115200, true, dispositivoAplicativo.Parametros.TipoAntena ?? TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC211LEICA)).WithSync();

        if (avisosSensorPosicao != AvisosComponenteSimulado.Ok)
            await messageDialog.ShowAsync("Erro ao iniciar Simulador de Sensor de Posicao Serial", avisosSensorPosicao.ToString()).WithSync();
    }

    /// <summary>
    /// Precise counterpart of the identity-based serial start: same lookup, same 9600 to 115200
    /// rewrite and the same defaults, but it sends AlterarSensorPosicaoPrecisoSerial.
    /// </summary>
    private async Task InicializarSetupPortaSerialColheitaPreciso(IdentidadeDispositivo identidadeDispositivo)
    {
        Requires.NotNull(identidadeDispositivo, nameof(identidadeDispositivo));

        var consultaDispAplicativo = await RepositorioDispositivoAplicativoColheitaFlorestal.ObterOuInicializar(bus, identidadeDispositivo, identidadeDispositivo).WithSync();

        AvisosComponenteSimulado avisosSensorPosicao;

        // As in the non-precise version, the avisos out value is unused and only the success of
        // TryGetValue matters.
        if (consultaDispAplicativo.TryGetValue(out DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>? dispositivoAplicativo, out AvisosDispositivoAplicativo avisos))
        {
            if (dispositivoAplicativo.Parametros.Baudrate == 9600)
            {
                dispositivoAplicativo.Parametros.Baudrate = 115200;
                await RepositorioDispositivoAplicativoColheitaFlorestal.Alterar(bus, identidadeDispositivo, dispositivoAplicativo).WithSync();
            }

            // Worked case: stored Porta null, Baudrate 9600 and TipoAntena set gives the fallback
            // port, 115200 (already persisted above) and the stored antenna type.
            avisosSensorPosicao = await bus.Send(new AlterarSensorPosicaoPrecisoSerial(identidadeDispositivo, true, dispositivoAplicativo.Parametros.Porta ?? "dev/ttyHSL1", dispositivoAplicativo.Parametros.Baudrate ?? 115200, true, dispositivoAplicativo.Parametros.TipoAntena ?? TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC211LEICA)).WithSync();
        }
        else
        {
            // No stored device gives the same fixed port, baud rate and receiver type as the
            // non-precise fallback, but in the precise message.
            avisosSensorPosicao = await bus.Send(new AlterarSensorPosicaoPrecisoSerial(identidadeDispositivo, true, "dev/ttyHSL1", 115200, true, TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC211LEICA)).WithSync();
        }

        // Unlike the non-precise path, the dialog shows one fixed text without the warning value,
        // so the warning's enum name is not shown to the user.
        if (avisosSensorPosicao != AvisosComponenteSimulado.Ok)
            await messageDialog.ShowAsync("Error iniciar simulador sensor").WithSync();
    }

    /// <summary>
    /// The precise serial command is sent with the device's own parameters and the same per-field
    /// defaults. A failed start shows the same dialog as the identity-based overload.
    /// </summary>
    private async Task InicializarSetupPortaSerialColheitaPreciso(DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> dispositivoAplicativo)
    {
        // Sends the precise serial command straight from the passed parameters; a stored 9600 baud
        // rate is sent as 9600 because nothing rewrites it here.
        AvisosComponenteSimulado avisosSensorPosicao = await bus
            .Send(new AlterarSensorPosicaoPrecisoSerial(dispositivoAplicativo.Identidade.IdentidadeDispositivo, true, dispositivoAplicativo.Parametros.Porta ?? "dev/ttyHSL1", dispositivoAplicativo.Parametros.Baudrate ?? 115200, true, dispositivoAplicativo.Parametros.TipoAntena ?? TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC211LEICA)).WithSync();

        if (avisosSensorPosicao != AvisosComponenteSimulado.Ok)
            await messageDialog.ShowAsync("Error iniciar simulador sensor").WithSync();
    }

    #endregion

    #region Tipo de Sensor Posicao Por Analogico

    /// <summary>
    /// Analog start helpers send no bus message themselves and show no dialog; any failure handling
    /// belongs to the analog communication object.
    /// </summary>
    private async Task InicializarSensorAnalogico(DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> dispositivoAplicativo)
    {
        await comunicacaoSensorAnalogico.LigarSensorPosicaoAnalogicoPorCompleto(dispositivoAplicativo).WithSync();
    }

    /// <summary>
    /// Same call as InicializarSensorAnalogico with the same argument, so choosing precise analog
    /// changes nothing at this level.
    /// </summary>
    private async Task InicializarSensorAnalogicoPreciso(DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> dispositivoAplicativo)
    {
        await comunicacaoSensorAnalogico.LigarSensorPosicaoAnalogicoPorCompleto(dispositivoAplicativo).WithSync();
    }

    /// <summary>
    /// Identity-based analog start; the communication object gets only the identity and must
    /// resolve any parameters itself.
    /// </summary>
    private async Task InicializarSensorAnalogico(IdentidadeDispositivo identidade)
    {
        await comunicacaoSensorAnalogico.LigarSensorPosicaoAnalogicoPorCompleto(identidade).WithSync();
    }

    private async Task InicializarSensorAnalogicoPreciso(IdentidadeDispositivo identidade)
    {
        await comunicacaoSensorAnalogico.LigarSensorPosicaoAnalogicoPorCompleto(identidade).WithSync();
    }
    #endregion

    #region Setup Tipo Sensor Posicao Por Arquivo

    /// <summary>
    /// Non-precise file-based start; the file argument is always an empty string.
    /// </summary>
    private async Task InicializarSetupArquivoColheita(IdentidadeDispositivo identidadeDispositivo)
    {
        Requires.NotNull(identidadeDispositivo, nameof(identidadeDispositivo));

        // The number passed here is 50, against 20 in the precise variant; it is the only
        // difference between the two commands.
        AvisosComponenteSimulado avisoSimulador = await bus.Send(new AlterarSensorPosicaoPrecisoArquivo(identidadeDispositivo, 50, string.Empty)).WithSync();

        if (avisoSimulador != AvisosComponenteSimulado.Ok)
            await messageDialog.ShowAsync("Error iniciar sensor arquivo").WithSync();
    }

    /// <summary>
    /// Precise file-based start; the stop for both variants goes through
    /// FinalizarSetupArquivoColheita, which sends a different message type.
    /// </summary>
    private async Task InicializarSetupArquivoColheitaPreciso(IdentidadeDispositivo identidadeDispositivo)
    {
        Requires.NotNull(identidadeDispositivo, nameof(identidadeDispositivo));

        // Same command and empty string as the non-precise start, with 20 in place of 50.
        AvisosComponenteSimulado avisoSimulador = await bus.Send(new AlterarSensorPosicaoPrecisoArquivo(identidadeDispositivo, 20, string.Empty)).WithSync();

        if (avisoSimulador != AvisosComponenteSimulado.Ok)
            await messageDialog.ShowAsync("Error iniciar sensor arquivo preciso").WithSync();
    }
    #endregion

    #region Sensor Posicao Por FlightGear

    /// <summary>
    /// FlightGear start with a fixed local host string; nothing from the device parameters is used.
    /// </summary>
    private async Task InicializarSetupFlightGearColheita(IdentidadeDispositivo identidadeDispositivo)
    {
        Requires.NotNull(identidadeDispositivo, nameof(identidadeDispositivo));

        // Precise and non-precise FlightGear starts send exactly this command and differ only in
        // the dialog text shown on failure.
        AvisosComponenteSimulado avisoSimulador = await bus.Send(new AlterarSensorPosicaoPrecisoFligthGear(identidadeDispositivo, true, "127.0.0.1")).WithSync();

        if (avisoSimulador != AvisosComponenteSimulado.Ok)
            await messageDialog.ShowAsync("Error iniciar sensor posicao flightgear").WithSync();
    }

    /// <summary>
    /// Kept separate from the non-precise start only for its own failure message.
    /// </summary>
    private async Task InicializarSetupFlightGearColheitaPreciso(IdentidadeDispositivo identidadeDispositivo)
    {
        Requires.NotNull(identidadeDispositivo, nameof(identidadeDispositivo));

        AvisosComponenteSimulado avisoSimulador = await bus.Send(new AlterarSensorPosicaoPrecisoFligthGear(identidadeDispositivo, true, "127.0.0.1")).WithSync();

        if (avisoSimulador != AvisosComponenteSimulado.Ok)
            await messageDialog.ShowAsync("Error iniciar sensor posicao flightgear preciso").WithSync();
    }
    #endregion

    /// <summary>
    /// Device-object stop; the reply is awaited but not checked, so a failed stop shows nothing.
    /// </summary>
    private async Task FinalizarSetupPortaSerialColheita(DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> dispositivoAplicativo)
    {
        // Like the identity-based overload, a missing Baudrate or TipoAntena takes the same
        // default as at the start.
        await bus.Send(new AlterarSensorPosicaoSerial(dispositivoAplicativo.Identidade.IdentidadeDispositivo, false, dispositivoAplicativo.Parametros.Porta ?? "dev/ttyHSL1", dispositivoAplicativo.Parametros.Baudrate ?? 115200, true,
                                                                  dispositivoAplicativo.Parametros.TipoAntena ?? TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC211LEICA)).WithSync();
    }

    /// <summary>
    /// Identity-based serial stop; it reads the stored parameters through
    /// TaskObterDispositivoAplicativo so the stop targets the same port the start used.
    /// </summary>
    private async Task FinalizarSetupPortaSerialColheita(IdentidadeDispositivo identidadeDispositivo)
    {
        // A failed lookup comes back as null rather than throwing, which selects the fallback
        // branch below.
        DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>? dispositivoAplicativo = await TaskObterDispositivoAplicativo(identidadeDispositivo).WithSync();

        // With a stored device the stop mirrors the start settings; a stored 9600 baud rate
        // reaches here already rewritten only if an identity-based start ran before.
        if (dispositivoAplicativo != null)
        {
            // The switch-off command reuses the stored port, baud rate and antenna type, each
            // with the same default as at the start.
            await bus.Send(new AlterarSensorPosicaoSerial(identidadeDispositivo, false, dispositivoAplicativo.Parametros.Porta ?? "dev/ttyHSL1", dispositivoAplicativo.Parametros.Baudrate ?? 115200, true,
                                                                  dispositivoAplicativo.Parametros.TipoAntena ?? TipoSensorPosicao.SensorPosicaoPrecisoSerialWHEREFORMINC211LEICA)).WithSync();
        }
        else
        {
            // With no stored device the stop still goes out, with the fixed port, baud rate 0,
            // false for the second flag and the unknown sensor type.
            await bus.Send(new AlterarSensorPosicaoSerial(identidadeDispositivo, false, "dev/ttyHSL1", 0, false, TipoSensorPosicao.SensorPosicaoDesconhecido)).WithSync();
        }
    }

    /// <summary>
    /// Returns an already completed task and sends nothing, so stopping a FlightGear sensor leaves
    /// the simulator untouched.
    /// </summary>
    private Task FinalizarSetupFlightGearColheita(IdentidadeDispositivo identidadeDispositivo)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// One stop for both file variants; it sends AlterarSensorPosicaoArquivo with false and an
    /// empty string, not the precise file message the starts send.
    /// </summary>
    private async Task FinalizarSetupArquivoColheita(IdentidadeDispositivo identidadeDispositivo)
    {
        await bus.Send(new AlterarSensorPosicaoArquivo(identidadeDispositivo, false, string.Empty)).WithSync();
    }

    /// <summary>
    /// One stop for both analog variants and both public overloads; only the identity is sent and
    /// the reply is discarded.
    /// </summary>
    private async Task FinalizarSensorAnalogico(IdentidadeDispositivo identidadeDispositivo)
    {
        await bus.Send(new AlterarSensorPosicaoAnalogico(identidadeDispositivo)).WithSync();
    }

    /// <summary>
    /// Returns the stored application device, or null when the repository result carries no device;
    /// the warning value from the lookup is dropped.
    /// </summary>
    private async Task<DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>?> TaskObterDispositivoAplicativo(IdentidadeDispositivo identidadeDispositivo)
    {
        // Unlike the other awaits in this class, this one uses NoSync instead of WithSync.
        var consultaDispAplicativo = await RepositorioDispositivoAplicativoColheitaFlorestal.ObterOuInicializar(bus, identidadeDispositivo, identidadeDispositivo).NoSync();

        // TryGetValue decides the result alone; when it fails, default yields null for this
        // nullable reference type.
        if (consultaDispAplicativo.TryGetValue(out DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>? dispositivoAplicativo, out AvisosDispositivoAplicativo avisos))
            return dispositivoAplicativo;
        else
            return default;
    }
}
