using YARG.Core;
using YARG.Core.Song;

namespace Altalor.Gameplay;

/// <summary>
/// The outcome of a played song.
/// </summary>
public sealed record SongResult(
	SongEntry Song,
	Difficulty Difficulty,
	bool      Passed,
	int       Score,
	int       Stars,
	int       NotesHit,
	int       TotalNotes,
	int       BestStreak,
	int       StarPowerPhrasesHit,
	int       StarPowerPhrasesTotal,
	double    AverageMultiplier)
{
	/// <summary>
	/// True when the result must not be recorded as statistics.
	/// </summary>
	public bool ExcludeFromRecords { get; init; }
	public IReadOnlyList<SectionResult> Sections { get; init; } = [];
	public double? AverageHitOffsetMs { get; init; }
	/// <summary>
	/// Unstable rate. Null when it could not be determined.
	/// </summary>
	public double? UnstableRate { get; init; }
	/// <summary>
	/// Truncates toward zero, so 2 of 3 notes gives 66. A chart with no notes counts as 100 instead
	/// of dividing by zero.
	/// </summary>
	public int PercentHit => TotalNotes == 0 ? 100 : NotesHit * 100 / TotalNotes;
}
