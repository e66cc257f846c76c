/*
 * Tests position-sensor selection and the serial-port and analog-sensor connection models against
 * an in-memory backend. Each test checks which sensor commands end up recorded as switched on for
 * CF-001, which port the electronics connect to, and which dialogs appear. Every test goes through
 * the local Rodar, which registers a SerialPortFactory reporting a fixed list of port names, so
 * port discovery is deterministic. SelecaoTipoSensorPosicao is driven either by device identity,
 * which reads the stored app-device record, or by a record passed in directly. With inicializar
 * false it switches the sensor off instead. LerPosicao and MarcarPosicao send the two messages the
 * serial-port model treats as position events.
 */
using Microsoft.Extensions.DependencyInjection;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Infraestrutura.Native;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.Aplicativos;
using Solribex.Maquina.Controladores.Colheita.ModeloApresentacao.Aplicativos.InicializacaoDados;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.InicializacaoDados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloBasico;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Retaguarda;
using static Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados.TipoSensorPosicao;

namespace ColheitaFlorestal.Tests;

public class SensoresTests
{
    private static readonly IdentidadeDispositivo Dispositivo = new("CF-001");
    /// <summary>
    /// Component 1 of the precise position sensor type is what the analog selection records as
    /// switched on.
    /// </summary>
    private static readonly IdentidadeComponente SensorAnalogico = new(FabricaIdentidadeTipoComponente.SensorPosicaoPreciso, 1);

    [Fact]
    public Task Selecao_por_identidade_liga_cada_familia_com_o_comando_preciso() => Rodar(["dev/ttyHSL1"], async cenario =>
    {
        var selecao = cenario.Obter<SelecaoTipoSensorPosicao>();

        // Each family is selected with posicaoPreciso left at its default. The seed stores a
        // Swallow SW202 antenna in the device's record.
        await selecao.SelecionarTipoSensorPosicao(Dispositivo, SensorPosicaoPrecisoSerialSWALLOW_SW202_C3);
        await selecao.SelecionarTipoSensorPosicao(Dispositivo, SensorPosicaoArquivo);
        await selecao.SelecionarTipoSensorPosicao(Dispositivo, SensorPosicaoFlightGear);
        await selecao.SelecionarTipoSensorPosicao(Dispositivo, SensorPosicaoAnalogico);
        await cenario.Retaguarda.AlterarEntradaAnalogica(Dispositivo, 11, 1.5f);

        var ligados = Ligados(cenario);
        // The serial command carries the stored port dev/ttyHSL0 and the stored antenna, even
        // though the fixed port list offers only dev/ttyHSL1. The precise file command carries 20,
        // where the normal one below carries 50.
        Assert.Equal(new AlterarSensorPosicaoPrecisoSerial(Dispositivo, true, "dev/ttyHSL0", 115200, true, SensorPosicaoPrecisoSerialSWALLOW_SW202_C3), ligados["Serial"]);
        Assert.Equal(new AlterarSensorPosicaoPrecisoArquivo(Dispositivo, 20, ""), ligados["Arquivo"]);
        Assert.Equal(new AlterarSensorPosicaoPrecisoFligthGear(Dispositivo, true, "127.0.0.1"), ligados["FlightGear"]);
        Assert.Equal(SensorAnalogico, ligados["Analogico"]);
        Assert.Empty(cenario.Dialogos);
    }, semear: r => r.DispositivosAplicativo[Dispositivo].Parametros.TipoAntena = SensorPosicaoPrecisoSerialSWALLOW_SW202_C3);

    [Fact]
    public Task Selecao_normal_usa_arquivo_a_50_e_serial_com_padroes_regravando_9600() => Rodar([], async cenario =>
    {
        var selecao = cenario.Obter<SelecaoTipoSensorPosicao>();

        // The seeded record has no port and no antenna and a baudrate of 9600. In normal mode the
        // serial command falls back to dev/ttyHSL1, 115200 and a fixed antenna, although the port
        // list is empty. The stored baudrate is then rewritten to 115200.
        await selecao.SelecionarTipoSensorPosicao(Dispositivo, SensorPosicaoPrecisoSerialPADRING, posicaoPreciso: false);
        await selecao.SelecionarTipoSensorPosicao(Dispositivo, SensorPosicaoArquivo, posicaoPreciso: false);
        await selecao.SelecionarTipoSensorPosicao(Dispositivo, SensorPosicaoFlightGear, posicaoPreciso: false);

        var ligados = Ligados(cenario);
        Assert.Equal(new AlterarSensorPosicaoSerial(Dispositivo, true, "dev/ttyHSL1", 115200, true, SensorPosicaoPrecisoSerialWHEREFORMINC211LEICA), ligados["Serial"]);
        Assert.Equal(115200u, cenario.Retaguarda.DispositivosAplicativo[Dispositivo].Parametros.Baudrate);
        Assert.Equal(new AlterarSensorPosicaoPrecisoArquivo(Dispositivo, 50, ""), ligados["Arquivo"]);
        // FlightGear sends the same command type in normal and precise mode.
        Assert.Equal(new AlterarSensorPosicaoPrecisoFligthGear(Dispositivo, true, "127.0.0.1"), ligados["FlightGear"]);
        Assert.Empty(cenario.Dialogos);
    }, semear: r => r.DispositivosAplicativo[Dispositivo] = Registro(null, 9600, null));

    [Fact]
    public Task Falhas_ao_ligar_sensores_aparecem_em_dialogos() => Rodar([], async cenario =>
    {
        var selecao = cenario.Obter<SelecaoTipoSensorPosicao>();
        // An unknown device makes every start fail, and each failure becomes a dialog of the form
        // message | code. Only the normal serial start reports a code. The order follows the
        // loops: for each family, normal mode first, then precise.
        var desconhecido = new IdentidadeDispositivo("CF-999");

        foreach (var tipo in new[] { SensorPosicaoPrecisoSerialSPAPS, SensorPosicaoArquivo, SensorPosicaoFlightGear })
            foreach (bool preciso in new[] { false, true })
                await selecao.SelecionarTipoSensorPosicao(desconhecido, tipo, posicaoPreciso: preciso);

        Assert.Equal(
        [
            "Erro ao iniciar Simulador de Sensor de Posicao Serial | DispositivoDesconectado",
            "Error iniciar simulador sensor | ",
            "Error iniciar sensor arquivo | ",
            "Error iniciar sensor arquivo preciso | ",
            "Error iniciar sensor posicao flightgear | ",
            "Error iniciar sensor posicao flightgear preciso | ",
        ], cenario.Dialogos);
    });

    [Fact]
    public Task Tcp_I2C_SPI_CAN_e_UDP_nao_ligam_nada() => Rodar(["dev/ttyHSL0"], async cenario =>
    {
        var selecao = cenario.Obter<SelecaoTipoSensorPosicao>();

        // Tcp, I2C, SPI, CAN and UDP types, in both modes, switch no sensor on, connect no port
        // and show no dialog.
        foreach (var tipo in new[] { SensorPosicaoPrecisoTcp, SensorPosicaoPrecisoI2C, SensorPosicaoPrecisoSPI, SensorPosicaoPrecisoCAN, SensorPosicaoPrecisoUDP })
            foreach (bool preciso in new[] { false, true })
                await selecao.SelecionarTipoSensorPosicao(Dispositivo, tipo, posicaoPreciso: preciso);

        Assert.Empty(Ligados(cenario));
        Assert.Null(cenario.Retaguarda.EletronicaDe(Dispositivo).PortaConectada);
        Assert.Empty(cenario.Dialogos);
    });

    [Fact]
    public Task Desligar_por_identidade_envia_os_comandos_de_desligar() => Rodar(["dev/ttyHSL0"], async cenario =>
    {
        var selecao = cenario.Obter<SelecaoTipoSensorPosicao>();
        TipoSensorPosicao[] tipos = [SensorPosicaoPrecisoSerialWHEREFORMINC11, SensorPosicaoArquivo, SensorPosicaoAnalogico];
        foreach (var tipo in tipos)
            await selecao.SelecionarTipoSensorPosicao(Dispositivo, tipo);
        // The analog input change comes after the three selections and before the count of three
        // switched-on sensors.
        await cenario.Retaguarda.AlterarEntradaAnalogica(Dispositivo, 12, 2.0f);
        Assert.Equal(3, Ligados(cenario).Count);
        // Clearing the stored baudrate and antenna before switching off shows that switch-off
        // works without them.
        var parametros = cenario.Retaguarda.DispositivosAplicativo[Dispositivo].Parametros;
        (parametros.Baudrate, parametros.TipoAntena) = (null, null);

        // With inicializar false, each selection sends a switch-off. This empties the record of
        // switched-on sensors and removes the analog component from the electronics.
        foreach (var tipo in tipos)
            await selecao.SelecionarTipoSensorPosicao(Dispositivo, tipo, inicializar: false, posicaoPreciso: false);

        Assert.Empty(Ligados(cenario));
        Assert.DoesNotContain(SensorAnalogico, cenario.Retaguarda.EletronicaDe(Dispositivo).Componentes);
    });

    [Fact]
    public Task Selecao_por_registro_liga_o_serial_do_registro_e_abre_a_porta_do_registro() => Rodar(["dev/ttyHSL1"], async cenario =>
    {
        // A record passed directly supplies the port, baudrate and antenna of the command, and the
        // electronics connect to that same port.
        var registro = Registro("dev/ttyHSL1", 57600, SensorPosicaoPrecisoSerialSWALLOW_SW201_C1);

        await cenario.Obter<SelecaoTipoSensorPosicao>().SelecionarTipoSensorPosicao(registro, SensorPosicaoPrecisoSerialSWALLOW_SW201_C1);

        Assert.Equal(new AlterarSensorPosicaoPrecisoSerial(Dispositivo, true, "dev/ttyHSL1", 57600, true, SensorPosicaoPrecisoSerialSWALLOW_SW201_C1), Ligados(cenario)["Serial"]);
        Assert.Equal("dev/ttyHSL1", cenario.Retaguarda.EletronicaDe(Dispositivo).PortaConectada);
        Assert.Empty(cenario.Dialogos);
    });

    [Fact]
    public Task Selecao_normal_por_registro_vazio_usa_os_padroes_e_a_porta_nao_listada_vira_COM7() => Rodar(["dev/ttyHSL1"], async cenario =>
    {
        // An empty record in normal mode gets the same defaults as the normal selection by
        // identity. The command carries dev/ttyHSL1, while the electronics connect on COM7.
        await cenario.Obter<SelecaoTipoSensorPosicao>().SelecionarTipoSensorPosicao(Registro(null, null, null), SensorPosicaoPrecisoSerialAGRODENS, posicaoPreciso: false);

        Assert.Equal(new AlterarSensorPosicaoSerial(Dispositivo, true, "dev/ttyHSL1", 115200, true, SensorPosicaoPrecisoSerialWHEREFORMINC211LEICA), Ligados(cenario)["Serial"]);
        Assert.Equal("COM7", cenario.Retaguarda.EletronicaDe(Dispositivo).PortaConectada);
    });

    [Fact]
    public Task Sensor_analogico_por_registro_conecta_na_porta_do_registro_e_liga_com_a_porta_serial() => Rodar(["COM3"], async cenario =>
    {
        // Here the port list holds only COM3 and the record names dev/ttyHSL1. The electronics end
        // up on COM7, and the analog component is still switched on.
        await cenario.Obter<SelecaoTipoSensorPosicao>().SelecionarTipoSensorPosicao(Registro("dev/ttyHSL1", 115200, SensorPosicaoAnalogico), SensorPosicaoAnalogico);

        Assert.Equal(SensorAnalogico, Ligados(cenario)["Analogico"]);
        Assert.Equal("COM7", cenario.Retaguarda.EletronicaDe(Dispositivo).PortaConectada);
        Assert.Empty(cenario.Dialogos);
    });

    [Fact]
    public Task Desligar_por_registro_desliga_o_serial_do_registro() => Rodar(["dev/ttyHSL0"], async cenario =>
    {
        var selecao = cenario.Obter<SelecaoTipoSensorPosicao>();
        var registro = Registro("dev/ttyHSL0", 115200, SensorPosicaoPrecisoSerialSWALLOW_IDMACH_C4);
        // The serial sensor is started in normal mode and then switched off with posicaoPreciso at
        // its default. The switch-off record has a port but no baudrate or antenna, and it still
        // clears the serial entry.
        await selecao.SelecionarTipoSensorPosicao(registro, SensorPosicaoPrecisoSerialSWALLOW_IDMACH_C4, posicaoPreciso: false);
        Assert.Contains("Serial", Ligados(cenario).Keys);

        await selecao.SelecionarTipoSensorPosicao(Registro("dev/ttyHSL0", null, null), SensorPosicaoPrecisoSerialSWALLOW_IDMACH_C4, inicializar: false);

        Assert.Empty(Ligados(cenario));
    });

    [Fact]
    public Task Porta_serial_conectada_inicia_uma_vez_no_primeiro_evento_de_posicao() => Rodar(["COM3", "dev/ttyHSL0"], async cenario =>
    {
        var porta = cenario.Obter<ComunicacaoPortaSerial>();
        int iniciada = 0;
        porta.PortaSerialInitialized += (_, _) => iniciada++;
        // The selected port is set before connecting. The connection lists the fixed ports and
        // connects to dev/ttyHSL0 without an emulated network.
        porta.PortaSelecionada = "dev/ttyHSL0";

        await porta.LigarPortaSerialPorCompleto(Dispositivo);
        Assert.Equal(["COM3", "dev/ttyHSL0"], porta.Portas);
        Assert.Equal(("dev/ttyHSL0", false), (cenario.Retaguarda.EletronicaDe(Dispositivo).PortaConectada, cenario.Retaguarda.EletronicaDe(Dispositivo).RedeEmulada));
        // Connecting alone does not raise PortaSerialInitialized. The event fires on the first
        // position event, and the second event does not raise it again.
        Assert.Equal(0, iniciada);

        await LerPosicao(cenario);
        await MarcarPosicao(cenario);
        Assert.Equal(1, iniciada);

        // A second instance for the same device gets its own single event, with the two event
        // kinds sent in the opposite order. The first instance's counter stays at 1.
        var outra = cenario.Obter<ComunicacaoPortaSerial>();
        int outraIniciada = 0;
        outra.PortaSerialInitialized += (_, _) => outraIniciada++;
        await outra.LigarPortaSerialPorCompleto(Dispositivo);
        await MarcarPosicao(cenario);
        await LerPosicao(cenario);

        Assert.Equal((1, 1), (iniciada, outraIniciada));
        Assert.Empty(cenario.Dialogos);
    });

    [Fact]
    public Task Porta_serial_recusada_avisa_e_inicia_na_hora() => Rodar(["dev/ttyHSL0"], async cenario =>
    {
        // The handler copies the dialogs at the moment the event fires, so the test can see what
        // was shown before initialization.
        var porta = cenario.Obter<ComunicacaoPortaSerial>();
        var avisosAoIniciar = new List<string[]>();
        porta.PortaSerialInitialized += (_, _) => avisosAoIniciar.Add([.. cenario.Dialogos]);
        porta.PortaSelecionada = "dev/ttyUSB0";

        // With COM7 removed from the backend's ports, the choice dev/ttyUSB0 fails. The selection
        // becomes COM7 and two dialogs are shown. The initialized event has fired once by the
        // first position reading, and both dialogs already existed when it did.
        await porta.LigarPortaSerialPorCompleto(Dispositivo);
        await LerPosicao(cenario);

        Assert.Equal("COM7", porta.PortaSelecionada);
        Assert.Equal(["PortaNaoRespondeu | PortaFechada", "Inicializar Controlador Simulado | PortaFechada"], Assert.Single(avisosAoIniciar));
    }, semear: r => r.PortasEletronica.Remove("COM7"));

    [Fact]
    public Task Excecao_ao_conectar_a_porta_serial_avisa_e_inicia_na_hora() => Rodar(["dev/ttyHSL0"], async cenario =>
    {
        // This handler throws an IOException on any analog input status change. During this
        // connection that leaves one PortaFechada dialog, and the initialized event fires once.
        cenario.Bus.RegisterEventHandler<StatusEntradaAnalogicaAlterado>((_, _) => throw new IOException("rede eletronica caiu"));
        var porta = cenario.Obter<ComunicacaoPortaSerial>();
        var avisosAoIniciar = new List<string[]>();
        porta.PortaSerialInitialized += (_, _) => avisosAoIniciar.Add([.. cenario.Dialogos]);
        porta.PortaSelecionada = "dev/ttyHSL0";

        await porta.LigarPortaSerialPorCompleto(Dispositivo);
        await MarcarPosicao(cenario);

        Assert.Equal(["Inicializar Controlador Simulado | PortaFechada"], Assert.Single(avisosAoIniciar));
    });

    [Fact]
    public Task Sensor_analogico_descobre_as_entradas_e_conecta_o_ultimo_sensor_de_posicao() => Rodar(["dev/ttyHSL1", "COM3"], async cenario =>
    {
        // The seed adds precise sensor component 5 to the electronics. The connection uses the
        // first listed port, dev/ttyHSL1.
        var analogico = cenario.Obter<ComunicacaoSensorAnalogico>();
        int iniciado = 0;
        analogico.SensorAnalogicoInitialized += (_, _) => iniciado++;

        await analogico.LigarSensorPosicaoAnalogicoPorCompleto(Dispositivo);
        Assert.Equal(("dev/ttyHSL1", false), (cenario.Retaguarda.EletronicaDe(Dispositivo).PortaConectada, cenario.Retaguarda.EletronicaDe(Dispositivo).RedeEmulada));

        await cenario.Retaguarda.AlterarEntradaAnalogica(Dispositivo, 13, 0.5f);
        // Inputs 11, 12 and 13 are found and become the X, Y and Z axes. The precise position
        // sensor picked is component 6, not the seeded 5.
        Assert.Equal([11, 12, 13], analogico.SensoresAnalogicos.Select(s => s.Valor));
        Assert.Equal((11, 12, 13), (analogico.EntradaAnalogicaEixoX.Identidade!.Valor, analogico.EntradaAnalogicaEixoY.Identidade!.Valor, analogico.EntradaAnalogicaEixoZ.Identidade!.Valor));
        Assert.Equal(6, analogico.SensorPosicaoPrecisoAnalogico.Identidade!.Valor);
        Assert.True(analogico.PosicaoConectado);

        // Later status changes on inputs 11 and 12 update the X and Y statuses, and the
        // initialized event still counts exactly one.
        await cenario.Retaguarda.AlterarEntradaAnalogica(Dispositivo, 11, 3.3f);
        await cenario.Retaguarda.AlterarEntradaAnalogica(Dispositivo, 12, 4.4f);
        Assert.Equal(new StatusEntradaAnalogica(3.3f), analogico.EntradaAnalogicaEixoX.Status);
        Assert.Equal(new StatusEntradaAnalogica(4.4f), analogico.EntradaAnalogicaEixoY.Status);
        Assert.Equal(1, iniciado);
        Assert.Empty(cenario.Dialogos);
    }, semear: r => r.EletronicaDe(Dispositivo).Componentes.Add(new IdentidadeComponente(FabricaIdentidadeTipoComponente.SensorPosicaoPreciso, 5)));

    [Fact]
    public Task Configuracao_das_entradas_leva_X_e_Y_ao_padrao_e_deixa_Z() => Rodar(["dev/ttyHSL1"], async cenario =>
    {
        var analogico = cenario.Obter<ComunicacaoSensorAnalogico>();
        await analogico.LigarSensorPosicaoAnalogicoPorCompleto(Dispositivo);
        await cenario.Retaguarda.AlterarEntradaAnalogica(Dispositivo, 11, 1.0f);

        // Configuring the inputs sets X and Y to a default configuration and leaves Z's seeded
        // configuration unchanged.
        await analogico.TaskConfiguracaoEntradaAnalogica();

        Assert.Equal([new(), new(), new(8, 3.3f)], cenario.Retaguarda.EletronicaDe(Dispositivo).EntradasAnalogicas.Select(e => e.Configuracao));
        Assert.Empty(cenario.Dialogos);
    }, semear: r => r.EletronicaDe(Dispositivo).EntradasAnalogicas.Single(e => e.Identidade!.Valor == 13).Configuracao = new(8, 3.3f));

    [Fact]
    public Task Com_menos_de_tres_entradas_nao_ha_eixos_nem_sensor_de_posicao() => Rodar(["dev/ttyHSL1"], async cenario =>
    {
        var analogico = cenario.Obter<ComunicacaoSensorAnalogico>();
        int iniciado = 0;
        analogico.SensorAnalogicoInitialized += (_, _) => iniciado++;

        // With input 13 and component 13 removed, only two inputs remain. X gets no identity, the
        // position is not connected, the initialized event never fires, and two error dialogs are
        // shown.
        await analogico.LigarSensorPosicaoAnalogicoPorCompleto(Dispositivo);
        await cenario.Retaguarda.AlterarEntradaAnalogica(Dispositivo, 11, 1.0f);

        Assert.Equal(2, analogico.SensoresAnalogicos.Count);
        Assert.Null(analogico.EntradaAnalogicaEixoX.Identidade);
        Assert.False(analogico.PosicaoConectado);
        Assert.Equal(0, iniciado);
        Assert.Equal(
        [
            "ComponenteNaoEncontrado | Erro na Inicializacao do Sensor Posicao Preciso Analogico",
            "ComponentesNaoEncontrados | Erro: Nenhum sensor de posicao encontrado",
        ], cenario.Dialogos);
    }, semear: r =>
    {
        var eletronica = r.EletronicaDe(Dispositivo);
        eletronica.EntradasAnalogicas.RemoveAll(e => e.Identidade!.Valor == 13);
        eletronica.Componentes.RemoveAll(c => c.Valor == 13);
    });

    [Fact]
    public Task Sensor_analogico_sem_portas_usa_ttyHSL0_e_mostra_a_conexao_recusada() => Rodar([], async cenario =>
    {
        var analogico = cenario.Obter<ComunicacaoSensorAnalogico>();

        // With no listed ports and dev/ttyHSL0 removed from the backend, the model still selects
        // dev/ttyHSL0 and shows the closed-port dialog.
        await analogico.LigarSensorPosicaoAnalogicoPorCompleto(Dispositivo);

        Assert.Equal("dev/ttyHSL0", analogico.PortaSelecionada);
        Assert.Equal(["PortaNaoRespondeu | PortaFechada"], cenario.Dialogos);
    }, semear: r => r.PortasEletronica.Remove("dev/ttyHSL0"));

    /// <summary>
    /// Registers the fixed-port factory as a singleton in the scenario's services, so every model
    /// resolved in the test sees the same port names.
    /// </summary>
    private static Task Rodar(string[] portas, Func<Cenario, Task> corpo, Action<RetaguardaMemoria>? semear = null)
        => Cenario.Rodar(corpo, servicos => servicos.AddSingleton<SerialPortFactory>(new PortasFixas(portas)), semear);

    /// <summary>
    /// Returns the backend's record of switched-on sensors for CF-001, keyed by family name.
    /// </summary>
    private static Dictionary<string, object> Ligados(Cenario cenario) => cenario.Retaguarda.EletronicaDe(Dispositivo).SensoresLigados;

    /// <summary>
    /// Builds a forest-harvest app-device record for CF-001. Any of port, baudrate and antenna can
    /// be left null.
    /// </summary>
    private static DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> Registro(string? porta, uint? baudrate, TipoSensorPosicao? antena)
        => new(new IdentidadeDispositivoAplicativo(Dispositivo, FabricaIdentidadeAplicativo.ColheitaFlorestal),
            new ParametrosAplicativoColheitaFlorestal { Porta = porta, Baudrate = baudrate, TipoAntena = antena });

    /// <summary>
    /// Sends an enabled status for the simulated digital position sensor, which the serial-port
    /// tests use as a position reading.
    /// </summary>
    private static Task LerPosicao(Cenario cenario)
        => cenario.Bus.Send(new AlterarSensorDigitalDePosicaoManual(Dispositivo, true, FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.Posicao,
            new StatusSensorDigitalDePosicao { EstaHabilitado = true }));

    /// <summary>
    /// Publishes a position marker change for the same simulated sensor, which the serial-port
    /// tests use as the other kind of position event.
    /// </summary>
    private static Task MarcarPosicao(Cenario cenario)
        => cenario.Bus.Publish(new StatusMarcadorDePosicaoAlterado(Dispositivo, FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.Posicao, true));

    /// <summary>
    /// Overrides only GetPortNames, returning the names given to the constructor.
    /// </summary>
    private sealed class PortasFixas(string[] nomes) : SerialPortFactory
    {
        public override string[] GetPortNames() => nomes;
    }
}
