// Stand-in for the platform's embedded-electronics messages (Solribex.Maquina.Embarcado and
// the component queries): position sensors and their simulators, analog inputs, connected
// components, the TRC controller, and the serial port names of this machine.
using System.IO.Ports;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Componentes.Mensagens;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.TimeDate;

namespace Solribex.Framework.Infraestrutura.Native
{
    public class SerialPortFactory
    {
        /// <summary>The serial ports this machine has.</summary>
        public virtual string[] GetPortNames() => SerialPort.GetPortNames();
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens
{
    public sealed record IdentidadeTipoComponente(string Nome);

    public static class FabricaIdentidadeTipoComponente
    {
        public static IdentidadeTipoComponente EntradaAnalogica { get; } = new("EntradaAnalogica");
        public static IdentidadeTipoComponente SensorPosicaoPreciso { get; } = new("SensorPosicaoPreciso");
        public static IdentidadeTipoComponente SensorDigitalDePosicao { get; } = new("SensorDigitalDePosicao");
    }

    /// <summary>A component of the electronics: its type and its number on the network.</summary>
    public sealed record IdentidadeComponente(IdentidadeTipoComponente IdentidadeTipoComponente, int Valor)
    {
        public override string ToString() => $"{IdentidadeTipoComponente.Nome} {Valor}";
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados
{
    public enum TipoSensorPosicao
    {
        Nenhum,
        SensorPosicaoDesconhecido,
        GpsStandalone,
        GpsRtk,
        GnssReceptor,
        Novatel,
        XsensMti630,
        TiposControladoresCombinados,
        SensorPosicaoAnalogico,
        SensorPosicaoArquivo,
        SensorPosicaoFlightGear,
        SensorPosicaoPrecisoSerialPADRING,
        SensorPosicaoPrecisoSerialAGRODENS,
        SensorPosicaoPrecisoSerialSPAPS,
        SensorPosicaoPrecisoSerialWHEREFORMINC11,
        SensorPosicaoPrecisoSerialWHEREFORMINC212LG256,
        SensorPosicaoPrecisoSerialWHEREFORMINC211LEICA,
        SensorPosicaoPrecisoSerialSWALLOW_S050_IN,
        SensorPosicaoPrecisoSerialSWALLOW_SW201_C1,
        SensorPosicaoPrecisoSerialSWALLOW_SW200_C2,
        SensorPosicaoPrecisoSerialSWALLOW_SW202_C3,
        SensorPosicaoPrecisoSerialSWALLOW_IDMACH_C4,
        SensorPosicaoPrecisoTcp,
        SensorPosicaoPrecisoI2C,
        SensorPosicaoPrecisoSPI,
        SensorPosicaoPrecisoCAN,
        SensorPosicaoPrecisoUDP
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados
{
    /// <summary>A reading of a digital position sensor.</summary>
    public sealed class StatusSensorDigitalDePosicao
    {
        public SolribexEpochDateTime Data { get; set; }

        public bool EstaHabilitado { get; set; }

        public Position2D Posicao { get; set; }

        public KilometrePerHour Velocidade { get; set; }
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Eventos
{
    public sealed record StatusSensorDigitalDePosicaoAlterado(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeComponente IdentidadeComponente, StatusSensorDigitalDePosicao Status);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Eventos
{
    public sealed record StatusMarcadorDePosicaoAlterado(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeComponente IdentidadeComponente, bool Marcado);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado
{
    public enum AvisosComponenteSimulado
    {
        Ok,
        Sucesso = Ok,
        DispositivoDesconectado,
        PortaNaoEncontrada,
        ComponenteNaoEncontrado
    }

    public static class FabricaIdentidadeComponente
    {
        /// <summary>The one simulated digital position sensor, under each name the screens use.</summary>
        public static class SensorDigitalDePosicaoSimulado
        {
            public static IdentidadeComponente Posicao { get; } = new(FabricaIdentidadeTipoComponente.SensorDigitalDePosicao, 1);
            public static IdentidadeComponente PosicaoSimulado => Posicao;
            public static IdentidadeComponente LinhaPosicao1 => Posicao;
            public static IdentidadeComponente PrimeiroSimuladoPorPecaEletronica => Posicao;
            public static IdentidadeComponente Comando_EmbarcadoMicrocontroladorSensoresDigitais => Posicao;
        }
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao
{
    /// <summary>A reading given by hand to a simulated position sensor.</summary>
    public sealed record AlterarSensorDigitalDePosicaoManual(IdentidadeDispositivo IdentidadeDispositivo, bool Ligar, IdentidadeComponente IdentidadeComponente, StatusSensorDigitalDePosicao Status) : Mensagem<AvisosComponenteSimulado>;
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloBasico
{
    public sealed record AlterarSensorPosicaoSerial(IdentidadeDispositivo IdentidadeDispositivo, bool Ligar, string Porta, uint Baudrate, bool Preciso, TipoSensorPosicao TipoSensorPosicao) : Mensagem<AvisosComponenteSimulado>;

    public sealed record AlterarSensorPosicaoPrecisoSerial(IdentidadeDispositivo IdentidadeDispositivo, bool Ligar, string Porta, uint Baudrate, bool Preciso, TipoSensorPosicao TipoSensorPosicao) : Mensagem<AvisosComponenteSimulado>;

    /// <summary>Switches on the sensor that replays a recorded file, at the given rate in Hz.</summary>
    public sealed record AlterarSensorPosicaoPrecisoArquivo(IdentidadeDispositivo IdentidadeDispositivo, int Frequencia, string Arquivo) : Mensagem<AvisosComponenteSimulado>;

    public sealed record AlterarSensorPosicaoArquivo(IdentidadeDispositivo IdentidadeDispositivo, bool Ligar, string Arquivo) : Mensagem<AvisosComponenteSimulado>;

    public sealed record AlterarSensorPosicaoPrecisoFligthGear(IdentidadeDispositivo IdentidadeDispositivo, bool Ligar, string Endereco) : Mensagem<AvisosComponenteSimulado>;

    /// <summary>Switches the analog position sensor off.</summary>
    public sealed record AlterarSensorPosicaoAnalogico(IdentidadeDispositivo IdentidadeDispositivo) : Mensagem<AvisosComponenteSimulado>;

    /// <summary>Sets the analog position sensor's start, its speeds, or the inputs it reads.</summary>
    public sealed record AlterarSensorPosicaoPrecisoAnalogico : Mensagem<AvisosComponenteSimulado>
    {
        public AlterarSensorPosicaoPrecisoAnalogico(IdentidadeDispositivo identidadeDispositivo, Position2D posicaoInicial)
            => (IdentidadeDispositivo, PosicaoInicial) = (identidadeDispositivo, posicaoInicial);

        public AlterarSensorPosicaoPrecisoAnalogico(IdentidadeDispositivo identidadeDispositivo, KilometrePerHour velocidadeLinear, ArcDegreePerSecond velocidadeAngular)
            => (IdentidadeDispositivo, VelocidadeLinear, VelocidadeAngular) = (identidadeDispositivo, velocidadeLinear, velocidadeAngular);

        public AlterarSensorPosicaoPrecisoAnalogico(IdentidadeDispositivo identidadeDispositivo, IdentidadeComponente? entradaEixoY, IdentidadeComponente? entradaEixoX)
            => (IdentidadeDispositivo, EntradaEixoY, EntradaEixoX, DefineEntradas) = (identidadeDispositivo, entradaEixoY, entradaEixoX, true);

        public IdentidadeDispositivo IdentidadeDispositivo { get; }
        public Position2D? PosicaoInicial { get; }
        public KilometrePerHour? VelocidadeLinear { get; }
        public ArcDegreePerSecond? VelocidadeAngular { get; }
        public IdentidadeComponente? EntradaEixoY { get; }
        public IdentidadeComponente? EntradaEixoX { get; }
        public bool DefineEntradas { get; }
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica.Dados
{
    public sealed record StatusEntradaAnalogica(float Valor);

    public sealed record ConfiguracaoEntradaAnalogica(int Resolucao = 12, float TensaoMaxima = 5);

    public sealed class EntradaAnalogica
    {
        public IdentidadeComponente? Identidade { get; set; }

        public StatusEntradaAnalogica? Status { get; set; }

        public ConfiguracaoEntradaAnalogica Configuracao { get; set; } = new();
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica
{
    public enum AvisosEntradaAnalogica
    {
        Sucesso,
        EntradaNaoEncontrada
    }

    public sealed record ObterEntradaAnalogica(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeComponente IdentidadeComponente) : Mensagem<Result<EntradaAnalogica, AvisosEntradaAnalogica>>;

    public sealed record ConfigurarEntradaAnalogica(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeComponente? IdentidadeComponente, ConfiguracaoEntradaAnalogica Configuracao) : Mensagem<AvisosEntradaAnalogica>;
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica.Eventos
{
    public sealed record StatusEntradaAnalogicaAlterado(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeComponente IdentidadeComponente, StatusEntradaAnalogica StatusEntradaAnalogica);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados
{
    public sealed class SensorPosicaoPreciso
    {
        public IdentidadeComponente? Identidade { get; set; }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados
{
    public sealed record Componente(IdentidadeComponente Identidade);
}

namespace Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes
{
    public enum AvisosComponente
    {
        Nenhum,
        DispositivoDesconectado,
        ComponentesNaoEncontrados
    }

    /// <summary>The components of one type that the device's electronics have connected.</summary>
    public sealed record ObterTodosComponentesConectados(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTipoComponente IdentidadeTipoComponente) : Mensagem<Result<Componente[], AvisosComponente>>;
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Dados
{
    public sealed record IdentidadeMicrocontrolador(int Valor);

    public sealed class IdentidadeTrcControle(IdentidadeTrcControle.Tipo valor)
    {
        public enum Tipo
        {
            Simulado,
            Eletronica
        }

        public Tipo Valor { get; } = valor;
    }

    public sealed class ConfiguracaoTrcControle(IdentidadeTrcControle identidade)
    {
        public IdentidadeTrcControle Identidade { get; set; } = identidade;
    }

    /// <summary>The TRC controller of a microcontroller.</summary>
    public sealed record TrcControle(IdentidadeMicrocontrolador IdentidadeMicrocontrolador, ConfiguracaoTrcControle Configuracao);
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle
{
    public enum AvisosTrcControle
    {
        Ok,
        ControleNaoEncontrado
    }

    public sealed record ObterTodasTrcControle(IdentidadeDispositivo IdentidadeDispositivo) : Mensagem<Result<TrcControle[], AvisosTrcControle>>;

    public sealed class ConfigurarTrcControle(IdentidadeDispositivo identidadeDispositivo, IdentidadeMicrocontrolador identidadeMicrocontrolador, ConfiguracaoTrcControle configuracaoTrcControle) : Mensagem<AvisosTrcControle>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
        public ConfiguracaoTrcControle ConfiguracaoTrcControle { get; } = configuracaoTrcControle;
    }
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Eventos
{
    public sealed record TrcControleAlterada(TrcControle TrcControle);
}
