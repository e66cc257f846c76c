/*
 * Loads the alarm records and summarized alarm records of the device's current work session over
 * the bus and merges them into one list, newest first. It shows that list to the view as pages of
 * five, optionally filtered by alarm name. OnRunStarting reads the session, fills listTodasAlarmes
 * and the TiposDeAlarme options, shows the current page and then subscribes to live alarm events,
 * which OnRunFinishing disposes. Paging commands move CurrentPage, whose setter rebuilds the page,
 * and SortColumnName reorders the full list by reflection before rebuilding. PaginacaoAlarmes is
 * always derived from listTodasAlarmes and is never edited directly.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;

using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo.Consulta;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.Sensores;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Threading;
using TaskExtensions = Solribex.TaskExtensions;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial.Dados;

public class ModeloApresentacaoAlarmes : PresentationModelBase<Void, Void>
{
    #region Propriedades com get e set

    /// <summary>
    /// "---" is the no-filter option that LoadPagedItems treats like null. Every alarm name seen
    /// while loading or from live events is appended once, and the list is never cleared, so names
    /// build up across runs.
    /// </summary>
    public ObservableCollection<string> TiposDeAlarme { get; } = ["---"];
    /// <summary>
    /// Holds only the visible page: LoadPagedItems clears it and refills it with at most
    /// itemsPerPage items.
    /// </summary>
    public ObservableCollection<AlarmData> PaginacaoAlarmes { get; } = [];

    /// <summary>
    /// Each command setter raises a change only when a different instance is assigned. The
    /// constructor assigns all five.
    /// </summary>
    private ICommand? comandoNextPage;

    public ICommand? ComandoNextPage
    {
        get => comandoNextPage;
        set
        {
            if (Equals(comandoNextPage, value)) return;

            comandoNextPage = value;
            OnPropertyChanged(nameof(ComandoNextPage));
        }
    }
    
    private ICommand? comandoPreviousPage;

    public ICommand? ComandoPreviousPage
    {
        get => comandoPreviousPage;
        set
        {
            if (Equals(comandoPreviousPage, value)) return;

            comandoPreviousPage = value;
            OnPropertyChanged(nameof(ComandoPreviousPage));
        }
    }
    
    private ICommand? comandoFirstPage;

    public ICommand? ComandoFirstPage
    {
        get => comandoFirstPage;
        set
        {
            if (Equals(comandoFirstPage, value)) return;

            comandoFirstPage = value;
            OnPropertyChanged(nameof(ComandoFirstPage));
        }
    }
    
    private ICommand? comandoLastPage;

    public ICommand? ComandoLastPage
    {
        get => comandoLastPage;
        set
        {
            if (Equals(comandoLastPage, value)) return;

            comandoLastPage = value;
            OnPropertyChanged(nameof(ComandoLastPage));
        }
    }

    private ICommand? comandoVoltar;

    public ICommand? ComandoVoltar
    {
        get => comandoVoltar;
        set
        {
            if (Equals(comandoVoltar, value)) return;

            comandoVoltar = value;
            OnPropertyChanged(nameof(ComandoVoltar));
        }
    }

    private readonly int itemsPerPage = 5; // Quantidade de itens por página
    private int currentPage = 1;

    /// <summary>
    /// One-based. Setting a new value reloads the page at once, and setting the same value does
    /// nothing. The setter does not clamp, so the bounds come from the command functions.
    /// </summary>
    public int CurrentPage
    {
        get => currentPage;
        set
        {
            if (currentPage == value) return;

            currentPage = value;
            OnPropertyChanged(nameof(CurrentPage));
            LoadPagedItems();
        }
    }

    private string sortColumnName = string.Empty;

    /// <summary>
    /// Setting the current column again flips the direction, and a new column starts ascending. For
    /// example, "Name" gives ascending, "Name" again gives descending, then "Date" gives ascending.
    /// Either way the list is re-sorted and the page reloaded.
    /// </summary>
    public string SortColumnName
    {
        get => sortColumnName;
        set 
        {
            if (sortColumnName == value)
            {
                sortAscending = !sortAscending;
                SortPaginacaoAlarmes();

            }
            else
            {
                sortColumnName = value;
                OnPropertyChanged();
                sortAscending = true;
                SortPaginacaoAlarmes();
            }
        }
    }

    private string? tipoDeAlarmeSelecionado;

    public string? TipoDeAlarmeSelecionado
    {
        get => tipoDeAlarmeSelecionado;
        set
        {
            if (string.Equals(tipoDeAlarmeSelecionado, value, StringComparison.Ordinal)) return;

            tipoDeAlarmeSelecionado = value;
            OnPropertyChanged(nameof(TipoDeAlarmeSelecionado));
        }
    }

    /// <summary>
    /// Recomputed by every LoadPagedItems call and never below 1.
    /// </summary>
    private int totalPages = 1;

    public int TotalPages
    {
        get => totalPages;
        set
        {
            if (totalPages == value) return;

            totalPages = value;
            OnPropertyChanged(nameof(TotalPages));
        }
    }

    #endregion
    #region Campos e Métodos privados

    private readonly Bus bus;
    private readonly SynchronizationContext synchronizationContext;
    private readonly NavigationController navigationController;
    /// <summary>
    /// Starts false, but any first sort goes through the new-column branch, which sets it to true.
    /// </summary>
    private bool sortAscending;
    /// <summary>
    /// Reassigned wholesale by the final ordering in ObterAlarmes and by SortPaginacaoAlarmes, so
    /// callers should not hold on to a reference to this list.
    /// </summary>
    private List<AlarmData> listTodasAlarmes = [];
    /// <summary>
    /// Holds the event subscriptions made in OnRunStarting.
    /// </summary>
    private DisposableContainer? disposable;

    public ModeloApresentacaoAlarmes(Bus bus, SynchronizationContext synchronizationContext, NavigationController navigationController)
    {
        this.bus = bus;
        this.synchronizationContext = synchronizationContext;
        this.navigationController = navigationController;

        ComandoNextPage = new SynchronizedCommand(FuncaoNextPage, SynchronizationBehavior.Exclusive, true);
        ComandoPreviousPage = new SynchronizedCommand(FuncaoPreviousPage, SynchronizationBehavior.Exclusive, true);
        ComandoFirstPage = new SynchronizedCommand(FuncaoFirstPage, SynchronizationBehavior.Exclusive, true);
        ComandoLastPage = new SynchronizedCommand(FuncaoLastPage, SynchronizationBehavior.Exclusive, true);
        ComandoVoltar = new SynchronizedCommand(FuncaoComandoVoltar, SynchronizationBehavior.Exclusive, true);
    }

    public void LoadPagedItems()
    {
        // Filtering uses the value of TipoDeAlarmeSelecionado when this runs. Changing the
        // selection alone does not call this method.
        switch (TipoDeAlarmeSelecionado)
        {
            case "---" or null:
            {
                // Example: 12 alarms / 5 per page = 2.4, rounded up to 3 pages, and page 3 skips
                // 10 and takes the last 2. With no alarms, Math.Max still gives one empty page. If
                // CurrentPage is past TotalPages, Skip returns nothing and the page is empty,
                // because CurrentPage is not adjusted here.
                TotalPages = Math.Max(1, (int)Math.Ceiling((double)listTodasAlarmes.Count / itemsPerPage));

                IEnumerable<AlarmData> pagedItems = listTodasAlarmes.Skip((CurrentPage - 1) * itemsPerPage)
                                                                    .Take(itemsPerPage);

                PaginacaoAlarmes.Clear();

                foreach (AlarmData item in pagedItems)
                    PaginacaoAlarmes.Add(item);

                break;
            }
            default: // Nome do Tipo de Alarme e não --- função filtra os alarmes com o TipoDeAlarmeSelecionado
            {
                // Keeps only alarms whose Name exactly equals the selection, then pages the
                // filtered array the same way as above.
                AlarmData[] alarmasFiltrados = [.. listTodasAlarmes.Where(x => x.Name == TipoDeAlarmeSelecionado)];

                TotalPages = Math.Max(1, (int)Math.Ceiling((double)alarmasFiltrados.Length / itemsPerPage));

                IEnumerable<AlarmData> pagedItems = alarmasFiltrados.Skip((CurrentPage - 1) * itemsPerPage)
                                                                    .Take(itemsPerPage);

                PaginacaoAlarmes.Clear();

                foreach (AlarmData item in pagedItems)
                    PaginacaoAlarmes.Add(item);

                break;
            }
        }
    }

    /// <summary>
    /// Date is split on '/' and read as day/month/year, and Time is split on ':' and read as
    /// hour:minute:second. A part that is missing or not numeric makes the indexing or int.Parse
    /// throw.
    /// </summary>
    private DateTime ParseDateTime(AlarmData alarm)
    {
        string[] dateParts = alarm.Date.Split('/');
        string[] timeParts = alarm.Time.Split(':');

        return new DateTime(int.Parse(dateParts[2], CultureInfo.CurrentCulture),
                            int.Parse(dateParts[1], CultureInfo.CurrentCulture),
                            int.Parse(dateParts[0], CultureInfo.CurrentCulture),
                            int.Parse(timeParts[0], CultureInfo.CurrentCulture),
                            int.Parse(timeParts[1], CultureInfo.CurrentCulture),
                            int.Parse(timeParts[2], CultureInfo.CurrentCulture));
    }

    protected override async Task OnRunStarting(Void value)
    {
        Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo> consultaSessao =
            await bus.Send(new ObterSessaoDoDispositivo()).WithSync();

        // If the session cannot be read or it has no work identity, nothing is loaded or
        // subscribed. The view then keeps its empty list and single page.
        if (!consultaSessao.TryGetValue(out SessaoDoDispositivo? sessaoDoDispositivo, out _)
            || sessaoDoDispositivo.Comando.IdentidadeTrabalho == default)
            return;

        await ObterAlarmes(sessaoDoDispositivo.Identidade.IdentidadeDispositivo,
                           sessaoDoDispositivo.Comando.IdentidadeTrabalho,
                           FabricaIdentidadeTipoAplicacao.ColheitaFlorestal).WithSync();

        // Shows the loaded list before subscribing, so live events always insert into an already
        // populated list.
        LoadPagedItems();

        DisposableContainer handlerSubscriber = new();

        handlerSubscriber.Add(bus.RegisterEventHandler<ApontamentoAlarmeAlterada<SensoresColheitaFlorestal>>(FuncaoEventoApontamentoAlarmeAlterada));

        handlerSubscriber.Add(bus.RegisterEventHandler<ApontamentoAlarmeResumidoAlterada<SensoresColheitaFlorestal>>(FuncaoEventoApontamentoAlarmeResumidoAlterada));

        // Disposes the subscriptions of an earlier run before replacing them, so a repeated start
        // does not leave a second set of handlers attached.
        disposable?.Dispose();

        disposable = handlerSubscriber;
    }

    protected override Task OnRunFinishing()
    {
        // The field is not cleared here, so the next OnRunStarting disposes this container again
        // before replacing it.
        disposable?.Dispose();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Rebuilds listTodasAlarmes from two bus queries. Detailed alarms are added with the third
    /// AlarmData argument false, and summarized ones with it true. A query that fails or returns no
    /// items adds nothing.
    /// </summary>
    private async Task ObterAlarmes(IdentidadeDispositivo identidadeDispositivo, IdentidadeTrabalho identidadeTrabalho, IdentidadeTipoAplicacao identidadeTipoAplicacao)
    {
        listTodasAlarmes.Clear();

        // Alarmes 

        ObterTodasApontamentosAlarmePorTrabalhoPorAplicacao comandoObterTodosAlarmes = new(identidadeDispositivo, new IdentidadeTrabalhoPorAplicacao(identidadeTrabalho, identidadeTipoAplicacao), 0, int.MaxValue, false);

        Result<PaginaResultado<ApontamentoAlarme>, AvisosApontamentoAlarme> retornoObterTodosAlarmes = await bus.Send(comandoObterTodosAlarmes).WithSync();

        if (retornoObterTodosAlarmes.TryGetValue(out PaginaResultado<ApontamentoAlarme>? alarmes, out _))
        {
            if (alarmes.Itens.Length != 0)
            {
                foreach (ApontamentoAlarme apontamentoAlarme in alarmes.Itens)
                {
                    listTodasAlarmes.Add(new(apontamentoAlarme.Identidade.IdentidadeAlarme, apontamentoAlarme.Identidade.DataHora.ToDateTime(), false));
                    // [^1] is the item added on the line above, so the filter options gain any
                    // name not yet listed.
                    if (!TiposDeAlarme.Contains(listTodasAlarmes[^1].Name))
                        TiposDeAlarme.Add(listTodasAlarmes[^1].Name);
                }
            }
        }

        ObterTodasApontamentosAlarmeResumidoPorTrabalhoPorAplicacao comandoObterTodosAlarmesResumidos = new(identidadeDispositivo, new IdentidadeTrabalhoPorAplicacao(identidadeTrabalho, identidadeTipoAplicacao), 0, int.MaxValue, false);

        Result<PaginaResultado<ApontamentoAlarmeResumido>, AvisosApontamentoAlarmeResumido> retornoObterTodosAlarmesResumidos = await bus.Send(comandoObterTodosAlarmesResumidos).WithSync();

        if (retornoObterTodosAlarmesResumidos.TryGetValue(out PaginaResultado<ApontamentoAlarmeResumido>? alarmesResumidos, out _))
        {
            if (alarmesResumidos.Itens.Length != 0)
            {
                foreach (ApontamentoAlarmeResumido apontamentoAlarmeResumido in alarmesResumidos.Itens)
                {
                    listTodasAlarmes.Add(new(apontamentoAlarmeResumido.Identidade.IdentidadeAlarme, apontamentoAlarmeResumido.Identidade.DataHora.ToDateTime(), true));
                    if (!TiposDeAlarme.Contains(listTodasAlarmes[^1].Name))
                        TiposDeAlarme.Add(listTodasAlarmes[^1].Name);
                }
            }
        }

        // The two sources are appended one after the other, so this date-and-time ordering is what
        // interleaves them newest first.
        listTodasAlarmes = [.. listTodasAlarmes.OrderByDescending(ParseDateTime)];
    }

    private void SortPaginacaoAlarmes()
    {
        // An empty column name means no sort was chosen, so the list keeps its current order.
        if (string.IsNullOrEmpty(SortColumnName)) return;

        // The column name must match a public property of AlarmData, because GetProperty returns
        // null otherwise and the call throws. CurrentPage is kept, so the same page number shows
        // the reordered data.
        listTodasAlarmes = sortAscending
                        ? [.. listTodasAlarmes.OrderBy(item => item.GetType().GetProperty(SortColumnName)!.GetValue(item, null))]
                        : [.. listTodasAlarmes.OrderByDescending(item => item.GetType().GetProperty(SortColumnName)!.GetValue(item, null))];

        LoadPagedItems();
    }

    #endregion

    #region Chamadas do Bus

    private async Task FuncaoEventoApontamentoAlarmeAlterada(ApontamentoAlarmeAlterada<SensoresColheitaFlorestal> notification, CancellationToken cancellationToken)
    {
        // The list, TiposDeAlarme and PaginacaoAlarmes are shared with the paging and sorting of
        // the view, and the collections raise change notifications for it, so they are all updated
        // on the captured synchronization context.
        await synchronizationContext.SwitchTo();

        // Live alarms go in at the front, where the newest-first order puts them.
        listTodasAlarmes.Insert(0, new(notification.ApontamentoAlarme.Identidade.IdentidadeAlarme, notification.ApontamentoAlarme.Identidade.DataHora.ToDateTime(), false));

        // A live alarm with a new name becomes selectable in the filter at once.
        if (!TiposDeAlarme.Contains(listTodasAlarmes[0].Name))
        {
            TiposDeAlarme.Add(listTodasAlarmes[0].Name);
        }

        // Rebuilds the visible page so the new alarm appears if it falls on it. The page count may
        // grow by one.
        LoadPagedItems();
    }

    /// <summary>
    /// Same flow as the detailed-alarm handler, but the entry is flagged as summarized (true).
    /// </summary>
    private async Task FuncaoEventoApontamentoAlarmeResumidoAlterada(ApontamentoAlarmeResumidoAlterada<SensoresColheitaFlorestal> notification, CancellationToken cancellationToken)
    {
        await synchronizationContext.SwitchTo();

        listTodasAlarmes.Insert(0, new(notification.ApontamentoAlarmeResumido.Identidade.IdentidadeAlarme, notification.ApontamentoAlarmeResumido.Identidade.DataHora.ToDateTime(), true));

        if (!TiposDeAlarme.Contains(listTodasAlarmes[0].Name))
        {
            TiposDeAlarme.Add(listTodasAlarmes[0].Name);
        }

        LoadPagedItems();
    }

    #endregion
    #region Funções dos Comandos

    private void FuncaoNextPage()
    {
        // Stops at TotalPages, so the last page cannot be passed by this command.
        if (CurrentPage < TotalPages)
            CurrentPage++;
    }
    
    private void FuncaoPreviousPage()
    {
        // Stops at page 1.
        if (CurrentPage > 1)
            CurrentPage--;
    }
    
    private void FuncaoFirstPage() => CurrentPage = 1;
    /// <summary>
    /// Jumps straight to the bound computed by the last LoadPagedItems. The setter does nothing if
    /// already on that page.
    /// </summary>
    private void FuncaoLastPage() => CurrentPage = TotalPages;

    /// <summary>
    /// Removes this presentation model from the navigation stack.
    /// </summary>
    private async Task FuncaoComandoVoltar() => await navigationController.PopAsync(this).WithSync();

    #endregion
}
