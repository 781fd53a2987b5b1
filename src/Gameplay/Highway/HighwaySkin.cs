/*
 * Loads the three fretbar textures and the sidebar texture from assets/gh3/highway when a skin is
 * constructed. HighwayView makes one skin for each view.
 */
using Godot;

namespace Altalor.Gameplay.Highway;

public sealed class HighwaySkin
{
    public Texture2D FretbarMeasure { get; } = Load("fretbar_measure");
    public Texture2D FretbarBeat { get; } = Load("fretbar_beat");
    public Texture2D FretbarHalf { get; } = Load("fretbar_half");
    public Texture2D Sidebar { get; } = Load("sidebar");

    private static Texture2D Load(string name) => GD.Load<Texture2D>($"res://assets/gh3/highway/{name}.png");
}
