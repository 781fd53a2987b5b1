namespace Altalor.Online;

// Who is signed in and where the server is, both from the environment:
// ALTALOR_SERVER (default http://localhost:5080) and ALTALOR_USERNAME (unset: nobody).
public sealed class OnlineService
{
    public string? Username { get; } = Environment.GetEnvironmentVariable("ALTALOR_USERNAME") is { Length: > 0 } name ? name : null;

    public OnlineClient Client { get; } =
        new(Environment.GetEnvironmentVariable("ALTALOR_SERVER") is { Length: > 0 } url ? url : "http://localhost:5080");
}
