using Godot;

namespace Altalor.Core;

// Monotonic seconds from the engine's clock.
public static class GameClock
{
    public static double Now => Time.GetTicksUsec() / 1_000_000.0;
}
