using Godot;
using Altalor.Core;
using Altalor.Ui.Common;

namespace Altalor.Ui.Online;

// The frame every online screen shares: the 1280x720 stage, a title, an optional panel, the prompt bar,
// and ui_cancel going back to BackTo. Subclasses fill the stage in Build.
public abstract partial class OnlineScreen : Control
{
    protected static readonly Color Dim = Color.Color8(160, 150, 135);
    protected static readonly Color Gold = Color.Color8(255, 190, 70);
    protected static readonly Color Cream = Color.Color8(240, 225, 195);

    protected abstract string Title { get; }
    protected virtual bool ShowPanel => true;
    protected abstract string BackTo { get; }
    protected Control Stage { get; private set; }
    protected PromptBar Prompts { get; private set; }

    protected abstract void Build();

    public override void _Ready()
    {
        Name = GetType().Name;
        MouseFilter = MouseFilterEnum.Ignore;
        SetAnchorsPreset(LayoutPreset.FullRect);
        Stage = new Control { Name = "Stage", Size = new Vector2(1280f, 720f), MouseFilter = MouseFilterEnum.Ignore };
        AddChild(Stage);
        if (ShowPanel)
        {
            var panel = new ColorRect { Name = "Panel", Color = new Color(0f, 0f, 0f, 0.66f), MouseFilter = MouseFilterEnum.Ignore };
            Stage.AddChild(panel);
            Gh3Layout.Place(panel, new Vector2(24, 40), new Vector2(1232, 612));
        }
        Text(Stage, Title, "fontgrid_title_gh3", new Vector2(640, 0), 40, Cream, Gh3Layout.CenterTop, false);
        Prompts = new PromptBar { Name = "Prompts" };
        Stage.AddChild(Prompts);
        Gh3Layout.Place(Prompts, new Vector2(40, 664), new Vector2(1200, 40));
        Build();
    }

    public override void _UnhandledInput(InputEvent @event)
    {
        if (!@event.IsActionPressed("ui_cancel")) return;
        GetViewport().SetInputAsHandled();
        App.Instance.GoTo(BackTo);
    }

    // A line of body text on the stage.
    protected Label Body(string text, Vector2 position, int size, Color color, Vector2 anchor) =>
        Text(Stage, text, "text_a5", position, size, color, anchor);

    // A label in the named font whose anchor point sits at position; translate looks the text up as a key.
    protected Label Text(Node parent, string text, string font, Vector2 position, int size, Color color,
        Vector2 anchor = default, bool translate = true)
    {
        var label = new Label
        {
            Text = text,
            LabelSettings = new LabelSettings { Font = Gh3Fonts.Load(font), FontSize = size, FontColor = color },
            AutoTranslateMode = translate ? AutoTranslateModeEnum.Inherit : AutoTranslateModeEnum.Disabled,
            MouseFilter = MouseFilterEnum.Ignore,
        };
        parent.AddChild(label);
        label.ResetSize();
        Gh3Layout.Anchor(label, position, anchor);
        return label;
    }
}
