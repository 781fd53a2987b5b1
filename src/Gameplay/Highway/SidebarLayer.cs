using Godot;

namespace Altalor.Gameplay.Highway;

// GH3's sidebar strips, one along each edge of the lane, fading in from the top.
public sealed partial class SidebarLayer : HighwayLayer
{
    public SidebarLayer(HighwayView view) : base(view) { }

    public override void _Draw()
    {
        // The strips run from Layout.TopY down to a quarter of the lane height past
        // Layout.Playline.
        float bottom = Layout.Playline + Layout.Height * 0.25f;
        float top = Layout.TopY;
        float width = Skin.Sidebar.GetWidth() * Layout.SidebarScale.X;
        var (topLeft, topRight) = Layout.EdgesAtY(top);
        var (bottomLeft, bottomRight) = Layout.EdgesAtY(bottom);
        var invisible = new Color(1f, 1f, 1f, 0f);
        var opaque = Colors.White;
        // The left strip's negative width mirrors it. Each strip sits SidebarXOffset outside its
        // lane edge.
        DrawFaded(new Vector2(topLeft - Layout.SidebarXOffset, top), new Vector2(bottomLeft - Layout.SidebarXOffset, bottom),
            -width, invisible, opaque);
        DrawFaded(new Vector2(topRight + Layout.SidebarXOffset, top), new Vector2(bottomRight + Layout.SidebarXOffset, bottom),
            width, invisible, opaque);
    }

    private void DrawFaded(Vector2 top, Vector2 bottom, float width, Color topColor, Color bottomColor)
    {
        // These faces are mirror images, so the outer one flips their width instead of using a second texture.
        var span = bottom - top;
        // Meet lies Layout.Fade pixels below top; top and bottom must differ in Y.
        var meet = top.Lerp(bottom, Layout.Fade / span.Y);
        // Both quads share this V, so the texture runs on unbroken while only the first quad
        // fades.
        float split = (meet.Y - top.Y) / span.Y;
        var direction = span.Normalized();
        var across = new Vector2(-direction.Y, direction.X) * (width / 2f);
        DrawPrimitive([top - across, top + across, meet + across, meet - across],
            [topColor, topColor, bottomColor, bottomColor],
            [new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, split), new Vector2(0f, split)],
            Skin.Sidebar);
        DrawPrimitive([meet - across, meet + across, bottom + across, bottom - across],
            [bottomColor, bottomColor, bottomColor, bottomColor],
            [new Vector2(0f, split), new Vector2(1f, split), new Vector2(1f, 1f), new Vector2(0f, 1f)],
            Skin.Sidebar);
    }
}
