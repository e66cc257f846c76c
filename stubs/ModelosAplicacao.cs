// Stand-in for the platform's application layer that the module builds on: the forestry
// application models (one shared instance each, given by the host), the device monitor, the
// bases of the options screens and configuration pages, and the host's own screens for
// choosing a configuration and managing jobs.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Mensagens.ModuloBase.EventosControlador;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Mensagens.ModuloBase.EventosControlador
{
    /// <summary>Published when the controller of a device reports a new status.</summary>
    public sealed record StatusControladorAlterado(IdentidadeDispositivo IdentidadeDispositivo, StatusControlador StatusControlador);
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao
{
    public sealed record DispositivoTrabalhandoPorAplicacao(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTipoAplicacao IdentidadeTipoAplicacao);
}

namespace Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao
{
    public sealed class MonitorDispositivosTrabalhandoPorAplicacao
    {
        public ObservableCollection<DispositivoTrabalhandoPorAplicacao> DispositivosTrabalhandoPorAplicacao { get; } = [];
    }

    /// <summary>Follows which devices are working for the forestry application.</summary>
    public class MonitorDispositivos(Bus bus)
    {
        public MonitorDispositivosTrabalhandoPorAplicacao MonitorDispositivosTrabalhandoPorAplicacao { get; } = new();

        public bool Monitorando { get; private set; }

        /// <summary>Starts following: this device, from its session, is working.</summary>
        public async Task Iniciar()
        {
            Monitorando = true;
            Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo> consulta = await bus.Send(new ObterSessaoDoDispositivo()).ConfigureAwait(false);
            if (!consulta.TryGetValue(out SessaoDoDispositivo sessao, out _))
                return;
            var dispositivo = new DispositivoTrabalhandoPorAplicacao(sessao.Identidade.IdentidadeDispositivo, FabricaIdentidadeTipoAplicacao.ColheitaFlorestal);
            if (!MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Contains(dispositivo))
                MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Add(dispositivo);
        }

        public void Parar()
        {
            Monitorando = false;
            MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Clear();
        }
    }
}

namespace Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal
{
    /// <summary>
    /// What the forestry screens share about one controller type: the device session, the
    /// controller record of that type and its live status, and the parameters being edited.
    /// </summary>
    public abstract class ModeloAplicacaoControladorColheitaFlorestal : INotifyPropertyChanged
    {
        private IDisposable? assinaturaStatus;

        protected ModeloAplicacaoControladorColheitaFlorestal(IdentidadeTipoControladorColheitaFlorestal tipoControlador)
            => IdentidadeTipoControlador = new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, (int)tipoControlador);

        public event PropertyChangedEventHandler? PropertyChanged;

        public IdentidadeTipoControlador IdentidadeTipoControlador { get; }

        public SessaoDoDispositivo? SessaoDoDispositivo
        {
            get;
            set { field = value; OnPropertyChanged(); OnPropertyChanged(nameof(Identidade)); }
        }

        public IdentidadeSessaoDoDispositivo? Identidade => SessaoDoDispositivo?.Identidade;

        public DispositivoControlando<ParametroTipoAplicacaoColheitaFlorestal>? Controlador
        {
            get;
            private set { field = value; OnPropertyChanged(); }
        }

        public ParametroTipoAplicacaoColheitaFlorestal ParametrosEditavel
        {
            get;
            set { field = value; OnPropertyChanged(); }
        } = new();

        /// <summary>Loads the session and this type's controller record, then follows its status.</summary>
        public async Task Inicializar(Bus bus)
        {
            Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo> consulta = await bus.Send(new ObterSessaoDoDispositivo()).ConfigureAwait(false);
            if (!consulta.TryGetValue(out SessaoDoDispositivo sessao, out _))
                return;
            SessaoDoDispositivo = sessao;
            IdentidadeDispositivo dispositivo = sessao.Identidade.IdentidadeDispositivo;
            assinaturaStatus?.Dispose();
            assinaturaStatus = bus.RegisterEventHandler<StatusControladorAlterado>(AoAlterarStatus);
            var controlador = await RepositorioDispositivoControlandoColheitaFlorestal.Obter(bus, dispositivo, dispositivo, (IdentidadeTipoControladorColheitaFlorestal)IdentidadeTipoControlador.Valor).ConfigureAwait(false);
            if (controlador.TryGetValue(out var encontrado, out _))
            {
                ParametrosEditavel = encontrado.Parametros.Copiar();
                Controlador = encontrado;
            }
        }

        /// <summary>Stops following the controller's status.</summary>
        public void Finalizar()
        {
            assinaturaStatus?.Dispose();
            assinaturaStatus = null;
        }

        private Task AoAlterarStatus(StatusControladorAlterado evento, CancellationToken cancellationToken)
        {
            if (Controlador is not null && Controlador.Identidade.IdentidadeDispositivo == evento.IdentidadeDispositivo)
            {
                Controlador.StatusControlador = evento.StatusControlador;
                OnPropertyChanged(nameof(StatusControlador));
            }
            return Task.CompletedTask;
        }

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public sealed class ModeloAplicacaoControladorColheitaFlorestalNenhum() : ModeloAplicacaoControladorColheitaFlorestal(IdentidadeTipoControladorColheitaFlorestal.Nenhum);

    public sealed class ModeloAplicacaoControladorColheitaFlorestalHarvesterManual() : ModeloAplicacaoControladorColheitaFlorestal(IdentidadeTipoControladorColheitaFlorestal.Harvester);

    public sealed class ModeloAplicacaoControladorColheitaFlorestalForwarderManual() : ModeloAplicacaoControladorColheitaFlorestal(IdentidadeTipoControladorColheitaFlorestal.Forwarder);

    public sealed class ModeloAplicacaoControladorColheitaFlorestalFellerManual() : ModeloAplicacaoControladorColheitaFlorestal(IdentidadeTipoControladorColheitaFlorestal.Feller);

    public sealed class ModeloAplicacaoControladorColheitaFlorestalSkidderManual() : ModeloAplicacaoControladorColheitaFlorestal(IdentidadeTipoControladorColheitaFlorestal.Skidder);
}

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos
{
    /// <summary>A configuration page: opened with the device session, it drives an application model.</summary>
    public abstract class ModeloApresentacaoConfiguracao : PresentationModelBase<SessaoDoDispositivo, Solribex.Void>
    {
        private readonly ModeloAplicacaoControladorColheitaFlorestal modeloAplicacao;

        protected ModeloApresentacaoConfiguracao(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext, NavigationController navigationController, MonitorDispositivos monitorDispositivos, ModeloAplicacaoControladorColheitaFlorestal modeloAplicacao)
        {
            Bus = bus;
            MessageDialog = messageDialog;
            SynchronizationContext = synchronizationContext;
            NavigationController = navigationController;
            MonitorDispositivos = monitorDispositivos;
            this.modeloAplicacao = modeloAplicacao;
            ComandoInicializar = new SynchronizedCommand(async () =>
            {
                await modeloAplicacao.Inicializar(Bus);
                await MonitorDispositivos.Iniciar();
            }, SynchronizationBehavior.CurrentTask);
            ComandoFinalizar = new SynchronizedCommand(modeloAplicacao.Finalizar);
        }

        public Bus Bus { get; }

        public MessageDialog MessageDialog { get; }

        public SynchronizationContext SynchronizationContext { get; }

        public NavigationController NavigationController { get; }

        public MonitorDispositivos MonitorDispositivos { get; }

        public ICommand ComandoInicializar { get; }

        public ICommand ComandoFinalizar { get; }

        protected abstract IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo { get; }

        protected override Task OnRunStarting(SessaoDoDispositivo input)
        {
            modeloAplicacao.SessaoDoDispositivo = input;
            return Task.CompletedTask;
        }

        protected override Task OnRunFinishing() => Task.CompletedTask;
    }

    /// <summary>An options screen: reads the device session and opens its configuration pages.</summary>
    public abstract class ModeloApresentacaoAplicativoBase : PresentationModelBase<Solribex.Void, Solribex.Void>
    {
        private readonly Func<SessaoDoDispositivo?, Task>[] paginas;

        protected ModeloApresentacaoAplicativoBase(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext, NavigationController navigationController, Func<SessaoDoDispositivo?, Task>[] paginas)
        {
            Bus = bus;
            MessageDialog = messageDialog;
            SynchronizationContext = synchronizationContext;
            NavigationController = navigationController;
            this.paginas = paginas;
        }

        public abstract IdentidadeAplicativo IdentidadeAplicativo { get; }

        public Bus Bus { get; }

        public MessageDialog MessageDialog { get; }

        public SynchronizationContext SynchronizationContext { get; }

        public NavigationController NavigationController { get; }

        public SessaoDoDispositivo? SessaoDoDispositivo
        {
            get;
            private set { field = value; OnPropertyChanged(); }
        }

        protected override async Task OnRunStarting(Solribex.Void input)
        {
            Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo> consulta = await Bus.Send(new ObterSessaoDoDispositivo()).ConfigureAwait(false);
            if (consulta.TryGetValue(out SessaoDoDispositivo sessao, out _))
                SessaoDoDispositivo = sessao;
        }

        protected override Task OnRunFinishing() => Task.CompletedTask;

        /// <summary>Opens configuration page <paramref name="indice"/> with the session; completes when it closes.</summary>
        public Task InicializarConfiguracao(int indice) => paginas[indice](SessaoDoDispositivo);

        /// <summary>Leaves this screen as the device's back button does.</summary>
        public void VoltarComBackButtonPress() => _ = NavigationController.PopAsync(this);

        protected static Func<SessaoDoDispositivo?, Task> Pagina<T>(NavigationController navigationController, Factory<PresenterBase<T, SessaoDoDispositivo, Solribex.Void>> fabrica)
            where T : ModeloApresentacaoConfiguracao
            => sessao => navigationController.PushAsync(fabrica.Create(), sessao!);
    }

    // outrasPaginas: the platform's further page slots, which the module leaves empty.
#pragma warning disable CS9113
    public abstract class ModeloApresentacaoAplicativo<T1, T2, T3, T4>(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext, NavigationController navigationController,
        Factory<PresenterBase<T1, SessaoDoDispositivo, Solribex.Void>> fabrica1, Factory<PresenterBase<T2, SessaoDoDispositivo, Solribex.Void>> fabrica2,
        Factory<PresenterBase<T3, SessaoDoDispositivo, Solribex.Void>> fabrica3, Factory<PresenterBase<T4, SessaoDoDispositivo, Solribex.Void>> fabrica4, params object?[] outrasPaginas)
        : ModeloApresentacaoAplicativoBase(bus, messageDialog, synchronizationContext, navigationController,
            [Pagina(navigationController, fabrica1), Pagina(navigationController, fabrica2), Pagina(navigationController, fabrica3), Pagina(navigationController, fabrica4)])
        where T1 : ModeloApresentacaoConfiguracao
        where T2 : ModeloApresentacaoConfiguracao
        where T3 : ModeloApresentacaoConfiguracao
        where T4 : ModeloApresentacaoConfiguracao;

    public abstract class ModeloApresentacaoAplicativo<T0, T1, T2, T3, T4>(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext, NavigationController navigationController,
        Factory<PresenterBase<T0, SessaoDoDispositivo, Solribex.Void>> fabrica0, Factory<PresenterBase<T1, SessaoDoDispositivo, Solribex.Void>> fabrica1, Factory<PresenterBase<T2, SessaoDoDispositivo, Solribex.Void>> fabrica2,
        Factory<PresenterBase<T3, SessaoDoDispositivo, Solribex.Void>> fabrica3, Factory<PresenterBase<T4, SessaoDoDispositivo, Solribex.Void>> fabrica4, params object?[] outrasPaginas)
        : ModeloApresentacaoAplicativoBase(bus, messageDialog, synchronizationContext, navigationController,
            [Pagina(navigationController, fabrica0), Pagina(navigationController, fabrica1), Pagina(navigationController, fabrica2), Pagina(navigationController, fabrica3), Pagina(navigationController, fabrica4)])
        where T0 : ModeloApresentacaoConfiguracao
        where T1 : ModeloApresentacaoConfiguracao
        where T2 : ModeloApresentacaoConfiguracao
        where T3 : ModeloApresentacaoConfiguracao
        where T4 : ModeloApresentacaoConfiguracao;
#pragma warning restore CS9113
}

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos
{
    /// <summary>The host's screen listing the configuration identities of an application.</summary>
    public class ModeloApresentacaoSelecaoTelaConfiguracao(Bus bus) : PresentationModelBase<IdentidadeAplicativo, Solribex.Void>
    {
        public ObservableCollection<IdentidadeConfiguracaoAplicativo> Configuracoes { get; } = [];

        protected override async Task OnRunStarting(IdentidadeAplicativo input)
        {
            IdentidadeConfiguracaoAplicativo[] configuracoes = await bus.Send(new ObterConfiguracoesAplicativo(input)).ConfigureAwait(false);
            Configuracoes.Clear();
            Configuracoes.AddRange(configuracoes);
        }

        protected override Task OnRunFinishing() => Task.CompletedTask;
    }
}

namespace Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarTrabalho
{
    /// <summary>The host's screen listing this device's jobs; it returns the job chosen.</summary>
    public class ModeloApresentacaoGerenciamentoTrabalho(Bus bus) : PresentationModelBase<IdentidadeTrabalho, IdentidadeTrabalho>
    {
        public ObservableCollection<IdentidadeTrabalho> Trabalhos { get; } = [];

        public IdentidadeTrabalho? TrabalhoSelecionado
        {
            get;
            set { field = value; OnPropertyChanged(); }
        }

        protected override async Task OnRunStarting(IdentidadeTrabalho input)
        {
            TrabalhoSelecionado = input;
            Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo> consulta = await bus.Send(new ObterSessaoDoDispositivo()).ConfigureAwait(false);
            if (!consulta.TryGetValue(out SessaoDoDispositivo sessao, out _))
                return;
            IdentidadeTrabalho[] trabalhos = await bus.Send(new ObterTrabalhosDoDispositivo(sessao.Identidade.IdentidadeDispositivo)).ConfigureAwait(false);
            Trabalhos.Clear();
            Trabalhos.AddRange(trabalhos);
        }

        protected override Task OnRunFinishing() => Task.CompletedTask;

        /// <summary>Chooses the listed job with this code and closes the screen with it.</summary>
        public Task EscolherTrabalho(string codigo)
        {
            IdentidadeTrabalho? trabalho = Trabalhos.FirstOrDefault(t => t.Codigo == codigo);
            return trabalho is null ? Task.CompletedTask : Finish(trabalho);
        }
    }
}
