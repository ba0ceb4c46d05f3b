using CommunityToolkit.Mvvm.ComponentModel;

namespace QuavoRix.WinUI.Models;

/// <summary>A conversation with one phone number. Its fields change in place, so it notifies.</summary>
public partial class Thread : ObservableObject
{
    [ObservableProperty]
    private int _id;
    [ObservableProperty]
    private string _phoneNumber = string.Empty;
    [ObservableProperty]
    private string? _displayName;
    [ObservableProperty]
    private string _assignedTo = string.Empty;
    [ObservableProperty]
    private string _assignedToColor = string.Empty;
    [ObservableProperty]
    private DateTime _lastMessageReceivedDate;
    [ObservableProperty]
    private string? _lastMessageBody;
    [ObservableProperty]
    private bool _isRead;
    [ObservableProperty]
    private string? _status;
    [ObservableProperty]
    private string? _realTimeEvent;

    /// <summary>The names a thread is known by: the contact's name and the number.</summary>
    public IEnumerable<string> ParticipantsList =>
        new[] { DisplayName, PhoneNumber }.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p!);
}
