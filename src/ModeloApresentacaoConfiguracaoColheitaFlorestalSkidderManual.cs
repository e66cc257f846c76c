/*
 * Skidder manual variant of the forest harvesting configuration screen, keeping its controller
 * model under a typed property and reporting configuration number 4.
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
    public class ModeloApresentacaoConfiguracaoColheitaFlorestalSkidderManual : ModeloApresentacaoConfiguracaoColheitaFlorestal
    {
        public ModeloApresentacaoConfiguracaoColheitaFlorestalSkidderManual(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizatonContext, NavigationController navigationController, ModeloAplicacaoControladorColheitaFlorestalSkidderManual skidderManual, MonitorDispositivos monitorDispositivos) : base(bus, messageDialog, synchronizatonContext, navigationController, skidderManual, monitorDispositivos)
        {
            // Holds the same instance the base class got as its general controller model, so both
            // properties refer to one object.
            ModeloAplicacaoControladorColheitaFlorestalSkidderManual = skidderManual;
        }

        public ModeloAplicacaoControladorColheitaFlorestalSkidderManual ModeloAplicacaoControladorColheitaFlorestalSkidderManual { get; }

        /// <summary>
        /// Pairs the forest harvesting application identity with 4. The siblings use 0 to 3, so
        /// only the number tells this variant apart. A new identity is built on each read.
        /// </summary>
        protected override IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo =>
            new(FabricaIdentidadeAplicativo.ColheitaFlorestal, 4);
    }
}
