/*
 * Holds the analytics summary payload with its top-product and recent-order lists.
 * SalesOverviewWidget reads only the today, week and month revenue and order figures.
 */
namespace MelnoLia.Commerce.Admin.Models;

public class AnalyticsSummary
{
    public decimal TotalRevenue { get; set; }
    public decimal RevenueToday { get; set; }
    public decimal RevenueThisWeek { get; set; }
    public decimal RevenueThisMonth { get; set; }
    public decimal AverageOrderValue { get; set; }
    public int TotalOrders { get; set; }
    public int OrdersToday { get; set; }
    public int OrdersThisWeek { get; set; }
    public int OrdersThisMonth { get; set; }
    public int TotalCustomers { get; set; }
    public int NewCustomersThisMonth { get; set; }
    public int PendingOrders { get; set; }
    public int LowStockProducts { get; set; }
    public int OutOfStockProducts { get; set; }
    public int PendingReviews { get; set; }
    /// <summary>
    /// Starts as an empty list, but the property is nullable, so a payload that sends null leaves
    /// it null; check before iterating.
    /// </summary>
    public List<TopProduct>? TopProducts { get; set; } = new();
    public List<RecentOrder>? RecentOrders { get; set; } = new();
}

public class TopProduct
{
    public string ProductName { get; set; } = "";
    public int UnitsSold { get; set; }
    public decimal Revenue { get; set; }
}

public class RecentOrder
{
    public string OrderNumber { get; set; } = "";
    public string? CustomerName { get; set; }
    public decimal Total { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Starts as "pending" until a value is assigned.
    /// </summary>
    public string Status { get; set; } = "pending";
}
