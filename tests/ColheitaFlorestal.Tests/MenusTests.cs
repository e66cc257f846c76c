/*
 * Drives the forest-harvest app's menus through a test scenario and checks which screen ends up on
 * top of the navigation stack after each button press. Every test runs inside Cenario.Rodar,
 * optionally with a semear callback that edits the in-memory backend before the body runs. The
 * body presses commands, waits for navigation to settle, and asserts on cenario.Navegacao.Pilha
 * and Topo. The private helpers at the bottom chain these steps: AbrirInstalacao presses the
 * installation button with a machine type, AbrirDadosTrabalho continues through job management to
 * the job data screen, and AbrirEVoltar opens one screen, pops it and checks that the previous
 * screen is back on top.
 */
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarTrabalho;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial.Dados;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalForwarder.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalNenhum;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder.Configuracao;
using Solribex.Presentation.View;
using OpcoesMenuInicial = Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial.ModeloApresentacaoOpcoesControladorColheitaFlorestal;
using OpcoesRaiz = Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModeloApresentacaoOpcoesControladorColheitaFlorestal;
using RelatorioHarvester = Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester.Dados.ModeloApresentacaoRelatorio;
using RelatorioMenuInicial = Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial.Dados.ModeloApresentacaoRelatorio;

namespace ColheitaFlorestal.Tests;

public class MenusTests
{
    /// <summary>
    /// Device identity shared by every test. The seed callbacks remove it from the backend's device
    /// table or app-device table to build the missing-record cases.
    /// </summary>
    private static readonly IdentidadeDispositivo Dispositivo = new("CF-001");

    /// <summary>
    /// The seed removes the app-device record first. After the options open, the backend holds a
    /// record for the device again, with the same identity the options model carries.
    /// </summary>
    [Fact]
    public Task Opcoes_do_menu_inicial_criam_o_registro_do_dispositivo_e_abrem_a_pagina_zero_com_a_sessao() => Cenario.Rodar(async cenario =>
    {
        OpcoesMenuInicial opcoes = await AbrirOpcoesMenuInicial(cenario);

        // Page zero of the start-menu options is the model with no machine module. Topo<T> is also
        // used alone on other lines as a check that the top screen has type T.
        var pagina = cenario.Topo<ModeloApresentacaoColheitaFlorestalNenhum>();
        Assert.Equal(cenario.Retaguarda.Sessao, pagina.ModeloAplicacaoControladorColheitaFlorestal.SessaoDoDispositivo);
        Assert.Equal(cenario.Retaguarda.DispositivosAplicativo[Dispositivo].Identidade, opcoes.DispositivoAplicativo.Identidade);
    }, semear: retaguarda => retaguarda.DispositivosAplicativo.Remove(Dispositivo));

    [Fact]
    public Task Opcoes_raiz_leem_o_registro_do_dispositivo_e_abrem_a_pagina_zero_com_a_sessao() => Cenario.Rodar(async cenario =>
    {
        // Root options are opened directly with a Void input instead of through a button.
        // AbrirOpcoesRaiz waits until the harvester navigation screen is on top.
        OpcoesRaiz opcoes = await AbrirOpcoesRaiz(cenario);

        // The harvester page is searched for in the whole stack because the harvester navigation
        // screen sits above it.
        var pagina = Assert.Single(cenario.Navegacao.Pilha.OfType<ModeloApresentacaoColheitaFlorestalHarvester>());
        Assert.Equal(cenario.Retaguarda.Sessao, pagina.ModeloAplicacaoControladorColheitaFlorestal.SessaoDoDispositivo);
        // This port value comes from the seeded app-device record, so the root options read the
        // stored record here.
        Assert.Equal("dev/ttyHSL0", opcoes.DispositivoAplicativo.Parametros.Porta);
    });

    [Fact]
    public Task Opcoes_sem_registro_do_dispositivo_avisam_e_voltam() => Cenario.Rodar(async cenario =>
    {
        // Both entry paths are tried in turn: the start screen's options button, then the root
        // options opened directly. After each one, exactly one more dialog must appear and only
        // the start screen may remain on the stack.
        await Cenario.Pressionar(cenario.Topo<ModeloApresentacaoTelaInicialColheitaFlorestal>().BtnOpcoes);
        await Cenario.Esperar(() => cenario.Hospedeiro.Dialogos.Mostrados.Count == 1 && cenario.Navegacao.Pilha.Count == 1);
        cenario.Abrir<OpcoesRaiz, Solribex.Void, Solribex.Void>(Solribex.Void.Value);
        await Cenario.Esperar(() => cenario.Hospedeiro.Dialogos.Mostrados.Count == 2 && cenario.Navegacao.Pilha.Count == 1);

        // Both dialogs are expected to be identical in text, code and Error level, so the two
        // paths report the missing record the same way.
        var aviso = new DialogoMostrado("Dispositivo Aplicativo Nao Dadastrado", "DispositivoNaoEncontrado", EventLevel.Error);
        Assert.Equal([aviso, aviso], cenario.Hospedeiro.Dialogos.Mostrados);
        // The start screen must be back on top after the failed openings.
        cenario.Topo<ModeloApresentacaoTelaInicialColheitaFlorestal>();
    }, semear: retaguarda => retaguarda.Dispositivos.Remove(Dispositivo));

    [Fact]
    public Task Voltar_das_opcoes_volta_a_tela_anterior() => Cenario.Rodar(async cenario =>
    {
        OpcoesMenuInicial menuInicial = await AbrirOpcoesMenuInicial(cenario);
        // Page zero has to be popped first so that the options screen itself is on top before its
        // back button is pressed.
        await cenario.Navegacao.PopAsync(cenario.Topo<ModeloApresentacaoColheitaFlorestalNenhum>());
        await Cenario.Pressionar(menuInicial.BtnVoltar);
        cenario.Topo<ModeloApresentacaoTelaInicialColheitaFlorestal>();

        // The root path repeats the same check. FecharPaginaHarvester removes the harvester screen
        // above the options before Voltar is pressed.
        OpcoesRaiz raiz = await AbrirOpcoesRaiz(cenario);
        await FecharPaginaHarvester(cenario, raiz);
        await Cenario.Pressionar(raiz.BtnVoltar);
        cenario.Topo<ModeloApresentacaoTelaInicialColheitaFlorestal>();
        // Only the start screen remains, so Voltar removed the options screen and left nothing
        // behind.
        Assert.Single(cenario.Navegacao.Pilha);
    });

    [Fact]
    public Task Configuracao_das_opcoes_lista_as_configuracoes_do_aplicativo_num_so_apresentador() => Cenario.Rodar(async cenario =>
    {
        OpcoesRaiz opcoes = await AbrirOpcoesRaiz(cenario);
        await FecharPaginaHarvester(cenario, opcoes);

        await Cenario.Pressionar(opcoes.BtnConfiguracao);
        var selecao = cenario.Topo<ModeloApresentacaoSelecaoTelaConfiguracao>();
        // The selection screen lists exactly the backend's application configurations.
        Assert.Equal(cenario.Retaguarda.ConfiguracoesAplicativo, selecao.Configuracoes);
        await cenario.Navegacao.PopAsync(selecao);

        // Pressing configuration again after the pop must show the same model instance with the
        // same list, so one presenter is reused.
        await Cenario.Pressionar(opcoes.BtnConfiguracao);
        Assert.Same(selecao, cenario.Topo<ModeloApresentacaoSelecaoTelaConfiguracao>());
        Assert.Equal(cenario.Retaguarda.ConfiguracoesAplicativo, selecao.Configuracoes);
    });

    [Fact]
    public Task Instalacao_abre_a_configuracao_do_tipo_e_nada_para_outro_tipo() => Cenario.Rodar(async cenario =>
    {
        (int Tipo, Type? Tela)[] casos =
        [
            (1, typeof(ModeloApresentacaoConfiguracaoHarvester)),
            (2, typeof(ModeloApresentacaoConfiguracaoForwarder)),
            (4, typeof(ModeloApresentacaoConfiguracaoSkidder)),
            (0, null),
        ];
        foreach ((int tipo, Type? tela) in casos)
        {
            // Every case starts from the start screen. The loop's last steps return there so the
            // next case can press the installation button again.
            var instalacao = await AbrirInstalacao(cenario, tipo);

            await Cenario.Pressionar(instalacao.BtnConfiguracao);

            // With no target screen, the button must do nothing visible. Otherwise the expected
            // screen is checked by type and then popped so that Voltar acts on the installation
            // screen.
            if (tela is null)
                Assert.Same(instalacao, cenario.Navegacao.Topo);
            else
            {
                Assert.IsType(tela, cenario.Navegacao.Topo);
                await cenario.Navegacao.PopAsync(cenario.Navegacao.Topo!);
            }
            // Voltar from installation must land on the start screen, which the next iteration's
            // AbrirInstalacao relies on.
            await Cenario.Pressionar(instalacao.ComandoVoltar);
            cenario.Topo<ModeloApresentacaoTelaInicialColheitaFlorestal>();
        }
    });

    [Fact]
    public Task Dados_do_trabalho_escolhem_o_trabalho_e_abrem_a_tela_de_dados_levando_o_ultimo() => Cenario.Rodar(async cenario =>
    {
        var instalacao = await AbrirInstalacao(cenario, 1);
        await Cenario.Pressionar(instalacao.BtnDadosTrabalho);
        var gerenciamento = cenario.Topo<ModeloApresentacaoGerenciamentoTrabalho>();
        // On the first visit to job management, no job is preselected.
        Assert.Null(gerenciamento.TrabalhoSelecionado);

        // Choosing job T-200 moves straight on to the job data screen.
        await gerenciamento.EscolherTrabalho("T-200");
        var dados = cenario.Topo<ModeloApresentacaoTelaSelecaoDadosTrabalhoColheitaFlorestal>();
        await Cenario.Pressionar(dados.ComandoVoltar);
        // Voltar from the data screen returns to installation, skipping job management.
        Assert.Same(instalacao, cenario.Navegacao.Topo);

        await Cenario.Pressionar(instalacao.BtnDadosTrabalho);
        // Reopening job management shows T-200 already selected, so the last choice is carried
        // back in.
        Assert.Equal("T-200", cenario.Topo<ModeloApresentacaoGerenciamentoTrabalho>().TrabalhoSelecionado?.Codigo);
    });

    [Fact]
    public Task Gerenciamento_fechado_sem_trabalho_nao_abre_os_dados() => Cenario.Rodar(async cenario =>
    {
        var instalacao = await AbrirInstalacao(cenario, 1);
        await Cenario.Pressionar(instalacao.BtnDadosTrabalho);

        // Closing job management without choosing a job must return to installation and push no
        // data screen.
        await cenario.Navegacao.PopAsync(cenario.Topo<ModeloApresentacaoGerenciamentoTrabalho>());

        Assert.Same(instalacao, cenario.Navegacao.Topo);
        Assert.DoesNotContain(cenario.Navegacao.Pilha, tela => tela is ModeloApresentacaoTelaSelecaoDadosTrabalhoColheitaFlorestal);
    });

    [Fact]
    public Task Dados_do_harvester_abrem_alarmes_mapa_e_relatorio_do_trabalho() => Cenario.Rodar(async cenario =>
    {
        // Type 1's data screen reaches alarms, the harvester map configuration and the harvester
        // report.
        var dados = await AbrirDadosTrabalho(cenario, 1, "T-200");

        await AbrirEVoltar<ModeloApresentacaoAlarmes>(cenario, dados.BtnAlarmes);
        await AbrirEVoltar<ModeloApresentacaoConfiguracaoMapaHarvester>(cenario, dados.BtnMapas);
        // AbrirEVoltar returns the model even after it has been popped, so its values can still be
        // read here.
        var relatorio = await AbrirEVoltar<RelatorioHarvester>(cenario, dados.BtnIndicadores);

        // The seeded sessions for T-200 must add up to 80 trees cut in the harvester report.
        Assert.Equal(80f, relatorio.Indicadores.ArvoresCortadas);
    });

    [Fact]
    public Task Dados_do_skidder_abrem_alarmes_mapa_e_relatorio_do_trabalho() => Cenario.Rodar(async cenario =>
    {
        // Type 4 uses the skidder map configuration and the start-menu report model rather than
        // the harvester one, yet it reaches the same total of 80 trees.
        var dados = await AbrirDadosTrabalho(cenario, 4, "T-200");

        await AbrirEVoltar<ModeloApresentacaoAlarmes>(cenario, dados.BtnAlarmes);
        await AbrirEVoltar<ModeloApresentacaoConfiguracaoMapaSkidder>(cenario, dados.BtnMapas);
        var relatorio = await AbrirEVoltar<RelatorioMenuInicial>(cenario, dados.BtnIndicadores);

        Assert.Equal(80f, relatorio.Indicadores.ArvoresCortadas);
    });

    [Fact]
    public Task Dados_de_outros_tipos_nao_abrem_nada_e_voltar_volta_a_instalacao() => Cenario.Rodar(async cenario =>
    {
        // For types 2, 3 and 0 the three data buttons are inert, so the data screen stays on top.
        // Two Voltar presses then return to the start screen so the next type starts cleanly.
        foreach (int tipo in new[] { 2, 3, 0 })
        {
            var dados = await AbrirDadosTrabalho(cenario, tipo, "T-100");

            foreach (var botao in new[] { dados.BtnAlarmes, dados.BtnMapas, dados.BtnIndicadores })
                await Cenario.Pressionar(botao);

            Assert.Same(dados, cenario.Navegacao.Topo);
            await Cenario.Pressionar(dados.ComandoVoltar);
            await Cenario.Pressionar(cenario.Topo<ModeloApresentacaoTelaSelecaoInstalacaoColheitaFlorestal>().ComandoVoltar);
        }
        // After all three rounds, only the start screen is left on the stack.
        Assert.Single(cenario.Navegacao.Pilha);
    });

    /// <summary>
    /// The options model pushes its page zero above itself. The helper therefore waits for that
    /// page and then finds the options model lower in the stack.
    /// </summary>
    private static async Task<OpcoesMenuInicial> AbrirOpcoesMenuInicial(Cenario cenario)
    {
        await Cenario.Pressionar(cenario.Topo<ModeloApresentacaoTelaInicialColheitaFlorestal>().BtnOpcoes);
        await Cenario.Esperar(() => cenario.Navegacao.Topo is ModeloApresentacaoColheitaFlorestalNenhum);
        return Assert.Single(cenario.Navegacao.Pilha.OfType<OpcoesMenuInicial>());
    }

    /// <summary>
    /// The wait for the harvester navigation screen marks the moment the opening has finished.
    /// </summary>
    private static async Task<OpcoesRaiz> AbrirOpcoesRaiz(Cenario cenario)
    {
        OpcoesRaiz opcoes = cenario.Abrir<OpcoesRaiz, Solribex.Void, Solribex.Void>(Solribex.Void.Value);
        await Cenario.Esperar(() => cenario.Navegacao.Topo is ModeloApresentacaoNavegacaoHarvester);
        return opcoes;
    }

    /// <summary>
    /// Pops the harvester navigation screen, then waits until the options screen is on top before
    /// the caller presses its buttons.
    /// </summary>
    private static async Task FecharPaginaHarvester(Cenario cenario, OpcoesRaiz opcoes)
    {
        await cenario.Navegacao.PopAsync(cenario.Topo<ModeloApresentacaoNavegacaoHarvester>());
        await Cenario.Esperar(() => cenario.Navegacao.Topo == opcoes);
    }

    /// <summary>
    /// The machine type goes in as the button's parameter, and the installation screen must then be
    /// on top.
    /// </summary>
    private static async Task<ModeloApresentacaoTelaSelecaoInstalacaoColheitaFlorestal> AbrirInstalacao(Cenario cenario, int tipo)
    {
        await Cenario.Pressionar(cenario.Topo<ModeloApresentacaoTelaInicialColheitaFlorestal>().BtnInstalacao, tipo);
        return cenario.Topo<ModeloApresentacaoTelaSelecaoInstalacaoColheitaFlorestal>();
    }

    /// <summary>
    /// Walks from the start screen through installation and job management to the job data screen,
    /// choosing the given job code along the way.
    /// </summary>
    private static async Task<ModeloApresentacaoTelaSelecaoDadosTrabalhoColheitaFlorestal> AbrirDadosTrabalho(Cenario cenario, int tipo, string trabalho)
    {
        var instalacao = await AbrirInstalacao(cenario, tipo);
        await Cenario.Pressionar(instalacao.BtnDadosTrabalho);
        await cenario.Topo<ModeloApresentacaoGerenciamentoTrabalho>().EscolherTrabalho(trabalho);
        return cenario.Topo<ModeloApresentacaoTelaSelecaoDadosTrabalhoColheitaFlorestal>();
    }

    /// <summary>
    /// Records the current top screen and presses the button. It then takes the new top as T,
    /// failing if another type is there, pops it, and asserts the recorded screen is back.
    /// </summary>
    private static async Task<T> AbrirEVoltar<T>(Cenario cenario, System.Windows.Input.ICommand botao)
    {
        var anterior = cenario.Navegacao.Topo!;
        await Cenario.Pressionar(botao);
        T tela = cenario.Topo<T>();
        await cenario.Navegacao.PopAsync(cenario.Navegacao.Topo!);
        Assert.Same(anterior, cenario.Navegacao.Topo);
        return tela;
    }
}
