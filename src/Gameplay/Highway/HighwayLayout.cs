using Godot;

namespace Altalor.Gameplay.Highway;

// The lane in perspective on the 1280x720 screen: Playline at the bottom, TopY at the horizon, where the
// lane is HorizonScale of its width at the playline.
public sealed class HighwayLayout
{
    public const double MaxProgress = 1.0;
    private const float HorizonScale = 0.25f;
    private const float LaneWidth = 512f;

    public float Playline { get; } = 600f;
    public float TopY { get; } = 180f;
    public float Height => Playline - TopY;
    // Pixels below TopY over which lines fade in.
    public float Fade { get; } = 60f;
    public Vector2 SidebarScale { get; } = new(0.5f, 0.5f);
    public float SidebarXOffset { get; } = 6f;

    // 0 at the playline, 1 at the horizon.
    public static double Progress(double time, double visualTime, double travelTime) =>
        (time - visualTime) / travelTime;

    // Equal steps of progress close up towards the horizon, as depth does.
    public float YAtProgress(double progress)
    {
        double scale = 1 / (1 + progress * (1 / HorizonScale - 1));
        return Playline - Height * (float)((1 - scale) / (1 - HorizonScale));
    }

    // The lane's width at y over its width at the playline.
    public float FretbarScaleAtY(float y) => 1f - (1f - HorizonScale) * (Playline - y) / Height;

    public float FadeAtY(float y) => Mathf.Clamp((y - TopY) / Fade, 0f, 1f);

    public (float Left, float Right) EdgesAtY(float y)
    {
        float half = LaneWidth / 2f * FretbarScaleAtY(y);
        return (640f - half, 640f + half);
    }
}
