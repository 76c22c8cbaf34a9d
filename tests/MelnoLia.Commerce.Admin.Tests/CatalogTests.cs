/*
 * Component tests for the product, category and inventory admin pages. Each test seeds products or
 * categories into the store the pages read, drives the page through its inputs, row buttons and
 * Radzen dialogs, and checks the rendered rows, notifications, the current address and the store.
 * Failures are produced by making the server refuse a request, for example by clearing the store
 * after a page has loaded or by asking for a stock removal larger than the stock held. The test
 * then checks that the page reports the failure and stays where it is.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using MelnoLia.Commerce.Admin.Pages;

namespace MelnoLia.Commerce.Admin.Tests;

public class CatalogTests : CommerceTestBase
{
    /// <summary>
    /// Resolved on each use, so it always reads the current address after a page has navigated.
    /// </summary>
    private NavigationManager Nav => Services.GetRequiredService<NavigationManager>();

    /// <summary>
    /// Seeds the product and returns it, so a test can use its generated Id. A null threshold
    /// leaves the product without a low-stock limit.
    /// </summary>
    private Product AddProduct(string name, string sku, int stock, int? threshold = null)
    {
        var product = new Product { Id = Guid.NewGuid(), Name = name, Sku = sku, StockQuantity = stock, LowStockThreshold = threshold, IsActive = true };
        Seed(s => s.Products.Add(product));
        return product;
    }

    private Category AddCategory(string name, Guid? parentId = null)
    {
        var category = new Category { Id = Guid.NewGuid(), Name = name, ParentId = parentId, IsActive = true };
        Seed(s => s.Categories.Add(category));
        return category;
    }

    /// <summary>
    /// Clicks the first button whose text contains the given text. Partial matches count, so a
    /// shorter label can hit a longer one that comes earlier.
    /// </summary>
    private static void ClickButton<T>(IRenderedComponent<T> cut, string text) where T : IComponent =>
        cut.FindAll("button").First(b => b.TextContent.Contains(text)).Click();

    [Fact]
    public void ProductList_ShowsServerProducts_RowOpensEditPage()
    {
        var lamp = AddProduct("Desk Lamp", "DL-1", 4);
        AddProduct("Office Chair", "OC-1", 12);

        var cut = Render<ProductManagement>();

        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tr.rz-data-row").Count));
        // Clicking a cell of a product row opens that product's edit page, whose address ends with
        // its id.
        cut.FindAll("tr.rz-data-row td").First(c => c.TextContent == "Desk Lamp").Click();
        cut.WaitForAssertion(() => Assert.EndsWith($"/commerce/admin/products/{lamp.Id}", Nav.Uri));
    }

    [Fact]
    public void ProductEdit_CreatesThenEditsProduct_SavedFieldsComeBack()
    {
        var create = Render<ProductEdit>();
        // The form's text boxes are reached by position: the first is the name and the second is
        // the SKU.
        create.FindAll("input.rz-textbox")[0].Change("Desk Lamp");
        create.FindAll("input.rz-textbox")[1].Change("DL-1");
        create.Find("form").Submit();

        create.WaitForAssertion(() => Assert.EndsWith("/commerce/admin/products", Nav.Uri));
        var saved = Assert.Single(Store.Products);
        // A newly saved product gets a real id and is active without the form setting either.
        Assert.NotEqual(Guid.Empty, saved.Id);
        Assert.True(saved.IsActive);

        // Reopening by id must load the saved name before the rename is submitted. The SKU must
        // stay unchanged afterwards.
        var edit = Render<ProductEdit>(p => p.Add(x => x.Id, saved.Id));
        edit.WaitForAssertion(() => Assert.Equal("Desk Lamp", edit.FindAll("input.rz-textbox")[0].GetAttribute("value")));
        edit.FindAll("input.rz-textbox")[0].Change("Brass Desk Lamp");
        edit.Find("form").Submit();

        edit.WaitForAssertion(() => Assert.Equal("Brass Desk Lamp", Store.Products.Single().Name));
        Assert.Equal("DL-1", Store.Products.Single().Sku);
    }

    [Fact]
    public void ProductEdit_EmptyNameOrSku_IsRefusedWithoutSaving()
    {
        var notes = Render<RadzenNotification>();
        var cut = Render<ProductEdit>();

        // Each required field is left empty in turn, and the form reports it through a
        // notification without saving.
        cut.FindAll("input.rz-textbox")[1].Change("DL-1");
        cut.Find("form").Submit();
        notes.WaitForAssertion(() => Assert.Contains("Product name is required", notes.Markup));

        cut.FindAll("input.rz-textbox")[0].Change("Desk Lamp");
        cut.FindAll("input.rz-textbox")[1].Change("");
        cut.Find("form").Submit();
        notes.WaitForAssertion(() => Assert.Contains("Product SKU is required", notes.Markup));
        Assert.Empty(Store.Products);
    }

    [Fact]
    public void ProductEdit_ServerRefusal_ShowsServerMessageAndStays()
    {
        AddProduct("Desk Lamp", "DL-1", 4);
        var notes = Render<RadzenNotification>();
        var cut = Render<ProductEdit>();

        cut.FindAll("input.rz-textbox")[0].Change("Second Lamp");
        // "dl-1" differs from the seeded "DL-1" only in case, and the server still refuses it. The
        // page must show the server's own message and not navigate to the list.
        cut.FindAll("input.rz-textbox")[1].Change("dl-1");
        cut.Find("form").Submit();

        notes.WaitForAssertion(() => Assert.Contains("SKU 'dl-1' is already in use", notes.Find(".rz-notification-content").TextContent));
        Assert.DoesNotContain("/commerce/admin/products", Nav.Uri);
        Assert.Single(Store.Products);
    }

    [Fact]
    public void ProductEdit_UnknownId_GoesBackToList()
    {
        // An id that matches no product sends the user back to the product list.
        var cut = Render<ProductEdit>(p => p.Add(x => x.Id, Guid.NewGuid()));

        cut.WaitForAssertion(() => Assert.EndsWith("/commerce/admin/products", Nav.Uri));
    }

    [Fact]
    public void CategoryList_AddsEditsAndDeletesAfterConfirm()
    {
        var books = AddCategory("Books");
        AddCategory("Games");
        var dialogs = Render<RadzenDialog>();
        var cut = Render<CategoryManagement>();

        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tr.rz-data-row").Count));
        ClickButton(cut, "Add Category");
        // Add Category opens the edit page with Guid.Empty, which the edit page treats as a new
        // category.
        cut.WaitForAssertion(() => Assert.EndsWith($"/commerce/admin/categories/{Guid.Empty}", Nav.Uri));
        var booksRow = cut.FindAll("tr.rz-data-row").First(r => r.TextContent.Contains("Books"));
        // Row actions are found by the lowercase text their buttons carry: "edit" and "delete".
        booksRow.QuerySelectorAll("button").First(b => b.TextContent.Contains("edit")).Click();
        cut.WaitForAssertion(() => Assert.EndsWith($"/commerce/admin/categories/{books.Id}", Nav.Uri));

        cut.FindAll("tr.rz-data-row").First(r => r.TextContent.Contains("Books"))
            .QuerySelectorAll("button").First(b => b.TextContent.Contains("delete")).Click();
        // Deleting asks for confirmation in a dialog that names the category. Only the Delete
        // click in that dialog removes it.
        dialogs.WaitForAssertion(() => Assert.Contains("delete 'Books'?", dialogs.Find(".rz-dialog-content").TextContent));
        ClickButton(dialogs, "Delete");

        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tr.rz-data-row")));
        Assert.Equal("Games", Store.Categories.Single().Name);
    }

    [Fact]
    public void CategoryList_FailedDelete_KeepsRowAndSaysSo()
    {
        AddCategory("Books");
        var dialogs = Render<RadzenDialog>();
        var notes = Render<RadzenNotification>();
        var cut = Render<CategoryManagement>();
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tr.rz-data-row")));
        // The store is emptied after the row has rendered, so the delete request fails. The row
        // must remain, and a failure notification must appear.
        Seed(s => s.Categories.Clear());

        ClickButton(cut, "delete");
        dialogs.WaitForAssertion(() => ClickButton(dialogs, "Delete"));

        notes.WaitForAssertion(() => Assert.Contains("Failed to delete category", notes.Markup));
        Assert.Single(cut.FindAll("tr.rz-data-row"));
    }

    [Fact]
    public void CategoryEdit_CreatesAndEditsCategoryWithParent()
    {
        var parent = AddCategory("Books");
        // Guid.Empty opens a blank form. The parent is chosen from the dropdown of existing
        // categories.
        var create = Render<CategoryEdit>(p => p.Add(x => x.Id, Guid.Empty));
        create.WaitForAssertion(() => create.Find("input.rz-textbox").Change("Novels"));
        create.FindAll(".rz-dropdown-item").First(i => i.TextContent.Contains("Books")).Click();
        create.Find("form").Submit();

        create.WaitForAssertion(() => Assert.EndsWith("/commerce/admin/categories", Nav.Uri));
        var novels = Store.Categories.Single(c => c.Name == "Novels");
        Assert.Equal(parent.Id, novels.ParentId);

        var edit = Render<CategoryEdit>(p => p.Add(x => x.Id, novels.Id));
        edit.WaitForAssertion(() => Assert.Equal("Novels", edit.Find("input.rz-textbox").GetAttribute("value")));
        // A category is not offered as its own parent.
        Assert.DoesNotContain(edit.FindAll(".rz-dropdown-item"), i => i.TextContent.Contains("Novels"));
        edit.Find("input.rz-textbox").Change("Crime Novels");
        edit.Find("form").Submit();

        edit.WaitForAssertion(() => Assert.Equal("Crime Novels", Store.Categories.Single(c => c.Id == novels.Id).Name));
        // Renaming must keep the parent set when the category was created.
        Assert.Equal(parent.Id, Store.Categories.Single(c => c.Id == novels.Id).ParentId);
    }

    [Fact]
    public void CategoryEdit_RefusedSave_SaysSoAndStays()
    {
        var books = AddCategory("Books");
        // Novels is a child of Books, so making Novels the parent of Books would form a loop. The
        // save must fail and leave Books without a parent.
        AddCategory("Novels", books.Id);
        var notes = Render<RadzenNotification>();
        var cut = Render<CategoryEdit>(p => p.Add(x => x.Id, books.Id));

        cut.WaitForAssertion(() => cut.FindAll(".rz-dropdown-item").First(i => i.TextContent.Contains("Novels")).Click());
        cut.Find("form").Submit();

        notes.WaitForAssertion(() => Assert.Contains("Failed to save category", notes.Markup));
        Assert.Null(Store.Categories.Single(c => c.Id == books.Id).ParentId);
        Assert.DoesNotContain("/commerce/admin/categories", Nav.Uri);
    }

    /// <summary>
    /// Finds the first row containing the product name and clicks its button with that title. A
    /// missing button throws through the null-forgiving call.
    /// </summary>
    private static void ClickRowButton<T>(IRenderedComponent<T> cut, string product, string title) where T : IComponent =>
        cut.FindAll("tr.rz-data-row").First(r => r.TextContent.Contains(product)).QuerySelector($"button[title='{title}']")!.Click();

    /// <summary>
    /// Waits for the dialog's numeric input, enters the quantity, then clicks the named button,
    /// which may be the confirm button or Cancel.
    /// </summary>
    private static void AdjustInDialog(IRenderedComponent<RadzenDialog> dialogs, string quantity, string button)
    {
        dialogs.WaitForAssertion(() => dialogs.Find(".rz-numeric input").Change(quantity));
        ClickButton(dialogs, button);
    }

    [Fact]
    public void Inventory_ShowsCountsAndAdjustsChosenQuantityThroughDialog()
    {
        // Desk Lamp has 3 against a threshold of 5. Office Chair has none and no threshold.
        // Standing Desk has 40, of which 38 are held by a pending order.
        AddProduct("Desk Lamp", "DL-1", 3, 5);
        AddProduct("Office Chair", "OC-1", 0);
        AddProduct("Standing Desk", "SD-1", 40, 5);
        Seed(s => s.Orders.Add(new Order { Status = "pending", Items = { new OrderItem { ProductSku = "SD-1", Quantity = 38 } } }));
        var dialogs = Render<RadzenDialog>();
        var cut = Render<InventoryManagement>();

        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll("tr.rz-data-row").Count));
        // The four summary cards, in page order, must read 2, 2, 1 and 3 for these three products.
        Assert.Equal(new[] { "2", "2", "1", "3" }, cut.FindAll(".rz-card .rz-text-h4").Select(e => e.TextContent));

        ClickRowButton(cut, "Desk Lamp", "Add Stock");
        AdjustInDialog(dialogs, "5", "Add Stock");
        // Adding 5 to Desk Lamp's 3 shows 8 in its row. Removing 2 afterwards leaves 6 in the
        // store.
        cut.WaitForAssertion(() => Assert.Contains(">8<", cut.FindAll("tr.rz-data-row").First(r => r.TextContent.Contains("Desk Lamp")).InnerHtml));

        ClickRowButton(cut, "Desk Lamp", "Remove Stock");
        AdjustInDialog(dialogs, "2", "Remove Stock");
        cut.WaitForAssertion(() => Assert.Equal(6, Store.Products.Single(p => p.Sku == "DL-1").StockQuantity));
        // Each adjustment is stored with a reason, in the order the adjustments were made.
        Assert.Equal(new[] { "Manual addition", "Manual removal" }, Store.StockAdjustments.Select(a => a.Reason));
    }

    [Fact]
    public void Inventory_FilterFromDashboardLink_ShowsOnlyLowStock()
    {
        AddProduct("Desk Lamp", "DL-1", 3, 5);
        AddProduct("Standing Desk", "SD-1", 40, 5);
        // The filter comes from the query string, so the address is set before the page renders.
        // Only Desk Lamp (3 against a threshold of 5) is low. Standing Desk (40) is not.
        Nav.NavigateTo("/commerce/admin/inventory?filter=low");

        var cut = Render<InventoryManagement>();

        cut.WaitForAssertion(() => Assert.Contains("Desk Lamp", Assert.Single(cut.FindAll("tr.rz-data-row")).TextContent));
    }

    [Fact]
    public void Inventory_CancelSendsNothing_RefusedRemovalSaysSo()
    {
        AddProduct("Desk Lamp", "DL-1", 3, 5);
        var dialogs = Render<RadzenDialog>();
        var notes = Render<RadzenNotification>();
        var cut = Render<InventoryManagement>();
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tr.rz-data-row")));

        ClickRowButton(cut, "Desk Lamp", "Remove Stock");
        // Cancel closes the dialog without sending anything, so no stock adjustment is recorded.
        AdjustInDialog(dialogs, "2", "Cancel");
        dialogs.WaitForAssertion(() => Assert.Empty(dialogs.FindAll(".rz-numeric")));
        Assert.Empty(Store.StockAdjustments);

        ClickRowButton(cut, "Desk Lamp", "Remove Stock");
        // Removing 4 from a stock of 3 is refused. The page reports the failure, and the stock
        // stays at 3.
        AdjustInDialog(dialogs, "4", "Remove Stock");
        notes.WaitForAssertion(() => Assert.Contains("Failed to adjust stock", notes.Markup));
        Assert.Equal(3, Store.Products.Single().StockQuantity);
    }
}
