/*
 * Backs the main window of an SMS client. It holds the observable state for conversation threads,
 * agents, contacts, templates, campaigns, payment requests and message search, and fills that
 * state through DataService calls that report their results to callbacks. Each callback routes its
 * assignments through Ui, so collections are replaced on the dispatcher thread even when the reply
 * arrives on another thread. Filtered lists are rebuilt from their source collections and filter
 * text, then striped. The _contactTags cache feeds both the selected contact's tags and the
 * campaign recipient count. Several async paths drop a reply whose thread, contact or search term
 * is no longer current.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net.Http;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using QuavoRix.WinUI.ApiClient;
using QuavoRix.WinUI.Helpers;
using QuavoRix.WinUI.Models;
using QuavoRix.WinUI.Services;
using QuavoRix.WinUI.Views;
using Thread = QuavoRix.WinUI.Models.Thread;

namespace QuavoRix.WinUI.ViewModels;

public partial class MainViewModel : ObservableObject
{
	[ObservableProperty]
	private string _userHexColor;

	[ObservableProperty]
	private string _windowTitle;

	[ObservableProperty]
	private bool _isTrialAccount;

	[ObservableProperty]
	private bool _isUpdateAvailable;

	[ObservableProperty]
	private bool _isCheckingAppInstallerUpdates;

	[ObservableProperty]
	private bool _isRealtimeAvailable;

	[ObservableProperty]
	private string _realtimeStatus;

	[ObservableProperty]
	private bool _isSignalRLogVisible;

	[ObservableProperty]
	private string _signalRLogText;

	[ObservableProperty]
	private bool _isNotificationsDisabled;

	[ObservableProperty]
	private string _applicationVersion;

	[ObservableProperty]
	private decimal _creditRemaining;

	[ObservableProperty]
	private bool _isRequestPaymentAvailable;

	[ObservableProperty]
	private bool _isAddressBookVisible;

	[ObservableProperty]
	private bool _isEditContactVisible;

	[ObservableProperty]
	private bool _isNewMessageVisible;

	[ObservableProperty]
	private bool _isRequestPaymentVisible;

	[ObservableProperty]
	private bool _isSettingsVisible;

	[ObservableProperty]
	private bool _isTemplatePopupVisible;

	[ObservableProperty]
	private bool _isActionListVisible;

	[ObservableProperty]
	private string _newSmsMessage;

	[ObservableProperty]
	private string _newSmsWillBeSentToMessage;

	[ObservableProperty]
	private string _sendNewSmsText;

	[ObservableProperty]
	private bool _isNewSmsPhoneNumberValid;

	[ObservableProperty]
	private bool _isLookingUpNewSmsPhoneNumber;

	[ObservableProperty]
	private Brush _newSmsLineTypeBadgeBrush;

	[ObservableProperty]
	private string _newSmsLineTypeBadgeText;

	[ObservableProperty]
	private string _newSmsLineTypeDisplayText;

	[ObservableProperty]
	private ObservableCollection<TagViewItem> _tagsCollectionItems;

	[ObservableProperty]
	private ObservableCollection<TagViewItem> _availableContactTags;

	private readonly DataService _dataService;
	private readonly DispatcherQueue? _dispatcherQueue;

	/// <summary>
	/// The App hands in its UI thread's DispatcherQueue; with none (as in tests), Ui runs inline.
	/// </summary>
	public MainViewModel(DataService dataService, DispatcherQueue? dispatcherQueue = null)
	{
		_dataService = dataService;
		_dispatcherQueue = dispatcherQueue;
		// Every list starts empty, so bindings and filters never see null before LoadAsync has
		// filled them.
		Agents = [];
		CurrentThreads = [];
		Contacts = [];
		Scripts = [];
		Campaigns = [];
	}

	/// <summary>Fills the screens from the server and restores the stored dark-mode switch.</summary>
	public async Task LoadAsync()
	{
		// The theme switch is read from local settings before any network call, so it does not
		// wait on the server.
		IsDarkMode = UserSettings.IsDarkMode;
		await _dataService.GetCompanyAsync(company => Ui(() => Company = company), showMessage: true);
		// A null reply becomes an empty collection here, so a failed call leaves an empty list
		// rather than null.
		await _dataService.GetAgentsAsync(agents => Ui(() => Agents = new(agents ?? [])), showMessage: true);
		await _dataService.GetContactsAsync(contacts => Ui(() => Contacts = new(contacts ?? [])), showMessage: true);
		await _dataService.GetThreadsAsync(threads => Ui(() => CurrentThreads = new(threads ?? [])), showMessage: true);
		await LoadScriptsAsync();
		// Passing null reloads the campaigns without changing SelectedCampaign.
		await RefreshCampaignsAsync(null);
		// Tags load last. Their handlers are attached before they are published, so ticking any
		// tag recomputes CampaignRecipientCount from the _contactTags cache.
		await _dataService.GetTagsAsync(tags => Ui(() =>
		{
			// A tick changes the recipient count at once.
			foreach (var tag in tags ?? [])
				tag.PropertyChanged += (_, _) => UpdateCampaignRecipientCount();
			AvailableCampaignTags = new(tags ?? []);
		}), showMessage: true);
	}

	private void Ui(Action action)
	{
		// With no queue, or when already on the UI thread, the action runs at once. Otherwise it
		// is only queued, so the caller can carry on before the assignment has happened.
		if (_dispatcherQueue is null || _dispatcherQueue.HasThreadAccess)
			action();
		else
			_dispatcherQueue.TryEnqueue(() => action());
	}

	// --- THEME ---
	[ObservableProperty]
	private bool _isDarkMode;

	/// <summary>The main window, handed in by the App; the theme is applied to its content.</summary>
	public MainWindow? Window { get; set; }

	/// <summary>
	/// Writes the current IsDarkMode back to UserSettings, which LoadAsync reads on the next start.
	/// </summary>
	private void PersistTheme() => UserSettings.IsDarkMode = IsDarkMode;

	private void ApplyThemeIfPossible()
	{
		// Does nothing until Window is set and its content is a FrameworkElement, so a theme
		// change before that is not applied.
		if (Window?.Content is FrameworkElement root)
			root.RequestedTheme = IsDarkMode ? ElementTheme.Dark : ElementTheme.Light;
	}

	// --- CONVERSATIONS ---
	[ObservableProperty]
	private ObservableCollection<Thread> _currentThreads;

	/// <summary>The threads shown: CurrentThreads matching ThreadFilterText, newest first.</summary>
	[ObservableProperty]
	private ObservableCollection<Thread> _filteredThreads = [];

	[ObservableProperty]
	private string? _threadFilterText;

	[ObservableProperty]
	private bool _scrollMessagesToBottomRequested;

	public bool HasSelectedThread => SelectedThread is not null;

	private void ApplyThreadFilter()
	{
		// An empty or blank filter matches every thread, because Contains with an empty string is
		// always true.
		var filter = (ThreadFilterText ?? string.Empty).Trim();
		// A thread matches if any participant or its last message body holds the filter, ignoring
		// case. Matches are always sorted newest first, so the list order never follows
		// CurrentThreads.
		FilteredThreads = new(CurrentThreads
			.Where(t => t.ParticipantsList.Any(p => p.Contains(filter, StringComparison.OrdinalIgnoreCase))
				|| (t.LastMessageBody ?? string.Empty).Contains(filter, StringComparison.OrdinalIgnoreCase))
			.OrderByDescending(t => t.LastMessageReceivedDate));
	}

	private void RefreshThreads() => ApplyThreadFilter();

	// --- AGENTS ---
	[ObservableProperty]
	private ObservableCollection<Agent>? _agents;

	[ObservableProperty]
	private Agent? _selectedAgent;

	/// <summary>The agent dropdown: "Unassigned" first, then the agents.</summary>
	[ObservableProperty]
	private ObservableCollection<Agent> _agentSelectionOptions = [];

	private bool _isSettingSelectedAgentFromThread;

	/// <summary>
	/// Builds a fresh "Unassigned" placeholder on each call and puts it ahead of the agents. A null
	/// Agents list leaves only the placeholder.
	/// </summary>
	private void RebuildAgentSelectionOptions() =>
		AgentSelectionOptions = [new Agent { FriendlyName = "Unassigned", HexColor = "#808080" }, .. Agents ?? []];

	// --- EXTERNAL INFO ---
	[ObservableProperty]
	private Company? _company;

	[ObservableProperty]
	private ObservableCollection<ExternalApiRow>? _externalApiRows;

	[ObservableProperty]
	private bool _isExternalApiLoading;

	[ObservableProperty]
	private string? _externalApiErrorText;

	public bool HasExternalApiUrl => !string.IsNullOrWhiteSpace(Company?.ExternalApiUrl);

	/// <summary>
	/// True only when a URL is configured, nothing is loading, there is no error and no rows came
	/// back. This separates "no data" from "loading" or "failed".
	/// </summary>
	public bool IsExternalApiEmpty =>
		HasExternalApiUrl && !IsExternalApiLoading && string.IsNullOrEmpty(ExternalApiErrorText) && (ExternalApiRows?.Count ?? 0) == 0;

	private async Task RefreshExternalApiDetailsAsync(Thread thread)
	{
		// Clears any earlier error, so a failure from the previous thread is not shown for this
		// one.
		ExternalApiErrorText = null;
		if (!HasExternalApiUrl)
		{
			// With no URL configured, the rows are emptied and no request is made.
			ExternalApiRows = [];
			return;
		}
		IsExternalApiLoading = true;
		try
		{
			// The null-forgiving operators rest on HasExternalApiUrl having just been checked.
			var rows = await ExternalApiClient.GetRowsAsync(Company!.ExternalApiUrl!, thread.PhoneNumber);
			// A reply for a thread that is no longer selected is dropped.
			if (thread == SelectedThread)
				ExternalApiRows = new(rows);
		}
		catch (Exception ex) when (ex is HttpRequestException or System.Text.Json.JsonException or TaskCanceledException or InvalidOperationException)
		{
			// Only the listed network, JSON, cancel and invalid-operation failures are turned into
			// an empty table with the message shown. Any other exception propagates.
			ExternalApiRows = [];
			ExternalApiErrorText = ex.Message;
		}
		finally
		{
			// The loading flag is cleared on success, on a dropped reply and on a caught failure
			// alike.
			IsExternalApiLoading = false;
		}
	}

	// --- NUMBERS ---
	private int _newSmsLookupSeq;
	private string? _lastNewSmsLookupE164;

	/// <summary>
	/// A US number of 10 digits, or 11 starting with 1, with any punctuation or a leading +1, gives
	/// +1XXXXXXXXXX; anything else fails.
	/// </summary>
	private static bool TryNormalizeUsToE164(string? value, out string e164)
	{
		e164 = string.Empty;
		// Any letter rejects the value outright, so "555-CALL-NOW" or a number with "ext" fails
		// instead of having its digits pulled out.
		if (string.IsNullOrWhiteSpace(value) || value.Any(char.IsLetter))
			return false;
		var digits = new string(value.Where(char.IsDigit).ToArray());
		// A leading country code 1 is stripped. For example, "+1 (555) 123-4567" gives digits
		// "15551234567", which becomes "5551234567".
		if (digits.Length == 11 && digits[0] == '1')
			digits = digits[1..];
		// After stripping, exactly ten digits are needed. Nine digits, or twelve such as a foreign
		// number, fail.
		if (digits.Length != 10)
			return false;
		// For example, "555.123.4567" yields "+15551234567".
		e164 = "+1" + digits;
		return true;
	}

	/// <summary>The form two numbers are compared in: E.164 for a US number, else its digits.</summary>
	private static string NormalizePhoneNumber(string? value) =>
		TryNormalizeUsToE164(value, out var e164) ? e164 : new string((value ?? string.Empty).Where(char.IsDigit).ToArray());

	private void UpdateNewSmsLineTypeUi()
	{
		// A null, empty or blank line type clears the badge, the text and the brush together.
		var type = NewSmsPhoneNumberType?.Trim() ?? string.Empty;
		if (type.Length == 0)
		{
			NewSmsLineTypeBadgeText = string.Empty;
			NewSmsLineTypeDisplayText = string.Empty;
			NewSmsLineTypeBadgeBrush = null!;
			return;
		}
		// For example, "mobile" gives the badge "MOBILE", the text "Line type: mobile" and a green
		// brush. Only "landline", in any case, is orange.
		NewSmsLineTypeBadgeText = type.ToUpperInvariant();
		NewSmsLineTypeDisplayText = $"Line type: {type}";
		NewSmsLineTypeBadgeBrush = new SolidColorBrush(type.Equals("landline", StringComparison.OrdinalIgnoreCase)
			? Microsoft.UI.Colors.DarkOrange
			: Microsoft.UI.Colors.SeaGreen);
	}

	// --- CONTACTS ---
	[ObservableProperty]
	private ObservableCollection<Contact>? _contacts;

	/// <summary>The contacts shown: those whose name or phone holds ContactFilterText.</summary>
	[ObservableProperty]
	private ObservableCollection<Contact> _filteredContacts = [];

	public bool HasSelectedContact => SelectedContact is not null;

	/// <summary>The number of the thread whose contact waits to be selected once it is shown.</summary>
	private string? _pendingContactPhoneNumber;

	/// <summary>The loaded contacts' tags, by contact id, fetched once.</summary>
	private readonly Dictionary<int, List<TagViewItem>> _contactTags = [];

	private void ApplyContactsFilter()
	{
		var filter = (ContactFilterText ?? string.Empty).Trim();
		// A contact matches when its name or phone holds the filter, ignoring case. A null name or
		// phone counts as an empty string.
		FilteredContacts = new((Contacts ?? []).Where(c =>
			(c.Name ?? string.Empty).Contains(filter, StringComparison.OrdinalIgnoreCase)
			|| (c.Phone ?? string.Empty).Contains(filter, StringComparison.OrdinalIgnoreCase)));
		// Stripes are reassigned after every filter, because a contact's index changes as rows are
		// added or removed.
		UpdateContactRowBackgrounds();
	}

	private void UpdateContactRowBackgrounds()
	{
		for (var i = 0; i < FilteredContacts.Count; i++)
			FilteredContacts[i].RowBackground = RowBackground(i);
	}

	/// <summary>
	/// Even rows are transparent and odd rows a faint gray. The first row, index 0, is always the
	/// clear one.
	/// </summary>
	private static string RowBackground(int index) => index % 2 == 0 ? "#00000000" : "#18808080";

	/// <summary>The selected thread gets the name of the contact with its number.</summary>
	private void UpdateSelectedContactFriendlyName()
	{
		// The thread's number is compared in normalized form, so "(555) 123-4567" and
		// "+15551234567" find the same contact.
		var contact = SelectedThread is null ? null : ContactWithNumber(Contacts ?? [], SelectedThread.PhoneNumber);
		// A contact with no name, or no matching contact at all, leaves the thread's DisplayName
		// unchanged.
		if (!string.IsNullOrWhiteSpace(contact?.Name))
			SelectedThread!.DisplayName = contact.Name;
	}

	private static Contact? ContactWithNumber(IEnumerable<Contact> contacts, string phoneNumber) =>
		contacts.FirstOrDefault(c => NormalizePhoneNumber(c.Phone) == NormalizePhoneNumber(phoneNumber));

	/// <summary>A reload brings new instances; the selected contact's new instance stays selected.</summary>
	private void PreserveSelectedContactInstance(ObservableCollection<Contact>? contacts)
	{
		if (SelectedContact is { } selected)
			SelectedContact = contacts?.FirstOrDefault(c => c.Id == selected.Id);
	}

	private void TryApplyPendingContactSelection()
	{
		// Searches only FilteredContacts, so a contact hidden by the current filter is not
		// selected yet.
		var match = _pendingContactPhoneNumber is null ? null : ContactWithNumber(FilteredContacts, _pendingContactPhoneNumber);
		if (match is null)
			return;
		// The pending number is cleared only on a match. It stays pending across filter changes
		// until its contact appears.
		_pendingContactPhoneNumber = null;
		SelectedContact = match;
	}

	private async void PreloadContactTags(List<Contact> contacts)
	{
		// Only ids not yet in the cache are requested. If all are cached, no call is made.
		var ids = contacts.Select(c => c.Id).Where(id => !_contactTags.ContainsKey(id)).ToList();
		if (ids.Count == 0)
			return;
		await _dataService.GetContactTagsAsync(ids, tags => Ui(() =>
		{
			// Replies overwrite any cached entry for the same id, then the selected contact's tags
			// and the recipient count are refreshed from the cache.
			foreach (var (id, contactTags) in tags ?? [])
				_contactTags[id] = contactTags;
			LoadTagsForSelectedContact();
			UpdateCampaignRecipientCount();
		}), showMessage: false);
	}

	private async void LoadTagsForSelectedContact()
	{
		var contact = SelectedContact;
		List<TagViewItem>? known = null;
		// A null contact gives an empty tag list. A cached contact is served without a request.
		if (contact is null || _contactTags.TryGetValue(contact.Id, out known))
		{
			SelectedContactTags = new(known ?? []);
			return;
		}
		await _dataService.GetContactTagsAsync([contact.Id], tags => Ui(() =>
		{
			// A reply that lacks this contact's id is ignored and nothing is cached for it.
			if (tags?.TryGetValue(contact.Id, out var fetched) != true)
				return;
			_contactTags[contact.Id] = fetched!;
			// The cache is filled either way, but the display changes only if the same contact is
			// still selected.
			if (SelectedContact == contact)
				SelectedContactTags = new(fetched!);
		}), showMessage: false);
	}

	// --- TEMPLATES ---
	partial void OnScriptsChanged(ObservableCollection<Script> value) => ApplyScriptFilter();

	/// <summary>
	/// Templates can be inserted only while the new-message panel is open, and CanUseScript depends
	/// on this flag.
	/// </summary>
	partial void OnIsNewMessageVisibleChanged(bool value) => IsTemplateUseEnabled = value;

	private void ApplyScriptFilter()
	{
		var filter = (ScriptFilterText ?? string.Empty).Trim();
		// A template matches on its name or its text, ignoring case.
		FilteredScripts = new((Scripts ?? []).Where(s =>
			s.Name.Contains(filter, StringComparison.OrdinalIgnoreCase) || s.Text.Contains(filter, StringComparison.OrdinalIgnoreCase)));
		UpdateTemplateRowBackgrounds();
	}

	private void UpdateTemplateRowBackgrounds()
	{
		for (var i = 0; i < FilteredScripts.Count; i++)
			FilteredScripts[i].RowBackground = RowBackground(i);
	}

	private bool CanSaveSelectedScript() => SelectedScript is not null;

	[RelayCommand(CanExecute = nameof(CanSaveSelectedScript))]
	private async Task SaveSelectedScriptAsync()
	{
		Script? saved = null;
		// The callback sets saved only when the server returns a script. A null means the save
		// failed, and the list is left alone.
		await _dataService.SaveScriptAsync(SelectedScript!, script => saved = script, showMessage: true);
		if (saved is null)
			return;
		await LoadScriptsAsync();
		// The reload brings new instances, so the saved script is selected again by Id rather than
		// by reference.
		SelectedScript = Scripts.FirstOrDefault(s => s.Id == saved.Id);
	}

	private Task LoadScriptsAsync() =>
		_dataService.GetScriptsAsync(scripts => Ui(() => Scripts = new(scripts ?? [])), showMessage: true);

	private bool CanUseScript() => SelectedScript is not null && IsTemplateUseEnabled;

	[RelayCommand(CanExecute = nameof(CanUseScript))]
	private void UseScript() => NewSmsMessage = SelectedScript!.Text;

	// --- CAMPAIGNS ---
	private void UpdateCampaignRecipientCount()
	{
		var ticked = TickedCampaignTagIds();
		// A contact counts once if any of its cached tags is ticked. For example, with tag 3
		// ticked, a contact tagged {1,3} counts, one tagged {2} does not, and a contact whose tags
		// are not cached never counts.
		CampaignRecipientCount = (Contacts ?? []).Count(c =>
			_contactTags.TryGetValue(c.Id, out var tags) && tags.Any(t => ticked.Contains(t.Id)));
	}

	private List<int> TickedCampaignTagIds() => AvailableCampaignTags.Where(t => t.IsSelected).Select(t => t.Id).ToList();

	private bool CanStartCampaign() => !string.IsNullOrWhiteSpace(CampaignMessage);

	[RelayCommand(CanExecute = nameof(CanStartCampaign))]
	private Task StartCampaignAsync() => CreateCampaignAsync(sendNow: false);

	[RelayCommand(CanExecute = nameof(CanStartCampaign))]
	private Task StartCampaignNowAsync() => CreateCampaignAsync(sendNow: true);

	/// <summary>
	/// Only a campaign whose Status is exactly "Pending" can be sent from the list.
	/// </summary>
	private bool CanSendPendingCampaign() => SelectedCampaign?.Status == "Pending";

	[RelayCommand(CanExecute = nameof(CanSendPendingCampaign))]
	private Task SendPendingCampaignAsync() => SendCampaignAsync(SelectedCampaign!.Id);

	private async Task CreateCampaignAsync(bool sendNow)
	{
		Campaign? created = null;
		await _dataService.CreateCampaignAsync(CampaignName, CampaignMessage, TickedCampaignTagIds(), campaign => created = campaign, showMessage: true);
		if (created is null)
			return;
		// When sent at once, the send path does the refresh. Otherwise the new campaign is only
		// reloaded and selected.
		if (sendNow)
			await SendCampaignAsync(created.Id);
		else
			await RefreshCampaignsAsync(created.Id);
	}

	private async Task SendCampaignAsync(int campaignId)
	{
		Campaign? sent = null;
		await _dataService.SendCampaignAsync(campaignId, campaign => sent = campaign, showMessage: true);
		// A failed send returns no campaign and triggers no refresh.
		if (sent is not null)
			await RefreshCampaignsAsync(sent.Id);
	}

	/// <summary>Reloads the campaigns and selects the given one, so its counts are shown.</summary>
	private async Task RefreshCampaignsAsync(int? selectId)
	{
		await _dataService.GetCampaignsAsync(campaigns => Ui(() =>
		{
			// A null reply keeps the current campaigns instead of emptying them.
			if (campaigns is not null)
				Campaigns = new(campaigns);
		}), showMessage: true);
		if (selectId is not null)
			SelectedCampaign = Campaigns.FirstOrDefault(c => c.Id == selectId);
	}

	// --- PAYMENT REQUESTS ---
	private void UpdatePaymentRequestTextPreview() =>
		PaymentRequestTextPreview = PaymentRequestAmount > 0 && TryNormalizeUsToE164(PaymentRequestPhoneNumber, out var e164)
			? $"Send a check request for {PaymentRequestAmount.ToString("C", CultureInfo.GetCultureInfo("en-US"))} to {e164}"
			: "Send a check request";

	private bool CanSendPaymentRequest() =>
		TryNormalizeUsToE164(PaymentRequestPhoneNumber, out _) && PaymentRequestAmount > 0 && !string.IsNullOrWhiteSpace(PaymentRequestReference);

	[RelayCommand(CanExecute = nameof(CanSendPaymentRequest))]
	private async Task SendPaymentRequestAsync()
	{
		// The result is ignored, because CanSendPaymentRequest has already required a valid
		// number.
		TryNormalizeUsToE164(PaymentRequestPhoneNumber, out var e164);
		var sent = false;
		IsRequestingPayment = true;
		await _dataService.SendPaymentRequestAsync(e164, PaymentRequestAmount, PaymentRequestReference.Trim(), ok => sent = ok, showMessage: true);
		// The busy flag is cleared whether or not the request succeeded.
		IsRequestingPayment = false;
		if (!sent)
			return;
		// The form is cleared only when the callback reported success, so a failed request keeps
		// the input for another try.
		PaymentRequestPhoneNumber = string.Empty;
		PaymentRequestAmountText = string.Empty;
		PaymentRequestReference = string.Empty;
	}

	// --- SEARCH ---
	/// <summary>Searches message bodies at once, whatever the term's length (Enter in the search box).</summary>
	[RelayCommand]
	private Task SearchMessagesAsync() => ExecuteSearchMessagesAsync(SearchTerm, force: true);

	/// <summary>
	/// Searches message bodies on the server (under 4 characters only when forced). A result for a
	/// term that is no longer SearchTerm is dropped.
	/// </summary>
	private async Task ExecuteSearchMessagesAsync(string term, bool force)
	{
		term = (term ?? string.Empty).Trim();
		// An empty term never searches, even when forced. For example, "ab" searches only on
		// Enter, while "abcd" also searches unforced.
		if (term.Length == 0 || (term.Length < 4 && !force))
			return;
		Ui(() =>
		{
			IsSearchingMessages = true;
			SearchMessagesErrorText = string.Empty;
		});
		await _dataService.SearchMessagesAsync(term, messages => Ui(() =>
		{
			// A reply for a term the user has since changed is ignored, leaving the newer search
			// in charge of the flags and results.
			if (term != (SearchTerm ?? string.Empty).Trim())
				return;
			IsSearchingMessages = false;
			SearchResults = new(messages ?? []);
			// A null reply shows empty results with an error line. A non-null reply, even an empty
			// one, clears the error.
			SearchMessagesErrorText = messages is null ? "Messages could not be searched." : string.Empty;
		}), showMessage: false);
	}
}
