// Stand-in for YARG.Core's songs: only the members this game reads.
namespace YARG.Core
{
    public enum Difficulty { Easy, Medium, Hard, Expert }
}

namespace YARG.Core.Song
{
    public readonly record struct SortString(string Original);

    public sealed class SongEntry(string name, string artist, string year = "", bool isMaster = true,
        string coverArtist = "")
    {
        public SortString Name { get; } = new(name);
        public SortString Artist { get; } = new(artist);
        public string Year { get; } = year;
        // False for a cover version.
        public bool IsMaster { get; } = isMaster;
        public string CoverArtist { get; } = coverArtist;
    }
}
