/*
 * Exercises gameplay pieces fed by a GameplaySession: the highway's fretbar and sidebar layers,
 * the practice section text, audio drift correction, the result percentage and streak breaks. Most
 * tests build a chart through Play, which puts the session's runner into the shared Game tree and
 * starts it at a song time. They then step frames with RunTo and check recorded draw calls or node
 * state. The result and streak tests work on their objects directly, with no frame stepping.
 */
using Altalor.Gameplay;
using Altalor.Gameplay.Highway;
using Altalor.Gameplay.Hud;
using Altalor.Gameplay.Playback;
using Godot;
using YARG.Core;
using YARG.Core.Chart;
using YARG.Core.Engine.Guitar.Gh3;
using YARG.Core.Song;

namespace Altalor.Tests;

public class GameplayTests
{
    private readonly Game _game = new();

    /// <summary>
    /// The given lines become the chart's beatlines before the session is built, and the runner
    /// joins the tree before Start, so each tree step advances it.
    /// </summary>
    private GameplaySession Play(double start, PracticeSettings? practice = null, params Beatline[] lines)
    {
        var chart = new SongChart();
        chart.Beatlines.AddRange(lines);
        var session = new GameplaySession(chart, 60, practice);
        _game.Add(session.Runner);
        session.Runner.Start(start);
        return session;
    }

    [Fact]
    public void FretbarsRunFromTheHorizonToThePlaylineAndBackWhenTimeRunsBackwards()
    {
        var session = Play(0, null, new(1.0, BeatlineType.Measure), new(1.5, BeatlineType.Strong),
            new(1.75, BeatlineType.Weak), new(4.0, BeatlineType.Measure));
        var view = _game.Add(new HighwayView(session));
        var layer = view.GetChildren().OfType<FretbarLayer>().Single();
        _game.RunTo(0.1);
        // The line at 4 s is past the horizon; the others shrink and fade towards it.
        var draws = layer.DrawCalls;
        // Draw calls run from the farthest line to the nearest, so reversing them gives the 1.0,
        // 1.5 and 1.75 s lines in order; the 4.0 s line has no call.
        Assert.Equal(["fretbar_measure.png", "fretbar_beat.png", "fretbar_half.png"],
            draws.Select(d => d.Texture!.ResourcePath.Split('/')[^1]).Reverse());
        // draws[0] is the farthest line, so it must be narrower, higher on screen and fainter than
        // draws[2], the nearest.
        Assert.True(draws[0].Rect.Size.X < draws[2].Rect.Size.X && draws[0].Rect.Position.Y < draws[2].Rect.Position.Y);
        Assert.True(draws[0].Colors[0].A < draws[2].Colors[0].A);
        // The nearest line's Y must grow by 0.5 s as it moves down towards the playline.
        var y = draws[^1].Rect.Position.Y;
        _game.RunTo(0.5);
        Assert.True(layer.DrawCalls[^1].Rect.Position.Y > y);
        _game.RunTo(1.2);
        // By 1.2 s the 1.0 s line has passed the playline and is no longer drawn.
        Assert.Equal(2, layer.DrawCalls.Count);
        // Forward past the first three lines, which leaves the last, then back to the start.
        session.Runner.Start(2.5);
        // RunTo counts Game time, not song time, so this is only a short step after restarting at
        // song time 2.5; only the 4.0 s line is left.
        _game.RunTo(1.3);
        Assert.Single(layer.DrawCalls);
        // Restarting at song time 0.1 brings back the same three lines as at the start.
        session.Runner.Start(0.1);
        _game.RunTo(1.4);
        Assert.Equal(3, layer.DrawCalls.Count);
    }

    [Fact]
    public void SidebarsMirrorEachOtherAtTheLaneEdges()
    {
        var view = _game.Add(new HighwayView(Play(0)));
        _game.RunTo(0.1);
        var draws = view.GetChildren().OfType<SidebarLayer>().Single().DrawCalls;
        // Calls 0 and 1 are one side and calls 2 and 3 the other, paired by index.
        Assert.Equal(4, draws.Count);
        // Left and right quads: each point mirrored about x 640, the top fading in.
        for (var quad = 0; quad < 2; quad++)
            for (var i = 0; i < 4; i++)
                Assert.Equal(1280f, draws[quad].Points[i].X + draws[quad + 2].Points[i].X, 2);
        Assert.Equal([0f, 0f, 1f, 1f], draws[0].Colors.Select(c => c.A));
    }

    [Fact]
    public void PracticeSectionTextFadesInCrossFadesAndFadesOutForGood()
    {
        // Practice runs from 5 to 25 s. The text starts on Intro because 5 lies between the Intro
        // section at 0 and the Verse section at 10.
        var session = Play(3, new PracticeSettings(5, 25));
        session.Chart.Sections.AddRange([new Section(0, "Intro"), new Section(10, "Verse"), new Section(20, "Chorus")]);
        var text = _game.Add(new PracticeSectionText(session));
        _game.RunTo(1.9);
        Assert.Equal(0f, text.Modulate.A);
        _game.RunTo(2.6);
        Assert.Equal(("Intro", 1f), (text.Text, text.Modulate.A));
        // Intro is fully faded out before Verse fades in, which is the cross-fade.
        _game.RunTo(7.6);
        Assert.Equal(("Intro", 0f), (text.Text, text.Modulate.A));
        _game.RunTo(8.6);
        Assert.Equal(("Verse", 1f), (text.Text, text.Modulate.A));
        // Alpha stays at 0 at both later times, so the text does not come back for Chorus or after
        // the practice end.
        _game.RunTo(23);
        Assert.Equal(0f, text.Modulate.A);
        _game.RunTo(26);
        Assert.Equal(0f, text.Modulate.A);
    }

    [Fact]
    public void TheRunnerCorrectsAudioDriftAndSettles()
    {
        var runner = Play(0).Runner;
        // Moving the mixer 40 ms back from the runner's clock creates drift. Within about a frame,
        // the synchronizer must be correcting with a positive adjustment.
        runner.Mixer.Position -= 0.040;
        _game.RunTo(0.02);
        Assert.Equal(AudioSynchronizer.SyncState.Correcting, runner.Synchronizer.State);
        Assert.True(runner.Synchronizer.EffectiveAdjustment > 0);
        // By 0.5 s the synchronizer has left Correcting with under 1.5 ms of error, and by 1 s it
        // is Idle.
        _game.RunTo(0.5);
        Assert.NotEqual(AudioSynchronizer.SyncState.Correcting, runner.Synchronizer.State);
        Assert.True(Math.Abs(runner.Synchronizer.ControlError) < 0.0015);
        _game.RunTo(1);
        Assert.Equal(AudioSynchronizer.SyncState.Idle, runner.Synchronizer.State);
    }

    [Fact]
    public void PercentHitTruncatesAndCountsAnEmptyChartAsFull()
    {
        // Only the hit and total counts vary between results.
        SongResult Result(int hit, int total) =>
            new(new SongEntry("Song", "Artist"), Difficulty.Expert, true, 0, 0, hit, total, 0, 0, 0, 1);
        // 2 of 3 is 66.67 percent and must give 66, truncated rather than rounded to 67. 0 of 0
        // gives 100 instead of dividing by zero.
        Assert.Equal(66, Result(2, 3).PercentHit);
        Assert.Equal(100, Result(0, 0).PercentHit);
    }

    [Fact]
    public void StreakBreaksReportTheMultiplierHalvedUnderStarPower()
    {
        var engine = new Gh3FiveFretGuitarEngine();
        var tracker = new StreakTracker(engine);
        var broken = new List<int>();
        tracker.Broken += broken.Add;
        // After 25 hits, the first miss reports 3. The second miss has no streak to break, so it
        // adds nothing and LastResetBrokeStreak is false.
        for (var i = 0; i < 25; i++) engine.Hit(new GuitarNote(1));
        engine.Miss();
        engine.Miss();
        Assert.False(tracker.LastResetBrokeStreak);
        engine.SetStarPower(true);
        // One hit under star power followed by a miss reports 1, so the list ends as 3 then 1.
        engine.Hit(new GuitarNote(1));
        engine.Miss();
        Assert.Equal([3, 1], broken);
    }
}
