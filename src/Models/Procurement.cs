/*
 * Procurement models: suppliers, purchase orders with their lines, and the request bodies used to
 * create an order. Ids are strings rather than Guids, which is why the procurement client escapes
 * them before putting them in a path. The create request names the supplier by SupplierId and
 * sends only the quantity and unit cost of each line. The returned PurchaseOrder carries the
 * supplier's name, the totals, the status and the received count of each line.
 */
namespace MelnoLia.Commerce.Admin.Models;

public class Supplier
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Code { get; set; } = "";
    public string? ContactName { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? Address { get; set; }
    public string? City { get; set; }
    public string? PostalCode { get; set; }
    public string? PaymentTerms { get; set; }
    public int LeadTimeDays { get; set; }
    public bool IsActive { get; set; }
}

public class PurchaseOrder
{
    public string Id { get; set; } = "";
    public string OrderNumber { get; set; } = "";
    public string? SupplierName { get; set; }
    public int ItemCount { get; set; }
    public decimal SubtotalAmount { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal ShippingAmount { get; set; }
    public decimal TotalAmount { get; set; }
    /// <summary>draft, pending, approved, ordered, partially_received, received or cancelled.</summary>
    public string Status { get; set; } = "draft";
    public DateTime? ExpectedDeliveryDate { get; set; }
    public DateTime CreatedAt { get; set; }
    public List<PurchaseOrderItem> Items { get; set; } = new();
}

public class PurchaseOrderItem
{
    public string Id { get; set; } = "";
    public string ProductName { get; set; } = "";
    public string? ProductSku { get; set; }
    public int QuantityOrdered { get; set; }
    /// <summary>
    /// Sent back through UpdatePurchaseOrderStatusAsync, so that a partial delivery can be recorded
    /// line by line.
    /// </summary>
    public int QuantityReceived { get; set; }
    public decimal UnitCost { get; set; }
    public decimal TotalCost { get; set; }
}

public class CreatePurchaseOrderRequest
{
    public string? SupplierId { get; set; }
    public string? PaymentTerms { get; set; }
    public string? ShippingMethod { get; set; }
    public string? InternalNotes { get; set; }
    /// <summary>
    /// Starts empty, and an order with no lines is not rejected here.
    /// </summary>
    public List<PurchaseOrderItemRequest> Items { get; set; } = new();
}

public class PurchaseOrderItemRequest
{
    public string? ProductName { get; set; }
    public string? ProductSku { get; set; }
    public int QuantityOrdered { get; set; }
    public decimal UnitCost { get; set; }
}
