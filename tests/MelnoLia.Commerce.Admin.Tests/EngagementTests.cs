/*
 * Component tests for the loyalty and referral admin pages, plus the API client's behaviour when
 * no API URL is configured. Each test seeds members or referrals into the shared store through the
 * base class's Seed, then renders the page. It drives the page's buttons, dropdowns and Radzen
 * dialogs, and checks the rendered markup, the notification messages and the store. Tests that
 * open dialogs render a RadzenDialog host first, because the page's dialogs appear in that host
 * and not in the page's own markup.
 */
using Microsoft.Extensions.DependencyInjection;
using MelnoLia.Commerce.Admin.Pages;
using Radzen;
using Radzen.Blazor;

namespace MelnoLia.Commerce.Admin.Tests;

public class EngagementTests : CommerceTestBase
{
    /// <summary>
    /// Detail texts of every notification raised so far, in the order they were raised; tests
    /// compare against exact strings or count them.
    /// </summary>
    private IEnumerable<string> Notes => Services.GetRequiredService<NotificationService>().Messages.Select(m => m.Detail);

    /// <summary>
    /// Adds a customer and a loyalty account sharing one new id, with one transaction per tuple in
    /// the given order, and returns the id so tests can find the account in Store. The email is the
    /// lower-cased first name, so two members with the same first name would share an email.
    /// </summary>
    private Guid SeedMember(string first, params (int Points, string Type)[] transactions)
    {
        var id = Guid.NewGuid();
        Seed(s =>
        {
            s.Customers.Add(new Customer { Id = id, FirstName = first, LastName = "Test", Email = $"{first.ToLower()}@example.com" });
            s.LoyaltyAccounts.Add(new LoyaltyMember
            {
                CustomerId = id, CreatedAt = DateTime.UtcNow,
                Transactions = transactions.Select(t => new PointsTransaction { Points = t.Points, Type = t.Type, Description = $"{t.Type} {t.Points}", CreatedAt = DateTime.UtcNow }).ToList()
            });
        });
        return id;
    }

    /// <summary>
    /// Selects a Radzen dropdown option by its exact trimmed text; it throws if no option matches.
    /// </summary>
    private static void Pick(IRenderedComponent<Microsoft.AspNetCore.Components.IComponent> cut, string text) =>
        cut.FindAll(".rz-dropdown-item").First(li => li.TextContent.Trim() == text).Click();

    /// <summary>
    /// Clicks the first button whose text ends with the label, so text rendered before the label,
    /// such as an icon, doesn't stop the match.
    /// </summary>
    private static void ClickText(IRenderedComponent<Microsoft.AspNetCore.Components.IComponent> cut, string text) =>
        cut.FindAll("button").First(b => b.TextContent.Trim().EndsWith(text)).Click();

    /// <summary>Opens the row's Award or Adjust dialog, enters points and reason and confirms.</summary>
    private static void EnterPoints(IRenderedComponent<LoyaltyManagement> cut, IRenderedComponent<RadzenDialog> dialogs, string action, string points, string reason)
    {
        // The row buttons are found by their title. With several members this picks the first row.
        cut.Find($"button[title='{action} Points']").Click();
        // Waiting until the dialog shows exactly two inputs keeps the Change calls below from
        // running before the dialog has rendered.
        dialogs.WaitForAssertion(() => Assert.Equal(2, dialogs.FindAll("input").Count));
        dialogs.FindAll("input")[0].Change(points);
        dialogs.FindAll("input")[1].Change(reason);
        // Exact text match picks the dialog's confirm button rather than the row button with the
        // same word in its title.
        dialogs.FindAll("button").First(b => b.TextContent.Trim() == action).Click();
    }

    [Fact]
    public void Loyalty_ShowsStatsAndAccounts_FiltersByTierAndPoints()
    {
        // Balances are 4,200 and 300, so the 4,500 asserted below equals their sum.
        SeedMember("Alice", (5200, "earn"), (-1000, "redeem"));
        SeedMember("Ben", (300, "earn"));

        var cut = Render<LoyaltyManagement>();

        cut.WaitForAssertion(() => Assert.Contains("Accounts by Tier", cut.Markup));
        Assert.Contains("Alice Test", cut.Markup);
        Assert.Contains("4,500", cut.Markup);
        Assert.Contains("£10.00", cut.Markup);

        // Min and max are both 300, so the filter keeps a balance equal to either bound: the
        // 300-point member stays and the 4,200 one drops out.
        cut.Find("input[placeholder='Min points']").Change("300");
        cut.Find("input[placeholder='Max points']").Change("300");
        ClickText(cut, "Search");
        cut.WaitForAssertion(() => { Assert.Contains("Ben Test", cut.Markup); Assert.DoesNotContain("Alice Test", cut.Markup); });

        // Choosing Gold runs on top of the 300–300 range, and no account matches.
        Pick(cut, "Gold");
        cut.WaitForAssertion(() => Assert.Contains("No loyalty accounts found", cut.Markup));
    }

    [Fact]
    public void Loyalty_ViewTiersAndTransactions()
    {
        SeedMember("Alice", (5200, "earn"), (-1000, "redeem"));
        var dialogs = Render<RadzenDialog>();
        var cut = Render<LoyaltyManagement>();
        cut.WaitForAssertion(() => Assert.Contains("Accounts by Tier", cut.Markup));

        ClickText(cut, "View Tiers");
        dialogs.WaitForAssertion(() => Assert.Contains("10,000+ points", dialogs.Markup));
        Assert.Contains("Free shipping", dialogs.Markup);

        cut.Find("button[title='View Transactions']").Click();
        dialogs.WaitForAssertion(() => Assert.Contains("Transactions - Alice Test", dialogs.Markup));
        // Negative points appear in the seeded description, and positive points are shown with a
        // leading plus.
        Assert.Contains("redeem -1000", dialogs.Markup);
        Assert.Contains("+5200", dialogs.Markup);
    }

    [Fact]
    public void Loyalty_AwardAndAdjust_BalanceAndTierFollow()
    {
        var id = SeedMember("Ben", (300, "earn"));
        var dialogs = Render<RadzenDialog>();
        var cut = Render<LoyaltyManagement>();
        // 300 points starts in BRONZE.
        cut.WaitForAssertion(() => Assert.Contains("BRONZE", cut.Markup));

        EnterPoints(cut, dialogs, "Award", "800", "Promotional bonus");
        // 300 + 800 = 1,100 moves the member to SILVER.
        cut.WaitForAssertion(() => Assert.Contains("SILVER", cut.Markup));
        Assert.Contains("1,100", cut.Markup);

        EnterPoints(cut, dialogs, "Adjust", "-200", "Correction");
        cut.WaitForAssertion(() => Assert.Contains("Points adjusted by -200", Notes));
        // The angle brackets make this match an element whose whole text is 900, so a value such
        // as 1,900 can't pass. 1,100 − 200 = 900 keeps SILVER.
        cut.WaitForAssertion(() => Assert.Contains(">900<", cut.Markup));
        Assert.Contains("SILVER", cut.Markup);
        // The store keeps one transaction per action in order, so the adjustment is recorded as a
        // negative entry, not as an edit of an earlier one.
        Assert.Equal(new[] { 300, 800, -200 }, Store.LoyaltyAccounts.Single(m => m.CustomerId == id).Transactions.Select(t => t.Points));
    }

    [Fact]
    public void Loyalty_AdjustRefusals_ZeroOrNoReasonSendNothing_NegativeBalanceFails()
    {
        var id = SeedMember("Ben", (300, "earn"));
        var dialogs = Render<RadzenDialog>();
        var cut = Render<LoyaltyManagement>();
        cut.WaitForAssertion(() => Assert.Contains("BRONZE", cut.Markup));

        // A zero amount and an empty reason send no request and raise no notification. −500 on a
        // 300 balance would go below zero, so the server refuses it.
        EnterPoints(cut, dialogs, "Adjust", "0", "Correction");
        EnterPoints(cut, dialogs, "Adjust", "-50", "");
        EnterPoints(cut, dialogs, "Adjust", "-500", "Too much");

        cut.WaitForAssertion(() => Assert.Contains("Failed to adjust points", Notes));
        // One notification in total shows the first two attempts raised nothing.
        Assert.Single(Notes);
        Assert.Single(Store.LoyaltyAccounts.Single(m => m.CustomerId == id).Transactions);
    }

    [Fact]
    public async Task Client_WithNoApiUrl_ListsThrowAndPointWritesAnswerNull()
    {
        // This registration has no API URL and is added after the base class's own, so it is the
        // one resolved.
        Services.AddSingleton(sp => new CommerceConfigurationService(sp.GetRequiredService<IHttpClientFactory>()));
        var client = Services.GetRequiredService<CommerceApiClient>();

        // Point writes and the single-account fetch answer null, while the list calls below throw.
        Assert.Null(await client.AwardBonusPointsAsync(Guid.NewGuid(), 10, "Bonus"));
        Assert.Null(await client.AdjustLoyaltyPointsAsync(Guid.NewGuid(), -10, "Fix"));
        Assert.Null(await client.GetLoyaltyAccountWithTransactionsAsync(Guid.NewGuid(), 50));
        await Assert.ThrowsAnyAsync<Exception>(() => client.GetLoyaltyAccountsAsync(null, null, null, null, 1, 100, "createdAt", true));
        await Assert.ThrowsAnyAsync<Exception>(() => client.GetReferralsAsync());
    }

    /// <summary>
    /// Every seeded referral has the same referrer. Rewards are 10 and 5, and the issued flag sets
    /// both reward flags together. The qualification deadline is 30 days after creation.
    /// </summary>
    private void SeedReferral(string referred, string status, DateTime createdAt, bool issued = false) =>
        Seed(s => s.Referrals.Add(new Referral
        {
            ReferrerName = "Alice Test", ReferrerEmail = "alice@example.com", ReferredCustomerName = referred, ReferredCustomerEmail = $"{referred.ToLower()}@example.com",
            Status = status, ReferrerReward = 10m, ReferredReward = 5m, ReferrerRewardIssued = issued, ReferredRewardIssued = issued,
            QualificationDeadline = createdAt.AddDays(30), CreatedAt = createdAt
        }));

    [Fact]
    public void Referrals_ShowStatsConfigAndDetails()
    {
        SeedReferral("Chloe", "rewarded", new DateTime(2026, 11, 2, 9, 0, 0, DateTimeKind.Utc), issued: true);
        SeedReferral("Dan", "pending", new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc));
        var dialogs = Render<RadzenDialog>();
        var cut = Render<ReferralManagement>();

        cut.WaitForAssertion(() => Assert.Contains("Rewards Issued", cut.Markup));
        // Only the issued referral counts here: 10 + 5 = 15.
        Assert.Contains("£15.00", cut.Markup);
        Assert.Contains("Chloe", cut.Markup);

        ClickText(cut, "View Config");
        dialogs.WaitForAssertion(() => Assert.Contains("store credit", dialogs.Markup));
        Assert.Contains("30 days", dialogs.Markup);

        // Index 1 is the older referral, so the grid lists newer referrals first.
        cut.FindAll("button[title='View Details']")[1].Click();
        dialogs.WaitForAssertion(() => Assert.Contains("chloe@example.com", dialogs.Markup));
        Assert.Contains("02 Nov 2026 09:00", dialogs.Markup);
    }

    [Fact]
    public void Referrals_StatusFilter_AndToDateTakesInItsWholeDay()
    {
        SeedReferral("Chloe", "rewarded", new DateTime(2026, 11, 2, 9, 0, 0, DateTimeKind.Utc));
        SeedReferral("Dan", "pending", new DateTime(2026, 12, 1, 18, 20, 0, DateTimeKind.Utc));
        SeedReferral("Eve", "pending", new DateTime(2026, 12, 2, 8, 0, 0, DateTimeKind.Utc));
        var cut = Render<ReferralManagement>();
        cut.WaitForAssertion(() => Assert.Contains("Eve", cut.Markup));

        Pick(cut, "Pending");
        cut.WaitForAssertion(() => { Assert.Contains("Eve", cut.Markup); Assert.DoesNotContain("Chloe", cut.Markup); });

        // The picker reads the typed text through JS.
        JSInterop.Setup<string>("Radzen.getInputValue", _ => true).SetResult("01/12/2026");
        // Both pickers read the same JS result, so From and To are the same day.
        cut.Find("input[placeholder='From date']").Change("01/12/2026");
        cut.Find("input[placeholder='To date']").Change("01/12/2026");
        ClickText(cut, "Search");
        // The later referral on that day is included and the one early the next morning is not, so
        // the To date covers its whole day.
        cut.WaitForAssertion(() => { Assert.Contains("Dan", cut.Markup); Assert.DoesNotContain("Eve", cut.Markup); });
    }

    [Fact]
    public void Referrals_WithNoApiUrl_ShowLoadErrorAndConfigWarning()
    {
        Services.AddSingleton(sp => new CommerceConfigurationService(sp.GetRequiredService<IHttpClientFactory>()));
        var cut = Render<ReferralManagement>();

        cut.WaitForAssertion(() => Assert.Contains("No referrals found", cut.Markup));
        ClickText(cut, "View Config");

        // The exact sequence shows the failed load raises one notice, then View Config raises the
        // second.
        Assert.Equal(new[] { "Failed to load referrals", "Configuration not available" }, Notes);
    }
}
