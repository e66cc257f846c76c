/*
 * Harvester manual variant of the forest harvesting configuration screen, keeping its controller
 * model under a typed property and reporting configuration number 1.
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
    public class ModeloApresentacaoConfiguracaoColheitaFlorestalHarvesterManual : ModeloApresentacaoConfiguracaoColheitaFlorestal
    {
        public ModeloApresentacaoConfiguracaoColheitaFlorestalHarvesterManual(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizatonContext, NavigationController navigationController, ModeloAplicacaoControladorColheitaFlorestalHarvesterManual harvesterManual, MonitorDispositivos monitorDispositivos) : base(bus, messageDialog, synchronizatonContext, navigationController, harvesterManual, monitorDispositivos)
        {
            // Stores the same object the base class got as its general controller model, so both
            // properties point at one instance.
            ModeloAplicacaoControladorColheitaFlorestalHarvesterManual = harvesterManual;
        }

        public ModeloAplicacaoControladorColheitaFlorestalHarvesterManual ModeloAplicacaoControladorColheitaFlorestalHarvesterManual { get; }

        /// <summary>
        /// Pairs the forest harvesting application identity with 1. Siblings use 0, 2, 3 and 4, so
        /// only the number distinguishes this variant. A new identity is built on every read.
        /// </summary>
        protected override IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo =>
            new(FabricaIdentidadeAplicativo.ColheitaFlorestal, 1);
    }
}
