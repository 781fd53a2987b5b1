/*
 * Fetches a player's profile from the online server as JSON and folds failures into an
 * OnlineResult. A 404 gives NotFound. Any other error status, a transport failure, the ten-second
 * timeout, bad JSON or a null body gives Unreachable, instead of an exception reaching the caller.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace Altalor.Online;

// Talks to the game's online server over HTTP and JSON.
public sealed class OnlineClient(string baseUrl)
{
    /// <summary>
    /// Web defaults match camelCase JSON names case-insensitively, so "totalPp" fills TotalPp.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(10) };
    /// <summary>
    /// Trimming a trailing slash stops base plus "/profile/…" from producing a double slash.
    /// </summary>
    private readonly string _base = baseUrl.TrimEnd('/');

    /// <summary>
    /// The name is escaped, so a space or slash stays inside one path segment; "A B" is sent as
    /// "A%20B".
    /// </summary>
    public Task<OnlineResult<Profile>> ProfileAsync(string name, int count, int step) =>
        GetAsync<Profile>($"/profile/{Uri.EscapeDataString(name)}?count={count}&step={step}");

    private async Task<OnlineResult<T>> GetAsync<T>(string path)
    {
        try
        {
            using var response = await _http.GetAsync(_base + path);
            if (response.StatusCode == HttpStatusCode.NotFound) return OnlineResult<T>.Fail(OnlineFailure.NotFound);
            // Any other error status, or a body that isn't the expected JSON, counts as unreachable.
            response.EnsureSuccessStatusCode();
            var value = await response.Content.ReadFromJsonAsync<T>(Json);
            return value is null ? OnlineResult<T>.Fail(OnlineFailure.Unreachable) : OnlineResult<T>.Success(value);
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException)
        {
            return OnlineResult<T>.Fail(OnlineFailure.Unreachable);
        }
    }
}
