/*
 * Maps each forest-harvesting alarm identity to a display name and one of three priority labels,
 * held in a static dictionary that is built once, when the class is first used.
 */
using System.Collections.Generic;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial.Dados
{
    public static class AlarmDefinitions
    {
        /// <summary>
        /// These three constants are reused as the second tuple item below, so every entry's
        /// priority is one of these strings.
        /// </summary>
        public const string AltaPrioridade = "Alta Prioridade";
        public const string MediaPrioridade = "Média Prioridade";
        public const string BaixaPrioridade = "Baixa Prioridade";

        /// <summary>
        /// Item1 is the display text and Item2 the priority label. A duplicate key here would throw
        /// during type initialization, and the indexer throws KeyNotFoundException for an identity
        /// that is not listed.
        /// </summary>
        public static readonly Dictionary<IdentidadeAlarme, (string, string)> Alarms = new()
        {
            {FabricaIdentidadeAlarmeColheitaFlorestal.Nenhum, ("Nenhum", BaixaPrioridade) },
            {FabricaIdentidadeAlarmeColheitaFlorestal.VelocidadeMaxima, ("Velocidade Maxima", MediaPrioridade) },
            {FabricaIdentidadeAlarmeColheitaFlorestal.VelocidadeAngularMaxima, ("Velocidade Angular Maxima", MediaPrioridade) },
            {FabricaIdentidadeAlarmeColheitaFlorestal.AmperMaximo, ("Amper Máximo", AltaPrioridade) },
            {FabricaIdentidadeAlarmeColheitaFlorestal.PerdaSinalGps, ("Sinal GPS Perdido", AltaPrioridade) },
            {FabricaIdentidadeAlarmeColheitaFlorestal.EletronicaDesconectada, ("Eletronica Desconectada", AltaPrioridade) }
        };
    }
}
