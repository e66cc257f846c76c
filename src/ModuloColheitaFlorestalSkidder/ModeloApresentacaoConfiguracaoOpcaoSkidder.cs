/*
 * Holds a skidder's work width and two GPS-to-sensor offsets. It copies them from the controller's
 * work session whenever the controller model reports that its Controlador property changed. Each
 * setter raises a change notice only when the value differs, and starting or finishing a run does
 * nothing.
 */
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View.UseCase;

using Void = Solribex.Void;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder
{
    public class ModeloApresentacaoConfiguracaoOpcaoSkidder : PresentationModelBase<Void, Void>
    {
        private Metre larguraDoTrabalho;
        private Metre metreGpsAteOSensorX;
        private Metre metreGpsAteOSensorY;
        public ModeloApresentacaoConfiguracaoOpcaoSkidder(ModeloAplicacaoControladorColheitaFlorestalSkidderManual modeloAplicacaoControladorColheitaFlorestalSkidderManual)
        {
            ModeloAplicacaoControladorColheitaFlorestalSkidderManual = modeloAplicacaoControladorColheitaFlorestalSkidderManual;
            // Until that event first fires with a controller present, the three properties keep
            // their default values.
            ModeloAplicacaoControladorColheitaFlorestalSkidderManual.PropertyChanged += OnModeloApresentacaoControladorPropertyChanged;
        }

        public ModeloAplicacaoControladorColheitaFlorestalSkidderManual ModeloAplicacaoControladorColheitaFlorestalSkidderManual { get; }

        public Metre LarguraDoTrabalho
        {
            get => larguraDoTrabalho;
            set
            {
                if (larguraDoTrabalho == value) return;

                larguraDoTrabalho = value;
                OnPropertyChanged();
            }
        }

        public Metre MetreGpsAteOSensorX
        {
            get => metreGpsAteOSensorX;
            set
            {
                if (metreGpsAteOSensorX == value) return;

                metreGpsAteOSensorX = value;
                OnPropertyChanged();
            }
        }

        public Metre MetreGpsAteOSensorY
        {
            get => metreGpsAteOSensorY;
            set
            {
                if (metreGpsAteOSensorY == value) return;

                metreGpsAteOSensorY = value;
                OnPropertyChanged();
            }
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        protected override Task OnRunStarting(Void input)
        {
            return Task.CompletedTask;
        }

        private void OnModeloApresentacaoControladorPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Changes to any other property of the controller model leave the held values as they
            // are.
            if (e.PropertyName != "Controlador") return;

            // A controller cleared to null keeps the last copied values rather than resetting
            // them.
            if (ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador is null) return;

            // Adds the section widths as raw numbers, then wraps the total back into metres.
            // Sections of 2.5 and 3.0 give 5.5, and an empty section list gives 0.
            var larguraSecao = ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Sum(x => x.Largura.Value);
            LarguraDoTrabalho = new Metre(larguraSecao);

            // The session's Deslocamento X and Y are copied as they stand, and each fires its own
            // change notice only if it differs.
            MetreGpsAteOSensorX = ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
            MetreGpsAteOSensorY = ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
        }
    }
}
