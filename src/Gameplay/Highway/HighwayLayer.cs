using Godot;
using YARG.Core.Chart;

namespace Altalor.Gameplay.Highway;

// Shared scaffolding for the layers drawn over the highway: one small CanvasItem each.
public abstract partial class HighwayLayer : Node2D
{
    protected readonly HighwayView View;
    protected HighwayLayer(HighwayView view) => View = view;
    protected HighwayLayout Layout => View.Layout;
    protected HighwaySkin Skin => View.Skin;

    // A note's progress this frame: 0 at the playline, 1 at the horizon (HighwayView drives the model).
    protected double ProgressOf(double time) =>
        HighwayLayout.Progress(time, View.VisualTime, View.TravelTime);

    protected static bool IsFret(int fret) => fret is >= 1 and <= 5;

    protected static bool IsOpen(GuitarNote note) => note.Fret == 7;

    // Draws `size` worth of a sprite's own texture, its pivot at `position` - how the overlays are cropped.
    protected void DrawSprite(Texture2D texture, Rect2 region, Vector2 position, Vector2 size,
        Vector2 pivot, Color modulate)
    {
        // Pivot is a fraction of size: a 100x20 size with pivot 0.5,0.5 at (640, y) fills from
        // (590, y - 10).
        var rect = new Rect2(position - size * pivot, size);
        DrawTextureRectRegion(texture, rect, region, modulate);
    }

    protected void DrawSprite(Texture2D texture, Vector2 position, Vector2 size,
        Vector2 pivot, Color modulate)
    {
        DrawSprite(texture, new Rect2(Vector2.Zero, texture.GetSize()), position, size, pivot, modulate);
    }

    // `from` reads at U flipU?1:0; `fromColor` shades `from` and `toColor` shades `to`.
    protected void DrawAlongLine(Texture2D texture, Vector2 from, Vector2 to, float width,
        Color fromColor, Color toColor, bool flipU = false)
    {
        var direction = (to - from).Normalized();
        // Half the width goes each side, so the quad is width wide and centred on the line. When
        // from equals to, the direction is zero and the quad collapses.
        var across = new Vector2(-direction.Y, direction.X) * (width / 2f);
        var points = new[] { from - across, from + across, to + across, to - across };
        float near = flipU ? 1f : 0f;
        float far = flipU ? 0f : 1f;
        // U runs across the line and V runs along it, with V 0 at from; flipU mirrors the texture
        // across the line.
        var uvs = new[] { new Vector2(near, 0f), new Vector2(far, 0f),
            new Vector2(far, 1f), new Vector2(near, 1f) };
        var colors = new[] { fromColor, fromColor, toColor, toColor };
        DrawPrimitive(points, colors, uvs, texture);
    }
}
