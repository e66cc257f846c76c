/*
 * Gives a map configuration screen access to the shared forwarder application model and does
 * nothing else: it keeps no commands and no subscriptions, and both start and finish complete
 * immediately.
 */
using System.Threading.Tasks;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalForwarder.Configuracao;

public class ModeloApresentacaoConfiguracaoMapaForwarder : PresentationModelBase<Void, Void>
{
    public ModeloApresentacaoConfiguracaoMapaForwarder(ModeloAplicacaoControladorColheitaFlorestalForwarderManual modeloAplicacaoControladorColheitaFlorestalForwarderManual)
    {
        // The argument is stored as given; a null would be kept, since the setter only checks for
        // equality.
        ModeloAplicacaoControladorColheitaFlorestalForwarderManual = modeloAplicacaoControladorColheitaFlorestalForwarderManual;
    }

    public ModeloAplicacaoControladorColheitaFlorestalForwarderManual ModeloAplicacaoControladorColheitaFlorestalForwarderManual
    {
        get;
        set
        {
            // Reassigning the same instance raises no change notification.
            if (Equals(field, value)) return;

            field = value;

            OnPropertyChanged(nameof(ModeloAplicacaoControladorColheitaFlorestalForwarderManual));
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
