// Stand-in for the Godot 4 engine's C# API (GodotSharp): canvas items and controls.
namespace Godot;

// Host-only. Rect: texture destination; string (position, width x font size). Points: texture source (position, size); vertices.
public sealed record DrawCall(string Kind, Texture2D? Texture, Rect2 Rect, Vector2[] Points, Color[] Colors, string? Text);

public class CanvasItem : Node
{
	internal bool Dirty;
	public List<DrawCall> DrawCalls { get; } = []; // host-only
	public bool Visible { get; set; } = true;
	public Color Modulate { get; set; } = Colors.White;
	public Color SelfModulate { get; set; } = Colors.White;
	public void QueueRedraw() => Dirty = true;
	public virtual void _Draw() { }
	public void DrawTextureRectRegion(Texture2D texture, Rect2 rect, Rect2 srcRect, Color? modulate = null, bool transpose = false, bool clipUV = true) =>
		DrawCalls.Add(new("TextureRectRegion", texture, rect, [srcRect.Position, srcRect.Size], [modulate ?? Colors.White], null));
	public void DrawPrimitive(Vector2[] points, Color[] colors, Vector2[] uvs, Texture2D? texture = null) => DrawCalls.Add(new("Primitive", texture, default, points, colors, null));
	public void DrawString(Font font, Vector2 pos, string text, HorizontalAlignment alignment = HorizontalAlignment.Left, float width = -1, int fontSize = 16, Color? modulate = null) =>
		DrawCalls.Add(new("String", null, new(pos, new(width, fontSize)), [], [modulate ?? Colors.White], text));
}

public class TextServer : RefCounted { public enum OverrunBehavior : long { NoTrimming, TrimEllipsis = 3 } }

public class Node2D : CanvasItem { public Vector2 Position { get; set; } public Vector2 Scale { get; set; } = Vector2.One; public float Rotation { get; set; } }

public class AnimatedSprite2D : Node2D
{
	double _f, _k;
	bool _on;
	public SpriteFrames? SpriteFrames { get; set; }
	public StringName Animation { get; set; } = "default";
	public event Action? AnimationFinished;

	/// <summary>
	/// fromEnd is ignored in this stub, while Godot plays from the last frame when it is true.
	/// </summary>
	public void Play(StringName? name = null, float customSpeed = 1, bool fromEnd = false) =>
		(Animation, _f, _k, _on) = (name?.ToString() is { Length: > 0 } ? name : Animation, 0, customSpeed, true);

	internal override void Tick(double delta)
	{
		if (!_on || SpriteFrames?.A.GetValueOrDefault(Animation) is not { } a || (_f += delta * a.Speed * _k) < a.Length) return;
		if (a.Loop) _f %= a.Length;
		else { _on = false; AnimationFinished?.Invoke(); Emit("animation_finished"); }
	}
}

public class CanvasLayer : Node { public int Layer { get; set; } = 1; }

public class Control : CanvasItem
{
	public enum MouseFilterEnum : long { Stop, Pass, Ignore }
	[Flags] public enum SizeFlags : long { ShrinkBegin, Fill, Expand, ExpandFill }
	public enum FocusModeEnum : long { None, Click, All }
	public enum LayoutPreset : long { Center = 8, FullRect = 15 }
	public enum LayoutPresetMode : long { Minsize, KeepSize = 3 }
	public Vector2 Position { get; set; }
	public Vector2 Size { get; set; }
	public Vector2 Scale { get; set; } = Vector2.One;
	public float RotationDegrees { get; set; }
	public Vector2 PivotOffset { get; set; }
	public Vector2 CustomMinimumSize { get; set; }
	public MouseFilterEnum MouseFilter { get; set; }
	public SizeFlags SizeFlagsHorizontal { get; set; } = SizeFlags.Fill;
	public SizeFlags SizeFlagsVertical { get; set; } = SizeFlags.Fill;
	public FocusModeEnum FocusMode { get; set; }
	public NodePath FocusNeighborTop { get; set; } = "";
	public NodePath FocusNeighborBottom { get; set; } = "";
	public StringName ThemeTypeVariation { get; set; } = "";
	public event Action? FocusEntered, FocusExited;
	public virtual void _GuiInput(InputEvent @event) { }
	public void AcceptEvent() => GetViewport().H = true;
	public bool HasFocus() => GetViewport().F == this;
	public void ReleaseFocus() { if (HasFocus()) Lose(); }
	void Lose() { GetViewport().F = null; Dirty = true; FocusExited?.Invoke(); }

	/// <summary>
	/// In this stub, focus moves whatever FocusMode is, whereas Godot refuses focus to a control
	/// whose focus mode is None.
	/// </summary>
	public void GrabFocus()
	{
		var v = GetViewport();
		if (v.F == this) return;
		v.F?.Lose();
		(v.F, Dirty) = (this, true);
		FocusEntered?.Invoke();
	}

	/// <summary>
	/// In this stub the preset is applied once from the parent's current size, or 1280x720 if the
	/// parent is not a Control. Godot keeps anchors that follow later parent resizes.
	/// </summary>
	public void SetAnchorsPreset(LayoutPreset preset, bool keepOffsets = false)
	{
		var ps = P is Control c ? c.Size : new Vector2(1280, 720);
		if (preset == LayoutPreset.FullRect) (Position, Size) = (default, ps);
		else if (preset == LayoutPreset.Center) Position = (ps - Size) / 2;
	}

	public void SetAnchorsAndOffsetsPreset(LayoutPreset preset, LayoutPresetMode resizeMode = LayoutPresetMode.Minsize, int margin = 0) => SetAnchorsPreset(preset);
	public void ResetSize() => Size = MinSize();
	internal virtual Vector2 MinSize() => CustomMinimumSize;
	// No theme; a font size override serves a Label without LabelSettings.
	internal int FontSize = 16;
	/// <summary>
	/// Ignored in this stub; Godot applies the constant override to the control's theme.
	/// </summary>
	public void AddThemeConstantOverride(StringName name, int constant) { }
	public void AddThemeFontSizeOverride(StringName name, int fontSize) => FontSize = fontSize;
	public Font GetThemeFont(StringName name, StringName? themeType = null) => FontFile.Default;
	public Color GetThemeColor(StringName name, StringName? themeType = null) => Colors.White;
	/// <summary>
	/// Always 16 in this stub, even after AddThemeFontSizeOverride. Godot returns the override or
	/// the theme's size.
	/// </summary>
	public int GetThemeFontSize(StringName name, StringName? themeType = null) => 16;
}

public class Label : Control
{
	public string Text { get; set; } = "";
	public LabelSettings? LabelSettings { get; set; }
	public HorizontalAlignment HorizontalAlignment { get; set; }
	public TextServer.OverrunBehavior TextOverrunBehavior { get; set; }

	internal override Vector2 MinSize() => (LabelSettings?.Font ?? FontFile.Default).GetStringSize(CanAutoTranslate() ? Tr(Text) : Text, fontSize: LabelSettings?.FontSize ?? FontSize);
}

public class LabelSettings : Resource
{
	public Font? Font { get; set; }
	public int FontSize { get; set; } = 16;
	public Color FontColor { get; set; } = Colors.White;
	public Color ShadowColor { get; set; }
	public Vector2 ShadowOffset { get; set; }
	public int ShadowSize { get; set; }
}

public class Container : Control { }
public class BoxContainer : Container
{
	public enum AlignmentMode : long { Begin, Center, End }
	public AlignmentMode Alignment { get; set; }
}
public class HBoxContainer : BoxContainer { }
public class VBoxContainer : BoxContainer { }
public class MarginContainer : Container { }

public class ScrollContainer : Container
{
	public enum ScrollMode : long { Disabled, Auto }
	public ScrollMode HorizontalScrollMode { get; set; } = ScrollMode.Auto;
	public ScrollMode VerticalScrollMode { get; set; } = ScrollMode.Auto;
	public bool FollowFocus { get; set; }
}

public class TextureRect : Control
{
	public enum ExpandModeEnum : long { KeepSize, IgnoreSize }
	public enum StretchModeEnum : long { Scale }
	public Texture2D? Texture { get; set; }
	public ExpandModeEnum ExpandMode { get; set; }
	public StretchModeEnum StretchMode { get; set; }
}

public class ColorRect : Control { public Color Color { get; set; } = Colors.White; }

public class AudioStreamPlayer : Node
{
	double _t;
	public AudioStream? Stream { get; set; }
	public bool Playing { get; set; }
	public event Action? Finished;
	public void Play(float fromPosition = 0) => (_t, Playing) = (fromPosition, true);
	public void Stop() => Playing = false;

	internal override void Tick(double delta)
	{
		if (Playing && Stream != null && (_t += delta) >= Stream.GetLength()) { Playing = false; Finished?.Invoke(); Emit("finished"); }
	}
}
