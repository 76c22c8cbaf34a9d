/*
 * Discount code settings plus three computed checks against the current UTC time and the usage
 * count kept by the server.
 */
namespace MelnoLia.Commerce.Admin.Models;

public class DiscountCode
{
    public Guid Id { get; set; }
    public string Code { get; set; } = "";
    public string? Description { get; set; }
    public DiscountType Type { get; set; }
    public decimal Value { get; set; }
    public decimal? MaximumDiscountAmount { get; set; }
    public decimal? MinimumOrderValue { get; set; }
    /// <summary>Null means no limit.</summary>
    public int? UsageLimit { get; set; }
    public int? UsageLimitPerCustomer { get; set; }
    /// <summary>Kept by the server.</summary>
    public int TimesUsed { get; set; }
    public DateTime? StartsAt { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public bool IsActive { get; set; }
    public bool FirstTimeCustomerOnly { get; set; }
    /// <summary>
    /// A null ExpiresAt makes the lifted comparison false, so a code without an end date never
    /// counts as expired. Values are compared with UtcNow as they stand, whatever their Kind.
    /// </summary>
    public bool IsExpired => ExpiresAt < DateTime.UtcNow;
    public bool IsNotYetActive => StartsAt > DateTime.UtcNow;
    /// <summary>
    /// With UsageLimit 100 and TimesUsed 100 this is true; a null limit always gives false.
    /// </summary>
    public bool IsUsageLimitReached => UsageLimit.HasValue && TimesUsed >= UsageLimit;
}

public enum DiscountType
{
    /// <summary>
    /// Explicit numbers keep each member's value fixed if members are added or reordered.
    /// </summary>
    Percentage = 0,
    FixedAmount = 1,
    FreeShipping = 2
}
