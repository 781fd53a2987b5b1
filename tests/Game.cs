using Altalor.Core;
using Godot;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Altalor.Tests;

// The engine's part in a test: a scene tree with the App autoload, stepped at 60 frames a second.
public sealed class Game
{
    public SceneTree Tree { get; } = new();
    public App App { get; } = new() { Name = "App" };
    public double Now { get; private set; }

    public Game() => Tree.Root.AddChild(App);

    public T Add<T>(T node) where T : Node
    {
        Tree.Root.AddChild(node);
        return node;
    }

    public void RunTo(double time)
    {
        while (Now < time - 1e-9) Frame();
    }

    private void Frame()
    {
        Now += 1 / 60.0;
        Tree.Step(1 / 60.0);
    }

    // Runs frames until the condition holds, giving requests to the server time to be answered.
    public void Until(Func<bool> condition)
    {
        for (var i = 0; i < 500 && !condition(); i++)
        {
            Frame();
            Thread.Sleep(10);
        }
        Assert.True(condition());
    }

    public void Press(string action) => Tree.Root.PushInput(new InputEventAction { Action = action, Pressed = true });

    public static IEnumerable<Node> All(Node node) => node.GetChildren().SelectMany(All).Prepend(node);

    public IEnumerable<string> Texts() => All(Tree.Root).OfType<Label>().Where(l => l.Visible)
        .Select(l => l.AutoTranslateMode == Node.AutoTranslateModeEnum.Disabled ? l.Text : l.Tr(l.Text));
}
