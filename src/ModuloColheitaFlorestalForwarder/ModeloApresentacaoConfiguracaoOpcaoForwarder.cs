/*
 * Presentation model that copies the forwarder controller's working width and GPS-to-sensor
 * offsets into bindable Metre properties. It listens to the application model's PropertyChanged
 * and recomputes all three values whenever the controller is replaced by a non-null one. Each
 * setter raises its own change notification only when the value differs.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalForwarder;

public class ModeloApresentacaoConfiguracaoOpcaoForwarder : PresentationModelBase<Void, Void>
{
	public ModeloApresentacaoConfiguracaoOpcaoForwarder(ModeloAplicacaoControladorColheitaFlorestalForwarderManual modeloAplicacaoControladorColheitaFlorestalForwarderManual)
	{
		ModeloAplicacaoControladorColheitaFlorestalForwarderManual = modeloAplicacaoControladorColheitaFlorestalForwarderManual;
		// The values are filled only by this handler. If a controller is already set before
		// construction, the properties keep their defaults until Controlador changes again.
		ModeloAplicacaoControladorColheitaFlorestalForwarderManual.PropertyChanged += OnModeloApresentacaoControladorPropertyChanged;
	}

	public ModeloAplicacaoControladorColheitaFlorestalForwarderManual ModeloAplicacaoControladorColheitaFlorestalForwarderManual { get; }

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Metre larguraDoTrabalho;

	public Metre LarguraDoTrabalho
	{
		get
		{
			return larguraDoTrabalho;
		}
		set
		{
			// An equal value is ignored, so when the handler re-assigns identical numbers no
			// notification is raised.
			if (!(larguraDoTrabalho == value))
			{
				larguraDoTrabalho = value;
				OnPropertyChanged("LarguraDoTrabalho");
			}
		}
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Metre metreGpsAteOSensorX;

	public Metre MetreGpsAteOSensorX
	{
		get
		{
			return metreGpsAteOSensorX;
		}
		set
		{
			if (!(metreGpsAteOSensorX == value))
			{
				metreGpsAteOSensorX = value;
				OnPropertyChanged("MetreGpsAteOSensorX");
			}
		}
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Metre metreGpsAteOSensorY;

	public Metre MetreGpsAteOSensorY
	{
		get
		{
			return metreGpsAteOSensorY;
		}
		set
		{
			if (!(metreGpsAteOSensorY == value))
			{
				metreGpsAteOSensorY = value;
				OnPropertyChanged("MetreGpsAteOSensorY");
			}
		}
	}

	private void OnModeloApresentacaoControladorPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// Changes to other properties, and a cleared controller, leave the last values in place.
		if (e.PropertyName != "Controlador" || ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador == null)
		{
			return;
		}
		// The working width is the sum of all section widths. For example, sections of 2.5 m and
		// 3.0 m give 5.5 m, and with no sections the sum is 0.
		double largura = ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Sum((x) => x.Largura.Value);
		LarguraDoTrabalho = new Metre(largura);
		MetreGpsAteOSensorX = ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
		MetreGpsAteOSensorY = ModeloAplicacaoControladorColheitaFlorestalForwarderManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
	}
}
