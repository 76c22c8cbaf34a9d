/*
 * Loyalty models: a customer's account with tier and points, the paged account list, program-wide
 * stats, tier definitions, and an account's transaction history, all as read by the engagement
 * calls of CommerceApiClient.
 */
namespace MelnoLia.Commerce.Admin.Models;

public class LoyaltyAccount
{
    public Guid CustomerId { get; set; }
    public string? CustomerName { get; set; }
    public string? CustomerEmail { get; set; }
    public string Tier { get; set; } = "";
    public int PointsBalance { get; set; }
    public int LifetimePointsEarned { get; set; }
    public decimal PointsValue { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class LoyaltyAccountListResponse
{
    /// <summary>
    /// Nullable, so a response without accounts leaves this null rather than empty.
    /// </summary>
    public List<LoyaltyAccount>? Accounts { get; set; }
}

public class LoyaltyStats
{
    public int TotalAccounts { get; set; }
    public int ActiveAccounts { get; set; }
    /// <summary>
    /// long rather than int, because a sum across all accounts can exceed the int range that a
    /// single balance fits in.
    /// </summary>
    public long TotalPointsCirculating { get; set; }
    public decimal TotalValueRedeemed { get; set; }
    public Dictionary<string, int> AccountsByTier { get; set; } = new();
}

public class TierInfo
{
    public string Name { get; set; } = "";
    public int MinimumLifetimePoints { get; set; }
    public string Description { get; set; } = "";
    public decimal PointsMultiplier { get; set; }
    public List<string> Benefits { get; set; } = new();
}

public class LoyaltyAccountDetail
{
    public List<LoyaltyTransaction> Transactions { get; set; } = new();
}

public class LoyaltyTransaction
{
    public int Points { get; set; }
    public string Description { get; set; } = "";
    public DateTime CreatedAt { get; set; }
}
