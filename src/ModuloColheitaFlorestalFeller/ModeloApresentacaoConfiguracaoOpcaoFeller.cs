/*
 * Mirrors the controller's work-session geometry for the feller options screen: total working
 * width and the X/Y offset from GPS to sensor. The constructor subscribes to the controller
 * application model's property changes. Whenever its Controlador is replaced by a non-null one,
 * width is recomputed and both offsets copied. Each property setter notifies only on an actual
 * change.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalFeller
{
    public partial class ModeloApresentacaoConfiguracaoOpcaoFeller : PresentationModelBase<Void, Void>
    {
        #region Private Fields


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Metre larguraDoTrabalho;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Metre metreGpsAteOSensorX;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Metre metreGpsAteOSensorY;

        #endregion Private Fields

        /// <summary>
        ///     Inicializa com os dados iniciais.
        /// </summary>
        public ModeloApresentacaoConfiguracaoOpcaoFeller(ModeloAplicacaoControladorColheitaFlorestalFellerManual modeloAplicacaoControladorColheitaFlorestalFellerManual)
        {
            ModeloAplicacaoControladorColheitaFlorestalFellerManual = modeloAplicacaoControladorColheitaFlorestalFellerManual;
            // This subscription is the only path in this class that refreshes the three values
            // from the controller; until Controlador changes they keep their defaults or whatever
            // was set directly.
            ModeloAplicacaoControladorColheitaFlorestalFellerManual.PropertyChanged += OnModeloApresentacaoControladorPropertyChanged;
        }

        #region Public Properties

        public ModeloAplicacaoControladorColheitaFlorestalFellerManual ModeloAplicacaoControladorColheitaFlorestalFellerManual { get; }

        public Metre LarguraDoTrabalho
        {
            get => larguraDoTrabalho;
            set
            {
                // Equal values return early, so reassigning the same width after a controller
                // refresh raises no PropertyChanged.
                if (larguraDoTrabalho == value)
                {
                    return;
                }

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
                {
                    return;
                }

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
                {
                    return;
                }

                metreGpsAteOSensorY = value;
                OnPropertyChanged(nameof(MetreGpsAteOSensorY));
            }
        }

        #endregion Public Properties

        #region Private Methods

        private void OnModeloApresentacaoControladorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other property of the controller model are ignored.
            if (e.PropertyName != nameof(ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador))
            {
                return;
            }

            // A controller cleared to null leaves the previously shown width and offsets
            // unchanged.
            if (ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador == null)
            {
                return;
            }

            // Width is the sum of all section widths, e.g. sections of 2.5 and 3.0 give 5.5; no
            // sections give 0, and a section whose width is null makes this line throw.
            var largura = ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Sum(x => x.Largura!.Value);

            LarguraDoTrabalho = new Metre(largura);
            // Offsets are copied as they stand, with no conversion.
            MetreGpsAteOSensorX = ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
            MetreGpsAteOSensorY = ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
        }

        #endregion Private Methods
    }
}
