using CommunityToolkit.Mvvm.ComponentModel;

namespace QuavoRix.WinUI.Models;

public partial class Contact : ObservableObject
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Phone { get; set; }

    /// <summary>Row colour as a hex string, set when the shown list changes.</summary>
    [ObservableProperty]
    private string _rowBackground = string.Empty;
}
