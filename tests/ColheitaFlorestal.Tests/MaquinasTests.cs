/*
 * Exercises the machine pages and the navigation, configuration, operation, report and map screens
 * against the in-memory back end. Most tests run inside Cenario.Rodar. They open pages through
 * AbrirPagina with the session, or screens through AbrirTela with Void. Then they read the back
 * end's electronics record, controller records and dialog list to see what the screens did. Work
 * done on other threads is awaited with Cenario.Esperar, and controller status is published on the
 * bus by PublicarVelocidade. One test instead runs the example program as a child process, feeding
 * it commands on standard input and checking its output.
 */
using System.Collections.Specialized;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Infraestrutura.Native;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.TiposAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Mensagens.ModuloBase.EventosControlador;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalFeller;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalFeller.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalForwarder;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalForwarder.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalNenhum;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder.Configuracao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.GeoMapping;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Presentation.View.UseCase;
using Solribex.Retaguarda;
using Void = Solribex.Void;
using Raiz = Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal;
using static Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados.TipoSensorPosicao;

namespace ColheitaFlorestal.Tests;

public class MaquinasTests
{
    [Fact]
    public Task Pagina_da_maquina_liga_o_sensor_gravado_abre_a_navegacao_e_ao_voltar_libera_so_ele() => Cenario.Rodar(async cenario =>
    {
        // Seeds a sensor that another party switched on, so the test can prove that leaving
        // releases only the sensor the page switched on itself.
        Eletronica(cenario).SensoresLigados["Arquivo"] = "ligado por outro";
        var pagina = AbrirPagina<ModeloApresentacaoColheitaFlorestalHarvester>(cenario);
        var monitor = cenario.Obter<MonitorDispositivos>();

        var navegacao = cenario.Topo<ModeloApresentacaoNavegacaoHarvester>();
        // The page switches the sensor on asynchronously, so the test waits for its key before it
        // checks the port; dev/ttyHSL0 is the only port that PortasFixas offers here.
        await Cenario.Esperar(() => Eletronica(cenario).SensoresLigados.ContainsKey("Analogico"));
        Assert.Equal("dev/ttyHSL0", Eletronica(cenario).PortaConectada);
        // The controller record with type value 1 is expected to be the one that the harvester
        // application model loaded.
        Assert.Equal(Controlador(cenario, 1).Identidade, cenario.Obter<ModeloAplicacaoControladorColheitaFlorestalHarvesterManual>().Controlador?.Identidade);
        Assert.True(monitor.Monitorando);

        await cenario.Navegacao.PopAsync(navegacao);

        // Popping the navigation screen must also take the machine page off the stack, and that
        // happens off the calling thread, hence the wait.
        await Cenario.Esperar(() => !cenario.Navegacao.Pilha.Contains(pagina));
        Assert.False(monitor.Monitorando);
        await Cenario.Esperar(() => !Eletronica(cenario).SensoresLigados.ContainsKey("Analogico"));
        Assert.Equal(["Arquivo"], Eletronica(cenario).SensoresLigados.Keys);
    }, ajustar: PortasFixas("dev/ttyHSL0"));

    [Fact]
    public Task Pagina_com_o_proprio_valor_de_nenhum_ou_sem_antena_fica_no_tipo_padrao_sem_ligar_nada() => Cenario.Rodar(async cenario =>
    {
        (TipoSensorPosicao Nenhum, Func<TipoSensorPosicao> Abrir, TipoSensorPosicao Padrao)[] paginas =
        [
            (GpsStandalone, () => AbrirPagina<ModeloApresentacaoColheitaFlorestalHarvester>(cenario).TipoSensorPosicao, Novatel),
            (TiposControladoresCombinados, () => AbrirPagina<ModeloApresentacaoColheitaFlorestalForwarder>(cenario).TipoSensorPosicao, GnssReceptor),
            (TipoSensorPosicao.Nenhum, () => AbrirPagina<ModeloApresentacaoColheitaFlorestalFeller>(cenario).TipoSensorPosicao, XsensMti630),
            (TipoSensorPosicao.Nenhum, () => AbrirPagina<ModeloApresentacaoColheitaFlorestalSkidder>(cenario).TipoSensorPosicao, GpsRtk),
        ];
        // Each of the four pages is opened twice: once with its own "nothing" antenna value stored
        // and once with null. Each time it must fall back to its default type, switch on no sensor
        // and connect no port.
        foreach (var (nenhum, abrir, padrao) in paginas)
            foreach (TipoSensorPosicao? gravado in (TipoSensorPosicao?[])[nenhum, null])
            {
                // Writes the antenna type into the device's stored parameters before the page
                // reads them on opening.
                GravarAntena(cenario, gravado);
                Assert.Equal(padrao, abrir());
                Assert.Empty(Eletronica(cenario).SensoresLigados);
                Assert.Null(Eletronica(cenario).PortaConectada);

                // Closing releases by the record, which then opens the record's serial link.
                await cenario.Navegacao.PopAsync(cenario.Navegacao.Topo!);
                // The record's serial link opens only after the pop and on another thread, so the
                // test waits for the port instead of asserting it at once.
                await Cenario.Esperar(() => Eletronica(cenario).PortaConectada is not null);
                Assert.Empty(Eletronica(cenario).SensoresLigados);
                // Clearing the port lets the next round's Assert.Null show that opening again
                // connects nothing.
                Eletronica(cenario).PortaConectada = null;
            }
    }, ajustar: PortasFixas());

    [Fact]
    public Task Marcar_ponto_envia_o_status_atual_do_controlador_como_leitura_manual() => Cenario.Rodar(async cenario =>
    {
        AbrirPagina<ModeloApresentacaoColheitaFlorestalHarvester>(cenario);
        var navegacao = cenario.Topo<ModeloApresentacaoNavegacaoHarvester>();
        // Publishes an enabled status at (-23.6, -47.5) with speed 9, so the marked point must
        // carry this current status.
        await PublicarVelocidade(cenario, 9);

        await Cenario.Pressionar(navegacao.ComandoMarcarPonto);

        // The manual reading is stored under the "Manual" key; its position and speed must match
        // the published status, and the controller record must hold the same speed.
        var leitura = Assert.IsType<AlterarSensorDigitalDePosicaoManual>(Eletronica(cenario).SensoresLigados["Manual"]);
        Assert.True(leitura.Status.EstaHabilitado);
        Assert.Equal(Ponto(-23.6, -47.5), leitura.Status.Posicao);
        Assert.Equal(9, leitura.Status.Velocidade.Value);
        Assert.Equal(9, Controlador(cenario, 1).StatusControlador.Velocidade.Value);
    });

    [Fact]
    public Task Simular_eletronica_envia_a_leitura_com_o_estado_dado_so_com_o_controlador_ligado() => Cenario.Rodar(async cenario =>
    {
        AbrirPagina<ModeloApresentacaoColheitaFlorestalHarvester>(cenario);
        var navegacao = cenario.Topo<ModeloApresentacaoNavegacaoHarvester>();
        var modelo = cenario.Obter<ModeloAplicacaoControladorColheitaFlorestalHarvesterManual>();

        // The parameter string "False" sets the reading's enabled state. Nothing is published, so
        // the speed 4.2 equals the speed already held in the controller record's status.
        await Cenario.Pressionar(navegacao.ComandoSimularEletronica, "False");

        var leitura = Assert.IsType<AlterarSensorDigitalDePosicaoManual>(Eletronica(cenario).SensoresLigados["Manual"]);
        Assert.False(leitura.Status.EstaHabilitado);
        Assert.Equal(4.2f, leitura.Status.Velocidade.Value);
        Assert.False(modelo.Controlador!.StatusControlador.Status);

        // The controller's status is still off, so a press with "True" sends nothing new, and the
        // stored reading stays the very object from the first press.
        await Cenario.Pressionar(navegacao.ComandoSimularEletronica, "True");

        Assert.Same(leitura, Eletronica(cenario).SensoresLigados["Manual"]);
        Assert.False(modelo.Controlador.StatusControlador.Status);
    });

    [Fact]
    public Task Desenho_salvo_vira_planejamento_do_trabalho_apontado_e_carrega_uma_vez() => Cenario.Rodar(async cenario =>
    {
        AbrirPagina<ModeloApresentacaoColheitaFlorestalSkidder>(cenario);
        var navegacao = cenario.Topo<ModeloApresentacaoNavegacaoSkidder>();
        List<Position2D> forma = [Ponto(-23.50, -47.40), Ponto(-23.51, -47.40), Ponto(-23.51, -47.41)];
        // A single three-point shape is drawn.
        navegacao.ShapeMap = new ShapeMap { Formas = [forma] };

        // Saving must create exactly one job in the back end, coded T-200. Loading must expose one
        // imported planning, which is also the current shape point info and holds the drawn
        // points.
        await navegacao.SavingShape();
        await navegacao.LoadSavedPlanningInfo();

        var trabalho = Assert.Single(cenario.Retaguarda.TrabalhosPorAplicacao.Values);
        Assert.Equal("T-200", trabalho.Identidade.IdentidadeTrabalho.Codigo);
        var carregado = Assert.Single(navegacao.ImportedPonto);
        Assert.Same(navegacao.InformacaoShapePonto, carregado);
        Assert.Equal(forma, Assert.Single(carregado.Poligonos).Pontos);

        // A second save with two shapes and a second load must not load again: the imported list
        // keeps the same object with its single polygon.
        navegacao.ShapeMap = new ShapeMap { Formas = [forma, forma] };
        await navegacao.SavingShape();
        await navegacao.LoadSavedPlanningInfo();

        Assert.Same(carregado, Assert.Single(navegacao.ImportedPonto));
        Assert.Single(carregado.Poligonos);

        // Opened again, the navigation screen loads the planning once the device starts working.
        await cenario.Navegacao.PopAsync(navegacao);
        // Popping returns to the start screen off the calling thread, so the test waits for it
        // before opening the page again.
        await Cenario.Esperar(() => cenario.Navegacao.Topo is ModeloApresentacaoTelaInicialColheitaFlorestal);
        AbrirPagina<ModeloApresentacaoColheitaFlorestalSkidder>(cenario);
        // On reopening, the last saved planning loads, with both shapes, so it holds 2 polygons.
        await Cenario.Esperar(() => cenario.Navegacao.Topo is ModeloApresentacaoNavegacaoSkidder { ImportedPonto.Count: 1 });
        Assert.Equal(2, Assert.Single(cenario.Topo<ModeloApresentacaoNavegacaoSkidder>().ImportedPonto).Poligonos.Count);
    });

    [Fact]
    public Task Navegacao_sem_controlador_nao_envia_leitura_nem_grava_desenho() => Cenario.Rodar(async cenario =>
    {
        // Removing the record with controller type value 1 leaves the harvester page without a
        // controller.
        cenario.Retaguarda.Controladores.Remove(Controlador(cenario, 1).Identidade);
        AbrirPagina<ModeloApresentacaoColheitaFlorestalHarvester>(cenario);
        var navegacao = cenario.Topo<ModeloApresentacaoNavegacaoHarvester>();
        navegacao.ShapeMap = new ShapeMap { Formas = [[Ponto(-23.5, -47.4)]] };

        await Cenario.Pressionar(navegacao.ComandoMarcarPonto);
        await Cenario.Pressionar(navegacao.ComandoSimularEletronica, "True");
        await navegacao.SavingShape();
        await navegacao.LoadSavedPlanningInfo();

        // None of the four actions may leave a trace: no manual reading, no job and no shape point
        // info.
        Assert.False(Eletronica(cenario).SensoresLigados.ContainsKey("Manual"));
        Assert.Empty(cenario.Retaguarda.TrabalhosPorAplicacao);
        Assert.Null(navegacao.InformacaoShapePonto);
    });

    [Fact]
    public Task Configuracao_mostra_os_deslocamentos_e_salvar_grava_os_pwm_mantendo_o_resto() => Cenario.Rodar(async cenario =>
    {
        // Installation "1" is chosen, and the harvester page is opened and closed, so the
        // controller is loaded before the configuration screen opens.
        await Cenario.Pressionar(cenario.Topo<ModeloApresentacaoTelaInicialColheitaFlorestal>().BtnInstalacao, "1");
        var instalacao = cenario.Topo<ModeloApresentacaoTelaSelecaoInstalacaoColheitaFlorestal>();
        AbrirPagina<ModeloApresentacaoColheitaFlorestalHarvester>(cenario);
        await cenario.Navegacao.PopAsync(cenario.Topo<ModeloApresentacaoNavegacaoHarvester>());
        await Cenario.Pressionar(instalacao.BtnConfiguracao);
        var configuracao = cenario.Topo<ModeloApresentacaoConfiguracaoHarvester>();

        // The offsets of 0.8 and 1.6 metres come from the loaded controller.
        Assert.Equal((new Metre(0.8), new Metre(1.6)), (configuracao.MetreGpsAteOSensorX, configuracao.MetreGpsAteOSensorY));

        var editavel = configuracao.ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.ParametrosEditavel;
        (editavel.ValorPwmDireita, editavel.ValorPwmEsquerda, editavel.ValorPwmCima, editavel.ValorPwmBaixo) = (10, 20, 30, 40);
        await Cenario.Pressionar(configuracao.ComandoSalvar);

        // The save completes on another thread, so the test waits until the first PWM value
        // reaches the record.
        await Cenario.Esperar(() => Controlador(cenario, 1).Parametros.ValorPwmDireita == 10);
        var gravado = Controlador(cenario, 1);
        Assert.Equal((10, 20, 30, 40), (gravado.Parametros.ValorPwmDireita, gravado.Parametros.ValorPwmEsquerda, gravado.Parametros.ValorPwmCima, gravado.Parametros.ValorPwmBaixo));
        Assert.Equal(new Metre(0.8), gravado.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X);
        Assert.Equal(4.2f, gravado.StatusControlador.Velocidade.Value);
        // An empty dialog list shows that the save raised no error.
        Assert.Empty(cenario.Dialogos);

        await Cenario.Pressionar(configuracao.ComandoVoltar);

        // Back returns to the installation screen that opened the configuration.
        Assert.Same(instalacao, cenario.Navegacao.Topo);

        // Opened after the controller was loaded, a configuration screen shows its offsets at once.
        AbrirPagina<ModeloApresentacaoColheitaFlorestalForwarder>(cenario);
        AbrirPagina<ModeloApresentacaoColheitaFlorestalFeller>(cenario);
        AbrirPagina<ModeloApresentacaoColheitaFlorestalSkidder>(cenario);
        var harvester = AbrirTela<ModeloApresentacaoConfiguracaoHarvester>(cenario);
        var forwarder = AbrirTela<ModeloApresentacaoConfiguracaoForwarder>(cenario);
        var feller = AbrirTela<ModeloApresentacaoConfiguracaoFeller>(cenario);
        var skidder = AbrirTela<ModeloApresentacaoConfiguracaoSkidder>(cenario);
        // The pairs are the harvester, forwarder, feller and skidder offsets in metres, each taken
        // from its own loaded controller.
        Assert.Equal([(0.8, 1.6), (1.1, 2.4), (0.5, 1.2), (0.9, 2.0)], [(harvester.MetreGpsAteOSensorX.Value, harvester.MetreGpsAteOSensorY.Value),
            (forwarder.MetreGpsAteOSensorX.Value, forwarder.MetreGpsAteOSensorY.Value), (feller.MetreGpsAteOSensorX.Value, feller.MetreGpsAteOSensorY.Value),
            (skidder.MetreGpsAteOSensorX.Value, skidder.MetreGpsAteOSensorY.Value)]);
    });

    [Fact]
    public Task Salvar_configuracao_sem_identidade_ou_sem_controlador_nao_grava() => Cenario.Rodar(async cenario =>
    {
        // Opened before any page has loaded a controller, the configuration has no identity yet,
        // so this first save writes nothing.
        var configuracao = AbrirTela<ModeloApresentacaoConfiguracaoHarvester>(cenario);
        var modelo = configuracao.ModeloAplicacaoControladorColheitaFlorestalHarvesterManual;
        modelo.ParametrosEditavel.ValorPwmDireita = 10;
        await Cenario.Pressionar(configuracao.ComandoSalvar);

        var registro = Controlador(cenario, 1);
        // The record is removed while the page opens, so the model gets an identity but no
        // controller. It is then restored, so only the missing controller can block the second
        // save.
        cenario.Retaguarda.Controladores.Remove(registro.Identidade);
        AbrirPagina<ModeloApresentacaoColheitaFlorestalHarvester>(cenario);
        cenario.Retaguarda.Controladores[registro.Identidade] = registro;
        await Cenario.Pressionar(configuracao.ComandoSalvar);

        Assert.NotNull(modelo.Identidade);
        // 40 is the record's PWM value from before either save, which proves that neither save
        // wrote.
        Assert.Equal(40, Controlador(cenario, 1).Parametros.ValorPwmDireita);
        Assert.Empty(cenario.Dialogos);

        // With the controller loaded but its record gone, saving shows the read's warning.
        AbrirPagina<ModeloApresentacaoColheitaFlorestalHarvester>(cenario);
        AbrirPagina<ModeloApresentacaoColheitaFlorestalForwarder>(cenario);
        AbrirPagina<ModeloApresentacaoColheitaFlorestalFeller>(cenario);
        AbrirPagina<ModeloApresentacaoColheitaFlorestalSkidder>(cenario);
        System.Windows.Input.ICommand[] salvar = [configuracao.ComandoSalvar, AbrirTela<ModeloApresentacaoConfiguracaoForwarder>(cenario).ComandoSalvar,
            AbrirTela<ModeloApresentacaoConfiguracaoFeller>(cenario).ComandoSalvar, AbrirTela<ModeloApresentacaoConfiguracaoSkidder>(cenario).ComandoSalvar];
        // Clearing every record after each page has loaded its controller makes each of the four
        // saves fail its read and show the same dialog, four dialogs in all.
        cenario.Retaguarda.Controladores.Clear();
        foreach (var comando in salvar)
            await Cenario.Pressionar(comando);

        Assert.Equal(Enumerable.Repeat("DispositivoControladorNaoEncontrado | Erro Lendo Controlador", 4), cenario.Dialogos);
    });

    [Fact]
    public async Task Salvar_configuracao_com_pwm_recusado_mostra_o_erro_e_encerra_o_programa()
    {
        string pasta = AppContext.BaseDirectory;
        // Runs the example program built next to the tests on the same data file, redirecting all
        // three standard streams.
        var inicio = new ProcessStartInfo("dotnet", ["exec", Path.Combine(pasta, "ColheitaFlorestal.Exemplo.dll"), Path.Combine(pasta, "dados.json")])
            { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        using var processo = Process.Start(inicio)!;
        // Both output streams are read from the start, so a full pipe cannot block the child;
        // standard error is drained and then ignored.
        Task<string> saida = processo.StandardOutput.ReadToEndAsync();
        _ = processo.StandardError.ReadToEndAsync();

        // Sets 500 as the right-hand PWM value and saves, which must fail with
        // ValorPwmForaDaFaixa; the last command checks whether the program kept going after that.
        foreach (string linha in (string[])[
            "pressionar BtnInstalacao 1",
            "abrir ModeloApresentacaoColheitaFlorestalHarvester",
            "voltar",
            "pressionar BtnConfiguracao",
            "definir ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.ParametrosEditavel.ValorPwmDireita 500",
            "pressionar ComandoSalvar",
            "pressionar ComandoDepoisDoFim"])
            await processo.StandardInput.WriteLineAsync(linha);
        // Closing input ends the command stream. The one-minute token makes a hung child fail the
        // test instead of blocking it.
        processo.StandardInput.Close();
        await processo.WaitForExitAsync(new CancellationTokenSource(TimeSpan.FromMinutes(1)).Token);

        string texto = await saida;
        Assert.Contains("[Error] Erro Trocando Deslocamento Fechando Aplicacao: ValorPwmForaDaFaixa", texto);
        Assert.Contains("== ModeloApresentacaoConfiguracaoHarvester", texto);
        // The last command must never be echoed, which proves that the program ended after the
        // error instead of reading more commands.
        Assert.DoesNotContain("ComandoDepoisDoFim", texto);
    }

    [Fact]
    public Task Operacao_mostra_a_velocidade_do_status_e_abaixo_de_um_mostra_zero() => Cenario.Rodar(async cenario =>
    {
        // Each operation screen is opened right after its page. The harvester is opened last, so
        // its navigation screen lies under the operation screen when Back is pressed.
        AbrirPagina<ModeloApresentacaoColheitaFlorestalForwarder>(cenario);
        var forwarder = AbrirTela<ModeloApresentacaoConfiguracaoOperacaoForwarder>(cenario);
        AbrirPagina<ModeloApresentacaoColheitaFlorestalFeller>(cenario);
        var feller = AbrirTela<ModeloApresentacaoConfiguracaoOperacaoFeller>(cenario);
        AbrirPagina<ModeloApresentacaoColheitaFlorestalSkidder>(cenario);
        var skidder = AbrirTela<ModeloApresentacaoConfiguracaoOperacaoSkidder>(cenario);
        AbrirPagina<ModeloApresentacaoColheitaFlorestalHarvester>(cenario);
        var operacao = AbrirTela<ModeloApresentacaoConfiguracaoOperacaoHarvester>(cenario);

        // A published speed of 1 reaches all four screens unchanged; 0.6, being below one, must
        // show as 0.
        await PublicarVelocidade(cenario, 1);
        Assert.Equal([1f, 1f, 1f, 1f], [operacao.VelocidadeInformacaoGps, forwarder.VelocidadeInformacaoGps, feller.VelocidadeInformacaoGps, skidder.VelocidadeInformacaoGps]);
        await PublicarVelocidade(cenario, 0.6f);
        Assert.Equal(0, operacao.VelocidadeInformacaoGps);

        await Cenario.Pressionar(operacao.ComandoVoltar);

        cenario.Topo<ModeloApresentacaoNavegacaoHarvester>();
    });

    [Fact]
    public Task Opcao_mostra_a_largura_somada_das_secoes_e_os_deslocamentos() => Cenario.Rodar(cenario =>
    {
        // The option screen is opened before the feller page loads its controller, so its width
        // and offsets must follow once the controller arrives.
        var opcao = AbrirTela<ModeloApresentacaoConfiguracaoOpcaoFeller>(cenario);

        AbrirPagina<ModeloApresentacaoColheitaFlorestalFeller>(cenario);

        // 5.5 metres is the summed width of the sections.
        Assert.Equal(new Metre(5.5), opcao.LarguraDoTrabalho);
        Assert.Equal((new Metre(0.5), new Metre(1.2)), (opcao.MetreGpsAteOSensorX, opcao.MetreGpsAteOSensorY));
        return Task.CompletedTask;
    });

    [Fact]
    public Task Relatorio_carrega_uma_vez_os_alarmes_da_aplicacao_e_sem_identidade_nada() => Cenario.Rodar(async cenario =>
    {
        var relatorio = AbrirTela<ModeloApresentacaoConfiguracaoRelatorioForwarder>(cenario);
        var feller = AbrirTela<ModeloApresentacaoConfiguracaoRelatorioFeller>(cenario);
        // Counts change notifications on both lists, so the final total shows whether each list
        // loaded once.
        int avisos = 0;
        ((INotifyCollectionChanged)relatorio.ListaAlarmes).CollectionChanged += (_, _) => avisos++;
        ((INotifyCollectionChanged)feller.ListaAlarmes).CollectionChanged += (_, _) => avisos++;
        // The names are captured before any alarm is added. The forwarder list must match them,
        // leaving out the other application's alarm and the one added later.
        string[] nomes = [.. cenario.Retaguarda.Alarmes.Select(a => a.Nome)];
        cenario.Retaguarda.Alarmes.Add(new Alarme(new IdentidadeAlarme(new IdentidadeTipoAplicacao(8), 1), "De outra aplicacao"));

        // No page has loaded a controller yet, so there is no identity and loading yields nothing.
        relatorio.CarregarRelatorio();
        Assert.Empty(relatorio.ListaAlarmes);

        AbrirPagina<ModeloApresentacaoColheitaFlorestalForwarder>(cenario);
        relatorio.CarregarRelatorio();
        await Cenario.Esperar(() => relatorio.ListaAlarmes.Count > 0);
        cenario.Retaguarda.Alarmes.Add(new Alarme(new IdentidadeAlarme(cenario.Retaguarda.Alarmes[0].Identidade.IdentidadeTipoAplicacao, 9), "Novo"));
        // A second load after a new alarm is added must not reload, so the list still matches the
        // captured names.
        relatorio.CarregarRelatorio();

        Assert.Equal(nomes, relatorio.ListaAlarmes.Select(a => a.Nome));
        AbrirPagina<ModeloApresentacaoColheitaFlorestalFeller>(cenario);
        feller.CarregarRelatorio();
        // The feller list loads on another thread, so the total is awaited rather than asserted;
        // it also counts the forwarder's earlier notifications.
        await Cenario.Esperar(() => avisos == nomes.Length + nomes.Length + 1);
    });

    [Fact]
    public Task Mapa_abre_com_o_modelo_de_aplicacao_compartilhado_da_maquina() => Cenario.Rodar(cenario =>
    {
        // Assert.Same shows that the map screen and the container share one application model
        // instance.
        Assert.Same(cenario.Obter<ModeloAplicacaoControladorColheitaFlorestalSkidderManual>(), AbrirTela<ModeloApresentacaoConfiguracaoMapaSkidder>(cenario).ModeloAplicacaoControladorColheitaFlorestalSkidderManual);
        return Task.CompletedTask;
    });

    [Fact]
    public Task Simular_eletronica_da_pagina_envia_uma_leitura_copiada_do_status_e_sem_controlador_nada() => Cenario.Rodar(async cenario =>
    {
        // BtnOpcoes opens the page with no machine type; initializing it and simulating must send
        // no manual reading.
        await Cenario.Pressionar(cenario.Topo<ModeloApresentacaoTelaInicialColheitaFlorestal>().BtnOpcoes);
        var nenhum = cenario.Topo<ModeloApresentacaoColheitaFlorestalNenhum>();
        await Cenario.Pressionar(nenhum.ComandoInicializar);
        await Cenario.Pressionar(nenhum.SimularEletronica);
        Assert.False(Eletronica(cenario).SensoresLigados.ContainsKey("Manual"));

        // The feller variant page does send a reading: enabled, at (-23.5, -47.4), and the
        // controller record with type value 3 is switched on.
        var feller = AbrirPagina<Raiz.ModeloApresentacaoConfiguracaoColheitaFlorestalFellerManual>(cenario);
        await Cenario.Pressionar(feller.ComandoInicializar);
        await Cenario.Pressionar(feller.SimularEletronica);

        var leitura = Assert.IsType<AlterarSensorDigitalDePosicaoManual>(Eletronica(cenario).SensoresLigados["Manual"]);
        Assert.True(leitura.Status.EstaHabilitado);
        Assert.Equal(Ponto(-23.5, -47.4), leitura.Status.Posicao);
        Assert.True(Controlador(cenario, 3).StatusControlador.Status);
    });

    [Fact]
    public Task Voltar_da_pagina_finaliza_o_modelo_para_o_monitor_e_sai() => Cenario.Rodar(async cenario =>
    {
        var pagina = AbrirPagina<Raiz.ModeloApresentacaoConfiguracaoColheitaFlorestalSkidderManual>(cenario);
        await Cenario.Pressionar(pagina.ComandoInicializar);
        var monitor = cenario.Obter<MonitorDispositivos>();
        Assert.True(monitor.Monitorando);

        // After FuncaoVoltar finishes the model, a speed published later must not reach it, so its
        // controller keeps 7.5.
        await pagina.FuncaoVoltar();
        await PublicarVelocidade(cenario, 3);

        Assert.DoesNotContain(pagina, cenario.Navegacao.Pilha);
        Assert.False(monitor.Monitorando);
        Assert.Equal(7.5f, pagina.ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador!.StatusControlador.Velocidade.Value);
    });

    [Fact]
    public Task Paginas_variantes_tem_os_numeros_de_configuracao_de_zero_a_quatro() => Cenario.Rodar(cenario =>
    {
        Type[] paginas = [typeof(ModeloApresentacaoColheitaFlorestalNenhum), typeof(Raiz.ModeloApresentacaoConfiguracaoColheitaFlorestalHarvesterManual),
            typeof(Raiz.ModeloApresentacaoConfiguracaoColheitaFlorestalForwarderManual), typeof(Raiz.ModeloApresentacaoConfiguracaoColheitaFlorestalFellerManual),
            typeof(Raiz.ModeloApresentacaoConfiguracaoColheitaFlorestalSkidderManual)];
        // The identity property is non-public, so reflection reads it from the instance that the
        // container gives for each page type.
        var identidades = paginas.Select(tipo => (IdentidadeConfiguracaoAplicativo)tipo
            .GetProperty("IdentidadeConfiguracaoAplicativo", BindingFlags.NonPublic | BindingFlags.Instance)!
            .GetValue(cenario.Hospedeiro.Servicos.GetRequiredService(tipo))!).ToList();

        // The numbers follow the array order, the no-machine-type page first and then the four
        // variant pages, all under the same application identity.
        Assert.Equal([0, 1, 2, 3, 4], identidades.Select(i => i.Numero));
        Assert.All(identidades, i => Assert.Equal(FabricaIdentidadeAplicativo.ColheitaFlorestal, i.IdentidadeAplicativo));
        return Task.CompletedTask;
    });

    /// <summary>
    /// Machine pages take the back end's current session as their input and return nothing.
    /// </summary>
    private static T AbrirPagina<T>(Cenario cenario) where T : PresentationModelBase<SessaoDoDispositivo, Void>
        => cenario.Abrir<T, SessaoDoDispositivo, Void>(cenario.Retaguarda.Sessao!);

    private static T AbrirTela<T>(Cenario cenario) where T : PresentationModelBase<Void, Void>
        => cenario.Abrir<T, Void, Void>(Void.Value);

    /// <summary>
    /// Each published status is enabled, at (-23.6, -47.5), carries the given speed in km/h and
    /// belongs to the session's device.
    /// </summary>
    private static Task PublicarVelocidade(Cenario cenario, float velocidade)
        => cenario.Bus.Publish(new StatusControladorAlterado(Dispositivo(cenario), new StatusControlador { Status = true, Posicao = Ponto(-23.6, -47.5), Velocidade = new KilometrePerHour(velocidade) }));

    private static IdentidadeDispositivo Dispositivo(Cenario cenario) => cenario.Retaguarda.Sessao!.Identidade.IdentidadeDispositivo;

    private static EletronicaDispositivo Eletronica(Cenario cenario) => cenario.Retaguarda.EletronicaDe(Dispositivo(cenario));

    /// <summary>
    /// Single throws when no record, or more than one, has the given controller type value.
    /// </summary>
    private static DispositivoControlando<ParametroTipoAplicacaoColheitaFlorestal> Controlador(Cenario cenario, int tipo)
        => cenario.Retaguarda.Controladores.Values.Single(c => c.Identidade.IdentidadeTipoControlador.Valor == tipo);

    /// <summary>
    /// Stores the antenna type in the device's parameters; null clears it.
    /// </summary>
    private static void GravarAntena(Cenario cenario, TipoSensorPosicao? tipo)
        => cenario.Retaguarda.DispositivosAplicativo[Dispositivo(cenario)].Parametros.TipoAntena = tipo;

    private static Position2D Ponto(double latitude, double longitude) => new(new ArcDegree(latitude), new ArcDegree(longitude));

    /// <summary>
    /// Registers a port factory that lists only the given names, so with none the page sees no
    /// serial port.
    /// </summary>
    private static Action<IServiceCollection> PortasFixas(params string[] portas)
        => servicos => servicos.AddSingleton<SerialPortFactory>(new PortasDaMaquina(portas));

    private sealed class PortasDaMaquina(string[] portas) : SerialPortFactory
    {
        public override string[] GetPortNames() => portas;
    }
}
