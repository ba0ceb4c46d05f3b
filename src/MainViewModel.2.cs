using CommunityToolkit.Mvvm.ComponentModel;
using QuavoRix.WinUI.Models;
using System.Collections.ObjectModel;

namespace QuavoRix.WinUI.ViewModels;

public partial class MainViewModel : ObservableObject
{
    // --- CONTACT MANAGEMENT ---
    [ObservableProperty]
    private Contact? _newAddressBookContact;

    // --- CAMPAIGN TEMPLATES & BROADCASTING ---
    [ObservableProperty]
    private ObservableCollection<Campaign> _campaigns;
    /// <summary>
    /// The toolkit generates a public SelectedCampaign property from this field that raises change
    /// notifications. Bindings must use that name.
    /// </summary>
    [ObservableProperty]
    private Campaign? _selectedCampaign;
    [ObservableProperty]
    private ObservableCollection<TagViewItem> _availableCampaignTags;
    [ObservableProperty]
    private string _campaignMessage;
    [ObservableProperty]
    private string? _campaignName;
    [ObservableProperty]
    private int _campaignRecipientCount;

    // ACTIVE BROADCASTING PROPERTIES
    [ObservableProperty]
    private Campaign? _activeCampaign;
    /// <summary>
    /// Sent and total are both ints, so a progress fraction needs a cast before dividing (30 / 120
    /// is 0 in integer math, 25% as double) and a guard for a total of zero.
    /// </summary>
    [ObservableProperty]
    private int _activeCampaignSent;
    [ObservableProperty]
    private int _activeCampaignTotal;
    [ObservableProperty]
    private bool _isCampaignRunning;

    // --- SCRIPTS MANAGEMENT ---
    [ObservableProperty]
    private ObservableCollection<Script> _scripts;
    [ObservableProperty]
    private ObservableCollection<Script> _filteredScripts;
    [ObservableProperty]
    private Script? _selectedScript;

    // --- SURVEYS & FEEDBACK MANAGEMENT ---
    [ObservableProperty]
    private ObservableCollection<Survey> _surveys;
    [ObservableProperty]
    private Survey? _currentSurvey;
    [ObservableProperty]
    private Survey? _selectedSurveyToSend;
    [ObservableProperty]
    private ObservableCollection<SurveyQuestion> _currentSurveyQuestions;
    [ObservableProperty]
    private bool _isSavingSurvey;

    // --- PAYMENT REQUESTS ---
    [ObservableProperty]
    private string _paymentRequestPhoneNumber;
    /// <summary>
    /// Decimal keeps currency amounts such as 0.10 exact, which double does not. The generated
    /// property does not keep it in step with the text field below.
    /// </summary>
    [ObservableProperty]
    private decimal _paymentRequestAmount;
    [ObservableProperty]
    private string _paymentRequestAmountText;
    [ObservableProperty]
    private string _paymentRequestReference;

    // --- GLOBAL SEARCH ENGINE ---
    [ObservableProperty]
    private string _searchTerm;
    [ObservableProperty]
    private bool _isSearchResultsVisible;
    [ObservableProperty]
    private ObservableCollection<SmsMessage> _searchResults;
    /// <summary>
    /// Qualified with the namespace so the type cannot be confused with System.Threading.Thread.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<Models.Thread> _searchThreadResults;
    [ObservableProperty]
    private ObservableCollection<Contact> _searchContactResults;

    // --- ADVANCED MESSAGE FILTER ---
    [ObservableProperty]
    private bool _isSearchingMessages;
    [ObservableProperty]
    private string _searchMessagesErrorText;
    [ObservableProperty]
    private string _searchMessagesHintText;
    [ObservableProperty]
    private string _scrollToMessageSid;
}
