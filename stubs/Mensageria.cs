// Stand-in for the platform's message bus (Solribex.Framework.Aplicacao.Messaging): a request
// goes to the one handler registered for its type and its reply comes back; events go to every
// subscriber. The backend (Retaguarda) registers the handlers and publishes the events.
using System.Collections.Concurrent;

namespace Solribex.Framework.Aplicacao.Messaging
{
    /// <summary>A request sent through the bus, answered with a TResult.</summary>
    public interface Mensagem<TResult>;

    /// <summary>Either a value or the warning that stood in its way.</summary>
    public readonly struct Result<T, TAviso>
    {
        private readonly T valor;
        private readonly TAviso aviso;
        private readonly bool temValor;

        private Result(T valor, TAviso aviso, bool temValor)
        {
            this.valor = valor;
            this.aviso = aviso;
            this.temValor = temValor;
        }

        public static Result<T, TAviso> Sucesso(T valor) => new(valor, default!, true);

        public static Result<T, TAviso> Falha(TAviso aviso) => new(default!, aviso, false);

        public bool TryGetValue(out T value, out TAviso aviso)
        {
            value = valor;
            aviso = this.aviso;
            return temValor;
        }

        public override string ToString() => temValor ? $"{valor}" : $"{aviso}";
    }

    public class Bus
    {
        private readonly ConcurrentDictionary<Type, Func<object, Task<object?>>> tratadores = new();
        private readonly ConcurrentDictionary<Type, ConcurrentDictionary<object, Func<object, CancellationToken, Task>>> assinantes = new();

        public async Task<TResult> Send<TResult>(Mensagem<TResult> command, CancellationToken cancellationToken = default)
        {
            if (!tratadores.TryGetValue(command.GetType(), out var tratador))
                throw new InvalidOperationException($"Nenhum tratador para {command.GetType().Name}");
            return (TResult)(await tratador(command).ConfigureAwait(false))!;
        }

        public IDisposable RegisterEventHandler<TEvento>(Func<TEvento, CancellationToken, Task> onNotification)
        {
            var lista = assinantes.GetOrAdd(typeof(TEvento), _ => new());
            var chave = new object();
            lista[chave] = (evento, token) => onNotification((TEvento)evento, token);
            return new Assinatura(() => lista.TryRemove(chave, out _));
        }

        /// <summary>Registers the handler of one message type (the backend's side).</summary>
        public void Handle<TMensagem, TResult>(Func<TMensagem, TResult> tratador) where TMensagem : Mensagem<TResult>
            => tratadores[typeof(TMensagem)] = mensagem => Task.FromResult<object?>(tratador((TMensagem)mensagem));

        public void HandleAsync<TMensagem, TResult>(Func<TMensagem, Task<TResult>> tratador) where TMensagem : Mensagem<TResult>
            => tratadores[typeof(TMensagem)] = async mensagem => await tratador((TMensagem)mensagem).ConfigureAwait(false);

        /// <summary>Hands the event to every current subscriber and waits for them.</summary>
        public async Task Publish<TEvento>(TEvento evento, CancellationToken cancellationToken = default) where TEvento : notnull
        {
            if (!assinantes.TryGetValue(typeof(TEvento), out var lista))
                return;
            foreach (var assinante in lista.Values.ToArray())
                await assinante(evento, cancellationToken).ConfigureAwait(false);
        }

        private sealed class Assinatura(Action liberar) : IDisposable
        {
            public void Dispose() => liberar();
        }
    }
}
