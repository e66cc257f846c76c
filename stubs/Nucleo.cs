// Stand-in for the platform's core library (Solribex): the empty result type, task and
// context helpers, argument checks and a container of subscriptions.
using System.Collections;
using System.Runtime.CompilerServices;

namespace Solribex
{
    /// <summary>Result of a screen or command that returns nothing.</summary>
    public readonly record struct Void
    {
        public static readonly Void Value = default;
    }

    public static class TaskExtensions
    {
        /// <summary>Continues on the captured synchronization context.</summary>
        public static ConfiguredTaskAwaitable WithSync(this Task task) => task.ConfigureAwait(true);

        public static ConfiguredTaskAwaitable<T> WithSync<T>(this Task<T> task) => task.ConfigureAwait(true);

        /// <summary>Continues on any thread.</summary>
        public static ConfiguredTaskAwaitable NoSync(this Task task) => task.ConfigureAwait(false);

        public static ConfiguredTaskAwaitable<T> NoSync<T>(this Task<T> task) => task.ConfigureAwait(false);
    }

    /// <summary>Holds subscriptions and releases them together.</summary>
    public sealed class DisposableContainer : IDisposable, IEnumerable<IDisposable>
    {
        private readonly List<IDisposable> itens = [];

        public void Add(IDisposable item) => itens.Add(item);

        public void Dispose()
        {
            foreach (IDisposable item in itens)
                item.Dispose();
            itens.Clear();
        }

        public IEnumerator<IDisposable> GetEnumerator() => itens.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class ColecaoExtensions
    {
        public static void AddRange<T>(this ICollection<T> colecao, IEnumerable<T> itens)
        {
            foreach (T item in itens)
                colecao.Add(item);
        }
    }
}

namespace Solribex.Threading
{
    public static class SynchronizationContextExtensions
    {
        /// <summary>Awaiting the result continues on the given context.</summary>
        public static SynchronizationContextAwaiter SwitchTo(this SynchronizationContext context) => new(context);
    }

    public readonly struct SynchronizationContextAwaiter(SynchronizationContext context) : INotifyCompletion
    {
        public SynchronizationContextAwaiter GetAwaiter() => this;

        public bool IsCompleted => context == SynchronizationContext.Current;

        public void OnCompleted(Action continuation) => context.Post(_ => continuation(), null);

        public void GetResult() { }
    }
}

namespace Solribex.Validation
{
    public static class Requires
    {
        public static void NotNull(object? valor, string nome)
        {
            if (valor is null)
                throw new ArgumentNullException(nome);
        }
    }
}
