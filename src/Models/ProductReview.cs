/*
 * Customer review of a product, listed, approved and deleted through the marketing calls.
 */
namespace MelnoLia.Commerce.Admin.Models;

public class ProductReview
{
    public Guid Id { get; set; }
    public Product? Product { get; set; }
    public string? CustomerName { get; set; }
    public string? CustomerEmail { get; set; }
    public string? Title { get; set; }
    public string? Comment { get; set; }
    /// <summary>1 to 5.</summary>
    public int Rating { get; set; }
    public bool IsApproved { get; set; }
    public bool IsVerifiedPurchase { get; set; }
    public DateTime CreatedAt { get; set; }
}
