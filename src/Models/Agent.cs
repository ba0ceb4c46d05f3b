/*
 * An agent as the server lists it: a display name and an optional hex colour string.
 */
namespace QuavoRix.WinUI.Models;

public class Agent
{
    public string FriendlyName { get; set; } = string.Empty;
    public string? HexColor { get; set; }
}
