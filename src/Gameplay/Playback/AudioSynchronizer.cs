/*
 * Keeps a stem mixer's playback aligned with a target song time by nudging its playback speed.
 * Each Synchronize call advances the targets by the time since they were stamped and measures the
 * control-position error. A three-state machine then decides the adjustment: Idle starts
 * correcting past 3 ms of error, Correcting stops under 1.5 ms, and Settling blocks new
 * corrections until the tempo stream's latency plus a margin has passed. An adjustment reaches the
 * mixer only when it differs from the last one sent.
 */
using Altalor.Core;
using YargCoreAudio = YARG.Core.Audio;

namespace Altalor.Gameplay.Playback;

public sealed class AudioSynchronizer
{
    private const double SYNC_START_SECONDS = 0.003;
    private const double SYNC_STOP_SECONDS = 0.0015;
    private const double SETTLE_MARGIN_SECONDS = 0.025;
    private const double MIN_CORRECTION_TIME_SECONDS = 0.1;
    private const double MAX_CORRECTION_TIME_SECONDS = 0.5;
    private const double CORRECTION_DELAY_MULTIPLIER = 0.1;
    private const float SYNC_CLAMP = 2f;
    private const float MIN_SYNC_SPEED_RATIO = 0.5f;

    private readonly YargCoreAudio.StemMixer _mixer;

    /// <summary>
    /// The adjustment most recently sent to the mixer; ApplyAdjustment compares against it to skip
    /// redundant calls.
    /// </summary>
    private float Adjustment { get; set; }
    private double _settleUntil = double.NegativeInfinity;

    public SyncState State => _state;
    public float EffectiveAdjustment { get; private set; }
    public float StartDelta { get; private set; }
    public float WorstDelta { get; private set; }
    public double Error { get; private set; }
    public double RawControlError { get; private set; }
    public double ControlError { get; private set; }

    private SyncState _state;

    public AudioSynchronizer(YargCoreAudio.StemMixer mixer)
    {
        _mixer = mixer;
    }

    public void Synchronize(double controlTargetTime, double heardTargetTime, float songSpeed, double targetTimestamp)
    {
        var mix = _mixer.GetSyncPosition();
        double now = GameClock.Now;
        // Targets were measured at targetTimestamp, so the elapsed time is scaled to song time;
        // for example, 0.01 s elapsed at speed 1.5 adds 0.015 s.
        double pollProgress = (now - targetTimestamp) * songSpeed;
        controlTargetTime += pollProgress;
        heardTargetTime += pollProgress;

        Error = heardTargetTime - mix.Heard;
        double actualControlError = controlTargetTime - mix.Control;
        if (_state == SyncState.Settling && now >= _settleUntil)
            _state = SyncState.Idle;

        RawControlError = actualControlError;
        ControlError = actualControlError;

        // Outside the song, whether before zero or past the mixer's length, no correction is
        // attempted.
        bool isWithinSongBounds = controlTargetTime >= 0 && controlTargetTime < _mixer.Length && mix.Control < _mixer.Length;
        float adjust = GetCorrectionAdjustment(ControlError, isWithinSongBounds, songSpeed);
        EffectiveAdjustment = adjust;

        RecordCorrection(adjust);
        ApplyAdjustment(songSpeed, adjust);
    }

    private float GetCorrectionAdjustment(double controlError, bool isWithinSongBounds, float songSpeed)
    {
        // Settling waits for earlier speed changes to pass through the tempo stream before the
        // error is trusted again.
        if (!isWithinSongBounds || _state == SyncState.Settling)
            return 0f;

        if (_state == SyncState.Correcting)
        {
            if (Math.Abs(controlError) < SYNC_STOP_SECONDS)
                return 0f;

            return CalculateCorrectionAdjustment(controlError, songSpeed);
        }

        if (Math.Abs(controlError) < SYNC_START_SECONDS)
            return 0f;

        return CalculateCorrectionAdjustment(controlError, songSpeed);
    }

    private float CalculateCorrectionAdjustment(double controlError, float songSpeed)
    {
        double tempoLatency = _mixer.GetTempoStreamLatency();
        // Example: 0.2 s latency gives 0.1 + 0.02 = 0.12 s, within the 0.1 to 0.5 s clamp, so a
        // 0.01 s error yields about 0.083.
        double desiredCorrectionTime = MIN_CORRECTION_TIME_SECONDS + tempoLatency * CORRECTION_DELAY_MULTIPLIER;
        double correctionTime = Math.Clamp(desiredCorrectionTime, MIN_CORRECTION_TIME_SECONDS, MAX_CORRECTION_TIME_SECONDS);
        // At speed 1 the lower bound is max(-2, -0.5) = -0.5. The upper bound is always 2.
        float minSyncRatio = Math.Max(-SYNC_CLAMP, songSpeed * -MIN_SYNC_SPEED_RATIO);
        return Math.Clamp((float)(controlError / correctionTime), minSyncRatio, SYNC_CLAMP);
    }

    public void Reset(float songSpeed)
    {
        Adjustment = 0f;
        EffectiveAdjustment = 0f;
        StartDelta = 0f;
        WorstDelta = 0f;
        Error = 0;
        RawControlError = 0;
        ControlError = 0;
        _state = SyncState.Idle;
        _settleUntil = double.NegativeInfinity;
        _mixer.SetPlaybackSpeed(songSpeed);
    }

    public void Suspend(float songSpeed)
    {
        EffectiveAdjustment = 0f;
        ApplyAdjustment(songSpeed, 0f);
    }

    public void ChangeSongSpeed(float songSpeed)
    {
        // Keeping the current adjustment and marking Correcting means a later zero adjustment
        // still enters Settling.
        _state = Adjustment == 0f ? SyncState.Idle : SyncState.Correcting;
        _settleUntil = double.NegativeInfinity;
        _mixer.SetPlaybackSpeed(songSpeed, Adjustment, forceStreamSpeed: true);
    }

    private void RecordCorrection(float adjustment)
    {
        // The first nonzero adjustment from Idle records the starting error. Later ones keep the
        // largest-magnitude error.
        if (_state == SyncState.Idle && adjustment != 0f)
        {
            StartDelta = (float)ControlError;
            WorstDelta = StartDelta;
            return;
        }

        if (adjustment != 0f && Math.Abs(ControlError) > Math.Abs(WorstDelta))
            WorstDelta = (float)ControlError;
    }

    private void ApplyAdjustment(float songSpeed, float adjustment)
    {
        // Changes under 1e-5 are ignored, so state transitions below happen only on a real change.
        if (MathF.Abs(adjustment - Adjustment) < 1e-5f)
            return;

        // Must be read before Adjustment is overwritten and before the state changes.
        bool correctionEnded = _state == SyncState.Correcting && adjustment == 0f;
        Adjustment = adjustment;
        _mixer.SetPlaybackSpeed(songSpeed, adjustment, forceStreamSpeed: false);

        if (correctionEnded)
            BeginSettling(GameClock.Now);
        else if (adjustment != 0f)
            _state = SyncState.Correcting;
    }

    private void BeginSettling(double now)
    {
        _state = SyncState.Settling;
        _settleUntil = now + _mixer.GetTempoStreamLatency() + SETTLE_MARGIN_SECONDS;
    }

    public enum SyncState
    {
        Idle,
        Correcting,
        Settling
    }
}
