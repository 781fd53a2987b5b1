namespace Altalor.Gameplay;

// How one chart section went.
public sealed record SectionResult(string Name, int NotesHit, int TotalNotes);
