/*
 * Runs each user job end to end: MainViewModel over a real DataService, talking HTTP to
 * BackEndStub. xUnit builds a new instance for every test and calls InitializeAsync first and
 * DisposeAsync last. Each test therefore gets its own server on a free loopback port, with fresh
 * seed data and a freshly loaded view model. Tests set view-model properties or run its commands,
 * then check the view model and read the server's state back through DataService. Parallel runs
 * are off for the assembly because all tests share the process-wide settings folder chosen below.
 */
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using QuavoRix.Stubs.Server;
using QuavoRix.WinUI.Models;
using QuavoRix.WinUI.Services;
using QuavoRix.WinUI.ViewModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuavoRix.WinUI.Tests;

/// <summary>Each job through MainViewModel over the real DataService and HTTP to the back-end stand-in.</summary>
public sealed class JobTests : IAsyncLifetime
{
    /// <summary>
    /// Port 0 lets the OS choose a free port. The real address can only be read from Urls once the
    /// server has started.
    /// </summary>
    private readonly WebApplication _server = BackEndStub.Build("--urls", "http://127.0.0.1:0");
    private DataService _data = null!;
    private MainViewModel _vm = null!;

    // The dark-mode setting is written under a folder of the tests' own.
    [ModuleInitializer]
    internal static void UseOwnSettingsFolder() =>
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);

    public async Task InitializeAsync()
    {
        await _server.StartAsync();
        // This must come after StartAsync, because only then does Urls hold the bound port.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["Api:BaseUrl"] = _server.Urls.First() }).Build();
        _data = new DataService(configuration, NullLogger<DataService>.Instance);
        // Every test starts from a view model that has already loaded.
        _vm = await LoadedAsync();
    }

    /// <summary>
    /// Stops the server, which discards everything the test changed.
    /// </summary>
    public Task DisposeAsync() => _server.DisposeAsync().AsTask();

    /// <summary>
    /// A second view model over the same server, used to check what a fresh start would see.
    /// </summary>
    private async Task<MainViewModel> LoadedAsync()
    {
        var vm = new MainViewModel(_data);
        await vm.LoadAsync();
        return vm;
    }

    /// <summary>
    /// Polls up to 200 times, 25 ms apart, which is about 5 seconds. It then asserts once more, so
    /// a timeout fails on the condition's last value.
    /// </summary>
    private static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
            await Task.Delay(25);
        Assert.True(condition());
    }

    /// <summary>
    /// Reads the thread list as the server sees it. Single throws if no thread has that id.
    /// </summary>
    private async Task<Models.Thread> ServerThread(int id)
    {
        List<Models.Thread>? threads = null;
        await _data.GetThreadsAsync(t => threads = t, false);
        return threads!.Single(t => t.Id == id);
    }

    /// <summary>
    /// Returns the numbers of every server message whose text contains the term.
    /// </summary>
    private async Task<List<string>> ServerMessages(string term)
    {
        List<SmsMessage>? found = null;
        await _data.SearchMessagesAsync(term, m => found = m, false);
        return found!.Select(m => m.PhoneNumber).ToList();
    }

    [Fact]
    public async Task Conversations_filter_and_selection_mark_read_set_agent_name_and_contact()
    {
        // The seeded threads are ordered by last message, latest first: thread 2 at 11:00, thread
        // 3 at 10:00, thread 1 at 9:00.
        Assert.Equal(["+15550100003", "+15550100009", "+15550100001"], _vm.FilteredThreads.Select(t => t.PhoneNumber));
        // Only thread 1's last message contains "invoice".
        _vm.ThreadFilterText = "invoice";
        var thread = Assert.Single(_vm.FilteredThreads);

        _vm.SelectedThread = thread;

        // Selecting a thread marks it read at once, picks its assigned agent from the agent list,
        // and takes its display name from the contact with the same number.
        Assert.True(thread.IsRead);
        Assert.Equal("Alice", _vm.SelectedAgent?.FriendlyName);
        Assert.Equal("Dana Reyes", thread.DisplayName);
        Assert.Equal(1, _vm.SelectedContact?.Id);
        // The server copy is updated in the background, so the test polls for it.
        await Until(() => ServerThread(1).Result.IsRead);
    }

    [Fact]
    public async Task Assigning_an_agent_updates_the_server_and_the_list()
    {
        // Thread 3's number belongs to no contact.
        _vm.SelectedThread = _vm.CurrentThreads.Single(t => t.Id == 3);
        _vm.SelectedAgent = _vm.Agents!.Single(a => a.FriendlyName == "Carol");

        // The PUT happens in the background. The colour check that follows expects the assigned
        // agent's own hex colour.
        await Until(() => ServerThread(3).Result.AssignedTo == "Carol");
        Assert.Equal("#C71585", _vm.SelectedThread.AssignedToColor);
        Assert.Contains(_vm.SelectedThread, _vm.FilteredThreads);
    }

    [Fact]
    public async Task External_info_rows_come_from_the_company_api_for_the_selected_thread()
    {
        // Thread 2 has contact 3's number. The company URL points back at this server's
        // contact-info route.
        _vm.SelectedThread = _vm.CurrentThreads.Single(t => t.Id == 2);

        await Until(() => _vm.ExternalApiRows?.Count > 0);
        // The labels are the JSON field names, and ASP.NET Core writes those in camelCase, hence
        // "name" and "tags".
        Assert.Contains(new ExternalApiRow("name", "Fay Ortiz"), _vm.ExternalApiRows!);
        Assert.Contains(new ExternalApiRow("tags", "VIP, Newsletter"), _vm.ExternalApiRows!);
        Assert.False(_vm.IsExternalApiEmpty);
    }

    [Fact]
    public async Task New_message_number_is_normalised_and_looked_up()
    {
        // A number with a line type gets a coloured badge, a WinUI brush that cannot be made here;
        // this number is one the server's carrier table does not know.
        _vm.NewSmsPhoneNumber = "+1 (555) 010-9999";
        // A formatted number with eleven digits that starts with 1 is valid.
        Assert.True(_vm.IsNewSmsPhoneNumberValid);

        // The line-type lookup runs asynchronously.
        await Until(() => !_vm.IsLookingUpNewSmsPhoneNumber);
        // The server has no line type for this number, so "lineType" arrives as null. The lookup
        // then falls to string.Empty, and no badge text is shown.
        Assert.Equal("", _vm.NewSmsPhoneNumberType);
        Assert.Equal("Will be sent to +15550109999", _vm.NewSmsWillBeSentToMessage);
        Assert.Equal("", _vm.NewSmsLineTypeBadgeText);
    }

    [Fact]
    public async Task Search_finds_local_threads_and_contacts_and_server_messages()
    {
        // "pay" matches thread 2's last message locally. Server messages are searched only when
        // the command runs.
        _vm.SearchTerm = "pay";
        Assert.Equal("+15550100003", Assert.Single(_vm.SearchThreadResults).PhoneNumber);
        Assert.Empty(_vm.SearchResults);
        Assert.Contains("press Enter", _vm.SearchMessagesHintText);

        await _vm.SearchMessagesCommand.ExecuteAsync(null);
        Assert.Equal("Thanks for the payment", Assert.Single(_vm.SearchResults).Body);

        // The contact search ignores case.
        _vm.SearchTerm = "park";
        Assert.Equal("Eli Park", Assert.Single(_vm.SearchContactResults).Name);

        _vm.SearchTerm = "invoice";
        // After one command search, the test expects server results for the new term without
        // running the command again.
        await Until(() => _vm.SearchResults.Count == 1 && _vm.SearchResults[0].Body == "Is my invoice ready?");
    }

    [Fact]
    public async Task Contacts_filter_stripe_show_tags_and_keep_the_selection_on_reload()
    {
        // Three of the four contact names contain an "a" in some case; the fourth contact is left
        // out.
        _vm.ContactFilterText = "a";
        Assert.Equal(["Dana Reyes", "Eli Park", "Fay Ortiz"], _vm.FilteredContacts.Select(c => c.Name));
        // Shown rows alternate between two colours, starting with the first colour.
        Assert.Equal(["#00000000", "#18808080", "#00000000"], _vm.FilteredContacts.Select(c => c.RowBackground));

        _vm.SelectedContact = _vm.FilteredContacts[2];
        // Contact 3's two tags arrive asynchronously from the contact-tags call.
        await Until(() => _vm.SelectedContactTags?.Count == 2);
        Assert.Equal(["VIP", "Newsletter"], _vm.SelectedContactTags.Select(t => t.Title));

        var before = _vm.SelectedContact;
        // A reload creates new contact objects, and the selection moves to the one with the same
        // id.
        await _vm.LoadAsync();
        Assert.NotSame(before, _vm.SelectedContact);
        Assert.Same(_vm.Contacts!.Single(c => c.Id == 3), _vm.SelectedContact);
    }

    [Fact]
    public async Task Templates_filter_update_create_and_use()
    {
        // The filter also searches template text: "we are" matches the third template's text, not
        // its name.
        _vm.ScriptFilterText = "we are";
        Assert.Equal("Closing hours", Assert.Single(_vm.FilteredScripts).Name);
        _vm.ScriptFilterText = "";
        Assert.Equal(["#00000000", "#18808080", "#00000000"], _vm.FilteredScripts.Select(s => s.RowBackground));

        _vm.SelectedScript = _vm.FilteredScripts[1];
        // Id 2 is greater than 0, so saving is an update (PUT).
        Assert.Equal("Save Template", _vm.SaveTemplateButtonText);
        _vm.SelectedScript.Text = "Your invoice is attached.";
        await _vm.SaveSelectedScriptCommand.ExecuteAsync(null);
        // A fresh view model confirms that the change is stored on the server.
        Assert.Equal("Your invoice is attached.", (await LoadedAsync()).Scripts.Single(s => s.Id == 2).Text);

        _vm.SelectedScript = new Script { Name = "Follow-up", Text = "Any questions?" };
        // Id 0 makes saving a create (POST).
        Assert.Equal("Create Template", _vm.SaveTemplateButtonText);
        await _vm.SaveSelectedScriptCommand.ExecuteAsync(null);
        // The server assigns the highest existing id plus 1, which is 3 + 1.
        Assert.Equal(4, _vm.SelectedScript?.Id);
        Assert.Equal(4, _vm.FilteredScripts.Count);

        // Using a template requires the new-message pane to be open.
        _vm.IsNewMessageVisible = true;
        _vm.UseScriptCommand.Execute(null);
        Assert.Equal("Any questions?", _vm.NewSmsMessage);
    }

    [Fact]
    public async Task Campaigns_count_recipients_start_send_and_follow_the_running_counts()
    {
        // The count covers contacts with any ticked tag, each counted once. VIP gives contacts 1
        // and 3; adding Newsletter brings in contact 2, for 3 in total.
        _vm.AvailableCampaignTags.Single(t => t.Title == "VIP").IsSelected = true;
        await Until(() => _vm.CampaignRecipientCount == 2);
        _vm.AvailableCampaignTags.Single(t => t.Title == "Newsletter").IsSelected = true;
        Assert.Equal(3, _vm.CampaignRecipientCount);

        _vm.CampaignName = "Holiday";
        _vm.CampaignMessage = "Happy holidays";
        await _vm.StartCampaignCommand.ExecuteAsync(null);
        // A new campaign is Pending, with its recipients counted by the server.
        Assert.Equal(("Holiday", "Pending", 3), (_vm.SelectedCampaign?.Name, _vm.SelectedCampaign?.Status, _vm.SelectedCampaign?.TotalRecipients));

        // Sending adds one server message per recipient, so 3 of 3 are sent immediately.
        await _vm.SendPendingCampaignCommand.ExecuteAsync(null);
        Assert.Equal("Running", _vm.SelectedCampaign?.Status);
        Assert.True(_vm.IsCampaignRunning);
        Assert.Equal((3, 3), (_vm.ActiveCampaignSent, _vm.ActiveCampaignTotal));
        Assert.Equal(3, (await ServerMessages("Happy holidays")).Count);

        _vm.CampaignMessage = "Last call";
        // Start-now creates and sends in one step. The tags stay ticked, so there are again 3
        // recipients.
        await _vm.StartCampaignNowCommand.ExecuteAsync(null);
        Assert.Equal(("Running", 3), (_vm.SelectedCampaign?.Status, _vm.SelectedCampaign?.SentCount));
        Assert.Equal(3, (await ServerMessages("Last call")).Count);
    }

    [Fact]
    public async Task Payment_request_previews_and_is_sent()
    {
        _vm.PaymentRequestPhoneNumber = "555-010-0004";
        // Both a decimal comma and a dollar sign with a thousands comma parse.
        _vm.PaymentRequestAmountText = "12,34";
        Assert.Equal(12.34m, _vm.PaymentRequestAmount);
        _vm.PaymentRequestAmountText = "$1,234.56";
        Assert.Equal(1234.56m, _vm.PaymentRequestAmount);
        // A ten-digit number gets the +1 prefix in the preview.
        Assert.Equal("Send a check request for $1,234.56 to +15550100004", _vm.PaymentRequestTextPreview);
        _vm.PaymentRequestReference = "INV-7";

        await _vm.SendPaymentRequestCommand.ExecuteAsync(null);

        // The server adds a message carrying the reference to that number's thread.
        Assert.Equal(["+15550100004"], await ServerMessages("INV-7"));
        // After a successful send, the form is cleared.
        Assert.Equal(("", "", 0m), (_vm.PaymentRequestPhoneNumber, _vm.PaymentRequestReference, _vm.PaymentRequestAmount));
        Assert.Equal("Send a check request", _vm.PaymentRequestTextPreview);
    }

    [Fact]
    public async Task Dark_mode_is_stored_and_restored_at_start()
    {
        // The setting is written to the settings file, and the next view model reads it back when
        // it loads.
        _vm.IsDarkMode = true;
        Assert.True((await LoadedAsync()).IsDarkMode);
        _vm.IsDarkMode = false;
        Assert.False((await LoadedAsync()).IsDarkMode);
    }

    // --- The rules and branches the jobs rest on ---

    [Fact]
    public void Numbers_are_normalised_with_helper_texts()
    {
        // Seven digits are too few. Eleven digits are accepted only when the first one is 1.
        _vm.NewSmsPhoneNumber = "555-0100";
        Assert.StartsWith("Enter a valid US phone number", _vm.NewSmsWillBeSentToMessage);
        _vm.NewSmsPhoneNumber = "25550100009";
        Assert.False(_vm.IsNewSmsPhoneNumberValid);
        _vm.NewSmsPhoneNumber = "15550100009";
        Assert.Equal("Will be sent to +15550100009", _vm.NewSmsWillBeSentToMessage);
        // Blank input shows no helper text at all.
        _vm.NewSmsPhoneNumber = " ";
        Assert.Equal("", _vm.NewSmsWillBeSentToMessage);
    }

    [Fact]
    public async Task A_lookup_answer_for_a_number_since_edited_is_dropped()
    {
        // The valid number starts a lookup; the edit to an invalid number comes before the answer.
        _vm.NewSmsPhoneNumber = "5550109999";
        _vm.NewSmsPhoneNumber = "555";
        // This gives the lookup time to answer; its result must not replace the invalid-number
        // message.
        await Task.Delay(500);
        Assert.StartsWith("Enter a valid", _vm.NewSmsWillBeSentToMessage);
    }

    [Fact]
    public void Amount_text_that_does_not_parse_gives_zero()
    {
        _vm.PaymentRequestAmountText = "12.34";
        Assert.Equal(12.34m, _vm.PaymentRequestAmount);
        _vm.PaymentRequestAmountText = "abc";
        // Text that does not parse gives 0.
        Assert.Equal(0m, _vm.PaymentRequestAmount);
    }

    [Fact]
    public void Commands_run_only_when_their_rules_allow()
    {
        // There is no message yet. Start-now below needs only a message, even with no tags ticked.
        Assert.False(_vm.StartCampaignCommand.CanExecute(null));
        _vm.CampaignMessage = "Hi";
        Assert.True(_vm.StartCampaignNowCommand.CanExecute(null));
        // The seeded campaign is Pending, so it can be sent.
        _vm.SelectedCampaign = _vm.Campaigns[0];
        Assert.True(_vm.SendPendingCampaignCommand.CanExecute(null));
        _vm.SelectedCampaign = new Campaign { Id = 9, Status = "Running" };
        Assert.False(_vm.SendPendingCampaignCommand.CanExecute(null));

        _vm.SelectedScript = _vm.Scripts[0];
        Assert.False(_vm.UseScriptCommand.CanExecute(null));
        _vm.IsNewMessageVisible = true;
        Assert.True(_vm.UseScriptCommand.CanExecute(null));

        _vm.PaymentRequestPhoneNumber = "5550100004";
        _vm.PaymentRequestAmountText = "5";
        // A payment request also needs a reference before it can be sent.
        Assert.False(_vm.SendPaymentRequestCommand.CanExecute(null));
        _vm.PaymentRequestReference = "R1";
        Assert.True(_vm.SendPaymentRequestCommand.CanExecute(null));
    }

    [Fact]
    public void Only_a_refresh_of_the_running_campaign_updates_its_counts()
    {
        // Selecting a Running campaign makes it the active one.
        _vm.SelectedCampaign = new Campaign { Id = 7, Status = "Running", SentCount = 1, TotalRecipients = 5 };
        Assert.True(_vm.IsCampaignRunning);
        // The same id updates the counts; a different id leaves campaign 7 active, with 4 sent.
        _vm.SelectedCampaign = new Campaign { Id = 7, Status = "Running", SentCount = 4, TotalRecipients = 5 };
        Assert.Equal((4, 5), (_vm.ActiveCampaignSent, _vm.ActiveCampaignTotal));
        _vm.SelectedCampaign = new Campaign { Id = 8, Status = "Running", SentCount = 2, TotalRecipients = 2 };
        Assert.Equal((7, 4), (_vm.ActiveCampaign?.Id, _vm.ActiveCampaignSent));
    }

    [Fact]
    public async Task Agent_names_differing_in_case_send_nothing_and_unassigned_turns_grey()
    {
        var thread = _vm.SelectedThread = _vm.CurrentThreads.Single(t => t.Id == 1);
        // A name that differs only in case from thread 1's agent changes nothing.
        _vm.SelectedAgent = new Agent { FriendlyName = "ALICE" };
        Assert.Equal("Alice", thread.AssignedTo);

        _vm.SelectedAgent = new Agent { FriendlyName = "unassigned" };
        // An unassigned thread turns grey, and "unassigned" is the name stored on the server.
        await Until(() => thread.AssignedToColor == "#808080");
        Assert.Equal("unassigned", (await ServerThread(1)).AssignedTo);
    }

    [Fact]
    public async Task A_server_failure_leaves_the_state_consistent()
    {
        // With the server stopped, every call fails, and each DataService callback receives null.
        await _server.StopAsync();
        _vm.SelectedThread = _vm.CurrentThreads.Single(t => t.Id == 3);
        _vm.SelectedAgent = _vm.Agents!.Single(a => a.FriendlyName == "Alice");
        await Until(() => _vm.ExternalApiErrorText is not null && !_vm.IsExternalApiLoading);
        Assert.Empty(_vm.ExternalApiRows!);

        _vm.SearchTerm = "invoice";
        await Until(() => !string.IsNullOrEmpty(_vm.SearchMessagesErrorText) && !_vm.IsSearchingMessages);
        Assert.Empty(_vm.SearchResults);
        // The threads from the first load remain in place.
        Assert.Equal(3, _vm.CurrentThreads.Count);
    }
}
