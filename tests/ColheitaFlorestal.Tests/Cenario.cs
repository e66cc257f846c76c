using System.Windows.Input;
using ColheitaFlorestal.Exemplo;
using Microsoft.Extensions.DependencyInjection;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Retaguarda;

namespace ColheitaFlorestal.Tests;

/// <summary>
/// The module as the example host joins it, on example/dados.json, with no synchronization
/// context, so that the stand-ins' work is done by the time a press returns.
/// </summary>
internal sealed class Cenario
{
    private Cenario(Hospedeiro hospedeiro) => Hospedeiro = hospedeiro;

    public Hospedeiro Hospedeiro { get; }

    public RetaguardaMemoria Retaguarda => Hospedeiro.Retaguarda;

    public NavigationController Navegacao => Hospedeiro.Navegacao;

    public Bus Bus => Hospedeiro.Servicos.GetRequiredService<Bus>();

    public IEnumerable<string> Dialogos => Hospedeiro.Dialogos.Mostrados.Select(d => d.Mensagem + " | " + d.Titulo);

    public static string Dados => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "dados.json"));

    /// <summary>Runs the test body off the runner's context, on a host started on the example data.</summary>
    public static Task Rodar(Func<Cenario, Task> corpo, Action<IServiceCollection>? ajustar = null, Action<RetaguardaMemoria>? semear = null)
        => Task.Run(async () =>
        {
            var cenario = new Cenario(Hospedeiro.Construir(Dados, new MessageDialog(), ajustar));
            semear?.Invoke(cenario.Retaguarda);
            await cenario.Hospedeiro.Iniciar();
            await corpo(cenario);
        });

    public T Topo<T>() => Assert.IsType<T>(Navegacao.Topo, exactMatch: false);

    public T Obter<T>() where T : notnull => Hospedeiro.Servicos.GetRequiredService<T>();

    /// <summary>Presses a command as the view does; a press that opens a screen goes on until that screen closes.</summary>
    public static async Task Pressionar(ICommand comando, object? parametro = null)
    {
        Task execucao = ((SynchronizedCommand)comando).ExecuteAsync(parametro);
        if (await Task.WhenAny(execucao, Task.Delay(50)) == execucao)
            await execucao;
    }

    /// <summary>Opens a screen with an input, as a screen that pushes it does.</summary>
    public T Abrir<T, TIn, TOut>(TIn entrada) where T : PresentationModelBase<TIn, TOut>
    {
        var apresentador = Obter<PresenterBase<T, TIn, TOut>>();
        _ = Navegacao.PushAsync(apresentador, entrada);
        return apresentador.Model;
    }

    /// <summary>Waits for work that the module hands to another thread.</summary>
    public static async Task Esperar(Func<bool> condicao)
    {
        for (int i = 0; i < 200 && !condicao(); i++)
            await Task.Delay(10);
        Assert.True(condicao());
    }
}
