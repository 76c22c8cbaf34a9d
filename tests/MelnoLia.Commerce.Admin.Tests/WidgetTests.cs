/*
 * Tests that the admin home widgets render figures from seeded commerce data, and show an error
 * message when the configuration service is built from only the client factory.
 */
using Microsoft.Extensions.DependencyInjection;
using MelnoLia.Commerce.Admin.Components;

namespace MelnoLia.Commerce.Admin.Tests;

public class WidgetTests : CommerceTestBase
{
    [Fact]
    public void HomeWidgets_ShowFiguresFromTheServer()
    {
        Seed(s =>
        {
            s.Products.Add(new Product { Id = Guid.NewGuid(), Name = "Desk Lamp", Sku = "DL-1", StockQuantity = 2, LowStockThreshold = 5 });
            s.Products.Add(new Product { Id = Guid.NewGuid(), Name = "Chair", Sku = "CH-1", StockQuantity = 0 });
            s.Orders.Add(new Order
            {
                OrderNumber = "ORD-7001", CustomerName = "Dana Price", Status = "pending", Total = 120m, CreatedAt = DateTime.UtcNow,
                Items = { new OrderItem { ProductName = "Desk Lamp", Quantity = 3, UnitPrice = 40m, TotalPrice = 120m } }
            });
            s.Reviews.Add(new ProductReview { Id = Guid.NewGuid(), IsApproved = false });
        });

        var sales = Render<SalesOverviewWidget>();
        var orders = Render<OrdersWidget>();
        var inventory = Render<InventoryAlertsWidget>();
        var top = Render<TopProductsWidget>();

        // The retried check waits for the sales data to arrive, so the immediate assertion on the
        // next line sees loaded values.
        sales.WaitForAssertion(() => Assert.Contains("120", sales.Find(".stat-value").TextContent));
        // Only odd-indexed stat values are checked, so the second, fourth and sixth must each be
        // one.
        Assert.Equal(new[] { "1", "1", "1" }, sales.FindAll(".stat-value").Where((_, i) => i % 2 == 1).Select(e => e.TextContent));
        orders.WaitForAssertion(() => Assert.Contains("ORD-7001", orders.Markup));
        // Two products count: the lamp at 2 is under its threshold of 5, and the chair has 0 in
        // stock.
        inventory.WaitForAssertion(() => Assert.Contains("2 products need attention", inventory.Markup));
        top.WaitForAssertion(() => Assert.Contains("Desk Lamp", top.Markup));
        // Three comes from the order item's quantity.
        Assert.Contains("3 sold", top.Markup);
    }

    [Fact]
    public void Widget_WithNoApiUrl_ShowsUnableToLoad()
    {
        // The last registration of a service type is the one resolved, so the widget gets this
        // instance.
        Services.AddSingleton(sp => new CommerceConfigurationService(sp.GetRequiredService<IHttpClientFactory>()));

        var sales = Render<SalesOverviewWidget>();

        sales.WaitForAssertion(() => Assert.Contains("Unable to load sales data", sales.Markup));
    }
}
