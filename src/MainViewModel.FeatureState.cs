/*
 * Holds the bindable state for contacts, campaign broadcasting, scripts, surveys and message
 * search in this part of the partial view model. Each field marked with ObservableProperty gets a
 * generated public property, such as CampaignName from _campaignName, that raises change
 * notifications when set.
 */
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
    [ObservableProperty]
    private string? _campaignName;
    [ObservableProperty]
    private int _campaignRecipientCount;

    // ACTIVE BROADCASTING PROPERTIES
    [ObservableProperty]
    private Campaign? _activeCampaign;
    /// <summary>
    /// ActiveCampaign, ActiveCampaignSent and ActiveCampaignTotal are separate properties, so each
    /// raises its own change notification when set.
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

    // --- SURVEYS & FEEDBACK MANAGEMENT ---
    [ObservableProperty]
    private ObservableCollection<Survey> _surveys;
    [ObservableProperty]
    private Survey? _currentSurvey;
    [ObservableProperty]
    private Survey? _selectedSurveyToSend;
    /// <summary>
    /// The questions are exposed as their own collection, so a view can bind to them without going
    /// through CurrentSurvey.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<SurveyQuestion> _currentSurveyQuestions;
    [ObservableProperty]
    private bool _isSavingSurvey;

    // --- GLOBAL SEARCH ENGINE ---
    [ObservableProperty]
    private bool _isSearchResultsVisible;
    [ObservableProperty]
    private ObservableCollection<SmsMessage> _searchResults;
    /// <summary>
    /// Qualified as Models.Thread to name the model type rather than any other Thread type in
    /// scope.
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
