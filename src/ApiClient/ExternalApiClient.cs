using System.Net.Http;
using System.Text.Json.Nodes;
using System.Web;
using QuavoRix.WinUI.Models;

namespace QuavoRix.WinUI.ApiClient;

/// <summary>
/// Reads the company's external API: a GET on its URL with the thread's number as "phone" answers a
/// JSON object, and each of its fields becomes one row of the panel.
/// </summary>
public static class ExternalApiClient
{
    private static readonly HttpClient Http = new();

    public static async Task<List<ExternalApiRow>> GetRowsAsync(string url, string phoneNumber)
    {
        var separator = url.Contains('?') ? '&' : '?';
        var json = await Http.GetStringAsync($"{url}{separator}phone={HttpUtility.UrlEncode(phoneNumber)}");
        return (JsonNode.Parse(json)?.AsObject() ?? [])
            .Where(field => field.Value is not null)
            .Select(field => new ExternalApiRow(field.Key, field.Value!.ToString()))
            .ToList();
    }
}
