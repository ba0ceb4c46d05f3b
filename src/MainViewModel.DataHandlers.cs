/*
 * Holds MainViewModel's property-change hooks and a batch of observable fields for the survey,
 * payment request, file upload, mobile login, scheduled SMS and message image preview screens. The
 * hooks re-raise notifications for computed properties, re-run the thread and contact filters when
 * their sources change, and save the theme. The agent hook assigns the selected thread to the
 * chosen agent, sends that change to the data service, and merges the server copy back into
 * CurrentThreads on the UI thread.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Windows.AppNotifications;
using QuavoRix.WinUI.ApiClient;
using QuavoRix.WinUI.Helpers;
using QuavoRix.WinUI.Models;
using QuavoRix.WinUI.Services;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Web;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace QuavoRix.WinUI.ViewModels;

public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Saves the new theme choice first, then applies it to the UI.
    /// </summary>
    partial void OnIsDarkModeChanged(bool value)
    {
        PersistTheme();
        ApplyThemeIfPossible();
    }

    /// <summary>
    /// HasExternalApiUrl and IsExternalApiEmpty are notified here because their values follow the
    /// company. With no selected thread there is nothing to look up, so the rows are cleared.
    /// </summary>
    partial void OnCompanyChanged(Company? value)
    {
        OnPropertyChanged(nameof(HasExternalApiUrl));
        OnPropertyChanged(nameof(IsExternalApiEmpty));
        if (SelectedThread is not null)
        {
            // The task is discarded, so this handler does not wait for the refresh and does not
            // see its exceptions.
            _ = RefreshExternalApiDetailsAsync(SelectedThread);
        }
        else
        {
            ExternalApiRows = [];
        }
    }

    /// <summary>
    /// IsExternalApiEmpty depends on the rows, the loading flag and the error text, so each of
    /// these three hooks re-raises it.
    /// </summary>
    partial void OnExternalApiRowsChanged(ObservableCollection<ExternalApiRow>? value) =>
        OnPropertyChanged(nameof(IsExternalApiEmpty));

    partial void OnIsExternalApiLoadingChanged(bool value) =>
        OnPropertyChanged(nameof(IsExternalApiEmpty));

    partial void OnExternalApiErrorTextChanged(string? value) =>
        OnPropertyChanged(nameof(IsExternalApiEmpty));

    partial void OnAgentsChanged(ObservableCollection<Agent>? value) =>
        RebuildAgentSelectionOptions();

    /// <summary>Fires when the user explicitly picks a different agent from the dropdown.</summary>
    partial void OnSelectedAgentChanged(Agent? value)
    {
        // This flag is set while the selection is being synced from a thread. It keeps that sync
        // from counting as a user reassignment and writing back to the server.
        if (_isSettingSelectedAgentFromThread)
            return;

        if (SelectedThread is null || value is null)
            return;

        var newAssignment = value.FriendlyName;
        // If the thread is already assigned to this agent, compared case-insensitively, nothing is
        // sent. This prevents a redundant update.
        if (string.Equals(SelectedThread.AssignedTo, newAssignment, StringComparison.OrdinalIgnoreCase))
            return;

        // The local thread is updated before the server call, so the UI shows the new agent at
        // once.
        SelectedThread.AssignedTo = newAssignment;
        SelectedThread.AssignedToColor = value.HexColor ?? string.Empty;

        _ = _dataService.UpdateThreadAsync(SelectedThread, updated =>
        {
            // A null result leaves the optimistic local values as they are.
            if (updated is null)
                return;

            Ui(() =>
            {
                // Find the matching thread in CurrentThreads by id or phone number.
                var existing = CurrentThreads.FirstOrDefault(t => t.Id == updated.Id)
                    ?? CurrentThreads.FirstOrDefault(t =>
                        NormalizePhoneNumber(t.PhoneNumber) == NormalizePhoneNumber(updated.PhoneNumber));

                // The agent lookup matches the name exactly, so case matters. For example,
                // "Unassigned" with no agent of that name gets "#808080", and any other unmatched
                // name gets an empty color.
                updated.AssignedToColor = Agents.FirstOrDefault(a => a.FriendlyName == updated.AssignedTo)?.HexColor
                    ?? (updated.AssignedTo.Equals("Unassigned", StringComparison.OrdinalIgnoreCase) ? "#808080" : string.Empty);

                // Copying the fields onto the existing instance keeps any bindings to that object
                // working. DisplayName is overwritten only when the server value is not blank.
                if (existing is not null)
                {
                    existing.Id = updated.Id;
                    existing.PhoneNumber = updated.PhoneNumber;
                    existing.AssignedTo = updated.AssignedTo;
                    existing.LastMessageReceivedDate = updated.LastMessageReceivedDate;
                    existing.IsRead = updated.IsRead;
                    existing.Status = updated.Status;
                    existing.RealTimeEvent = updated.RealTimeEvent;
                    existing.AssignedToColor = updated.AssignedToColor;
                    if (!string.IsNullOrWhiteSpace(updated.DisplayName))
                        existing.DisplayName = updated.DisplayName;
                }
                else
                {
                    // Thread not in the in-memory list yet — add the updated server copy.
                    CurrentThreads.Add(updated);
                }

                // Re-runs the thread listing after the merge, so an updated or newly added thread
                // appears.
                RefreshThreads();
            });
        }, false);
    }

    /// <summary>
    /// Filters first, then refreshes the selected contact's friendly name and keeps its instance,
    /// and only then applies any pending selection to the new list.
    /// </summary>
    partial void OnContactsChanged(ObservableCollection<Contact>? value)
    {
        ApplyContactsFilter();
        UpdateSelectedContactFriendlyName();
        PreserveSelectedContactInstance(value);
        TryApplyPendingContactSelection();

        // Preload tags for the loaded contacts.
        if (value is { Count: > 0 })
            PreloadContactTags(value.ToList());
    }

    /// <summary>
    /// Replacing the whole thread collection re-runs the filter, as does a text change further
    /// down.
    /// </summary>
    partial void OnCurrentThreadsChanged(ObservableCollection<Thread> value) => ApplyThreadFilter();

    /// <summary>
    /// Default captions for the survey and check-request controls.
    /// </summary>
    [ObservableProperty]
    private string _saveSurveyButtonText = "Save Survey";

    [ObservableProperty]
    private string _surveyTitleText = "Survey Companies";

    [ObservableProperty]
    private string _paymentRequestTextPreview = "Send a check request";

    [ObservableProperty]
    private string _sendPaymentRequestText = "Check Request";

    /// <summary>
    /// Set while a payment request is in progress.
    /// </summary>
    [ObservableProperty]
    private bool _isRequestingPayment = false;

    #region File Upload

    [ObservableProperty]
    private string _fileUrlToUpload = string.Empty;

    [ObservableProperty]
    private BitmapImage _fileUploadPreviewImage;

    /// <summary>
    /// Placeholder texts shown while no file is chosen.
    /// </summary>
    [ObservableProperty]
    private string _fileUploadDisplayName = "Tap to upload";

    [ObservableProperty]
    private string _fileUploadMediaTypeText = "No file selected";

    [ObservableProperty]
    private string _fileUploadIconGlyph = "\uEE1B";

    [ObservableProperty]
    private string _fileUploadErrorText = "";

    [ObservableProperty]
    private bool _isUploadingFile;

    #endregion

    [ObservableProperty]
    private string _mobileLoginPromptText = "please enter your mobile number below";

    [ObservableProperty]
    private bool _isVerificationStep = false;

    [ObservableProperty]
    private bool _isTokenLoginMode = false;

    [ObservableProperty]
    private BitmapImage _windowIcon;

    /// <summary>
    /// Scheduling inputs for a new SMS: an optional date, an hour defaulting to 0 and a number
    /// format defaulting to "E164".
    /// </summary>
    [ObservableProperty]
    private DateTime? _newSmsSendOnDate;

    [ObservableProperty]
    private int _newSmsSendAtHour = 0;

    [ObservableProperty]
    private string _newSmsPhoneNumberType = "E164";

    [ObservableProperty]
    private bool _isScheduleForSendingChecked = false;

    /// <summary>
    /// Visibility, loading, error, bitmap and source URL state for the message image preview.
    /// </summary>
    [ObservableProperty]
    private bool _isMessageImagePreviewVisible;

    [ObservableProperty]
    private bool _isMessageImagePreviewLoading;

    [ObservableProperty]
    private string _messageImagePreviewErrorText = string.Empty;

    [ObservableProperty]
    private BitmapImage? _messageImagePreviewBitmap;

    [ObservableProperty]
    private string _messageImagePreviewUrl = string.Empty;

    /// <summary>
    /// Every change to the filter text re-runs the thread filter.
    /// </summary>
    partial void OnThreadFilterTextChanged(string? value) => ApplyThreadFilter();
}
