namespace Altalor.Online;

// A player's public profile as the server sends it; the lists are never null.
public sealed class Profile
{
    public string Username { get; init; } = "";
    public DiscordInfo? Discord { get; init; }
    public bool Online { get; init; }
    public int GlobalRank { get; init; }
    public double TotalPp { get; init; }
    public int Plays { get; init; }
    public int Attempts { get; init; }
    public int OnlineSeconds { get; init; }
    public List<PlayRow> TopPlays { get; init; } = [];
    public bool MoreTopPlays { get; init; }
    public List<PlayRow> RecentPlays { get; init; } = [];
}

public sealed record DiscordInfo(string Avatar, string Name);

// Accuracy is a percentage, e.g. 97.5.
public sealed record PlayRow(string Song, string Artist, string Difficulty, int Score, double Accuracy, double Pp);
