/*
 * Backs the harvester operation settings screen, which shows the controller's reported speed. The
 * constructor subscribes to the shared application model's PropertyChanged. Each StatusControlador
 * notification copies StatusControlador.Velocidade into VelocidadeInformacaoGps, with small values
 * clamped to zero. The run hooks do nothing, so until the first notification the speed reads 0,
 * the float default. ComandoVoltar pops the screen off the navigation stack.
 */
using System.ComponentModel;
using System.Windows.Input;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester.Configuracao
{
    public class ModeloApresentacaoConfiguracaoOperacaoHarvester : PresentationModelBase<Void, Void>
    {
        private readonly NavigationController navigationController;
        private ModeloAplicacaoControladorColheitaFlorestalHarvesterManual modeloAplicacaoControladorColheitaFlorestalHarvesterManual;
        private float velocidadeInformacaoGps;

        public ModeloApresentacaoConfiguracaoOperacaoHarvester(
            NavigationController navigationController,
            ModeloAplicacaoControladorColheitaFlorestalHarvesterManual modeloAplicacaoControladorColheitaFlorestalHarvesterManual)
        {
            this.navigationController = navigationController;
            this.ModeloAplicacaoControladorColheitaFlorestalHarvesterManual = modeloAplicacaoControladorColheitaFlorestalHarvesterManual;

            this.ComandoVoltar = new SynchronizedCommand(Voltar);
            // Subscribes after the property is set, so the model passed in must not be null or
            // this line throws.
            ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.PropertyChanged += EventoInformacaoGpsOnPropertyChanged;
        }

        /// <summary>
        /// Get-only: assigned once in the constructor.
        /// </summary>
        public ICommand ComandoVoltar { get; }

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

        public float VelocidadeInformacaoGps
        {
            get => velocidadeInformacaoGps;
            set
            {
                // Exact float comparison: any change, however small, is published to the view.
                if (velocidadeInformacaoGps == value)
                    return;
                velocidadeInformacaoGps = value;
                OnPropertyChanged(nameof(VelocidadeInformacaoGps));
            }
        }

        protected override Task OnRunStarting(Void input)
        {

            return Task.CompletedTask;
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        private void EventoInformacaoGpsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof yields only the last identifier, StatusControlador, which is matched against
            // the name the application model raises. The null check comes first, so the
            // Controlador dereference below cannot fail.
            if (ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador == null || !(e.PropertyName == nameof(ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.StatusControlador)))
                return;

            // Speeds below 1 are shown as 0. For example, 0.7 becomes 0, while 1.0 and 2.4 pass
            // through unchanged.
            this.VelocidadeInformacaoGps = this.ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.StatusControlador.Velocidade.Value >= 1 ? this.ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.StatusControlador.Velocidade.Value : 0;
        }

        private async void Voltar()
        {
            // Awaits the pop so that navigation has finished before the handler returns.
            await navigationController.PopAsync(this).WithSync();
        }
    }
}
