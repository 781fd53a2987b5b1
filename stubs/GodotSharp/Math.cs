// Stand-in for the Godot 4 engine's C# API (GodotSharp): value types and statics.
namespace Godot
{
public record struct Vector2
{
	public float X, Y;
	public Vector2(float x, float y) => (X, Y) = (x, y);
	public static Vector2 Zero => default;
	public static Vector2 One => new(1, 1);
	public float Length() => MathF.Sqrt(X * X + Y * Y);
	public Vector2 Normalized() => Length() is var l && l == 0 ? default : this / l;
	public Vector2 Lerp(Vector2 to, float weight) => this + (to - this) * weight;
	public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
	public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
	public static Vector2 operator -(Vector2 a) => new(-a.X, -a.Y);
	public static Vector2 operator *(Vector2 a, float b) => new(a.X * b, a.Y * b);
	public static Vector2 operator *(Vector2 a, Vector2 b) => new(a.X * b.X, a.Y * b.Y);
	public static Vector2 operator /(Vector2 a, float b) => a * (1 / b);
	public override string ToString() => $"({X}, {Y})";
}

public struct Vector2I(int x, int y) { public int X = x, Y = y; }

public record struct Color
{
	public float R, G, B, A;
	public Color(float r, float g, float b, float a = 1) => (R, G, B, A) = (r, g, b, a);
	public static Color Color8(byte r8, byte g8, byte b8, byte a8 = 255) => new(r8 / 255f, g8 / 255f, b8 / 255f, a8 / 255f);
	public Color Lerp(Color to, float weight) => new(R + (to.R - R) * weight, G + (to.G - G) * weight, B + (to.B - B) * weight, A + (to.A - A) * weight);
}

public static class Colors
{
	public static Color White => new(1, 1, 1);
	public static Color Black => new(0, 0, 0);
}

public struct Rect2(Vector2 position, Vector2 size)
{
	public Rect2(float x, float y, float width, float height) : this(new(x, y), new(width, height)) { }
	public Vector2 Position { get; set; } = position;
	public Vector2 Size { get; set; } = size;
	public override string ToString() => $"[P: {Position}, S: {Size}]";
}

public struct Rect2I(int x, int y, int width, int height)
{
	public Vector2I Position { get; set; } = new(x, y);
	public Vector2I Size { get; set; } = new(width, height);
}

public static class Mathf
{
	public static int Max(int a, int b) => Math.Max(a, b);
	public static float Max(float a, float b) => Math.Max(a, b);
	public static int Min(int a, int b) => Math.Min(a, b);
	public static float Min(float a, float b) => Math.Min(a, b);
	public static int CeilToInt(float s) => (int)MathF.Ceiling(s);
	public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
}

public sealed record StringName
{
	readonly string _s;
	public StringName(string name) => _s = name ?? "";
	public static implicit operator StringName(string v) => new(v);
	public static implicit operator string(StringName v) => v?._s!;
	public override string ToString() => _s;
}

public sealed class NodePath(string path)
{
	public static implicit operator NodePath(string v) => new(v);
	public static implicit operator string(NodePath v) => v?.ToString()!;
	public override string ToString() => path ?? "";
}

public readonly struct Variant
{
	internal readonly object? O;
	Variant(object? o) => O = o;
	public static implicit operator Variant(bool v) => new(v);
	public static implicit operator Variant(int v) => new(v);
	public static implicit operator Variant(float v) => new(v);
	public static implicit operator Variant(double v) => new(v);
	public static implicit operator Variant(string v) => new(v);
	public static implicit operator Variant(Vector2 v) => new(v);
	public static implicit operator Variant(Color v) => new(v);
}

public readonly struct Callable
{
	internal readonly Action? A;
	Callable(Action a) => A = a;
	public static Callable From(Action action) => new(action);
}

public enum Error : long { Ok, FileCorrupt = 16 }
public enum HorizontalAlignment : long { Left, Center, Right, Fill }

public static class Time
{
	internal static double Us;
	/// <summary>
	/// Gives only the time handed to SceneTree.Step, summed in microseconds and rounded, so it
	/// stands still between frames, unlike Godot, where it reads the real clock from engine start.
	/// </summary>
	public static ulong GetTicksUsec() => (ulong)Math.Round(Us);
}

public static class GD
{
	public static T Load<T>(string path) where T : class => (T)(object)Res.Load(path)!;
	public static void Print(string what) => Console.WriteLine(what);
	public static uint Randi() => (uint)Random.Shared.NextInt64(1L << 32);
}
}

namespace Godot.Collections
{
/// <summary>
/// Copies the collection once and offers only a count, a read-only indexer and enumeration, unlike
/// Godot's array, which also has a setter, Add and Remove.
/// </summary>
public sealed class Array<T>(IEnumerable<T> collection) : IEnumerable<T>
{
	readonly List<T> _l = [.. collection];
	public int Count => _l.Count;
	public T this[int index] => _l[index];
	public IEnumerator<T> GetEnumerator() => _l.GetEnumerator();
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
}
