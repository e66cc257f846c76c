// Stand-in for the platform's registry identities and records: devices, sessions,
// applications, controller types and jobs. Each message names the reply the backend gives.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;

namespace Solribex.Dominio.Mensagens.ModuloCapacidade.Dados
{
    public sealed record IdentidadeDispositivo(string Valor)
    {
        public IdentidadeDispositivo() : this(string.Empty) { }

        public override string ToString() => Valor;
    }

    public sealed record IdentidadeCliente(string Valor)
    {
        public override string ToString() => Valor;
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos
{
    public sealed record IdentidadeAplicativo(string Nome)
    {
        public override string ToString() => Nome;
    }

    public static class FabricaIdentidadeAplicativo
    {
        public static IdentidadeAplicativo ColheitaFlorestal { get; } = new("ColheitaFlorestal");
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados
{
    public sealed record IdentidadeConfiguracaoAplicativo(IdentidadeAplicativo IdentidadeAplicativo, int Numero);
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos
{
    using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;

    /// <summary>The configuration identities the registry holds for one application.</summary>
    public sealed record ObterConfiguracoesAplicativo(IdentidadeAplicativo IdentidadeAplicativo) : Mensagem<IdentidadeConfiguracaoAplicativo[]>;
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados
{
    public sealed record IdentidadeTipoAplicacao(int Valor);
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao
{
    public static class FabricaIdentidadeTipoAplicacao
    {
        public static IdentidadeTipoAplicacao ColheitaFlorestal { get; } = new(7);
    }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados
{
    /// <summary>A controller type: the application type and its code within it.</summary>
    public sealed record IdentidadeTipoControlador(IdentidadeTipoAplicacao? IdentidadeTipoAplicacao, int Valor)
    {
        public IdentidadeTipoControlador() : this(null, 0) { }
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.TiposControlador
{
    public enum IdentidadeTipoControladorColheitaFlorestal
    {
        Nenhum,
        Harvester,
        Forwarder,
        Feller,
        Skidder
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados
{
    /// <summary>A job of one device.</summary>
    public sealed record IdentidadeTrabalho(IdentidadeDispositivo IdentidadeDispositivo, string Codigo)
    {
        public IdentidadeTrabalho() : this(new IdentidadeDispositivo(), string.Empty) { }

        public override string ToString() => Codigo;
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos
{
    /// <summary>The jobs the registry holds for one device.</summary>
    public sealed record ObterTrabalhosDoDispositivo(IdentidadeDispositivo IdentidadeDispositivo) : Mensagem<IdentidadeTrabalho[]>;
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados
{
    public class RedeDispositivo(RedeDispositivo.Tipo tipo = RedeDispositivo.Tipo.Eletronica)
    {
        public enum Tipo
        {
            Eletronica,
            Can
        }

        public Tipo TipoRede { get; } = tipo;
    }
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados
{
    public sealed record IdentidadeSessaoDoDispositivo(IdentidadeDispositivo IdentidadeDispositivo)
    {
        public IdentidadeSessaoDoDispositivo() : this(new IdentidadeDispositivo()) { }
    }

    public sealed record ComandoSessaoDoDispositivo(IdentidadeTrabalho? IdentidadeTrabalho);

    public sealed record ConfiguracaoSessaoDoDispositivo(IdentidadeCliente IdentidadeCliente);

    /// <summary>The device this program runs on, the job it works on and its client.</summary>
    public sealed record SessaoDoDispositivo(IdentidadeSessaoDoDispositivo Identidade, ComandoSessaoDoDispositivo Comando, ConfiguracaoSessaoDoDispositivo Configuracao);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo
{
    public enum AvisosSessaoDoDispositivo
    {
        Ok,
        Sucesso = Ok,
        SessaoNaoEncontrada,
        DispositivoNaoCadastrado,
        PortaNaoRespondeu
    }

    public sealed record ObterSessaoDoDispositivo : Mensagem<Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo>>;

    /// <summary>Connects the device to its electronics network through a serial port.</summary>
    public sealed class ConectarRedeEletronica(IdentidadeDispositivo identidadeDispositivo, RedeDispositivo redeDispositivo, string porta, uint baundRate, bool emular) : Mensagem<AvisosSessaoDoDispositivo>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public RedeDispositivo RedeDispositivo { get; } = redeDispositivo;
        public string Porta { get; } = porta;
        public uint BaundRate { get; } = baundRate;
        public bool Emular { get; } = emular;
    }
}
