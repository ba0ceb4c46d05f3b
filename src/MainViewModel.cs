using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml.Media;
using QuavoRix.WinUI.Models;

namespace QuavoRix.WinUI.ViewModels;

public partial class MainViewModel : ObservableObject
{
	/// <summary>
	/// The toolkit generates a public change-notifying property from each field below by dropping
	/// the underscore and capitalising, so _userHexColor becomes UserHexColor. Renaming a field
	/// renames that property. The class must stay partial for the generated half to compile.
	/// </summary>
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

	/// <summary>
	/// Assigning a new collection raises PropertyChanged for TagsCollectionItems. Adding or
	/// removing items raises only the collection's own CollectionChanged.
	/// </summary>
	[ObservableProperty]
	private ObservableCollection<TagViewItem> _tagsCollectionItems;

	[ObservableProperty]
	private ObservableCollection<TagViewItem> _availableContactTags;}
