// Stand-in for the platform's registry records and their repositories: application device
// records, controller records, jobs per application and their planning. The repositories send
// their messages through the bus, and the backend answers them.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.Aplicativos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.TiposControlador;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.GeoMapping;

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo
{
    public sealed record IdentidadeDispositivoAplicativo(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeAplicativo IdentidadeAplicativo);

    /// <summary>The settings one device keeps for one application.</summary>
    public class DispositivoAplicativo<TParametros> where TParametros : new()
    {
        public DispositivoAplicativo() : this(new IdentidadeDispositivoAplicativo(new IdentidadeDispositivo(), FabricaIdentidadeAplicativo.ColheitaFlorestal), new TParametros()) { }

        public DispositivoAplicativo(IdentidadeDispositivoAplicativo identidade, TParametros parametros)
        {
            Identidade = identidade;
            Parametros = parametros;
        }

        public IdentidadeDispositivoAplicativo Identidade { get; }

        public TParametros Parametros { get; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.Aplicativos
{
    /// <summary>Serial link and position antenna of the forestry application on a device.</summary>
    public sealed class ParametrosAplicativoColheitaFlorestal
    {
        public string? Porta { get; set; }

        public uint? Baudrate { get; set; }

        public TipoSensorPosicao? TipoAntena { get; set; } = TipoSensorPosicao.Nenhum;

        public ParametrosAplicativoColheitaFlorestal Copiar() => (ParametrosAplicativoColheitaFlorestal)MemberwiseClone();
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo
{
    public enum AvisosDispositivoAplicativo
    {
        Nenhum,
        DispositivoNaoEncontrado
    }

    /// <summary>Reads the record, creating it with default settings when the device has none.</summary>
    public sealed record ObterOuInicializarDispositivoAplicativo(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeDispositivoAplicativo Identidade)
        : Mensagem<Result<DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>, AvisosDispositivoAplicativo>>;

    public sealed record AlterarDispositivoAplicativo(IdentidadeDispositivo IdentidadeDispositivo, DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> DispositivoAplicativo)
        : Mensagem<AvisosDispositivoAplicativo>;
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.DispositivoAplicativos
{
    public static class RepositorioDispositivoAplicativoColheitaFlorestal
    {
        public static Task<Result<DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>, AvisosDispositivoAplicativo>> ObterOuInicializar(Bus bus, IdentidadeDispositivo identidadeDispositivo, IdentidadeDispositivo identidadeDispositivoAplicativo)
            => bus.Send(new ObterOuInicializarDispositivoAplicativo(identidadeDispositivo, new IdentidadeDispositivoAplicativo(identidadeDispositivoAplicativo, FabricaIdentidadeAplicativo.ColheitaFlorestal)));

        public static Task<AvisosDispositivoAplicativo> Alterar(Bus bus, IdentidadeDispositivo identidadeDispositivo, DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> dispositivoAplicativo)
            => bus.Send(new AlterarDispositivoAplicativo(identidadeDispositivo, dispositivoAplicativo));
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.TiposAplicacao
{
    /// <summary>Valve PWM levels of a forestry controller.</summary>
    public sealed class ParametroTipoAplicacaoColheitaFlorestal
    {
        public int ValorPwmDireita { get; set; }

        public int ValorPwmEsquerda { get; set; }

        public int ValorPwmCima { get; set; }

        public int ValorPwmBaixo { get; set; }

        public ParametroTipoAplicacaoColheitaFlorestal Copiar() => (ParametroTipoAplicacaoColheitaFlorestal)MemberwiseClone();
    }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados
{
    public sealed record IdentidadeDispositivoControlando(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTipoControlador IdentidadeTipoControlador);

    public sealed record Secao(Metre Largura);

    public sealed record Deslocamento(Metre X, Metre Y);

    /// <summary>How the controller works: its sections, the GPS-to-sensor offset and the job it points at.</summary>
    public sealed record SessaoDeTrabalhoControlador(List<Secao> Secoes, Deslocamento Deslocamento, IdentidadeTrabalhoPorAplicacao? IdentidadeTrabalhoPorAplicacaoApontado);

    public sealed record ConfiguracaoControlador(SessaoDeTrabalhoControlador SessaoDeTrabalho);

    /// <summary>What the controller last reported: on or off, where and how fast.</summary>
    public sealed class StatusControlador
    {
        public bool Status { get; set; }

        public Position2D Posicao { get; set; }

        public KilometrePerHour Velocidade { get; set; }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando
{
    public enum AvisosDispositivoControlando
    {
        Nenhum,
        Sucesso = Nenhum,
        DispositivoControladorAlterado = Nenhum,
        DispositivoControladorNaoEncontrado,
        ValorPwmForaDaFaixa
    }

    /// <summary>The controller of one type on a device: its parameters, configuration and status.</summary>
    public class DispositivoControlando<TParametros>
    {
        public DispositivoControlando(IdentidadeDispositivoControlando identidade, TParametros parametros, ConfiguracaoControlador configuracaoControlador, StatusControlador statusControlador)
        {
            Identidade = identidade;
            Parametros = parametros;
            ConfiguracaoControlador = configuracaoControlador;
            StatusControlador = statusControlador;
        }

        public IdentidadeDispositivoControlando Identidade { get; }

        public TParametros Parametros { get; }

        public ConfiguracaoControlador ConfiguracaoControlador { get; }

        public StatusControlador StatusControlador { get; set; }
    }

    public sealed record ObterDispositivoControlando(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeDispositivoControlando Identidade)
        : Mensagem<Result<DispositivoControlando<ParametroTipoAplicacaoColheitaFlorestal>, AvisosDispositivoControlando>>;

    public sealed record AlterarDispositivoControlando(IdentidadeDispositivo IdentidadeDispositivo, DispositivoControlando<ParametroTipoAplicacaoColheitaFlorestal> DispositivoControlando)
        : Mensagem<AvisosDispositivoControlando>;
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.DispositivosControlando
{
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;

    public static class RepositorioDispositivoControlandoColheitaFlorestal
    {
        public static Task<Result<DispositivoControlando<ParametroTipoAplicacaoColheitaFlorestal>, AvisosDispositivoControlando>> Obter(Bus bus, IdentidadeDispositivo identidadeDispositivo, IdentidadeDispositivo identidadeDispositivoControlando, IdentidadeTipoControladorColheitaFlorestal tipoControlador, CancellationToken cancellationToken = default)
            => bus.Send(new ObterDispositivoControlando(identidadeDispositivo, new IdentidadeDispositivoControlando(identidadeDispositivoControlando, new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, (int)tipoControlador))), cancellationToken);

        public static Task<AvisosDispositivoControlando> Alterar(Bus bus, IdentidadeDispositivo identidadeDispositivo, DispositivoControlando<ParametroTipoAplicacaoColheitaFlorestal> dispositivoControlando)
            => bus.Send(new AlterarDispositivoControlando(identidadeDispositivo, dispositivoControlando));
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados
{
    public sealed class Poligono
    {
        public List<Position2D> Pontos { get; set; } = [];
    }

    /// <summary>The polygons of a planning map and whether it is shown.</summary>
    public sealed class InformacaoShapePoligono
    {
        public List<Poligono> Poligonos { get; set; } = [];

        public bool Visivel { get; set; }
    }

    /// <summary>Information kept as text in a job record.</summary>
    public sealed record InformacaoSerializada(string Conteudo);

    public static class ShapeMapExtensions
    {
        public static InformacaoShapePoligono ToInformacaoShapePoligono(this ShapeMap shapeMap)
            => new() { Poligonos = [.. shapeMap.Formas.Select(forma => new Poligono { Pontos = [.. forma] })] };
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos
{
    public enum AvisosTrabalho
    {
        Nenhum,
        InformacaoInvalida
    }

    public sealed record ObterInformacaoSerializada<T>(IdentidadeDispositivo IdentidadeDispositivo, T Informacao) : Mensagem<Result<InformacaoSerializada, AvisosTrabalho>>;

    public sealed record ObterInformacaoTrabalho<T>(IdentidadeDispositivo IdentidadeDispositivo, InformacaoSerializada? Informacao) : Mensagem<Result<T, AvisosTrabalho>>;
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados
{
    /// <summary>A job as one application sees it.</summary>
    public sealed class IdentidadeTrabalhoPorAplicacao(IdentidadeTrabalho identidadeTrabalho, IdentidadeTipoAplicacao identidadeTipoAplicacao) : IEquatable<IdentidadeTrabalhoPorAplicacao>
    {
        public IdentidadeTrabalho IdentidadeTrabalho { get; } = identidadeTrabalho;

        public IdentidadeTipoAplicacao IdentidadeTipoAplicacao { get; } = identidadeTipoAplicacao;

        public IdentidadeTrabalhoPorAplicacao Clone() => new(IdentidadeTrabalho, IdentidadeTipoAplicacao);

        public bool Equals(IdentidadeTrabalhoPorAplicacao? other) => other is not null && IdentidadeTrabalho == other.IdentidadeTrabalho && IdentidadeTipoAplicacao == other.IdentidadeTipoAplicacao;

        public override bool Equals(object? obj) => Equals(obj as IdentidadeTrabalhoPorAplicacao);

        public override int GetHashCode() => HashCode.Combine(IdentidadeTrabalho, IdentidadeTipoAplicacao);
    }

    /// <summary>How far the job has gone.</summary>
    public sealed class InformacaoExecucao(double areaExecutada = 0)
    {
        public double AreaExecutada { get; } = areaExecutada;

        public InformacaoExecucao Clone() => new(AreaExecutada);
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao
{
    public enum AvisosTrabalhoPorAplicacao
    {
        Nenhum,
        TrabalhoNaoEncontrado
    }

    /// <summary>A job per application as the registry stores it, goals and summaries untyped.</summary>
    public sealed record TrabalhoPorAplicacao(IdentidadeTrabalhoPorAplicacao Identidade, IdentidadeCliente? IdentidadeCliente, InformacaoSerializada? InformacaoPlanejamento, InformacaoExecucao InformacaoExecucao,
        DateTime? DataInicio, DateTime? DataFim, object? MetaSensor, object? MetaAlarme, object? MetaIndicador, object? ResumoSensor, object? ResumoAlarme, object? ResumoIndicador);

    public class TrabalhoPorAplicacao<TMetaSensor, TMetaAlarme, TMetaIndicador>(IdentidadeTrabalhoPorAplicacao identidade, IdentidadeCliente? identidadeCliente, InformacaoSerializada? informacaoPlanejamento, InformacaoExecucao informacaoExecucao,
        DateTime? dataInicio, DateTime? dataFim, TMetaSensor? metaSensor, TMetaAlarme? metaAlarme, TMetaIndicador? metaIndicador, TMetaSensor? resumoSensor, TMetaAlarme? resumoAlarme, TMetaIndicador? resumoIndicador)
    {
        public IdentidadeTrabalhoPorAplicacao Identidade { get; } = identidade;
        public IdentidadeCliente? IdentidadeCliente { get; } = identidadeCliente;
        public InformacaoSerializada? InformacaoPlanejamento { get; } = informacaoPlanejamento;
        public InformacaoExecucao InformacaoExecucao { get; } = informacaoExecucao;
        public DateTime? DataInicio { get; } = dataInicio;
        public DateTime? DataFim { get; } = dataFim;
        public TMetaSensor? MetaSensor { get; } = metaSensor;
        public TMetaAlarme? MetaAlarme { get; } = metaAlarme;
        public TMetaIndicador? MetaIndicador { get; } = metaIndicador;
        public TMetaSensor? ResumoSensor { get; } = resumoSensor;
        public TMetaAlarme? ResumoAlarme { get; } = resumoAlarme;
        public TMetaIndicador? ResumoIndicador { get; } = resumoIndicador;

        public TrabalhoPorAplicacao CriarTrabalhoPorAplicacao()
            => new(Identidade, IdentidadeCliente, InformacaoPlanejamento, InformacaoExecucao, DataInicio, DataFim, MetaSensor, MetaAlarme, MetaIndicador, ResumoSensor, ResumoAlarme, ResumoIndicador);

        public static TrabalhoPorAplicacao<TMetaSensor, TMetaAlarme, TMetaIndicador> De(TrabalhoPorAplicacao trabalho)
            => new(trabalho.Identidade, trabalho.IdentidadeCliente, trabalho.InformacaoPlanejamento, trabalho.InformacaoExecucao, trabalho.DataInicio, trabalho.DataFim,
                (TMetaSensor?)trabalho.MetaSensor, (TMetaAlarme?)trabalho.MetaAlarme, (TMetaIndicador?)trabalho.MetaIndicador,
                (TMetaSensor?)trabalho.ResumoSensor, (TMetaAlarme?)trabalho.ResumoAlarme, (TMetaIndicador?)trabalho.ResumoIndicador);
    }

    /// <summary>Reads a job per application; with Inicializar, creates it when missing.</summary>
    public sealed record ObterTrabalhoPorAplicacao(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTrabalhoPorAplicacao? Identidade, bool Inicializar)
        : Mensagem<Result<TrabalhoPorAplicacao, AvisosTrabalhoPorAplicacao>>;

    public sealed record AlterarTrabalhoPorAplicacao(IdentidadeDispositivo IdentidadeDispositivo, TrabalhoPorAplicacao TrabalhoPorAplicacao) : Mensagem<AvisosTrabalhoPorAplicacao>;
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TrabalhosPorAplicacao
{
    public static class RepositorioTrabalhoPorAplicacao
    {
        public static Task<Result<TrabalhoPorAplicacao<TMetaSensor, TMetaAlarme, TMetaIndicador>, AvisosTrabalhoPorAplicacao>> Obter<TMetaSensor, TMetaAlarme, TMetaIndicador>(Bus bus, IdentidadeDispositivo identidadeDispositivo, IdentidadeTrabalhoPorAplicacao? identidade)
            => Consultar<TMetaSensor, TMetaAlarme, TMetaIndicador>(bus, new ObterTrabalhoPorAplicacao(identidadeDispositivo, identidade, false));

        public static Task<Result<TrabalhoPorAplicacao<TMetaSensor, TMetaAlarme, TMetaIndicador>, AvisosTrabalhoPorAplicacao>> ObterOuInicializar<TMetaSensor, TMetaAlarme, TMetaIndicador>(Bus bus, IdentidadeDispositivo identidadeDispositivo, IdentidadeTrabalhoPorAplicacao? identidade)
            => Consultar<TMetaSensor, TMetaAlarme, TMetaIndicador>(bus, new ObterTrabalhoPorAplicacao(identidadeDispositivo, identidade, true));

        private static async Task<Result<TrabalhoPorAplicacao<TMetaSensor, TMetaAlarme, TMetaIndicador>, AvisosTrabalhoPorAplicacao>> Consultar<TMetaSensor, TMetaAlarme, TMetaIndicador>(Bus bus, ObterTrabalhoPorAplicacao consulta)
        {
            Result<TrabalhoPorAplicacao, AvisosTrabalhoPorAplicacao> resultado = await bus.Send(consulta).ConfigureAwait(false);
            return resultado.TryGetValue(out TrabalhoPorAplicacao trabalho, out AvisosTrabalhoPorAplicacao aviso)
                ? Result<TrabalhoPorAplicacao<TMetaSensor, TMetaAlarme, TMetaIndicador>, AvisosTrabalhoPorAplicacao>.Sucesso(TrabalhoPorAplicacao<TMetaSensor, TMetaAlarme, TMetaIndicador>.De(trabalho))
                : Result<TrabalhoPorAplicacao<TMetaSensor, TMetaAlarme, TMetaIndicador>, AvisosTrabalhoPorAplicacao>.Falha(aviso);
        }
    }
}
