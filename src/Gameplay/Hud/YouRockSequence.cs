/*
 * Plays a timed victory sequence on canvas layer 3. _Ready builds a 1280x720 stage centred in a
 * full-screen control, so it must run before PlayAsync, which adds to that stage. PlayAsync starts
 * a flame animation, lays out jiggling letters, then awaits scene-tree timers to cue sounds, raise
 * HighwayCleared, explode the letters and play a closing sound.
 */
using System;
using System.Threading.Tasks;
using Godot;
using Altalor.Audio;
using Altalor.Ui.Common;
using YARG.Core.Audio;

namespace Altalor.Gameplay.Hud;

public sealed partial class YouRockSequence : CanvasLayer
{
    public const string FlamesPath = "res://assets/gh3/movies/fret_flames.tres";

    private const double HighwayClearTime = 0.5;
    private const double CrowdCheerTime = 2.0;
    private const double JiggleTime = 3.0;
    private const double ExplodeTime = 1.0;
    private const double TransitionTime = 8.0;
    private const float LetterSpacing = 40f;
    private const int FontSize = 106;
    private static readonly Vector2 TextCenter = new(640f, 360f);
    private static readonly Color TextColor = Color.Color8(223, 223, 223);
    private Control? _stage;
    private AnimatedSprite2D? _flames;
    private JigglingText? _letters;
    public event Action? HighwayCleared;

    public override void _Ready()
    {
        Layer = 3;
        var dim = new Control
        {
            MouseFilter = Control.MouseFilterEnum.Ignore
        };
        dim.SetAnchorsPreset(Control.LayoutPreset.FullRect);
        AddChild(dim);
        _stage = new Control
        {
            MouseFilter = Control.MouseFilterEnum.Ignore,
            Size = new Vector2(1280f, 720f)
        };
        _stage.SetAnchorsAndOffsetsPreset(Control.LayoutPreset.Center, Control.LayoutPresetMode.KeepSize);
        dim.AddChild(_stage);
    }

    public async Task PlayAsync(SpriteFrames flames, string text)
    {
        AudioService.Play(SfxSample.VictoryExplosion);
        _flames = new AnimatedSprite2D {
            SpriteFrames = flames,
            Position = TextCenter
        };
        _stage!.AddChild(_flames);
        // The flame sprite frees itself once its animation ends, so nothing else removes it.
        _flames.AnimationFinished += _flames.QueueFree;
        _flames.Play();
        CreateLetters(text);
        _letters!.Jiggle(JiggleTime);
        await Delay(HighwayClearTime);
        AudioService.Play(SfxSample.VictoryCrowdCheer);
        HighwayCleared?.Invoke();
        // Each wait subtracts the previous mark, so cues land at 0.5, 2, 3 and 8 seconds after the
        // start.
        await Delay(CrowdCheerTime - HighwayClearTime);
        AudioService.Play(SfxSample.VictoryCrowdCheer);
        AudioService.Play(SfxSample.VictoryJiggle);
        await Delay(JiggleTime - CrowdCheerTime);
        _letters.Explode(ExplodeTime);
        await Delay(TransitionTime - JiggleTime);
        AudioService.Play(SfxSample.VictoryLetterInto);
    }

    private SignalAwaiter Delay(double seconds) => ToSignal(
        GetTree().CreateTimer(seconds),
        SceneTreeTimer.SignalName.Timeout);

    private void CreateLetters(string text)
    {
        var textFont = GD.Load<FontFile>("res://assets/gh3/fonts/text_a10_large.fnt");
        var font = GD.Load<FontFile>("res://assets/gh3/fonts/text_a1.fnt");
        var width = font.GetStringSize(text, fontSize: font.FixedSize > 0 ? font.FixedSize : 49).X;
        // Fits the text to min(23 per letter, 350) pixels; for 8 letters that is 184 over the
        // measured width. Empty or zero-width text keeps scale 1.
        var scale = width > 0f ? Mathf.Min(text.Length * 23f, 350f) / width : 1f;
        var spacing = LetterSpacing * scale;
        _letters = new JigglingText();
        _stage!.AddChild(_letters);
        // Shifts left by half the letter span to centre it: 3 letters at spacing 40 give an origin
        // at x 600, so letters sit at 600, 640 and 680.
        var origin = TextCenter - new Vector2((text.Length - 1) * spacing * 0.5f, 0f);
        _letters.SetText(text, origin, spacing, textFont, FontSize, scale, TextColor);
    }
}
