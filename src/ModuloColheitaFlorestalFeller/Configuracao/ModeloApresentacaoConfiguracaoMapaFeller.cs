/*
 * Backs a feller map configuration screen that only exposes the shared feller application model
 * for binding; starting and finishing the run complete at once with no work.
 */
using System.Threading.Tasks;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalFeller.Configuracao;

public class ModeloApresentacaoConfiguracaoMapaFeller : PresentationModelBase<Void, Void>
{
    private ModeloAplicacaoControladorColheitaFlorestalFellerManual modeloAplicacaoControladorColheitaFlorestalFellerManual;
    public ModeloAplicacaoControladorColheitaFlorestalFellerManual ModeloAplicacaoControladorColheitaFlorestalFellerManual
    {
        get => modeloAplicacaoControladorColheitaFlorestalFellerManual;

        set
        {
            // Equals skips both the store and the PropertyChanged call when the same instance is
            // set again.
            if (Equals(modeloAplicacaoControladorColheitaFlorestalFellerManual, value))
                return;

            modeloAplicacaoControladorColheitaFlorestalFellerManual = value;

            OnPropertyChanged();
        }
    }

    public ModeloApresentacaoConfiguracaoMapaFeller(ModeloAplicacaoControladorColheitaFlorestalFellerManual modeloAplicacaoControladorColheitaFlorestalFellerManual)
    {
            // Set through the property, so a change notification is raised during construction;
            // unlike the other configuration screens, no event handler is attached.
            this.ModeloAplicacaoControladorColheitaFlorestalFellerManual = modeloAplicacaoControladorColheitaFlorestalFellerManual;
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
