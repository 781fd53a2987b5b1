/*
 * Checks the setlist row's best score, stars and rating, the song credit text, and QR code
 * rendering. The row records its text draws in DrawCalls, so the tests clear that list before
 * counting the draws from a later frame. The QR test rebuilds the module matrix with the same
 * library to compare against each rendered pixel.
 */
using System.Reflection;
using Altalor.Songs;
using Altalor.Ui.Online;
using Altalor.Ui.Setlist;
using Godot;
using QRCoder;
using YARG.Core;
using YARG.Core.Song;

namespace Altalor.Tests;

public class UiTests
{
    private readonly Game _game = new();

    [Fact]
    public void SetlistRowShowsTheSongItsBestAndItsRating()
    {
        var list = _game.Add(new VBoxContainer());
        var row = new SetlistSongRow(new SongEntry("Neon Tide", "Voltline", "1976"));
        list.AddChild(row);
        // SetBest, Fill and SetRating run in this order before the first frame. The score is shown
        // with a thousands separator.
        row.SetBest(4, 123456, true);
        row.Fill();
        row.SetRating(new DifficultyRating(3, Difficulty.Hard));
        _game.RunTo(0.1);
        Assert.Equal(["Neon Tide", "VOLTLINE (1976)", "123,456"], _game.Texts());
        var stars = row.GetNode<Control>("Content/Best/Stars").GetChild(0).GetChildren().Cast<TextureRect>();
        Assert.Equal(4, stars.Count(s => s.Texture.ResourcePath.EndsWith("Setlist_Goldstar.png")));
        // The rating is drawn as the difficulty name followed by one star character per level,
        // here three.
        Assert.Equal(["HARD", "★★★"], row.DrawCalls.Select(d => d.Text));

        // A best of 0 with false clears the score text and removes every star. Focusing the row
        // still yields two draws in the next frame.
        row.SetBest(2, 0, false);
        row.DrawCalls.Clear();
        row.GrabFocus();
        _game.RunTo(0.2);
        Assert.Equal("", row.GetNode<Label>("Content/Best/ScoreMargin/Score").Text);
        Assert.Empty(row.GetNode<Control>("Content/Best/Stars").GetChildren());
        Assert.Equal(2, row.DrawCalls.Count);
    }

    [Fact]
    public void AnUnfilledRowFreesItsTitle()
    {
        var row = _game.Add(new SetlistSongRow(new SongEntry("Song", "Artist")));
        // _title is private, so it is read by reflection before the row is freed. The row was
        // never filled, yet its title must be invalid after QueueFree and a frame.
        var title = typeof(SetlistSongRow).GetField("_title", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(row);
        row.QueueFree();
        _game.RunTo(0.1);
        Assert.False(GodotObject.IsInstanceValid((Label)title!));
    }

    [Fact]
    public void SongCreditsNameTheYearAndTheCoverArtistOnlyWhereGiven()
    {
        // A year adds parentheses to the artist, and isMaster false sets the first value even
        // without a cover artist.
        Assert.Equal(new SongCredits(false, "ARTIST (1999)", null), SongCredits.For(new SongEntry("S", "ARTIST", "1999")));
        Assert.Equal(new SongCredits(true, "ARTIST", null), SongCredits.For(new SongEntry("S", "ARTIST", isMaster: false)));
    }

    [Fact]
    public void QrTextureIsSquareScaledInWholePixelsAndDarkWhereTheMatrixIsSet()
    {
        var image = QrCode.Render("https://example.com/p/axel", 200, Colors.Black, Colors.White).GetImage();
        var matrix = QRCodeGenerator.GenerateQrCode("https://example.com/p/axel", QRCodeGenerator.ECCLevel.M).ModuleMatrix;
        // The scale is whole pixels per module. The checks make it the smallest scale reaching 200
        // px; for example, 29 modules give 200/29 ≈ 6.9, so the scale is 7 and the image 203 px
        // wide.
        var scale = image.GetWidth() / matrix.Count;
        Assert.Equal(image.GetWidth(), image.GetHeight());
        Assert.Equal(matrix.Count * scale, image.GetWidth());
        Assert.True(image.GetWidth() >= 200 && (scale - 1) * matrix.Count < 200);
        // Each module is sampled at its top-right pixel, and a set module must read as dark, with
        // red below 0.5.
        for (var y = 0; y < matrix.Count; y++)
            for (var x = 0; x < matrix.Count; x++)
                Assert.Equal(matrix[y][x], image.GetPixel(x * scale + scale - 1, y * scale).R < 0.5f);
    }
}
