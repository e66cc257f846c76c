/*
 * Builds an immutable dependency container for the forest-harvest application by passing a fixed
 * list of registrations to the ImmutableContainerBuilder base. The list holds one singleton, the
 * device monitor, so every consumer resolved from this container shares a single instance of it.
 * Every other entry is transient: data-initialisation helpers, the presentation models of each
 * harvest module (none, harvester, forwarder, feller, skidder), each module's configuration and
 * navigation models, the start-menu screens and the application startup type. Most entries also
 * call WithAbstractions. The device monitor, the three initialisation helpers and the start-menu
 * options model do not. The class adds no state or behaviour beyond that list.
 */
using System.Collections.Generic;
using Solribex.Framework.Infraestrutura.DependencyInversion;
using Solribex.Infraestrutura.Dependency;
using Solribex.Maquina.Controladores.Colheita.ModeloApresentacao.Aplicativos.InicializacaoDados;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.InicializacaoDados;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalFeller;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalFeller.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalForwarder;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalForwarder.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalHarvester;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalNenhum;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.DependencyInversion
{
    /// <summary>
    /// Sealed, with one parameterless constructor, so the registration set can't be altered by
    /// subclassing or by callers.
    /// </summary>
    public sealed class ControladorModeloApresentacaoAplicativoColheitaFlorestal : ImmutableContainerBuilder
    {
        /// <summary>
        /// The registrations go straight to the base constructor; because GetRegistrations is an
        /// iterator, none of its entries is produced until the base enumerates the sequence.
        /// </summary>
        public ControladorModeloApresentacaoAplicativoColheitaFlorestal() : base(GetRegistrations()) { }

        /// <summary>
        /// Yields registrations in source order, and each yield return runs only when the consumer
        /// advances to it, so calling the method does no work by itself. Adding an entry here is
        /// how a type becomes resolvable through this container.
        /// </summary>
        private static IEnumerable<ContainerRegistration> GetRegistrations()
        {
            // Controladores
            yield return CreateSingleton<MonitorDispositivos>();

            // InicializacaoDados
            yield return CreateTransient<ComunicacaoSensorAnalogico>();
            // ComunicacaoPortaSerial and SelecaoTipoSensorPosicao, like ComunicacaoSensorAnalogico
            // above, are transient with no WithAbstractions call, so each resolution builds a
            // fresh instance registered only as CreateTransient returns it.
            yield return CreateTransient<ComunicacaoPortaSerial>();
            yield return CreateTransient<SelecaoTipoSensorPosicao>();

            // ModuloColheitaFlorestalNenhum
            yield return CreateTransient<ModeloApresentacaoColheitaFlorestalNenhum>().WithAbstractions();

            // ModuloColheitaFlorestalHarvester
            yield return CreateTransient<ModeloApresentacaoColheitaFlorestalHarvester>().WithAbstractions();

            // ModuloColheitaFlorestalForwarder
            yield return CreateTransient<ModeloApresentacaoColheitaFlorestalForwarder>().WithAbstractions();

            // ModuloColheitaFlorestalFeller
            yield return CreateTransient<ModeloApresentacaoColheitaFlorestalFeller>().WithAbstractions();
            

            // ModuloColheitaFlorestalSkidder
            yield return CreateTransient<ModeloApresentacaoColheitaFlorestalSkidder>().WithAbstractions();
            


            // Each machine type (feller, forwarder, harvester, skidder) gets the same six models:
            // option, general, operation, map and report configuration, plus navigation. All six
            // are transient and call WithAbstractions.
            yield return CreateTransient<ModeloApresentacaoConfiguracaoOpcaoFeller>().WithAbstractions();            
            yield return CreateTransient<ModeloApresentacaoConfiguracaoFeller>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoConfiguracaoOperacaoFeller>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoConfiguracaoMapaFeller>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoConfiguracaoRelatorioFeller>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoNavegacaoFeller>().WithAbstractions();

            yield return CreateTransient<ModeloApresentacaoConfiguracaoOpcaoForwarder>().WithAbstractions();            
            yield return CreateTransient<ModeloApresentacaoConfiguracaoForwarder>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoConfiguracaoOperacaoForwarder>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoConfiguracaoMapaForwarder>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoConfiguracaoRelatorioForwarder>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoNavegacaoForwarder>().WithAbstractions();


            yield return CreateTransient<ModeloApresentacaoConfiguracaoOpcaoHarvester>().WithAbstractions();            
            yield return CreateTransient<ModeloApresentacaoConfiguracaoHarvester>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoConfiguracaoOperacaoHarvester>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoConfiguracaoMapaHarvester>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoConfiguracaoRelatorioHarvester>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoNavegacaoHarvester>().WithAbstractions();

            
            // These are the same six skidder models as in the other groups, listed in a different
            // order, so compare groups by name rather than by position.
            yield return CreateTransient<ModeloApresentacaoConfiguracaoOperacaoSkidder>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoConfiguracaoMapaSkidder>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoConfiguracaoRelatorioSkidder>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoNavegacaoSkidder>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoConfiguracaoSkidder>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoConfiguracaoOpcaoSkidder>().WithAbstractions();

            // Menu Inicial Colheita Floresta
            yield return CreateTransient<MenuInicial.ModeloApresentacaoOpcoesControladorColheitaFlorestal>();
            // The three start-menu screens (home, installation selection and work-data selection)
            // call WithAbstractions. The options model above them is registered under its
            // namespace-qualified name without that call.
            yield return CreateTransient<ModeloApresentacaoTelaInicialColheitaFlorestal>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoTelaSelecaoInstalacaoColheitaFlorestal>().WithAbstractions();
            yield return CreateTransient<ModeloApresentacaoTelaSelecaoDadosTrabalhoColheitaFlorestal>().WithAbstractions();

            // The startup type closes the sequence; like the module models it is transient and
            // calls WithAbstractions.
            yield return CreateTransient<AplicativoColheitaFlorestalStartup>().WithAbstractions();
        }
    }
}
