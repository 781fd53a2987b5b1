/*
 * Builds one row of a profile's play list on top of MenuItem. The constructor stores the play and
 * sets the item's text and font size, and BuildContent, which MenuItem calls on entering the tree,
 * wraps that label in a content control with the detail and pp lines. Numbers use invariant
 * formatting, and only the difficulty is looked up through Tr, under a "difficulty." key.
 */
using System.Globalization;
using Godot;
using Altalor.Online;
using Altalor.Ui.Common;

namespace Altalor.Ui.Online;

// One play in a profile's list: song and artist, difficulty, score and accuracy, and its pp; a weighted
// (top) play also shows the share of its pp that counts, 95% less for each place down the list.
public sealed partial class PlayRowItem : MenuItem
{
    private readonly PlayRow _play;
    private readonly int _index;
    private readonly bool _weighted;

    private PlayRowItem() { }

    public PlayRowItem(PlayRow play, int index, bool weighted)
    {
        _play = play;
        _index = index;
        _weighted = weighted;
        Name = $"Play{index}";
        Text = play.Song;
        FontSize = 34;
    }

    protected override Control BuildContent(Label label)
    {
        // Song names show as they are rather than being looked up as translation keys.
        label.AutoTranslateMode = AutoTranslateModeEnum.Disabled;
        label.Position = new Vector2(16, 2);
        var content = new Control { Name = "Content", MouseFilter = MouseFilterEnum.Ignore };
        content.AddChild(label);
        var inv = CultureInfo.InvariantCulture;
        Line(content, $"{_play.Artist} - {Tr("difficulty." + _play.Difficulty)} - {_play.Score.ToString("N0", inv)}"
            + $" - {_play.Accuracy.ToString("0.00", inv)}%", new Vector2(16, 40), 24);
        // Math.Round rounds halves to even, so 12.5pp shows as 12pp and 13.5pp as 14pp.
        Line(content, $"{Math.Round(_play.Pp).ToString("N0", inv)}pp", new Vector2(700, 4), 34);
        if (_weighted)
        {
            // Worked example: index 2 gives a weight of 0.9025, so a 300pp play shows 271pp (90%).
            // Index 0 shows the full pp at 100%.
            var weight = Math.Pow(0.95, _index);
            Line(content, $"{Math.Round(_play.Pp * weight).ToString("N0", inv)}pp ({Math.Round(weight * 100)}%)",
                new Vector2(700, 42), 22);
        }
        return content;
    }

    private static void Line(Control parent, string text, Vector2 position, int size)
    {
        var label = new Label { Text = text, Position = position, AutoTranslateMode = AutoTranslateModeEnum.Disabled,
            MouseFilter = MouseFilterEnum.Ignore };
        label.AddThemeFontSizeOverride("font_size", size);
        parent.AddChild(label);
    }
}
