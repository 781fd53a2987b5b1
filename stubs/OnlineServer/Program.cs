// A stand-in for the game's online server: serves the player profiles in profiles.json.
using System.Text.Json.Nodes;

await ProfileServer.Create(args).RunAsync();

public static class ProfileServer
{
    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.Create(args);
        var profiles = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "profiles.json")))!.AsArray();

        // GET /profile/{name}?count=N: the first N top plays (default 5) and whether more remain.
        // The client's step is accepted and ignored.
        app.MapGet("/profile/{name}", (string name, int? count) =>
        {
            var stored = profiles.FirstOrDefault(p => string.Equals((string?)p!["username"], name, StringComparison.OrdinalIgnoreCase));
            if (stored is null) return Results.NotFound();
            var profile = stored.DeepClone().AsObject();
            var top = profile["topPlays"]!.AsArray();
            var n = Math.Max(0, count ?? 5);
            profile["moreTopPlays"] = top.Count > n;
            profile["topPlays"] = new JsonArray(top.Take(n).Select(p => p!.DeepClone()).ToArray());
            return Results.Text(profile.ToJsonString(), "application/json");
        });
        return app;
    }
}
