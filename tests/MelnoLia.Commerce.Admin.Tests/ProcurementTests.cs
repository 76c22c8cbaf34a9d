/*
 * Drives the Procurement page through bUnit against data seeded into Store, covering suppliers,
 * purchase-order creation and its status workflow, receiving, and failure paths. Each test seeds
 * first with Seed or SeedSupplier, renders the page and waits for the first load. It then acts on
 * the rendered markup with Click, Input and Change. Finally it checks both the markup and Store,
 * so a test proves what was saved and not only what the page shows.
 */
using AngleSharp.Dom;
using Microsoft.Extensions.DependencyInjection;
using MelnoLia.Commerce.Admin.Pages;

namespace MelnoLia.Commerce.Admin.Tests;

public class ProcurementTests : CommerceTestBase
{
    /// <summary>Clicks the first button showing the text and waits for its handler to finish.</summary>
    private static Task Click(IRenderedComponent<Procurement> cut, string text) =>
        cut.FindAll("button").First(b => b.TextContent.Contains(text)).ClickAsync(new());

    /// <summary>
    /// Returns the row-th input with exactly that placeholder, counted in document order. A row
    /// past the last match throws. A placeholder containing a single quote would break the
    /// selector.
    /// </summary>
    private static IElement Input(IRenderedComponent<Procurement> cut, string placeholder, int row = 0) =>
        cut.FindAll($"input[placeholder='{placeholder}']")[row];

    /// <summary>
    /// The code is the first three letters of the name in upper case, so "Acme Tools" gets ACM; a
    /// name under three characters throws. The duplicate-code test depends on that ACM.
    /// </summary>
    private void SeedSupplier(string id, string name, bool active = true, int leadTimeDays = 0) =>
        Seed(s => s.Suppliers.Add(new Supplier { Id = id, Name = name, Code = name[..3].ToUpper(), IsActive = active, LeadTimeDays = leadTimeDays }));

    [Fact]
    public async Task Suppliers_AddEditDeactivateAndActivate()
    {
        var cut = Render<Procurement>();
        // An empty store must show the empty-state text, which also shows the first load has
        // finished before any button is used.
        cut.WaitForAssertion(() => Assert.Contains("No suppliers yet", cut.Markup));

        await Click(cut, "Add Supplier");
        Input(cut, "Acme Supplies Ltd").Change("Bolt & Nut Co");
        Input(cut, "ACME").Change("BNC");
        Input(cut, "orders@supplier.example").Change("buy@bolt.example");
        await Click(cut, "Save Supplier");
        cut.WaitForAssertion(() => Assert.Contains("Bolt & Nut Co", cut.Find(".supplier-card").TextContent));

        // Only one card exists, so the first Edit button belongs to the supplier just added.
        await cut.Find("button[title=Edit]").ClickAsync(new());
        Input(cut, "Acme Supplies Ltd").Change("Bolt and Nut Co");
        await Click(cut, "Save Supplier");
        cut.WaitForAssertion(() => Assert.Contains("Bolt and Nut Co", cut.Find(".supplier-card").TextContent));
        // Single proves the edit updated the existing supplier rather than adding a second one.
        var saved = Assert.Single(Store.Suppliers);
        // The edit changed only the name, so the code and email must keep their first values and
        // the supplier must still be active.
        Assert.Equal(("BNC", "buy@bolt.example", true), (saved.Code, saved.Email, saved.IsActive));

        await cut.Find("button[title=Deactivate]").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("Inactive", cut.Find(".supplier-card .status-badge").TextContent));
        Assert.False(Store.Suppliers[0].IsActive);
        await cut.Find("button[title=Activate]").ClickAsync(new());
        // Equal rather than Contains, because "Inactive" also contains "Active" and would pass
        // wrongly.
        cut.WaitForAssertion(() => Assert.Equal("Active", cut.Find(".supplier-card .status-badge").TextContent));
        Assert.True(Store.Suppliers[0].IsActive);
    }

    [Fact]
    public async Task PurchaseOrders_CreateWithSeveralItems_MoveThroughTheWorkflow_AndView()
    {
        // The five-day lead time sets the expected delivery date checked below.
        SeedSupplier("s1", "Acme Tools", leadTimeDays: 5);
        var cut = Render<Procurement>();
        cut.WaitForAssertion(() => Assert.Contains("Acme Tools", cut.Markup));

        await Click(cut, "Purchase Orders");
        await Click(cut, "Create Purchase Order");
        cut.Find(".dialog select").Change("s1");
        // Two clicks give two item rows. Each row has a quantity input and then a unit-price
        // input, so the number inputs run quantity 0, price 0, quantity 1, price 1.
        await Click(cut, "Add Item");
        await Click(cut, "Add Item");
        Input(cut, "Product name", 0).Change("Hammer");
        Input(cut, "SKU", 0).Change("HM-1");
        cut.FindAll(".dialog input[type=number]")[0].Change("2");
        cut.FindAll(".dialog input[type=number]")[1].Change("5.00");
        // The second item gets no SKU, and the order is still expected to save.
        Input(cut, "Product name", 1).Change("Nails");
        cut.FindAll(".dialog input[type=number]")[2].Change("3");
        cut.FindAll(".dialog input[type=number]")[3].Change("1.50");
        await cut.Find(".dialog-footer .btn-primary").ClickAsync(new());

        // The first purchase order in an empty store is numbered PO-0001.
        cut.WaitForAssertion(() => Assert.Contains("PO-0001", cut.Find(".orders-table").TextContent));
        var row = cut.Find(".orders-table tbody tr").TextContent;
        Assert.Contains("Acme Tools", row);
        Assert.Contains("2 items", row);
        // The total is 2 × 5.00 + 3 × 1.50 = 10.00 + 4.50 = 14.50.
        Assert.Contains("14.50", row);
        // The expected date is today in UTC plus the supplier's five-day lead time, shown as day
        // and short month.
        Assert.Contains(DateTime.UtcNow.Date.AddDays(5).ToString("dd MMM"), row);
        Assert.Contains("Draft", row);

        // Each action moves the order one step: Draft, then Pending, then Approved, then Ordered.
        // The badge is checked after every click, so a skipped or reordered step fails at the step
        // where it happens.
        foreach (var (action, label) in new[] { ("Submit for Approval", "Pending"), ("Approve", "Approved"), ("Mark as Ordered", "Ordered") })
        {
            await cut.Find($"button[title='{action}']").ClickAsync(new());
            cut.WaitForAssertion(() => Assert.Equal(label, cut.Find(".orders-table .status-badge").TextContent));
        }
        // The stored status is the lower-case code, while the badge shows the title-case label.
        Assert.Equal("ordered", Store.PurchaseOrders[0].Status);

        await cut.Find("button[title=View]").ClickAsync(new());
        var view = cut.Find(".po-view").TextContent;
        Assert.Contains("Hammer", view);
        Assert.Contains("HM-1", view);
        Assert.Contains("Nails", view);
    }

    [Fact]
    public async Task Receiving_PartThenRest_KeepsQuantitiesAndRaisesStock()
    {
        // The first item's name, Lamp, differs from the product's, Desk Lamp, so only the SKU
        // links them. The second item has no SKU but shares its product's name. Stock rising on
        // both products covers both kinds of link.
        Seed(s =>
        {
            s.Products.Add(new Product { Id = Guid.NewGuid(), Name = "Desk Lamp", Sku = "DL-1", StockQuantity = 2 });
            s.Products.Add(new Product { Id = Guid.NewGuid(), Name = "Desk Mat", Sku = "DM-1", StockQuantity = 1 });
            s.PurchaseOrders.Add(new PurchaseOrderRecord
            {
                Id = "po1", OrderNumber = "PO-0001", SupplierName = "Acme Tools", Status = "ordered", ItemCount = 2,
                Items = { new PurchaseOrderItem { Id = "i1", ProductName = "Lamp", ProductSku = "DL-1", QuantityOrdered = 10 },
                          new PurchaseOrderItem { Id = "i2", ProductName = "Desk Mat", QuantityOrdered = 4 } }
            });
        });
        var cut = Render<Procurement>();
        // The orders sit on another tab, so the test waits for loading to end rather than for
        // their text.
        cut.WaitForAssertion(() => Assert.DoesNotContain("Loading", cut.Markup));

        await Click(cut, "Receiving");
        await Click(cut, "Receive Items");
        // While every quantity is still zero, the receive button must be disabled.
        Assert.True(cut.Find(".dialog-footer .btn-primary").HasAttribute("disabled"));
        // Receive 4 of the lamp's 10 and none of the mats.
        cut.FindAll(".dialog input[type=number]")[0].Change("4");
        await cut.Find(".dialog-footer .btn-primary").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Equal("partially_received", Store.PurchaseOrders[0].Status));
        // Lamp stock was 2, so receiving 4 makes it 6.
        Assert.Equal(6, Store.Products[0].StockQuantity);

        // A fresh render reads everything from the server again. This proves the 4 received was
        // stored rather than kept in the first page's memory.
        var reloaded = Render<Procurement>();
        reloaded.WaitForAssertion(() => Assert.DoesNotContain("Loading", reloaded.Markup));
        await Click(reloaded, "Receiving");
        Assert.Contains("4 / 10", reloaded.Find(".receiving-items").TextContent);
        Assert.Equal("Partial", reloaded.Find(".receiving-card .status-badge").TextContent);

        await Click(reloaded, "Receive Items");
        // The remainder: 6 more lamps makes 10 of 10, plus all 4 mats.
        reloaded.FindAll(".dialog input[type=number]")[0].Change("6");
        reloaded.FindAll(".dialog input[type=number]")[1].Change("4");
        await reloaded.Find(".dialog-footer .btn-primary").ClickAsync(new());
        // A fully received order leaves the receiving list.
        reloaded.WaitForAssertion(() => Assert.Contains("No items awaiting receipt", reloaded.Markup));
        Assert.Equal("received", Store.PurchaseOrders[0].Status);
        // Lamp stock is 6 + 6 = 12 and mat stock is 1 + 4 = 5.
        Assert.Equal(new[] { 12, 5 }, Store.Products.Select(p => p.StockQuantity));
    }

    [Fact]
    public async Task Receiving_RefusedByServer_KeepsTheServersQuantitiesAndTheDialog()
    {
        Seed(s => s.PurchaseOrders.Add(new PurchaseOrderRecord
        {
            Id = "po1", OrderNumber = "PO-0001", SupplierName = "Acme Tools", Status = "ordered", ItemCount = 1,
            Items = { new PurchaseOrderItem { Id = "i1", ProductName = "Lamp", QuantityOrdered = 10 } }
        }));
        var cut = Render<Procurement>();
        cut.WaitForAssertion(() => Assert.DoesNotContain("Loading", cut.Markup));
        await Click(cut, "Receiving");
        await Click(cut, "Receive Items");
        cut.FindAll(".dialog input[type=number]")[0].Change("4");
        // Marking the stored order received after the dialog opened makes the server refuse the
        // receipt, while the page still holds the ordered state.
        Seed(s => s.PurchaseOrders[0].Status = "received");

        await cut.Find(".dialog-footer .btn-primary").ClickAsync(new());

        Assert.Contains("Failed to record receipt", cut.Find(".error-banner").TextContent);
        Assert.NotEmpty(cut.FindAll(".dialog"));
        // The list still shows 0 / 10, the server's figure, not the 4 typed into the dialog.
        Assert.Contains("0 / 10", cut.Find(".receiving-items").TextContent);
        Assert.Equal(0, Store.PurchaseOrders[0].Items[0].QuantityReceived);
    }

    [Fact]
    public async Task SupplierDialog_BlankCodeIsRefusedOnThePage_AndAServerRefusalShowsAMessage()
    {
        // The seeded supplier gets the code ACM, derived from "Acme Tools".
        SeedSupplier("s1", "Acme Tools");
        var cut = Render<Procurement>();
        cut.WaitForAssertion(() => Assert.Contains("Acme Tools", cut.Markup));

        await Click(cut, "Add Supplier");
        Input(cut, "Acme Supplies Ltd").Change("Second Acme");
        // A code made only of spaces counts as blank.
        Input(cut, "ACME").Change("  ");
        await Click(cut, "Save Supplier");
        Assert.Contains("Supplier name and code are required", cut.Find(".error-banner").TextContent);
        // There is still one supplier, because the blank code was refused before any save reached
        // the store.
        Assert.Single(Store.Suppliers);

        // The seeded supplier already uses ACM, so the server is expected to refuse this save.
        Input(cut, "ACME").Change("ACM");
        await Click(cut, "Save Supplier");
        cut.WaitForAssertion(() => Assert.Contains("Failed to save supplier. Please try again.", cut.Find(".error-banner").TextContent));
        Assert.Single(Store.Suppliers);
        // The dialog stays open after a server refusal so the entries can be corrected.
        Assert.NotEmpty(cut.FindAll(".dialog"));
    }

    [Fact]
    public async Task CreatePOForm_ListsActiveSuppliersOnly_AndNeedsASupplierAndAnItem()
    {
        SeedSupplier("s1", "Acme Tools");
        SeedSupplier("s2", "Old Traders", active: false);
        var cut = Render<Procurement>();
        // Both suppliers appear on the supplier tab, including the inactive one.
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".supplier-card").Count));

        await Click(cut, "Purchase Orders");
        await Click(cut, "Create Purchase Order");
        // The empty value is the placeholder option, and the inactive s2 is left out of the
        // choices.
        Assert.Equal(new[] { "", "s1" }, cut.FindAll(".dialog option").Select(o => o.GetAttribute("value")));
        // The lookup runs again on every call, so each check reads the latest rendered button.
        var create = () => cut.Find(".dialog-footer .btn-primary");
        Assert.True(create().HasAttribute("disabled"));
        cut.Find(".dialog select").Change("s1");
        Assert.True(create().HasAttribute("disabled"));
        await Click(cut, "Add Item");
        // Create becomes enabled only once a supplier is chosen and at least one item row exists.
        Assert.False(create().HasAttribute("disabled"));
    }

    [Fact]
    public async Task Load_WithNoApiUrl_ShowsTheErrorInsteadOfEmptyLists()
    {
        // The later singleton registration is the one resolved, so the page gets a configuration
        // service built without a saved API URL.
        Services.AddSingleton(sp => new CommerceConfigurationService(sp.GetRequiredService<IHttpClientFactory>()));

        var cut = Render<Procurement>();

        // The load failure must show its reason in the banner rather than rendering empty supplier
        // and order lists.
        cut.WaitForAssertion(() => Assert.Contains("Failed to load data: The Commerce API URL is not configured", cut.Find(".error-banner").TextContent));
    }
}
