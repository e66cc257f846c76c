/*
 * Loads the alarm list for a report screen of the manual skidder controller. CarregarRelatorio
 * checks that the application model has an identity and then calls CarregarTodosAlarmes. That
 * method sends an ObterTodosAlarmesTipoAplicacao request over the Bus for that device and the
 * forest harvest application type. The returned items are appended to ListaAlarmes, an
 * ObservableCollection created in the constructor, and the load runs only while that list is
 * empty.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder.Configuracao;

public class ModeloApresentacaoConfiguracaoRelatorioSkidder : PresentationModelBase<Void, Void>
{
    private readonly Bus bus;

    private ModeloAplicacaoControladorColheitaFlorestalSkidderManual modeloAplicacaoControladorColheitaFlorestalSkidderManual;

    public ModeloApresentacaoConfiguracaoRelatorioSkidder(
        Bus bus,
        ModeloAplicacaoControladorColheitaFlorestalSkidderManual modeloAplicacaoControladorColheitaFlorestalSkidderManual)
    {
        this.bus = bus;
        ModeloAplicacaoControladorColheitaFlorestalSkidderManual =
            modeloAplicacaoControladorColheitaFlorestalSkidderManual;

        ListaAlarmes = new System.Collections.ObjectModel.ObservableCollection<Alarme>();
    }


    public ModeloAplicacaoControladorColheitaFlorestalSkidderManual ModeloAplicacaoControladorColheitaFlorestalSkidderManual
    {
        get => modeloAplicacaoControladorColheitaFlorestalSkidderManual;
        set
        {
            if (Equals(modeloAplicacaoControladorColheitaFlorestalSkidderManual, value))
                return;

            modeloAplicacaoControladorColheitaFlorestalSkidderManual = value;
            OnPropertyChanged(nameof(ModeloAplicacaoControladorColheitaFlorestalSkidderManual));
        }
    }


    /// <summary>
    /// Filled by CarregarTodosAlarmes; the property has no setter, so the view keeps binding to the
    /// same collection.
    /// </summary>
    public IList<Alarme> ListaAlarmes { get; }

    public async void CarregarRelatorio()
    {
        // CarregarTodosAlarmes reads Identidade.IdentidadeDispositivo, so without an identity
        // nothing is requested.
        if (ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Identidade == null)
            return;

        await CarregarTodosAlarmes().WithSync();
    }

    public async Task CarregarTodosAlarmes()
    {
        // An empty list is the only trigger: after a successful load, later calls send nothing,
        // while a failed request leaves the list empty so the next call tries again.
        if (ListaAlarmes != null && ListaAlarmes.Count == 0)
        {
            var comandoObterTodosAlarmes =
                new ObterTodosAlarmesTipoAplicacao(
                    ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Identidade.IdentidadeDispositivo,
                    Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal,
                    0,
                    int.MaxValue);

            var retornoObterTodosAlarmes = await bus.Send(comandoObterTodosAlarmes).WithSync();

            // When the reply carries no value, the method returns without touching the list or
            // reporting the failure.
            if (!retornoObterTodosAlarmes.TryGetValue(out var alarmes, out _))
                return;

            ListaAlarmes.AddRange(alarmes.Itens.ToArray().ToList());
        }
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunStarting(Void input)
    {
        return Task.CompletedTask;
    }
}
