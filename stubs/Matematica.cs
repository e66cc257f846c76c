// Stand-in for the platform's mathematics library (Solribex.Mathematics): units, positions,
// the platform's clock and the drawn map.
namespace Solribex.Mathematics.Model.Dimensions.Length
{
    public readonly record struct Metre(double Value);
}

namespace Solribex.Mathematics.Model.Dimensions.Speed
{
    public readonly record struct KilometrePerHour(float Value);

    public readonly record struct ArcDegreePerSecond(double Value);
}

namespace Solribex.Mathematics.Model.Dimensions.PlaneAngle
{
    public readonly record struct ArcDegree(double Value);
}

namespace Solribex.Mathematics.Model.Geographic
{
    using Solribex.Mathematics.Model.Dimensions.PlaneAngle;

    public readonly record struct Position2D(ArcDegree Latitude, ArcDegree Longitude);
}

namespace Solribex.Mathematics.Model.TimeDate
{
    /// <summary>A moment as the platform keeps it: milliseconds since 2000-01-01, in UTC.</summary>
    public readonly record struct SolribexEpochDateTime(long Milissegundos)
    {
        private static readonly DateTime Epoca = new(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static SolribexEpochDateTime Now => De(DateTime.UtcNow);

        public static SolribexEpochDateTime De(DateTime data)
            => new((long)((data.Kind == DateTimeKind.Local ? data.ToUniversalTime() : data) - Epoca).TotalMilliseconds);

        public DateTime ToDateTime() => Epoca.AddMilliseconds(Milissegundos);
    }
}

namespace Solribex.Mathematics.Model.GeoMapping
{
    using Solribex.Mathematics.Model.Geographic;

    /// <summary>The shapes drawn on the map screen, each a closed line of positions.</summary>
    public class ShapeMap
    {
        public List<List<Position2D>> Formas { get; set; } = [];
    }
}
