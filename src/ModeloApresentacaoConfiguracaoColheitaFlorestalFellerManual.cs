/*
 * Feller manual variant of the forest harvesting configuration screen, keeping its controller
 * model under a typed property and reporting configuration number 3.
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
    public class ModeloApresentacaoConfiguracaoColheitaFlorestalFellerManual : ModeloApresentacaoConfiguracaoColheitaFlorestal
    {
        public ModeloApresentacaoConfiguracaoColheitaFlorestalFellerManual(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizatonContext, NavigationController navigationController, ModeloAplicacaoControladorColheitaFlorestalFellerManual fellerManual, MonitorDispositivos monitorDispositivos) : base(bus, messageDialog, synchronizatonContext, navigationController, fellerManual, monitorDispositivos)
        {
            // This is the same instance the base class received as its general controller model,
            // so both properties refer to one object.
            ModeloAplicacaoControladorColheitaFlorestalFellerManual = fellerManual;
        }

        public ModeloAplicacaoControladorColheitaFlorestalFellerManual ModeloAplicacaoControladorColheitaFlorestalFellerManual { get; }

        /// <summary>
        /// Pairs the application identity from the base class with 3. The sibling variants use 0,
        /// 1, 2 and 4, so the number alone tells the variants apart. A new identity is built on
        /// each read.
        /// </summary>
        protected override IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo =>
            new(IdentidadeAplicativo, 3);
    }
}
