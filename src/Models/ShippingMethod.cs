/*
 * Shipping method rates and limits, with derived text for the delivery window.
 */
namespace MelnoLia.Commerce.Admin.Models;

public class ShippingMethod
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string Carrier { get; set; } = "";
    public string? Description { get; set; }
    public decimal BaseCost { get; set; }
    public decimal CostPerKg { get; set; }
    public decimal? FreeShippingThreshold { get; set; }
    /// <summary>Weight in kilograms.</summary>
    public decimal? MaxWeight { get; set; }
    public int EstimatedDaysMin { get; set; }
    public int EstimatedDaysMax { get; set; }
    public int SortOrder { get; set; }
    public bool IsActive { get; set; }
    public bool TrackingAvailable { get; set; }

    /// <summary>The delivery window from the day fields, e.g. "2-4 days" or "1 day".</summary>
    public string EstimatedDelivery => EstimatedDaysMax > EstimatedDaysMin
        ? $"{EstimatedDaysMin}-{EstimatedDaysMax} days"
        : EstimatedDaysMin == 1 ? "1 day" : $"{EstimatedDaysMin} days";
}
