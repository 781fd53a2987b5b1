using YARG.Core.Song;

namespace Altalor.Songs;

// Who a song is credited to: "ARTIST (1979)", and for a cover, who covered it.
public sealed record SongCredits(bool IsCover, string ArtistWithYear, string? CoverArtist)
{
    public static SongCredits For(SongEntry song)
    {
        var artist = song.Artist.Original;
        var withYear = song.Year.Length > 0 ? $"{artist} ({song.Year})" : artist;
        var isCover = !song.IsMaster;
        return new(isCover, withYear, isCover && song.CoverArtist.Length > 0 ? song.CoverArtist : null);
    }
}
