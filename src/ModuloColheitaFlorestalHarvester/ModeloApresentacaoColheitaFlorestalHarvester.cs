/*
 * Extends the manual harvester configuration presentation model so that each run also selects a
 * position sensor type for the device, once with the flag true at start and once with the flag
 * false at finish. At run start the session is stored, a fire-and-forget selection begins, and the
 * initialize command runs. At run end the base finish is awaited before the finish selection is
 * started. Both selections first fetch the device application record. They then choose between a
 * call keyed by device identity and a call keyed by that record. A private flag pairs the two
 * selections, so a finish only follows a completed start.
 */
using System.Threading;
using System.Threading.Tasks;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.DispositivoAplicativos;
using Solribex.Maquina.Controladores.Colheita.ModeloApresentacao.Aplicativos.InicializacaoDados;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester
{
    public class ModeloApresentacaoColheitaFlorestalHarvester : ModeloApresentacaoConfiguracaoColheitaFlorestalHarvesterManual
    {
        private readonly SelecaoTipoSensorPosicao selecaoTipoSensorPosicao;
        private SessaoDoDispositivo sessaoDoDispositivo;
        /// <summary>
        /// Set only after a start selection has completed and cleared after a finish one; it stops
        /// a second start from selecting again and a finish from running without a start.
        /// </summary>
        private bool sensorPosicaoInicializado;
        /// <summary>
        /// Default type passed to the selector whenever the record gives no usable antenna; callers
        /// read it through TipoSensorPosicao.
        /// </summary>
        private TipoSensorPosicao tipoSensor = TipoSensorPosicao.Novatel;

        public ModeloApresentacaoColheitaFlorestalHarvester(
            Bus bus,
            MessageDialog messageDialog,
            SynchronizationContext synchronizatonContext,
            NavigationController navigationController,
            SelecaoTipoSensorPosicao selecaoTipoSensorPosicao,
            ModeloAplicacaoControladorColheitaFlorestalHarvesterManual modeloAplicacaoControladorColheitaFlorestalHarvesterManual,
            Factory<PresenterBase<ModeloApresentacaoNavegacaoHarvester, System.Windows.Input.ICommand, Void>> fabricaTelaNavegacaoHarvester,
            MonitorDispositivos monitorDispositivos)
            : base(bus, messageDialog, synchronizatonContext, navigationController,
                modeloAplicacaoControladorColheitaFlorestalHarvesterManual, fabricaTelaNavegacaoHarvester, monitorDispositivos)
        {
            this.selecaoTipoSensorPosicao = selecaoTipoSensorPosicao;
        }

        public TipoSensorPosicao TipoSensorPosicao => tipoSensor;

        /// <summary>
        /// The returned task is the base one, so callers wait for the navigation screen to close,
        /// not for the sensor selection, which runs on its own.
        /// </summary>
        protected override Task OnRunStarting(SessaoDoDispositivo input)
        {
            // The base start stores the session and opens the navigation screen before it first
            // waits; its task, which ends when that screen has closed, is the run start's own.
            Task inicio = base.OnRunStarting(input);

            // Stored before the selection starts because InitializeSensorPosicao returns at once
            // while this field is null.
            sessaoDoDispositivo = input;
            InitializeSensorPosicao();

            ComandoInicializar.Execute(null);

            return inicio;
        }

        protected override async Task OnRunFinishing()
        {
            await base.OnRunFinishing().WithSync();
            // FinalizeSensorPosicao is async void, so this method's task completes once that call
            // reaches its first await, without waiting for the finish selection itself.
            FinalizeSensorPosicao();
        }

        /// <summary>
        /// If the record lookup or the selector throws, the flag is never set, so a later finish
        /// returns without making any selection.
        /// </summary>
        private async void InitializeSensorPosicao()
        {
            if (sessaoDoDispositivo == null || sensorPosicaoInicializado)
                return;

            DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> disp = await TaskObterDispositivoAplicativo().WithSync();

            // If there is no device record, or the antenna is missing or GpsStandalone, the
            // selection is made by device identity with the default type rather than by the record.
            if (disp == null || disp.Parametros.TipoAntena is null or TipoSensorPosicao.GpsStandalone)
                await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(
                    sessaoDoDispositivo.Identidade.IdentidadeDispositivo,
                    TipoSensorPosicao,
                    true).WithSync();
            else
                await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(
                    disp,
                    disp.Parametros.TipoAntena.Value == TipoSensorPosicao.GpsStandalone ? tipoSensor : disp.Parametros.TipoAntena.Value,
                    true).WithSync();

            sensorPosicaoInicializado = true;
        }

        private async void FinalizeSensorPosicao()
        {
            // Returns unless a start selection has completed, so a run that ends before its start
            // selection finished makes no finish call.
            if (sessaoDoDispositivo == null || !sensorPosicaoInicializado)
                return;

            DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> disp = await TaskObterDispositivoAplicativo().WithSync();

            // Unlike the start path, GpsStandalone is not routed to the identity branch here. Any
            // existing record goes through the second call, which maps a missing antenna and
            // GpsStandalone to the default type.
            if (disp == null)
                await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(
                    sessaoDoDispositivo.Identidade.IdentidadeDispositivo,
                    TipoSensorPosicao,
                    false).WithSync();
            else
                await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(
                    disp,
                    disp.Parametros.TipoAntena is null or TipoSensorPosicao.GpsStandalone ? tipoSensor : disp.Parametros.TipoAntena.Value,
                    false
                ).WithSync();

            // Cleared so that the next run start selects again instead of returning at its guard.
            sensorPosicaoInicializado = false;
        }

        /// <summary>
        /// Looks the record up through the controller model's session, not the field stored at run
        /// start. A failed result yields null, which both callers send to the identity-keyed call,
        /// and its warnings are dropped.
        /// </summary>
        private async Task<DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>> TaskObterDispositivoAplicativo()
        {
            // The same device identity is passed for both identity arguments of the lookup.
            Result<DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>, AvisosDispositivoAplicativo> consultaDispAplicativo =
                await RepositorioDispositivoAplicativoColheitaFlorestal.ObterOuInicializar(
                    Bus,
                    ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.SessaoDoDispositivo.Identidade.IdentidadeDispositivo,
                    ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.SessaoDoDispositivo.Identidade.IdentidadeDispositivo).NoSync();

            if (consultaDispAplicativo.TryGetValue(out DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> dispositivoAplicativo, out _))
            {
                return dispositivoAplicativo;
            }

            return null;
        }
    }
}
