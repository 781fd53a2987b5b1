// Stand-in for YARG.Core's five-fret guitar engine, fed by plain calls: a hit, a miss, star power on/off.
using YARG.Core.Chart;

namespace YARG.Core.Engine
{
    public sealed class EngineStats
    {
        public int Combo { get; internal set; }
        public int ScoreMultiplier { get; internal set; } = 1;
        public bool IsStarPowerActive { get; internal set; }
    }
}

namespace YARG.Core.Engine.Guitar.Gh3
{
    public sealed class Gh3FiveFretGuitarEngine
    {
        public event Action<int, GuitarNote>? OnNoteHit;
        public event Action? OnComboReset;
        public EngineStats EngineStats { get; } = new();

        public void Hit(GuitarNote note)
        {
            EngineStats.Combo++;
            UpdateMultiplier();
            OnNoteHit?.Invoke(EngineStats.Combo, note);
        }

        // The reset is raised before the multiplier drops, so listeners read the broken streak's.
        public void Miss()
        {
            EngineStats.Combo = 0;
            OnComboReset?.Invoke();
            UpdateMultiplier();
        }

        public void SetStarPower(bool active)
        {
            EngineStats.IsStarPowerActive = active;
            UpdateMultiplier();
        }

        private void UpdateMultiplier() => EngineStats.ScoreMultiplier =
            Math.Min(4, 1 + EngineStats.Combo / 10) * (EngineStats.IsStarPowerActive ? 2 : 1);
    }
}
