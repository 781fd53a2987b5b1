using Altalor.Core;
using Altalor.Gameplay.Playback;
using Godot;
using YARG.Core.Audio;
using YARG.Core.Chart;

namespace Altalor.Gameplay;

public sealed record PracticeSettings(double StartTime, double EndTime);

// One song being played: its chart, the practice range if any, and the runner that plays it.
public sealed class GameplaySession(SongChart chart, double songLength, PracticeSettings? practice = null)
{
    public SongChart Chart { get; } = chart;
    public PracticeSettings? Practice { get; } = practice;
    public SongRunner Runner { get; } = new(new StemMixer(songLength, () => GameClock.Now));
}

// Advances the song time on the game clock and keeps the audio in time with it each frame.
public sealed partial class SongRunner : Node
{
    private double _lastNow;

    private SongRunner() { }

    public SongRunner(StemMixer mixer)
    {
        Mixer = mixer;
        Synchronizer = new AudioSynchronizer(mixer);
    }

    public StemMixer Mixer { get; }
    public AudioSynchronizer Synchronizer { get; }
    public bool Started { get; private set; }
    public double SongTime { get; private set; }
    public float SongSpeed { get; private set; } = 1f;

    // The mixer reads ahead by its tempo-stream latency, so what is heard matches the song time.
    private double ControlTarget => SongTime + Mixer.GetTempoStreamLatency();

    public void Start(double songTime = 0)
    {
        SongTime = songTime;
        _lastNow = GameClock.Now;
        Mixer.Position = ControlTarget;
        Synchronizer.Reset(SongSpeed);
        Mixer.Play();
        Started = true;
    }

    public void ChangeSongSpeed(float speed)
    {
        SongSpeed = speed;
        Synchronizer.ChangeSongSpeed(speed);
    }

    public override void _Process(double delta)
    {
        if (!Started) return;
        double now = GameClock.Now;
        SongTime += (now - _lastNow) * SongSpeed;
        _lastNow = now;
        Synchronizer.Synchronize(ControlTarget, SongTime, SongSpeed, now);
    }
}
