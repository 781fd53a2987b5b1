// Stand-in for the Godot 4 engine's C# API (GodotSharp): resources and translations.
using System.Buffers.Binary;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Godot;

public class Resource : RefCounted { public string ResourcePath { get; set; } = ""; }
public class Texture2D : Resource
{
	internal int W, H;
	internal Image? I;
	public int GetWidth() => W;
	public int GetHeight() => H;
	public Vector2 GetSize() => new(W, H);
	public Image GetImage() => I ??= Image.CreateEmpty(W, H, false, Image.Format.Rgba8);
}

public class ImageTexture : Texture2D
{
	public static ImageTexture CreateFromImage(Image image) => new() { W = image.GetWidth(), H = image.GetHeight(), I = image };
}

public class Image : Resource
{
	public enum Format : long { Rgba8 = 5 }
	int _w, _h;
	Color[] _px = [];
	public static Image CreateEmpty(int width, int height, bool useMipmaps, Format format) => new() { _w = width, _h = height, _px = new Color[width * height] };
	public int GetWidth() => _w;
	public int GetHeight() => _h;
	public Vector2I GetSize() => new(_w, _h);
	public Color GetPixel(int x, int y) => _px[y * _w + x];
	public void Fill(Color color) => Array.Fill(_px, color);
	public void FillRect(Rect2I rect, Color color)
	{
		for (int y = Math.Max(rect.Position.Y, 0); y < Math.Min(rect.Position.Y + rect.Size.Y, _h); y++)
			for (int x = Math.Max(rect.Position.X, 0); x < Math.Min(rect.Position.X + rect.Size.X, _w); x++) _px[y * _w + x] = color;
	}
	/// <summary>
	/// Always reports a corrupt file without reading the buffer, unlike Godot, which decodes JPEG
	/// data.
	/// </summary>
	public Error LoadJpgFromBuffer(byte[] buffer) => Error.FileCorrupt;
	public Error LoadPngFromBuffer(byte[] buffer)
	{
		// Only the width and height are read from the PNG header, and the pixels are left at the
		// all-zero colour, while Godot decodes them.
		if (Res.Png(buffer) is not { } s) return Error.FileCorrupt;
		(_w, _h, _px) = (s.W, s.H, new Color[s.W * s.H]);
		return Error.Ok;
	}
}

public class Font : Resource
{
	/// <summary>
	/// Width is a fixed 0.6 times the font size per character and height the font size, ignoring
	/// alignment and width, where Godot measures the real glyphs; for example "abc" at size 20
	/// gives (36, 20).
	/// </summary>
	public Vector2 GetStringSize(string text, HorizontalAlignment alignment = HorizontalAlignment.Left, float width = -1, int fontSize = 16) =>
		new(0.6f * fontSize * text.Length, fontSize);
}

public class FontFile : Font
{
	internal static readonly FontFile Default = new();
	public int FixedSize { get; set; }
}

public class SpriteFrames : Resource
{
	internal Dictionary<string, (double Speed, bool Loop, double Length)> A = [];
	// Godot writes each animation's keys sorted: frames, loop, name, speed.
	internal static SpriteFrames Parse(string s)
	{
		var sf = new SpriteFrames();
		foreach (Match m in Regex.Matches(s, @"""frames"": \[(.*?)\],\s*""loop"": (\w+),\s*""name"": &?""(.*?)"",\s*""speed"": ([\d.]+)", RegexOptions.Singleline))
			sf.A[m.Groups[3].Value] = (Num(m.Groups[4].Value), m.Groups[2].Value == "true",
				Regex.Matches(m.Groups[1].Value, @"""duration"": ([\d.]+)").Sum(d => Num(d.Groups[1].Value)));
		return sf;
	}
	static double Num(string s) => double.Parse(s, CultureInfo.InvariantCulture);
}

public class AudioStream : Resource { internal double L; public double GetLength() => L; }

public class AudioStreamWav : AudioStream { }

// res:// is the folder holding project.godot, up from the working directory.
static class Res
{
	static string? _root;
	static readonly Dictionary<string, Resource?> Cache = [];
	internal static string Root => _root ??= Find(new(Environment.CurrentDirectory));
	static string Find(DirectoryInfo? d) => d == null ? Environment.CurrentDirectory : File.Exists(Path.Combine(d.FullName, "project.godot")) ? d.FullName : Find(d.Parent);
	internal static string Abs(string path) => Path.Combine(Root, path.Replace("res://", ""));

	internal static Resource? Load(string path)
	{
		if (Cache.TryGetValue(path, out var r) || !File.Exists(Abs(path))) return r;
		var b = File.ReadAllBytes(Abs(path));
		r = Path.GetExtension(path) switch
		{
			".png" => Png(b) is { } s ? new Texture2D { W = s.W, H = s.H } : null,
			".fnt" => new FontFile { FixedSize = Math.Abs(int.Parse(Regex.Match(Encoding.UTF8.GetString(b), @"\bsize=(-?\d+)").Groups[1].Value)) },
			".tres" => SpriteFrames.Parse(Encoding.UTF8.GetString(b)),
			".wav" => Wav(b),
			_ => null,
		};
		if (r != null) r.ResourcePath = path;
		return Cache[path] = r;
	}

	// Each res://X.en.translation listed in project.godot is read from X.csv (keys,en).
	static Dictionary<string, string>? _tr;
	internal static string Tr(string key) => (_tr ??= Translations()).GetValueOrDefault(key, key);

	static Dictionary<string, string> Translations()
	{
		var m = new Dictionary<string, string>();
		var f = Abs("project.godot");
		foreach (Match t in Regex.Matches(File.Exists(f) ? File.ReadAllText(f) : "", @"""(res://[^""]+?)\.\w+\.translation"""))
			if (File.Exists(f = Abs(t.Groups[1].Value + ".csv")))
				foreach (var line in File.ReadLines(f).Skip(1))
				{
					var c = Regex.Matches(line, @"(?<=^|,)(""(?:[^""]|"""")*""|[^,]*)").Select(x => x.Value.StartsWith('"') ? x.Value[1..^1].Replace("\"\"", "\"") : x.Value).ToList();
					if (c.Count > 1) m[c[0]] = c[1].Replace("\\n", "\n");
				}
		return m;
	}

	internal static (int W, int H)? Png(byte[] b) => b.Length > 23 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G'
		? (BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(20))) : null;

	static AudioStreamWav? Wav(byte[] b)
	{
		for (int i = 12, n, rate = 0; i + 8 <= b.Length; i += 8 + n + (n & 1))
		{
			n = BitConverter.ToInt32(b, i + 4);
			var id = Encoding.ASCII.GetString(b, i, 4);
			if (id == "fmt ") rate = BitConverter.ToInt32(b, i + 16);
			if (id == "data") return new() { L = rate > 0 ? (double)n / rate : 0 };
		}
		return null;
	}
}
