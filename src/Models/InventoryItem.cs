namespace MelnoLia.Commerce.Admin.Models;

/// <summary>One product's stock figures, as the server computes them.</summary>
public class InventoryItem
{
    public Guid ProductId { get; set; }
    public string ProductName { get; set; } = "";
    public string Sku { get; set; } = "";
    public int StockQuantity { get; set; }
    public int ReservedQuantity { get; set; }
    public int AvailableQuantity { get; set; }
    /// <summary>in_stock, out_of_stock or on_backorder.</summary>
    public string StockStatus { get; set; } = "";
    public bool IsLowStock { get; set; }
    public bool NeedsReorder { get; set; }
}
