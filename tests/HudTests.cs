/*
 * Checks the HUD popups and the victory sequence by stepping the shared Game clock. The tests read
 * label alpha, label text after translation and the sound players that appear under App. Labels
 * returns only a node's direct label children, so an empty result means the popup's labels were
 * freed, not just hidden.
 */
using Altalor.Gameplay.Hud;
using Godot;
using YARG.Core.Song;

namespace Altalor.Tests;

public class HudTests
{
    private readonly Game _game = new();

    private List<Label> Labels(Node node) => node.GetChildren().OfType<Label>().ToList();

    [Fact]
    public void SongIntroCreditsAnOriginalAndACoverThenFadesAndFrees()
    {
        var hud = _game.Add(new HudPopups());
        // An original entry gives title, BY, then the uppercased artist with the year in
        // parentheses. The labels are half faded in at 0.35 s, fully shown at 1 s and freed by 3.8
        // s.
        hud.ShowSongIntro(new SongEntry("Neon Tide", "Voltline", "1976"));
        _game.RunTo(0.35);
        Assert.Equal(["NEON TIDE", "BY", "VOLTLINE (1976)"], _game.Texts());
        Assert.All(Labels(hud), l => Assert.InRange(l.Modulate.A, 0.4f, 0.6f));
        _game.RunTo(1);
        Assert.All(Labels(hud), l => Assert.Equal(1f, l.Modulate.A));
        _game.RunTo(3.8);
        Assert.Empty(Labels(hud));

        // A cover entry with an empty year switches to the "as made famous by" and "covered by"
        // lines, with no parentheses.
        hud.ShowSongIntro(new SongEntry("Iron Halo", "Ashgrove", "", isMaster: false, coverArtist: "The Band"));
        _game.RunTo(4.5);
        Assert.Equal(["IRON HALO", "AS MADE FAMOUS BY", "ASHGROVE", "COVERED BY", "THE BAND"], _game.Texts());
    }

    [Fact]
    public void StarPowerBurstIsCentredRunsItsCourseAndIsReplacedByANoteStreak()
    {
        var hud = _game.Add(new HudPopups());
        hud.ShowStarPowerReady();
        _game.RunTo(1);
        var label = Labels(hud).Single();
        Assert.Equal("STAR POWER READY", label.Tr(label.Text));
        // The label's centre must sit at x 640, within one unit.
        Assert.Equal(640f, label.Position.X + label.Size.X / 2f, 1);
        _game.RunTo(2.7);
        Assert.Empty(Labels(hud));

        // A note streak shown while the burst is up replaces it: by 3.5 s the streak is the only
        // visible text.
        hud.ShowStarPowerReady();
        _game.RunTo(3);
        hud.ShowNoteStreak(50);
        _game.RunTo(3.5);
        Assert.Equal(["50 NOTE STREAK"], _game.Texts());
    }

    [Fact]
    public void YouRockPlaysItsSoundsLettersAndFlamesOnTheMarks()
    {
        var sequence = _game.Add(new YouRockSequence());
        double? cleared = null;
        sequence.HighwayCleared += () => cleared = _game.Now;
        // Keyed by player node, so each player is recorded once, at the time it first appears.
        var sounds = new Dictionary<Node, (double, string)>();
        // Steps a frame at a time, noting each sound player when it appears, at its nearest half second.
        void PlayTo(double time)
        {
            for (; _game.Now < time; _game.RunTo(_game.Now + 1 / 60.0))
                foreach (var p in _game.App.GetChildren().OfType<AudioStreamPlayer>())
                    sounds.TryAdd(p, (Math.Round(_game.Now * 2) / 2, p.Stream!.ResourcePath.Split('/')[^1]));
        }
        // Flames appear as soon as the task starts. The highway clears at 0.5 s, and by 2.1 s the
        // flames are gone and there are eight labels, one per character of "YOU ROCK" including
        // the space.
        var task = sequence.PlayAsync(GD.Load<SpriteFrames>(YouRockSequence.FlamesPath), "YOU ROCK");
        Assert.Contains(Game.All(sequence), n => n is AnimatedSprite2D);
        PlayTo(2.1);
        Assert.Equal(0.5, cleared!.Value, 1);
        Assert.Equal(8, Game.All(sequence).OfType<Label>().Count());
        Assert.DoesNotContain(Game.All(sequence), n => n is AnimatedSprite2D);
        PlayTo(8.4);
        Assert.DoesNotContain(Game.All(sequence), n => n is Label);
        // Sounds appear in first-appearance order with their half-second marks, and by 8.4 s the
        // task has completed.
        Assert.Equal([(0, "VictoryExplosion.wav"), (0.5, "VictoryCrowdCheer.wav"), (2, "VictoryCrowdCheer.wav"),
            (2, "VictoryJiggle.wav"), (8, "VictoryLetterInto.wav")], sounds.Values);
        Assert.True(task.IsCompleted);
    }
}
