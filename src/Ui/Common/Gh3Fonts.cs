using Godot;

namespace Altalor.Ui.Common;

// The game's bitmap fonts by name, from assets/gh3/fonts.
public static class Gh3Fonts
{
    public static FontFile Load(string name) => GD.Load<FontFile>($"res://assets/gh3/fonts/{name}.fnt");

    // The size the font was drawn at.
    public static int Size(string name) => Load(name).FixedSize;
}
