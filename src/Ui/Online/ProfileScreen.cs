/*
 * Shows an online player's profile. Build lays out two dimmed backdrops, a side stats panel and a
 * scrolling list, then starts LoadAsync without awaiting it. LoadAsync fetches the profile for the
 * viewed name or the logged-in user, passing _shown and MoreStep. On success it redraws the side
 * panel and rebuilds the list; on failure it shows the status label. The list's show-more item
 * raises _shown and calls LoadAsync again, so each reload clears and rebuilds both panels from the
 * new result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Godot;
using Altalor.Core;
using Altalor.Online;
using Altalor.Ui.Common;

namespace Altalor.Ui.Online;

// Your profile, the rank and your top plays, gh3's scheme: stats inside a
// framed panel while your plays scroll past; your best first weighted by
// PP, then your recent plays.
public sealed partial class ProfileScreen : OnlineScreen
{
    /// <summary>
    /// Added to _shown on each show-more press, and also passed to ProfileAsync next to it.
    /// </summary>
    private const int MoreStep = 15;
    private const float SideLeft = 40f;
    private const float SideWidth = 318f;
    private const float ListLeft = 396f;
    private const float ListWidth = 848f;
    private const float ListTop = 96f;
    /// <summary>
    /// The scroll area's height is ListBottom - ListTop = 550.
    /// </summary>
    private const float ListBottom = 646f;

    protected override string Title => Tr("online.profile.title");
    protected override bool ShowPanel => false;
    protected override string BackTo => App.Instance.Session.ProfileReturn;

    private Profile _profile;
    /// <summary>
    /// Starts at 5 and grows by MoreStep on each show-more press: 5, 20, 35 and so on.
    /// </summary>
    private int _shown = 5;
    private ScrollContainer _scroll;
    private Control _list;
    private Control _side;
    private Label _status;

    protected override void Build()
    {
        // Centred at (640, 360), it shows the loading text until a successful load hides it.
        _status = Body(Tr("online.leaderboard.loading"), new Vector2(640, 360), 44, Dim, Gh3Layout.Center);
        // The scrims are added before _side and _scroll, so Godot draws them underneath the
        // panels.
        Scrim(new Vector2(24, 40), new Vector2(350, 600));
        Scrim(new Vector2(380, 50), new Vector2(880, 612));

        _side = new Control { Name = "Side", MouseFilter = Control.MouseFilterEnum.Ignore };
        Stage.AddChild(_side);
        Gh3Layout.Place(_side, new Vector2(SideLeft, 40), new Vector2(SideWidth, 600));

        _scroll = new ScrollContainer
        {
            Name = "Scroll",
            HorizontalScrollMode = ScrollContainer.ScrollMode.Disabled,
            VerticalScrollMode = ScrollContainer.ScrollMode.Auto,
            FollowFocus = true,
        };
        Stage.AddChild(_scroll);
        Gh3Layout.Place(_scroll, new Vector2(ListLeft, ListTop), new Vector2(ListWidth, ListBottom - ListTop));

        // Rows are placed at absolute y offsets, so the height FillList sets here is what gives
        // the ScrollContainer something to scroll.
        _list = new Control { Name = "List", CustomMinimumSize = new Vector2(ListWidth, 0) };
        _scroll.AddChild(_list);

        Prompts.SetPrompts((PromptButton.StrumBar, "prompt.up_down"), (PromptButton.Red, "prompt.back"));
        // Build returns before the profile arrives; the panels fill in when LoadAsync completes.
        _ = LoadAsync();
    }

    private void Scrim(Vector2 position, Vector2 size)
    {
        var dim = new ColorRect { Color = new Color(0f, 0f, 0f, 0.66f), MouseFilter = Control.MouseFilterEnum.Ignore };
        Stage.AddChild(dim);
        Gh3Layout.Place(dim, position, size);
    }

    private async Task LoadAsync()
    {
        // ViewingProfile wins over the logged-in name; with neither set, the screen goes back at
        // once.
        var name = App.Instance.Session.ViewingProfile ?? App.Instance.Online.Username;
        if (name is null) { App.Instance.GoTo(BackTo); return; }

        var result = await App.Instance.Online.Client.ProfileAsync(name, _shown, MoreStep);
        // The screen may have been freed while the request ran, so nothing is touched after that.
        if (!GodotObject.IsInstanceValid(this)) return;

        if (!result.Ok)
        {
            // A failed reload comes after the first load hid the label.
            _status.Visible = true;
            // Only Unreachable gets its own message; every other failure shows the no-results
            // text.
            _status.Text = Tr(result.Failure == OnlineFailure.Unreachable
                ? "online.error.unreachable" : "online.leaderboard.no_results");
            return;
        }
        _profile = result.Value;
        _status.Visible = false;
        DrawSide(_profile);
        FillList();
    }

    // The framed stats panel - rank the focal point, then the numbers.
    private void DrawSide(Profile profile)
    {
        // QueueFree defers deletion, so the old children linger until the frame ends while the new
        // ones are added beside them.
        foreach (var child in _side.GetChildren()) child.QueueFree();

        // cx is 159, the panel's horizontal centre; every centred line anchors here.
        const float cx = SideWidth / 2;
        var avatar = new TextureRect
        {
            Name = "Avatar",
            ExpandMode = TextureRect.ExpandModeEnum.IgnoreSize,
            StretchMode = TextureRect.StretchModeEnum.Scale,
            MouseFilter = Control.MouseFilterEnum.Ignore,
        };
        _side.AddChild(avatar);
        // The avatar is 136 wide and placed at 159 - 68 = 91, which centres it.
        Gh3Layout.Place(avatar, new Vector2(cx - 68, 16), new Vector2(136, 136));
        // This is not awaited, so the avatar appears when its download finishes or stays blank.
        _ = LoadAvatarAsync(avatar, profile.Discord?.Avatar);

        Text(_side, profile.Username, "fontgrid_title_gh3", new Vector2(cx, 172), 58, Cream, Gh3Layout.CenterTop, false);
        if (profile.Discord?.Name is { Length: > 0 } dname)
            Text(_side, dname, "text_a5", new Vector2(cx, 234), 34, Dim, Gh3Layout.CenterTop, false);
        if (profile.Online)
        {
            var green = new Color(120f / 255f, 210f / 255f, 120f / 255f);
            Text(_side, Tr("online.profile.online_now"), "text_a6", new Vector2(cx, 270), 26, green, Gh3Layout.CenterTop, false);
        }

        Text(_side, Tr("online.profile.rank"), "text_a6", new Vector2(cx, 316), 26, Dim, Gh3Layout.CenterTop, false);
        Text(_side, $"#{profile.GlobalRank}", "fontgrid_title_gh3", new Vector2(cx, 340), 64, Gold, Gh3Layout.CenterTop, false);

        Text(_side, Tr("online.profile.pp"), "text_a6", new Vector2(cx, 410), 26, Dim, Gh3Layout.CenterTop, false);
        // TotalPp is rounded, then grouped with invariant commas, so 12345.6 becomes "12,346pp".
        Text(_side, $"{Math.Round(profile.TotalPp).ToString("N0", CultureInfo.InvariantCulture)}pp",
            "text_a5", new Vector2(cx, 434), 46, Cream, Gh3Layout.CenterTop, false);

        Stat(Tr("online.profile.plays"), profile.Plays.ToString("N0", CultureInfo.InvariantCulture), 496);
        Stat(Tr("online.profile.attempts"), profile.Attempts.ToString("N0", CultureInfo.InvariantCulture), 532);
        Stat(Tr("online.profile.playtime"), Playtime(profile.OnlineSeconds), 568);
    }

    private void Stat(string name, string value, float y)
    {
        Text(_side, name, "text_a6", new Vector2(6, y), 26, Dim);
        // The value is right-aligned at x 312 and raised 6 px so its larger font lines up with the
        // label.
        Text(_side, value, "text_a5", new Vector2(312, y - 6), 32, Cream, Gh3Layout.RightTop, false);
    }

    private static string Playtime(int seconds)
    {
        var span = TimeSpan.FromSeconds(seconds);
        // Seconds are dropped: 5400 gives "1h 30m", 90000 gives "25h 0m", and 1500 gives "25m".
        return span.TotalHours >= 1 ? $"{(int)span.TotalHours}h {span.Minutes}m" : $"{span.Minutes}m";
    }

    private void FillList()
    {
        foreach (var child in _list.GetChildren()) child.QueueFree();
        var focusable = new List<MenuItem>();
        float y = 0;

        y = Section(Tr("online.profile.top_plays"), _profile.TopPlays, y, weighted: true, "online.profile.no_top_plays", focusable);
        // The show-more item appears only when the profile reports more top plays. Pressing it
        // reloads the whole profile.
        if (_profile.MoreTopPlays)
        {
            var more = new MenuItem
            {
                Name = "ShowMore",
                StyleVariation = "OnlineAction",
                Text = "online.profile.show_more",
                FontSize = 30,
            };
            _list.AddChild(more);
            Gh3Layout.PlaceScaled(more, new Vector2(70, y + 4), Vector2.One);
            more.Activated += () => { _shown += MoreStep; _ = LoadAsync(); };
            focusable.Add(more);
            y += 56;
        }

        y += 20;
        y = Section(Tr("online.profile.recent_plays"), _profile.RecentPlays, y, weighted: false, "online.profile.no_recent_plays", focusable);

        // The final y becomes the list height, so scrolling reaches the last row.
        _list.CustomMinimumSize = new Vector2(ListWidth, y);
        for (var i = 0; i < focusable.Count; i++)
        {
            // Focus wraps between the first and last items, and a single item points to itself.
            // Adding Count keeps the index non-negative: for i = 0 and Count = 3, the index is (0
            // + 3 - 1) % 3 = 2.
            focusable[i].FocusNeighborTop = focusable[(i + focusable.Count - 1) % focusable.Count].GetPath();
            focusable[i].FocusNeighborBottom = focusable[(i + 1) % focusable.Count].GetPath();
        }
        // Focus is only taken when nothing holds it or its holder is being freed (the old rows after a
        // reload), so a reload never steals focus that is set elsewhere.
        if (focusable.Count > 0 && (GetViewport().GuiGetFocusOwner() is not { } owner || owner.IsQueuedForDeletion()))
            focusable[0].GrabFocus();
    }

    // A heading then plays (or a dim "no plays"); returns where the next goes.
    private float Section(string heading, List<PlayRow> plays, float y, bool weighted, string empty,
        List<MenuItem> focusable)
    {
        Text(_list, heading, "text_a6", new Vector2(8, y), 48, Gold);
        y += 56f;

        if (plays.Count == 0)
        {
            Text(_list, Tr(empty), "text_a5", new Vector2(14, y), 34, Dim);
            // An empty section takes 56 + 50 = 106 px.
            return y + 50f;
        }

        foreach (var play in plays)
        {
            // focusable.Count runs across both sections and the show-more item, so the index keeps
            // rising through the recent plays.
            var row = new PlayRowItem(play, focusable.Count, weighted);
            _list.AddChild(row);
            // Each row is 74 px tall and spans the full list width.
            Gh3Layout.Place(row, new Vector2(0, y), new Vector2(ListWidth, 74));
            focusable.Add(row);
            y += 74f;
        }
        return y + 12f;
    }

    private static async Task LoadAvatarAsync(TextureRect target, string url)
    {
        // Only https avatars are fetched.
        if (url is null || url.Length == 0 || !url.StartsWith("https://")) return;
        try
        {
            // Each call creates and disposes its own client with a 10 second timeout.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            var bytes = await http.GetByteArrayAsync(url);
            // The download can outlast the avatar node, for example after a redraw or leaving the
            // screen, so the node is checked before use.
            if (!GodotObject.IsInstanceValid(target)) return;
            var image = new Image();
            // The decoder is chosen by extension: .jpg or .jpeg is read as JPEG and anything else
            // as PNG. A failed decode leaves the texture unset.
            var error = url.EndsWith(".jpg") || url.EndsWith(".jpeg")
                ? image.LoadJpgFromBuffer(bytes) : image.LoadPngFromBuffer(bytes);
            if (error == Error.Ok) target.Texture = ImageTexture.CreateFromImage(image);
        }
        catch (Exception e)
        {
            // Network, timeout and decode exceptions are only logged, and the avatar stays blank.
            GD.Print("[online] couldn't load an avatar: " + e.Message);
        }
    }
}
