/*
 * Payment method settings with a display order, an optional flat fee and an optional percentage
 * fee.
 */
namespace MelnoLia.Commerce.Admin.Models;

public class PaymentMethod
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string Code { get; set; } = "";
    public string? Description { get; set; }
    /// <summary>0 online, 1 bank transfer, 2 cash, 3 crypto, 4 other.</summary>
    public int Type { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsDefault { get; set; }
    public int SortOrder { get; set; }
    public string? IconUrl { get; set; }
    public string? InstructionsHtml { get; set; }
    public decimal? FixedFee { get; set; }
    public decimal? PercentageFee { get; set; }
}
