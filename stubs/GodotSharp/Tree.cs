// Stand-in for the Godot 4 engine's C# API (GodotSharp): the node tree, frames, tweens, input.
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Godot;

public class GodotObject
{
	public const long NotificationPredelete = 1;
	internal bool Freed;
	internal List<(string S, SignalAwaiter A)> Waits = [];
	public static bool IsInstanceValid(GodotObject? instance) => instance is { Freed: false };
	public virtual void _Notification(int what) { }
	public void Free() { if (!Freed) Destroy(); }
	internal virtual void Destroy() { _Notification((int)NotificationPredelete); Freed = true; }
	/// <summary>
	/// The context is ignored and only the message key is looked up, while Godot can pick a
	/// translation by context.
	/// </summary>
	public string Tr(StringName message, StringName? context = null) => Res.Tr(message);
	public SignalAwaiter ToSignal(GodotObject source, StringName signal) => new(source, signal, this);
	internal void Emit(string s) { foreach (var w in Waits.FindAll(w => w.S == s)) { Waits.Remove(w); w.A.Done(); } }
}

public class RefCounted : GodotObject { }

public interface IAwaiter<out TResult> : INotifyCompletion { bool IsCompleted { get; } TResult GetResult(); }
public interface IAwaitable<out TResult> { IAwaiter<TResult> GetAwaiter(); }

public class SignalAwaiter : IAwaiter<Variant[]>, IAwaitable<Variant[]>
{
	Action? _k;
	public SignalAwaiter(GodotObject source, StringName signal, GodotObject target) => source.Waits.Add((signal, this));
	public bool IsCompleted { get; private set; }
	public void OnCompleted(Action continuation) => _k = continuation;
	/// <summary>
	/// Gives an empty array, whereas Godot returns the arguments the signal was emitted with.
	/// </summary>
	public Variant[] GetResult() => [];
	public IAwaiter<Variant[]> GetAwaiter() => this;
	internal void Done() { IsCompleted = true; _k?.Invoke(); }
}

public class Node : GodotObject
{
	public enum AutoTranslateModeEnum : long { Inherit, Always, Disabled }
	public enum InternalMode : long { Disabled }
	static int _ids;
	internal Node? P;
	internal List<Node> K = [];
	internal bool In, Readied;
	public StringName Name { get; set; } = "";
	public AutoTranslateModeEnum AutoTranslateMode { get; set; }
	public virtual void _Ready() { }
	public virtual void _Process(double delta) { }
	public virtual void _UnhandledInput(InputEvent @event) { }
	internal virtual void Tick(double delta) { } // engine work (animation, playback) before _Process
	internal List<Node> All() { List<Node> l = [this]; foreach (var k in K) l.AddRange(k.All()); return l; }

	public void AddChild(Node node, bool forceReadableName = false, InternalMode @internal = InternalMode.Disabled)
	{
		if (node.Name.ToString() == "" || K.Exists(k => k.Name == node.Name)) node.Name = $"@{node.GetType().Name}@{++_ids}";
		node.P = this;
		K.Add(node);
		if (!In) return;
		foreach (var n in node.All()) { n.In = true; if (n is CanvasItem c) c.Dirty = true; }
		node.Ready();
	}

	void Ready()
	{
		foreach (var k in K.ToArray()) if (k.P == this) k.Ready();
		if (!Readied && In) { Readied = true; _Ready(); }
	}

	public void RemoveChild(Node node)
	{
		K.Remove(node);
		node.P = null;
		var v = SceneTree.Current?.Root;
		foreach (var n in node.All()) { n.In = false; if (v?.F == n) v.F = null; }
	}

	// As Godot: predelete, leave the parent, free the children.
	internal override void Destroy()
	{
		_Notification((int)NotificationPredelete);
		P?.RemoveChild(this);
		for (int i = K.Count - 1; i >= 0; i--) K[i].Free();
		Freed = true;
	}

	public Collections.Array<Node> GetChildren(bool includeInternal = false) => new(K);
	/// <summary>
	/// A negative index throws here, while Godot counts it back from the last child.
	/// </summary>
	public Node GetChild(int idx, bool includeInternal = false) => K[idx];
	public Node GetParent() => P!;
	public bool IsInsideTree() => In;
	public T GetNode<T>(NodePath path) where T : class => (T)(object)GetNode(path);

	public Node GetNode(NodePath path)
	{
		string s = path;
		Node? n = this;
		var p = s.Split('/', StringSplitOptions.RemoveEmptyEntries);
		int i = 0;
		if (s.StartsWith('/')) for (i = 1; n.P != null;) n = n.P;
		for (; i < p.Length && n != null; i++) n = p[i] == ".." ? n.P : p[i] == "." ? n : n.K.Find(k => k.Name.ToString() == p[i]);
		return n!;
	}

	public NodePath GetPath() { var s = ""; for (var n = this; n != null; n = n.P) s = "/" + n.Name + s; return s; }
	public void QueueFree() => SceneTree.Current.Q.Add(this);
	public bool IsQueuedForDeletion() => SceneTree.Current.Q.Contains(this);
	public SceneTree GetTree() => SceneTree.Current;
	public Viewport GetViewport() => SceneTree.Current.Root;
	public Tween CreateTween() { var t = new Tween { B = this }; SceneTree.Current.Tw.Add(t); return t; }
	// From Godot 4.5, not 4.4.
	internal bool CanAutoTranslate() => AutoTranslateMode == AutoTranslateModeEnum.Inherit ? P?.CanAutoTranslate() ?? true : AutoTranslateMode == AutoTranslateModeEnum.Always;
}

public class Viewport : Node
{
	internal Control? F;
	internal bool H;
	public Control GuiGetFocusOwner() => F!;
	public void SetInputAsHandled() => H = true;

	public void PushInput(InputEvent @event, bool inLocalCoords = false)
	{
		H = false;
		var f = F;
		f?._GuiInput(@event);
		// Only ui_up and ui_down move focus to a neighbour, whereas Godot also handles ui_left,
		// ui_right, ui_focus_next and ui_focus_prev.
		if (!H && f != null && (@event.IsActionPressed("ui_up", true) ? f.FocusNeighborTop : @event.IsActionPressed("ui_down", true) ? f.FocusNeighborBottom : null)
			is { } to && to.ToString() != "" && f.GetNode(to) is Control c) { c.GrabFocus(); H = true; }
		var all = All();
		for (int i = all.Count - 1; i >= 0 && !H; i--) if (all[i].In) all[i]._UnhandledInput(@event);
	}
}

public class Window : Viewport { }

public class SceneTreeTimer : RefCounted
{
	public class SignalName { public static readonly StringName Timeout = "timeout"; }
	public double TimeLeft { get; set; }
	public event Action? Timeout;
	internal void Fire() { Timeout?.Invoke(); Emit("timeout"); }
}

public class SceneTree : GodotObject
{
	internal static SceneTree Current = null!;
	internal List<Tween> Tw = [];
	internal List<SceneTreeTimer> Ti = [];
	internal List<Node> Q = [];
	FrameContext _ctx = new();
	public Window Root { get; } = new() { Name = "root", In = true, Readied = true };
	public SceneTree() { Current = this; SynchronizationContext.SetSynchronizationContext(_ctx); }
	/// <summary>
	/// The last three flags are ignored and every timer counts down in Step, whereas Godot uses
	/// them for pausing, physics frames and time scale.
	/// </summary>
	public SceneTreeTimer CreateTimer(double timeSec, bool processAlways = true, bool processInPhysics = false, bool ignoreTimeScale = false) { Ti.Add(new() { TimeLeft = timeSec }); return Ti[^1]; }

	// Host-only (not in Godot): one frame.
	public void Step(double delta)
	{
		SynchronizationContext.SetSynchronizationContext(_ctx);
		Time.Us += delta * 1e6;
		foreach (var n in Root.All()) if (n.In) { n.Tick(delta); if (n.In) n._Process(delta); }
		foreach (var t in Tw.ToArray()) if (!t.Run(delta)) Tw.Remove(t);
		foreach (var t in Ti.ToArray()) if ((t.TimeLeft -= delta) < 1e-9) { Ti.Remove(t); t.Fire(); }
		while (_ctx.Q.TryDequeue(out var a)) a();
		foreach (var n in Root.All()) if (n is CanvasItem { Dirty: true, In: true } c) { c.Dirty = false; c.DrawCalls.Clear(); c._Draw(); }
		while (Q.Count > 0) { var n = Q[0]; Q.RemoveAt(0); n.Free(); }
	}

	// Runs posted continuations (e.g. after an HttpClient await) in Step, as Godot does on its main thread.
	sealed class FrameContext : SynchronizationContext
	{
		internal ConcurrentQueue<Action> Q = new();
		public override void Post(SendOrPostCallback d, object? state) => Q.Enqueue(() => d(state));
	}
}

public class Tween : RefCounted
{
	public enum EaseType : long { In, Out }
	internal Node? B;
	List<List<Tweener>> _s = [];
	int _i;
	bool _par, _dead;
	public event Action? Finished;
	T Add<T>(T t) where T : Tweener { if (_par && _s.Count > 0) _s[^1].Add(t); else _s.Add([t]); _par = false; return t; }
	public PropertyTweener TweenProperty(GodotObject @object, NodePath property, Variant finalVal, double duration) => Add(new PropertyTweener(@object, property, finalVal.O, duration));
	public IntervalTweener TweenInterval(double time) => Add(new IntervalTweener { D = time });
	public CallbackTweener TweenCallback(Callable callback) => Add(new CallbackTweener { C = callback.A });
	public Tween Parallel() { _par = true; return this; }
	public void Kill() => _dead = true;
	public bool IsRunning() => !_dead;

	// A finished step hands its leftover time to the next. False once done.
	internal bool Run(double d)
	{
		if (B is { Freed: true }) _dead = true;
		for (; _i < _s.Count && !_dead; _i++)
		{
			double left = d;
			foreach (var t in _s[_i]) left = Math.Min(left, t.Run(d));
			if (left < 0) return true;
			d = left;
		}
		if (!_dead) { _dead = true; Finished?.Invoke(); Emit("finished"); }
		return false;
	}
}

public class Tweener : RefCounted
{
	internal double D, T;
	bool _go;
	internal virtual void Begin() { }
	internal virtual void Apply(float k) { }
	internal double Run(double d)
	{
		if (!_go) { _go = true; Begin(); }
		Apply(D > 0 ? (float)Math.Min((T += d) / D, 1) : 1);
		return T >= D ? T - D : -1;
	}
}

public class IntervalTweener : Tweener { }
public class CallbackTweener : Tweener { internal Action? C; internal override void Begin() => C?.Invoke(); }

// "modulate:a" -> Modulate.A, linear from the value when its step starts.
public class PropertyTweener : Tweener
{
	GodotObject _o;
	PropertyInfo _p;
	string? _sub;
	object? _to, _from;

	internal PropertyTweener(GodotObject o, string path, object? to, double d)
	{
		var p = path.Split(':');
		(_o, _to, D, _sub) = (o, to, d, p.Length > 1 ? p[1].ToUpper() : null);
		_p = o.GetType().GetProperty(string.Concat(p[0].Split('_').Select(w => char.ToUpper(w[0]) + w[1..])))!;
	}

	internal override void Begin() { _from = _p.GetValue(_o)!; if (_sub != null) _from = _from.GetType().GetField(_sub)!.GetValue(_from); }

	internal override void Apply(float k)
	{
		object v = (_from, _to) switch
		{
			(Vector2 a, Vector2 b) => a.Lerp(b, k),
			(Color a, Color b) => a.Lerp(b, k),
			_ => Convert.ToDouble(_from) + (Convert.ToDouble(_to) - Convert.ToDouble(_from)) * k,
		};
		if (_sub != null) { var w = _p.GetValue(_o)!; w.GetType().GetField(_sub)!.SetValue(w, (float)(double)v); v = w; }
		_p.SetValue(_o, v is double ? Convert.ChangeType(v, _p.PropertyType) : v);
	}

	public PropertyTweener SetEase(Tween.EaseType ease) => this; // the default Linear transition ignores ease
}

public class InputEvent : Resource
{
	/// <summary>
	/// Matches only an InputEventAction with this exact name and ignores exactMatch, where Godot
	/// also checks key and button events against the input map.
	/// </summary>
	public bool IsAction(StringName action, bool exactMatch = false) => this is InputEventAction a && a.Action == action;
	/// <summary>
	/// Ignores allowEcho and exactMatch, so an echo counts as a press whenever Pressed is set.
	/// </summary>
	public bool IsActionPressed(StringName action, bool allowEcho = false, bool exactMatch = false) => this is InputEventAction { Pressed: true } && IsAction(action);
}

public class InputEventAction : InputEvent { public StringName Action { get; set; } = ""; public bool Pressed { get; set; } }
