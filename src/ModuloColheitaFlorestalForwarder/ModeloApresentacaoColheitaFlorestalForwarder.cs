/*
 * Presentation model for the manual forwarder screen that switches the position sensor on when a
 * run starts and off when it finishes, on top of the base run lifecycle. OnRunStarting stores the
 * device session, starts the sensor selection and runs the initialize command. OnRunFinishing
 * waits for the base finish and then releases the sensor. Both sensor paths load the application
 * device through TaskObterDispositivoAplicativo and use either its configured antenna type or the
 * stored tipoSensor, while sensorPosicaoInicializado pairs a release with a prior selection.
 */
using System.Threading;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.DispositivoAplicativos;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Controladores.Mensagens;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Colheita.ModeloApresentacao.Aplicativos.InicializacaoDados;
using Solribex.Mathematics.Model.Dimensions.Length;
using static Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados.TipoSensorPosicao;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalForwarder;

public class ModeloApresentacaoColheitaFlorestalForwarder : ModeloApresentacaoConfiguracaoColheitaFlorestalForwarderManual
{
	/// <summary>
	/// Service that does the actual sensor selection; every call here passes true as its last
	/// argument and changes only inicializar.
	/// </summary>
	private readonly SelecaoTipoSensorPosicao selecaoTipoSensorPosicao;

	/// <summary>
	/// Session received at run start; both sensor methods do nothing while it is null.
	/// </summary>
	private SessaoDoDispositivo sessaoDoDispositivo;

	/// <summary>
	/// Set after the start selection completes and cleared after the finish selection, so a finish
	/// with no prior start, or a second start, makes no selection call.
	/// </summary>
	private bool sensorPosicaoInicializado;

	/// <summary>
	/// Fallback sensor type; nothing in this class assigns it after this initializer, so it stays
	/// GnssReceptor.
	/// </summary>
	private TipoSensorPosicao tipoSensor = GnssReceptor;

	public ModeloApresentacaoColheitaFlorestalForwarder(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizatonContext, NavigationController navigationController, SelecaoTipoSensorPosicao selecaoTipoSensorPosicao, ModeloAplicacaoControladorColheitaFlorestalForwarderManual modeloAplicacaoControladorColheitaFlorestalForwarderManual, Factory<PresenterBase<ModeloApresentacaoNavegacaoForwarder, System.Windows.Input.ICommand, Void>> fabricaTelaNavegacaoForwarder, MonitorDispositivos monitorDispositivos)
		: base(bus, messageDialog, synchronizatonContext, navigationController, modeloAplicacaoControladorColheitaFlorestalForwarderManual, fabricaTelaNavegacaoForwarder, monitorDispositivos)
	{
		this.selecaoTipoSensorPosicao = selecaoTipoSensorPosicao;
	}

	public TipoSensorPosicao TipoSensorPosicao => tipoSensor;

	protected override System.Threading.Tasks.Task OnRunStarting(SessaoDoDispositivo input)
	{
		// The base start runs first, so the session and the state it prepares exist before the
		// sensor and the initialize command use them. Its task, which ends when the navigation
		// screen has closed, is the run start's own.
		System.Threading.Tasks.Task inicio = base.OnRunStarting(input);
		sessaoDoDispositivo = input;
		InitializeSensorPosicao();
		base.ComandoInicializar.Execute(null);
		return inicio;
	}

	protected override async System.Threading.Tasks.Task OnRunFinishing()
	{
		await base.OnRunFinishing().WithSync();
		FinalizeSensorPosicao();
	}

	/// <summary>
	/// Declared async void, so OnRunStarting does not wait for it: the initialize command may run
	/// while the device lookup and selection are still pending, and an exception here does not
	/// reach the run start's task.
	/// </summary>
	private async void InitializeSensorPosicao()
	{
		if (!(sessaoDoDispositivo == null) && !sensorPosicaoInicializado)
		{
			DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> disp = await TaskObterDispositivoAplicativo().WithSync();
			// A missing device, a missing antenna type or the combined one all fall back to
			// selecting by device identity with the current sensor type.
			if (disp == null || disp.Parametros.TipoAntena is null or TiposControladoresCombinados)
			{
				// Selects by the stored session's device identity, with inicializar: true to
				// switch the sensor on.
				await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(sessaoDoDispositivo.Identidade.IdentidadeDispositivo, TipoSensorPosicao, inicializar: true, true).WithSync();
			}
			else
			{
				await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(disp, (disp.Parametros.TipoAntena == TiposControladoresCombinados) ? tipoSensor : disp.Parametros.TipoAntena.Value, inicializar: true, true).WithSync();
			}
			sensorPosicaoInicializado = true;
		}
	}

	/// <summary>
	/// Counterpart of InitializeSensorPosicao with inicializar: false; it is also async void, so
	/// OnRunFinishing's task can end before the sensor is released.
	/// </summary>
	private async void FinalizeSensorPosicao()
	{
		if (!(sessaoDoDispositivo == null) && sensorPosicaoInicializado)
		{
			DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> disp = await TaskObterDispositivoAplicativo().WithSync();
			if (disp == null)
			{
				// With no device record, release by session identity with the current sensor type,
				// as the start fallback does.
				await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(sessaoDoDispositivo.Identidade.IdentidadeDispositivo, TipoSensorPosicao, inicializar: false, true).WithSync();
			}
			else
			{
				// Unlike start, a missing or combined antenna type here takes the device branch and
				// uses the stored tipoSensor.
				await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(disp, (disp.Parametros.TipoAntena is null or TiposControladoresCombinados) ? tipoSensor : disp.Parametros.TipoAntena.Value, inicializar: false, true).WithSync();
			}
			sensorPosicaoInicializado = false;
		}
	}

	/// <summary>
	/// Looks up the application device record through the repository on the bus, keyed on the
	/// application controller's session identity and not on the sessaoDoDispositivo field. A failed
	/// result gives null, and its warnings are discarded.
	/// </summary>
	private async System.Threading.Tasks.Task<DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>> TaskObterDispositivoAplicativo()
	{
		Result<DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>, AvisosDispositivoAplicativo> consultaDispAplicativo = await RepositorioDispositivoAplicativoColheitaFlorestal.ObterOuInicializar(base.Bus, base.ModeloAplicacaoControladorColheitaFlorestalForwarderManual.SessaoDoDispositivo.Identidade.IdentidadeDispositivo, base.ModeloAplicacaoControladorColheitaFlorestalForwarderManual.SessaoDoDispositivo.Identidade.IdentidadeDispositivo).NoSync();
		if (consultaDispAplicativo.TryGetValue(out var dispositivoAplicativo, out var _))
		{
			return dispositivoAplicativo;
		}
		return null;
	}
}
