/*
 * Holds the alarm list for a manual feller controller and fills it on request. CarregarRelatorio
 * checks that the controller has an identity, then CarregarTodosAlarmes sends a query over the
 * bus. The query asks for the alarms of the forest-harvesting application type on that
 * controller's device and appends them to ListaAlarmes. The run start and finish hooks do nothing,
 * so loading happens only when CarregarRelatorio is called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo.Consulta;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalFeller.Configuracao
{
    public class ModeloApresentacaoConfiguracaoRelatorioFeller : PresentationModelBase<Void, Void>
    {
        /// <summary>
        /// Backing field for the property below, whose setter raises a change notification only
        /// when the controller instance actually changes.
        /// </summary>
        private ModeloAplicacaoControladorColheitaFlorestalFellerManual _modeloAplicacaoControladorColheitaFlorestalFellerManual;
        private readonly Bus bus;
        public ModeloApresentacaoConfiguracaoRelatorioFeller(Bus bus, ModeloAplicacaoControladorColheitaFlorestalFellerManual modeloAplicacaoControladorColheitaFlorestalFellerManual)
        {
            this.bus = bus;
            ModeloAplicacaoControladorColheitaFlorestalFellerManual = modeloAplicacaoControladorColheitaFlorestalFellerManual;
            ListaAlarmes = new System.Collections.ObjectModel.ObservableCollection<Alarme>();
        }
        
        public ModeloAplicacaoControladorColheitaFlorestalFellerManual ModeloAplicacaoControladorColheitaFlorestalFellerManual
        {
            get => _modeloAplicacaoControladorColheitaFlorestalFellerManual;
            set
            {
                if (Equals(_modeloAplicacaoControladorColheitaFlorestalFellerManual, value))
                    return;
                _modeloAplicacaoControladorColheitaFlorestalFellerManual = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Created once in the constructor as an observable collection and never replaced, so views
        /// bound to it see the items as they are added.
        /// </summary>
        public IList<Alarme> ListaAlarmes { get; }

        /// <summary>
        /// Being async void, the method returns to its caller at the first await, and the list is
        /// filled later.
        /// </summary>
        public async void CarregarRelatorio()
        {
            // Without an identity there is no device to query, so the list is left as it is.
            if (ModeloAplicacaoControladorColheitaFlorestalFellerManual.Identidade == null) 
                return;
            
            await CarregarTodosAlarmes().WithSync();
        }
        
        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        protected override Task OnRunStarting(Void input)
        {
            return Task.CompletedTask;
        }

        private async Task CarregarTodosAlarmes()
        {
            // Loading happens only into an empty list, so once alarms are present, repeated calls
            // add nothing twice. A query that returned no items leaves the list empty, and the
            // next call queries again.
            if (ListaAlarmes == null || ListaAlarmes.Count != 0) 
                return;
            
            // The query is scoped to the device of the current controller and to the
            // forest-harvesting application type.
            ObterTodosAlarmesTipoAplicacao comandoObterTodosAlarmes = new ObterTodosAlarmesTipoAplicacao(ModeloAplicacaoControladorColheitaFlorestalFellerManual.Identidade.IdentidadeDispositivo, Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.ColheitaFlorestal, 0, int.MaxValue);

            Result<PaginaResultado<Alarme>, AvisosAlarme> retornoObterTodosAlarmes =
                await this.bus.Send(comandoObterTodosAlarmes, default).WithSync();

            // Items are appended only when the result holds a page. When it holds warnings
            // instead, the list stays unchanged.
            if (retornoObterTodosAlarmes.TryGetValue(out PaginaResultado<Alarme> alarmes, out AvisosAlarme avisos)) 
                ListaAlarmes.AddRange(alarmes.Itens.ToArray().ToList());
        }
    }
}
