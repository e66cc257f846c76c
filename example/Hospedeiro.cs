// The host's part: it builds the container from its own services and the module's two
// builders, seeds the stand-in backend and runs the module's start-up.
using Microsoft.Extensions.DependencyInjection;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Infraestrutura.Native;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarTrabalho;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.DependencyInversion;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Retaguarda;

namespace ColheitaFlorestal.Exemplo;

/// <summary>
/// Owns one built service provider; Retaguarda, Navegacao and Dialogos resolve registered
/// singletons from it on each read, so they return the same instances the screens were given.
/// </summary>
public sealed class Hospedeiro
{
    private Hospedeiro(ServiceProvider servicos) => Servicos = servicos;

    public ServiceProvider Servicos { get; }

    public RetaguardaMemoria Retaguarda => Servicos.GetRequiredService<RetaguardaMemoria>();

    public NavigationController Navegacao => Servicos.GetRequiredService<NavigationController>();

    public MessageDialog Dialogos => Servicos.GetRequiredService<MessageDialog>();

    /// <summary>The host's own services, then the module's registrations; <paramref name="ajustar"/> may replace a host service.</summary>
    public static Hospedeiro Construir(string? dados, MessageDialog dialogos, Action<IServiceCollection>? ajustar = null)
    {
        // One Bus instance is handed to the backend and also registered below, so the backend and
        // anything resolving Bus from the container share it.
        var bus = new Bus();
        var retaguarda = new RetaguardaMemoria(bus);
        // With null data the backend is left as constructed, without Carregar.
        if (dados is not null)
            retaguarda.Carregar(dados);
        // Microsoft's container resolves the last registration of a service type, so the module's
        // registrations below, and then ajustar, can replace these. Factory<> and
        // PresenterBase<,,> are transient open generics, so each resolution builds a new
        // presenter.
        var servicos = new ServiceCollection()
            .AddSingleton(bus)
            .AddSingleton(retaguarda)
            .AddSingleton(dialogos)
            .AddSingleton<NavigationController>()
            .AddSingleton(new SynchronizationContext())
            .AddSingleton<SerialPortFactory>()
            .AddSingleton<ModeloAplicacaoControladorColheitaFlorestalNenhum>()
            .AddSingleton<ModeloAplicacaoControladorColheitaFlorestalHarvesterManual>()
            .AddSingleton<ModeloAplicacaoControladorColheitaFlorestalForwarderManual>()
            .AddSingleton<ModeloAplicacaoControladorColheitaFlorestalFellerManual>()
            .AddSingleton<ModeloAplicacaoControladorColheitaFlorestalSkidderManual>()
            .AddTransient<ModeloApresentacaoSelecaoTelaConfiguracao>()
            .AddTransient<ModeloApresentacaoGerenciamentoTrabalho>()
            .AddTransient(typeof(Factory<>))
            .AddTransient(typeof(PresenterBase<,,>));
        new ControladorModeloApresentacaoAplicativoColheitaFlorestal().Registrar(servicos);
        new ControladorModeloApresentacaoAplicativoColheitaFlorestalRegistration().Registrar(servicos);
        ajustar?.Invoke(servicos);
        // The provider is built once; changes made to the collection after this point do not reach
        // it.
        return new Hospedeiro(servicos.BuildServiceProvider());
    }

    /// <summary>Runs the module's start-up, which opens its home screen.</summary>
    public Task Iniciar() => Servicos.GetRequiredService<IApplicationStartup>().Start();

    /// <summary>Opens a registered screen as the host's menus do: with no input, the device session or its job.</summary>
    public async Task Abrir(Type tipoTela)
    {
        // Walks up from the screen's base type until it finds PresentationModelBase<TIn, TOut>,
        // and throws ArgumentException when the chain ends without one.
        Type entrada = tipoTela.BaseType!;
        while (!entrada.IsGenericType || entrada.GetGenericTypeDefinition() != typeof(PresentationModelBase<,>))
            entrada = entrada.BaseType ?? throw new ArgumentException($"{tipoTela.Name} não é uma tela");
        // For the home screen this gives [ModeloApresentacaoTelaInicialColheitaFlorestal, Void,
        // Void], which are the type arguments of both the presenter and PushAsync.
        Type[] tipos = [tipoTela, .. entrada.GetGenericArguments()];
        object apresentador = Servicos.GetRequiredService(typeof(PresenterBase<,,>).MakeGenericType(tipos));
        var sessao = Retaguarda.Sessao;
        // The input follows TIn: Void gives Void.Value, the session's own runtime type gives the
        // session, and IdentidadeTrabalho gives the session's job identity (null with no session).
        // Any other type throws before anything is pushed.
        object? valor = tipos[1] == typeof(Solribex.Void) ? Solribex.Void.Value
            : tipos[1] == sessao?.GetType() ? sessao
            : tipos[1] == typeof(Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados.IdentidadeTrabalho) ? sessao?.Comando.IdentidadeTrabalho
            : throw new ArgumentException($"O menu não abre telas com entrada {tipos[1].Name}");
        // Selects the PushAsync overload taking a presenter and an input; MakeGenericMethod then
        // fills TModel, TIn and TOut in the order of tipos.
        var push = typeof(NavigationController).GetMethods().Single(m => m.Name == nameof(NavigationController.PushAsync) && m.GetParameters().Length == 2);
        // The push is not awaited because it completes only when the screen finishes, so a failure
        // in it is not seen here.
        _ = (Task)push.MakeGenericMethod(tipos).Invoke(Navegacao, [apresentador, valor])!;
        await Task.Yield();
    }
}
