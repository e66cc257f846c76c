// Stand-in for the platform's operation records: alarm definitions, alarm records of a job
// (full and summarised) and their events, work sessions of a job with their indicators, and
// the goals of the forestry application.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo.Consulta;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Mathematics.Model.TimeDate;

namespace Solribex.Framework.Modelo.Consulta
{
    /// <summary>One page of a query's items and the count of all of them.</summary>
    public sealed record PaginaResultado<T>(T[] Itens, int Total);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados
{
    public sealed record IdentidadeAlarme(IdentidadeTipoAplicacao IdentidadeTipoAplicacao, int Valor);

    /// <summary>An alarm the application type defines.</summary>
    public sealed record Alarme(IdentidadeAlarme Identidade, string Nome);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.Alarmes
{
    public enum AvisosAlarme
    {
        Nenhum,
        TipoAplicacaoSemAlarmes
    }

    public sealed record ObterTodosAlarmesTipoAplicacao(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTipoAplicacao IdentidadeTipoAplicacao, int Pagina, int TamanhoPagina)
        : Mensagem<Result<PaginaResultado<Alarme>, AvisosAlarme>>;
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.Alarmes
{
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;

    public static class FabricaIdentidadeAlarmeColheitaFlorestal
    {
        public static IdentidadeAlarme Nenhum { get; } = new(FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 0);
        public static IdentidadeAlarme VelocidadeMaxima { get; } = new(FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 1);
        public static IdentidadeAlarme VelocidadeAngularMaxima { get; } = new(FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 2);
        public static IdentidadeAlarme AmperMaximo { get; } = new(FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 3);
        public static IdentidadeAlarme PerdaSinalGps { get; } = new(FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 4);
        public static IdentidadeAlarme EletronicaDesconectada { get; } = new(FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 5);
    }

    public sealed record MetasAlarmeColheitaFlorestal(int AlarmesMaximos = 0);
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.Sensores
{
    /// <summary>Marks the alarm events of the forestry application's sensors.</summary>
    public sealed record SensoresColheitaFlorestal;

    public sealed record MetasSensorColheitaFlorestal(double VelocidadeMaxima = 0);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados
{
    public sealed record IdentidadeApontamentoAlarme(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTrabalhoPorAplicacao IdentidadeTrabalhoPorAplicacao, IdentidadeAlarme IdentidadeAlarme, SolribexEpochDateTime DataHora);

    /// <summary>One raised alarm of a job.</summary>
    public sealed record ApontamentoAlarme(IdentidadeApontamentoAlarme Identidade);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados
{
    using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;

    /// <summary>A summary of repeated alarms of a job, kept once.</summary>
    public sealed record ApontamentoAlarmeResumido(IdentidadeApontamentoAlarme Identidade, int Ocorrencias);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme
{
    public enum AvisosApontamentoAlarme
    {
        Nenhum,
        TrabalhoNaoEncontrado
    }

    public sealed record ObterTodasApontamentosAlarmePorTrabalhoPorAplicacao(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTrabalhoPorAplicacao IdentidadeTrabalhoPorAplicacao, int Pagina, int TamanhoPagina, bool Decrescente)
        : Mensagem<Result<PaginaResultado<ApontamentoAlarme>, AvisosApontamentoAlarme>>;
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido
{
    public enum AvisosApontamentoAlarmeResumido
    {
        Nenhum,
        TrabalhoNaoEncontrado
    }

    public sealed record ObterTodasApontamentosAlarmeResumidoPorTrabalhoPorAplicacao(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTrabalhoPorAplicacao IdentidadeTrabalhoPorAplicacao, int Pagina, int TamanhoPagina, bool Decrescente)
        : Mensagem<Result<PaginaResultado<ApontamentoAlarmeResumido>, AvisosApontamentoAlarmeResumido>>;
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme
{
    /// <summary>Published when an alarm of a job is raised.</summary>
    public sealed record ApontamentoAlarmeAlterada<TSensores>(ApontamentoAlarme ApontamentoAlarme);
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido
{
    /// <summary>Published when a summarised alarm of a job is recorded.</summary>
    public sealed record ApontamentoAlarmeResumidoAlterada<TSensores>(ApontamentoAlarmeResumido ApontamentoAlarmeResumido);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados
{
    /// <summary>The value one indicator reached in a work session, named as the indicator.</summary>
    public sealed record ValorIndicador(string Nome, float Valor);

    public sealed record ColecaoValorIndicador(List<ValorIndicador> ListaIndicadores);

    public sealed record IdentidadeSessaoDeTrabalho(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTrabalhoPorAplicacao IdentidadeTrabalhoPorAplicacao, SolribexEpochDateTime Inicio);

    /// <summary>A stretch of work on a job by one device.</summary>
    public sealed record SessaoDeTrabalho(IdentidadeSessaoDeTrabalho Identidade, ColecaoValorIndicador ColecaoValorIndicador);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho
{
    public enum AvisosSessaoDeTrabalho
    {
        Nenhum,
        SessoesNaoEncontradas
    }

    public sealed record ObterTodasSessoesDeTrabalhoPorTrabalhoPorAplicacao(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTrabalhoPorAplicacao IdentidadeTrabalhoPorAplicacao, int Pagina = 0, int TamanhoPagina = int.MaxValue, bool Decrescente = false)
        : Mensagem<Result<PaginaResultado<SessaoDeTrabalho>, AvisosSessaoDeTrabalho>>;
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.Indicadores
{
    /// <summary>The forestry indicators; each is empty until a value for it is given.</summary>
    public sealed class IndicadoresColheitaFlorestal
    {
        public IndicadoresColheitaFlorestal() { }

        public IndicadoresColheitaFlorestal(IEnumerable<ValorIndicador> valores)
        {
            foreach (ValorIndicador valor in valores)
                typeof(IndicadoresColheitaFlorestal).GetProperty(valor.Nome)?.SetValue(this, (float?)valor.Valor);
        }

        public float? ArvoresCortadas { get; set; }
        public float? ArvoresCortadasPorHora { get; set; }
        public float? AreaTrabalhada { get; set; }
        public float? TempoParado { get; set; }
        public float? TempoTrabalhado { get; set; }
        public float? TempoTranslado { get; set; }
        public float? DistanciaViagemCheio { get; set; }
        public float? DistanciaViagemVazio { get; set; }
        public float? TempoViagemCheio { get; set; }
        public float? TempoViagemVazio { get; set; }
    }

    public sealed record MetasIndicadorColheitaFlorestal(float ArvoresCortadas = 0);
}
