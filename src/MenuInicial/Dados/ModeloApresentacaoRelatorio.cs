/*
 * Builds a harvest report for one job. When the screen runs with a job identity, it asks the bus
 * for the current device session, then for every work session recorded on that device for the job
 * under the forest-harvest application type. Each session's indicator list is folded into the
 * shared Indicadores object, trees cut per hour is divided by the session count, and
 * GerarPorcentagem runs last. If either lookup fails, a dialog shows the returned warning and the
 * run stops, leaving Indicadores and the three percentage strings as they were. ComandoSair pops
 * this screen off the navigation stack.
 */
#region

using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo.Consulta;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase;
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


#endregion

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial.Dados
{
	public partial class ModeloApresentacaoRelatorio : PresentationModelBase<IdentidadeTrabalho, Void>
	{
		#region Construtor Principal

		/// <summary>
		/// Indicadores starts as a fresh instance so that SomaIndicadores has an object to
		/// accumulate into. The device session identity is a default instance until OnRunStarting
		/// overwrites it after a successful lookup.
		/// </summary>
		public ModeloApresentacaoRelatorio(Bus bus, MessageDialog messageDialog, NavigationController navigationController,
			ModeloAplicacaoControladorColheitaFlorestalHarvesterManual modeloAplicacaoControladorColheitaFlorestalHarvesterManual)
		{
			this.bus = bus;
			this.messageDialog = messageDialog;

			ModeloAplicacaoControladorColheitaFlorestalHarvesterManual = modeloAplicacaoControladorColheitaFlorestalHarvesterManual;

			// The command pops this same presentation model from the navigation controller, so the
			// lambda captures both the controller and the instance.
			ComandoSair = new SynchronizedCommand(()=> navigationController.PopAsync(this));
			Indicadores = new IndicadoresColheitaFlorestal();
			identidadeSessaoDoDispositivo = new IdentidadeSessaoDoDispositivo();
		}

		#endregion

		#region Metodos

		#region MetodosPrincipais

		#region OnRunFinishing

		/// <summary>
		/// There is nothing to release when the run ends, so an already completed task is returned
		/// for the base class to await.
		/// </summary>
		protected override Task OnRunFinishing()
		{
			return Task.CompletedTask;
		}

		#endregion

		#region OnRunStarting

		/// <summary>
		/// The steps must run in this order, because the device identity from the first query
		/// scopes the second query. The job identity e is paired with the forest-harvest
		/// application type to select the sessions.
		/// </summary>
		protected override async Task OnRunStarting(IdentidadeTrabalho e)
		{
			Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo> consulta = await bus.Send<Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo>>(new ObterSessaoDoDispositivo()).WithSync();
			// On failure the warning is concatenated into the dialog text and the method returns.
			// No indicators are summed and the percentages stay empty strings.
			if (!consulta.TryGetValue(out SessaoDoDispositivo sessaoDoDispositivo, out AvisosSessaoDoDispositivo aviso))
			{
				await messageDialog.ShowAsync("Sessão do dispositivo não encontrada "+ aviso).WithSync();
				return;
			}
			// The identity is stored in the field only after the lookup succeeds. Its
			// IdentidadeDispositivo is used immediately below.
			identidadeSessaoDoDispositivo = sessaoDoDispositivo.Identidade;
			ObterTodasSessoesDeTrabalhoPorTrabalhoPorAplicacao query = new(identidadeSessaoDoDispositivo.IdentidadeDispositivo,
				new IdentidadeTrabalhoPorAplicacao(e, Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal));
			Result<PaginaResultado<SessaoDeTrabalho>, AvisosSessaoDeTrabalho> consulta2 = await bus.Send<Result<PaginaResultado<SessaoDeTrabalho>, AvisosSessaoDeTrabalho>>(query).WithSync();
			if (!consulta2.TryGetValue(out PaginaResultado<SessaoDeTrabalho> sessaoTrabalho, out AvisosSessaoDeTrabalho aviso2))
			{
				await messageDialog.ShowAsync("Sessões de trabalho não encontradas "+ aviso2).WithSync();
				return;
			}
			// The count is taken once and reused as the divisor for the per-hour average below.
			int contSessoesTrabalho = sessaoTrabalho.Itens.Length;
			SessaoDeTrabalho[] sessoesDeTrabalho = sessaoTrabalho.Itens.ToArray(); 
			for (int i = 0; i < contSessoesTrabalho; i++)
			{
				// Each session's raw indicator list is wrapped in a new
				// IndicadoresColheitaFlorestal before being added to the running totals.
				SomaIndicadores(new IndicadoresColheitaFlorestal(sessoesDeTrabalho[i].ColecaoValorIndicador.ListaIndicadores));
			}
			// Only this indicator is averaged; all the others stay as totals. Sessions with no
			// rate still count in the divisor. Rates 30 and 50 give 80 / 2 = 40, but null then 50
			// sums to 50 and gives 50 / 2 = 25.
			Indicadores.ArvoresCortadasPorHora = Indicadores.ArvoresCortadasPorHora / contSessoesTrabalho;
			GerarPorcentagem();
		}

		#endregion

		/// <summary>
		/// Every field uses the same rule. While the running total is null, the incoming value is
		/// copied as is, even when it is null. Once the total has a value, the incoming value is
		/// added with null counting as zero. For example, the inputs null, 10, null and 5 give
		/// null, 10, 10 and then 15.
		/// </summary>
		private void SomaIndicadores(IndicadoresColheitaFlorestal indicadoresColheitaFlorestal)
		{
			if(Indicadores.ArvoresCortadas == null) Indicadores.ArvoresCortadas = indicadoresColheitaFlorestal.ArvoresCortadas;
			else Indicadores.ArvoresCortadas = Indicadores.ArvoresCortadas + indicadoresColheitaFlorestal.ArvoresCortadas.GetValueOrDefault();
			if(Indicadores.ArvoresCortadasPorHora == null) Indicadores.ArvoresCortadasPorHora = indicadoresColheitaFlorestal.ArvoresCortadasPorHora;
			else Indicadores.ArvoresCortadasPorHora = Indicadores.ArvoresCortadasPorHora + indicadoresColheitaFlorestal.ArvoresCortadasPorHora.GetValueOrDefault();
			if(Indicadores.AreaTrabalhada == null) Indicadores.AreaTrabalhada = indicadoresColheitaFlorestal.AreaTrabalhada;
			else Indicadores.AreaTrabalhada = Indicadores.AreaTrabalhada + indicadoresColheitaFlorestal.AreaTrabalhada.GetValueOrDefault();
			if(Indicadores.TempoParado == null) Indicadores.TempoParado = indicadoresColheitaFlorestal.TempoParado;
			else Indicadores.TempoParado = Indicadores.TempoParado + indicadoresColheitaFlorestal.TempoParado.GetValueOrDefault();
			if(Indicadores.TempoTrabalhado == null) Indicadores.TempoTrabalhado = indicadoresColheitaFlorestal.TempoTrabalhado;
			else Indicadores.TempoTrabalhado = Indicadores.TempoTrabalhado + indicadoresColheitaFlorestal.TempoTrabalhado.GetValueOrDefault();
			if(Indicadores.TempoTranslado == null) Indicadores.TempoTranslado = indicadoresColheitaFlorestal.TempoTranslado;
			else Indicadores.TempoTranslado = Indicadores.TempoTranslado + indicadoresColheitaFlorestal.TempoTranslado.GetValueOrDefault();
			if(Indicadores.DistanciaViagemCheio == null) Indicadores.DistanciaViagemCheio = indicadoresColheitaFlorestal.DistanciaViagemCheio;
			else Indicadores.DistanciaViagemCheio = Indicadores.DistanciaViagemCheio + indicadoresColheitaFlorestal.DistanciaViagemCheio.GetValueOrDefault();
			if(Indicadores.DistanciaViagemVazio == null) Indicadores.DistanciaViagemVazio = indicadoresColheitaFlorestal.DistanciaViagemVazio;
			else Indicadores.DistanciaViagemVazio = Indicadores.DistanciaViagemVazio + indicadoresColheitaFlorestal.DistanciaViagemVazio.GetValueOrDefault();
			if(Indicadores.TempoViagemCheio == null) Indicadores.TempoViagemCheio = indicadoresColheitaFlorestal.TempoViagemCheio;
			else Indicadores.TempoViagemCheio = Indicadores.TempoViagemCheio + indicadoresColheitaFlorestal.TempoViagemCheio.GetValueOrDefault();
			if(Indicadores.TempoViagemVazio == null) Indicadores.TempoViagemVazio = indicadoresColheitaFlorestal.TempoViagemVazio;
			else Indicadores.TempoViagemVazio = Indicadores.TempoViagemVazio + indicadoresColheitaFlorestal.TempoViagemVazio.GetValueOrDefault();
		}

		#endregion

		#endregion

		#region Comportamentos

		/// <summary>
		/// The three percentage strings have private setters and are filled from the accumulated
		/// totals. Each one raises a change notification only when the new text differs by ordinal
		/// comparison.
		/// </summary>
		public string TrabalhadoPorcentagem
		{
			get => trabalhadoPorcentagem;
			private set
			{
				if (string.Equals(trabalhadoPorcentagem, value, StringComparison.Ordinal)) return;
				trabalhadoPorcentagem = value;
				OnPropertyChanged();
			}
		}

		public string EmTransladoPorcentagem
		{
			get => emTransladoPorcentagem;
			private set
			{
				if (string.Equals(emTransladoPorcentagem, value, StringComparison.Ordinal)) return;
				emTransladoPorcentagem = value;
				OnPropertyChanged();
			}
		}

		public string ParadoPorcentagem
		{
			get => paradoPorcentagem;
			private set
			{
				if (string.Equals(paradoPorcentagem, value, StringComparison.Ordinal)) return;
				paradoPorcentagem = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// This dependency is received through the constructor and is exposed for binding.
		/// Assigning an equal value does not notify.
		/// </summary>
		public ModeloAplicacaoControladorColheitaFlorestalHarvesterManual ModeloAplicacaoControladorColheitaFlorestalHarvesterManual
		{
			get => modeloAplicacaoHarvesterManual;
			set
			{
				if (Equals(modeloAplicacaoHarvesterManual, value)) return;
				modeloAplicacaoHarvesterManual = value;
				OnPropertyChanged();
			}
		}

		public ICommand ComandoSair
		{
			get => comandoSair;
			set
			{
				if (Equals(comandoSair, value)) return;
				comandoSair = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Replacing the whole object raises a notification. SomaIndicadores changes the members of
		/// the existing instance instead of replacing it.
		/// </summary>
		public IndicadoresColheitaFlorestal Indicadores
		{
			get => indicadores;
			set
			{
				if (Equals(indicadores, value)) return;
				indicadores = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region Campos

		private readonly Bus bus;
		private readonly MessageDialog messageDialog;
		private IdentidadeSessaoDoDispositivo identidadeSessaoDoDispositivo;

		/// <summary>
		/// The backing fields are hidden from debugger views, so the debugger shows the notifying
		/// properties instead.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ModeloAplicacaoControladorColheitaFlorestalHarvesterManual modeloAplicacaoHarvesterManual;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ICommand comandoSair;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IndicadoresColheitaFlorestal indicadores;

		/// <summary>
		/// The percentage fields start empty rather than null, so bound views show blank text until
		/// the values are computed.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string trabalhadoPorcentagem = string.Empty;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string emTransladoPorcentagem = string.Empty;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string paradoPorcentagem = string.Empty;

		#endregion
	}
}
