/*
 * Gift card models: the card with its balance history, aggregate stats, and the request body that
 * CreateGiftCardAsync posts to issue a new card. The request carries a single Amount, while the
 * returned GiftCard carries both an initial and a current balance.
 */
namespace MelnoLia.Commerce.Admin.Models;

public class GiftCard
{
    public Guid Id { get; set; }
    public string Code { get; set; } = "";
    public decimal InitialBalance { get; set; }
    /// <summary>
    /// Not recomputed here from Transactions; the value is used as sent.
    /// </summary>
    public decimal CurrentBalance { get; set; }
    public string? RecipientEmail { get; set; }
    public string? RecipientName { get; set; }
    public string? SenderName { get; set; }
    public string? Message { get; set; }
    public string? AdminNotes { get; set; }
    public bool IsActive { get; set; }
    public bool IsDelivered { get; set; }
    public DateTime? DeliveredAt { get; set; }
    public DateTime? DeliveryDate { get; set; }
    /// <summary>UTC.</summary>
    public DateTime? ExpiresAt { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Starts empty, so a card that arrives without history can still be iterated.
    /// </summary>
    public List<GiftCardTransaction> Transactions { get; set; } = new();
}

public class GiftCardTransaction
{
    public DateTime CreatedAt { get; set; }
    /// <summary>Signed: positive adds to the balance.</summary>
    public decimal Amount { get; set; }
    /// <summary>
    /// The balance once this transaction's Amount is applied: 50 with a redeem of -20 gives 30.
    /// </summary>
    public decimal BalanceAfter { get; set; }
    public string? Description { get; set; }
    /// <summary>issue, redeem, refund or adjust.</summary>
    public string TransactionType { get; set; } = "";
}

public class GiftCardStats
{
    public int TotalCards { get; set; }
    public int ActiveCards { get; set; }
    public decimal TotalValueIssued { get; set; }
    public decimal OutstandingLiability { get; set; }
}

public class CreateGiftCardRequest
{
    public decimal Amount { get; set; }
    public string? RecipientEmail { get; set; }
    public string? RecipientName { get; set; }
    public string? SenderName { get; set; }
    public string? Message { get; set; }
    public string? AdminNotes { get; set; }
    public DateTime? DeliveryDate { get; set; }
    /// <summary>Null takes the server's default of 24 months.</summary>
    public DateTime? ExpiresAt { get; set; }
}
