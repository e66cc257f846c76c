/*
 * Backs the forwarder navigation screen: it keeps the shape map and the loaded polygon info, and
 * it sends manual position sensor commands over the bus. SavingShape serializes ShapeMap and
 * stores it as the planning info of the controller's pointed work-per-application record.
 * LoadSavedPlanningInfo reads that planning info back into InformacaoShapePonto and ImportedPonto.
 * Every bus operation depends on the manual controller application model's Controlador, and each
 * one returns without effect when it is null. Both command handlers overwrite the fields of one
 * shared StatusSensorDigitalDePosicao instance before each send.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;

using Solribex;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Infraestrutura.Dependency;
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
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
using Solribex.Mathematics.Model.GeoMapping;
using Solribex.Mathematics.Model.TimeDate;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

using Void = Solribex.Void;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalForwarder
{
    /// <summary>
    /// Modelo de apresentação da navegação do forwarder
    /// </summary>
    public class ModeloApresentacaoNavegacaoForwarder : PresentationModelBase<ICommand,Void >
    {


        /// <summary>
        /// Single status object shared by TaskComandoMarcarPonto and SimularEletronica; each
        /// handler overwrites all four fields it sets and then passes this same instance into the
        /// command it sends.
        /// </summary>
        private StatusSensorDigitalDePosicao statusSensorDigitalDePosicao;
        /// <summary>
        /// Holds at most one item, because LoadSavedPlanningInfo clears it and adds
        /// InformacaoShapePonto only when that has at least one polygon.
        /// </summary>
        public ObservableCollection<InformacaoShapePoligono> ImportedPonto { get; } = new ObservableCollection<InformacaoShapePoligono>();

        /// <summary>
        /// Creates both commands and subscribes to changes in the collection of devices working per
        /// application held by the device monitor.
        /// </summary>
        public ModeloApresentacaoNavegacaoForwarder(Bus bus,MonitorDispositivos monitorDispositivos, ModeloAplicacaoControladorColheitaFlorestalForwarderManual modeloAplicacaoControladorColheitaFlorestalForwarderManual)
        {
            Bus = bus;
            ModeloAplicacaoControladorColheitaFlorestalForwarderManual = modeloAplicacaoControladorColheitaFlorestalForwarderManual;

            ComandoMarcarPonto = new SynchronizedCommand(TaskComandoMarcarPonto);
            // The command parameter goes through Convert.ToBoolean with the invariant culture:
            // true or the string "True" gives true, null gives false, and a string other than
            // "True" or "False" throws FormatException.
            ComandoSimularEletronica = new SynchronizedCommand(async carregar => await SimularEletronica(Convert.ToBoolean(carregar, CultureInfo.InvariantCulture)).NoSync());
            statusSensorDigitalDePosicao = new StatusSensorDigitalDePosicao();
            MonitorDispositivos = monitorDispositivos;
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged += OnDispositivosTrabalhandoPorAplicacao_ColecaoMudada;
        }

        public Bus Bus { get; }

        public MonitorDispositivos MonitorDispositivos { get; }

        
        private ModeloAplicacaoControladorColheitaFlorestalForwarderManual modeloAplicacaoControladorColheitaFlorestalForwarderManual;
        /// <summary>
        /// A propriedade.
        /// </summary>
        public ModeloAplicacaoControladorColheitaFlorestalForwarderManual ModeloAplicacaoControladorColheitaFlorestalForwarderManual
        {
            get => modeloAplicacaoControladorColheitaFlorestalForwarderManual;
            set
            {
                // Equal values are ignored, so bindings get PropertyChanged only on a real change;
                // the other properties below follow the same pattern.
                if (Equals(modeloAplicacaoControladorColheitaFlorestalForwarderManual, value)) return;
                modeloAplicacaoControladorColheitaFlorestalForwarderManual = value;
                OnPropertyChanged();
            }
        }
        
        private ICommand comandoSimularEletronica;
        /// <summary>
        /// A propriedade.
        /// </summary>
        public ICommand ComandoSimularEletronica
        {
            get => comandoSimularEletronica;
            // Private setter: the commands are assigned only in the constructor.
            private set
            {
                if (Equals(comandoSimularEletronica, value)) return;
                comandoSimularEletronica = value;
                OnPropertyChanged();
            }
        }
        
        private ICommand comandoMarcarPonto;
        /// <summary>
        /// A propriedade.
        /// </summary>
        public ICommand ComandoMarcarPonto
        {
            get => comandoMarcarPonto;
            private set
            {
                if (Equals(comandoMarcarPonto, value)) return;
                comandoMarcarPonto = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Source map that SavingShape serializes; while it is null, SavingShape does nothing.
        /// </summary>
        private ShapeMap shapeMap;
        /// <summary>
        /// A propriedade.
        /// </summary>
        public ShapeMap ShapeMap
        {
            get => shapeMap;
            set
            {
                if (Equals(shapeMap, value)) return;
                shapeMap = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Loaded planning polygons; once this is non-null, LoadSavedPlanningInfo returns early, so
        /// the load happens once until this is cleared.
        /// </summary>
        private InformacaoShapePoligono informacaoShapePonto;
        /// <summary>
        /// A propriedade.
        /// </summary>
        public InformacaoShapePoligono InformacaoShapePonto
        {
            get => informacaoShapePonto;
            set
            {
                if (Equals(informacaoShapePonto, value)) return;
                informacaoShapePonto = value;
                OnPropertyChanged();
            }
        }

       
        /// <summary>
        /// Runs three bus steps in order: serialize the map, fetch the work record, then send an
        /// alteration. A failure at any step stops silently, with no partial update sent.
        /// </summary>
        public async Task SavingShape()
        {
            if (ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador == null ||
                ShapeMap == null) return;
            // Converts the map's shapes into one polygon info object before serialization.
            InformacaoShapePoligono listOfPolygons = ShapeMapExtensions.ToInformacaoShapePoligono(ShapeMap);

            ObterInformacaoSerializada<InformacaoShapePoligono> consulta = new(ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador.Identidade.IdentidadeDispositivo, listOfPolygons);

            // Asks the bus to serialize the polygons for the controller's device; if the result
            // has no value, nothing is saved.
            var resultado = await Bus.Send(consulta).WithSync();
            if (resultado.TryGetValue(out InformacaoSerializada informacaoSerializada, out _))
            {
                // Uses ObterOuInicializar with the work-per-application identity pointed to by the
                // controller's current work session.
                var consultaTrabalhoPorAplicacao = await RepositorioTrabalhoPorAplicacao.ObterOuInicializar<MetasSensorColheitaFlorestal, MetasAlarmeColheitaFlorestal, MetasIndicadorColheitaFlorestal>(
                    Bus, ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.IdentidadeTrabalhoPorAplicacaoApontado)
                    .WithSync();

                // Warnings from a failed lookup are discarded and the save ends here.
                if (!consultaTrabalhoPorAplicacao.TryGetValue(out TrabalhoPorAplicacao<MetasSensorColheitaFlorestal, MetasAlarmeColheitaFlorestal, MetasIndicadorColheitaFlorestal> trabalhoPorAplicacao, out AvisosTrabalhoPorAplicacao avisosTrabalhoPorAplicacao)) { return; }
                // Rebuilds the record: identity and execution info are cloned, the client identity
                // comes from the device session configuration, and the planning info is replaced
                // by the newly serialized shape. Dates, metas and summaries are carried over
                // unchanged.
                trabalhoPorAplicacao =
                    new(
                        trabalhoPorAplicacao.Identidade.Clone(),
                        ModeloAplicacaoControladorColheitaFlorestalForwarderManual.SessaoDoDispositivo.Configuracao.IdentidadeCliente,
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

                // The alteration is addressed to the device identity inside the work identity; its
                // result is discarded.
                _ = await Bus.Send(new AlterarTrabalhoPorAplicacao(trabalhoPorAplicacao.Identidade.IdentidadeTrabalho.IdentidadeDispositivo, trabalhoPorAplicacao.CriarTrabalhoPorAplicacao())).WithSync();
            }
        }
        /// <summary>
        /// Loads the saved planning polygons of the pointed work record into InformacaoShapePonto
        /// and refreshes ImportedPonto.
        /// </summary>
        public async Task LoadSavedPlanningInfo()
        {
            if (ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador == null) return;
            // Already loaded: ImportedPonto is left as it is.
            if (InformacaoShapePonto != null)
            {
                return;
            }
            // Uses Obter rather than ObterOuInicializar, so the call does not go through the
            // initializing variant; a failed lookup returns before ImportedPonto is touched.
            var consultaTrabalhoPorAplicacao = await RepositorioTrabalhoPorAplicacao.Obter<MetasSensorColheitaFlorestal, MetasAlarmeColheitaFlorestal, MetasIndicadorColheitaFlorestal>(
                Bus, ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.IdentidadeTrabalhoPorAplicacaoApontado)
                .WithSync();

            if (!consultaTrabalhoPorAplicacao.TryGetValue(out TrabalhoPorAplicacao<MetasSensorColheitaFlorestal, MetasAlarmeColheitaFlorestal, MetasIndicadorColheitaFlorestal> trabalhoPorAplicacao, out AvisosTrabalhoPorAplicacao avisosTrabalhoPorAplicacao)) { return; }

            // Asks the bus to turn the stored planning info back into polygon info for the
            // controller's device.
            var consultaTrabalho = new ObterInformacaoTrabalho<InformacaoShapePoligono>(
                ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador.Identidade.IdentidadeDispositivo, trabalhoPorAplicacao.InformacaoPlanejamento);
            var resultadoTrabalho = await Bus.Send(consultaTrabalho).WithSync();
            if (resultadoTrabalho.TryGetValue(out InformacaoShapePoligono informacaoShapePonto, out _))
            {
                // Goes through the property setter so the view is notified; Visivel is set so the
                // loaded shape is shown.
                InformacaoShapePonto = informacaoShapePonto;
                if (InformacaoShapePonto != null)
                {
                    InformacaoShapePonto.Visivel = true;
                }
            }

            //Carrega a visualização no combo box do imported ponto
            ImportedPonto.Clear();
            // Example: if the deserialization fails and nothing was loaded before,
            // InformacaoShapePonto stays null and ImportedPonto ends empty. If it returns 3
            // polygons, ImportedPonto ends with that single entry.
            if (InformacaoShapePonto != null && InformacaoShapePonto.Poligonos.Count != 0)
            {
                InformacaoShapePonto.Visivel = true;
                ImportedPonto.Add(InformacaoShapePonto);
            }
        }
        /// <summary>
        /// No cleanup is done when a run finishes.
        /// </summary>
        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The run input is not used; starting needs no preparation.
        /// </summary>
        protected override Task OnRunStarting(ICommand input)
        {
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Sends a manual position sensor update that copies the controller's current status,
        /// position and speed, stamped with the current time, for the simulated position sensor
        /// component.
        /// </summary>
        private async Task TaskComandoMarcarPonto()
        {
            
            // Without a controller there is no status to copy or device to address, so nothing is
            // sent.
            if (ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador != null)
            {
                // EstaHabilitado mirrors the controller status here, unlike SimularEletronica,
                // which takes it from the command parameter.
                statusSensorDigitalDePosicao.EstaHabilitado = ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador.StatusControlador.Status;
                statusSensorDigitalDePosicao.Posicao = ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador.StatusControlador.Posicao;
                statusSensorDigitalDePosicao.Velocidade = ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador.StatusControlador.Velocidade;
                statusSensorDigitalDePosicao.Data = SolribexEpochDateTime.Now;

                var comando = new AlterarSensorDigitalDePosicaoManual(ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador.Identidade.IdentidadeDispositivo,
                    true, 
                    FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.PosicaoSimulado,
                    statusSensorDigitalDePosicao);
                await Bus.Send(comando).NoSync();
            }
        }
        /// <summary>
        /// Sends the same kind of sensor command as TaskComandoMarcarPonto, but with EstaHabilitado
        /// taken from carregar.
        /// </summary>
        private async Task SimularEletronica(bool carregar)
        {
            // The null-conditional chain yields null when Controlador or StatusControlador is
            // null, and the comparison with true then fails. Sending therefore happens only when
            // the status is exactly true.
            if (ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador?.StatusControlador?.Status == true)
            {
                // Example: with the controller status true and carregar false, the command is sent
                // with the sensor marked as disabled.
                statusSensorDigitalDePosicao.EstaHabilitado = carregar;
                statusSensorDigitalDePosicao.Posicao = ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador.StatusControlador.Posicao;
                statusSensorDigitalDePosicao.Velocidade = ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador.StatusControlador.Velocidade;
                statusSensorDigitalDePosicao.Data = SolribexEpochDateTime.Now;

                var comando = new AlterarSensorDigitalDePosicaoManual(ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador.Identidade.IdentidadeDispositivo,
                    true,
                    FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.PosicaoSimulado,
                    statusSensorDigitalDePosicao);
                await Bus.Send(comando).NoSync();
            }
        }

        /// <summary>
        /// Handles change notifications from the monitor's collection of devices working per
        /// application.
        /// </summary>
        private void OnDispositivosTrabalhandoPorAplicacao_ColecaoMudada(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Remove and Reset notifications from an ObservableCollection carry no NewItems, so
            // they end here.
            if (e.NewItems == null) return;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    foreach (DispositivoTrabalhandoPorAplicacao item in e.NewItems)
                    {
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
            }
        }
    }
}
