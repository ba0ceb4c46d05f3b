// A stand-in for the SMS service's back end, and nothing more: the real HTTP API cannot be had here.
// It keeps a little seed data in memory and serves every call of the app's DataService and the
// company's external-info API, doing the work on what it holds. It has no realtime channel, so a
// sent campaign stays "Running": the real back end finishes runs on its own.
using System.Text.RegularExpressions;

namespace QuavoRix.Stubs.Server;

public static class BackEndStub
{
    record Tag(int Id, string Title);
    record Contact(int Id, string Name, string Phone, int[] TagIds);
    record Message(string PhoneNumber, string Body, DateTime DateSent);
    record ThreadUpdate(bool IsRead, string? AssignedTo, string? Status);
    record Script(int Id, string Name, string Text);
    record NewCampaign(string? Name, string? Message, int[]? TagIds);
    record PaymentRequest(string PhoneNumber, decimal Amount, string Reference);

    class Thread
    {
        public int Id { get; init; }
        public string PhoneNumber { get; init; } = "";
        public string AssignedTo { get; set; } = "";
        public bool IsRead { get; set; }
        public string? Status { get; set; }
        public List<Message> Messages = [];
        public object View => new { Id, PhoneNumber, AssignedTo, IsRead, Status, LastMessageBody = Messages[^1].Body, LastMessageReceivedDate = Messages[^1].DateSent };
    }

    class Campaign
    {
        public int Id { get; init; }
        public string? Name { get; init; }
        public string Message { get; init; } = "";
        public int[] TagIds { get; init; } = [];
        public string Status { get; set; } = "Pending";
        public int SentCount { get; set; }
        public int TotalRecipients { get; set; }
    }

    static readonly object[] Agents = [new { FriendlyName = "Alice", HexColor = "#1E90FF" }, new { FriendlyName = "Bob", HexColor = "#2E8B57" }, new { FriendlyName = "Carol", HexColor = "#C71585" }];
    static readonly Tag[] Tags = [new(1, "VIP"), new(2, "Newsletter"), new(3, "Overdue")];
    static readonly Contact[] Contacts = [new(1, "Dana Reyes", "+15550100001", [1]), new(2, "Eli Park", "+15550100002", [2]), new(3, "Fay Ortiz", "+15550100003", [1, 2]), new(4, "Gus Lee", "+15550100004", [])];
    // The carrier's line type of the numbers it knows.
    static readonly Dictionary<string, string> LineTypes = new() { ["+15550100001"] = "mobile", ["+15550100002"] = "landline", ["+15550100003"] = "mobile", ["+15550100004"] = "voip" };

    static string E164(string? phone)
    {
        var digits = Regex.Replace(phone ?? "", "[^0-9]", "");
        return "+" + (digits.Length == 10 ? "1" + digits : digits);
    }

    static List<Contact> Recipients(int[] tagIds) => Contacts.Where(c => c.TagIds.Intersect(tagIds).Any()).ToList();

    public static WebApplication Build(params string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        List<Thread> threads = [];
        List<Script> scripts = [new(1, "Greeting", "Hello, thanks for reaching out!"), new(2, "Invoice reminder", "Your invoice is ready to view."), new(3, "Closing hours", "We are closed on Sundays.")];
        List<Campaign> campaigns = [new() { Id = 1, Name = "Spring sale", Message = "20% off this week", TagIds = [1], TotalRecipients = Recipients([1]).Count }];
        List<PaymentRequest> payments = [];
        var gate = new object();

        // Adds a message to the number's thread, made when there is none.
        Thread AddMessage(string phoneNumber, string body, DateTime date)
        {
            var thread = threads.FirstOrDefault(t => t.PhoneNumber == phoneNumber);
            if (thread is null)
                threads.Add(thread = new Thread { Id = threads.Count + 1, PhoneNumber = phoneNumber });
            thread.Messages.Add(new Message(phoneNumber, body, date));
            thread.IsRead = false;
            return thread;
        }

        var day = new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc);
        AddMessage("+15550100001", "Is my invoice ready?", day).AssignedTo = "Alice";
        AddMessage("+15550100003", "Thanks for the payment", day.AddHours(2)).IsRead = true;
        AddMessage("+15550100009", "Wrong number? Who is this", day.AddHours(1)).AssignedTo = "Bob";

        app.MapGet("/api/company", (HttpRequest request) => new { ExternalApiUrl = $"{request.Scheme}://{request.Host}/external/contact-info" });
        app.MapGet("/api/agents", () => Agents);
        app.MapGet("/api/tags", () => Tags);
        app.MapGet("/api/contacts", () => Contacts.Select(c => new { c.Id, c.Name, c.Phone }));
        app.MapPost("/api/contacts/tags", (int[] ids) => Contacts.Where(c => ids.Contains(c.Id))
            .ToDictionary(c => c.Id, c => Tags.Where(t => c.TagIds.Contains(t.Id))));
        app.MapGet("/api/lookup/{number}", (string number) => new { Number = number, LineType = LineTypes.GetValueOrDefault(E164(number)) });

        app.MapGet("/api/threads", () => { lock (gate) return threads.Select(t => t.View).ToList(); });
        app.MapPut("/api/threads/{id:int}", (int id, ThreadUpdate update) =>
        {
            lock (gate)
            {
                if (threads.FirstOrDefault(t => t.Id == id) is not { } thread)
                    return Results.NotFound();
                (thread.IsRead, thread.AssignedTo, thread.Status) = (update.IsRead, update.AssignedTo ?? "", update.Status);
                return Results.Ok(thread.View);
            }
        });
        app.MapGet("/api/messages/search", (string term) =>
        {
            lock (gate)
                return threads.SelectMany(t => t.Messages).Where(m => m.Body.Contains(term, StringComparison.OrdinalIgnoreCase)).ToList();
        });

        app.MapGet("/api/scripts", () => { lock (gate) return scripts.ToList(); });
        app.MapPost("/api/scripts", (Script script) =>
        {
            lock (gate)
            {
                scripts.Add(script = script with { Id = scripts.Max(s => s.Id) + 1 });
                return script;
            }
        });
        app.MapPut("/api/scripts/{id:int}", (int id, Script script) =>
        {
            lock (gate)
            {
                var index = scripts.FindIndex(s => s.Id == id);
                if (index < 0)
                    return Results.NotFound();
                return Results.Ok(scripts[index] = script with { Id = id });
            }
        });

        app.MapGet("/api/campaigns", () => { lock (gate) return campaigns.ToList(); });
        app.MapPost("/api/campaigns", (NewCampaign request) =>
        {
            if (string.IsNullOrWhiteSpace(request.Message))
                return Results.BadRequest("A campaign needs a message.");
            lock (gate)
            {
                var tagIds = request.TagIds ?? [];
                campaigns.Add(new Campaign { Id = campaigns.Count + 1, Name = request.Name, Message = request.Message, TagIds = tagIds, TotalRecipients = Recipients(tagIds).Count });
                return Results.Ok(campaigns[^1]);
            }
        });
        app.MapPost("/api/campaigns/{id:int}/send", (int id) =>
        {
            lock (gate)
            {
                if (campaigns.FirstOrDefault(c => c.Id == id) is not { } campaign)
                    return Results.NotFound();
                if (campaign.Status != "Pending")
                    return Results.Conflict("Only a pending campaign can be sent.");
                var recipients = Recipients(campaign.TagIds);
                foreach (var contact in recipients)
                {
                    AddMessage(contact.Phone, campaign.Message, DateTime.UtcNow);
                    campaign.SentCount++;
                }
                (campaign.TotalRecipients, campaign.Status) = (recipients.Count, "Running");
                return Results.Ok(campaign);
            }
        });

        app.MapPost("/api/payment-requests", (PaymentRequest request) =>
        {
            if (request.Amount <= 0 || string.IsNullOrWhiteSpace(request.Reference) || E164(request.PhoneNumber).Length != 12)
                return Results.BadRequest("A check request needs a US number, an amount above 0 and a reference.");
            lock (gate)
            {
                payments.Add(request);
                AddMessage(E164(request.PhoneNumber), $"Check request for ${request.Amount:0.00} ({request.Reference})", DateTime.UtcNow);
                return Results.Ok(new { Id = payments.Count, request.PhoneNumber, request.Amount, request.Reference });
            }
        });

        // The company's external-info API: the fields of the contact with the number.
        app.MapGet("/external/contact-info", (string phone) =>
            Contacts.FirstOrDefault(c => c.Phone == E164(phone)) is not { } contact ? (object)new { } : new
            {
                contact.Name, contact.Phone, LineType = LineTypes.GetValueOrDefault(contact.Phone) ?? "unknown",
                Tags = string.Join(", ", Tags.Where(t => contact.TagIds.Contains(t.Id)).Select(t => t.Title)),
            });
        return app;
    }
}
