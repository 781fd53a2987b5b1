using Godot;
using Altalor.Online;
using Altalor.Ui.Online;

namespace Altalor.Core;

// The autoload the engine creates before any screen: the session state, the online service and the
// current screen.
public sealed partial class App : Node
{
    private static readonly Dictionary<string, Func<Control>> Screens = new()
    {
        ["profile"] = () => new ProfileScreen(),
    };

    public static App Instance { get; private set; }

    public SessionState Session { get; } = new();
    public OnlineService Online { get; } = new();
    // The named screen on stage; a screen of the game that is not in this code shows nothing.
    public string Screen { get; private set; }
    private Control? _screen;

    public App() => Instance = this;

    public void GoTo(string screen)
    {
        _screen?.QueueFree();
        Screen = screen;
        _screen = Screens.TryGetValue(screen, out var make) ? make() : null;
        if (_screen is not null) GetTree().Root.AddChild(_screen);
    }

    public sealed class SessionState
    {
        // The player whose profile to show; null shows the signed-in player's.
        public string? ViewingProfile { get; set; }
        public string ProfileReturn { get; set; } = "main_menu";
    }
}
