using CommunityToolkit.Mvvm.ComponentModel;

namespace QuavoRix.WinUI.Models;

/// <summary>A contact tag; IsSelected is its tick in the campaign's tag list.</summary>
public partial class TagViewItem : ObservableObject
{
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;

    [ObservableProperty]
    private bool _isSelected;
}
