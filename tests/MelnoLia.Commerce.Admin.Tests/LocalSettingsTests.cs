/*
 * Component tests for the bank reconciliation, tax rate and store settings pages. Each test seeds
 * the store through the base class's Seed, renders the page and drives it through CSS-selected
 * buttons, inputs and dialogs. It then checks both the markup and Store, where the page's saves
 * end up. Several tests clear or break the server side after the page has loaded, so that the next
 * save or match fails. They then check that the open dialog and the typed values survive the
 * failure.
 */
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using MelnoLia.Commerce.Admin.Pages;
using Radzen;

namespace MelnoLia.Commerce.Admin.Tests;

public class LocalSettingsTests : CommerceTestBase
{
    /// <summary>
    /// Shared by the seeded account and every transaction built by Unmatched, so they always belong
    /// together.
    /// </summary>
    private const string AccountId = "a1";

    private IEnumerable<string> Notes => Services.GetRequiredService<NotificationService>().Messages.Select(m => m.Detail);

    /// <summary>
    /// Seeds one default account plus the given transactions.
    /// </summary>
    private void SeedAccount(params BankTransaction[] transactions) => Seed(s =>
    {
        s.BankAccounts.Add(new BankAccount { Id = AccountId, Name = "Business Current", AccountNumber = "11112222", IsDefault = true });
        s.BankTransactions.AddRange(transactions);
    });

    /// <summary>
    /// Built with today's date and nothing set for status, match or notes, so they show as
    /// unmatched.
    /// </summary>
    private static BankTransaction Unmatched(string id, string description, decimal amount) =>
        new() { Id = id, BankAccountId = AccountId, TransactionDate = DateTime.UtcNow.Date, Description = description, Amount = amount };

    /// <summary>
    /// The secondary header button opens the import dialog. The CSV is uploaded through the
    /// dialog's InputFile as if it were a chosen file.
    /// </summary>
    private static void OpenImport(IRenderedComponent<BankReconciliation> cut, string csv)
    {
        // The primary header button opens the add-account dialog.
        cut.Find(".header-actions .btn-secondary").Click();
        cut.WaitForElement(".dialog");
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText(csv, "statement.csv"));
    }

    [Fact]
    public void Reconciliation_AddAccountThenImportStatement()
    {
        SeedAccount();
        var cut = Render<BankReconciliation>();
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".account-card")));

        cut.Find(".header-actions .btn-primary").Click();
        cut.WaitForElement(".dialog input");
        // The three text inputs are name, account number and sort code, in that order.
        cut.FindAll(".dialog input")[0].Change("Savings");
        cut.FindAll(".dialog input")[1].Change("87654321");
        cut.FindAll(".dialog input")[2].Change("65-43-21");
        cut.Find(".dialog input[type=checkbox]").Change(true);
        cut.Find(".dialog-footer .btn-primary").Click();

        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".account-card").Count));
        var savings = Store.BankAccounts.Single(a => a.Name == "Savings");
        // Making the new account default leaves only one default, so the seeded account loses its
        // flag.
        Assert.Single(Store.BankAccounts, a => a.IsDefault);
        Assert.True(savings.IsDefault);

        // One credit of 250.00 and one debit of 40.50.
        OpenImport(cut, "Date,Description,Amount\n03/12/2026,Card takings,250.00\n04/12/2026,Courier invoice,-40.50\n");
        cut.Find(".dialog select").Change(savings.Id);
        cut.Find(".dialog-footer .btn-primary").Click();

        // The first summary value is the imported row count.
        cut.WaitForAssertion(() => Assert.Equal("2", cut.Find(".summary-value").TextContent));
        Assert.Equal("£250.00", cut.FindAll(".summary-value")[3].TextContent);
        // 250.00 − 40.50 = 209.50.
        Assert.Equal(209.50m, savings.CurrentBalance);
        var courier = Store.BankTransactions.Single(t => t.Description == "Courier invoice");
        // The debit is stored as a positive amount with type 1 and status 0. The date "04/12/…" is
        // read day first, giving day 4 of month 12.
        Assert.Equal((savings.Id, 1, 40.50m, 0, new DateTime(2026, 12, 4)), (courier.BankAccountId, courier.Type, courier.Amount, courier.Status, courier.TransactionDate));
    }

    [Fact]
    public void Reconciliation_MatchExcludeAndRestore_FollowStatusFilter()
    {
        SeedAccount(Unmatched("t1", "BACS A WALKER", 118.98m), Unmatched("t2", "Unknown credit", 5m));
        var cut = Render<BankReconciliation>();
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tbody tr").Count));

        // The first button on a row opens the match dialog.
        cut.FindAll("tbody tr").Single(r => r.TextContent.Contains("A WALKER")).QuerySelector("button")!.Click();
        // Confirm stays disabled until an order reference is typed.
        cut.WaitForAssertion(() => Assert.True(cut.Find(".dialog-footer .btn-primary").HasAttribute("disabled")));
        cut.Find(".dialog input").Change("ORD-1001");
        cut.Find(".dialog textarea").Change("Paid by transfer");
        cut.Find(".dialog-footer .btn-primary").Click();
        cut.WaitForAssertion(() => Assert.Contains("Order: ORD-1001", cut.Markup));

        // The second row button excludes the transaction.
        cut.FindAll("tbody tr").Single(r => r.TextContent.Contains("Unknown credit")).QuerySelectorAll("button")[1].Click();
        cut.WaitForAssertion(() => Assert.Contains("Excluded by user", cut.Markup));
        Assert.Equal(new[] { "2", "0", "1" }, cut.FindAll(".summary-value").Take(3).Select(e => e.TextContent));
        // Status 1 is the matched state and keeps the order reference and the note.
        Assert.Equal((1, "ORD-1001", "Paid by transfer"), (Store.BankTransactions[0].Status, Store.BankTransactions[0].MatchedOrderId, Store.BankTransactions[0].Notes));

        // Filter value 1 lists matched rows. Their button unmatches, so the row leaves the
        // filtered list.
        cut.Find(".filters select").Change("1");
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tbody tr")));
        cut.Find("tbody tr button").Click();
        cut.WaitForAssertion(() => Assert.Contains("No transactions found", cut.Markup));

        // Filter value 3 lists excluded rows, whose button is Restore.
        cut.Find(".filters select").Change("3");
        cut.WaitForAssertion(() => Assert.Contains("Restore", cut.Markup));
        cut.Find("tbody tr button").Click();
        cut.WaitForAssertion(() => Assert.Contains("No transactions found", cut.Markup));
        // Unmatching and restoring both put status back to 0 and clear the order and note.
        Assert.All(Store.BankTransactions, t => Assert.Equal((0, null, null), (t.Status, t.MatchedOrderId, t.Notes)));
    }

    [Fact]
    public void Reconciliation_MatchRefusedByServer_KeepsTheDialogAndSaysSo()
    {
        SeedAccount(Unmatched("t1", "BACS A WALKER", 118.98m));
        var cut = Render<BankReconciliation>();
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tbody tr")));
        cut.Find("tbody tr button").Click();
        cut.WaitForElement(".dialog input");
        cut.Find(".dialog input").Change("ORD-1001");
        // Clearing the store after the dialog opened makes the server refuse the match.
        Seed(s => s.BankTransactions.Clear());

        cut.Find(".dialog-footer .btn-primary").Click();

        cut.WaitForAssertion(() => Assert.Contains(Notes, n => n.StartsWith("Failed to match transaction")));
        // The dialog heading still being there shows a failed match leaves it open.
        Assert.Contains("Match Transaction", cut.Markup);
    }

    [Fact]
    public void ImportPreview_BadAmountShowsZero_ShortRowsSkipped_NoAccountKeepsImportDisabled()
    {
        var cut = Render<BankReconciliation>();
        cut.WaitForAssertion(() => Assert.Contains("No transactions found", cut.Markup));

        // The CSV uses CRLF line ends. A non-numeric amount shows as £0.00. The two-field row is
        // skipped. The quoted description keeps its comma, giving 3 rows.
        OpenImport(cut, "Date,Description,Amount\r\n01/12/2026,Refund,abc\r\n02/12/2026,No amount\r\n03/12/2026,Sale,12.50\r\n04/12/2026,\"Refund, order 12\",7.25\r\n");

        cut.WaitForAssertion(() => Assert.Contains("3 transactions found", cut.Markup));
        Assert.Equal(new[] { "£0.00", "£12.50", "£7.25" }, cut.FindAll(".preview-table tbody tr td:nth-child(3)").Select(e => e.TextContent));
        Assert.Equal("Refund, order 12", cut.Find(".preview-table tbody tr:last-child td:nth-child(2)").TextContent);
        // No account is seeded, so there is nothing to import into and Import stays disabled.
        Assert.True(cut.Find(".dialog-footer .btn-primary").HasAttribute("disabled"));
    }

    [Fact]
    public void TaxRates_AddEditAndDelete()
    {
        Seed(s => s.TaxRates.Add(new TaxRate { Id = "r1", Name = "Zero", Code = "VAT_ZERO", IsEnabled = true }));
        var cut = Render<TaxRateManagement>();
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tbody tr")));

        cut.Find(".page-header .btn-primary").Click();
        cut.WaitForElement(".dialog input");
        // The four inputs are name, code, rate and country, in that order.
        cut.FindAll(".dialog input")[0].Change("Standard VAT");
        cut.FindAll(".dialog input")[1].Change("VAT_STANDARD");
        cut.FindAll(".dialog input")[2].Change("20");
        cut.FindAll(".dialog input")[3].Change("GB");
        cut.Find(".dialog-footer .btn-primary").Click();
        // A rate of 20 is shown with two decimals and a percent sign.
        cut.WaitForAssertion(() => Assert.Contains("20.00%", cut.Markup));

        // Row 0 is the seeded rate, so this edits it and the new rate is row 1.
        cut.FindAll("tbody tr")[0].QuerySelector(".btn-icon")!.Click();
        cut.WaitForElement(".dialog input");
        cut.FindAll(".dialog input")[2].Change("0.5");
        // The second checkbox is the default flag, and it shows as Default in the row.
        cut.FindAll(".dialog input[type=checkbox]")[1].Change(true);
        cut.Find(".dialog-footer .btn-primary").Click();
        cut.WaitForAssertion(() => Assert.Contains("Default", cut.Find("tbody tr").TextContent));
        Assert.Equal(0.5m, Store.TaxRates.Single(r => r.Id == "r1").Rate);

        // Deletes the rate added above, leaving only the seeded one.
        cut.FindAll("tbody tr")[1].QuerySelector(".btn-danger")!.Click();
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tbody tr")));
        Assert.Equal("r1", Store.TaxRates.Single().Id);
    }

    [Fact]
    public void TaxRates_SaveRefusedByServer_KeepsTheDialogAndEdits()
    {
        Seed(s => s.TaxRates.Add(new TaxRate { Id = "r1", Name = "Zero", Code = "VAT_ZERO", IsEnabled = true }));
        var cut = Render<TaxRateManagement>();
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tbody tr")));
        cut.Find("tbody tr .btn-icon").Click();
        cut.WaitForElement(".dialog input");
        cut.FindAll(".dialog input")[0].Change("Zero rated");
        // Clearing the store makes the server refuse the save of a rate it no longer has.
        Seed(s => s.TaxRates.Clear());

        cut.Find(".dialog-footer .btn-primary").Click();

        cut.WaitForAssertion(() => Assert.Contains(Notes, n => n.StartsWith("Failed to save tax rate")));
        // The dialog keeps the edited name after the failure.
        Assert.Equal("Zero rated", cut.Find(".dialog input").GetAttribute("value"));
    }

    [Fact]
    public void StoreSettings_SavedFieldsComeBackOnReload()
    {
        var cut = Render<StoreSettingsPage>();
        cut.WaitForAssertion(() => Assert.Contains("Save Settings", cut.Markup));

        cut.Find("input[type=text]").Change("Melno Goods");
        cut.Find("input[type=email]").Change("shop@example.com");
        // The second number input is the low-stock threshold and the fifth checkbox is backorders.
        cut.FindAll("input[type=number]")[1].Change("3");
        cut.FindAll("input[type=checkbox]")[4].Change(true);
        cut.Find(".page-actions .btn-primary").Click();
        cut.WaitForAssertion(() => Assert.Contains("Settings saved successfully!", cut.Markup));

        // A second render loads from the server, so matching values show the save round-tripped.
        var again = Render<StoreSettingsPage>();
        again.WaitForAssertion(() => Assert.Equal("Melno Goods", again.Find("input[type=text]").GetAttribute("value")));
        Assert.Equal("shop@example.com", again.Find("input[type=email]").GetAttribute("value"));
        // The order prefix was never edited, so it keeps the value the store starts with.
        Assert.Equal((3, true, "ORD"), (Store.Settings.LowStockThreshold, Store.Settings.AllowBackorders, Store.Settings.OrderPrefix));
    }

    [Fact]
    public void StoreSettings_LoadAndSaveFailuresAreShown_AndFailedLoadCannotBeSaved()
    {
        var loaded = Render<StoreSettingsPage>();
        loaded.WaitForAssertion(() => Assert.Contains("Save Settings", loaded.Markup));
        // Disposing the test server makes every later API call fail, both the new page's load and
        // the already-loaded page's save.
        Server.Dispose();

        var failed = Render<StoreSettingsPage>();
        failed.WaitForAssertion(() => Assert.Contains("Save Settings", failed.Markup));
        // A page whose load failed keeps Save disabled.
        Assert.True(failed.Find(".page-actions .btn-primary").HasAttribute("disabled"));
        loaded.Find(".page-actions .btn-primary").Click();

        loaded.WaitForAssertion(() => Assert.Contains(Notes, n => n.StartsWith("Failed to save settings")));
        Assert.Contains(Notes, n => n.StartsWith("Failed to load settings"));
        Assert.DoesNotContain("Settings saved successfully!", loaded.Markup);
    }
}
