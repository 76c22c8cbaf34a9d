/*
 * Referral program models: one referral with the reward for each side, the paged list wrapper,
 * aggregate stats and the program's configuration. Each side's reward has its own issued flag, so
 * one side can be paid while the other is still unpaid.
 */
namespace MelnoLia.Commerce.Admin.Models;

public class Referral
{
    public string? ReferrerName { get; set; }
    public string? ReferrerEmail { get; set; }
    public string? ReferredCustomerName { get; set; }
    public string? ReferredCustomerEmail { get; set; }
    public string Status { get; set; } = "";
    public decimal ReferrerReward { get; set; }
    public decimal ReferredReward { get; set; }
    public bool ReferrerRewardIssued { get; set; }
    public bool ReferredRewardIssued { get; set; }
    public DateTime? QualificationDeadline { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class ReferralListResponse
{
    /// <summary>
    /// Nullable, so a response without referrals leaves this null rather than empty.
    /// </summary>
    public List<Referral>? Referrals { get; set; }
}

public class ReferralStats
{
    public int TotalReferralCodes { get; set; }
    public int TotalReferrals { get; set; }
    public int PendingReferrals { get; set; }
    public int QualifiedReferrals { get; set; }
    public int RewardedReferrals { get; set; }
    public decimal TotalRewardsIssued { get; set; }
}

public class ReferralConfig
{
    public decimal ReferrerReward { get; set; }
    public decimal ReferredReward { get; set; }
    public decimal MinimumOrderValue { get; set; }
    public int QualificationDays { get; set; }
    public string RewardType { get; set; } = "";
}
