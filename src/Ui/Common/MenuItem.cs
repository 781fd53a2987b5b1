using Godot;

namespace Altalor.Ui.Common;

// A focusable menu entry: its label is built once it enters the tree, and ui_accept activates it.
public partial class MenuItem : Control
{
    private Label? _label;
    private string _text = "";

    public MenuItem() => FocusMode = FocusModeEnum.All;

    public event Action? Activated;
    public int FontSize { get; set; }
    public string StyleVariation { get; set; } = "";

    public string Text
    {
        get => _text;
        set
        {
            _text = value;
            if (_label is not null) _label.Text = value;
        }
    }

    public override void _Ready()
    {
        _label = new Label { Name = "Label", Text = Text, ThemeTypeVariation = StyleVariation,
            MouseFilter = MouseFilterEnum.Ignore };
        if (FontSize > 0) _label.AddThemeFontSizeOverride("font_size", FontSize);
        AddChild(BuildContent(_label));
        FocusEntered += () => OnStyleChanged(true);
        FocusExited += () => OnStyleChanged(false);
    }

    // What the item shows; the label alone unless a subclass lays out more around it.
    protected virtual Control BuildContent(Label label) => label;

    protected virtual void OnStyleChanged(bool focused) { }

    public override void _GuiInput(InputEvent @event)
    {
        if (!@event.IsActionPressed("ui_accept")) return;
        AcceptEvent();
        Activated?.Invoke();
    }
}
