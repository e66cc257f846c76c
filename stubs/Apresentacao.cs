// Stand-in for the platform's presentation framework (Solribex.Presentation.View): screen
// models, presenters, navigation, dialogs and commands. It has no views; the host reads the
// screen models directly.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Presentation.View
{
    public enum EventLevel
    {
        Informational,
        Warning,
        Error
    }

    public enum MessageDialogResult
    {
        Ok,
        Cancel
    }

    /// <summary>A dialog as it was shown to the operator.</summary>
    public sealed record DialogoMostrado(string Mensagem, string Titulo, EventLevel Nivel);

    /// <summary>Records every dialog shown; the host may override ShowAsync to display it.</summary>
    public class MessageDialog
    {
        public List<DialogoMostrado> Mostrados { get; } = [];

        public virtual Task<MessageDialogResult> ShowAsync(string message, string title = "", EventLevel level = EventLevel.Informational, MessageDialogResult buttons = MessageDialogResult.Ok)
        {
            lock (Mostrados)
                Mostrados.Add(new DialogoMostrado(message, title, level));
            return Task.FromResult(buttons);
        }
    }

    public enum SynchronizationBehavior
    {
        /// <summary>Runs every press at once.</summary>
        Execute,
        /// <summary>Runs on the caller's (main) thread, every press at once.</summary>
        MainThread,
        SyncContext,
        /// <summary>Ignores presses while a run is going on.</summary>
        Block,
        Exclusive,
        /// <summary>A press during a run joins that run.</summary>
        CurrentTask,
        /// <summary>A press during a run is kept and runs after it, only the last one.</summary>
        KeepLastInvoke
    }

    public sealed class SynchronizedCommand : ICommand, IDisposable
    {
        private readonly Func<object?, Task> executar;
        private readonly SynchronizationBehavior comportamento;
        private readonly bool habilitado;
        private Task? execucaoAtual;
        private (bool Pendente, object? Parametro) ultimaChamada;
        private bool descartado;

        public SynchronizedCommand(Action execute, SynchronizationBehavior behavior = SynchronizationBehavior.Execute, bool enabled = true)
            : this(_ => { execute(); return Task.CompletedTask; }, behavior, enabled) { }

        public SynchronizedCommand(Func<Task> execute, SynchronizationBehavior behavior = SynchronizationBehavior.Execute, bool enabled = true)
            : this(_ => execute(), behavior, enabled) { }

        public SynchronizedCommand(Func<object?, Task> execute, SynchronizationBehavior behavior = SynchronizationBehavior.Execute, bool enabled = true)
        {
            executar = execute;
            comportamento = behavior;
            habilitado = enabled;
        }

        public event EventHandler? CanExecuteChanged;

        private bool Executando => execucaoAtual is { IsCompleted: false };

        public bool CanExecute(object? parameter) => habilitado && !descartado
            && !(Executando && comportamento is SynchronizationBehavior.Block or SynchronizationBehavior.Exclusive);

        public void Execute(object? parameter) => _ = ExecuteAsync(parameter);

        /// <summary>Runs the command as a press does and completes when the run does.</summary>
        public Task ExecuteAsync(object? parameter)
        {
            if (!habilitado || descartado)
                return Task.CompletedTask;
            if (Executando)
            {
                switch (comportamento)
                {
                    case SynchronizationBehavior.Block or SynchronizationBehavior.Exclusive:
                        return Task.CompletedTask;
                    case SynchronizationBehavior.CurrentTask:
                        return execucaoAtual!;
                    case SynchronizationBehavior.KeepLastInvoke:
                        ultimaChamada = (true, parameter);
                        return execucaoAtual!;
                }
            }
            execucaoAtual = Rodar(parameter);
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            return execucaoAtual;
        }

        private async Task Rodar(object? parameter)
        {
            await executar(parameter);
            while (ultimaChamada.Pendente)
            {
                object? proximo = ultimaChamada.Parametro;
                ultimaChamada = default;
                await executar(proximo);
            }
        }

        public void Dispose() => descartado = true;
    }

    /// <summary>
    /// Keeps the stack of open screens. A push starts the screen and completes with its result
    /// when it finishes or is popped.
    /// </summary>
    public class NavigationController
    {
        private readonly List<IModeloApresentacao> pilha = [];

        public IReadOnlyList<IModeloApresentacao> Pilha
        {
            get { lock (pilha) return [.. pilha]; }
        }

        public IModeloApresentacao? Topo
        {
            get { lock (pilha) return pilha.LastOrDefault(); }
        }

        public Task<TOut> PushAsync<TModel, TOut>(PresenterBase<TModel, Solribex.Void, TOut> presenter)
            where TModel : PresentationModelBase<Solribex.Void, TOut>
            => PushAsync(presenter, Solribex.Void.Value);

        public async Task<TOut> PushAsync<TModel, TIn, TOut>(PresenterBase<TModel, TIn, TOut> presenter, TIn input)
            where TModel : PresentationModelBase<TIn, TOut>
        {
            lock (pilha)
                pilha.Add(presenter.Model);
            try
            {
                return await presenter.Model.Executar(input).ConfigureAwait(false);
            }
            finally
            {
                lock (pilha)
                    pilha.Remove(presenter.Model);
            }
        }

        public async Task PopAsync(IModeloApresentacao model)
        {
            await model.Encerrar().ConfigureAwait(false);
            lock (pilha)
                pilha.Remove(model);
        }
    }
}

namespace Solribex.Presentation.View.UseCase
{
    /// <summary>What the navigation knows of a screen model.</summary>
    public interface IModeloApresentacao : INotifyPropertyChanged
    {
        /// <summary>Finishes the screen with no result, as going back does.</summary>
        Task Encerrar();
    }

    public abstract class PresentationModelBase<TIn, TOut> : IModeloApresentacao
    {
        private TaskCompletionSource<TOut>? execucao;

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual Task OnRunStarting(TIn input) => Task.CompletedTask;

        protected virtual Task OnRunFinishing() => Task.CompletedTask;

        /// <summary>Starts the screen; the task completes with its result.</summary>
        internal Task<TOut> Executar(TIn input)
        {
            var atual = new TaskCompletionSource<TOut>();
            execucao = atual;
            OnRunStarting(input).ContinueWith(inicio => atual.TrySetException(inicio.Exception!.InnerExceptions),
                CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
            return atual.Task;
        }

        public async Task Finish(TOut result)
        {
            TaskCompletionSource<TOut>? atual = Interlocked.Exchange(ref execucao, null);
            if (atual is null)
                return;
            await OnRunFinishing().ConfigureAwait(false);
            atual.TrySetResult(result);
        }

        Task IModeloApresentacao.Encerrar() => Finish(default!);
    }

    /// <summary>Wraps a screen model so that the navigation can show it.</summary>
    public class PresenterBase<TModel, TIn, TOut> where TModel : PresentationModelBase<TIn, TOut>
    {
        public PresenterBase(TModel model) => Model = model;

        public TModel Model { get; }
    }

    /// <summary>Creates a new T through the container on every call.</summary>
    public class Factory<T>(IServiceProvider provider) where T : notnull
    {
        public T Create() => provider.GetRequiredService<T>();
    }

    /// <summary>What the host runs once its container is built.</summary>
    public interface IApplicationStartup
    {
        Task Start();
    }
}
