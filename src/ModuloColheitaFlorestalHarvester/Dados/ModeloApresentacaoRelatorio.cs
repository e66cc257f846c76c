/*
 * Builds the report for one work item. On start it asks the bus for the current device session,
 * then for that device's work sessions for the work item under the forest-harvest application
 * type. It adds every session's indicators into Indicadores, averages the trees-cut-per-hour
 * figure over the sessions, and turns the stopped, worked and transit times into percentage
 * strings. Bound properties raise change notifications only when the value really changes. If
 * either bus query fails, startup ends early and the indicators and percentages keep their
 * starting values.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo.Consulta;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.Indicadores;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester.Dados;

public class ModeloApresentacaoRelatorio : PresentationModelBase<IdentidadeTrabalho, Solribex.Void>
{
   /// <summary>
   /// Used only in OnRunStarting to send the two queries.
   /// </summary>
   private readonly Bus bus;
   /// <summary>
   /// Starts as a new default instance so it is never null before the device session is read;
   /// OnRunStarting overwrites it with the session's identity.
   /// </summary>
   private IdentidadeSessaoDoDispositivo identidadeSessaoDoDispositivo;
   /// <summary>
   /// The three percentage strings start empty, so the view shows blank text until GerarPorcentagem
   /// runs.
   /// </summary>
   private string _trabalhadoPorcentagem = string.Empty;
   private string _emTransladoPorcentagem = string.Empty;
   private string _paradoPorcentagem = string.Empty;
   private ModeloAplicacaoControladorColheitaFlorestalHarvesterManual _modeloAplicacaoControladorColheitaFlorestalHarvesterManual;
   private ICommand _comandoSair;
   private IndicadoresColheitaFlorestal _indicadores;

   public ModeloApresentacaoRelatorio(Bus bus, NavigationController navigationController,
      ModeloAplicacaoControladorColheitaFlorestalHarvesterManual modeloAplicacaoControladorColheitaFlorestalHarvesterManual)
   {
      this.bus = bus;
      ModeloAplicacaoControladorColheitaFlorestalHarvesterManual = modeloAplicacaoControladorColheitaFlorestalHarvesterManual;
      // The exit command passes this same instance to PopAsync on the navigation controller it was
      // built with.
      ComandoSair = new SynchronizedCommand(() => navigationController.PopAsync(this), SynchronizationBehavior.CurrentTask, true);
      // SomaIndicadores adds every session's values into this instance, so it has to exist before
      // OnRunStarting runs.
      Indicadores = new();
      identidadeSessaoDoDispositivo = new();
   }

   public string TrabalhadoPorcentagem
   {
      get => _trabalhadoPorcentagem;
      private set
      {
         // The ordinal comparison skips the notification when the same text is set again, for
         // example when "25.00%" is produced a second time.
         if (string.Equals(_trabalhadoPorcentagem, value, StringComparison.Ordinal)) return;
         _trabalhadoPorcentagem = value;
         OnPropertyChanged();
      }
   }

   public string EmTransladoPorcentagem
   {
      get => _emTransladoPorcentagem;
      private set
      {
         if (string.Equals(_emTransladoPorcentagem, value, StringComparison.Ordinal)) return;
         _emTransladoPorcentagem = value;
         OnPropertyChanged();
      }
   }

   public string ParadoPorcentagem
   {
      get => _paradoPorcentagem;
      private set
      {
         if (string.Equals(_paradoPorcentagem, value, StringComparison.Ordinal)) return;
         _paradoPorcentagem = value;
         OnPropertyChanged();
      }
   }

   public ModeloAplicacaoControladorColheitaFlorestalHarvesterManual ModeloAplicacaoControladorColheitaFlorestalHarvesterManual
   {
      get => _modeloAplicacaoControladorColheitaFlorestalHarvesterManual;
      set
      {
         // The static Equals also handles null on either side, so setting null over null raises
         // nothing.
         if (Equals(_modeloAplicacaoControladorColheitaFlorestalHarvesterManual, value)) return;
         _modeloAplicacaoControladorColheitaFlorestalHarvesterManual = value;
         OnPropertyChanged();
      }
   }

   public ICommand ComandoSair
   {
      get => _comandoSair;
      set
      {
         if (Equals(_comandoSair, value)) return;
         _comandoSair = value;
         OnPropertyChanged();
      }
   }

   public IndicadoresColheitaFlorestal Indicadores
   {
      get => _indicadores;
      set
      {
         if (Equals(_indicadores, value)) return;
         _indicadores = value;
         OnPropertyChanged();
      }
   }

   /// <summary>
   /// Nothing is held that needs releasing when the run ends.
   /// </summary>
   protected override Task OnRunFinishing()
   {
      return Task.CompletedTask;
   }

   /// <summary>
   /// Runs the two queries in order, because the device identity from the first is needed to build
   /// the second, then adds up and formats the results.
   /// </summary>
   protected override async Task OnRunStarting(IdentidadeTrabalho e)
   {
      Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo> consulta = await bus.Send(new ObterSessaoDoDispositivo()).WithSync();
      // When the query fails, its warnings are dropped and the method returns without touching any
      // indicator.
      if (!consulta.TryGetValue(out SessaoDoDispositivo sessaoDoDispositivo, out var avisosSessaoDoDispositivo))
      {
         return;
      }

      identidadeSessaoDoDispositivo = sessaoDoDispositivo.Identidade;

      // The query combines the device identity with a per-application work identity built from the
      // incoming work item and the forest-harvest type; the trailing 0, 100 and false are passed
      // through unchanged.
      ObterTodasSessoesDeTrabalhoPorTrabalhoPorAplicacao obterSessaoDeTrabalho =
         new ObterTodasSessoesDeTrabalhoPorTrabalhoPorAplicacao(identidadeSessaoDoDispositivo.IdentidadeDispositivo,
            new IdentidadeTrabalhoPorAplicacao(e, FabricaIdentidadeTipoAplicacao.ColheitaFlorestal), 0, 100, false);
      Result<PaginaResultado<SessaoDeTrabalho>, AvisosSessaoDeTrabalho> consulta2 = await bus.Send(obterSessaoDeTrabalho).WithSync();
      if (!consulta2.TryGetValue(out var sessaoTrabalho, out var avisosSessaoDeTrabalho))
      {
         return;
      }

      // The page's item count is both the loop bound and the divisor used for the hourly average
      // below.
      int count = sessaoTrabalho.Itens.Length;

      SessaoDeTrabalho[] sessoesDeTrabalho = sessaoTrabalho.Itens.ToArray();

      for (int i = 0; i < count; i++)
      {
         // Each session's indicator list is wrapped in an IndicadoresColheitaFlorestal and added
         // into the running totals.
         SomaIndicadores(new IndicadoresColheitaFlorestal(sessoesDeTrabalho[i].ColecaoValorIndicador.ListaIndicadores));
      }


      // Only trees per hour is averaged, because it is a rate; all other fields stay as totals.
      // Example: sessions with 30 and 50 give a sum of 80, and 80 / 2 = 40.
      Indicadores.ArvoresCortadasPorHora = Indicadores.ArvoresCortadasPorHora / count;
      GerarPorcentagem();
   }

   private void GerarPorcentagem()
   {
      // A missing time counts as zero, both in the total and in each share below.
      float tempoTotal = (Indicadores.TempoParado ?? 0) + (Indicadores.TempoTrabalhado ?? 0) + (Indicadores.TempoTranslado ?? 0);
      // Each share is time * 100 / total, written with two decimals in the invariant culture so
      // the separator is always a dot. Example: stopped 30, worked 60, transit 10 gives a total of
      // 100, then "30.00%", "60.00%" and "10.00%".
      ParadoPorcentagem = ((Indicadores.TempoParado ?? 0) * 100 / tempoTotal).ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "%";
      TrabalhadoPorcentagem = ((Indicadores.TempoTrabalhado ?? 0) * 100 / tempoTotal).ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "%";
      EmTransladoPorcentagem = ((Indicadores.TempoTranslado ?? 0) * 100 / tempoTotal).ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "%";
   }

   /// <summary>
   /// Adds one session's values into Indicadores, field by field, for ten fields. If the running
   /// value is null, the incoming value is copied as is, even when it is null too. Otherwise a null
   /// incoming value counts as zero. Examples: null and 5 gives 5; 5 and null gives 5; 5 and 3
   /// gives 8.
   /// </summary>
   private void SomaIndicadores(IndicadoresColheitaFlorestal indicadoresColheitaFlorestal)
   {

      // valorAtual is reused to hold each field's current running value in turn.
      float? valorAtual = Indicadores.ArvoresCortadas;
      if (!valorAtual.HasValue) Indicadores.ArvoresCortadas = indicadoresColheitaFlorestal.ArvoresCortadas;
      else Indicadores.ArvoresCortadas = valorAtual + (indicadoresColheitaFlorestal.ArvoresCortadas ?? 0);

      valorAtual = Indicadores.ArvoresCortadasPorHora;
      if (!valorAtual.HasValue) Indicadores.ArvoresCortadasPorHora = indicadoresColheitaFlorestal.ArvoresCortadasPorHora;
      else Indicadores.ArvoresCortadasPorHora = valorAtual + (indicadoresColheitaFlorestal.ArvoresCortadasPorHora ?? 0);

      valorAtual = Indicadores.AreaTrabalhada;
      if (!valorAtual.HasValue) Indicadores.AreaTrabalhada = indicadoresColheitaFlorestal.AreaTrabalhada;
      else Indicadores.AreaTrabalhada = valorAtual + (indicadoresColheitaFlorestal.AreaTrabalhada ?? 0);

      valorAtual = Indicadores.TempoParado;
      if (!valorAtual.HasValue) Indicadores.TempoParado = indicadoresColheitaFlorestal.TempoParado;
      else Indicadores.TempoParado = valorAtual + (indicadoresColheitaFlorestal.TempoParado ?? 0);

      valorAtual = Indicadores.TempoTrabalhado;
      if (!valorAtual.HasValue) Indicadores.TempoTrabalhado = indicadoresColheitaFlorestal.TempoTrabalhado;
      else Indicadores.TempoTrabalhado = valorAtual + (indicadoresColheitaFlorestal.TempoTrabalhado ?? 0);

      valorAtual = Indicadores.TempoTranslado;
      if (!valorAtual.HasValue) Indicadores.TempoTranslado = indicadoresColheitaFlorestal.TempoTranslado;
      else Indicadores.TempoTranslado = valorAtual + (indicadoresColheitaFlorestal.TempoTranslado ?? 0);

      // Full and empty travel distances and times are added the same way; GerarPorcentagem does
      // not use them, so they appear only through Indicadores.
      valorAtual = Indicadores.DistanciaViagemCheio;
      if (!valorAtual.HasValue) Indicadores.DistanciaViagemCheio = indicadoresColheitaFlorestal.DistanciaViagemCheio;
      else Indicadores.DistanciaViagemCheio = valorAtual + (indicadoresColheitaFlorestal.DistanciaViagemCheio ?? 0);

      valorAtual = Indicadores.DistanciaViagemVazio;
      if (!valorAtual.HasValue) Indicadores.DistanciaViagemVazio = indicadoresColheitaFlorestal.DistanciaViagemVazio;
      else Indicadores.DistanciaViagemVazio = valorAtual + (indicadoresColheitaFlorestal.DistanciaViagemVazio ?? 0);

      valorAtual = Indicadores.TempoViagemCheio;
      if (!valorAtual.HasValue) Indicadores.TempoViagemCheio = indicadoresColheitaFlorestal.TempoViagemCheio;
      else Indicadores.TempoViagemCheio = valorAtual + (indicadoresColheitaFlorestal.TempoViagemCheio ?? 0);

      valorAtual = Indicadores.TempoViagemVazio;
      if (!valorAtual.HasValue) Indicadores.TempoViagemVazio = indicadoresColheitaFlorestal.TempoViagemVazio;
      else Indicadores.TempoViagemVazio = valorAtual + (indicadoresColheitaFlorestal.TempoViagemVazio ?? 0);
   }
}
