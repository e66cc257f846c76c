/*
 * Forwarder manual variant of the forest harvesting configuration screen, keeping its controller
 * model under a typed property and reporting configuration number 2.
 */
using System.Threading;

using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal
{
    public class ModeloApresentacaoConfiguracaoColheitaFlorestalForwarderManual : ModeloApresentacaoConfiguracaoColheitaFlorestal
    {
        public ModeloApresentacaoConfiguracaoColheitaFlorestalForwarderManual(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizatonContext, NavigationController navigationController, ModeloAplicacaoControladorColheitaFlorestalForwarderManual forwarderManual, MonitorDispositivos monitorDispositivos) : base(bus, messageDialog, synchronizatonContext, navigationController, forwarderManual, monitorDispositivos)
        {
            // The base class receives this same object as its general controller model, so the
            // typed and general properties always agree.
            ModeloAplicacaoControladorColheitaFlorestalForwarderManual = forwarderManual;
        }

        public ModeloAplicacaoControladorColheitaFlorestalForwarderManual ModeloAplicacaoControladorColheitaFlorestalForwarderManual { get; }

        /// <summary>
        /// Uses the same application identity as the base class's IdentidadeAplicativo, paired with
        /// 2, which sets this variant apart from those using 0, 1, 3 and 4. Each read builds a new
        /// identity.
        /// </summary>
        protected override IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo =>
            new(FabricaIdentidadeAplicativo.ColheitaFlorestal, 2);
    }
}
