/*
 * A campaign as the server returns it, with its status and its send progress counts.
 */
namespace QuavoRix.WinUI.Models;

public class Campaign
{
    public int Id { get; set; }
    public string? Name { get; set; }
    /// <summary>"Pending" until sent, then "Running".</summary>
    public string Status { get; set; } = string.Empty;
    public int SentCount { get; set; }
    public int TotalRecipients { get; set; }
}
