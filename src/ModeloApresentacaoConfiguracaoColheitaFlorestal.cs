/*
 * Serves as the shared base for the forest harvesting configuration screens, which differ only in
 * the configuration identity they report. The constructor hands the controller model to the base
 * class and also keeps it under its typed property, so both refer to one instance.
 * SimularEletronica sends a manual digital position sensor command built from the controller's
 * current position and speed. FuncaoVoltar leaves the screen by finalizing, stopping the device
 * monitor and then popping the page.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using Solribex;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal
{
    public abstract class ModeloApresentacaoConfiguracaoColheitaFlorestal : ModeloApresentacaoConfiguracao
    {
        protected ModeloApresentacaoConfiguracaoColheitaFlorestal(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizatonContext, NavigationController navigationController, ModeloAplicacaoControladorColheitaFlorestal modeloAplicacaoControladorColheitaFlorestal, MonitorDispositivos monitorDispositivos) : base(bus, messageDialog, synchronizatonContext, navigationController, monitorDispositivos, modeloAplicacaoControladorColheitaFlorestal)
        {
            ModeloAplicacaoControladorColheitaFlorestal = modeloAplicacaoControladorColheitaFlorestal;
            // The command runs ComandoSimularEletronica through SynchronizedCommand, and the
            // method can still be awaited directly.
            SimularEletronica = new SynchronizedCommand(ComandoSimularEletronica);
        }

        public ModeloAplicacaoControladorColheitaFlorestal ModeloAplicacaoControladorColheitaFlorestal { get; }

        public ICommand SimularEletronica { get; }

        /// <summary>
        /// The Feller variant builds its configuration identity from this value, while the other
        /// variants name FabricaIdentidadeAplicativo.ColheitaFlorestal directly, which is the same
        /// value.
        /// </summary>
        protected static IdentidadeAplicativo IdentidadeAplicativo => FabricaIdentidadeAplicativo.ColheitaFlorestal;

        public async Task ComandoSimularEletronica()
        {
            // With no controller there is no device identity or status to copy, so nothing is sent
            // and the task completes at once.
            if (ModeloAplicacaoControladorColheitaFlorestal.Controlador is not null)
            {
                var comando = new AlterarSensorDigitalDePosicaoManual(ModeloAplicacaoControladorColheitaFlorestal.Controlador.Identidade.IdentidadeDispositivo, true, FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.Comando_EmbarcadoMicrocontroladorSensoresDigitais,
                    new StatusSensorDigitalDePosicao
                {
                    Data = Solribex.Mathematics.Model.TimeDate.SolribexEpochDateTime.Now,
                    EstaHabilitado = true,
                    Posicao = ModeloAplicacaoControladorColheitaFlorestal.Controlador.StatusControlador.Posicao,
                    Velocidade = ModeloAplicacaoControladorColheitaFlorestal.Controlador.StatusControlador.Velocidade
                });

                await Bus.Send(comando).NoSync();
            }
        }


        public async Task FuncaoVoltar()
        {
            // Finalizing runs and the monitor stops before the page is popped, so the screen is
            // left only after both calls return.
            ComandoFinalizar.Execute(null);
            MonitorDispositivos.Parar();
            await NavigationController.PopAsync(this).WithSync();
        }
    }
}
