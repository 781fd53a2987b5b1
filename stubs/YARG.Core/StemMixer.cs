// Stand-in for YARG.Core's audio mixer: a device that plays for Length seconds, its position advancing on
// the clock it is handed at the speed set, plus the sync adjustment.
namespace YARG.Core.Audio;

public readonly record struct SyncPosition(double Control, double Heard);

public sealed class StemMixer(double length, Func<double> clock, double tempoStreamLatency = 0.05)
{
    private double _position, _since, _rate = 1;
    private bool _playing;

    public double Length { get; } = length;

    public double Position
    {
        get => _playing ? Math.Min(Length, _position + (clock() - _since) * _rate) : _position;
        set { _position = value; _since = clock(); }
    }

    public void Play() { Position = Position; _playing = true; }

    public void SetPlaybackSpeed(float speed) => SetPlaybackSpeed(speed, 0f, true);

    public void SetPlaybackSpeed(float speed, float adjustment, bool forceStreamSpeed)
    {
        Position = Position;
        _rate = speed + adjustment;
    }

    public double GetTempoStreamLatency() => tempoStreamLatency;

    public SyncPosition GetSyncPosition() => new(Position, Position - tempoStreamLatency);
}
