/*
 * Builds an immutable, display-ready alarm record by looking up an alarm identity in
 * AlarmDefinitions.Alarms and formatting a timestamp as zero-padded date and time strings.
 * Equality and hashing use all five resulting fields.
 */
using System;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.MenuInicial.Dados;

public readonly struct AlarmData : IEquatable<AlarmData>
{
    public AlarmData(IdentidadeAlarme identidadeAlarme, DateTime date, bool alarmeResumido)
    {
        Name = string.Empty;
        Date = string.Empty;
        Time = string.Empty;
        Prioridade = string.Empty;
        AlarmeResumido = false;
        // An unknown identity leaves every string empty and AlarmeResumido false, ignoring the
        // given date and flag.
        if (!AlarmDefinitions.Alarms.TryGetValue(identidadeAlarme, out var alarme))
        {
            return;
        }

        Name = alarme.Item1;
        Prioridade = alarme.Item2;

        // Components are zero-padded: day 5 and month 3 give "05/03", and hour 9 with minute 7
        // give "09:07" below.
        Date = $"{date.Day:00}/{date.Month:00}/{date.Year:0000}";
        Time = $"{date.Hour:00}:{date.Minute:00}:{date.Second:00}";
        AlarmeResumido = alarmeResumido;
    }

    public string Name { get; }
    public string Date { get; }
    public string Time { get; }
    public string Prioridade { get; }
    public bool AlarmeResumido { get; }

    public static bool operator ==(AlarmData left, AlarmData right) => left.Equals(right);
    public static bool operator !=(AlarmData left, AlarmData right) => !(left == right);

    public override bool Equals(object? obj) => obj is AlarmData data && Equals(data);

    public override int GetHashCode() => HashCode.Combine(Name, Date, Time, Prioridade, AlarmeResumido);

    public bool Equals(AlarmData other)
    {
        // Compares formatted text, so timestamps differing only below one second are equal.
        return Name == other.Name && Date == other.Date && Time == other.Time && Prioridade == other.Prioridade && AlarmeResumido == other.AlarmeResumido;
    }
}
