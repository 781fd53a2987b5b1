/*
 * Spawns short-lived HUD text over a fixed 1280x720 area: the song intro credits and a single
 * "burst" popup used for both star power ready and note streaks. Every label is built by
 * CreateLabel from two statically cached bitmap fonts. Each intro label gets its own tween that
 * fades it in, holds, fades it out and then frees it. Bursts go through ShowBurst, which remembers
 * the last burst's tween and label in two fields so that a new burst removes the old one first.
 */
using System.Collections.Generic;
using Godot;
using Altalor.Songs;
using YARG.Core.Song;

namespace Altalor.Gameplay.Hud;

public sealed partial class HudPopups : Control
{
    // Loaded once and shared by every label.
    private static FontFile? _textA10;
    private static FontFile? _textA6;

    private static FontFile TextA10 => _textA10
        ??= GD.Load<FontFile>("res://assets/gh3/fonts/text_a10.fnt");

    private static FontFile TextA6 => _textA6
        ??= GD.Load<FontFile>("res://assets/gh3/fonts/text_a6.fnt");

    /// <summary>
    /// The burst currently on screen, if any; ShowBurst kills and frees these before starting
    /// another and then overwrites them.
    /// </summary>
    private Tween? _streakTween;
    private Label? _streakLabel;

    public override void _Ready()
    {
        // Ignore keeps the popups from taking mouse input; the fixed size matches the absolute
        // pixel positions used by every label below.
        MouseFilter = MouseFilterEnum.Ignore;
        Size = new Vector2(1280f, 720f);
    }

    private static Label CreateLabel(FontFile font, int size, Color color,
        bool shadow, Vector2 shadowOffset = default)
    {
        var settings = new LabelSettings
        {
            Font = font,
            FontSize = size,
            FontColor = color,
        };
        if (shadow)
        {
            settings.ShadowColor = Colors.Black;
            // A zero offset counts as "not given", so passing Vector2.Zero still yields a (2, 2)
            // shadow.
            settings.ShadowOffset = shadowOffset == default
                ? new Vector2(2f, 2f)
                : shadowOffset;
            settings.ShadowSize = 0;
        }
        return new Label { LabelSettings = settings, MouseFilter = MouseFilterEnum.Ignore };
    }

    // Song intro: title and credits fade in, hold, then fade out. Credits depend on
    // the version: originals get "By <Artist> (<year>)"; covers get
    // "As made famous by <Artist> (<year>)" then "Covered by <CoverArtist>".
    public void ShowSongIntro(SongEntry song)
    {
        var credits = SongCredits.For(song);

        var name = CreateLabel(TextA10, 52, Color.Color8(210, 210, 210, 250), shadow: true,
            shadowOffset: new(1f, 1f));
        // The song name is upper-cased and excluded from auto-translation so it is never looked up
        // as a translation key.
        name.Text = song.Name.Original.ToUpperInvariant();
        name.AutoTranslateMode = Node.AutoTranslateModeEnum.Disabled;
        name.Position = new(255f, 75f);
        name.Scale = new(1.23f, 1.23f);
        var labels = new List<Label> { name };

        // The text is a translation key, left auto-translatable so Godot shows the localized line;
        // covers pick the "as made famous by" key.
        labels.Add(CreateCreditLabel(
            credits.IsCover ? "hud.intro.as_made_famous_by" : "hud.intro.by", 135f));
        labels.Add(CreateArtistLabel(credits.ArtistWithYear, 150f));

        // The "covered by" pair is added only when there is a cover artist, placed below the main
        // artist line at y 206 and 221.
        var cover = credits.CoverArtist;
        if (cover is not null)
        {
            labels.Add(CreateCreditLabel("hud.intro.covered_by", 206f));
            labels.Add(CreateArtistLabel(cover, 221f));
        }

        foreach (var label in labels)
        {
            // Each label starts fully transparent and runs its own tween, so all lines fade
            // together: 0.7 s in, 2.3 s hold, 0.7 s out, then freed at 3.7 s.
            label.Modulate = new Color(1f, 1f, 1f, 0f);
            AddChild(label);

            var tween = CreateTween();
            tween.TweenProperty(label, "modulate:a", 1f, 0.7);
            tween.TweenInterval(2.3);
            tween.TweenProperty(label, "modulate:a", 0f, 0.7);
            tween.TweenCallback(Callable.From(label.QueueFree));
        }
    }

    private static Label CreateCreditLabel(string key, float y)
    {
        var label = CreateLabel(TextA10, 52, Color.Color8(230, 205, 160), shadow: true,
            shadowOffset: new(1f, 1f));
        label.Text = key;
        label.Position = new(255f, y);
        // Half vertical scale squashes the credit line relative to the artist name beneath it.
        label.Scale = new(1f, 0.5f);
        return label;
    }

    private static Label CreateArtistLabel(string artist, float y)
    {
        var label = CreateLabel(TextA10, 52, Color.Color8(255, 190, 70), shadow: true,
            shadowOffset: new(1f, 1f));
        // Artist text is shown as given, upper-cased, without translation.
        label.Text = artist.ToUpperInvariant();
        label.AutoTranslateMode = Node.AutoTranslateModeEnum.Disabled;
        label.Position = new(255f, y);
        return label;
    }

    // Star power burst: the label shrinks in from 3x, pulses between enlarged and
    // normal size with a small rotation and alternating tints, then drifts up and away.
    public void ShowStarPowerReady()
    {
        var label = CreateLabel(TextA6, 48, Color.Color8(223, 223, 223), shadow: true);
        label.Text = "hud.star_power_ready";

        // Top centre is x 640, y 230; the note streak burst uses y 211 instead.
        ShowBurst(label, new(1280f / 2f, 127f + 103f));
    }

    // "[streak] NOTE STREAK" shown as the same burst.
    public void ShowNoteStreak(int streak)
    {
        var label = CreateLabel(TextA6, 48, Color.Color8(223, 223, 223), shadow: true);
        // Tr has already resolved the pattern and string.Format fills in the streak count, so
        // auto-translation is turned off to keep the finished text as is.
        label.AutoTranslateMode = Node.AutoTranslateModeEnum.Disabled;
        label.Text = string.Format(Tr("hud.note_streak"), streak);

        ShowBurst(label, new(1280f / 2f, 127f + 84f));
    }

    private void ShowBurst(Label label, Vector2 topCenter)
    {
        // Replaying cancels the previous burst rather than stacking copies.
        _streakTween?.Kill();
        // The old label may already be freed by its own tween's final callback, or never set, so
        // it is checked before QueueFree.
        if (GodotObject.IsInstanceValid(_streakLabel))
        {
            _streakLabel!.QueueFree();
        }
        AddChild(label);

        // ResetSize shrinks the label to its text, so Size.X is the text width used to centre it
        // on topCenter; the pivot at top centre makes scaling grow out from that point.
        label.ResetSize();
        label.PivotOffset = new(label.Size.X / 2f, 0f);
        label.Position = topCenter - new Vector2(label.Size.X / 2f, 0f);
        label.Scale = Vector2.One * 3f;
        label.Modulate = new Color(1f, 1f, 1f, 0f);

        Color deep = Color.Color8(245, 255, 160);
        Color vivid = Color.Color8(245, 255, 120);

        var tween = CreateTween();
        // For the first 0.2 s the scale drops from 3x to normal while alpha rises to 1.
        tween.TweenProperty(label, "scale", Vector2.One, 0.2).SetEase(Tween.EaseType.In);
        tween.Parallel().TweenProperty(label, "modulate:a", 1f, 0.2);
        (float scale, double seconds, float angle)[] beats =
        {
            (1.8f, 0.4, 3f), (1.0f, 0.4, 2f),
            (1.53f, 0.3, -2f), (1.0f, 0.3, -1f),
            (1.4f, 0.2, 2f), (1.0f, 0.2, 1f),
            (1.32f, 0.1, -1f), (1.0f, 0.1, 1f),
        };
        // Each pair enlarges then returns to 1x, with peaks shrinking from 1.8 to 1.32, steps
        // shortening from 0.4 s to 0.1 s and the tilt switching sign; the pulses take 2.0 s in
        // total.
        foreach (var (scale, seconds, angle) in beats)
        {
            tween.TweenProperty(label, "scale", Vector2.One * scale, seconds);
            tween.Parallel().TweenProperty(label, "rotation_degrees", angle, seconds);
            // Enlarged steps take the paler tint, the others the stronger one.
            tween.Parallel().TweenProperty(label, "self_modulate",
                scale > 1f ? deep : vivid, seconds);
        }
        // Rotation snaps back to 0 over 0.05 s, then the label rises 230 px while shrinking to
        // 0.8x over 0.35 s; the whole burst lasts 2.6 s before it is freed.
        tween.TweenProperty(label, "rotation_degrees", 0f, 0.05);
        tween.TweenProperty(label, "position:y", topCenter.Y - 230f, 0.35).SetEase(Tween.EaseType.In);
        tween.Parallel().TweenProperty(label, "scale", Vector2.One * 0.8f, 0.35);
        tween.TweenCallback(Callable.From(label.QueueFree));

        _streakTween = tween;
        _streakLabel = label;
    }
}
