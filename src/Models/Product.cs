/*
 * Product record that the catalog client uses for listing, reading, creating and updating.
 */
namespace MelnoLia.Commerce.Admin.Models;

public class Product
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string Sku { get; set; } = "";
    public string? Slug { get; set; }
    public string? Description { get; set; }
    public string? LongDescription { get; set; }
    public string? MetaTitle { get; set; }
    public string? MetaDescription { get; set; }
    public decimal Price { get; set; }
    public decimal? CompareAtPrice { get; set; }
    public decimal? CostPrice { get; set; }
    /// <summary>Weight in grams.</summary>
    public decimal? Weight { get; set; }
    public int StockQuantity { get; set; }
    /// <summary>
    /// Nullable; null leaves the product without a threshold of its own.
    /// </summary>
    public int? LowStockThreshold { get; set; }
    public bool IsActive { get; set; }
    public bool IsFeatured { get; set; }
    public bool AllowBackorder { get; set; }
    public DateTime CreatedAt { get; set; }
}
