/*
 * Reacts to edits of the main view model's bound inputs, using CommunityToolkit MVVM, whose
 * generator turns each [ObservableProperty] field into a property and calls its partial On…Changed
 * hook after the value changes. The hooks update dependent flags and display text, tell commands
 * to re-check whether they can run, and start background work: the phone-type lookup, the message
 * search and the external details of a thread. Some private fields carry state between calls,
 * among them a lookup sequence counter, the last looked-up E.164 number, a pending contact phone
 * number and a flag that is set while the agent is chosen from a thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Windows.ApplicationModel.Resources;
using Microsoft.UI.Dispatching;
using QuavoRix.WinUI.Models;
using QuavoRix.WinUI.Services;
using QuavoRix.WinUI.Views;
using Microsoft.UI.Xaml.Input;
using Windows.UI.Text;
using Thread = QuavoRix.WinUI.Models.Thread;

namespace QuavoRix.WinUI.ViewModels;

public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// The hook below runs only when the new thread differs from the stored one, so selecting the
    /// same thread again does not repeat the work of marking it read, scrolling or loading details.
    /// </summary>
    [ObservableProperty]
    private Thread? selectedThread;

    /// <summary>
    /// With a null selection only the dependent flag and the friendly name are updated, and the
    /// method returns before any other step.
    /// </summary>
    partial void OnSelectedThreadChanged(Thread? value)
    {
        OnPropertyChanged(nameof(HasSelectedThread));
        UpdateSelectedContactFriendlyName();
        if (value is null) return;

        // Its contact is selected as soon as it is loaded and shown.
        _pendingContactPhoneNumber = value.PhoneNumber;
        // The number is stored before the attempt is made, and the contact filter hook further
        // down makes the same attempt again, so a selection that fails here can still be applied
        // later.
        TryApplyPendingContactSelection();

        if (!value.IsRead)
        {
            value.IsRead = true;
            // A thread whose Id is zero or below is marked read only in memory. For a positive Id
            // the update is started without being awaited, with an empty callback and no message
            // shown.
            if (value.Id > 0)
            {
                _dataService.UpdateThreadAsync(value, _ => { }, showMessage: false);
            }
        }

        // The returned task is discarded, so selection goes on without waiting for the details.
        _ = RefreshExternalApiDetailsAsync(value);

        // New conversation selection should always jump to latest message.
        ScrollMessagesToBottomRequested = true;

        // The flag is raised only while SelectedAgent is being assigned, and the finally block
        // clears it even if the assignment throws.
        _isSettingSelectedAgentFromThread = true;
        try
        {
            // Assignment UI defaults to Unassigned when thread isn't assigned.
            SelectedAgent =
                AgentSelectionOptions.FirstOrDefault(a => string.Equals(a.FriendlyName, value.AssignedTo, StringComparison.OrdinalIgnoreCase))
                ?? AgentSelectionOptions.FirstOrDefault(a => a.FriendlyName == "Unassigned");
        }
        finally
        {
            // If AssignedTo matches no option and no option is named exactly "Unassigned",
            // SelectedAgent ends up null.
            _isSettingSelectedAgentFromThread = false;
        }
    }

    [ObservableProperty]
    private bool isTemplateUseEnabled;

    /// <summary>
    /// Toggling template use makes UseScriptCommand re-evaluate whether it can execute.
    /// </summary>
    partial void OnIsTemplateUseEnabledChanged(bool value) => UseScriptCommand.NotifyCanExecuteChanged();

    [ObservableProperty]
    private string newSmsPhoneNumber = string.Empty;

    partial void OnNewSmsPhoneNumberChanged(string value)
    {
        // Debounce: only lookup when we haven't looked up this normalized value yet.
        // Checked first, so such an edit keeps the pending lookup or the result shown.
        var isUsNumber = TryNormalizeUsToE164(value, out var e164);
        // When an edit normalizes to the same E.164 value as the last lookup, it returns here, so
        // the running lookup and the line type already shown are both kept.
        if (isUsNumber && string.Equals(_lastNewSmsLookupE164, e164, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // Reset lookup results while typing
        NewSmsPhoneNumberType = string.Empty;
        IsNewSmsPhoneNumberValid = false;
        IsLookingUpNewSmsPhoneNumber = false;
        UpdateNewSmsLineTypeUi();
        // Each reset advances the counter, and this also happens for empty or invalid input. A
        // lookup callback compares the value it captured with the current one. For example, a
        // lookup started with seq 3 is ignored once a later edit has moved the counter to 4.
        var seq = Interlocked.Increment(ref _newSmsLookupSeq);

        if (string.IsNullOrWhiteSpace(value))
        {
            NewSmsWillBeSentToMessage = string.Empty;
            // Clearing the remembered number means that entering the same number again starts a
            // new lookup.
            _lastNewSmsLookupE164 = null;
            IsLookingUpNewSmsPhoneNumber = false;
            return;
        }

        // Keep it short: show helper text as soon as we have a US number (10 digits or +1XXXXXXXXXX).
        if (!isUsNumber)
        {
            // Any text that TryNormalizeUsToE164 rejects ends here, with the number marked invalid
            // and no lookup started.
            NewSmsWillBeSentToMessage = "Enter a valid US phone number (10 digits) or +1XXXXXXXXXX.";
            _lastNewSmsLookupE164 = null;
            IsLookingUpNewSmsPhoneNumber = false;
            return;
        }

        IsNewSmsPhoneNumberValid = true;
        NewSmsWillBeSentToMessage = $"Will be sent to {e164}";

        // The number is recorded before the lookup starts, so a same-value edit made during the
        // lookup returns early at the check above.
        _lastNewSmsLookupE164 = e164;

        IsLookingUpNewSmsPhoneNumber = true;
        _ = _dataService.LookupPhoneNumber(e164, carrierType =>
        {
            // The stale-result check runs before marshalling to the UI thread, so a discarded
            // result never queues UI work.
            // It runs again on the UI thread, for an edit made in between.
            if (seq != _newSmsLookupSeq) return;
            Ui(() =>
            {
                if (seq != _newSmsLookupSeq) return;
                // A null carrier type is stored as an empty string, so it falls into the default
                // message below.
                NewSmsPhoneNumberType = carrierType ?? string.Empty;
                IsLookingUpNewSmsPhoneNumber = false;

                // Only "landline", compared without regard to case, changes the message. Any other
                // type, including an empty one, keeps the plain "Will be sent to" text.
                if (string.Equals(NewSmsPhoneNumberType, "landline", StringComparison.OrdinalIgnoreCase))
                {
                    NewSmsWillBeSentToMessage = $"Landline detected: {e164}. You’ll be asked to confirm before sending.";
                }
                else
                {
                    NewSmsWillBeSentToMessage = $"Will be sent to {e164}";
                }
                UpdateNewSmsLineTypeUi();
            });
        }, showMessage: false);
    }

    [ObservableProperty]
    private Contact? selectedContact;

    partial void OnSelectedContactChanged(Contact? value)
    {
        OnPropertyChanged(nameof(HasSelectedContact));
        // Tags are reloaded on every change of contact, including a change to null.
        LoadTagsForSelectedContact();
    }

    [ObservableProperty]
    private Campaign? selectedCampaign;

    /// <summary>
    /// Status is compared to "Running" with a case-sensitive match.
    /// </summary>
    partial void OnSelectedCampaignChanged(Campaign? value)
    {
        SendPendingCampaignCommand.NotifyCanExecuteChanged();
        // While a campaign is running, only a refresh of that same campaign updates the running totals.
        if (IsCampaignRunning && ActiveCampaign is not null)
        {
            // A campaign with a different Id is ignored while another one is running, and
            // IsCampaignRunning is left unchanged.
            if (value is not null && value.Id == ActiveCampaign.Id)
            {
                ActiveCampaign = value;
                ActiveCampaignSent = value.SentCount;
                ActiveCampaignTotal = value.TotalRecipients;
            }
            return;
        }

        // If the selected row is the running campaign (e.g. refreshed after Send), sync live counts.
        if (value?.Status == "Running" && ActiveCampaign?.Id == value.Id)
        {
            ActiveCampaign = value;
            ActiveCampaignSent = value.SentCount;
            ActiveCampaignTotal = value.TotalRecipients;
            return;
        }

        // The test is also true when ActiveCampaign is null, because a null Id is never equal to
        // value.Id. Selecting a running campaign with nothing active therefore adopts it and marks
        // it as running.
        if (value?.Status == "Running" && ActiveCampaign?.Id != value.Id)
        {
            ActiveCampaign = value;
            ActiveCampaignSent = value.SentCount;
            ActiveCampaignTotal = value.TotalRecipients;
            IsCampaignRunning = true;
            return;
        }

        if (value is not null && value.Status != "Running")
        {
            // When the stopped campaign is the active one, it stays as ActiveCampaign, so its last
            // sent and total counts stay visible.
            if (ActiveCampaign?.Id != value.Id)
            {
                ActiveCampaign = null;
            }
            IsCampaignRunning = false;
            return;
        }

        if (value is null)
        {
            ActiveCampaign = null;
            IsCampaignRunning = false;
        }
    }

    [ObservableProperty]
    private ObservableCollection<TagViewItem> availableCampaignTags = new();

    /// <summary>
    /// Only assigning a new collection triggers a recount. Adding to or removing from the existing
    /// collection does not call this hook.
    /// </summary>
    partial void OnAvailableCampaignTagsChanged(ObservableCollection<TagViewItem> value) => UpdateCampaignRecipientCount();

    [ObservableProperty]
    private string campaignMessage = string.Empty;

    partial void OnCampaignMessageChanged(string value)
    {
        // Both start commands re-check whether they can run on every edit of the message.
        StartCampaignCommand.NotifyCanExecuteChanged();
        StartCampaignNowCommand.NotifyCanExecuteChanged();
    }

    [ObservableProperty]
    private Script? selectedScript;

    partial void OnSelectedScriptChanged(Script? value)
    {
        // Details are shown only while a template is selected.
        IsTemplateDetailsVisible = value is not null;

        SaveSelectedScriptCommand.NotifyCanExecuteChanged();
        UseScriptCommand.NotifyCanExecuteChanged();

        if (value is null)
        {
            SaveTemplateButtonText = "Save Template";
            DeleteTemplateButtonText = "Delete Template";
            return;
        }

        // For example, a new template with Id 0 shows "Create Template", and a stored template
        // with Id 12 shows "Save Template".
        SaveTemplateButtonText = value.Id > 0 ? "Save Template" : "Create Template";
        DeleteTemplateButtonText = "Delete Template";
    }

    [ObservableProperty]
    private string paymentRequestPhoneNumber = string.Empty;

    partial void OnPaymentRequestPhoneNumberChanged(string value)
    {
        UpdatePaymentRequestTextPreview();
        SendPaymentRequestCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Decimal keeps currency amounts such as 0.10 exact, which double does not.
    /// </summary>
    [ObservableProperty]
    private decimal paymentRequestAmount;

    partial void OnPaymentRequestAmountChanged(decimal value)
    {
        UpdatePaymentRequestTextPreview();
        SendPaymentRequestCommand.NotifyCanExecuteChanged();
    }

    [ObservableProperty]
    private string paymentRequestAmountText = string.Empty;

    partial void OnPaymentRequestAmountTextChanged(string value)
    {
        // The numeric PaymentRequestAmount is derived from this text. Setting it runs its own hook
        // only when the parsed value changes.
        var t = (value ?? string.Empty).Trim();
        if (string.IsNullOrEmpty(t))
        {
            PaymentRequestAmount = 0m;
            return;
        }
        // Accept "12.34" / "12,34" / "$12.34" / "1,234.56".
        // A comma before one or two final digits, with no dot, is a decimal comma.
        if (System.Text.RegularExpressions.Regex.IsMatch(t, @"^[^.]*,\d{1,2}$"))
        {
            t = t.Replace(",", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        }
        // The en-US parse is tried only when the current culture rejects the text. No sign is
        // allowed by these styles, so "-5" fails both parses and the amount becomes 0.
        if (decimal.TryParse(t, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowCurrencySymbol, System.Globalization.CultureInfo.CurrentCulture, out var n)
            || decimal.TryParse(t, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowCurrencySymbol, System.Globalization.CultureInfo.GetCultureInfo("en-US"), out n))
        {
            PaymentRequestAmount = n;
        }
        else
        {
            PaymentRequestAmount = 0m;
        }
    }

    [ObservableProperty]
    private string paymentRequestReference = string.Empty;

    partial void OnPaymentRequestReferenceChanged(string value) => SendPaymentRequestCommand.NotifyCanExecuteChanged();

    [ObservableProperty]
    private string searchTerm = string.Empty;

    partial void OnSearchTermChanged(string value)
    {
        // The trimmed term is what the local matches and the message search use.
        var term = (value ?? string.Empty).Trim();

        if (string.IsNullOrWhiteSpace(term))
        {
            IsSearchResultsVisible = false;
            SearchThreadResults = new ObservableCollection<Thread>();
            SearchContactResults = new ObservableCollection<Contact>();
            SearchResults = new ObservableCollection<SmsMessage>();
            SearchMessagesErrorText = string.Empty;
            SearchMessagesHintText = string.Empty;
            IsSearchingMessages = false;
            return;
        }

        IsSearchResultsVisible = true;

        // Local (front-end) matches first: threads + contacts.
        bool ThreadMatches(Thread t)
        {
            if (t.ParticipantsList.Any(p => p.Contains(term, StringComparison.OrdinalIgnoreCase))) return true;
            if ((t.LastMessageBody ?? string.Empty).Contains(term, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        bool ContactMatches(Contact c)
        {
            if ((c.Name ?? string.Empty).Contains(term, StringComparison.OrdinalIgnoreCase)) return true;
            if ((c.Phone ?? string.Empty).Contains(term, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        // Thread matches search participants and the last message body, with a null body treated
        // as empty, and keep the 25 most recent by last received date.
        var threads = CurrentThreads
            .Where(ThreadMatches)
            .OrderByDescending(t => t.LastMessageReceivedDate)
            .Take(25)
            .ToList();
        SearchThreadResults = new ObservableCollection<Thread>(threads);

        // A null Contacts collection yields no matches. Contacts match on name or phone and are
        // capped at 25, ordered by name.
        var contacts = (Contacts ?? new ObservableCollection<Contact>())
            .Where(ContactMatches)
            .OrderBy(c => c.Name)
            .Take(25)
            .ToList();
        SearchContactResults = new ObservableCollection<Contact>(contacts);

        // Message results are async (requires 4+ chars).
        if (term.Length < 4)
        {
            IsSearchingMessages = false;
            SearchResults = new ObservableCollection<SmsMessage>();
            SearchMessagesErrorText = string.Empty;
            SearchMessagesHintText = "Type 4+ characters to search messages (or press Enter).";
            return;
        }

        SearchMessagesHintText = string.Empty;
        // The search runs on the thread pool and its task is discarded, so this hook returns at
        // once. Each edit of four or more characters starts a new search with force set to false.
        _ = Task.Run(async () =>
        {
            await ExecuteSearchMessagesAsync(term, force: false);
        });
    }

    [ObservableProperty]
    private string contactFilterText = string.Empty;

    partial void OnContactFilterTextChanged(string value)
    {
        // The filter is applied first, so the pending contact selection is attempted after the
        // list has been filtered again.
        ApplyContactsFilter();
        TryApplyPendingContactSelection();
    }

    [ObservableProperty]
    private string scriptFilterText = string.Empty;

    /// <summary>
    /// Each edit of the filter text reapplies the script filter at once.
    /// </summary>
    partial void OnScriptFilterTextChanged(string value) => ApplyScriptFilter();
}
