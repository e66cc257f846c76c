namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial.Dados
{
	public partial class ModeloApresentacaoRelatorio
	{
		/// <summary>
		/// Turns the three time totals into percentage texts of their sum, as the harvester report
		/// does. For example, stopped 1, working 3 and travelling 0 give "25.00%", "75.00%" and "0.00%".
		/// </summary>
		private void GerarPorcentagem()
		{
			float tempoTotal = (Indicadores.TempoParado ?? 0) + (Indicadores.TempoTrabalhado ?? 0) + (Indicadores.TempoTranslado ?? 0);
			ParadoPorcentagem = ((Indicadores.TempoParado ?? 0) * 100 / tempoTotal).ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "%";
			TrabalhadoPorcentagem = ((Indicadores.TempoTrabalhado ?? 0) * 100 / tempoTotal).ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "%";
			EmTransladoPorcentagem = ((Indicadores.TempoTranslado ?? 0) * 100 / tempoTotal).ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "%";
		}
	}
}
