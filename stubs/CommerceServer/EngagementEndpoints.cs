// Stand-in for the Commerce Server: loyalty program and referrals.
// Loyalty balances, lifetime points and tiers are computed from each account's transactions;
// referral figures from the referrals.
using MelnoLia.Commerce.Admin.Models;

namespace CommerceServer;

public partial class Store
{
    public List<LoyaltyMember> LoyaltyAccounts { get; set; } = new();
    public decimal LoyaltyPointValue { get; set; } = 0.01m;
    public List<TierInfo> LoyaltyTiers { get; set; } = new()
    {
        new() { Name = "bronze", MinimumLifetimePoints = 0, Description = "Every member starts here", PointsMultiplier = 1m, Benefits = { "1 point per £1 spent" } },
        new() { Name = "silver", MinimumLifetimePoints = 1000, Description = "For regular customers", PointsMultiplier = 1.2m, Benefits = { "Birthday bonus" } },
        new() { Name = "gold", MinimumLifetimePoints = 5000, Description = "For loyal customers", PointsMultiplier = 1.5m, Benefits = { "Birthday bonus", "Free shipping" } },
        new() { Name = "platinum", MinimumLifetimePoints = 10000, Description = "Our best customers", PointsMultiplier = 2m, Benefits = { "Birthday bonus", "Free shipping", "Early access to sales" } }
    };
    public List<Referral> Referrals { get; set; } = new();
    public ReferralConfig ReferralConfig { get; set; } = new() { ReferrerReward = 10m, ReferredReward = 5m, MinimumOrderValue = 25m, QualificationDays = 30, RewardType = "store_credit" };
}

/// <summary>A loyalty account as the server keeps it: everything else is computed from Transactions.</summary>
public class LoyaltyMember
{
    public Guid CustomerId { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAt { get; set; }
    public List<PointsTransaction> Transactions { get; set; } = new();
}

/// <summary>Type "earn" counts towards lifetime points; "redeem" and "adjust" change only the balance.</summary>
public class PointsTransaction : LoyaltyTransaction
{
    public string Type { get; set; } = "earn";
}

public record PointsRequest(int Points, string? Reason);

public static class EngagementEndpoints
{
    public static void MapEngagementEndpoints(this WebApplication app)
    {
        app.MapGet("/api/loyalty/accounts", (Store store, string? tier, string? search, int? minPoints, int? maxPoints, int? page, int? pageSize, string? sortBy, bool? sortDesc) =>
        {
            lock (store.Sync)
            {
                var accounts = store.LoyaltyAccounts.Select(m => ToAccount(store, m))
                    .Where(a => string.IsNullOrEmpty(tier) || a.Tier == tier)
                    .Where(a => string.IsNullOrEmpty(search) || $"{a.CustomerName} {a.CustomerEmail}".Contains(search, StringComparison.OrdinalIgnoreCase))
                    .Where(a => (minPoints == null || a.PointsBalance >= minPoints) && (maxPoints == null || a.PointsBalance <= maxPoints));
                // createdAt is the only sort the page asks for.
                accounts = sortDesc ?? true ? accounts.OrderByDescending(a => a.CreatedAt) : accounts.OrderBy(a => a.CreatedAt);
                var size = pageSize ?? 20;
                return Results.Ok(new LoyaltyAccountListResponse { Accounts = accounts.Skip((Math.Max(page ?? 1, 1) - 1) * size).Take(size).ToList() });
            }
        });

        app.MapGet("/api/loyalty/stats", (Store store) =>
        {
            lock (store.Sync)
            {
                var accounts = store.LoyaltyAccounts.Select(m => ToAccount(store, m)).ToList();
                return Results.Ok(new LoyaltyStats
                {
                    TotalAccounts = accounts.Count,
                    ActiveAccounts = accounts.Count(a => a.IsActive),
                    TotalPointsCirculating = accounts.Sum(a => (long)a.PointsBalance),
                    TotalValueRedeemed = -store.LoyaltyAccounts.SelectMany(m => m.Transactions).Where(t => t.Type == "redeem").Sum(t => t.Points) * store.LoyaltyPointValue,
                    AccountsByTier = store.LoyaltyTiers.OrderBy(t => t.MinimumLifetimePoints).ToDictionary(t => t.Name, t => accounts.Count(a => a.Tier == t.Name))
                });
            }
        });

        app.MapGet("/api/loyalty/tiers", (Store store) =>
        {
            lock (store.Sync)
                return Results.Ok(store.LoyaltyTiers.OrderBy(t => t.MinimumLifetimePoints).ToList());
        });

        app.MapGet("/api/loyalty/accounts/{customerId:guid}", (Store store, Guid customerId, int? transactionLimit) =>
        {
            lock (store.Sync)
            {
                var member = store.LoyaltyAccounts.FirstOrDefault(m => m.CustomerId == customerId);
                if (member == null)
                    return Results.NotFound(new { error = "Loyalty account not found" });
                return Results.Ok(new LoyaltyAccountDetail
                {
                    Transactions = member.Transactions.OrderByDescending(t => t.CreatedAt).Take(transactionLimit ?? 50).ToList<LoyaltyTransaction>()
                });
            }
        });

        app.MapPost("/api/loyalty/accounts/{customerId:guid}/award", (Store store, Guid customerId, PointsRequest request) =>
            AddPoints(store, customerId, request, "earn"));

        app.MapPost("/api/loyalty/accounts/{customerId:guid}/adjust", (Store store, Guid customerId, PointsRequest request) =>
            AddPoints(store, customerId, request, "adjust"));

        app.MapGet("/api/referrals", (Store store, string? status, DateTime? fromDate, DateTime? toDate, int? page, int? pageSize, string? sortBy, bool? sortDesc) =>
        {
            lock (store.Sync)
            {
                var referrals = store.Referrals
                    .Where(r => string.IsNullOrEmpty(status) || r.Status == status)
                    .Where(r => fromDate == null || r.CreatedAt >= fromDate)
                    // The To date takes in its whole day.
                    .Where(r => toDate == null || r.CreatedAt < toDate.Value.Date.AddDays(1));
                // createdAt is the only sort the page asks for.
                referrals = sortDesc ?? true ? referrals.OrderByDescending(r => r.CreatedAt) : referrals.OrderBy(r => r.CreatedAt);
                var size = pageSize ?? 20;
                return Results.Ok(new ReferralListResponse { Referrals = referrals.Skip((Math.Max(page ?? 1, 1) - 1) * size).Take(size).ToList() });
            }
        });

        app.MapGet("/api/referrals/stats", (Store store) =>
        {
            lock (store.Sync)
            {
                var referrals = store.Referrals;
                return Results.Ok(new ReferralStats
                {
                    // Each referrer holds one code.
                    TotalReferralCodes = referrals.Select(r => r.ReferrerEmail ?? r.ReferrerName).Distinct().Count(),
                    TotalReferrals = referrals.Count,
                    PendingReferrals = referrals.Count(r => r.Status == "pending"),
                    QualifiedReferrals = referrals.Count(r => r.Status == "qualified"),
                    RewardedReferrals = referrals.Count(r => r.Status == "rewarded"),
                    TotalRewardsIssued = referrals.Sum(r => (r.ReferrerRewardIssued ? r.ReferrerReward : 0) + (r.ReferredRewardIssued ? r.ReferredReward : 0))
                });
            }
        });

        app.MapGet("/api/referrals/config", (Store store) =>
        {
            lock (store.Sync)
                return Results.Ok(store.ReferralConfig);
        });
    }

    /// <summary>Award takes positive points; adjust takes signed, non-zero points and never leaves the balance negative.</summary>
    private static IResult AddPoints(Store store, Guid customerId, PointsRequest request, string type)
    {
        lock (store.Sync)
        {
            var member = store.LoyaltyAccounts.FirstOrDefault(m => m.CustomerId == customerId);
            if (member == null)
                return Results.NotFound(new { error = "Loyalty account not found" });
            if (string.IsNullOrWhiteSpace(request.Reason))
                return Results.BadRequest(new { error = "A reason is required" });
            if (type == "earn" ? request.Points <= 0 : request.Points == 0)
                return Results.BadRequest(new { error = type == "earn" ? "Points must be positive" : "Points must not be zero" });
            if (member.Transactions.Sum(t => t.Points) + request.Points < 0)
                return Results.BadRequest(new { error = "The balance cannot go below zero" });
            var transaction = new PointsTransaction { Points = request.Points, Description = request.Reason, Type = type, CreatedAt = DateTime.UtcNow };
            member.Transactions.Add(transaction);
            return Results.Ok(transaction);
        }
    }

    private static LoyaltyAccount ToAccount(Store store, LoyaltyMember member)
    {
        var customer = store.Customers.FirstOrDefault(c => c.Id == member.CustomerId);
        var balance = member.Transactions.Sum(t => t.Points);
        var lifetime = member.Transactions.Where(t => t.Type == "earn").Sum(t => t.Points);
        return new LoyaltyAccount
        {
            CustomerId = member.CustomerId,
            CustomerName = customer?.FullName,
            CustomerEmail = customer?.Email,
            Tier = store.LoyaltyTiers.OrderBy(t => t.MinimumLifetimePoints).LastOrDefault(t => t.MinimumLifetimePoints <= lifetime)?.Name ?? "",
            PointsBalance = balance,
            LifetimePointsEarned = lifetime,
            PointsValue = balance * store.LoyaltyPointValue,
            IsActive = member.IsActive,
            CreatedAt = member.CreatedAt
        };
    }
}
