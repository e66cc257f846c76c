/*
 * Variant of the forest harvesting configuration screen that reports configuration number 0 and
 * keeps its controller model under a typed property.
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
    public class ModeloApresentacaoConfiguracaoColheitaFlorestalNenhum : ModeloApresentacaoConfiguracaoColheitaFlorestal
    {
        public ModeloApresentacaoConfiguracaoColheitaFlorestalNenhum(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizatonContext, NavigationController navigationController, ModeloAplicacaoControladorColheitaFlorestalNenhum nenhum, MonitorDispositivos monitorDispositivos) : base(bus, messageDialog, synchronizatonContext, navigationController, nenhum, monitorDispositivos)
        {
            // The base class holds this same object as its general controller model, so the two
            // properties never diverge.
            ModeloAplicacaoControladorColheitaFlorestalNenhum = nenhum;
        }

        public ModeloAplicacaoControladorColheitaFlorestalNenhum ModeloAplicacaoControladorColheitaFlorestalNenhum { get; }

        /// <summary>
        /// Pairs the forest harvesting application identity with 0. The other variants use 1 to 4,
        /// so the number alone marks this one. Each read creates a new identity.
        /// </summary>
        protected override IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo =>
            new(FabricaIdentidadeAplicativo.ColheitaFlorestal, 0);
    }
}
