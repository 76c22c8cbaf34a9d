/*
 * Exercises the sales pages (order list, order details, manual order creation, customers and
 * wishlists) through bUnit against data seeded into Store. Tests seed Alice and her orders, render
 * a page and wait for its data. They then click rows and fill dialogs, checking the markup, the
 * navigation URI and Store. Errors and confirmations are read from the Radzen NotificationService
 * messages gathered by Notes. Some steps seed after the first render, so the new data can appear
 * only through a fresh server request.
 */
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MelnoLia.Commerce.Admin.Pages;
using Radzen;

namespace MelnoLia.Commerce.Admin.Tests;

public class SalesTests : CommerceTestBase
{
    /// <summary>
    /// One id per test run, shared by every test, so orders can be tied to the seeded Alice and
    /// URLs checked against it.
    /// </summary>
    private static readonly Guid AliceId = Guid.NewGuid();

    private NavigationManager Nav => Services.GetRequiredService<NavigationManager>();

    /// <summary>
    /// The detail text of every notification raised so far in the current test.
    /// </summary>
    private IEnumerable<string> Notes => Services.GetRequiredService<NotificationService>().Messages.Select(m => m.Detail);

    /// <summary>
    /// Adds the active customer Alice under AliceId, plus any given orders, in a single seed.
    /// </summary>
    private void SeedAlice(params Order[] orders) => Seed(s =>
    {
        s.Customers.Add(new Customer { Id = AliceId, FirstName = "Alice", LastName = "Walker", Email = "alice@example.com", IsActive = true });
        s.Orders.AddRange(orders);
    });

    /// <summary>
    /// Subtotal equals total, and the single item costs the whole total. Without customerId the
    /// order is not linked to Alice, even though it carries her name.
    /// </summary>
    private static Order NewOrder(string number, string status, decimal total, int daysAgo = 0, Guid? customerId = null) => new()
    {
        Id = Guid.NewGuid(), OrderNumber = number, Status = status, Total = total, Subtotal = total, CustomerId = customerId,
        CustomerName = "Alice Walker", CreatedAt = DateTime.UtcNow.AddDays(-daysAgo),
        Items = { new OrderItem { ProductName = "Desk Lamp", ProductSku = "DL-1", Quantity = 1, UnitPrice = total, TotalPrice = total } },
        ShippingAddress = new Address { FirstName = "Alice", LastName = "Walker", AddressLine1 = "1 High Street", City = "Leeds", PostalCode = "LS1 1AA", Country = "United Kingdom" }
    };

    /// <summary>The input under the create dialog's label.</summary>
    private static IElement Field(IRenderedComponent<OrderManagement> cut, string label) =>
        cut.FindAll(".form-group").First(g => g.QuerySelector("label")!.TextContent == label).QuerySelector("input")!;

    [Fact]
    public void OrdersList_StatusFilterReloadsFromServer_RowOpensDetails()
    {
        SeedAlice(NewOrder("ORD-7001", "pending", 10m), NewOrder("ORD-7002", "shipped", 20m));
        var cut = Render<OrderManagement>();
        cut.WaitForAssertion(() => Assert.Contains("ORD-7002", cut.Markup));
        Assert.Contains("ORD-7001", cut.Markup);
        // ORD-7003 is added only after the first load, so it can appear only if the filter asks
        // the server again.
        var later = NewOrder("ORD-7003", "shipped", 30m);
        Seed(s => s.Orders.Add(later));

        cut.Find("li[aria-label='Shipped']").Click();

        cut.WaitForAssertion(() => Assert.Contains("ORD-7003", cut.Markup));
        // The pending order is gone once Shipped is chosen.
        Assert.DoesNotContain("ORD-7001", cut.Markup);
        // The test expects the first data row to be ORD-7003, and clicking any cell of that row
        // opens the order.
        cut.Find("tr.rz-data-row td").Click();
        cut.WaitForAssertion(() => Assert.EndsWith($"/commerce/admin/orders/{later.Id}", Nav.Uri));
    }

    [Fact]
    public void OrdersList_StatusFromTheDashboardLink_ShowsOnlyThoseOrders()
    {
        SeedAlice(NewOrder("ORD-7001", "pending", 10m), NewOrder("ORD-7002", "shipped", 20m));
        // The status arrives in the query string in title case, as from a dashboard link, before
        // the page renders.
        Nav.NavigateTo("/commerce/admin/orders?status=Pending");

        var cut = Render<OrderManagement>();

        cut.WaitForAssertion(() => Assert.Contains("ORD-7001", cut.Markup));
        Assert.DoesNotContain("ORD-7002", cut.Markup);
    }

    [Fact]
    public void CreateManualOrder_NeedsRequiredFields_ThenListsTotalsFromItems()
    {
        SeedAlice();
        var cut = Render<OrderManagement>();
        cut.WaitForAssertion(() => Assert.Contains("rz-data-grid", cut.Markup));
        cut.FindAll("button").First(b => b.TextContent.Contains("Create Order")).Click();
        cut.WaitForElement("input[type=email]");
        // The upper-case letters in this email still link the order to Alice, as the saved
        // CustomerId shows below.
        cut.Find("input[type=email]").Change("Alice@Example.com");
        cut.FindAll("button").First(b => b.TextContent.Contains("Add Item")).Click();
        // In an item row, input 0 is the name, 2 the quantity and 3 the unit price.
        foreach (var (i, value) in new[] { (0, "Desk Lamp"), (2, "2"), (3, "12.50") })
            cut.FindAll(".items-table input")[i].Change(value);
        Field(cut, "First Name *").Change("Alice");
        Field(cut, "Last Name *").Change("Walker");
        Field(cut, "Address Line 1 *").Change("1 High Street");
        Field(cut, "City *").Change("Leeds");
        Field(cut, "Shipping Cost").Change("3.99");
        Field(cut, "Tax Amount").Change("6.80");
        Field(cut, "Discount Amount").Change("5");
        // Postal code is still empty, so Create stays disabled.
        Assert.True(cut.Find(".dialog-footer .btn-primary").HasAttribute("disabled"));

        Field(cut, "Postal Code *").Change("LS1 1AA");
        // The server waits on its lock, so the second click comes while the first is creating.
        lock (Store.Sync)
        {
            var create = cut.Find(".dialog-footer .btn-primary");
            create.Click();
            create.Click();
        }

        // The first manual order is numbered ORD-1001.
        cut.WaitForAssertion(() => Assert.Contains("ORD-1001", cut.Markup));
        // Subtotal is 2 × 12.50 = 25.00. Total is 25.00 + 3.99 shipping + 6.80 tax − 5 discount =
        // 30.79.
        Assert.Contains("£30.79", cut.Markup);
        // Single shows that the double click created only one order.
        var saved = Assert.Single(Store.Orders);
        Assert.Equal((25m, 30.79m, "pending", AliceId), (saved.Subtotal, saved.Total, saved.Status, saved.CustomerId!.Value));
    }

    [Fact]
    public void CreateManualOrder_RefusedByServer_KeepsDialogOpen()
    {
        // Nothing is seeded, so no customer has the email used here.
        var cut = Render<OrderManagement>();
        cut.WaitForAssertion(() => Assert.Contains("rz-data-grid", cut.Markup));
        cut.FindAll("button").First(b => b.TextContent.Contains("Create Order")).Click();
        cut.WaitForElement("input[type=email]");
        cut.Find("input[type=email]").Change("dana@example.com");
        // Each pass adds a row and fills the last one, with the name in its first input and the
        // quantity in its third. The second line's quantity is 0.
        foreach (var (name, qty) in new[] { ("Desk Lamp", "1"), ("Chair", "0") })
        {
            cut.FindAll("button").First(b => b.TextContent.Contains("Add Item")).Click();
            cut.FindAll(".items-table tr").Last().QuerySelector("input")!.Change(name);
            cut.FindAll(".items-table tr").Last().QuerySelectorAll("input")[2].Change(qty);
        }
        foreach (var (label, value) in new[] { ("First Name *", "Dana"), ("Last Name *", "Price"), ("Address Line 1 *", "2 Low Road"), ("City *", "York"), ("Postal Code *", "YO1 1AA") })
            Field(cut, label).Change(value);

        cut.Find(".dialog-footer .btn-primary").Click();

        cut.WaitForAssertion(() => Assert.Contains("Failed to create order", Notes));
        // The dialog title still being present shows the dialog stayed open after the refusal.
        Assert.Contains("Create Manual Order", cut.Markup);
        Assert.Empty(Store.Orders);
    }

    [Fact]
    public void OrderDetails_ShowsOrder_StatusAndTrackingAreKept()
    {
        var order = NewOrder("ORD-7001", "pending", 24.99m, customerId: AliceId);
        SeedAlice(order);
        var cut = Render<OrderDetails>(p => p.Add(x => x.Id, order.Id));
        cut.WaitForAssertion(() => Assert.Contains("Desk Lamp", cut.Markup));
        // The total and the city with postal code come from the seeded order.
        Assert.Contains("Total: £24.99", cut.Markup);
        Assert.Contains("Leeds, LS1 1AA", cut.Markup);

        cut.Find("li[aria-label='shipped']").Click();
        cut.Find("input.rz-textbox").Change("TRK-555");
        cut.FindAll("button").First(b => b.TextContent.Contains("Update Status")).Click();

        cut.WaitForAssertion(() => Assert.Contains("Order status updated", Notes));
        // A second render loads the order again, proving the status and tracking number were
        // stored.
        var reloaded = Render<OrderDetails>(p => p.Add(x => x.Id, order.Id));
        reloaded.WaitForAssertion(() => Assert.Contains("Tracking: TRK-555", reloaded.Markup));
        // The status selector holds the lower-case code.
        Assert.Contains("value=\"shipped\"", reloaded.Markup);
    }

    [Fact]
    public void OrderDetails_UpdateOfAVanishedOrder_SaysItFailed()
    {
        var order = NewOrder("ORD-7001", "pending", 10m);
        SeedAlice(order);
        var cut = Render<OrderDetails>(p => p.Add(x => x.Id, order.Id));
        cut.WaitForAssertion(() => Assert.Contains("Desk Lamp", cut.Markup));
        // Removing the order after it loaded makes the update fail on the server.
        Seed(s => s.Orders.Clear());

        cut.FindAll("button").First(b => b.TextContent.Contains("Update Status")).Click();

        cut.WaitForAssertion(() => Assert.Contains("Failed to update order status", Notes));
    }

    [Fact]
    public void UnknownOrderOrCustomer_GoesBackToItsList()
    {
        var order = Render<OrderDetails>(p => p.Add(x => x.Id, Guid.NewGuid()));
        // Each unknown id sends its page back to its list. The notifications are expected in the
        // order the pages were rendered.
        order.WaitForState(() => Nav.Uri.EndsWith("/commerce/admin/orders"));
        var customer = Render<CustomerDetails>(p => p.Add(x => x.Id, Guid.NewGuid()));
        customer.WaitForState(() => Nav.Uri.EndsWith("/commerce/admin/customers"));
        Assert.Equal(new[] { "Order not found", "Customer not found" }, Notes);
    }

    [Fact]
    public void CustomersList_ShowsFiguresFromOrders_RowOpensCustomer()
    {
        SeedAlice(NewOrder("ORD-7001", "delivered", 40m, customerId: AliceId), NewOrder("ORD-7002", "pending", 2.5m, customerId: AliceId));
        var cut = Render<CustomerManagement>();
        cut.WaitForAssertion(() => Assert.Contains("Alice Walker", cut.Markup));
        // Both of Alice's orders count whatever their status: 40 + 2.50 = 42.50.
        Assert.Contains("£42.50", cut.Markup);

        cut.Find("tr.rz-data-row td").Click();

        cut.WaitForAssertion(() => Assert.EndsWith($"/commerce/admin/customers/{AliceId}", Nav.Uri));
    }

    [Fact]
    public void CustomerDetails_ShowsTheirOrders_HistoryRowOpensOrder()
    {
        var newest = NewOrder("ORD-7002", "shipped", 15m, customerId: AliceId);
        // ORD-7003 has no customer id, so it is not Alice's order even though it carries her name.
        SeedAlice(NewOrder("ORD-7001", "delivered", 40m, daysAgo: 3, customerId: AliceId), newest, NewOrder("ORD-7003", "pending", 9m));
        var cut = Render<CustomerDetails>(p => p.Add(x => x.Id, AliceId));
        cut.WaitForAssertion(() => Assert.Contains("ORD-7001", cut.Markup));
        Assert.Contains("Total Orders:</strong> 2", cut.Markup);
        // Only her two linked orders are summed: 40 + 15 = 55.00.
        Assert.Contains("£55.00", cut.Markup);
        Assert.DoesNotContain("ORD-7003", cut.Markup);

        // The first history row is expected to be ORD-7002, the newest order, created now rather
        // than three days ago.
        cut.Find("tr.rz-data-row td").Click();

        cut.WaitForAssertion(() => Assert.EndsWith($"/commerce/admin/orders/{newest.Id}", Nav.Uri));
    }

    [Fact]
    public void Wishlists_ChooseACustomer_ShowsTheirListsAndItems()
    {
        SeedAlice();
        Seed(s =>
        {
            s.Products.Add(new Product { Id = Guid.NewGuid(), Name = "Laptop Stand", Sku = "LS-4", Price = 39.5m });
            s.Wishlists.Add(new StoredWishlist
            {
                Id = Guid.NewGuid(), CustomerId = AliceId, Name = "Desk upgrade", IsDefault = true,
                Items = { new WishlistItem { ProductName = "Laptop Stand", ProductSku = "LS-4", Priority = 2 } }
            });
        });
        var cut = Render<WishlistManagement>();
        // Waits until the customer list offers Alice as a choice.
        cut.WaitForAssertion(() => cut.Find("li[aria-label='Alice Walker (alice@example.com)']"));

        cut.Find("li[aria-label='Alice Walker (alice@example.com)']").Click();

        cut.WaitForAssertion(() => Assert.Contains("Desk upgrade", cut.Markup));
        Assert.Contains("1 item(s)", cut.Markup);
        Assert.Contains("SKU: LS-4", cut.Markup);
        // The wishlist item stores no price, so £39.50 can only come from the seeded product.
        Assert.Contains("£39.50", cut.Markup);
    }

    [Fact]
    public void ListLoads_WithNoApiUrl_ShowTheFailure()
    {
        // The later registration wins, so both pages get a configuration service built without a
        // saved URL.
        Services.AddSingleton(sp => new CommerceConfigurationService(sp.GetRequiredService<IHttpClientFactory>()));

        Render<OrderManagement>();
        Render<CustomerManagement>();

        // Each of the two pages must report its own load failure.
        Assert.Equal(2, Notes.Count(n => n.Contains("not configured")));
    }
}
