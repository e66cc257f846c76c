/*
 * Presentation model for the harvester report, holding the forest-harvesting alarms of the current
 * controller device. CarregarRelatorio sends an ObterTodosAlarmesTipoAplicacao query on the bus
 * and appends the returned page to ListaAlarmes. The run start and finish hooks do nothing, so the
 * list is filled only when CarregarRelatorio is called and nothing in this class clears it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Controladores.Mensagens;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester.Configuracao;

public class ModeloApresentacaoConfiguracaoRelatorioHarvester : PresentationModelBase<Void, Void>
{
	private readonly Bus bus;

	public ModeloApresentacaoConfiguracaoRelatorioHarvester(Bus bus, ModeloAplicacaoControladorColheitaFlorestalHarvesterManual modeloAplicacaoControladorColheitaFlorestalHarvesterManual)
	{
		this.bus = bus;
		ModeloAplicacaoControladorColheitaFlorestalHarvesterManual = modeloAplicacaoControladorColheitaFlorestalHarvesterManual;
		// Created once and exposed read-only, so views bind to the same collection for the model's
		// lifetime, and being observable, additions reach them.
		ListaAlarmes = new System.Collections.ObjectModel.ObservableCollection<Alarme>();
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ModeloAplicacaoControladorColheitaFlorestalHarvesterManual modeloAplicacaoControladorHarvester;

	public ModeloAplicacaoControladorColheitaFlorestalHarvesterManual ModeloAplicacaoControladorColheitaFlorestalHarvesterManual
	{
		get
		{
			return modeloAplicacaoControladorHarvester;
		}
		set
		{
			// Assigning an equal model does nothing and raises no notification.
			if (object.Equals(modeloAplicacaoControladorHarvester, value))
			{
				return;
			}
			modeloAplicacaoControladorHarvester = value;
			OnPropertyChanged("ModeloAplicacaoControladorColheitaFlorestalHarvesterManual");
		}
	}

	public IList<Alarme> ListaAlarmes { get; }

	public async void CarregarRelatorio()
	{
		// Without a device identity there is nothing to query, so the report stays as it is.
		if (!(ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Identidade == null))
		{
			await CarregarTodosAlarmes().WithSync();
		}
	}

	protected override System.Threading.Tasks.Task OnRunFinishing()
	{
		return System.Threading.Tasks.Task.CompletedTask;
	}

	protected override System.Threading.Tasks.Task OnRunStarting(Void input)
	{
		return System.Threading.Tasks.Task.CompletedTask;
	}

	private async System.Threading.Tasks.Task CarregarTodosAlarmes()
	{
		// Loads only into an empty list, so repeated calls add no duplicates; a reload needs the
		// list emptied first.
		if (ListaAlarmes != null && ListaAlarmes.Count == 0)
		{
			// The query is scoped to this device and the forest-harvesting application type.
			ObterTodosAlarmesTipoAplicacao comandoObterTodosAlarmes = new ObterTodosAlarmesTipoAplicacao(ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Identidade.IdentidadeDispositivo, FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 0, int.MaxValue);
			Result<Solribex.Framework.Modelo.Consulta.PaginaResultado<Alarme>, AvisosAlarme> retornoObterTodosAlarmes = await bus.Send(comandoObterTodosAlarmes).WithSync();
			// A failed query returns without touching the list, and its warnings are dropped.
			if (!retornoObterTodosAlarmes.TryGetValue(out var alarmes, out var _))
			{
				return;
			}
			// Appends the page's items to the list in the order they were returned.
			ListaAlarmes.AddRange(alarmes.Itens.ToArray().ToList());
		}
	}
}
