/*
 * Defines a forest-harvesting menu screen that hands five presenter factories to its generic base
 * and adds one "back" command. The constructor forwards the bus, dialog, navigation controller,
 * synchronization context and factories to the base class unchanged. It then builds the back
 * command, which removes this screen from the navigation stack when run.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalFeller;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalForwarder;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalNenhum;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial
{
    /// <summary>
    /// The five type arguments fix which presentation model each constructor factory must build, in
    /// order: Nenhum, Harvester, Forwarder, Feller, Skidder.
    /// </summary>
    public class ModeloApresentacaoOpcoesControladorColheitaFlorestal : AplicativoColheitaFlorestal<ModeloApresentacaoColheitaFlorestalNenhum,
    ModeloApresentacaoColheitaFlorestalHarvester,
    ModeloApresentacaoColheitaFlorestalForwarder,
    ModeloApresentacaoColheitaFlorestalFeller,
    ModeloApresentacaoColheitaFlorestalSkidder>
    {
        private ICommand _btnVoltar;
        
        public ModeloApresentacaoOpcoesControladorColheitaFlorestal(Bus bus,
           MessageDialog messageDialog,
           NavigationController navigationController,
           SynchronizationContext synchronizatonContext,
           Factory<PresenterBase<ModeloApresentacaoColheitaFlorestalNenhum, SessaoDoDispositivo, Void>> fabrica0,
           Factory<PresenterBase<ModeloApresentacaoColheitaFlorestalHarvester, SessaoDoDispositivo, Void>> fabrica1,
           Factory<PresenterBase<ModeloApresentacaoColheitaFlorestalForwarder, SessaoDoDispositivo, Void>> fabrica2,
           Factory<PresenterBase<ModeloApresentacaoColheitaFlorestalFeller, SessaoDoDispositivo, Void>> fabrica3,
           Factory<PresenterBase<ModeloApresentacaoColheitaFlorestalSkidder, SessaoDoDispositivo, Void>> fabrica4) : base(bus, messageDialog, navigationController, synchronizatonContext,
            fabrica0, fabrica1, fabrica2, fabrica3, fabrica4)
        {
            // The command is assigned through the property rather than the field, so a change
            // notification is raised even during construction.
            BtnVoltar = new SynchronizedCommand(TaskBtnVoltar, SynchronizationBehavior.Block, true);
        }
        
        public ICommand BtnVoltar
        {
            get => _btnVoltar;
            set
            {
                // Assigning the same command again returns early, so bound views are not told
                // about a change that did not happen.
                if (Equals(_btnVoltar, value)) return;
                _btnVoltar = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Passing this tells the navigation controller which screen to pop, returning the user to
        /// the one shown before it.
        /// </summary>
        private async Task TaskBtnVoltar() => await NavigationController.PopAsync(this).WithSync();
    }
}
