/*
 * ShellTests covers the dashboard, analytics and the API connection-error panel; SetupTests covers
 * the setup page, its guard and currency formatting. SetupTests overrides SavedApiUrl, so each of
 * its tests starts with no API URL. ShellTests keeps the saved URL and, in one test, stops the
 * local server to check the failure path. Navigation results are read from the NavigationManager
 * URI after each action.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MelnoLia.Commerce.Admin.Components;
using MelnoLia.Commerce.Admin.Pages;
using Radzen;

namespace MelnoLia.Commerce.Admin.Tests;

/// <summary>Setup, guard, dashboard, analytics and the connection-error panel.</summary>
public class ShellTests : CommerceTestBase
{
    private NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    /// <summary>
    /// Two units at half the total each, so the single line adds up to the order total.
    /// </summary>
    private static Order NewOrder(string number, string status, decimal total, DateTime createdAt) => new()
    {
        Id = Guid.NewGuid(), OrderNumber = number, CustomerName = "Dana Price", Status = status, Total = total, CreatedAt = createdAt,
        Items = { new OrderItem { ProductName = "Desk Lamp", Quantity = 2, UnitPrice = total / 2, TotalPrice = total } }
    };

    [Fact]
    public void Dashboard_ShowsServerFigures_AndRefreshDropsMatchedPayments()
    {
        Seed(s =>
        {
            s.Orders.Add(NewOrder("ORD-2001", "pending", 150m, DateTime.UtcNow));
            s.Orders.Add(NewOrder("ORD-2000", "delivered", 50m, DateTime.UtcNow.AddDays(-1)));
            s.Products.Add(new Product { Name = "Desk Lamp", Sku = "DL-1", StockQuantity = 1, LowStockThreshold = 3 });
            s.BankTransactions.Add(new BankTransaction { Id = "t1", Description = "BACS D PRICE", Amount = 150m, TransactionDate = new DateTime(2026, 3, 7, 0, 0, 0, DateTimeKind.Utc) });
        });

        var cut = Render<AdminDashboard>();

        cut.WaitForAssertion(() => Assert.Contains("BACS D PRICE", cut.Markup));
        // The transaction's date is shown as day and short month.
        Assert.Contains("07 Mar", cut.Markup);
        Assert.Contains("ORD-2001", cut.Markup);
        Assert.Contains("DL-1", cut.Markup);
        // Only the first and fourth summary cards are checked, and both are expected to read 1.
        Assert.Equal(new[] { "1", "1" }, cut.FindAll(".card-value").Where((_, i) => i is 0 or 3).Select(e => e.TextContent));

        // Once the stored transaction's Status is set to 1, the refresh must drop it and show the
        // all-matched message.
        Seed(s => s.BankTransactions[0].Status = 1);
        cut.Find("button.btn-refresh").Click();

        cut.WaitForAssertion(() => Assert.Contains("All payments matched", cut.Markup));
        Assert.DoesNotContain("BACS D PRICE", cut.Markup);
    }

    [Fact]
    public void Dashboard_WithTheLocalApiDown_ShowsNoMadeUpFigures_AndSaysSo()
    {
        // Stopping the server makes every dashboard request fail.
        Server.Dispose();

        var cut = Render<AdminDashboard>();

        cut.WaitForAssertion(() => Assert.Contains("All payments matched", cut.Markup));
        // Each card must read 0, optionally after one non-digit such as a currency sign, so no
        // figure is filled in from elsewhere.
        Assert.All(cut.FindAll(".card-value"), e => Assert.Matches(@"^\D?0$", e.TextContent));
        Assert.Contains("No recent orders", cut.Markup);
        // Four loads fail, and each must raise its own notification.
        Assert.Equal(4, Services.GetRequiredService<NotificationService>().Messages.Count(m => m.Detail.StartsWith("Failed to load")));
    }

    [Fact]
    public void Analytics_ShowsFiguresComputedFromOrders()
    {
        Seed(s =>
        {
            s.Orders.Add(NewOrder("ORD-3001", "pending", 80m, DateTime.UtcNow));
            s.Customers.Add(new Customer { FirstName = "Dana", LastName = "Price", CreatedAt = DateTime.UtcNow });
        });

        var cut = Render<Analytics>();

        // The order number, its total and its item's product name can come only from the seeded
        // order.
        cut.WaitForAssertion(() => Assert.Contains("ORD-3001", cut.Markup));
        Assert.Contains("£80.00", cut.Markup);
        Assert.Contains("Desk Lamp", cut.Markup);
    }

    [Fact]
    public void ApiConnectionError_RetryCallsBack_ConfigureGoesToSetup()
    {
        var retried = 0;
        var cut = Render<ApiConnectionError>(p => p
            .Add(x => x.ShowRetry, true)
            .Add(x => x.ShowSetup, true)
            .Add(x => x.OnRetryClicked, () => retried++));

        // As the asserts below show, the secondary button is retry and the primary one is
        // configure.
        cut.Find("button.btn-secondary").Click();
        cut.Find("button.btn-primary").Click();

        Assert.Equal(1, retried);
        // Configure opens setup with a returnUrl attached.
        Assert.StartsWith("http://localhost/admin/commerce/setup?returnUrl=", Navigation.Uri);
    }
}

/// <summary>The setup page and the guard, starting with no Commerce API URL saved.</summary>
public class SetupTests : CommerceTestBase
{
    /// <summary>
    /// Null makes each test start with no saved API URL.
    /// </summary>
    protected override string? SavedApiUrl => null;

    private NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    private CommerceConfigurationService Config => Services.GetRequiredService<CommerceConfigurationService>();

    [Fact]
    public void Guard_WithNoUrl_SendsGuardedPagesToSetupWithReturnUrl()
    {
        Navigation.NavigateTo("/commerce/admin/orders");

        Render<RequireCommerceApi>();

        // The return URL is the full absolute address, escaped as a single query value.
        Assert.Equal("http://localhost/admin/commerce/setup?returnUrl=" + Uri.EscapeDataString("http://localhost/commerce/admin/orders"), Navigation.Uri);
    }

    [Fact]
    public void Setup_TestAndSave_StoresUrlAndReturns()
    {
        Navigation.NavigateTo("/admin/commerce/setup?returnUrl=" + Uri.EscapeDataString("http://localhost/commerce/admin/products"));
        var cut = Render<CommerceSetup>();
        // Save stays disabled until a connection test succeeds.
        Assert.True(cut.Find("button.btn-primary").HasAttribute("disabled"));

        // The running test server's URL is entered, so the test button reaches a real endpoint.
        cut.Find("#apiUrl").Input(ServerUrl);
        cut.Find("button.btn-secondary").Click();
        cut.WaitForAssertion(() => Assert.Contains("Connection successful", cut.Markup));
        cut.Find("button.btn-primary").Click();

        // Saving returns to the page named in returnUrl and stores the URL.
        cut.WaitForAssertion(() => Assert.Equal("http://localhost/commerce/admin/products", Navigation.Uri));
        Assert.Equal(ServerUrl, Config.GetApiUrl());
    }

    [Theory]
    [InlineData("not a url", "absolute http")]
    [InlineData("http://localhost/no-server-here/", "404")]
    public void Setup_BadUrl_ShowsErrorAndKeepsSaveDisabled(string url, string expected)
    {
        // A URL that is not absolute is refused outright, and one on the test host where no API
        // answers gets 404. In both cases nothing is saved.
        var cut = Render<CommerceSetup>();

        cut.Find("#apiUrl").Input(url);
        cut.Find("button.btn-secondary").Click();

        cut.WaitForAssertion(() => Assert.Contains(expected, cut.Find(".alert-error").TextContent));
        Assert.True(cut.Find("button.btn-primary").HasAttribute("disabled"));
        Assert.False(Config.IsConfigured());
    }

    [Fact]
    public async Task Setup_CancelWhenConfigured_GoesToDashboard()
    {
        // Saving a URL first makes cancel go to the dashboard.
        await Config.SetApiUrlAsync(ServerUrl);
        var cut = Render<CommerceSetup>();

        cut.Find("button.btn-ghost").Click();

        Assert.Equal("http://localhost/commerce/admin", Navigation.Uri);
    }

    [Fact]
    public void CurrencyFormat_KeepsMinusSign()
    {
        var currency = new CurrencyService();

        // A negative amount keeps its minus sign ahead of the currency symbol, and thousands get a
        // comma separator.
        Assert.Equal("-£5.00", currency.Format(-5m));
        Assert.Equal("£1,234.50", currency.Format(1234.5m));
    }
}
