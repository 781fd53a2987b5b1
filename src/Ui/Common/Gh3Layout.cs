using Godot;

namespace Altalor.Ui.Common;

// Places controls on the 1280x720 stage; an anchor is the point of a control, as a fraction of its
// size, that sits at the given position.
public static class Gh3Layout
{
    public static readonly Vector2 Center = new(0.5f, 0.5f);
    public static readonly Vector2 CenterTop = new(0.5f, 0f);
    public static readonly Vector2 RightTop = new(1f, 0f);

    public static void Place(Control control, Vector2 position, Vector2 size)
    {
        control.Position = position;
        control.Size = size;
    }

    public static void PlaceScaled(Control control, Vector2 position, Vector2 scale)
    {
        control.Position = position;
        control.Scale = scale;
    }

    public static void Anchor(Control control, Vector2 position, Vector2 anchor) =>
        control.Position = position - control.Size * control.Scale * anchor;
}
