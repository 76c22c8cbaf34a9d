/*
 * Loyalty and referral calls. The two paged lists build their query with
 * QueryHelpers.AddQueryString, which escapes each value and skips entries whose value is null, so
 * unset filters never reach the server. Numbers are written with the invariant culture, and
 * booleans as lowercase text. Referral dates use the sortable "s" form, yyyy-MM-ddTHH:mm:ss, with
 * no offset. Lists and stats go through SendAsync and so pass errors to the caller, while the
 * account detail and the points changes use the Try helpers.
 */
using System.Globalization;
using Microsoft.AspNetCore.WebUtilities;
using MelnoLia.Commerce.Admin.Models;

namespace MelnoLia.Commerce.Admin.Services;

/// <summary>Loyalty accounts, tiers and points; referrals, their stats and the program's configuration.</summary>
public partial class CommerceApiClient
{
    /// <summary>
    /// bool.ToString would give True or False, hence the explicit lowercase strings. With only
    /// minPoints 500 set, page 1, pageSize 20, sortBy "points" and sortDesc false, the path becomes
    /// api/loyalty/accounts?minPoints=500&amp;page=1&amp;pageSize=20&amp;sortBy=points&amp;sortDesc=false.
    /// </summary>
    public Task<LoyaltyAccountListResponse?> GetLoyaltyAccountsAsync(string? tier, string? search, int? minPoints, int? maxPoints, int page, int pageSize, string sortBy, bool sortDesc) =>
        SendAsync<LoyaltyAccountListResponse>(HttpMethod.Get, QueryHelpers.AddQueryString("api/loyalty/accounts", new Dictionary<string, string?>
        {
            ["tier"] = tier,
            ["search"] = search,
            ["minPoints"] = minPoints?.ToString(CultureInfo.InvariantCulture),
            ["maxPoints"] = maxPoints?.ToString(CultureInfo.InvariantCulture),
            ["page"] = page.ToString(CultureInfo.InvariantCulture),
            ["pageSize"] = pageSize.ToString(CultureInfo.InvariantCulture),
            ["sortBy"] = sortBy,
            ["sortDesc"] = sortDesc ? "true" : "false"
        }));

    /// <summary>
    /// Unlike the gift card stats, this uses SendAsync, so a failed call surfaces to the caller
    /// instead of returning null.
    /// </summary>
    public Task<LoyaltyStats?> GetLoyaltyStatsAsync() => SendAsync<LoyaltyStats>(HttpMethod.Get, "api/loyalty/stats");

    public Task<List<TierInfo>> GetLoyaltyTiersAsync() => GetListAsync<TierInfo>("api/loyalty/tiers");

    /// <summary>The account's latest transactions; null on any failure.</summary>
    public Task<LoyaltyAccountDetail?> GetLoyaltyAccountWithTransactionsAsync(Guid customerId, int transactionLimit) =>
        TryGetAsync<LoyaltyAccountDetail>($"api/loyalty/accounts/{customerId}?transactionLimit={transactionLimit}");

    /// <summary>The new transaction, or null on any failure.</summary>
    public Task<LoyaltyTransaction?> AwardBonusPointsAsync(Guid customerId, int points, string reason) =>
        TrySendAsync<LoyaltyTransaction>(HttpMethod.Post, $"api/loyalty/accounts/{customerId}/award", new { points, reason });

    /// <summary>Signed points; the new transaction, or null on any failure (a negative balance included).</summary>
    public Task<LoyaltyTransaction?> AdjustLoyaltyPointsAsync(Guid customerId, int points, string reason) =>
        TrySendAsync<LoyaltyTransaction>(HttpMethod.Post, $"api/loyalty/accounts/{customerId}/adjust", new { points, reason });

    /// <summary>The page passes these by name: keep the parameter names.</summary>
    public Task<ReferralListResponse?> GetReferralsAsync(string? status = null, DateTime? fromDate = null, DateTime? toDate = null, int page = 1, int pageSize = 20, string sortBy = "createdAt", bool sortDesc = true) =>
        SendAsync<ReferralListResponse>(HttpMethod.Get, QueryHelpers.AddQueryString("api/referrals", new Dictionary<string, string?>
        {
            ["status"] = status,
            ["fromDate"] = fromDate?.ToString("s"),
            ["toDate"] = toDate?.ToString("s"),
            ["page"] = page.ToString(CultureInfo.InvariantCulture),
            ["pageSize"] = pageSize.ToString(CultureInfo.InvariantCulture),
            ["sortBy"] = sortBy,
            ["sortDesc"] = sortDesc ? "true" : "false"
        }));

    /// <summary>
    /// Referral stats and configuration also use SendAsync, so the caller must handle a failed call
    /// itself.
    /// </summary>
    public Task<ReferralStats?> GetReferralStatsAsync() => SendAsync<ReferralStats>(HttpMethod.Get, "api/referrals/stats");

    public Task<ReferralConfig?> GetReferralConfigAsync() => SendAsync<ReferralConfig>(HttpMethod.Get, "api/referrals/config");
}
