namespace QuavoRix.WinUI.Models;

public class Company
{
    /// <summary>Where the external info for a thread's number is fetched; none, no panel rows.</summary>
    public string? ExternalApiUrl { get; set; }
}
