// Stand-in for the Commerce Server's database: the records it holds in memory, loaded from an
// optional JSON seed file. Every endpoint takes Sync before it reads or writes.
using System.Text.Json;
using MelnoLia.Commerce.Admin.Models;

namespace CommerceServer;

public partial class Store
{
    public static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true
    };

    public object Sync { get; } = new();

    public List<Product> Products { get; set; } = new();
    public List<Customer> Customers { get; set; } = new();
    public List<Order> Orders { get; set; } = new();
    public List<ProductReview> Reviews { get; set; } = new();
    public List<BankAccount> BankAccounts { get; set; } = new();
    public List<BankTransaction> BankTransactions { get; set; } = new();
    public StoreSettings Settings { get; set; } = new();

    public static Store Load(string? seedFile) =>
        seedFile != null && File.Exists(seedFile)
            ? JsonSerializer.Deserialize<Store>(File.ReadAllText(seedFile), JsonOptions) ?? new Store()
            : new Store();

    /// <summary>A product's own threshold, else the store's.</summary>
    public int ThresholdOf(Product product) => product.LowStockThreshold ?? Settings.LowStockThreshold;

    /// <summary>Orders that count as sales: all but cancelled and refunded ones.</summary>
    public IEnumerable<Order> SoldOrders => Orders.Where(o => o.Status is not ("cancelled" or "refunded"));
}

/// <summary>A local-API bank account, as the reconciliation page reads it.</summary>
public class BankAccount
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string AccountNumber { get; set; } = "";
    public string SortCode { get; set; } = "";
    public string Currency { get; set; } = "GBP";
    public bool IsDefault { get; set; }
    public decimal CurrentBalance { get; set; }
}

/// <summary>A statement line. Amount is positive; Type 0 is a credit, 1 a debit. Status 0 unmatched, 1 matched, 2 partial, 3 excluded.</summary>
public class BankTransaction
{
    public string Id { get; set; } = "";
    public string BankAccountId { get; set; } = "";
    public DateTime TransactionDate { get; set; }
    public string Description { get; set; } = "";
    public string? Reference { get; set; }
    public decimal Amount { get; set; }
    public int Type { get; set; }
    public int Status { get; set; }
    public string? MatchedOrderId { get; set; }
    public string? Notes { get; set; }
}

/// <summary>The store settings of the local API, with the settings page's defaults.</summary>
public class StoreSettings
{
    public string StoreName { get; set; } = "";
    public string? StoreEmail { get; set; }
    public string? StorePhone { get; set; }
    public string? StoreAddress { get; set; }
    public string Currency { get; set; } = "GBP";
    public string CurrencySymbol { get; set; } = "£";
    public string OrderPrefix { get; set; } = "ORD";
    public int NextOrderNumber { get; set; } = 1001;
    public bool EnableGuestCheckout { get; set; } = true;
    public bool RequireAccountForCheckout { get; set; }
    public bool TrackInventory { get; set; } = true;
    public bool AllowBackorders { get; set; }
    public int LowStockThreshold { get; set; } = 10;
    public bool PricesIncludeTax { get; set; } = true;
    public bool SendOrderConfirmation { get; set; } = true;
    public bool SendShippingNotification { get; set; } = true;
    public string? LogoUrl { get; set; }
    public string? FaviconUrl { get; set; }
}
