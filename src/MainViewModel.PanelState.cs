/*
 * Holds the view state behind the main window's side panels: visibility flags, button captions,
 * the three parts of a scheduled SMS time, tag and contact collections, and external-info status.
 * Each private field marked [ObservableProperty] makes the CommunityToolkit source generator emit
 * a public property of the same name without the underscore, which raises PropertyChanged when
 * set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using QuavoRix.WinUI.Models;

namespace QuavoRix.WinUI.ViewModels;

public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// The generated setter only notifies when the value actually changes, so setting this flag to
    /// true again while it is already true raises no event.
    /// </summary>
    [ObservableProperty]
    private bool _scrollToMessageRequested;
    /// <summary>
    /// Hours, minutes and AM/PM are kept as separate strings; nothing here parses or range-checks
    /// them.
    /// </summary>
    [ObservableProperty]
    private string _scheduledSmsHours;
    [ObservableProperty]
    private string _scheduledSmsMinutes;
    [ObservableProperty]
    private string _scheduledSmsAmPm;
    [ObservableProperty]
    private string _scheduleSmsText;
    [ObservableProperty]
    private bool _isFilteredByGroup;
    /// <summary>
    /// Replacing the whole collection notifies through the property, while adding or removing items
    /// notifies only through the ObservableCollection's own events.
    /// </summary>
    [ObservableProperty]
    private System.Collections.ObjectModel.ObservableCollection<TagViewItem> _addressBookTags;
    [ObservableProperty]
    private System.Collections.ObjectModel.ObservableCollection<Contact> _selectedAddressBookTagContacts;
    [ObservableProperty]
    private bool _isExternalInfoEnabled;
    [ObservableProperty]
    private string _externalInfoStatusText;
    [ObservableProperty]
    private System.Collections.ObjectModel.ObservableCollection<ExternalApiValue> _externalApiValues;
    /// <summary>
    /// These flags are independent booleans, so nothing here stops several panels from being
    /// visible at once.
    /// </summary>
    [ObservableProperty]
    private bool _isThreadContextPanelVisible;
    [ObservableProperty]
    private bool _isUseSurveyVisible;
    [ObservableProperty]
    private bool _isSurveyListVisible;
    [ObservableProperty]
    private bool _isEditSurveyVisible;
    [ObservableProperty]
    private bool _isAddNewTagVisible;
    [ObservableProperty]
    private bool _isEditTagVisible;
    [ObservableProperty]
    private bool _isFileUploadConfirmationVisible;
    [ObservableProperty]
    private bool _isTemplateDetailsVisible;
    [ObservableProperty]
    private string _newTagTitle;

    [ObservableProperty]
    private TagViewItem? _editTagItem;

    [ObservableProperty]
    private string _openEditContactNameText;
    [ObservableProperty]
    private string _editContactActionText;

    [ObservableProperty]
    private System.Collections.ObjectModel.ObservableCollection<TagViewItem> _selectedContactTags;

    [ObservableProperty]
    private string _saveAddressBookContactButtonText;

    [ObservableProperty]
    private string _saveNewTagButtonText;
    [ObservableProperty]
    private string _updateTagButtonText;
    [ObservableProperty]
    private string _saveTemplateButtonText;
    [ObservableProperty]
    private string _deleteTemplateButtonText;
    [ObservableProperty]
    private string _addTemplateButtonText;
    [ObservableProperty]
    private string _editContactButtonText;
}
