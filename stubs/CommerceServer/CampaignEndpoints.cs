// Stand-in for the Commerce Server: gift cards and email campaigns.
using MelnoLia.Commerce.Admin.Models;

namespace CommerceServer;

public partial class Store
{
    public List<GiftCard> GiftCards { get; set; } = new();
    public List<EmailCampaign> EmailCampaigns { get; set; } = new();
}

public record GiftCardDeactivation(string? Reason);

public record CampaignSchedule(DateTime ScheduledAt);

public static class CampaignEndpoints
{
    /// <summary>The audience words a campaign may target, and which customers each one reaches.</summary>
    private static readonly Dictionary<string, Func<Customer, bool>> Audiences = new()
    {
        ["all"] = c => c.IsActive,
        ["subscribers"] = c => c.IsActive && c.AcceptsMarketing
    };

    /// <summary>Each status change a campaign action makes; any other is refused.</summary>
    private static readonly Dictionary<string, (string From, string To)> Transitions = new()
    {
        ["send"] = ("draft", "sending"),
        ["schedule"] = ("draft", "scheduled"),
        ["pause"] = ("sending", "paused"),
        ["resume"] = ("paused", "sending"),
        ["cancel"] = ("scheduled", "cancelled")
    };

    public static void MapCampaignEndpoints(this WebApplication app)
    {
        app.MapGet("/api/giftcards", (Store store) =>
        {
            lock (store.Sync)
                return Results.Ok(store.GiftCards.Select(Balanced).OrderByDescending(c => c.CreatedAt).ToList());
        });

        app.MapGet("/api/giftcards/stats", (Store store) =>
        {
            lock (store.Sync)
            {
                var now = DateTime.UtcNow;
                var usable = store.GiftCards.Select(Balanced).Where(c => c.IsActive && !(c.ExpiresAt < now)).ToList();
                return Results.Ok(new GiftCardStats
                {
                    TotalCards = store.GiftCards.Count,
                    ActiveCards = usable.Count(c => c.CurrentBalance > 0),
                    TotalValueIssued = store.GiftCards.Sum(c => c.InitialBalance),
                    OutstandingLiability = usable.Sum(c => c.CurrentBalance)
                });
            }
        });

        app.MapGet("/api/giftcards/{id:guid}", (Store store, Guid id) =>
        {
            lock (store.Sync)
            {
                var card = store.GiftCards.FirstOrDefault(c => c.Id == id);
                return card == null ? Results.NotFound() : Results.Ok(Balanced(card));
            }
        });

        app.MapPost("/api/giftcards", (Store store, CreateGiftCardRequest request) =>
        {
            if (request.Amount <= 0)
                return Results.BadRequest(new { error = "Amount must be greater than zero" });
            lock (store.Sync)
            {
                var now = DateTime.UtcNow;
                var card = new GiftCard
                {
                    Id = Guid.NewGuid(),
                    Code = NewCode(store),
                    InitialBalance = request.Amount,
                    RecipientEmail = request.RecipientEmail,
                    RecipientName = request.RecipientName,
                    SenderName = request.SenderName,
                    Message = request.Message,
                    AdminNotes = request.AdminNotes,
                    IsActive = true,
                    DeliveryDate = request.DeliveryDate,
                    ExpiresAt = request.ExpiresAt is { } expires ? DateTime.SpecifyKind(expires, DateTimeKind.Utc) : now.AddMonths(24),
                    CreatedAt = now,
                    Transactions = { new GiftCardTransaction { CreatedAt = now, Amount = request.Amount, TransactionType = "issue", Description = "Card issued" } }
                };
                store.GiftCards.Add(card);
                return Results.Created($"/api/giftcards/{card.Id}", Balanced(card));
            }
        });

        app.MapPost("/api/giftcards/{id:guid}/deactivate", (Store store, Guid id, GiftCardDeactivation body) =>
        {
            lock (store.Sync)
            {
                var card = store.GiftCards.FirstOrDefault(c => c.Id == id);
                if (card == null)
                    return Results.NotFound();
                card.IsActive = false;
                card.AdminNotes = $"{card.AdminNotes}\nDeactivated {DateTime.UtcNow:yyyy-MM-dd}: {body.Reason}".Trim();
                return Results.Ok(Balanced(card));
            }
        });

        app.MapPost("/api/giftcards/{id:guid}/reactivate", (Store store, Guid id) =>
        {
            lock (store.Sync)
            {
                var card = store.GiftCards.FirstOrDefault(c => c.Id == id);
                if (card == null)
                    return Results.NotFound();
                card.IsActive = true;
                return Results.Ok(Balanced(card));
            }
        });

        app.MapGet("/api/email-campaigns", (Store store, string? status, string? search, int? page, int? pageSize) =>
        {
            lock (store.Sync)
            {
                var size = pageSize is > 0 ? pageSize.Value : 20;
                var found = store.EmailCampaigns
                    .Where(c => string.IsNullOrEmpty(status) || c.Status == status)
                    .Where(c => string.IsNullOrEmpty(search)
                        || c.Name.Contains(search, StringComparison.OrdinalIgnoreCase)
                        || c.Subject.Contains(search, StringComparison.OrdinalIgnoreCase))
                    .ToList();
                return Results.Ok(new
                {
                    campaigns = found.Skip((Math.Max(page ?? 1, 1) - 1) * size).Take(size).ToList(),
                    totalCount = found.Count
                });
            }
        });

        app.MapGet("/api/email-campaigns/stats", (Store store) =>
        {
            lock (store.Sync)
            {
                var sent = store.EmailCampaigns.Where(c => c.SentCount > 0).ToList();
                return Results.Ok(new EmailCampaignStats
                {
                    TotalCampaigns = store.EmailCampaigns.Count,
                    TotalEmailsSent = sent.Sum(c => c.SentCount),
                    AverageOpenRate = sent.Count == 0 ? 0 : Math.Round(sent.Average(c => c.OpenRate), 1),
                    AverageClickRate = sent.Count == 0 ? 0 : Math.Round(sent.Average(c => c.ClickRate), 1)
                });
            }
        });

        app.MapGet("/api/email-campaigns/{id:guid}", (Store store, Guid id) =>
        {
            lock (store.Sync)
            {
                var campaign = store.EmailCampaigns.FirstOrDefault(c => c.Id == id);
                return campaign == null ? Results.NotFound() : Results.Ok(campaign);
            }
        });

        app.MapPost("/api/email-campaigns", (Store store, EmailCampaign body) =>
        {
            if (Invalid(body) is { } error)
                return Results.BadRequest(new { error });
            lock (store.Sync)
            {
                var campaign = new EmailCampaign { Id = Guid.NewGuid(), Name = body.Name, Subject = body.Subject, TargetAudience = body.TargetAudience, Status = "draft" };
                store.EmailCampaigns.Add(campaign);
                return Results.Created($"/api/email-campaigns/{campaign.Id}", campaign);
            }
        });

        app.MapPut("/api/email-campaigns/{id:guid}", (Store store, Guid id, EmailCampaign body) =>
        {
            if (Invalid(body) is { } error)
                return Results.BadRequest(new { error });
            lock (store.Sync)
            {
                var campaign = store.EmailCampaigns.FirstOrDefault(c => c.Id == id);
                if (campaign == null)
                    return Results.NotFound();
                campaign.Name = body.Name;
                campaign.Subject = body.Subject;
                campaign.TargetAudience = body.TargetAudience;
                return Results.Ok(campaign);
            }
        });

        app.MapPost("/api/email-campaigns/{id:guid}/duplicate", (Store store, Guid id) =>
        {
            lock (store.Sync)
            {
                var source = store.EmailCampaigns.FirstOrDefault(c => c.Id == id);
                if (source == null)
                    return Results.NotFound();
                var copy = new EmailCampaign { Id = Guid.NewGuid(), Name = $"{source.Name} (Copy)", Subject = source.Subject, TargetAudience = source.TargetAudience, Status = "draft" };
                store.EmailCampaigns.Add(copy);
                return Results.Created($"/api/email-campaigns/{copy.Id}", copy);
            }
        });

        app.MapPost("/api/email-campaigns/{id:guid}/schedule", (Store store, Guid id, CampaignSchedule body) =>
            Move(store, id, "schedule", c => c.ScheduledAt = body.ScheduledAt));

        app.MapPost("/api/email-campaigns/{id:guid}/{action}", (Store store, Guid id, string action) => Move(store, id, action));

        app.MapDelete("/api/email-campaigns/{id:guid}", (Store store, Guid id) =>
        {
            lock (store.Sync)
            {
                var campaign = store.EmailCampaigns.FirstOrDefault(c => c.Id == id);
                if (campaign == null)
                    return Results.NotFound();
                if (campaign.Status != "draft")
                    return Results.BadRequest(new { error = "Only draft campaigns can be deleted" });
                store.EmailCampaigns.Remove(campaign);
                return Results.Ok(new { });
            }
        });
    }

    /// <summary>Orders the card's transactions by time and works out each balance from them.</summary>
    private static GiftCard Balanced(GiftCard card)
    {
        var balance = 0m;
        card.Transactions.Sort((a, b) => a.CreatedAt.CompareTo(b.CreatedAt));
        foreach (var tx in card.Transactions)
            tx.BalanceAfter = balance += tx.Amount;
        card.CurrentBalance = balance;
        return card;
    }

    /// <summary>A code no other card has, e.g. GC-7KQ2-M4XD-9PRT.</summary>
    private static string NewCode(Store store)
    {
        const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        string code;
        do
            code = "GC-" + string.Join("-", Enumerable.Range(0, 3).Select(_ => new string(Random.Shared.GetItems(chars.AsSpan(), 4))));
        while (store.GiftCards.Any(c => c.Code == code));
        return code;
    }

    private static string? Invalid(EmailCampaign campaign) =>
        string.IsNullOrWhiteSpace(campaign.Name) ? "Name is required"
        : string.IsNullOrWhiteSpace(campaign.Subject) ? "Subject is required"
        : !Audiences.ContainsKey(campaign.TargetAudience) ? $"Unknown audience '{campaign.TargetAudience}'"
        : null;

    /// <summary>
    /// Applies one status change. This stand-in's mailer delivers at once, so a campaign that
    /// starts or resumes sending goes straight on to sent, counting the customers of its audience.
    /// </summary>
    private static IResult Move(Store store, Guid id, string action, Action<EmailCampaign>? apply = null)
    {
        lock (store.Sync)
        {
            var campaign = store.EmailCampaigns.FirstOrDefault(c => c.Id == id);
            if (campaign == null || !Transitions.TryGetValue(action, out var move))
                return Results.NotFound();
            if (campaign.Status != move.From)
                return Results.BadRequest(new { error = $"A {campaign.Status} campaign cannot {action}" });
            apply?.Invoke(campaign);
            campaign.Status = move.To;
            if (campaign.Status == "sending")
            {
                campaign.SentCount = Audiences.TryGetValue(campaign.TargetAudience, out var reached) ? store.Customers.Count(reached) : 0;
                campaign.CompletedAt = DateTime.UtcNow;
                campaign.Status = "sent";
            }
            return Results.Ok(campaign);
        }
    }
}
