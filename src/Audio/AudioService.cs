using Godot;
using Altalor.Core;

namespace Altalor.Audio;

public enum SfxSample { VictoryExplosion, VictoryCrowdCheer, VictoryJiggle, VictoryLetterInto }

// One-shot sound effects from assets/gh3/sfx, each on its own player that frees itself when done.
public static class AudioService
{
    public static void Play(SfxSample sample)
    {
        var player = new AudioStreamPlayer
        {
            Name = sample.ToString(),
            Stream = GD.Load<AudioStream>($"res://assets/gh3/sfx/{sample}.wav"),
        };
        App.Instance.AddChild(player);
        player.Finished += player.QueueFree;
        player.Play();
    }
}
