// Stand-in for the Commerce Server's analytics and the host's dashboard API: every figure is
// computed from the store's orders, products, customers, reviews and bank transactions.
using MelnoLia.Commerce.Admin.Models;

namespace CommerceServer;

public static class DashboardEndpoints
{
    public static void MapAnalyticsEndpoints(this WebApplication app)
    {
        app.MapGet("/api/analytics/summary", (Store store) =>
        {
            lock (store.Sync)
            {
                var (today, week, month) = Periods(DateTime.UtcNow);
                var sold = store.SoldOrders.ToList();
                return Results.Ok(new AnalyticsSummary
                {
                    TotalRevenue = sold.Sum(o => o.Total),
                    RevenueToday = sold.Where(o => o.CreatedAt >= today).Sum(o => o.Total),
                    RevenueThisWeek = sold.Where(o => o.CreatedAt >= week).Sum(o => o.Total),
                    RevenueThisMonth = sold.Where(o => o.CreatedAt >= month).Sum(o => o.Total),
                    AverageOrderValue = sold.Count == 0 ? 0 : Math.Round(sold.Average(o => o.Total), 2),
                    TotalOrders = store.Orders.Count,
                    OrdersToday = store.Orders.Count(o => o.CreatedAt >= today),
                    OrdersThisWeek = store.Orders.Count(o => o.CreatedAt >= week),
                    OrdersThisMonth = store.Orders.Count(o => o.CreatedAt >= month),
                    TotalCustomers = store.Customers.Count,
                    NewCustomersThisMonth = store.Customers.Count(c => c.CreatedAt >= month),
                    PendingOrders = store.Orders.Count(o => o.Status == "pending"),
                    LowStockProducts = store.Products.Count(p => p.StockQuantity > 0 && p.StockQuantity <= store.ThresholdOf(p)),
                    OutOfStockProducts = store.Products.Count(p => p.StockQuantity <= 0),
                    PendingReviews = store.Reviews.Count(r => !r.IsApproved),
                    TopProducts = sold.SelectMany(o => o.Items)
                        .GroupBy(i => i.ProductName)
                        .Select(g => new TopProduct { ProductName = g.Key, UnitsSold = g.Sum(i => i.Quantity), Revenue = g.Sum(i => i.TotalPrice) })
                        .OrderByDescending(p => p.UnitsSold).ThenByDescending(p => p.Revenue)
                        .Take(10).ToList(),
                    RecentOrders = store.Orders.OrderByDescending(o => o.CreatedAt).Take(10)
                        .Select(o => new RecentOrder { OrderNumber = o.OrderNumber, CustomerName = o.CustomerName, Total = o.Total, CreatedAt = o.CreatedAt, Status = o.Status })
                        .ToList()
                });
            }
        });

        app.MapGet("/api/dashboard/stats", (Store store) =>
        {
            lock (store.Sync)
            {
                var today = DateTime.UtcNow.Date;
                var yesterday = today.AddDays(-1);
                var sold = store.SoldOrders.ToList();
                int OrdersOn(DateTime day) => store.Orders.Count(o => o.CreatedAt >= day && o.CreatedAt < day.AddDays(1));
                decimal RevenueOn(DateTime day) => sold.Where(o => o.CreatedAt >= day && o.CreatedAt < day.AddDays(1)).Sum(o => o.Total);
                int CustomersOn(DateTime day) => store.Customers.Count(c => c.CreatedAt >= day && c.CreatedAt < day.AddDays(1));
                return Results.Ok(new
                {
                    todayOrders = OrdersOn(today),
                    ordersTrend = Trend(OrdersOn(today), OrdersOn(yesterday)),
                    todayRevenue = RevenueOn(today),
                    revenueTrend = Trend(RevenueOn(today), RevenueOn(yesterday)),
                    newCustomers = CustomersOn(today),
                    customersTrend = Trend(CustomersOn(today), CustomersOn(yesterday)),
                    pendingOrders = store.Orders.Count(o => o.Status == "pending")
                });
            }
        });

        // Full orders, newest first; the dashboard reads its five most recent from here.
        app.MapGet("/api/orders", (Store store, int? limit, string? status) =>
        {
            lock (store.Sync)
            {
                IEnumerable<Order> orders = store.Orders.OrderByDescending(o => o.CreatedAt);
                if (!string.IsNullOrEmpty(status))
                    orders = orders.Where(o => o.Status == status);
                if (limit is > 0)
                    orders = orders.Take(limit.Value);
                return Results.Ok(orders.ToList());
            }
        });

        app.MapGet("/api/inventory/low-stock", (Store store) =>
        {
            lock (store.Sync)
            {
                return Results.Ok(store.Products
                    .Where(p => p.StockQuantity <= store.ThresholdOf(p))
                    .OrderBy(p => p.StockQuantity)
                    .Select(p => new { name = p.Name, sku = p.Sku, stock = p.StockQuantity })
                    .ToList());
            }
        });

        app.MapGet("/api/bankreconciliation/summary", (Store store) =>
        {
            lock (store.Sync)
            {
                var txs = store.BankTransactions;
                return Results.Ok(new
                {
                    totalTransactions = txs.Count,
                    unmatchedCount = txs.Count(t => t.Status == 0),
                    matchedCount = txs.Count(t => t.Status == 1),
                    excludedCount = txs.Count(t => t.Status == 3),
                    totalCredits = txs.Where(t => t.Type == 0).Sum(t => t.Amount),
                    totalDebits = txs.Where(t => t.Type == 1).Sum(t => t.Amount),
                    unmatchedCredits = txs.Where(t => t.Type == 0 && t.Status == 0).Sum(t => t.Amount)
                });
            }
        });

        app.MapGet("/api/bankreconciliation/transactions", (Store store, string? accountId, int? status) =>
        {
            lock (store.Sync)
            {
                return Results.Ok(store.BankTransactions
                    .Where(t => string.IsNullOrEmpty(accountId) || t.BankAccountId == accountId)
                    .Where(t => status == null || t.Status == status)
                    .OrderByDescending(t => t.TransactionDate)
                    .ToList());
            }
        });
    }

    /// <summary>Start of today, of this week (Monday) and of this month, in UTC.</summary>
    public static (DateTime Today, DateTime Week, DateTime Month) Periods(DateTime now)
    {
        var today = now.Date;
        var week = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
        return (today, week, new DateTime(today.Year, today.Month, 1, 0, 0, 0, DateTimeKind.Utc));
    }

    /// <summary>Whole-number percent change from the previous day; 100 when it had none.</summary>
    private static int Trend(decimal current, decimal previous) =>
        previous == 0 ? (current > 0 ? 100 : 0) : (int)Math.Round((current - previous) * 100 / previous);
}
