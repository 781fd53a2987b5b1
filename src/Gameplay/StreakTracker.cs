using YARG.Core.Chart;
using YARG.Core.Engine;
using YARG.Core.Engine.Guitar.Gh3;

namespace Altalor.Gameplay;

/// <summary>
/// Tracks how long the player kept a streak going into each combo break.
///
/// Any hit marks the combo as streaking, and a ComboReset while streaking
/// reports how long the broken streak was (in multiplier steps).
///
/// The length is the current score multiplier, halved while star power is
/// active.
/// </summary>
public sealed class StreakTracker
{
	public event Action<int>? Broken;
	public bool LastResetBrokeStreak { get; private set; }

	private readonly Gh3FiveFretGuitarEngine _engine;

	public StreakTracker(Gh3FiveFretGuitarEngine engine)
	{
		_engine = engine;
		engine.OnNoteHit      += (_, _) => _streaking = true;
		engine.OnComboReset   += OnComboReset;
	}

	private bool _streaking;

	private void OnComboReset()
	{
		// This is overwritten on every reset, so a second reset with no hit since the last one
		// reports false.
		LastResetBrokeStreak = _streaking;
		_streaking           = false;
		if (!LastResetBrokeStreak) return;

		var stats  = _engine.EngineStats;
		var length = stats.IsStarPowerActive ? stats.ScoreMultiplier / 2 : stats.ScoreMultiplier;
		// Halving can reach zero, for example multiplier 1 under star power. The floor keeps every
		// reported break at least 1.
		Broken?.Invoke(Math.Max(1, length));
	}
}
