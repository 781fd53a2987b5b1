using Godot;
using YARG.Core.Chart;

namespace Altalor.Gameplay.Highway;

// The measure / beat / half-beat lines, each scaled to the lane so it lines up with the notes on it.
public sealed partial class FretbarLayer : HighwayLayer
{
    // Index of the first line that can be on screen.
    private int _firstIndex;
    public FretbarLayer(HighwayView view) : base(view) { }

    public override void _Draw()
    {
        var beatlines = View.Beatlines;
        // Skips lines past the horizon. This assumes progress falls as the index rises.
        while (_firstIndex < beatlines.Count
            && ProgressOf(beatlines[_firstIndex].Time) > HighwayLayout.MaxProgress)
        {
            _firstIndex++;
        }

        // Walks back when earlier lines come into range again, so the cached index still holds if
        // time runs backwards.
        while (_firstIndex > 0 && ProgressOf(beatlines[_firstIndex - 1].Time) <= HighwayLayout.MaxProgress)
        {
            _firstIndex--;
        }

        for (int i = _firstIndex; i < beatlines.Count; i++)
        {
            var line = beatlines[i];
            double progress = ProgressOf(line.Time);
            if (progress < 0)
            {
                // Every later line is past the playline too.
                break;
            }

            float y = Layout.YAtProgress(progress);
            var texture = line.Type == BeatlineType.Measure ? Skin.FretbarMeasure
                : line.Type == BeatlineType.Strong ? Skin.FretbarBeat : Skin.FretbarHalf;
            float scale = Layout.FretbarScaleAtY(y);
            var size = texture.GetSize() * scale;
            DrawSprite(texture, new Vector2(640f, y), size, new Vector2(0.5f, 0.5f),
                new Color(1f, 1f, 1f, Layout.FadeAtY(y)));
        }
    }
}
