using YARG.Core;

namespace Altalor.Songs;

// How hard a song's chart is at one difficulty, in stars.
public sealed record DifficultyRating(int Stars, Difficulty Difficulty);
