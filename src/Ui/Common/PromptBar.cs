using Godot;

namespace Altalor.Ui.Common;

public enum PromptButton { Red, StrumBar }

// The row of controller prompts along the bottom of a screen: a button icon and what it does.
public sealed partial class PromptBar : HBoxContainer
{
    public PromptBar() => MouseFilter = MouseFilterEnum.Ignore;

    public void SetPrompts(params (PromptButton Button, string Text)[] prompts)
    {
        foreach (var child in GetChildren()) child.QueueFree();
        foreach (var (button, text) in prompts)
        {
            AddChild(new TextureRect
            {
                Texture = GD.Load<Texture2D>($"res://assets/gh3/ui/prompt_{button.ToString().ToLowerInvariant()}.png"),
                MouseFilter = MouseFilterEnum.Ignore,
            });
            AddChild(new Label { Text = text, MouseFilter = MouseFilterEnum.Ignore });
        }
    }
}
