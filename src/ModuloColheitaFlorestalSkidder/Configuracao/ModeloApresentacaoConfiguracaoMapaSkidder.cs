/*
 * Holds the manual skidder controller application model for a map configuration screen and raises
 * PropertyChanged when a different instance is assigned. The run start and finish hooks complete
 * at once, and the class subscribes to no events.
 */
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder.Configuracao;

public class ModeloApresentacaoConfiguracaoMapaSkidder : PresentationModelBase<Void, Void>
{
    private ModeloAplicacaoControladorColheitaFlorestalSkidderManual modeloAplicacaoControladorColheitaFlorestalSkidderManual;

    public ModeloApresentacaoConfiguracaoMapaSkidder(
        ModeloAplicacaoControladorColheitaFlorestalSkidderManual modeloAplicacaoControladorColheitaFlorestalSkidderManual)
    {
        // Assigning through the property rather than the field raises PropertyChanged during
        // construction, unless the argument is null.
        ModeloAplicacaoControladorColheitaFlorestalSkidderManual =
            modeloAplicacaoControladorColheitaFlorestalSkidderManual;
    }

    public ModeloAplicacaoControladorColheitaFlorestalSkidderManual ModeloAplicacaoControladorColheitaFlorestalSkidderManual
    {
        get => modeloAplicacaoControladorColheitaFlorestalSkidderManual;
        set
        {
            // Equals skips the update when the same instance, or null over null, is assigned, so
            // bound views are not told of a change that did not happen.
            if (Equals(modeloAplicacaoControladorColheitaFlorestalSkidderManual, value))
                return;

            modeloAplicacaoControladorColheitaFlorestalSkidderManual = value;
            OnPropertyChanged(nameof(ModeloAplicacaoControladorColheitaFlorestalSkidderManual));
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
}
