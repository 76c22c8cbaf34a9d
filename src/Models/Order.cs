/*
 * Order models: the order with its money breakdown, line items and two addresses; Address is also
 * the type Customer uses for saved addresses. Status and PaymentStatus are lowercase strings, not
 * enums, so comparisons must match the listed values exactly.
 */
namespace MelnoLia.Commerce.Admin.Models;

public class Order
{
    public Guid Id { get; set; }
    public string OrderNumber { get; set; } = "";
    /// <summary>
    /// Null when the order is linked to no customer record.
    /// </summary>
    public Guid? CustomerId { get; set; }
    public string? CustomerName { get; set; }
    public string? CustomerEmail { get; set; }
    /// <summary>pending, processing, shipped, delivered or cancelled.</summary>
    public string Status { get; set; } = "pending";
    /// <summary>pending, paid, failed or refunded.</summary>
    public string PaymentStatus { get; set; } = "pending";
    public string? PaymentMethod { get; set; }
    public string? PaymentTransactionId { get; set; }
    public string? Notes { get; set; }
    public string? TrackingNumber { get; set; }
    public string? ShippingMethodName { get; set; }
    /// <summary>
    /// Nothing here recomputes Total from Subtotal, ShippingCost, Tax and DiscountAmount; each
    /// amount is kept as sent.
    /// </summary>
    public decimal Subtotal { get; set; }
    public decimal ShippingCost { get; set; }
    public decimal Tax { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal Total { get; set; }
    public Address? ShippingAddress { get; set; }
    public Address? BillingAddress { get; set; }
    public List<OrderItem> Items { get; set; } = new();
    public DateTime CreatedAt { get; set; }
}

public class OrderItem
{
    public string ProductName { get; set; } = "";
    public string ProductSku { get; set; } = "";
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    /// <summary>
    /// Kept as sent, not derived from Quantity and UnitPrice.
    /// </summary>
    public decimal TotalPrice { get; set; }
}

public class Address
{
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string? Company { get; set; }
    public string AddressLine1 { get; set; } = "";
    public string? AddressLine2 { get; set; }
    public string City { get; set; } = "";
    public string PostalCode { get; set; } = "";
    public string Country { get; set; } = "";
}
