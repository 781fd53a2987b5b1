// Stand-in for YARG.Core's chart model: only the members this game reads.
namespace YARG.Core.Chart;

public enum BeatlineType { Measure, Strong, Weak }

public sealed record Beatline(double Time, BeatlineType Type);

public sealed record Section(double Time, string Name);

public sealed record GuitarNote(int Fret);

public sealed class SongChart
{
    public List<Section> Sections { get; } = [];
    public List<Beatline> Beatlines { get; } = [];
}
