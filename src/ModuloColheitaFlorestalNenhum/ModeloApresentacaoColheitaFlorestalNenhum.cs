/*
 * Builds a screen model of type ModeloApresentacaoConfiguracaoColheitaFlorestalNenhum that adds no
 * members or behaviour of its own.
 */
using System.Threading;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.TiposAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalNenhum;

public class ModeloApresentacaoColheitaFlorestalNenhum
    : ModeloApresentacaoConfiguracaoColheitaFlorestalNenhum
{
    /// <summary>
    /// Each of the six dependencies goes to the base constructor unchanged and in the same order,
    /// and the controller model must be a ModeloAplicacaoControladorColheitaFlorestalNenhum.
    /// </summary>
    public ModeloApresentacaoColheitaFlorestalNenhum(
        Bus bus,
        MessageDialog messageDialog,
        SynchronizationContext synchronizatonContext,
        NavigationController navigationController,
        ModeloAplicacaoControladorColheitaFlorestalNenhum modeloAplicacaoControladorColheitaFlorestal,
        MonitorDispositivos monitorDispositivos
    )
        : base(bus, messageDialog, synchronizatonContext, navigationController, modeloAplicacaoControladorColheitaFlorestal, monitorDispositivos)
    {
    }
}
