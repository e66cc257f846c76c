/*
 * Backs the harvester map configuration screen and does no work of its own. It only exposes the
 * shared harvester application model, given at construction, so the view can bind to it.
 */
using Solribex.Maquina.Controladores.Mensagens.ModuloBase.EventosControlador;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester.Configuracao
{
    public class ModeloApresentacaoConfiguracaoMapaHarvester : PresentationModelBase<Void, Void>
    {
        private ModeloAplicacaoControladorColheitaFlorestalHarvesterManual modeloAplicacaoControladorColheitaFlorestalHarvesterManual;       
 
        public ModeloApresentacaoConfiguracaoMapaHarvester(ModeloAplicacaoControladorColheitaFlorestalHarvesterManual modeloAplicacaoControladorColheitaFlorestalHarvesterManual)
        {
            ModeloAplicacaoControladorColheitaFlorestalHarvesterManual = modeloAplicacaoControladorColheitaFlorestalHarvesterManual;
        }

        /// <summary>
        /// The setter raises PropertyChanged only when the new model differs, which lets the view
        /// rebind if the model is replaced.
        /// </summary>
        public ModeloAplicacaoControladorColheitaFlorestalHarvesterManual ModeloAplicacaoControladorColheitaFlorestalHarvesterManual
        {
            get => modeloAplicacaoControladorColheitaFlorestalHarvesterManual;
            set
            {
                if (Equals(modeloAplicacaoControladorColheitaFlorestalHarvesterManual, value))
                    return;
                modeloAplicacaoControladorColheitaFlorestalHarvesterManual = value;
                OnPropertyChanged(nameof(ModeloAplicacaoControladorColheitaFlorestalHarvesterManual));
            }
        }
        /// <summary>
        /// Both run hooks complete at once. The screen needs no setup or teardown and subscribes to
        /// no events, so there is nothing to detach.
        /// </summary>
        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        protected override Task OnRunStarting(Void input)
        {

            return Task.CompletedTask;
        }
    }
}
