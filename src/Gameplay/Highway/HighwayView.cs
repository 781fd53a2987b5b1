using Godot;
using YARG.Core.Chart;

namespace Altalor.Gameplay.Highway;

// The note highway: its layers drawn over the lane at the runner's song time.
public sealed partial class HighwayView : Node2D
{
    private readonly GameplaySession _session;
    private readonly HighwayLayer[] _layers;

    private HighwayView() { }

    public HighwayView(GameplaySession session)
    {
        _session = session;
        // Latest first, so a line's progress falls as its index rises.
        Beatlines = Enumerable.Reverse(session.Chart.Beatlines).ToList();
        _layers = [new SidebarLayer(this), new FretbarLayer(this)];
    }

    public HighwayLayout Layout { get; } = new();
    public HighwaySkin Skin { get; } = new();
    public List<Beatline> Beatlines { get; }
    public double VisualTime { get; private set; }
    // Seconds a line takes from the horizon to the playline.
    public double TravelTime { get; } = 2.0;

    public override void _Ready()
    {
        foreach (var layer in _layers) AddChild(layer);
    }

    public override void _Process(double delta)
    {
        VisualTime = _session.Runner.SongTime;
        foreach (var layer in _layers) layer.QueueRedraw();
    }
}
