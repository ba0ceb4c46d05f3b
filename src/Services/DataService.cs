/*
 * Every public method is one HTTP call routed through the private generic SendAsync. That method
 * writes any body as JSON and reads the reply into the callback's type. It then calls the callback
 * once, either after success or after one of the caught failures. The callback runs before the
 * returned task completes, so a caller that awaits can read what the callback stored. The lookup
 * and payment methods read a JsonObject and reduce it to a string or a bool before they call their
 * callers back.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;
using QuavoRix.WinUI.Models;
using Thread = QuavoRix.WinUI.Models.Thread;

namespace QuavoRix.WinUI.Services;

/// <summary>
/// The back end's HTTP API. Each call hands its callback the server's answer, or null when it fails;
/// a failure is shown as an app notification when showMessage is true, else only logged.
/// </summary>
public class DataService
{
    private readonly HttpClient _http;
    private readonly ILogger _logger;

    public DataService(IConfiguration configuration, ILogger<DataService> logger)
    {
        // A missing Api:BaseUrl makes this constructor throw. The paths below are relative and
        // have no leading slash, so a base URL with a path must end in "/". Otherwise Uri
        // resolution replaces its last segment.
        _http = new HttpClient { BaseAddress = new Uri(configuration["Api:BaseUrl"]!) };
        _logger = logger;
    }

    public Task GetCompanyAsync(Action<Company?> callback, bool showMessage) =>
        SendAsync(HttpMethod.Get, "api/company", null, callback, showMessage);

    public Task GetAgentsAsync(Action<List<Agent>?> callback, bool showMessage) =>
        SendAsync(HttpMethod.Get, "api/agents", null, callback, showMessage);

    public Task GetThreadsAsync(Action<List<Thread>?> callback, bool showMessage) =>
        SendAsync(HttpMethod.Get, "api/threads", null, callback, showMessage);

    /// <summary>
    /// The whole thread object is sent as the PUT body, and the server's updated copy comes back.
    /// </summary>
    public Task UpdateThreadAsync(Thread thread, Action<Thread?> callback, bool showMessage) =>
        SendAsync(HttpMethod.Put, $"api/threads/{thread.Id}", thread, callback, showMessage);

    /// <summary>The carrier's line type of the number; empty when unknown.</summary>
    public Task LookupPhoneNumber(string e164, Action<string?> callback, bool showMessage) =>
        SendAsync<JsonObject>(HttpMethod.Get, $"api/lookup/{Uri.EscapeDataString(e164)}", null,
            answer => callback(answer is null ? null : answer["lineType"]?.GetValue<string>() ?? string.Empty), showMessage);

    /// <summary>
    /// The returned contacts carry only id, name and phone.
    /// </summary>
    public Task GetContactsAsync(Action<List<Contact>?> callback, bool showMessage) =>
        SendAsync(HttpMethod.Get, "api/contacts", null, callback, showMessage);

    /// <summary>
    /// POST is used so that the id list can travel as a JSON array body. The reply maps each
    /// contact id to that contact's tags.
    /// </summary>
    public Task GetContactTagsAsync(IEnumerable<int> contactIds, Action<Dictionary<int, List<TagViewItem>>?> callback, bool showMessage) =>
        SendAsync(HttpMethod.Post, "api/contacts/tags", contactIds, callback, showMessage);

    public Task GetTagsAsync(Action<List<TagViewItem>?> callback, bool showMessage) =>
        SendAsync(HttpMethod.Get, "api/tags", null, callback, showMessage);

    public Task GetScriptsAsync(Action<List<Script>?> callback, bool showMessage) =>
        SendAsync(HttpMethod.Get, "api/scripts", null, callback, showMessage);

    /// <summary>
    /// The id decides create or update. A script with Id 0 is POSTed and comes back with the id the
    /// server assigned. A script with Id 2 is PUT to api/scripts/2.
    /// </summary>
    public Task SaveScriptAsync(Script script, Action<Script?> callback, bool showMessage) => script.Id > 0
        ? SendAsync(HttpMethod.Put, $"api/scripts/{script.Id}", script, callback, showMessage)
        : SendAsync(HttpMethod.Post, "api/scripts", script, callback, showMessage);

    public Task GetCampaignsAsync(Action<List<Campaign>?> callback, bool showMessage) =>
        SendAsync(HttpMethod.Get, "api/campaigns", null, callback, showMessage);

    /// <summary>
    /// JsonContent.Create uses the web defaults, so the anonymous object is written with the
    /// camelCase names name, message and tagIds.
    /// </summary>
    public Task CreateCampaignAsync(string? name, string message, IEnumerable<int> tagIds, Action<Campaign?> callback, bool showMessage) =>
        SendAsync(HttpMethod.Post, "api/campaigns", new { name, message, tagIds }, callback, showMessage);

    /// <summary>
    /// This call has no body; the reply is the campaign after the send.
    /// </summary>
    public Task SendCampaignAsync(int campaignId, Action<Campaign?> callback, bool showMessage) =>
        SendAsync(HttpMethod.Post, $"api/campaigns/{campaignId}/send", null, callback, showMessage);

    /// <summary>
    /// The term is escaped so that spaces or "&amp;" stay inside the query value; for example
    /// "a&amp;b" is sent as "a%26b".
    /// </summary>
    public Task SearchMessagesAsync(string term, Action<List<SmsMessage>?> callback, bool showMessage) =>
        SendAsync(HttpMethod.Get, $"api/messages/search?term={Uri.EscapeDataString(term)}", null, callback, showMessage);

    /// <summary>The callback gets true once the server took the request.</summary>
    public Task SendPaymentRequestAsync(string e164, decimal amount, string reference, Action<bool> callback, bool showMessage) =>
        SendAsync<JsonObject>(HttpMethod.Post, "api/payment-requests", new { phoneNumber = e164, amount, reference },
            answer => callback(answer is not null), showMessage);

    /// <summary>
    /// T is a class, so null can stand for "no answer" in every case.
    /// </summary>
    private async Task SendAsync<T>(HttpMethod method, string path, object? body, Action<T?> callback, bool showMessage)
        where T : class
    {
        // If an exception is caught, answer stays null, and that null is what the callback
        // receives.
        T? answer = null;
        try
        {
            // A call with no body sends no content at all, which is the case for every GET here.
            using var request = new HttpRequestMessage(method, path) { Content = body is null ? null : JsonContent.Create(body) };
            using var response = await _http.SendAsync(request);
            // A non-success status throws HttpRequestException. That exception is caught below, so
            // a 400, 404 or 409 reply also ends as a null callback.
            response.EnsureSuccessStatusCode();
            // ReadFromJsonAsync uses the web defaults, which match property names without regard
            // to case, so camelCase server fields fill the PascalCase properties. A JSON body of
            // null gives null.
            answer = await response.Content.ReadFromJsonAsync<T>();
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException or TaskCanceledException)
        {
            // A TaskCanceledException here includes HttpClient's own timeout. Exceptions of any
            // other type are not caught; they propagate, and the callback is not called.
            _logger.LogWarning(ex, "{Method} {Path} failed", method, path);
            if (showMessage)
            {
                AppNotificationManager.Default.Show(new AppNotificationBuilder()
                    .AddText("The server could not be reached")
                    .AddText(ex.Message)
                    .BuildNotification());
            }
        }
        // The callback is outside the try block, so an exception thrown by the callback itself
        // reaches the awaiting caller instead of being logged.
        callback(answer);
    }
}
