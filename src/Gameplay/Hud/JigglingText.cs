using Godot;

namespace Altalor.Gameplay.Hud;

// A line of text laid one label a letter, so each letter can wobble and fly on its own.
public sealed partial class JigglingText : Control
{
    private const double WobbleStep = 0.1;
    private const float WobbleDegrees = 6f;
    private readonly List<Label> _letters = [];
    private readonly List<Tween> _tweens = [];
    private Vector2 _center;

    public JigglingText() => MouseFilter = MouseFilterEnum.Ignore;

    // Letter i is centred at origin + i * spacing along x.
    public void SetText(string text, Vector2 origin, float spacing, FontFile font, int fontSize, float scale,
        Color color)
    {
        foreach (var letter in _letters) letter.QueueFree();
        _letters.Clear();
        _center = origin + new Vector2((text.Length - 1) * spacing / 2f, 0f);
        var settings = new LabelSettings { Font = font, FontSize = fontSize, FontColor = color };
        for (var i = 0; i < text.Length; i++)
        {
            var label = new Label
            {
                Text = text[i].ToString(),
                LabelSettings = settings,
                AutoTranslateMode = AutoTranslateModeEnum.Disabled,
                MouseFilter = MouseFilterEnum.Ignore,
                Scale = new Vector2(scale, scale),
            };
            AddChild(label);
            label.ResetSize();
            label.PivotOffset = label.Size / 2f;
            label.Position = origin + new Vector2(i * spacing, 0f) - label.Size / 2f;
            _letters.Add(label);
        }
    }

    // Rocks the letters back and forth, neighbours in opposite directions, then stands them straight.
    public void Jiggle(double seconds)
    {
        Stop();
        for (var i = 0; i < _letters.Count; i++)
        {
            var tween = Track(CreateTween());
            var side = i % 2 == 0 ? 1f : -1f;
            for (var step = 0; step * WobbleStep < seconds; step++, side = -side)
                tween.TweenProperty(_letters[i], "rotation_degrees", WobbleDegrees * side, WobbleStep);
            tween.TweenProperty(_letters[i], "rotation_degrees", 0f, WobbleStep / 2);
        }
    }

    // Throws the letters away from the text's centre, fading them out, then frees them all.
    public void Explode(double seconds)
    {
        Stop();
        var tween = Track(CreateTween());
        foreach (var letter in _letters)
        {
            var away = (letter.Position + letter.PivotOffset - _center + new Vector2(0f, -80f)).Normalized();
            tween.Parallel().TweenProperty(letter, "position", letter.Position + away * 600f, seconds);
            tween.Parallel().TweenProperty(letter, "rotation_degrees", away.X * 180f, seconds);
            tween.Parallel().TweenProperty(letter, "modulate:a", 0f, seconds);
        }
        tween.TweenCallback(Callable.From(QueueFree));
    }

    private Tween Track(Tween tween)
    {
        _tweens.Add(tween);
        return tween;
    }

    private void Stop()
    {
        foreach (var tween in _tweens) tween.Kill();
        _tweens.Clear();
    }
}
