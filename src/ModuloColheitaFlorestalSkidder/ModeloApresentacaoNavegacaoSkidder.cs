/*
 * Lets an operator set a skidder's position by hand and keeps a planning shape attached to the
 * controller's active per-application work. Two commands copy the controller's current status,
 * position and speed into one shared sensor-status object and send it on the bus as a manual
 * digital position sensor update. SavingShape turns ShapeMap into serialized planning info and
 * writes it back into the work record. LoadSavedPlanningInfo reads that planning info into
 * InformacaoShapePonto and ImportedPonto, and runs whenever the monitor's working-devices
 * collection reports new items. Every bus operation returns quietly when the controller is null or
 * a query fails.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TrabalhosPorAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.Sensores;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using static Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.FabricaIdentidadeComponente;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
using Solribex.Mathematics.Model.GeoMapping;
using Solribex.Presentation.View.UseCase;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder
{
    /// <summary>
    /// The run hooks OnRunStarting and OnRunFinishing complete at once, so all of this model's work
    /// happens through its commands, SavingShape, and the collection-change handler.
    /// </summary>
    public class ModeloApresentacaoNavegacaoSkidder : PresentationModelBase<ICommand, Void>
    {
        private readonly Bus bus;
        /// <summary>
        /// Created once in the constructor and overwritten by both command handlers before each
        /// send, instead of a new status being built for every command.
        /// </summary>
        private StatusSensorDigitalDePosicao statusSensorDigitalDePosicao;
        private ModeloAplicacaoControladorColheitaFlorestalSkidderManual modeloAplicacaoControladorColheitaFlorestalSkidderManual;
        private ICommand comandoSimularEletronica;
        private ICommand comandoMarcarPonto;
        private ShapeMap shapeMap;
        private InformacaoShapePoligono informacaoShapePonto;

        // Classe com logica responsável por realizar a navegação do posicionamento do Skidder
        public ModeloApresentacaoNavegacaoSkidder(
            Bus bus,
            MonitorDispositivos monitorDispositivos,
            ModeloAplicacaoControladorColheitaFlorestalSkidderManual modeloAplicacaoControladorColheitaFlorestalSkidderManual)
        {
            this.bus = bus;
            this.MonitorDispositivos = monitorDispositivos;
            // Goes through the property setter, so PropertyChanged fires here during construction
            // because the field starts out null.
            ModeloAplicacaoControladorColheitaFlorestalSkidderManual = modeloAplicacaoControladorColheitaFlorestalSkidderManual;

            ComandoMarcarPonto = new SynchronizedCommand(TaskComandoMarcarPonto);
            // The command parameter is read with Convert.ToBoolean in the invariant culture:
            // "True" or true gives true, a null parameter gives false, and a string such as "1"
            // throws FormatException.
            ComandoSimularEletronica = new SynchronizedCommand(async carregar => await SimularEletronica(Convert.ToBoolean(carregar, CultureInfo.InvariantCulture)).NoSync());

            statusSensorDigitalDePosicao = new StatusSensorDigitalDePosicao();

            this.MonitorDispositivos = monitorDispositivos;
            // Subscribes to the collection the monitor holds at construction time, so a device
            // starting work loads the planned shape. If the monitor swaps in a new collection, this
            // handler stays on the old one.
            this.MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged += OnDispositivosTrabalhandoPorAplicacao_CollectionChanged;
        }


        // Public Property
        public MonitorDispositivos MonitorDispositivos { get; }

        public ModeloAplicacaoControladorColheitaFlorestalSkidderManual ModeloAplicacaoControladorColheitaFlorestalSkidderManual
        {
            get => modeloAplicacaoControladorColheitaFlorestalSkidderManual;
            set
            {
                if (Equals(modeloAplicacaoControladorColheitaFlorestalSkidderManual, value)) return;
                modeloAplicacaoControladorColheitaFlorestalSkidderManual = value;
                OnPropertyChanged(nameof(ModeloAplicacaoControladorColheitaFlorestalSkidderManual));
            }
        }

        /// <summary>
        /// Holds at most one shape. LoadSavedPlanningInfo clears it and adds the loaded shape only
        /// when that shape has at least one polygon.
        /// </summary>
        public ObservableCollection<InformacaoShapePoligono> ImportedPonto { get; } = new ObservableCollection<InformacaoShapePoligono>();

        public ICommand ComandoSimularEletronica
        {
            get => comandoSimularEletronica;
            private set
            {
                if (Equals(comandoSimularEletronica, value)) return;
                comandoSimularEletronica = value;
                OnPropertyChanged(nameof(ComandoSimularEletronica));
            }
        }

        public ICommand ComandoMarcarPonto
        {
            get => comandoMarcarPonto;
            private set
            {
                if (Equals(comandoMarcarPonto, value)) return;
                comandoMarcarPonto = value;
                OnPropertyChanged(nameof(ComandoMarcarPonto));
            }
        }

        public ShapeMap ShapeMap
        {
            get => shapeMap;
            set
            {
                if (Equals(shapeMap, value)) return;
                shapeMap = value;
                OnPropertyChanged(nameof(ShapeMap));
            }
        }

        public InformacaoShapePoligono InformacaoShapePonto
        {
            get => informacaoShapePonto;
            set
            {
                if (Equals(informacaoShapePonto, value)) return;
                informacaoShapePonto = value;
                OnPropertyChanged(nameof(InformacaoShapePonto));
            }
        }

        /// <summary>
        /// The shape is saved in three steps: serialize ShapeMap over the bus, fetch or create the
        /// work record the session points to, then send an alteration that carries the new planning
        /// info.
        /// </summary>
        public async Task SavingShape()
        {
            // Without a controller there is no device identity for the queries, and without a
            // ShapeMap there is nothing to serialize.
            if (ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador == null || ShapeMap == null)
                return;

            // Registra o ponto em que o Skidder será localizado
            var listOfPolygons = ShapeMap.ToInformacaoShapePoligono();
            // The query takes the controller's device identity and the polygons, and its result
            // supplies the serialized form stored as planning info below.
            var consulta = new ObterInformacaoSerializada<InformacaoShapePoligono>(ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.Identidade.IdentidadeDispositivo, listOfPolygons);
            var resultado = await bus.Send(consulta).WithSync();
            if (resultado.TryGetValue(out var informacaoSerializada, out _))
            {
                // ObterOuInicializar is used here instead of Obter, so saving can create the
                // pointed-to work record if it does not exist yet.
                var consultaTrabalhoPorAplicacao = await RepositorioTrabalhoPorAplicacao.ObterOuInicializar<MetasSensorColheitaFlorestal, MetasAlarmeColheitaFlorestal, MetasIndicadorColheitaFlorestal>(
                    bus,
                    ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.Identidade.IdentidadeDispositivo,
                    ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.IdentidadeTrabalhoPorAplicacaoApontado).WithSync();

                // If the work record can't be obtained, the serialized shape is discarded and
                // nothing is written.
                if (!consultaTrabalhoPorAplicacao.TryGetValue(out var trabalhoPorAplicacao, out _))
                {
                    return;
                }
                // Rebuilds the record rather than editing it. Identity and execution info are
                // cloned, the client identity comes from the device session configuration, the
                // serialized shape replaces the planning info, and dates, goals and summaries pass
                // through unchanged.
                trabalhoPorAplicacao = new TrabalhoPorAplicacao<MetasSensorColheitaFlorestal, MetasAlarmeColheitaFlorestal, MetasIndicadorColheitaFlorestal>(
                    trabalhoPorAplicacao.Identidade.Clone(),
                    ModeloAplicacaoControladorColheitaFlorestalSkidderManual.SessaoDoDispositivo.Configuracao.IdentidadeCliente,
                    informacaoSerializada,
                    trabalhoPorAplicacao.InformacaoExecucao.Clone(),
                    trabalhoPorAplicacao.DataInicio,
                    trabalhoPorAplicacao.DataFim,
                    trabalhoPorAplicacao.MetaSensor,
                    trabalhoPorAplicacao.MetaAlarme,
                    trabalhoPorAplicacao.MetaIndicador,
                    trabalhoPorAplicacao.ResumoSensor,
                    trabalhoPorAplicacao.ResumoAlarme,
                    trabalhoPorAplicacao.ResumoIndicador);

                // The alteration is addressed to the device identity taken from the rebuilt
                // record's work identity.
                await bus.Send(new AlterarTrabalhoPorAplicacao(trabalhoPorAplicacao.Identidade.IdentidadeTrabalho.IdentidadeDispositivo, trabalhoPorAplicacao.CriarTrabalhoPorAplicacao())
                ).WithSync();
            }
        }

        /// <summary>
        /// Loads at most once per shape. While InformacaoShapePonto is non-null, later calls from
        /// the collection handler return at once, so a fresh load requires clearing that property
        /// first.
        /// </summary>
        public async Task LoadSavedPlanningInfo()
        {
            if (ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador == null)
                return;

            // Garante que que o polígono que o controlador está trabalhando foi carregado
            if (InformacaoShapePonto != null) { return; }

            // Obter does not initialize a missing record, so loading never creates work. A missing
            // record ends the method before ImportedPonto is touched.
            var consultaTrabalhoPorAplicacao = await RepositorioTrabalhoPorAplicacao.Obter<MetasSensorColheitaFlorestal, MetasAlarmeColheitaFlorestal, MetasIndicadorColheitaFlorestal>(
                bus,
                ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.Identidade.IdentidadeDispositivo,
                ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.IdentidadeTrabalhoPorAplicacaoApontado).WithSync();
            if (!consultaTrabalhoPorAplicacao.TryGetValue(out var trabalhoPorAplicacao, out var avisosTrabalhoPorAplicacao))
            {
                return;
            }

            // The record's planning info is the value SavingShape stored. It is sent back to the
            // bus to be turned into a shape object.
            var consultaTrabalho = new ObterInformacaoTrabalho<InformacaoShapePoligono>(ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.Identidade.IdentidadeDispositivo, trabalhoPorAplicacao.InformacaoPlanejamento);
            var resultadoTrabalho = await bus.Send(consultaTrabalho).WithSync();
            // If this query fails, InformacaoShapePonto stays null because the guard above
            // required it to be null, and the steps below still clear ImportedPonto.
            if (resultadoTrabalho.TryGetValue(out var informacaoShapePonto, out _))
            {
                InformacaoShapePonto = informacaoShapePonto;
                if (InformacaoShapePonto != null)
                {
                    InformacaoShapePonto.Visivel = true;
                }
            }

            ImportedPonto.Clear();
            // A loaded shape with zero polygons is kept in InformacaoShapePonto but left out of
            // ImportedPonto.
            if (InformacaoShapePonto != null && InformacaoShapePonto.Poligonos.Count > 0)
            {
                InformacaoShapePonto.Visivel = true;
                ImportedPonto.Add(InformacaoShapePonto);
            }
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        protected override Task OnRunStarting(ICommand input)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Marks the point using the controller's own Status as the enabled flag. Unlike
        /// SimularEletronica, it sends even when that status is false.
        /// </summary>
        private async Task TaskComandoMarcarPonto()
        {
            // Registra o ponto em que o Skidder será localizado posicionado
            if (ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador != null)
            {
                statusSensorDigitalDePosicao.EstaHabilitado = ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.StatusControlador.Status;
                statusSensorDigitalDePosicao.Posicao = ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.StatusControlador.Posicao;
                statusSensorDigitalDePosicao.Velocidade = ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.StatusControlador.Velocidade;
                // The timestamp comes from the platform's epoch clock at send time, not from the
                // controller status.
                statusSensorDigitalDePosicao.Data = Mathematics.Model.TimeDate.SolribexEpochDateTime.Now;

                // The message targets the simulated position sensor identity from the statically
                // imported factory and passes true as its second argument, the same as
                // SimularEletronica.
                var comando = new AlterarSensorDigitalDePosicaoManual(
                    ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.Identidade.IdentidadeDispositivo, true,
                    SensorDigitalDePosicaoSimulado.Posicao, statusSensorDigitalDePosicao);

                await bus.Send(comando).NoSync();
            }
        }

        /// <summary>
        /// Because it is async void, the raiser of CollectionChanged does not wait for the load and
        /// cannot observe its exceptions.
        /// </summary>
        private async void OnDispositivosTrabalhandoPorAplicacao_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Remove and Reset events carry no NewItems and stop here. Any event that does carry
            // new items reaches the load below, whatever its action.
            if (e.NewItems == null) return;

            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    break;
            }

            await LoadSavedPlanningInfo().WithSync();
        }

        /// <summary>
        /// Sends the simulated sensor state only while the controller reports an active status. The
        /// parameter decides whether the sensor is reported as enabled, so false still sends
        /// position and speed, only marked disabled.
        /// </summary>
        private async Task SimularEletronica(bool carregar)
        {
            // The null-conditional chain yields null when the controller or its status is missing,
            // and null is not equal to true, so nothing is sent in that case.
            if (ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador?.StatusControlador?.Status == true)
            {
                statusSensorDigitalDePosicao.EstaHabilitado = carregar;
                statusSensorDigitalDePosicao.Posicao = ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.StatusControlador.Posicao;
                statusSensorDigitalDePosicao.Velocidade = ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.StatusControlador.Velocidade;
                statusSensorDigitalDePosicao.Data = Mathematics.Model.TimeDate.SolribexEpochDateTime.Now;

                var comando = new AlterarSensorDigitalDePosicaoManual(
                    ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.Identidade.IdentidadeDispositivo, true,
                    SensorDigitalDePosicaoSimulado.Posicao, statusSensorDigitalDePosicao);

                await bus.Send(comando).NoSync();
            }
        }

        private void OnDispositivosTrabalhandoPorAplicacao_ColecaoMudada(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Events without new items, such as Remove and Reset, leave the handler before the
            // switch.
            if (e.NewItems == null) return;
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    // Each new item is cast to DispositivoTrabalhandoPorAplicacao as it is
                    // enumerated, so an item of another type throws InvalidCastException here.
                    foreach (DispositivoTrabalhandoPorAplicacao novoItem in e.NewItems)
                    {
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    break;
            }
        }
    }
}
