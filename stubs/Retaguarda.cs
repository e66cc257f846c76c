// Stand-in for the services behind the bus: the registry, the operation records and the
// machine's electronics, kept in memory. A host or a test seeds it (from a data file or
// directly) and it answers the bus from what it holds; changes are written back, and the
// electronics publish their events.
using System.Text.Json;
using System.Text.Json.Serialization;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo.Consulta;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.Aplicativos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Controladores.Mensagens.ModuloBase.EventosControlador;
using Solribex.Maquina.Embarcado.Componentes.Mensagens;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloBasico;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.TimeDate;

namespace Solribex.Retaguarda
{
    /// <summary>The electronics of one device: its network link, analog inputs, components and simulated sensors.</summary>
    public sealed class EletronicaDispositivo
    {
        public string? PortaConectada { get; set; }

        /// <summary>Whether the network was connected as an emulated one.</summary>
        public bool RedeEmulada { get; set; }

        public List<EntradaAnalogica> EntradasAnalogicas { get; } = [];

        public List<IdentidadeComponente> Componentes { get; } = [];

        /// <summary>Each simulated sensor switched on, by kind, with what it was switched on with.</summary>
        public Dictionary<string, object> SensoresLigados { get; } = [];
    }

    public sealed class RetaguardaMemoria
    {
        public const int PwmMaximo = 100;

        private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true, Converters = { new JsonStringEnumConverter() } };
        private readonly Bus bus;
        private readonly object trava = new();

        public RetaguardaMemoria(Bus bus)
        {
            this.bus = bus;
            RegistrarRegistro();
            RegistrarOperacao();
            RegistrarEletronica();
        }

        public SessaoDoDispositivo? Sessao { get; set; }
        public HashSet<IdentidadeDispositivo> Dispositivos { get; } = [];
        public Dictionary<IdentidadeDispositivo, DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>> DispositivosAplicativo { get; } = [];
        public Dictionary<IdentidadeDispositivoControlando, DispositivoControlando<ParametroTipoAplicacaoColheitaFlorestal>> Controladores { get; } = [];
        public List<IdentidadeTrabalho> Trabalhos { get; } = [];
        public Dictionary<IdentidadeTrabalhoPorAplicacao, TrabalhoPorAplicacao> TrabalhosPorAplicacao { get; } = [];
        public List<IdentidadeConfiguracaoAplicativo> ConfiguracoesAplicativo { get; } = [];
        public List<SessaoDeTrabalho> SessoesDeTrabalho { get; } = [];
        public List<Alarme> Alarmes { get; } = [];
        public List<ApontamentoAlarme> ApontamentosAlarme { get; } = [];
        public List<ApontamentoAlarmeResumido> ApontamentosAlarmeResumido { get; } = [];
        /// <summary>The serial ports the electronics answer on.</summary>
        public HashSet<string> PortasEletronica { get; } = [];
        public Dictionary<IdentidadeDispositivo, EletronicaDispositivo> Eletronica { get; } = [];

        public EletronicaDispositivo EletronicaDe(IdentidadeDispositivo dispositivo)
        {
            lock (trava)
            {
                if (!Eletronica.TryGetValue(dispositivo, out EletronicaDispositivo? eletronica))
                    Eletronica[dispositivo] = eletronica = new EletronicaDispositivo();
                return eletronica;
            }
        }

        #region Registro

        private void RegistrarRegistro()
        {
            bus.Handle((ObterSessaoDoDispositivo _) => Sessao is { } sessao
                ? Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo>.Sucesso(sessao)
                : Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo>.Falha(AvisosSessaoDoDispositivo.SessaoNaoEncontrada));

            bus.Handle((ObterOuInicializarDispositivoAplicativo m) =>
            {
                lock (trava)
                {
                    IdentidadeDispositivo dispositivo = m.Identidade.IdentidadeDispositivo;
                    if (!Dispositivos.Contains(dispositivo))
                        return Result<DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>, AvisosDispositivoAplicativo>.Falha(AvisosDispositivoAplicativo.DispositivoNaoEncontrado);
                    if (!DispositivosAplicativo.TryGetValue(dispositivo, out var registro))
                        DispositivosAplicativo[dispositivo] = registro = new(m.Identidade, new ParametrosAplicativoColheitaFlorestal());
                    return Result<DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>, AvisosDispositivoAplicativo>.Sucesso(new(registro.Identidade, registro.Parametros.Copiar()));
                }
            });

            bus.Handle((AlterarDispositivoAplicativo m) =>
            {
                lock (trava)
                {
                    var registro = m.DispositivoAplicativo;
                    if (!Dispositivos.Contains(registro.Identidade.IdentidadeDispositivo))
                        return AvisosDispositivoAplicativo.DispositivoNaoEncontrado;
                    DispositivosAplicativo[registro.Identidade.IdentidadeDispositivo] = new(registro.Identidade, registro.Parametros.Copiar());
                    return AvisosDispositivoAplicativo.Nenhum;
                }
            });

            bus.Handle((ObterDispositivoControlando m) =>
            {
                lock (trava)
                {
                    return Controladores.TryGetValue(m.Identidade, out var controlador)
                        ? Result<DispositivoControlando<ParametroTipoAplicacaoColheitaFlorestal>, AvisosDispositivoControlando>.Sucesso(Copiar(controlador))
                        : Result<DispositivoControlando<ParametroTipoAplicacaoColheitaFlorestal>, AvisosDispositivoControlando>.Falha(AvisosDispositivoControlando.DispositivoControladorNaoEncontrado);
                }
            });

            bus.Handle((AlterarDispositivoControlando m) =>
            {
                lock (trava)
                {
                    var controlador = m.DispositivoControlando;
                    if (!Controladores.ContainsKey(controlador.Identidade))
                        return AvisosDispositivoControlando.DispositivoControladorNaoEncontrado;
                    ParametroTipoAplicacaoColheitaFlorestal p = controlador.Parametros;
                    if (new[] { p.ValorPwmDireita, p.ValorPwmEsquerda, p.ValorPwmCima, p.ValorPwmBaixo }.Any(valor => valor is < 0 or > PwmMaximo))
                        return AvisosDispositivoControlando.ValorPwmForaDaFaixa;
                    Controladores[controlador.Identidade] = Copiar(controlador);
                    return AvisosDispositivoControlando.Nenhum;
                }
            });

            bus.Handle((ObterTrabalhosDoDispositivo m) =>
            {
                lock (trava)
                    return Trabalhos.Where(t => t.IdentidadeDispositivo == m.IdentidadeDispositivo).ToArray();
            });

            bus.Handle((ObterTrabalhoPorAplicacao m) =>
            {
                lock (trava)
                {
                    if (m.Identidade is null)
                        return Result<TrabalhoPorAplicacao, AvisosTrabalhoPorAplicacao>.Falha(AvisosTrabalhoPorAplicacao.TrabalhoNaoEncontrado);
                    if (!TrabalhosPorAplicacao.TryGetValue(m.Identidade, out TrabalhoPorAplicacao? trabalho))
                    {
                        if (!m.Inicializar)
                            return Result<TrabalhoPorAplicacao, AvisosTrabalhoPorAplicacao>.Falha(AvisosTrabalhoPorAplicacao.TrabalhoNaoEncontrado);
                        TrabalhosPorAplicacao[m.Identidade] = trabalho = new(m.Identidade, Sessao?.Configuracao.IdentidadeCliente, null, new InformacaoExecucao(), DateTime.UtcNow, null, null, null, null, null, null, null);
                    }
                    return Result<TrabalhoPorAplicacao, AvisosTrabalhoPorAplicacao>.Sucesso(trabalho);
                }
            });

            bus.Handle((AlterarTrabalhoPorAplicacao m) =>
            {
                lock (trava)
                    TrabalhosPorAplicacao[m.TrabalhoPorAplicacao.Identidade] = m.TrabalhoPorAplicacao;
                return AvisosTrabalhoPorAplicacao.Nenhum;
            });

            bus.Handle((ObterInformacaoSerializada<InformacaoShapePoligono> m) => m.Informacao is null
                ? Result<InformacaoSerializada, AvisosTrabalho>.Falha(AvisosTrabalho.InformacaoInvalida)
                : Result<InformacaoSerializada, AvisosTrabalho>.Sucesso(new InformacaoSerializada(JsonSerializer.Serialize(m.Informacao, Json))));

            bus.Handle((ObterInformacaoTrabalho<InformacaoShapePoligono> m) =>
            {
                try
                {
                    return m.Informacao is not null && JsonSerializer.Deserialize<InformacaoShapePoligono>(m.Informacao.Conteudo, Json) is { } informacao
                        ? Result<InformacaoShapePoligono, AvisosTrabalho>.Sucesso(informacao)
                        : Result<InformacaoShapePoligono, AvisosTrabalho>.Falha(AvisosTrabalho.InformacaoInvalida);
                }
                catch (JsonException)
                {
                    return Result<InformacaoShapePoligono, AvisosTrabalho>.Falha(AvisosTrabalho.InformacaoInvalida);
                }
            });

            bus.Handle((ObterConfiguracoesAplicativo m) =>
            {
                lock (trava)
                    return ConfiguracoesAplicativo.Where(c => c.IdentidadeAplicativo == m.IdentidadeAplicativo).ToArray();
            });
        }

        private static DispositivoControlando<ParametroTipoAplicacaoColheitaFlorestal> Copiar(DispositivoControlando<ParametroTipoAplicacaoColheitaFlorestal> controlador)
            => new(controlador.Identidade, controlador.Parametros.Copiar(), controlador.ConfiguracaoControlador, Copiar(controlador.StatusControlador));

        private static StatusControlador Copiar(StatusControlador status)
            => new() { Status = status.Status, Posicao = status.Posicao, Velocidade = status.Velocidade };

        #endregion

        #region Operacao

        private void RegistrarOperacao()
        {
            bus.Handle((ObterTodosAlarmesTipoAplicacao m) =>
                Paginar(Alarmes.Where(a => a.Identidade.IdentidadeTipoAplicacao == m.IdentidadeTipoAplicacao), m.Pagina, m.TamanhoPagina, AvisosAlarme.TipoAplicacaoSemAlarmes));

            bus.Handle((ObterTodasApontamentosAlarmePorTrabalhoPorAplicacao m) =>
                Paginar(ApontamentosAlarme.Where(a => a.Identidade.IdentidadeTrabalhoPorAplicacao.Equals(m.IdentidadeTrabalhoPorAplicacao))
                    .OrderBy(a => a.Identidade.DataHora.Milissegundos, m.Decrescente), m.Pagina, m.TamanhoPagina, AvisosApontamentoAlarme.TrabalhoNaoEncontrado));

            bus.Handle((ObterTodasApontamentosAlarmeResumidoPorTrabalhoPorAplicacao m) =>
                Paginar(ApontamentosAlarmeResumido.Where(a => a.Identidade.IdentidadeTrabalhoPorAplicacao.Equals(m.IdentidadeTrabalhoPorAplicacao))
                    .OrderBy(a => a.Identidade.DataHora.Milissegundos, m.Decrescente), m.Pagina, m.TamanhoPagina, AvisosApontamentoAlarmeResumido.TrabalhoNaoEncontrado));

            bus.Handle((ObterTodasSessoesDeTrabalhoPorTrabalhoPorAplicacao m) =>
                Paginar(SessoesDeTrabalho.Where(s => s.Identidade.IdentidadeDispositivo == m.IdentidadeDispositivo && s.Identidade.IdentidadeTrabalhoPorAplicacao.Equals(m.IdentidadeTrabalhoPorAplicacao))
                    .OrderBy(s => s.Identidade.Inicio.Milissegundos, m.Decrescente), m.Pagina, m.TamanhoPagina, AvisosSessaoDeTrabalho.SessoesNaoEncontradas));
        }

        /// <summary>One page of the items; a query that finds nothing gives the warning.</summary>
        private Result<PaginaResultado<T>, TAviso> Paginar<T, TAviso>(IEnumerable<T> itens, int pagina, int tamanhoPagina, TAviso nenhumEncontrado)
        {
            T[] todos;
            lock (trava)
                todos = itens.ToArray();
            if (todos.Length == 0)
                return Result<PaginaResultado<T>, TAviso>.Falha(nenhumEncontrado);
            long inicio = (long)pagina * tamanhoPagina;
            return Result<PaginaResultado<T>, TAviso>.Sucesso(new PaginaResultado<T>([.. todos.Skip((int)Math.Min(inicio, todos.Length)).Take(tamanhoPagina)], todos.Length));
        }

        /// <summary>Records an alarm of a job, as the machine raises it, and publishes it.</summary>
        public Task RegistrarApontamentoAlarme(ApontamentoAlarme apontamento)
        {
            lock (trava)
                ApontamentosAlarme.Add(apontamento);
            return bus.Publish(new ApontamentoAlarmeAlterada<SensoresColheitaFlorestal>(apontamento));
        }

        /// <summary>Records a summarised alarm of a job and publishes it.</summary>
        public Task RegistrarApontamentoAlarmeResumido(ApontamentoAlarmeResumido apontamento)
        {
            lock (trava)
                ApontamentosAlarmeResumido.Add(apontamento);
            return bus.Publish(new ApontamentoAlarmeResumidoAlterada<SensoresColheitaFlorestal>(apontamento));
        }

        #endregion

        #region Eletronica

        private void RegistrarEletronica()
        {
            bus.HandleAsync(async (ConectarRedeEletronica m) =>
            {
                if (!Dispositivos.Contains(m.IdentidadeDispositivo))
                    return AvisosSessaoDoDispositivo.DispositivoNaoCadastrado;
                if (!PortasEletronica.Contains(m.Porta))
                    return AvisosSessaoDoDispositivo.PortaNaoRespondeu;
                EletronicaDispositivo eletronica = EletronicaDe(m.IdentidadeDispositivo);
                EntradaAnalogica[] entradas;
                lock (trava)
                {
                    eletronica.PortaConectada = m.Porta;
                    eletronica.RedeEmulada = m.Emular;
                    entradas = [.. eletronica.EntradasAnalogicas];
                }
                // Once connected, each analog input reports its status.
                foreach (EntradaAnalogica entrada in entradas.Where(e => e.Status is not null))
                    await bus.Publish(new StatusEntradaAnalogicaAlterado(m.IdentidadeDispositivo, entrada.Identidade!, entrada.Status!));
                return AvisosSessaoDoDispositivo.Ok;
            });

            bus.Handle((AlterarSensorPosicaoSerial m) => AlterarSensorSerial(m.IdentidadeDispositivo, m.Ligar, m.Porta, "Serial", m));
            bus.Handle((AlterarSensorPosicaoPrecisoSerial m) => AlterarSensorSerial(m.IdentidadeDispositivo, m.Ligar, m.Porta, "Serial", m));
            bus.Handle((AlterarSensorPosicaoPrecisoArquivo m) => AlterarSensor(m.IdentidadeDispositivo, true, "Arquivo", m));
            bus.Handle((AlterarSensorPosicaoArquivo m) => AlterarSensor(m.IdentidadeDispositivo, m.Ligar, "Arquivo", m));
            bus.Handle((AlterarSensorPosicaoPrecisoFligthGear m) => AlterarSensor(m.IdentidadeDispositivo, m.Ligar, "FlightGear", m));
            bus.Handle((AlterarSensorPosicaoAnalogico m) => AlterarSensorAnalogico(m.IdentidadeDispositivo, null));
            bus.Handle((AlterarSensorPosicaoPrecisoAnalogico m) => AlterarSensorAnalogico(m.IdentidadeDispositivo, m));

            bus.HandleAsync(async (AlterarSensorDigitalDePosicaoManual m) =>
            {
                AvisosComponenteSimulado aviso = AlterarSensor(m.IdentidadeDispositivo, m.Ligar, "Manual", m);
                if (aviso != AvisosComponenteSimulado.Ok || !m.Ligar)
                    return aviso;
                await AoLerPosicao(m.IdentidadeDispositivo, m.IdentidadeComponente, m.Status);
                return aviso;
            });

            bus.Handle((ObterTodosComponentesConectados m) =>
            {
                lock (trava)
                {
                    EletronicaDispositivo eletronica = EletronicaDe(m.IdentidadeDispositivo);
                    if (eletronica.PortaConectada is null)
                        return Result<Componente[], AvisosComponente>.Falha(AvisosComponente.DispositivoDesconectado);
                    Componente[] componentes = [.. eletronica.Componentes.Where(c => c.IdentidadeTipoComponente == m.IdentidadeTipoComponente).Select(c => new Componente(c))];
                    return componentes.Length == 0
                        ? Result<Componente[], AvisosComponente>.Falha(AvisosComponente.ComponentesNaoEncontrados)
                        : Result<Componente[], AvisosComponente>.Sucesso(componentes);
                }
            });

            bus.Handle((ObterEntradaAnalogica m) =>
            {
                lock (trava)
                {
                    return EletronicaDe(m.IdentidadeDispositivo).EntradasAnalogicas.FirstOrDefault(e => e.Identidade == m.IdentidadeComponente) is { } entrada
                        ? Result<EntradaAnalogica, AvisosEntradaAnalogica>.Sucesso(new EntradaAnalogica { Identidade = entrada.Identidade, Status = entrada.Status, Configuracao = entrada.Configuracao })
                        : Result<EntradaAnalogica, AvisosEntradaAnalogica>.Falha(AvisosEntradaAnalogica.EntradaNaoEncontrada);
                }
            });

            bus.Handle((ConfigurarEntradaAnalogica m) =>
            {
                lock (trava)
                {
                    EntradaAnalogica? entrada = EletronicaDe(m.IdentidadeDispositivo).EntradasAnalogicas.FirstOrDefault(e => e.Identidade == m.IdentidadeComponente);
                    if (entrada is null)
                        return AvisosEntradaAnalogica.EntradaNaoEncontrada;
                    entrada.Configuracao = m.Configuracao;
                    return AvisosEntradaAnalogica.Sucesso;
                }
            });
        }

        private AvisosComponenteSimulado AlterarSensorSerial(IdentidadeDispositivo dispositivo, bool ligar, string porta, string tipo, object comando)
            => ligar && !PortasEletronica.Contains(porta) ? AvisosComponenteSimulado.PortaNaoEncontrada : AlterarSensor(dispositivo, ligar, tipo, comando);

        /// <summary>Switches a simulated sensor on, keeping what it was switched on with, or off.</summary>
        private AvisosComponenteSimulado AlterarSensor(IdentidadeDispositivo dispositivo, bool ligar, string tipo, object comando)
        {
            if (!Dispositivos.Contains(dispositivo))
                return AvisosComponenteSimulado.DispositivoDesconectado;
            EletronicaDispositivo eletronica = EletronicaDe(dispositivo);
            lock (trava)
            {
                if (ligar)
                    eletronica.SensoresLigados[tipo] = comando;
                else if (!eletronica.SensoresLigados.Remove(tipo))
                    return AvisosComponenteSimulado.ComponenteNaoEncontrado;
            }
            return AvisosComponenteSimulado.Ok;
        }

        /// <summary>
        /// The analog position sensor: switched off with no command; given its start and speeds;
        /// or connected, as a precise position sensor, once given two analog inputs the device has.
        /// </summary>
        private AvisosComponenteSimulado AlterarSensorAnalogico(IdentidadeDispositivo dispositivo, AlterarSensorPosicaoPrecisoAnalogico? comando)
        {
            if (!Dispositivos.Contains(dispositivo))
                return AvisosComponenteSimulado.DispositivoDesconectado;
            EletronicaDispositivo eletronica = EletronicaDe(dispositivo);
            lock (trava)
            {
                if (comando is null)
                {
                    if (!eletronica.SensoresLigados.Remove("Analogico", out object? sensor))
                        return AvisosComponenteSimulado.ComponenteNaoEncontrado;
                    eletronica.Componentes.Remove((IdentidadeComponente)sensor);
                    return AvisosComponenteSimulado.Ok;
                }
                if (!comando.DefineEntradas)
                    return AvisosComponenteSimulado.Ok;
                bool temEntradas = new[] { comando.EntradaEixoX, comando.EntradaEixoY }.All(entrada => eletronica.EntradasAnalogicas.Any(e => entrada is not null && e.Identidade == entrada));
                if (!temEntradas)
                    return AvisosComponenteSimulado.ComponenteNaoEncontrado;
                if (!eletronica.SensoresLigados.ContainsKey("Analogico"))
                {
                    int numero = eletronica.Componentes.Where(c => c.IdentidadeTipoComponente == FabricaIdentidadeTipoComponente.SensorPosicaoPreciso).Select(c => c.Valor).DefaultIfEmpty(0).Max() + 1;
                    var sensor = new IdentidadeComponente(FabricaIdentidadeTipoComponente.SensorPosicaoPreciso, numero);
                    eletronica.Componentes.Add(sensor);
                    eletronica.SensoresLigados["Analogico"] = sensor;
                }
                return AvisosComponenteSimulado.Ok;
            }
        }

        /// <summary>
        /// A position reading: the device's controllers take its status, position and speed, and
        /// the sensor and controller status events are published. A reading that is not enabled
        /// means the GPS signal was lost, which is recorded as an alarm of the session's job.
        /// </summary>
        private async Task AoLerPosicao(IdentidadeDispositivo dispositivo, IdentidadeComponente componente, StatusSensorDigitalDePosicao leitura)
        {
            var status = new StatusControlador { Status = leitura.EstaHabilitado, Posicao = leitura.Posicao, Velocidade = leitura.Velocidade };
            lock (trava)
            {
                foreach (var controlador in Controladores.Values.Where(c => c.Identidade.IdentidadeDispositivo == dispositivo))
                    controlador.StatusControlador = Copiar(status);
            }
            await bus.Publish(new StatusSensorDigitalDePosicaoAlterado(dispositivo, componente, leitura));
            await bus.Publish(new StatusControladorAlterado(dispositivo, status));
            if (!leitura.EstaHabilitado && Sessao?.Comando.IdentidadeTrabalho is { } trabalho && Sessao.Identidade.IdentidadeDispositivo == dispositivo)
                await RegistrarApontamentoAlarme(new ApontamentoAlarme(new IdentidadeApontamentoAlarme(dispositivo,
                    new IdentidadeTrabalhoPorAplicacao(trabalho, FabricaIdentidadeTipoAplicacao.ColheitaFlorestal), FabricaIdentidadeAlarmeColheitaFlorestal.PerdaSinalGps, leitura.Data)));
        }

        /// <summary>An analog input reads a new value: it keeps it and reports it, when the network is connected.</summary>
        public Task AlterarEntradaAnalogica(IdentidadeDispositivo dispositivo, int valor, float leitura)
        {
            EletronicaDispositivo eletronica = EletronicaDe(dispositivo);
            EntradaAnalogica? entrada;
            lock (trava)
            {
                entrada = eletronica.EntradasAnalogicas.FirstOrDefault(e => e.Identidade!.Valor == valor);
                if (entrada is null)
                    return Task.CompletedTask;
                entrada.Status = new StatusEntradaAnalogica(leitura);
                if (eletronica.PortaConectada is null)
                    return Task.CompletedTask;
            }
            return bus.Publish(new StatusEntradaAnalogicaAlterado(dispositivo, entrada.Identidade!, entrada.Status));
        }

        #endregion

        #region Dados

        /// <summary>Seeds the stores from a data file's JSON text.</summary>
        public void Carregar(string json)
        {
            Dados dados = JsonSerializer.Deserialize<Dados>(json, Json) ?? throw new InvalidDataException("Arquivo de dados vazio");
            static IdentidadeDispositivo D(string valor) => new(valor);
            var tipoAplicacao = FabricaIdentidadeTipoAplicacao.ColheitaFlorestal;
            IdentidadeTrabalhoPorAplicacao PorAplicacao(string dispositivo, string trabalho) => new(new IdentidadeTrabalho(D(dispositivo), trabalho), tipoAplicacao);
            lock (trava)
            {
                foreach (string dispositivo in dados.Dispositivos ?? [])
                    Dispositivos.Add(D(dispositivo));
                if (dados.Sessao is { } s)
                    Sessao = new SessaoDoDispositivo(new IdentidadeSessaoDoDispositivo(D(s.Dispositivo)),
                        new ComandoSessaoDoDispositivo(s.Trabalho is null ? null : new IdentidadeTrabalho(D(s.Dispositivo), s.Trabalho)),
                        new ConfiguracaoSessaoDoDispositivo(new IdentidadeCliente(s.Cliente)));
                PortasEletronica.UnionWith(dados.PortasEletronica ?? []);
                ConfiguracoesAplicativo.AddRange((dados.Configuracoes ?? []).Select(n => new IdentidadeConfiguracaoAplicativo(FabricaIdentidadeAplicativo.ColheitaFlorestal, n)));
                foreach (var a in dados.DispositivosAplicativo ?? [])
                    DispositivosAplicativo[D(a.Dispositivo)] = new(new IdentidadeDispositivoAplicativo(D(a.Dispositivo), FabricaIdentidadeAplicativo.ColheitaFlorestal),
                        new ParametrosAplicativoColheitaFlorestal { Porta = a.Porta, Baudrate = a.Baudrate, TipoAntena = a.TipoAntena });
                foreach (var c in dados.Controladores ?? [])
                {
                    var identidade = new IdentidadeDispositivoControlando(D(c.Dispositivo), new IdentidadeTipoControlador(tipoAplicacao, c.Tipo));
                    var sessao = new SessaoDeTrabalhoControlador([.. c.Secoes.Select(l => new Secao(new Metre(l)))], new Deslocamento(new Metre(c.Deslocamento[0]), new Metre(c.Deslocamento[1])),
                        c.TrabalhoApontado is null ? null : PorAplicacao(c.Dispositivo, c.TrabalhoApontado));
                    Controladores[identidade] = new(identidade,
                        new ParametroTipoAplicacaoColheitaFlorestal { ValorPwmDireita = c.Pwm[0], ValorPwmEsquerda = c.Pwm[1], ValorPwmCima = c.Pwm[2], ValorPwmBaixo = c.Pwm[3] },
                        new ConfiguracaoControlador(sessao),
                        new StatusControlador { Status = c.Ligado, Posicao = new Position2D(new ArcDegree(c.Latitude), new ArcDegree(c.Longitude)), Velocidade = new KilometrePerHour(c.Velocidade) });
                }
                Trabalhos.AddRange((dados.Trabalhos ?? []).Select(t => new IdentidadeTrabalho(D(t.Dispositivo), t.Codigo)));
                SessoesDeTrabalho.AddRange((dados.SessoesDeTrabalho ?? []).Select(s => new SessaoDeTrabalho(
                    new IdentidadeSessaoDeTrabalho(D(s.Dispositivo), PorAplicacao(s.Dispositivo, s.Trabalho), SolribexEpochDateTime.De(s.Inicio)),
                    new ColecaoValorIndicador([.. s.Indicadores.Select(i => new ValorIndicador(i.Key, i.Value))]))));
                Alarmes.AddRange((dados.Alarmes ?? []).Select(a => new Alarme(new IdentidadeAlarme(tipoAplicacao, a.Valor), a.Nome)));
                foreach (var a in dados.ApontamentosAlarme ?? [])
                {
                    var identidade = new IdentidadeApontamentoAlarme(D(a.Dispositivo), PorAplicacao(a.Dispositivo, a.Trabalho), new IdentidadeAlarme(tipoAplicacao, a.Alarme), SolribexEpochDateTime.De(a.DataHora));
                    if (a.Resumido)
                        ApontamentosAlarmeResumido.Add(new ApontamentoAlarmeResumido(identidade, a.Ocorrencias));
                    else
                        ApontamentosAlarme.Add(new ApontamentoAlarme(identidade));
                }
            }
            foreach (var e in dados.EntradasAnalogicas ?? [])
            {
                var identidade = new IdentidadeComponente(FabricaIdentidadeTipoComponente.EntradaAnalogica, e.Valor);
                EletronicaDispositivo eletronica = EletronicaDe(D(e.Dispositivo));
                eletronica.Componentes.Add(identidade);
                eletronica.EntradasAnalogicas.Add(new EntradaAnalogica { Identidade = identidade, Status = new StatusEntradaAnalogica(e.Leitura), Configuracao = e.Configuracao ?? new() });
            }
        }

        private sealed record Dados(string[]? Dispositivos, SessaoDados? Sessao, string[]? PortasEletronica, int[]? Configuracoes,
            DispositivoAplicativoDados[]? DispositivosAplicativo, ControladorDados[]? Controladores, TrabalhoDados[]? Trabalhos,
            SessaoDeTrabalhoDados[]? SessoesDeTrabalho, AlarmeDados[]? Alarmes, ApontamentoDados[]? ApontamentosAlarme, EntradaDados[]? EntradasAnalogicas);

        private sealed record SessaoDados(string Dispositivo, string? Trabalho, string Cliente);

        private sealed record DispositivoAplicativoDados(string Dispositivo, string? Porta, uint? Baudrate, TipoSensorPosicao? TipoAntena);

        private sealed record ControladorDados(string Dispositivo, int Tipo, int[] Pwm, double[] Deslocamento, double[] Secoes, string? TrabalhoApontado, bool Ligado, double Latitude, double Longitude, float Velocidade);

        private sealed record TrabalhoDados(string Dispositivo, string Codigo);

        private sealed record SessaoDeTrabalhoDados(string Dispositivo, string Trabalho, DateTime Inicio, Dictionary<string, float> Indicadores);

        private sealed record AlarmeDados(int Valor, string Nome);

        private sealed record ApontamentoDados(string Dispositivo, string Trabalho, int Alarme, DateTime DataHora, bool Resumido, int Ocorrencias);

        private sealed record EntradaDados(string Dispositivo, int Valor, float Leitura, ConfiguracaoEntradaAnalogica? Configuracao);

        #endregion
    }

    internal static class OrdenacaoExtensions
    {
        public static IEnumerable<T> OrderBy<T>(this IEnumerable<T> itens, Func<T, long> chave, bool decrescente)
            => decrescente ? itens.OrderByDescending(chave) : itens.OrderBy(chave);
    }
}
