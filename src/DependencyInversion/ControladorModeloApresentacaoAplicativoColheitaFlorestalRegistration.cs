using System.Collections.Generic;
using Solribex.Maquina.Controladores.Colheita.ModeloApresentacao.Aplicativos.InicializacaoDados;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.InicializacaoDados;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalFeller;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalFeller.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalForwarder;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalForwarder.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalNenhum;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial.Dados;
using Solribex.Framework.Infraestrutura.DependencyInversion;
using Solribex.Infraestrutura.Dependency;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.DependencyInversion
{
    /// <summary>
    /// Classe reponsavel por gerenciar o registro de dependencias do namespace
    /// </summary>
    public sealed class ControladorModeloApresentacaoAplicativoColheitaFlorestalRegistration : ImmutableContainerBuilder
    {
        /// <summary>
        /// Construtor padrão
        /// </summary>
        public ControladorModeloApresentacaoAplicativoColheitaFlorestalRegistration()
            : base(GetRegistrations())
        {
        }

        /// <summary>
        /// Metodo responsavel por obter o registro das dependencias do namespace
        /// </summary>
        private static IEnumerable<ContainerRegistration> GetRegistrations()
        {
            // Registros de dependencias para isolamento do cliente, se faz necessario o register pois ele tem valor diferente de default no construtor
            // Sempre registrar de forma que ele não seja singleton
            yield return CreateTransient<ComunicacaoSensorAnalogico>();
            // Both communication types are created new on every resolve, so each consumer gets its
            // own link instance and no link state is shared between screens.
            yield return CreateTransient<ComunicacaoPortaSerial>();

            // Registros para adaptação de interface ICarroselMenu
            yield return CreateTransient<ModuloColheitaFlorestalNenhum.ModeloApresentacaoColheitaFlorestalNenhum>();
            // WithAbstractions also exposes each manual configuration model through the interfaces
            // it implements, so a consumer asking for an interface such as ICarroselMenu can
            // receive these; the Nenhum model above has no WithAbstractions and is only resolvable
            // by its concrete type.
            yield return CreateTransient<ModeloApresentacaoConfiguracaoColheitaFlorestalHarvesterManual>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoConfiguracaoColheitaFlorestalForwarderManual>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoConfiguracaoColheitaFlorestalFellerManual>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoConfiguracaoColheitaFlorestalSkidderManual>().WithAbstractions();

            // Registros dos modelos de configuração
            yield return CreateTransient<ModeloApresentacaoConfiguracaoFeller>();
            // Configuration and navigation models are transient, so reopening a module screen
            // builds fresh state instead of reusing values left by an earlier visit.
            yield return CreateTransient<ModeloApresentacaoNavegacaoFeller>();

            yield return CreateTransient<ModeloApresentacaoConfiguracaoForwarder>();
            yield return CreateTransient<ModeloApresentacaoNavegacaoForwarder>();

            yield return CreateTransient<ModeloApresentacaoConfiguracaoHarvester>();
            yield return CreateTransient<ModeloApresentacaoNavegacaoHarvester>();

            // The order in which the skidder pair is registered differs from the other modules,
            // but each entry is a separate concrete type, so the sequence does not change which
            // one is resolved.
            yield return CreateTransient<ModeloApresentacaoNavegacaoSkidder>();
            yield return CreateTransient<ModeloApresentacaoConfiguracaoSkidder>();

            // Registros de dependencias para isolamento do cliente, se faz necessario o register pois ele tem valor diferente de default no construtor
            // Sempre registrar de forma que ele não seja singleton
            yield return CreateTransient<ModeloApresentacaoOpcoesControladorColheitaFlorestal>();
            // These are transient like the rest, so each resolve of the start menu or options
            // screen gets a new model.
            yield return CreateTransient<ModeloApresentacaoTelaInicialColheitaFlorestal>();

            // Registros de dependencias para isolamento do cliente, se faz necessario o register pois ele tem valor diferente de default no construtor
            // Sempre registrar de forma que ele não seja singleton
            yield return CreateTransient<ModeloApresentacaoTelaSelecaoInstalacaoColheitaFlorestal>();
            // The installation and work-data selection screens are also created per resolve, so a
            // cancelled selection leaves nothing behind for the next opening.
            yield return CreateTransient<ModeloApresentacaoTelaSelecaoDadosTrabalhoColheitaFlorestal>();

            // Registro de iniciação das variaveis do ciclo
            yield return CreateTransient<AplicativoColheitaFlorestalStartup>().WithAbstractions();

            // Registro de dependencias para ciclo de log
            yield return CreateTransient<ModeloApresentacaoRelatorio>();
            yield return CreateTransient<ModuloColheitaFlorestalHarvester.Dados.ModeloApresentacaoRelatorio>();

            // Registro de dependencias para ciclo de alarmes
            yield return CreateTransient<ModeloApresentacaoAlarmes>();
        }
    }
}
