using CommunityToolkit.Mvvm.ComponentModel;

namespace QuavoRix.WinUI.Models;

/// <summary>A message template. Id 0 or less means it is not saved yet.</summary>
public partial class Script : ObservableObject
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;

    /// <summary>Row colour as a hex string, set when the shown list changes.</summary>
    [ObservableProperty]
    private string _rowBackground = string.Empty;
}
