/*
 * Drives the profile screen against a web server run in-process, one per test. InitializeAsync
 * starts the server first, then sets ALTALOR_SERVER to its bound address and a username, and only
 * then builds the Game. Until is used wherever the screen waits on an answer from the server.
 */
using Altalor.Ui.Online;
using Godot;
using Microsoft.AspNetCore.Builder;

namespace Altalor.Tests;

// Runs against the stand-in server in stubs/OnlineServer, started here on a free port.
public sealed class OnlineTests : IAsyncLifetime
{
    private readonly WebApplication _server = ProfileServer.Create(["--urls", "http://127.0.0.1:0"]);
    private Game _game = null!;

    public async Task InitializeAsync()
    {
        await _server.StartAsync();
        // Urls is read after StartAsync, so it holds the port actually bound.
        Environment.SetEnvironmentVariable("ALTALOR_SERVER", _server.Urls.First());
        Environment.SetEnvironmentVariable("ALTALOR_USERNAME", "Axel");
        _game = new Game();
    }

    public async Task DisposeAsync() => await _server.DisposeAsync();

    /// <summary>
    /// A null name means the signed-in user's own profile. The return screen is set, and one frame
    /// runs before the switch.
    /// </summary>
    private void Open(string? name)
    {
        _game.App.Session.ViewingProfile = name;
        _game.App.Session.ProfileReturn = "main_menu";
        _game.RunTo(0.1);
        _game.App.GoTo("profile");
    }

    private Control? Focus => _game.Tree.Root.GuiGetFocusOwner();

    [Fact]
    public void ProfileShowsStatsAndPlaysAndShowsMoreAndGoesBack()
    {
        Open(null);
        _game.Until(() => Focus is not null);
        var texts = _game.Texts().ToList();
        Assert.Contains("Axel", texts);
        Assert.Contains("#42", texts);
        Assert.Contains("12,346pp", texts);
        Assert.Contains("1,234", texts);
        Assert.Contains("25h 1m", texts);
        Assert.Equal(["TOP PLAYS", "RECENT PLAYS"], texts.Where(t => t.EndsWith(" PLAYS")));
        // Focus starts on Play0. Going up from it lands on Play8, and three more steps reach
        // ShowMore.
        Assert.Equal("Play0", Focus!.Name);
        _game.Press("ui_up");
        Assert.Equal("Play8", Focus.Name);
        _game.Press("ui_up");
        _game.Press("ui_up");
        _game.Press("ui_up");
        Assert.Equal("ShowMore", Focus.Name);
        _game.Press("ui_accept");
        // Accepting ShowMore loads more plays until 11 rows exist, and focus stays on a row.
        _game.Until(() => Game.All(_game.Tree.Root).OfType<PlayRowItem>().Count() == 11);
        Assert.IsType<PlayRowItem>(Focus);
        // Cancel returns to the stored return screen and frees the profile screen.
        _game.Press("ui_cancel");
        _game.RunTo(_game.Now + 0.1);
        Assert.Equal("main_menu", _game.App.Screen);
        Assert.DoesNotContain(Game.All(_game.Tree.Root), n => n is ProfileScreen);
    }

    [Fact]
    public void ProfileFailuresShowTheirText()
    {
        Open("Nobody");
        _game.Until(() => _game.Texts().Contains("NO RESULTS"));
        // With no username set, opening one's own profile leaves the app on main_menu.
        Environment.SetEnvironmentVariable("ALTALOR_USERNAME", null);
        _game = new Game();
        Open(null);
        Assert.Equal("main_menu", _game.App.Screen);
        // Once the server is stopped, a request for a named profile must show the unreachable
        // text.
        Task.Run(() => _server.StopAsync()).Wait();
        _game = new Game();
        Open("Axel");
        _game.Until(() => _game.Texts().Contains("CAN'T REACH THE SERVER"));
    }
}
