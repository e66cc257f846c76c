/*
 * Runs a skidder screen that selects a position sensor when a run starts and releases it when the
 * run finishes. The device session given at run start is kept, and a flag records whether
 * selection completed, so that start and release happen in pairs. Both steps look up the stored
 * application device and choose the sensor type from its antenna parameter, falling back to the
 * device identity or the default type.
 */
using System.Threading;
using System.Threading.Tasks;

using Solribex;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.DispositivoAplicativos;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Controladores.Colheita.ModeloApresentacao.Aplicativos.InicializacaoDados;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder
{
    public class ModeloApresentacaoColheitaFlorestalSkidder : ModeloApresentacaoConfiguracaoColheitaFlorestalSkidderManual
    {
        private readonly SelecaoTipoSensorPosicao selecaoTipoSensorPosicao;
        private SessaoDoDispositivo? sessaoDoDispositivo;
        /// <summary>
        /// No member of this class reassigns it, so it stays GpsRtk and is the fallback whenever no
        /// usable antenna type is stored.
        /// </summary>
        private TipoSensorPosicao tipoSensor = TipoSensorPosicao.GpsRtk;
        /// <summary>
        /// Set only after a selection call completes and cleared only after a release completes.
        /// Initialization skips while it is true, and finalization skips while it is false.
        /// </summary>
        private bool sensorPosicaoInicializado;

        public ModeloApresentacaoColheitaFlorestalSkidder(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizatonContext, NavigationController navigationController, SelecaoTipoSensorPosicao selecaoTipoSensorPosicao, ModeloAplicacaoControladorColheitaFlorestalSkidderManual modeloAplicacaoControladorColheitaFlorestalSkidderManual, Factory<PresenterBase<ModeloApresentacaoNavegacaoSkidder, System.Windows.Input.ICommand, Void>> fabricaTelaNavegacaoSkidder, MonitorDispositivos monitorDispositivos) : base(bus, messageDialog, synchronizatonContext, navigationController, modeloAplicacaoControladorColheitaFlorestalSkidderManual, fabricaTelaNavegacaoSkidder, monitorDispositivos)
        {
            this.selecaoTipoSensorPosicao = selecaoTipoSensorPosicao;
        }

        public TipoSensorPosicao TipoSensorPosicao => tipoSensor;

        /// <summary>
        /// The session is stored before InitializeSensorPosicao runs, because that method returns
        /// early while sessaoDoDispositivo is null. The base start's task, which ends when the
        /// navigation screen has closed, is the run start's own.
        /// </summary>
        protected override Task OnRunStarting(SessaoDoDispositivo input)
        {
            Task inicio = base.OnRunStarting(input);
            sessaoDoDispositivo = input;
            InitializeSensorPosicao();

            // InitializeSensorPosicao is async void, so the sensor selection may still be in
            // progress when this command runs.
            ComandoInicializar.Execute(null);
            return inicio;
        }

        protected override async Task OnRunFinishing()
        {
            await base.OnRunFinishing().WithSync();
            // Runs only after the base finish completes. Being async void, its release call is not
            // awaited, so this task can end before the sensor is released.
            FinalizeSensorPosicao();
        }

        private async void InitializeSensorPosicao()
        {
            if (sessaoDoDispositivo is null || sensorPosicaoInicializado) return;

            var disp = await TaskObterDispositivoAplicativo().WithSync();

            // With no stored device, or an antenna type missing or Nenhum, the sensor is selected by
            // device identity with the default type. Otherwise the stored antenna type is used.
            if (disp is null || disp.Parametros.TipoAntena is null or TipoSensorPosicao.Nenhum)
                await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(sessaoDoDispositivo.Identidade.IdentidadeDispositivo, TipoSensorPosicao, true, true).WithSync();
            else
                await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(disp, disp.Parametros.TipoAntena.Value == TipoSensorPosicao.Nenhum ? tipoSensor : disp.Parametros.TipoAntena.Value, true, true).WithSync();

            // Reached only when selection did not throw, so a failed selection leaves the flag
            // false and the next run start tries again.
            sensorPosicaoInicializado = true;
        }

        private async void FinalizeSensorPosicao()
        {
            if (sessaoDoDispositivo is null || !sensorPosicaoInicializado) return;

            var disp = await TaskObterDispositivoAplicativo().WithSync();
            // Release mirrors initialization with false as the first flag. For example, a stored
            // device whose TipoAntena is null releases GpsRtk, the same type initialization chose
            // for it by device identity. With no stored device, release also goes by device
            // identity.
            if (disp is null)
                await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(sessaoDoDispositivo.Identidade.IdentidadeDispositivo, TipoSensorPosicao, false, true).WithSync();
            else
                await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(disp, disp.Parametros.TipoAntena is null or TipoSensorPosicao.Nenhum ? tipoSensor : disp.Parametros.TipoAntena.Value, false, true).WithSync();
            sensorPosicaoInicializado = false;
        }


        /// <summary>
        /// Reads or initializes the stored application device for the controller model's session
        /// device identity, passed as both arguments. This uses the controller model's session, not
        /// the sessaoDoDispositivo field.
        /// </summary>
        private async Task<DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>?> TaskObterDispositivoAplicativo()
        {
            Result<DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>, AvisosDispositivoAplicativo> consultaDispAplicativo = await RepositorioDispositivoAplicativoColheitaFlorestal.ObterOuInicializar(Bus, ModeloAplicacaoControladorColheitaFlorestalSkidderManual.SessaoDoDispositivo.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorColheitaFlorestalSkidderManual.SessaoDoDispositivo.Identidade.IdentidadeDispositivo).NoSync();
            // A result that holds warnings instead of a device yields null, and the warnings are
            // discarded.
            return consultaDispAplicativo.TryGetValue(out DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal>? dispositivoAplicativo, out AvisosDispositivoAplicativo avisos) ? dispositivoAplicativo : null;
        }
    }
}
