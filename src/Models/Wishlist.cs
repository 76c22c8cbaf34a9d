/*
 * A customer's wishlist and its items, each item with an optional price and its own alert flags.
 */
namespace MelnoLia.Commerce.Admin.Models;

public class Wishlist
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// A separate field from Items; nothing here keeps it equal to Items.Count.
    /// </summary>
    public int ItemCount { get; set; }
    public DateTime CreatedAt { get; set; }
    public bool IsDefault { get; set; }
    public bool IsPublic { get; set; }
    public List<WishlistItem> Items { get; set; } = new();
}

public class WishlistItem
{
    public string ProductName { get; set; } = "";
    /// <summary>An image URL.</summary>
    public string? ProductImage { get; set; }
    public string? ProductSku { get; set; }
    public string? VariantName { get; set; }
    public string? Note { get; set; }
    public decimal? ProductPrice { get; set; }
    /// <summary>Shown as that many stars.</summary>
    public int Priority { get; set; }
    public bool NotifyOnPriceDrop { get; set; }
    public bool NotifyOnBackInStock { get; set; }
    public DateTime AddedAt { get; set; }
}
