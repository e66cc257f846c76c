/*
 * Backs a harvester navigation screen by keeping the manual harvester application model, a
 * drawable shape map and one loaded planning polygon set, and by talking to the controller through
 * the bus. SavingShape serializes the map and writes it into the work-per-application record that
 * the controller's work session points to, while LoadSavedPlanningInfo reads that record back and
 * fetches its polygons for display. Two UI commands copy the controller's position and speed into
 * a single shared simulated position-sensor status and send it. Every operation starts from
 * ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador and does nothing when
 * that controller is null.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Solribex.Dominio.Mensagens;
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
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Mathematics.Model.GeoMapping;
using Solribex.Mathematics.Model.TimeDate;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
using Solribex.Presentation.View.UseCase;
using Solribex.Presentation.View;
using static Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester.ModeloApresentacaoNavegacaoHarvester;


namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester;

public class ModeloApresentacaoNavegacaoHarvester
      : PresentationModelBase<System.Windows.Input.ICommand, Void>
{
   /// <summary>
   /// Created once in the constructor and filled by both command handlers before each send, so its
   /// fields always hold whatever the most recent command wrote.
   /// </summary>
   private StatusSensorDigitalDePosicao statusSensorDigitalDePosicao;

   private ModeloAplicacaoControladorColheitaFlorestalHarvesterManual modeloAplicacaoHarvesterManual;

   /// <summary>
   /// Every method below reads .Controlador from this model without a null check on the model
   /// itself, so it must be non-null before any of them runs.
   /// </summary>
   public ModeloAplicacaoControladorColheitaFlorestalHarvesterManual ModeloAplicacaoControladorColheitaFlorestalHarvesterManual
   {
      get => modeloAplicacaoHarvesterManual;
      set
      {
         if (object.Equals(modeloAplicacaoHarvesterManual, value)) return;
         modeloAplicacaoHarvesterManual = value;
         OnPropertyChanged(nameof(ModeloAplicacaoControladorColheitaFlorestalHarvesterManual));
      }
   }

   private System.Windows.Input.ICommand comandoSimularEletronica;
   /// <summary>
   /// The command's parameter goes through Convert.ToBoolean with the invariant culture and then
   /// becomes the simulated sensor's enabled flag.
   /// </summary>
   public System.Windows.Input.ICommand ComandoSimularEletronica
   {
      get => comandoSimularEletronica;
      private set
      {
         if (object.Equals(comandoSimularEletronica, value)) return;
         comandoSimularEletronica = value;
         OnPropertyChanged(nameof(ComandoSimularEletronica));
      }
   }

   private System.Windows.Input.ICommand comandoMarcarPonto;
   /// <summary>
   /// This command ignores its parameter and takes the enabled flag from the controller's own
   /// status.
   /// </summary>
   public System.Windows.Input.ICommand ComandoMarcarPonto
   {
      get => comandoMarcarPonto;
      private set
      {
         if (object.Equals(comandoMarcarPonto, value)) return;
         comandoMarcarPonto = value;
         OnPropertyChanged(nameof(ComandoMarcarPonto));
      }
   }

   private ShapeMap shapeMap;
   /// <summary>
   /// SavingShape serializes the polygons from this map, and when it is null no save is sent.
   /// </summary>
   public ShapeMap ShapeMap
   {
      get => shapeMap;
      set
      {
         if (object.Equals(shapeMap, value)) return;
         shapeMap = value;
         OnPropertyChanged(nameof(ShapeMap));
      }
   }

   /// <summary>
   /// LoadSavedPlanningInfo clears this list after a successful record read and then adds at most
   /// one entry, so the view shows either nothing or the single loaded polygon set.
   /// </summary>
   public ObservableCollection<InformacaoShapePoligono> ImportedPonto { get; } = [];

   private InformacaoShapePoligono shapePonto;
   /// <summary>
   /// While this is non-null, LoadSavedPlanningInfo returns at once, so the saved planning is
   /// fetched only once until this is set back to null.
   /// </summary>
   public InformacaoShapePoligono InformacaoShapePonto
   {
      get => shapePonto;
      set
      {
         if (object.Equals(shapePonto, value)) return;
         shapePonto = value;
         OnPropertyChanged(nameof(InformacaoShapePonto));
      }
   }

   public MonitorDispositivos MonitorDispositivos { get; }

   /// <summary>
   /// Runs in three awaited steps: serialize the map for the controller's device, get or create the
   /// record named by the session, then send a rebuilt copy of it. If a step fails, the method
   /// stops quietly and sends nothing further.
   /// </summary>
   public async Task SavingShape()
   {
      if (ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador == null || ShapeMap == null)
         return;

      // The null-forgiving operator below only silences the compiler warning and adds no runtime
      // check.
      var listOfPolygons = ShapeMap.ToInformacaoShapePoligono();

      var consulta = new ObterInformacaoSerializada<InformacaoShapePoligono>(ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.Identidade.IdentidadeDispositivo, listOfPolygons!);
      var resultado = await Bus.Send(consulta).WithSync();

      // Only a successful serialization goes on, and the warnings are thrown away.
      if (resultado.TryGetValue(out InformacaoSerializada informacaoSerializada, out AvisosTrabalho _))
      {
         // Uses ObterOuInicializar, so saving creates the record when it is missing, whereas
         // loading uses Obter and stops instead.
         var consultaTrabalhoPorAplicacao = await RepositorioTrabalhoPorAplicacao.ObterOuInicializar<MetasSensorColheitaFlorestal, MetasAlarmeColheitaFlorestal, MetasIndicadorColheitaFlorestal>(Bus, ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.IdentidadeTrabalhoPorAplicacaoApontado).WithSync();
         if (!consultaTrabalhoPorAplicacao.TryGetValue(out var trabalhoPorAplicacao, out var avisosTrabalhoPorAplicacao))
         {
            return;
         }

         // Builds a new record rather than changing the stored one: identity and execution info
         // are cloned, and dates, goals and summaries carry over. Only the client identity, taken
         // from the device session configuration, and the serialized map differ from what was
         // read.
         trabalhoPorAplicacao = new TrabalhoPorAplicacao<MetasSensorColheitaFlorestal, MetasAlarmeColheitaFlorestal, MetasIndicadorColheitaFlorestal>(trabalhoPorAplicacao.Identidade.Clone(),
                                                            ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.SessaoDoDispositivo.Configuracao.IdentidadeCliente,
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

         // The target device comes from the cloned identity of the rebuilt record, so the change
         // goes to the same device the record was read from.
         await Bus.Send(new AlterarTrabalhoPorAplicacao(trabalhoPorAplicacao.Identidade.IdentidadeTrabalho.IdentidadeDispositivo,
                                                        trabalhoPorAplicacao.CriarTrabalhoPorAplicacao())).WithSync();
      }
   }

   /// <summary>
   /// Runs in this order: read the record, send ObterInformacaoTrabalho for its planning info, then
   /// store and show the resulting polygons.
   /// </summary>
   public async Task LoadSavedPlanningInfo()
   {
      if (ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador == null)
         return;

      if(InformacaoShapePonto is not null)
      {
         return;
      }

      var consultaTrabalhoPorAplicacao = await RepositorioTrabalhoPorAplicacao.Obter<MetasSensorColheitaFlorestal, MetasAlarmeColheitaFlorestal, MetasIndicadorColheitaFlorestal>(Bus, ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.IdentidadeTrabalhoPorAplicacaoApontado).WithSync();
      // A missing or failed record ends the method before ImportedPonto is touched, so any earlier
      // list contents stay as they were.
      if (!consultaTrabalhoPorAplicacao.TryGetValue(out var trabalhoPorAplicacao, out var avisosTrabalhoPorAplicacao))
      {
         return;
      }

      var consultaTrabalho = new ObterInformacaoTrabalho<InformacaoShapePoligono>(ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.Identidade.IdentidadeDispositivo, 
                                                                                  trabalhoPorAplicacao.InformacaoPlanejamento);
      var resultadoTrabalho = await Bus.Send(consultaTrabalho).WithSync();
      // InformacaoShapePonto was null on entry, so a failed fetch leaves it null and ImportedPonto
      // ends up empty after the clear below.
      if (resultadoTrabalho.TryGetValue(out InformacaoShapePoligono informacaoShapePonto, out AvisosTrabalho _))
      {
         InformacaoShapePonto = informacaoShapePonto;

         if(InformacaoShapePonto is not  null)
         {
            InformacaoShapePonto.Visivel = true;
         }   
      }

      ImportedPonto.Clear();
      // A polygon set with zero polygons is still kept in InformacaoShapePonto but is left out of
      // the list. For example, a fetch that returns 0 polygons sets InformacaoShapePonto and marks
      // it visible while ImportedPonto stays empty, and a later call then returns at the early
      // check.
      if (InformacaoShapePonto is not null && InformacaoShapePonto.Poligonos.Count != 0)
      {
         InformacaoShapePonto.Visivel = true;
         ImportedPonto.Add(InformacaoShapePonto);
      }
   }

   /// <summary>
   /// Copies the controller's Status, Posicao and Velocidade plus the current time into the shared
   /// status. It sends that status to the first simulated position sensor for each electronic part
   /// and does nothing when there is no controller.
   /// </summary>
   private async Task TaskComandoMarcarPonto()
   {
      if (ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador is not null)
      {
         statusSensorDigitalDePosicao.EstaHabilitado = ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.StatusControlador.Status;
         statusSensorDigitalDePosicao.Posicao = ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.StatusControlador.Posicao;
         statusSensorDigitalDePosicao.Velocidade = ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.StatusControlador.Velocidade;
         statusSensorDigitalDePosicao.Data = SolribexEpochDateTime.Now;

         AlterarSensorDigitalDePosicaoManual comando = new(ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.Identidade.IdentidadeDispositivo, true, FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.PrimeiroSimuladoPorPecaEletronica, statusSensorDigitalDePosicao);
         // This send uses NoSync, unlike the WithSync used by the queries in the methods above.
         await Bus.Send(comando).NoSync();
      }
   }

   private async Task SimularEletronica(bool carregar)
   {
      // The pattern is true only when the controller and its status exist and Status is true, so
      // an absent or stopped controller makes the command do nothing.
      if (ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador?.StatusControlador?.Status is true)
      {
         // Unlike the mark-point command, the enabled flag comes from the parameter. For example,
         // a parameter of "False" converts to false, so the sensor is sent as disabled with the
         // current position and speed.
         statusSensorDigitalDePosicao.EstaHabilitado = carregar;
         statusSensorDigitalDePosicao.Posicao = ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.StatusControlador.Posicao;
         statusSensorDigitalDePosicao.Velocidade = ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.StatusControlador.Velocidade;
         statusSensorDigitalDePosicao.Data = SolribexEpochDateTime.Now;

         AlterarSensorDigitalDePosicaoManual comando = new(ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.Identidade.IdentidadeDispositivo, true, FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.PrimeiroSimuladoPorPecaEletronica, statusSensorDigitalDePosicao);
         await Bus.Send(comando).NoSync();
      }
   }

   public ModeloApresentacaoNavegacaoHarvester(Bus bus, MonitorDispositivos monitorDispositivos, ModeloAplicacaoControladorColheitaFlorestalHarvesterManual modeloAplicacaoControladorColheitaFlorestalHarvesterManual)
   {
      // Bus is assigned before the commands are created, because both command handlers send
      // through it.
      Bus = bus;
      ModeloAplicacaoControladorColheitaFlorestalHarvesterManual = modeloAplicacaoControladorColheitaFlorestalHarvesterManual;

      ComandoMarcarPonto = new SynchronizedCommand(TaskComandoMarcarPonto, SynchronizationBehavior.SyncContext, true);
      // Wrapped as Func<object, Task> so the raw command parameter arrives as an object.
      // Convert.ToBoolean turns null into false, accepts "True" or "False" in any letter case, and
      // throws FormatException for other strings.
      ComandoSimularEletronica = new SynchronizedCommand(new Func<object, Task>(async carregar => await SimularEletronica(Convert.ToBoolean(carregar, CultureInfo.InvariantCulture)).NoSync()), SynchronizationBehavior.SyncContext, true);

      //Status Sensor Digital de Posicao
      statusSensorDigitalDePosicao = new();

      MonitorDispositivos = monitorDispositivos;
      // Attaches this view model to the monitor's collection of devices working per application,
      // and the handler below runs on each change to that collection.
      MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged += OnDispositivosTrabalhandoPorAplicacao_ColecaoMudada;
   }

   /// <summary>
   /// Single channel for every query and command in this class, and it is set only by the
   /// constructor.
   /// </summary>
   public Bus Bus { get; }

   /// <summary>
   /// The run lifecycle hooks complete immediately, so saving and loading happen only through
   /// SavingShape and LoadSavedPlanningInfo.
   /// </summary>
   protected override Task OnRunFinishing()
   {
      return Task.CompletedTask;
   }

   protected override Task OnRunStarting(System.Windows.Input.ICommand input)
   {
      return Task.CompletedTask;
   }

   private void OnDispositivosTrabalhandoPorAplicacao_ColecaoMudada(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
   {
      // Remove and Reset notifications carry no NewItems, so they return here before reaching the
      // switch.
      if (e.NewItems == null) return;
      switch (e.Action)
      {
         case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
         case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
            {
               foreach (DispositivoTrabalhandoPorAplicacao addedItem in e.NewItems)
               {

               }

               break;
            }
         case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
            break;
         case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
            break;
         case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
            break;
      }
   }
}
