/*
 * Tests the job records reached from the job data screen: the paged, filtered and sortable alarm
 * list, live alarm updates from the backend, and the two report models that total a job's work
 * sessions. DadosDoTrabalho walks the menus to job T-100 for a machine type. AbrirAlarmes and
 * Cenario.Abrir open models directly. AbrirSemFalha pushes a presenter and checks it has not
 * faulted within 50 ms. Apontamento and Sessao build alarm entries and work sessions under T-100.
 * Seed callbacks reshape the in-memory backend before each run to create empty, missing or
 * oversized data.
 */
using System.Globalization;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarTrabalho;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.Alarmes;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Mathematics.Model.TimeDate;
using Solribex.Presentation.View.UseCase;
using Solribex.Retaguarda;
using RelatorioHarvester = Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester.Dados.ModeloApresentacaoRelatorio;
using Void = Solribex.Void;

namespace ColheitaFlorestal.Tests;

public class RegistrosTests
{
    private static readonly IdentidadeDispositivo Dispositivo = new("CF-001");
    /// <summary>
    /// Job T-100 belongs to CF-001. The alarm entries and sessions built below all hang under this
    /// job.
    /// </summary>
    private static readonly IdentidadeTrabalho T100 = new(Dispositivo, "T-100");

    /// <summary>
    /// The machine type is passed here as a string. The explicit wait covers the data screen
    /// appearing after the job is chosen.
    /// </summary>
    private static async Task<ModeloApresentacaoTelaSelecaoDadosTrabalhoColheitaFlorestal> DadosDoTrabalho(Cenario cenario, string tipo)
    {
        await Cenario.Pressionar(cenario.Topo<ModeloApresentacaoTelaInicialColheitaFlorestal>().BtnInstalacao, tipo);
        await Cenario.Pressionar(cenario.Topo<ModeloApresentacaoTelaSelecaoInstalacaoColheitaFlorestal>().BtnDadosTrabalho);
        await cenario.Topo<ModeloApresentacaoGerenciamentoTrabalho>().EscolherTrabalho("T-100");
        await Cenario.Esperar(() => cenario.Navegacao.Topo is ModeloApresentacaoTelaSelecaoDadosTrabalhoColheitaFlorestal);
        return cenario.Topo<ModeloApresentacaoTelaSelecaoDadosTrabalhoColheitaFlorestal>();
    }

    private static ModeloApresentacaoAlarmes AbrirAlarmes(Cenario cenario) => cenario.Abrir<ModeloApresentacaoAlarmes, Void, Void>(Void.Value);

    /// <summary>
    /// The push is not awaited to completion. The helper waits at most 50 ms and fails only if the
    /// task has already faulted. A presenter that is still running, or that has shown a dialog,
    /// therefore passes, and its model is returned for inspection.
    /// </summary>
    private static async Task<T> AbrirSemFalha<T, TIn>(Cenario cenario, TIn entrada) where T : PresentationModelBase<TIn, Void>
    {
        var apresentador = cenario.Obter<PresenterBase<T, TIn, Void>>();
        Task<Void> execucao = cenario.Navegacao.PushAsync(apresentador, entrada);
        await Task.WhenAny(execucao, Task.Delay(50));
        Assert.False(execucao.IsFaulted, execucao.Exception?.ToString());
        return apresentador.Model;
    }

    /// <summary>
    /// Lists the alarm names on the current page in display order.
    /// </summary>
    private static string[] Nomes(ModeloApresentacaoAlarmes alarmes) => [.. alarmes.PaginacaoAlarmes.Select(a => a.Name)];

    /// <summary>
    /// Builds an entry for CF-001 under T-100 in the forest-harvest application type. The given
    /// moment is converted to SolribexEpochDateTime.
    /// </summary>
    private static ApontamentoAlarme Apontamento(IdentidadeAlarme alarme, DateTime dataHora) =>
        new(new IdentidadeApontamentoAlarme(Dispositivo, new IdentidadeTrabalhoPorAplicacao(T100, FabricaIdentidadeTipoAplicacao.ColheitaFlorestal), alarme, SolribexEpochDateTime.De(dataHora)));

    /// <summary>
    /// Builds a session whose device can differ from T-100's own device. It is dated dia days after
    /// a fixed base day, and each name/value pair becomes one indicator value.
    /// </summary>
    private static SessaoDeTrabalho Sessao(string dispositivo, int dia, params (string Nome, float Valor)[] indicadores) =>
        new(new IdentidadeSessaoDeTrabalho(new IdentidadeDispositivo(dispositivo), new IdentidadeTrabalhoPorAplicacao(T100, FabricaIdentidadeTipoAplicacao.ColheitaFlorestal),
                SolribexEpochDateTime.De(new DateTime(2026, 1, 1).AddDays(dia))),
            new ColecaoValorIndicador([.. indicadores.Select(i => new ValorIndicador(i.Nome, i.Valor))]));

    [Fact]
    public Task Alarmes_do_trabalho_abrem_pelos_dados_do_trabalho_do_mais_novo_ao_mais_antigo() => Cenario.Rodar(async cenario =>
    {
        var dados = await DadosDoTrabalho(cenario, "1");
        await Cenario.Pressionar(dados.BtnAlarmes);
        var alarmes = cenario.Topo<ModeloApresentacaoAlarmes>();

        // The type filter lists "---" first, followed by the alarm names found in the seeded
        // entries.
        Assert.Equal(["---", "Velocidade Maxima", "Sinal GPS Perdido", "Amper Máximo", "Eletronica Desconectada", "Velocidade Angular Maxima"], alarmes.TiposDeAlarme);
        // Seven seeded entries at five per page give two pages, five and two. The first page runs
        // from the newest entry to the oldest.
        Assert.Equal(2, alarmes.TotalPages);
        Assert.Equal(["Velocidade Angular Maxima", "Eletronica Desconectada", "Velocidade Maxima", "Amper Máximo", "Sinal GPS Perdido"], Nomes(alarmes));
        AlarmData primeiro = alarmes.PaginacaoAlarmes[0];
        // The newest entry is a summarized one. Dates are formatted day/month/year and times as
        // HH:mm:ss.
        Assert.Equal(("04/05/2026", "17:30:00", AlarmDefinitions.MediaPrioridade, true), (primeiro.Date, primeiro.Time, primeiro.Prioridade, primeiro.AlarmeResumido));
        Assert.False(alarmes.PaginacaoAlarmes[1].AlarmeResumido);

        await Cenario.Pressionar(alarmes.ComandoVoltar!);
        Assert.Same(dados, cenario.Navegacao.Topo);
    });

    [Fact]
    public Task Alarmes_paginam_cinco_por_pagina_sem_sair_das_paginas() => Cenario.Rodar(async cenario =>
    {
        var alarmes = AbrirAlarmes(cenario);

        // Previous on page 1 stays on 1, and a second Next on the last page stays on 2, so paging
        // is clamped between 1 and TotalPages.
        await Cenario.Pressionar(alarmes.ComandoPreviousPage!);
        Assert.Equal(1, alarmes.CurrentPage);
        await Cenario.Pressionar(alarmes.ComandoNextPage!);
        await Cenario.Pressionar(alarmes.ComandoNextPage!);
        Assert.Equal(2, alarmes.CurrentPage);
        // The second page holds the two oldest entries, and the seconds in the time are
        // zero-padded.
        Assert.Equal(["Sinal GPS Perdido", "Velocidade Maxima"], Nomes(alarmes));
        Assert.Equal("09:07:03", alarmes.PaginacaoAlarmes[^1].Time);

        // First returns to a full page of five entries, and Last jumps to page 2.
        await Cenario.Pressionar(alarmes.ComandoFirstPage!);
        Assert.Equal(5, alarmes.PaginacaoAlarmes.Count);
        await Cenario.Pressionar(alarmes.ComandoLastPage!);
        Assert.Equal(2, alarmes.CurrentPage);
    });

    [Fact]
    public Task Alarmes_filtram_pelo_tipo_escolhido_e_voltam_a_todos_com_tracos() => Cenario.Rodar(async cenario =>
    {
        var alarmes = AbrirAlarmes(cenario);

        // After LoadPagedItems, filtering to one name leaves two entries on a single page, one
        // summarized and one not.
        alarmes.TipoDeAlarmeSelecionado = "Sinal GPS Perdido";
        alarmes.LoadPagedItems();
        Assert.Equal(1, alarmes.TotalPages);
        Assert.Equal([true, false], alarmes.PaginacaoAlarmes.Select(a => a.AlarmeResumido));
        Assert.All(alarmes.PaginacaoAlarmes, a => Assert.Equal("Sinal GPS Perdido", a.Name));

        // Choosing "---" again brings back all seven entries across two pages.
        alarmes.TipoDeAlarmeSelecionado = "---";
        alarmes.LoadPagedItems();
        Assert.Equal(2, alarmes.TotalPages);
        await Cenario.Pressionar(alarmes.ComandoNextPage!);
        Assert.Equal(2, alarmes.PaginacaoAlarmes.Count);
    });

    [Fact]
    public Task Alarmes_ordenam_pela_coluna_e_invertem_na_mesma_coluna() => Cenario.Rodar(cenario =>
    {
        var alarmes = AbrirAlarmes(cenario);

        // Setting a column sorts the entries ascending, and setting the same column again flips
        // the order to descending. The descending page starts with two Velocidade Maxima entries
        // that were missing from the ascending first page, so the sort runs over all entries
        // before paging.
        alarmes.SortColumnName = nameof(AlarmData.Name);
        Assert.Equal(["Amper Máximo", "Eletronica Desconectada", "Sinal GPS Perdido", "Sinal GPS Perdido", "Velocidade Angular Maxima"], Nomes(alarmes));

        alarmes.SortColumnName = nameof(AlarmData.Name);
        Assert.Equal(["Velocidade Maxima", "Velocidade Maxima", "Velocidade Angular Maxima", "Sinal GPS Perdido", "Sinal GPS Perdido"], Nomes(alarmes));

        // Choosing another column starts a new sort on that column.
        alarmes.SortColumnName = nameof(AlarmData.Time);
        Assert.Equal("08:00:30", alarmes.PaginacaoAlarmes[0].Time);
        return Task.CompletedTask;
    });

    [Fact]
    public Task Alarmes_ao_vivo_entram_na_frente_e_o_resumido_fica_marcado() => Cenario.Rodar(async cenario =>
    {
        var alarmes = AbrirAlarmes(cenario);

        // Registering an entry through the backend updates the already open model. The new entry
        // appears at the front, unsummarized.
        await cenario.Retaguarda.RegistrarApontamentoAlarme(Apontamento(FabricaIdentidadeAlarmeColheitaFlorestal.AmperMaximo, new DateTime(2026, 5, 6, 8, 0, 0)));
        Assert.Equal(("Amper Máximo", "06/05/2026", false), (alarmes.PaginacaoAlarmes[0].Name, alarmes.PaginacaoAlarmes[0].Date, alarmes.PaginacaoAlarmes[0].AlarmeResumido));

        // A summarized entry arrives through a separate backend call. It also goes to the front
        // and carries the summarized mark.
        await cenario.Retaguarda.RegistrarApontamentoAlarmeResumido(new ApontamentoAlarmeResumido(
            Apontamento(FabricaIdentidadeAlarmeColheitaFlorestal.Nenhum, new DateTime(2026, 5, 6, 9, 0, 0)).Identidade, 4));
        Assert.Equal(("Nenhum", "09:00:00", true), (alarmes.PaginacaoAlarmes[0].Name, alarmes.PaginacaoAlarmes[0].Time, alarmes.PaginacaoAlarmes[0].AlarmeResumido));
        Assert.Equal("Amper Máximo", alarmes.PaginacaoAlarmes[1].Name);
        // New names are added to the filter list only once. Amper Máximo was already listed, while
        // Nenhum is appended at the end. Nine entries still fit in two pages.
        Assert.Equal(1, alarmes.TiposDeAlarme.Count(t => t == "Amper Máximo"));
        Assert.Equal("Nenhum", alarmes.TiposDeAlarme[^1]);
        Assert.Equal(2, alarmes.TotalPages);
    });

    [Fact]
    public async Task Alarmes_ficam_vazios_sem_sessao_ou_sem_trabalho()
    {
        // Two seeds are tried: no device session at all, and a session whose command is built with
        // null. In both cases the alarms model opens without fault, lists no entries and offers
        // only "---".
        Action<RetaguardaMemoria>[] semeaduras =
        [
            r => r.Sessao = null,
            r => r.Sessao = r.Sessao! with { Comando = new ComandoSessaoDoDispositivo(null) },
        ];
        // Each seed gets its own Cenario.Rodar, because seeding happens before the body runs.
        foreach (var semear in semeaduras)
            await Cenario.Rodar(async cenario =>
            {
                var alarmes = await AbrirSemFalha<ModeloApresentacaoAlarmes, Void>(cenario, Void.Value);
                Assert.Empty(alarmes.PaginacaoAlarmes);
                Assert.Equal(["---"], alarmes.TiposDeAlarme);
            }, semear: semear);
    }

    [Fact]
    public Task Relatorio_do_trabalho_abre_pelos_indicadores_soma_as_sessoes_e_sai() => Cenario.Rodar(async cenario =>
    {
        // The culture is set to pt-BR, yet the percentages are expected with a dot as decimal
        // separator, so their text does not follow the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
        var dados = await DadosDoTrabalho(cenario, "4");
        await Cenario.Pressionar(dados.BtnIndicadores);
        var relatorio = cenario.Topo<ModeloApresentacaoRelatorio>();

        // Trees cut and area add up over the job's sessions. The stopped, worked and transit
        // shares are checked as formatted strings.
        Assert.Equal(320f, relatorio.Indicadores.ArvoresCortadas);
        Assert.Equal(4f, relatorio.Indicadores.AreaTrabalhada);
        Assert.Equal(40f, relatorio.Indicadores.ArvoresCortadasPorHora);
        Assert.Equal(("20.00%", "70.00%", "10.00%"), (relatorio.ParadoPorcentagem, relatorio.TrabalhadoPorcentagem, relatorio.EmTransladoPorcentagem));
        // A successful report shows no dialog.
        Assert.Empty(cenario.Hospedeiro.Dialogos.Mostrados);

        await Cenario.Pressionar(relatorio.ComandoSair);
        Assert.Same(dados, cenario.Navegacao.Topo);
    });

    [Fact]
    public Task Relatorio_soma_so_as_sessoes_do_dispositivo_e_total_fica_vazio_enquanto_nenhuma_informa() => Cenario.Rodar(cenario =>
    {
        // Only CF-001 sessions count. Trees cut are 10 + 5 = 15, and the CF-002 session's 1000 is
        // ignored. Trees per hour average the three CF-001 values, (20 + 40 + 30) / 3 = 30. Loaded
        // distance is 7 from one session. Empty distance stays null because no CF-001 session
        // reports it. Only worked time is reported, so worked reads 100% and the other two shares
        // read 0%.
        var modelo = cenario.Abrir<ModeloApresentacaoRelatorio, IdentidadeTrabalho, Void>(T100);
        var relatorio = modelo.Indicadores;

        Assert.Equal(15f, relatorio.ArvoresCortadas);
        Assert.Equal(7f, relatorio.DistanciaViagemCheio);
        Assert.Null(relatorio.DistanciaViagemVazio);
        Assert.Equal(30f, relatorio.ArvoresCortadasPorHora);
        Assert.Equal(("0.00%", "100.00%", "0.00%"), (modelo.ParadoPorcentagem, modelo.TrabalhadoPorcentagem, modelo.EmTransladoPorcentagem));
        return Task.CompletedTask;
    }, semear: r =>
    {
        r.SessoesDeTrabalho.Clear();
        r.SessoesDeTrabalho.AddRange([
            Sessao("CF-001", 1, ("ArvoresCortadas", 10), ("ArvoresCortadasPorHora", 20), ("TempoTrabalhado", 1)),
            Sessao("CF-001", 2, ("ArvoresCortadas", 5), ("ArvoresCortadasPorHora", 40), ("DistanciaViagemCheio", 7)),
            Sessao("CF-001", 3, ("ArvoresCortadasPorHora", 30)),
            Sessao("CF-002", 4, ("ArvoresCortadas", 1000), ("DistanciaViagemVazio", 9), ("ArvoresCortadasPorHora", 1000)),
        ]);
    });

    /// <summary>
    /// In these cases the start-menu report shows exactly one dialog, whose message starts with the
    /// given text. Its totals stay null and its percentage strings stay empty.
    /// </summary>
    [Fact]
    public async Task Relatorio_avisa_em_dialogo_sem_sessao_ou_sem_sessoes_de_trabalho()
    {
        (Action<RetaguardaMemoria> Semear, string Mensagem)[] casos =
        [
            (r => r.Sessao = null, "Sessão do dispositivo não encontrada"),
            (r => r.SessoesDeTrabalho.RemoveAll(s => s.Identidade.IdentidadeTrabalhoPorAplicacao.IdentidadeTrabalho == T100), "Sessões de trabalho não encontradas"),
        ];
        foreach (var (semear, mensagem) in casos)
            await Cenario.Rodar(async cenario =>
            {
                var relatorio = await AbrirSemFalha<ModeloApresentacaoRelatorio, IdentidadeTrabalho>(cenario, T100);
                Assert.StartsWith(mensagem, Assert.Single(cenario.Hospedeiro.Dialogos.Mostrados).Mensagem);
                Assert.Null(relatorio.Indicadores.ArvoresCortadas);
                Assert.Equal("", relatorio.ParadoPorcentagem);
            }, semear: semear);
    }

    [Fact]
    public Task Relatorio_da_harvester_abre_pelos_indicadores_e_soma_as_sessoes() => Cenario.Rodar(async cenario =>
    {
        var dados = await DadosDoTrabalho(cenario, "1");
        await Cenario.Pressionar(dados.BtnIndicadores);
        var relatorio = cenario.Topo<RelatorioHarvester>();

        // Over the same seed as the start-menu report, the harvester report reaches the same trees
        // cut, trees per hour and time shares.
        Assert.Equal(320f, relatorio.Indicadores.ArvoresCortadas);
        Assert.Equal(40f, relatorio.Indicadores.ArvoresCortadasPorHora);
        Assert.Equal(("20.00%", "70.00%", "10.00%"), (relatorio.ParadoPorcentagem, relatorio.TrabalhadoPorcentagem, relatorio.EmTransladoPorcentagem));

        await Cenario.Pressionar(relatorio.ComandoSair);
        Assert.Same(dados, cenario.Navegacao.Topo);
    });

    [Fact]
    public Task Relatorio_da_harvester_soma_so_as_primeiras_cem_sessoes() => Cenario.Rodar(cenario =>
    {
        // The seed lists days 105 down to 1. The harvester report counts days 1 to 100 and leaves
        // out the five later-dated sessions with 50 trees and 500 per hour. Trees come to 100 × 1
        // = 100 and per hour to 10. Stopped 1 against worked 3 gives 25% and 75%.
        var relatorio = cenario.Abrir<RelatorioHarvester, IdentidadeTrabalho, Void>(T100);

        Assert.Equal(100f, relatorio.Indicadores.ArvoresCortadas);
        Assert.Equal(10f, relatorio.Indicadores.ArvoresCortadasPorHora);
        Assert.Equal(("25.00%", "75.00%", "0.00%"), (relatorio.ParadoPorcentagem, relatorio.TrabalhadoPorcentagem, relatorio.EmTransladoPorcentagem));
        return Task.CompletedTask;
    }, semear: r =>
    {
        r.SessoesDeTrabalho.Clear();
        r.SessoesDeTrabalho.AddRange(Enumerable.Range(1, 105).Reverse()
            .Select(dia => dia <= 100 ? Sessao("CF-001", dia, ("ArvoresCortadas", 1), ("ArvoresCortadasPorHora", 10), ("TempoParado", 1), ("TempoTrabalhado", 3))
                : Sessao("CF-001", dia, ("ArvoresCortadas", 50), ("ArvoresCortadasPorHora", 500))));
    });

    [Fact]
    public async Task Relatorio_da_harvester_falha_sem_dialogo_e_sem_totais()
    {
        // The harvester report, in the no-session and no-sessions cases, shows no dialog. It only
        // leaves its totals null and its percentages empty.
        Action<RetaguardaMemoria>[] semeaduras = [r => r.Sessao = null, r => r.SessoesDeTrabalho.Clear()];
        foreach (var semear in semeaduras)
            await Cenario.Rodar(async cenario =>
            {
                var relatorio = await AbrirSemFalha<RelatorioHarvester, IdentidadeTrabalho>(cenario, T100);
                Assert.Empty(cenario.Hospedeiro.Dialogos.Mostrados);
                Assert.Null(relatorio.Indicadores.ArvoresCortadas);
                Assert.Equal("", relatorio.TrabalhadoPorcentagem);
            }, semear: semear);
    }

    [Fact]
    public Task AlarmData_formata_com_zeros_e_compara_pelos_textos() => Cenario.Rodar(_ =>
    {
        // Name and high priority come from the amper alarm identity, and the milliseconds are
        // dropped from the time text.
        var alarme = new AlarmData(FabricaIdentidadeAlarmeColheitaFlorestal.AmperMaximo, new DateTime(2026, 3, 5, 9, 7, 3, 100), true);

        Assert.Equal(("Amper Máximo", AlarmDefinitions.AltaPrioridade, "05/03/2026", "09:07:03", true), (alarme.Name, alarme.Prioridade, alarme.Date, alarme.Time, alarme.AlarmeResumido));
        var mesmoSegundo = new AlarmData(FabricaIdentidadeAlarmeColheitaFlorestal.AmperMaximo, new DateTime(2026, 3, 5, 9, 7, 3, 900), true);
        // Equality and the hash code follow the formatted texts. Two moments 800 ms apart in the
        // same second are therefore equal, while a different summarized flag or a different day
        // makes them unequal.
        Assert.True(alarme == mesmoSegundo);
        Assert.Equal(alarme.GetHashCode(), mesmoSegundo.GetHashCode());
        Assert.True(alarme != new AlarmData(FabricaIdentidadeAlarmeColheitaFlorestal.AmperMaximo, new DateTime(2026, 3, 5, 9, 7, 3), false));
        Assert.False(alarme.Equals(new AlarmData(FabricaIdentidadeAlarmeColheitaFlorestal.AmperMaximo, new DateTime(2026, 3, 6, 9, 7, 3), true)));
        return Task.CompletedTask;
    });

    [Fact]
    public Task AlarmData_de_alarme_desconhecido_tem_textos_vazios() => Cenario.Rodar(_ =>
    {
        // With alarm number 99, every text is empty and the summarized flag reads false even
        // though true was passed.
        var desconhecido = new AlarmData(new IdentidadeAlarme(FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 99), new DateTime(2026, 3, 5), true);

        Assert.Equal(("", "", "", "", false), (desconhecido.Name, desconhecido.Prioridade, desconhecido.Date, desconhecido.Time, desconhecido.AlarmeResumido));
        return Task.CompletedTask;
    });
}
