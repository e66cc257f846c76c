/*
 * Holds the working width and the GPS-to-sensor X and Y offsets shown for a harvester, copied from
 * the controller's work session configuration. The constructor subscribes to the application
 * model's PropertyChanged, and each change to its Controlador property refreshes all three values.
 * Until such a change arrives, the values keep their defaults. Each setter raises its own change
 * notification only when the new value differs, so an unchanged refresh notifies nobody.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester
{
    public class ModeloApresentacaoConfiguracaoOpcaoHarvester : PresentationModelBase<Void, Void>
    {
        private Metre metreGpsAteOSensorY;
        private Metre metreGpsAteOSensorX;
        private Metre larguraDoTrabalho;

        public ModeloApresentacaoConfiguracaoOpcaoHarvester(
            ModeloAplicacaoControladorColheitaFlorestalHarvesterManual modeloAplicacaoControladorColheitaFlorestalHarvesterManual)
        {
            ModeloAplicacaoControladorColheitaFlorestalHarvesterManual = modeloAplicacaoControladorColheitaFlorestalHarvesterManual;
            // The handler reads Controlador through this property, so the property is assigned
            // before subscribing.
            ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.PropertyChanged += OnModeloApresentacaoControladorPropertyChanged;
        }

        public ModeloAplicacaoControladorColheitaFlorestalHarvesterManual ModeloAplicacaoControladorColheitaFlorestalHarvesterManual
        {
            get;
        }

        public Metre LarguraDoTrabalho
        {
            get => larguraDoTrabalho;
            set
            {
                if (larguraDoTrabalho == value)
                    return;

                larguraDoTrabalho = value;
                OnPropertyChanged(nameof(LarguraDoTrabalho));
            }
        }

        public Metre MetreGpsAteOSensorX
        {
            get => metreGpsAteOSensorX;
            set
            {
                if (metreGpsAteOSensorX == value)
                    return;

                metreGpsAteOSensorX = value;
                OnPropertyChanged(nameof(MetreGpsAteOSensorX));
            }
        }

        public Metre MetreGpsAteOSensorY
        {
            get => metreGpsAteOSensorY;
            set
            {
                if (metreGpsAteOSensorY == value)
                    return;

                metreGpsAteOSensorY = value;
                OnPropertyChanged(nameof(MetreGpsAteOSensorY));
            }
        }

        private void OnModeloApresentacaoControladorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any other property change, and a change to a null controller, leave the current
            // values untouched.
            if (e.PropertyName != nameof(ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador))
                return;

            if (ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador == null)
                return;

            // Width is the sum of the raw section width values, e.g. sections of 3.0 and 4.5 give
            // new Metre(7.5); with no sections the sum is 0 and the width becomes new Metre(0).
            double sum = ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Sum(
                x => x.Largura.Value);
            LarguraDoTrabalho = new Metre(sum);

            // The offsets are copied as they are from the session's displacement, X then Y, and
            // each raises PropertyChanged only if it changed.
            MetreGpsAteOSensorX = ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.ConfiguracaoControlador
                .SessaoDeTrabalho.Deslocamento.X;

            MetreGpsAteOSensorY = ModeloAplicacaoControladorColheitaFlorestalHarvesterManual.Controlador.ConfiguracaoControlador
                .SessaoDeTrabalho.Deslocamento.Y;
        }
    }
}
