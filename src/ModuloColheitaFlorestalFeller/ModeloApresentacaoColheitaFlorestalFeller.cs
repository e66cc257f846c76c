/*
 * Ties the forest-harvesting feller screen's run lifecycle to position-sensor selection, building
 * on the manual feller configuration screen model it extends. Run start keeps the incoming device
 * session, starts choosing a sensor type without waiting for it, and runs the initialize command.
 * Run finish first waits for the base finish and then releases the sensor selection the same way.
 * Both paths look up the application device for the controller model's session and use the antenna
 * type stored in its parameters, falling back to the default type when the device or antenna is
 * missing.
 */
using System.Threading;
using System.Threading.Tasks;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.DispositivoAplicativos;
using Solribex.Maquina.Controladores.Colheita.ModeloApresentacao.Aplicativos.InicializacaoDados;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalFeller
{
    public class ModeloApresentacaoColheitaFlorestalFeller : ModeloApresentacaoConfiguracaoColheitaFlorestalFellerManual
    {
        /// <summary>
        /// Does the sensor-type selection for both run start (third argument true) and run finish
        /// (third argument false).
        /// </summary>
        private readonly SelecaoTipoSensorPosicao selecaoTipoSensorPosicao;
        /// <summary>
        /// Fallback sensor type used when no usable antenna type is stored; nothing here reassigns
        /// it.
        /// </summary>
        private TipoSensorPosicao tipoSensor = TipoSensorPosicao.XsensMti630;
        /// <summary>
        /// Null until a run starts, and both sensor methods return early while it is null.
        /// </summary>
        private SessaoDoDispositivo sessaoDoDispositivo;
        /// <summary>
        /// Pairs start and finish so a finish only undoes a selection that completed, and a
        /// repeated start does not select again.
        /// </summary>
        private bool sensorPosicaoInicializado;

        /// <summary>
        ///     Inicializa com os dados iniciais.
        /// </summary>
        /// <param name="bus">Barramento de comandos.</param>
        /// <param name="messageDialog">Manipulador de mensagens para usuário.</param>
        /// <param name="synchronizatonContext">Contexto de execução da aplicação de interface.</param>
        /// <param name="navigationController">Navegador da aplicação.</param>
        /// <param name="selecaoTipoSensorPosicao">Selecionador de tipo de sensor de posição.</param>
        public ModeloApresentacaoColheitaFlorestalFeller(Bus bus,
            MessageDialog messageDialog,
            SynchronizationContext synchronizatonContext,
            NavigationController navigationController,
            SelecaoTipoSensorPosicao selecaoTipoSensorPosicao,
            ModeloAplicacaoControladorColheitaFlorestalFellerManual modeloAplicacaoControladorColheitaFlorestalFellerManual,
            Factory<PresenterBase<ModeloApresentacaoNavegacaoFeller, System.Windows.Input.ICommand, Void>> fabricaTelaNavegacaoFeller,
            MonitorDispositivos monitorDispositivos)
            : base(bus, messageDialog, synchronizatonContext, navigationController, modeloAplicacaoControladorColheitaFlorestalFellerManual, fabricaTelaNavegacaoFeller, monitorDispositivos)
        {
            this.selecaoTipoSensorPosicao = selecaoTipoSensorPosicao;
        }

        public TipoSensorPosicao TipoSensorPosicao => tipoSensor;

        protected override Task OnRunStarting(SessaoDoDispositivo input)
        {
            // The base start stores the session and opens the navigation screen before it first
            // waits; its task, which ends when that screen has closed, is the run start's own.
            Task inicio = base.OnRunStarting(input);
            sessaoDoDispositivo = input;
            // Fire-and-forget: the method is async void, so the initialize command below can run
            // before the sensor selection has finished.
            InitializeSensorPosicao();
            this.ComandoInicializar.Execute(null);
            return inicio;
        }

        protected override async Task OnRunFinishing()
        {
            await base.OnRunFinishing().WithSync();
            // Not awaited, so the finishing task completes before the sensor release does.
            FinalizeSensorPosicao();
        }

        private async void InitializeSensorPosicao()
        {
            if (sessaoDoDispositivo == null || sensorPosicaoInicializado)
                return;

            var disp = await TaskObterDispositivoAplicativo().WithSync();

            // A missing device, or an antenna of null or Nenhum, falls back to selecting by the
            // session's device identity with the default type, e.g. XsensMti630.
            if (disp == null || (disp.Parametros.TipoAntena is null or TipoSensorPosicao.Nenhum))
                await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(sessaoDoDispositivo.Identidade.IdentidadeDispositivo, TipoSensorPosicao, true, true).WithSync();
            else
                await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(disp, disp.Parametros.TipoAntena!.Value != TipoSensorPosicao.Nenhum ? disp.Parametros.TipoAntena.Value : tipoSensor, true, true).WithSync();

            // Set only after the selection call has completed; if that call throws, the flag stays
            // false.
            sensorPosicaoInicializado = true;
        }

        private async void FinalizeSensorPosicao()
        {
            if (sessaoDoDispositivo == null || !sensorPosicaoInicializado)
                return;

            var disp = await TaskObterDispositivoAplicativo().WithSync();
            if (disp == null)
                await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(sessaoDoDispositivo.Identidade.IdentidadeDispositivo, TipoSensorPosicao, false, true).WithSync();
            else
                await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(disp, disp.Parametros.TipoAntena is null or TipoSensorPosicao.Nenhum ? tipoSensor : disp.Parametros.TipoAntena.Value, false, true).WithSync();

            sensorPosicaoInicializado = false;
        }
        private async Task<DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>?> TaskObterDispositivoAplicativo()
        {
            // Buscar e ou cadastrar dispositivo aplicativo.
            var consultaDispAplicativo = await RepositorioDispositivoAplicativoColheitaFlorestal.ObterOuInicializar(Bus, ModeloAplicacaoControladorColheitaFlorestalFellerManual.SessaoDoDispositivo.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorColheitaFlorestalFellerManual.SessaoDoDispositivo.Identidade.IdentidadeDispositivo).NoSync();
            if (consultaDispAplicativo.TryGetValue(out DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> dispositivoAplicativo, out AvisosDispositivoAplicativo aviso))
            {
                return dispositivoAplicativo;
            }
            // Any failed lookup yields null and the warning is discarded, so callers take the
            // fallback branch.
            return null;
        }
    }
}
