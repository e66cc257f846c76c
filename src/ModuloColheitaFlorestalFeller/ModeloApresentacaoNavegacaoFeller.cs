/*
 * Keeps polygon shape data for the controller's TrabalhoPorAplicacao record and sends manual
 * position-sensor readings, all through a message bus. SavingShape turns the current ShapeMap into
 * polygon info, has the bus serialize it, then fetches or initializes the pointed
 * TrabalhoPorAplicacao and sends a rebuilt copy carrying that serialized info.
 * LoadSavedPlanningInfo reads the record's planning info back into InformacaoShapePonto and
 * mirrors it into ImportedPonto for binding. Both commands fill one shared
 * statusSensorDigitalDePosicao from the controller's current status and send it as an
 * AlterarSensorDigitalDePosicaoManual command. The bus-facing methods do nothing when the
 * application model has no Controlador.
 */
using System;
using Solribex.Maquina.Controladores.Mensagens;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Mathematics.Model.GeoMapping;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.Indicadores;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao;
using Solribex.Presentation.View;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TrabalhosPorAplicacao;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalFeller
{
    public class ModeloApresentacaoNavegacaoFeller : Solribex.Presentation.View.UseCase.PresentationModelBase<ICommand, Solribex.Void>
    {
        /// <summary>
        /// Every query and command in this class goes through this bus, and results are unwrapped
        /// with TryGetValue, so a failed result ends the method quietly instead of throwing.
        /// </summary>
        private readonly Solribex.Framework.Aplicacao.Messaging.Bus bus;


        /// <summary>
        /// Each time LoadSavedPlanningInfo gets past its early returns, it clears this collection
        /// and then adds at most one item, so that method always leaves it holding zero or one
        /// entry.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.InformacaoShapePoligono> ImportedPonto { get; } = new ObservableCollection<InformacaoShapePoligono>();

        /// <summary>
        /// One instance is shared by both sensor commands. Each send overwrites all four fields
        /// before the object is passed to the command, so values from an earlier call are never
        /// sent again.
        /// </summary>
        private Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados.StatusSensorDigitalDePosicao statusSensorDigitalDePosicao;
        public ModeloApresentacaoNavegacaoFeller(Bus bus, MonitorDispositivos monitorDispositivos, ModeloAplicacaoControladorColheitaFlorestalFellerManual modeloAplicacaoControladorColheitaFlorestalFellerManual)
        {
            this.bus = bus;
            ModeloAplicacaoControladorColheitaFlorestalFellerManual = modeloAplicacaoControladorColheitaFlorestalFellerManual;
            ComandoMarcarPonto = new Solribex.Presentation.View.SynchronizedCommand(TaskComandoMarcarPonto);
            // The command parameter goes through Convert.ToBoolean with the invariant culture. A
            // boxed bool or the string "true" in any letter case works, a null parameter gives
            // false, and any other string throws FormatException.
            ComandoSimularEletronica = new Solribex.Presentation.View.SynchronizedCommand(async carregar => await SimularEletronica(Convert.ToBoolean(carregar, System.Globalization.CultureInfo.InvariantCulture)).NoSync());
            statusSensorDigitalDePosicao = new StatusSensorDigitalDePosicao();


            MonitorDispositivos = monitorDispositivos;
            // Subscribes so that changes to the monitor's device collection reach
            // OnDispositivosTrabalhandoPorAplicacao_ColecaoMudada.
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged += OnDispositivosTrabalhandoPorAplicacao_ColecaoMudada;
        }

        public Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao.MonitorDispositivos MonitorDispositivos { get; }

        private Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal.ModeloAplicacaoControladorColheitaFlorestalFellerManual modeloAplicacaoControladorColheitaFlorestalFellerManual;
        public Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal.ModeloAplicacaoControladorColheitaFlorestalFellerManual ModeloAplicacaoControladorColheitaFlorestalFellerManual
        {
            get => modeloAplicacaoControladorColheitaFlorestalFellerManual;
            set
            {
                // The Equals check skips PropertyChanged when the same value is assigned again.
                // The other property setters in this class follow the same pattern.
                if (Equals(modeloAplicacaoControladorColheitaFlorestalFellerManual, value)) return;
                modeloAplicacaoControladorColheitaFlorestalFellerManual = value;
                OnPropertyChanged(nameof(ModeloAplicacaoControladorColheitaFlorestalFellerManual));
            }
        }


        private System.Windows.Input.ICommand comandoSimularEletronica;
        public System.Windows.Input.ICommand ComandoSimularEletronica
        {
            get => comandoSimularEletronica;
            // The setter is private, so the constructor's assignment is the only one.
            private set
            {
                if (Equals(comandoSimularEletronica, value)) return;
                comandoSimularEletronica = value;
                OnPropertyChanged(nameof(ComandoSimularEletronica));
            }
        }


        private System.Windows.Input.ICommand comandoMarcarPonto;
        public System.Windows.Input.ICommand ComandoMarcarPonto
        {
            get => comandoMarcarPonto;
            private set
            {
                if (Equals(comandoMarcarPonto, value)) return;
                comandoMarcarPonto = value;
                OnPropertyChanged(nameof(ComandoMarcarPonto));
            }
        }

        private Solribex.Mathematics.Model.GeoMapping.ShapeMap shapeMap;
        public Solribex.Mathematics.Model.GeoMapping.ShapeMap ShapeMap
        {
            get => shapeMap;
            set
            {
                if (Equals(shapeMap, value)) return;
                shapeMap = value;
                OnPropertyChanged(nameof(ShapeMap));
            }
        }

        private Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.InformacaoShapePoligono informacaoShapePonto;
        public Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.InformacaoShapePoligono InformacaoShapePonto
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
        /// Needs a Controlador and a ShapeMap, and returns without doing anything if either is
        /// null. The TrabalhoPorAplicacao is changed only after serialization and the record lookup
        /// both succeed.
        /// </summary>
        public async Task SavingShape()
        {
            if (ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador == null) return;
            if (ShapeMap == null) return;

            var listOfPolygons = ShapeMap.ToInformacaoShapePoligono();

            var consulta = new ObterInformacaoSerializada<InformacaoShapePoligono>(ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.Identidade.IdentidadeDispositivo, listOfPolygons);
            var resultado = await bus.Send(consulta);
            // If serialization fails, the method ends here without changing anything and without
            // surfacing an error.
            if (resultado.TryGetValue(out var informacaoSerializada, out var _))
            {
                // Uses ObterOuInicializar, while LoadSavedPlanningInfo uses Obter, so saving can
                // create the record that loading only reads.
                var consultaTrabalhoPorAplicacao = await RepositorioTrabalhoPorAplicacao.ObterOuInicializar<MetasSensorColheitaFlorestal, MetasAlarmeColheitaFlorestal, MetasIndicadorColheitaFlorestal>(bus, ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.IdentidadeTrabalhoPorAplicacaoApontado);
                if (!consultaTrabalhoPorAplicacao.TryGetValue(out var trabalhoPorAplicacao, out var avisosTrabalhoPorAplicacao))
                {
                    return;
                }
                // Rebuilds the record instead of editing it. Identidade and InformacaoExecucao are
                // cloned, IdentidadeCliente is taken from the device session, and the serialized
                // shape goes in the planning position. Dates, metas and resumos pass through
                // unchanged.
                trabalhoPorAplicacao = new TrabalhoPorAplicacao<MetasSensorColheitaFlorestal, MetasAlarmeColheitaFlorestal, MetasIndicadorColheitaFlorestal>(trabalhoPorAplicacao.Identidade.Clone(), ModeloAplicacaoControladorColheitaFlorestalFellerManual.SessaoDoDispositivo.Configuracao.IdentidadeCliente, informacaoSerializada, trabalhoPorAplicacao.InformacaoExecucao.Clone(), trabalhoPorAplicacao.DataInicio, trabalhoPorAplicacao.DataFim, trabalhoPorAplicacao.MetaSensor, trabalhoPorAplicacao.MetaAlarme, trabalhoPorAplicacao.MetaIndicador, trabalhoPorAplicacao.ResumoSensor, trabalhoPorAplicacao.ResumoAlarme, trabalhoPorAplicacao.ResumoIndicador);
                // The device identity for the alter command is read from the rebuilt record's
                // identity, not from the controller.
                await bus.Send(new AlterarTrabalhoPorAplicacao(trabalhoPorAplicacao.Identidade.IdentidadeTrabalho.IdentidadeDispositivo, trabalhoPorAplicacao.CriarTrabalhoPorAplicacao()));
            }
        }

        /// <summary>
        /// Loads only once. While InformacaoShapePonto is non-null, later calls return at once, so
        /// a reload requires setting it to null first.
        /// </summary>
        public async Task LoadSavedPlanningInfo()
        {
            if (ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador == null) return;

            if (InformacaoShapePonto != null)
            {
                return;
            }

            // Uses the same device and pointed TrabalhoPorAplicacao identity as SavingShape, so a
            // load reads back what a save wrote for that session.
            var consultaTrabalhoPorAplicacao = await RepositorioTrabalhoPorAplicacao.Obter<MetasSensorColheitaFlorestal, MetasAlarmeColheitaFlorestal, MetasIndicadorColheitaFlorestal>(bus, ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.IdentidadeTrabalhoPorAplicacaoApontado);
            if (!consultaTrabalhoPorAplicacao.TryGetValue(out var trabalhoPorAplicacao, out var avisosTrabalhoPorAplicacao))
            {
                return;
            }

            // Asks the bus to turn the record's InformacaoPlanejamento back into an
            // InformacaoShapePoligono.
            var consultaTrabalho = new ObterInformacaoTrabalho<InformacaoShapePoligono>(ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.Identidade.IdentidadeDispositivo, trabalhoPorAplicacao.InformacaoPlanejamento);
            // Awaited with WithSync, unlike the NoSync sends elsewhere in this class, before the
            // lines below assign a bound property and change ImportedPonto.
            var resultadoTrabalho = await bus.Send(consultaTrabalho).WithSync();

            if (resultadoTrabalho.TryGetValue(out var informacaoShapePonto, out _))
            {
                InformacaoShapePonto = informacaoShapePonto;

                // A successful query may still carry a null value, so Visivel is set only after
                // this check.
                if (InformacaoShapePonto != null)
                {
                    InformacaoShapePonto.Visivel = true;
                }
            }
            // Also reached when the query fails. In that case InformacaoShapePonto is still null,
            // so ImportedPonto ends up empty.
            ImportedPonto.Clear();

            // A loaded shape with zero polygons is kept in InformacaoShapePonto, which blocks
            // later loads, but it is left out of ImportedPonto. For example, Poligonos.Count of 0
            // gives an empty ImportedPonto, while 3 gives one entry.
            if (InformacaoShapePonto != null && InformacaoShapePonto.Poligonos.Count > 0)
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
        /// The input command is ignored and nothing is prepared before a run.
        /// </summary>
        protected override Task OnRunStarting(ICommand input)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs whenever a Controlador exists. EstaHabilitado copies the controller's Status,
        /// whereas SimularEletronica takes it from the command parameter.
        /// </summary>
        async Task TaskComandoMarcarPonto()
        {
            if (ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador != null)
            {
                statusSensorDigitalDePosicao.EstaHabilitado = ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.StatusControlador.Status;
                statusSensorDigitalDePosicao.Posicao = ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.StatusControlador.Posicao;
                statusSensorDigitalDePosicao.Velocidade = ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.StatusControlador.Velocidade;
                // The reading is stamped with the current time, so each send carries a fresh
                // timestamp even when position and speed are unchanged.
                statusSensorDigitalDePosicao.Data = Mathematics.Model.TimeDate.SolribexEpochDateTime.Now;

                // Sends the same command shape as SimularEletronica, with the same target line and
                // flag, and differs only in the status contents.
                var comando = new Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao.AlterarSensorDigitalDePosicaoManual(ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.Identidade.IdentidadeDispositivo, true, Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.LinhaPosicao1, statusSensorDigitalDePosicao);
                await bus.Send(comando).NoSync();
            }
        }

        /// <summary>
        /// Sends only when Status is exactly true. A null Controlador or StatusControlador makes
        /// the comparison null == true, which is false, so nothing is sent.
        /// </summary>
        private async Task SimularEletronica(bool carregar)
        {

            if (ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador?.StatusControlador?.Status == true)
            {
                // The controller's Status has to be true to reach this point, but the reported
                // enabled flag comes from carregar. For example, carregar false sends a disabled
                // reading while the controller is active.
                statusSensorDigitalDePosicao.EstaHabilitado = carregar;
                statusSensorDigitalDePosicao.Posicao = ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.StatusControlador.Posicao;
                statusSensorDigitalDePosicao.Velocidade = ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.StatusControlador.Velocidade;
                statusSensorDigitalDePosicao.Data = Mathematics.Model.TimeDate.SolribexEpochDateTime.Now;

                var comando = new Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao.AlterarSensorDigitalDePosicaoManual(ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.Identidade.IdentidadeDispositivo, true, Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.LinhaPosicao1, statusSensorDigitalDePosicao);
                await bus.Send(comando).NoSync();
            }
        }
        private void OnDispositivosTrabalhandoPorAplicacao_ColecaoMudada(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null) return;
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    foreach (DispositivoTrabalhandoPorAplicacao item in e.NewItems)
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
