/*
 * Checks that the module starts and that the start screen's buttons open the right screens. Each
 * test runs inside Cenario.Rodar on a host built from the example data. One test asks the host's
 * services for every type that either container builder registers. The others read the navigation
 * stack after start-up, or after Cenario.Pressionar has awaited a button press.
 */
using Solribex.Framework.Infraestrutura.DependencyInversion;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.DependencyInversion;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial;
using OpcoesMenuInicial = Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial.ModeloApresentacaoOpcoesControladorColheitaFlorestal;

namespace ColheitaFlorestal.Tests;

public class InicioTests
{
    [Fact]
    public Task Todo_tipo_registrado_pelos_dois_construtores_resolve() => Cenario.Rodar(cenario =>
    {
        // Both builders are listed, so a type registered by either one but absent from the host's
        // services makes GetService return null and fails the test.
        ImmutableContainerBuilder[] construtores = [new ControladorModeloApresentacaoAplicativoColheitaFlorestal(), new ControladorModeloApresentacaoAplicativoColheitaFlorestalRegistration()];
        foreach (Type tipo in construtores.SelectMany(c => c.TiposRegistrados))
            Assert.NotNull(cenario.Hospedeiro.Servicos.GetService(tipo));
        return Task.CompletedTask;
    });

    [Fact]
    public Task Inicio_abre_a_tela_inicial() => Cenario.Rodar(cenario =>
    {
        cenario.Topo<ModeloApresentacaoTelaInicialColheitaFlorestal>();
        // Single proves that start-up pushed exactly one screen, so the start screen is not
        // stacked on top of another.
        Assert.Single(cenario.Navegacao.Pilha);
        return Task.CompletedTask;
    });

    [Fact]
    public Task Tela_inicial_abre_as_opcoes_do_menu_inicial() => Cenario.Rodar(async cenario =>
    {
        await Cenario.Pressionar(cenario.Topo<ModeloApresentacaoTelaInicialColheitaFlorestal>().BtnOpcoes);

        Assert.Contains(cenario.Navegacao.Pilha, tela => tela is OpcoesMenuInicial);
    });

    [Fact]
    public Task Tela_inicial_abre_a_instalacao_do_tipo_dado() => Cenario.Rodar(async cenario =>
    {
        // With "3" as the parameter, the installation screen's configuration button is expected to
        // lead to the Feller configuration screen.
        await Cenario.Pressionar(cenario.Topo<ModeloApresentacaoTelaInicialColheitaFlorestal>().BtnInstalacao, "3");
        var instalacao = cenario.Topo<ModeloApresentacaoTelaSelecaoInstalacaoColheitaFlorestal>();

        await Cenario.Pressionar(instalacao.BtnConfiguracao);

        cenario.Topo<Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalFeller.Configuracao.ModeloApresentacaoConfiguracaoFeller>();
    });
}
