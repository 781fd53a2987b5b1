// Stands in for the engine launching the game: makes the scene tree, adds the App autoload, puts the part
// named on the command line on stage as the game around this code would, runs its frames and prints what
// is on screen.
using System.Globalization;
using Altalor.Core;
using Altalor.Gameplay;
using Altalor.Gameplay.Highway;
using Altalor.Gameplay.Hud;
using Altalor.Songs;
using Altalor.Ui.Online;
using Altalor.Ui.Setlist;
using Godot;
using YARG.Core;
using YARG.Core.Chart;
using YARG.Core.Engine.Guitar.Gh3;
using YARG.Core.Song;

// Fixes the culture so decimals print with a dot and thousands format the same on any machine,
// which keeps the printed output comparable between runs.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
var tree = new SceneTree();
var app = new App { Name = "App" };
tree.Root.AddChild(app);
// The host's clock in seconds. RunTo and Settle advance it in 1/60 s frames, and Show prints it at
// the start of each line.
double now = 0;
// The first argument picks the part. With none, the empty string falls through to the default
// case, which lists the parts and exits with 1.
var part = args.FirstOrDefault() ?? "";
var original = new SongEntry("Neon Tide", "Voltline", "1976");
// isMaster false makes this a cover, so SongCredits.For gives IsCover true and names this cover
// artist.
var cover = new SongEntry("Iron Halo", "Ashgrove", "1977", isMaster: false, coverArtist: "The Kestrels");

switch (part)
{
    case "highway":
    {
        var session = Session(10);
        tree.Root.AddChild(session.Runner);
        var view = new HighwayView(session);
        tree.Root.AddChild(view);
        // The runner's _Process does nothing until Start, so frames stepped before this would
        // leave SongTime at 0.
        session.Runner.Start();
        // The step 0.25 is exact in binary, so t lands on 2.0 and the loop prints eight samples.
        for (var t = 0.25; t <= 2.0; t += 0.25) { RunTo(t); Show(view); }
        break;
    }
    case "intro":
        foreach (var song in new[] { original, cover })
        {
            var hud = Add(new HudPopups());
            hud.ShowSongIntro(song);
            // Times are relative to this song's start, because the second intro begins where the
            // first one's frames ended.
            var start = now;
            foreach (var t in new[] { 0.35, 1.0, 3.35, 3.8 }) { RunTo(start + t); Show(hud); }
            // Freeing the HUD keeps the first song's popups out of the second song's printout.
            hud.Free();
        }
        break;
    case "star-power":
    case "streak":
    {
        var hud = Add(new HudPopups());
        if (part == "star-power") hud.ShowStarPowerReady();
        else hud.ShowNoteStreak(int.Parse(args.ElementAtOrDefault(1) ?? "50"));
        foreach (var t in new[] { 0.1, 0.2, 1.0, 2.25, 2.6, 2.7 }) { RunTo(t); Show(hud); }
        break;
    }
    case "practice":
    {
        var session = Session(30, new PracticeSettings(5, 25));
        session.Chart.Sections.AddRange([new Section(0, "Intro"), new Section(10, "Verse"), new Section(20, "Chorus")]);
        tree.Root.AddChild(session.Runner);
        var text = Add(new PracticeSectionText(session));
        // Song time starts at 3 s, two seconds before the practice range set above begins at 5.
        session.Runner.Start(3);
        for (var t = 1.0; t <= 25; t += 0.5) { RunTo(t); Console.WriteLine($"song {session.Runner.SongTime:0.0}s: \"{text.Text}\" a={text.Modulate.A:0.00}"); }
        break;
    }
    case "you-rock":
    {
        var sequence = Add(new YouRockSequence());
        sequence.HighwayCleared += () => Console.WriteLine($"{now:0.00}s HighwayCleared");
        // The task is not awaited. The frames stepped below drive it, and whether it finished by 8
        // s is printed afterwards.
        var task = sequence.PlayAsync(GD.Load<SpriteFrames>(YouRockSequence.FlamesPath), "YOU ROCK");
        foreach (var t in new[] { 0.0, 0.5, 1.0, 2.0, 3.0, 3.5, 4.1, 8.0 }) { RunTo(t); Show(tree.Root); }
        Console.WriteLine($"task completed: {task.IsCompleted}");
        break;
    }
    case "sync":
    {
        var runner = Session(60).Runner;
        tree.Root.AddChild(runner);
        runner.Start();
        // Sets the audio 40 ms behind where Start placed it, so the synchronizer has an error to
        // work off in the frames printed below.
        runner.Mixer.Position -= 0.040;
        for (var t = 0.05; t <= 1.0; t += 0.05)
        {
            RunTo(t);
            var sync = runner.Synchronizer;
            // ControlError is scaled by 1000 to print milliseconds. The format strings force a
            // sign on both the adjustment and the error.
            Console.WriteLine($"{t:0.00}s {sync.State,-10} adjustment {sync.EffectiveAdjustment:+0.000;-0.000} error {sync.ControlError * 1000:+0.00;-0.00} ms");
        }
        break;
    }
    case "result":
    {
        var result = new SongResult(original, Difficulty.Expert, true, 123456, 4, 2, 3, 2, 1, 2, 2.5);
        Console.WriteLine($"{result.Song.Name.Original} {result.Difficulty}: {result.NotesHit}/{result.TotalNotes} notes, PercentHit {result.PercentHit}%");
        break;
    }
    case "streak-breaks":
    {
        var engine = new Gh3FiveFretGuitarEngine();
        var tracker = new StreakTracker(engine);
        tracker.Broken += length => Console.WriteLine($"  Broken({length})");
        // Each step prints its label, runs its action, then prints whether the last reset broke a
        // streak. Any Broken events print in between.
        void Step(string what, Action act) { Console.WriteLine(what); act(); Console.WriteLine($"  LastResetBrokeStreak={tracker.LastResetBrokeStreak}"); }
        Step("25 hits, miss", () => { Hits(25); engine.Miss(); });
        Step("miss again", engine.Miss);
        Step("star power, 12 hits, miss", () => { engine.SetStarPower(true); Hits(12); engine.Miss(); });
        // A local function may be declared after the calls above it, because local functions are
        // in scope throughout their block.
        void Hits(int n) { for (var i = 0; i < n; i++) engine.Hit(new GuitarNote(1)); }
        break;
    }
    case "qr":
    {
        var texture = Altalor.Ui.Online.QrCode.Render(args.ElementAtOrDefault(1) ?? "altalor", 200, Colors.Black, Colors.White);
        var image = texture.GetImage();
        // The module count comes from QRCoder at level M for the same text. Integer division then
        // gives whole pixels per module, e.g. 200 px over 21 modules is 9 px.
        var modules = QRCoder.QRCodeGenerator.GenerateQrCode(args.ElementAtOrDefault(1) ?? "altalor", QRCoder.QRCodeGenerator.ECCLevel.M).ModuleMatrix.Count;
        var scale = image.GetWidth() / modules;
        Console.WriteLine($"texture {image.GetWidth()}x{image.GetHeight()}, {modules} modules of {scale} px");
        for (var y = 0; y < modules; y++)
            Console.WriteLine(string.Concat(Enumerable.Range(0, modules).Select(x => image.GetPixel(x * scale, y * scale).R < 0.5f ? "##" : "  ")));
        break;
    }
    case "setlist":
    {
        var list = Add(new VBoxContainer { Name = "Setlist" });
        (SongEntry Song, int Stars, int Score, bool All, DifficultyRating Rating)[] songs =
        [
            (original, 5, 123456, true, new(4, Difficulty.Expert)),
            (cover, 2, 45000, false, new(2, Difficulty.Hard)),
            (new SongEntry("Untitled Jam", "Nobody"), 0, 0, false, new(1, Difficulty.Easy)),
        ];
        foreach (var (song, stars, score, all, rating) in songs)
        {
            var row = new SetlistSongRow(song);
            list.AddChild(row);
            row.Fill();
            row.SetBest(stars, score, all);
            row.SetRating(rating);
        }
        ((Control)list.GetChild(0)).GrabFocus();
        // From 0 this runs six frames, since 6 × 1/60 reaches 0.1.
        RunTo(0.1);
        Show(list);
        break;
    }
    case "profile":
    {
        // The second argument names the profile unless it starts with "ui_". In that case it is
        // taken as an action and null shows the signed-in player's profile.
        var name = args.ElementAtOrDefault(1) is { } n && !n.StartsWith("ui_") ? n : null;
        app.Session.ViewingProfile = name;
        app.GoTo("profile");
        Settle();
        // The remaining arguments are input actions, each pushed as a press and followed by
        // Settle, so every action's effect prints before the next.
        foreach (var action in args.Skip(name is null ? 1 : 2))
        {
            Console.WriteLine($"-- {action}");
            tree.Root.PushInput(new InputEventAction { Action = action, Pressed = true });
            Settle();
        }
        break;
    }
    default:
        Console.WriteLine("parts: profile [name] [ui_…], highway, intro, star-power, streak N, practice, you-rock, sync, result, streak-breaks, qr TEXT, setlist");
        // An unknown part exits with 1, unlike the parts above, which return 0.
        return 1;
}
return 0;

GameplaySession Session(double length, PracticeSettings? practice = null)
{
    // For example, Session(10) gets 40 lines at 0 to 9.75 s. Indices 0, 8, 16… are measures, so
    // one falls every 2 s.
    var chart = new SongChart();
    // 120 BPM: a beat every 0.5 s, a measure every four beats, a half-beat line between beats.
    for (var i = 0; i * 0.25 < length; i++)
        chart.Beatlines.Add(new Beatline(i * 0.25, i % 8 == 0 ? BeatlineType.Measure : i % 2 == 0 ? BeatlineType.Strong : BeatlineType.Weak));
    return new GameplaySession(chart, length, practice);
}

T Add<T>(T node) where T : Node
{
    tree.Root.AddChild(node);
    return node;
}

void RunTo(double time)
{
    // The 1e-9 tolerance stops an extra frame when the summed 1/60 steps leave now a hair below
    // the target. With it, RunTo(0.25) from 0 runs exactly 15 frames.
    while (now < time - 1e-9) { now += 1 / 60.0; tree.Step(1 / 60.0); }
}

// Runs frames for a second and a half, long enough for the screen's requests to be answered, then prints it.
void Settle()
{
    // The Sleep matters because requests finish in wall time, not on now. Without it the 150
    // frames would pass in almost no real time.
    for (var i = 0; i < 150; i++) { now += 1 / 60.0; tree.Step(1 / 60.0); Thread.Sleep(10); }
    Console.WriteLine($"screen: {app.Screen}, focus: {tree.Root.GuiGetFocusOwner()?.Name}");
    Show(tree.Root);
}

void Show(Node node, string indent = "")
{
    // An invisible canvas item is skipped together with its whole subtree.
    if (node is CanvasItem { Visible: false }) return;
    var line = $"{indent}{node.GetType().Name} {node.Name}";
    if (node is Control c) line += $" at {c.Position} size {c.Size}";
    if (node is Node2D n2) line += $" at {n2.Position}";
    if (node is CanvasItem ci) line += $" alpha {ci.Modulate.A:0.00}";
    // A label's text is run through Tr unless auto-translate is disabled, so the printed text
    // matches what the label would show.
    if (node is Label l) line += $" \"{(l.AutoTranslateMode == Node.AutoTranslateModeEnum.Disabled ? l.Text : l.Tr(l.Text))}\"";
    if (node is AudioStreamPlayer p) line += $" {p.Stream?.ResourcePath} playing {p.Playing}";
    if (node is TextureRect { Texture: { } tex }) line += $" {tex.ResourcePath}";
    Console.WriteLine($"{now:0.00}s {line}");
    // Primitive draws print their vertices; every other kind prints its rect. The alphas of all
    // its colors are joined with slashes.
    if (node is CanvasItem item)
        foreach (var d in item.DrawCalls)
            Console.WriteLine($"{indent}  draw {d.Kind} {d.Texture?.ResourcePath.Split('/')[^1]} {d.Text} "
                + (d.Kind == "Primitive" ? string.Join(" ", d.Points.Select(v => v.ToString())) : $"{d.Rect}")
                + $" alpha {string.Join("/", d.Colors.Select(k => k.A.ToString("0.00")))}");
    // Each level down is indented two more spaces.
    foreach (var child in node.GetChildren()) Show(child, indent + "  ");
}
