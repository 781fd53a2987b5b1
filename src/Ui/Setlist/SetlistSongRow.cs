/*
 * A setlist menu row for one song that starts out holding only its title and builds its full
 * layout once, when Fill is called. The constructor sets the title text, and BuildContent keeps
 * the title label it is given and returns the empty content box that Fill later populates with the
 * artist line and a "Best" column for stars and score. SetBest always stores a result but shows it
 * only once the row is filled, and Fill replays any stored result. SetRating stores a difficulty
 * rating that _Draw paints at the row's left edge, and rating, focus and style changes each queue
 * a redraw.
 */
using Godot;
using Altalor.Songs;
using YARG.Core.Engine.Guitar;
using YARG.Core.Song;

namespace Altalor.Ui.Setlist;

public sealed partial class SetlistSongRow : MenuItem
{
    /// <summary>
    /// Shared by every row and used for each star when all notes were hit.
    /// </summary>
    private static readonly Texture2D GoldStarTexture =
        GD.Load<Texture2D>("res://assets/gh3/ui/Setlist_Goldstar.png");

    /// <summary>
    /// Plain star images, with one picked at random for each star, so rebuilding a row can change
    /// which images appear.
    /// </summary>
    private static readonly Texture2D[] StarTextures =
    [
        GD.Load<Texture2D>("res://assets/gh3/ui/Setlist_Page1_Loop_Star1.png"),
        GD.Load<Texture2D>("res://assets/gh3/ui/Setlist_Page1_Loop_Star2.png"),
        GD.Load<Texture2D>("res://assets/gh3/ui/Setlist_Page1_Loop_Star3.png"),
    ];

    public const float RowHeight = 80;

    private const float TitleTop = 9;
    private const float ArtistTop = 49;
    private const float TitleSize = 47;
    private const float ArtistSize = 33;
    private const float ScoreSize = 41;
    private const int StarsHeight = 34;
    private const int BestSeparation = -4;
    /// <summary>
    /// With DifficultyWidth, x = 60 − 160 = −100, so the text box spans −100 to 60 and
    /// right-aligned text ends 60px into the row.
    /// </summary>
    private const float DifficultyRight = 60;
    private const float DifficultyWidth = 160;
    private const float DifficultyGap = 12;
    private const float DifficultyNameBaseline = 38;
    private const float DifficultyBaseline = 74;

    /// <summary>
    /// Stays null until BuildContent runs, which Fill checks before building anything.
    /// </summary>
    private Label _title = null!;
    private HBoxContainer _content = null!;
    /// <summary>
    /// Set once by Fill. It blocks a second build, decides whether SetBest displays at once, and
    /// decides whether predelete frees the title.
    /// </summary>
    private bool _filled;
    /// <summary>
    /// Kept so that a result set before Fill can still be shown by Fill.
    /// </summary>
    private (int Stars, int Score, bool AllNotesHit)? _best;
    /// <summary>
    /// While null, _Draw paints nothing.
    /// </summary>
    private DifficultyRating? _rating;
    public SongEntry Song { get; }

    private SetlistSongRow() { }

    public SetlistSongRow(SongEntry song)
    {
        Song = song;
        StyleVariation = "SetlistSong";
        // The title, needed before the first layout pass.
        Text = song.Name.Original;
        CustomMinimumSize = new Vector2(0, RowHeight);
    }

    /// <summary>
    /// Keeps the label so Fill can re-parent it under the title column.
    /// </summary>
    protected override Control BuildContent(Label label)
    {
        _title = label;
        _content = new HBoxContainer
        {
            Name = "Content",
            MouseFilter = MouseFilterEnum.Ignore,
        };
        return _content;
    }

    public void Fill()
    {
        // Repeat calls do nothing, as does any call made before BuildContent has supplied the
        // label.
        if (_filled || _title == null)
        {
            return;
        }
        _filled = true;

        _title.AutoTranslateMode = AutoTranslateModeEnum.Disabled;
        // Shortens rather than grows.
        _title.TextOverrunBehavior = TextServer.OverrunBehavior.TrimEllipsis;
        _title.SizeFlagsHorizontal = SizeFlags.ExpandFill;

        // The artist with its year, on its own line under the title.
        var artist = new Label
        {
            Text = SongCredits.For(Song).ArtistWithYear.ToUpperInvariant(),
            ThemeTypeVariation = "SetlistArtist",
            AutoTranslateMode = AutoTranslateModeEnum.Disabled,
            TextOverrunBehavior = TextServer.OverrunBehavior.TrimEllipsis,
            SizeFlagsHorizontal = SizeFlags.ExpandFill,
            MouseFilter = MouseFilterEnum.Ignore,
        };

        // The labels' line pitch opens up between the two lines, so the respacing is
        // negative rather than pulling the one label's padding apart.
        var titles = new VBoxContainer
        {
            MouseFilter = MouseFilterEnum.Ignore,
            SizeFlagsHorizontal = SizeFlags.ExpandFill,
        };
        titles.AddThemeConstantOverride("separation", -7);
        titles.AddChild(_title);

        // Indented 60px under the title.
        var left = new MarginContainer
        {
            MouseFilter = MouseFilterEnum.Ignore,
            SizeFlagsHorizontal = SizeFlags.ExpandFill,
        };
        left.AddThemeConstantOverride("margin_left", 60);
        left.AddChild(artist);
        titles.AddChild(left);

        var top = new MarginContainer
        {
            MouseFilter = MouseFilterEnum.Ignore,
            SizeFlagsHorizontal = SizeFlags.ExpandFill,
        };
        // The integer cast turns the 9px title offset into a theme constant, and the −2 bottom
        // margin trims the block's height.
        top.AddThemeConstantOverride("margin_top", (int)TitleTop);
        top.AddThemeConstantOverride("margin_bottom", -2);
        top.AddChild(titles);
        var offset = new MarginContainer
        {
            MouseFilter = MouseFilterEnum.Ignore,
            SizeFlagsHorizontal = SizeFlags.ExpandFill,
        };
        // Insets the whole title block by 72px, so the artist line, with its own 60px margin,
        // starts 132px in.
        offset.AddThemeConstantOverride("margin_left", 72);
        offset.AddChild(top);
        _content.AddChild(offset);

        // Fixed-width column to the right of the titles.
        var best = new VBoxContainer
        {
            Name = "Best",
            CustomMinimumSize = new Vector2(140, 0),
            MouseFilter = MouseFilterEnum.Ignore,
        };
        best.AddThemeConstantOverride("separation", BestSeparation);
        // Empty 34px holder that ShowBest fills with a row of stars.
        best.AddChild(new Control
        {
            Name = "Stars",
            CustomMinimumSize = new Vector2(0, StarsHeight),
            MouseFilter = MouseFilterEnum.Ignore,
        });
        var scoreMargin = new MarginContainer
        {
            Name = "ScoreMargin",
            MouseFilter = MouseFilterEnum.Ignore,
        };
        scoreMargin.AddThemeConstantOverride("margin_top", 19);
        scoreMargin.AddThemeConstantOverride("margin_bottom", -10);
        scoreMargin.AddChild(new Label
        {
            Name = "Score",
            ThemeTypeVariation = "SetlistScore",
            HorizontalAlignment = HorizontalAlignment.Right,
            AutoTranslateMode = AutoTranslateModeEnum.Disabled,
            MouseFilter = MouseFilterEnum.Ignore,
        });
        best.AddChild(scoreMargin);
        _content.AddChild(best);
        // Shows a best result that SetBest stored before this fill.
        if (_best is { } stars)
        {
            ShowBest(stars.Stars, stars.Score, stars.AllNotesHit);
        }
    }

    public void SetRating(DifficultyRating? rating)
    {
        // Only Stars and Difficulty are compared, so null to null, or an equal pair, returns
        // without a redraw.
        if (_rating?.Stars == rating?.Stars
            && _rating?.Difficulty == rating?.Difficulty)
        {
            return;
        }
        _rating = rating;
        QueueRedraw();
    }

    /// <summary>
    /// Focus changes the theme type that _Draw uses, so the text must be repainted.
    /// </summary>
    protected override void OnStyleChanged(bool focused) => QueueRedraw();

    public override void _Draw()
    {
        if (_rating is not { } rating)
        {
            return;
        }
        // The name's font size comes from the role plus "Name", for example
        // "SetlistDifficultyFocusedName".
        var role = HasFocus() ? "SetlistDifficultyFocused" : "SetlistDifficulty";
        var font = GetThemeFont("font", role);
        var color = GetThemeColor("font_color", role);
        var x = DifficultyRight - DifficultyWidth;
        DrawString(
            font,
            new Vector2(x, DifficultyNameBaseline),
            Tr(DifficultyName(rating.Difficulty)),
            HorizontalAlignment.Right,
            DifficultyWidth,
            GetThemeFontSize("font_size", role + "Name"),
            color);
        DrawString(
            font,
            new Vector2(x, DifficultyBaseline),
            Gh3.Rating.StarRating.Display(rating.Stars),
            HorizontalAlignment.Right,
            DifficultyWidth,
            GetThemeFontSize("font_size", role),
            color);
    }

    /// <summary>
    /// Any difficulty other than easy, medium or hard falls through to the expert key, and _Draw
    /// translates whichever key is returned.
    /// </summary>
    private static string DifficultyName(YARG.Core.Difficulty difficulty) => difficulty switch
    {
        YARG.Core.Difficulty.Easy => "difficulty.easy",
        YARG.Core.Difficulty.Medium => "difficulty.medium",
        YARG.Core.Difficulty.Hard => "difficulty.hard",
        _ => "difficulty.expert",
    };

    public override void _Notification(int what)
    {
        // Fill is what places the title label under this row's content, so a row deleted unfilled
        // frees the label here.
        if (what == NotificationPredelete && !_filled)
        {
            _title?.Free();
        }
    }

    // Before the fill only the title is on the row.
    public void SetBest(int stars, int score, bool allNotesHit)
    {
        // Always stored, so a later Fill can display it.
        _best = (stars, score, allNotesHit);
        if (_filled)
        {
            ShowBest(stars, score, allNotesHit);
        }
    }

    private void ShowBest(int stars, int score, bool allNotesHit)
    {
        // The path must match the node names built in Fill. A score of 0 or less shows blank, and
        // 123456 shows as "123,456".
        GetNode<Label>("Content/Best/ScoreMargin/Score").Text = score > 0
            ? score.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)
            : "";
        var holder = GetNode<Control>("Content/Best/Stars");
        foreach (var child in holder.GetChildren())
        {
            // The freeing is deferred, so the old row lingers beside the new one until the end of
            // the frame.
            child.QueueFree();
        }
        // Below 3 stars nothing is drawn, but the clearing above still empties any earlier stars.
        if (stars < 3)
        {
            return;
        }
        // Right-aligned, each star overlapping the next.
        const int Overlap = 12;
        var row = new HBoxContainer
        {
            MouseFilter = MouseFilterEnum.Ignore,
            Alignment = BoxContainer.AlignmentMode.End,
        };
        // Stretches over the whole 34px holder so that End alignment can push the stars to the
        // right.
        row.SetAnchorsPreset(LayoutPreset.FullRect);
        row.AddThemeConstantOverride("separation", -Overlap);
        // A full combo wears the gold star.
        for (var i = 0; i < stars; i++)
        {
            row.AddChild(new TextureRect
            {
                Texture = allNotesHit
                    ? GoldStarTexture
                    : StarTextures[(int)(GD.Randi() % (uint)StarTextures.Length)],
                Modulate = Color.Color8(0xE9, 0xCD, 0xA6),
                MouseFilter = MouseFilterEnum.Ignore,
            });
        }
        holder.AddChild(row);
    }
}
