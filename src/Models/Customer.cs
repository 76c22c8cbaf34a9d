/*
 * Customer profile with order totals and saved addresses; its Address type is the same one orders
 * use for shipping and billing.
 */
namespace MelnoLia.Commerce.Admin.Models;

public class Customer
{
    public Guid Id { get; set; }
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string Email { get; set; } = "";
    public string? Phone { get; set; }
    /// <summary>
    /// Trim drops the space left by an empty part: an empty LastName yields FirstName alone, and
    /// both empty yield "".
    /// </summary>
    public string FullName => $"{FirstName} {LastName}".Trim();
    public bool IsActive { get; set; }
    public bool EmailVerified { get; set; }
    public bool AcceptsMarketing { get; set; }
    public int TotalOrders { get; set; }
    public decimal TotalSpent { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? LastLoginAt { get; set; }
    public List<Address>? Addresses { get; set; }
}
