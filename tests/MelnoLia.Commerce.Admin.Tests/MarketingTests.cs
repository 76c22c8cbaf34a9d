/*
 * Component tests for the discount code and product review pages, covering the list views, the
 * discount edit page, confirm dialogs and failures reported as Radzen notifications. Each test
 * seeds discount codes or reviews through Seed and renders the page, with RadzenDialog or
 * RadzenNotification hosts where dialogs or notices must appear. It checks the rendered markup,
 * the navigation URI and Store. Failure tests either clear the store after loading or register a
 * configuration with no API URL.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using Radzen.Blazor;
using MelnoLia.Commerce.Admin.Pages;

namespace MelnoLia.Commerce.Admin.Tests;

public class MarketingTests : CommerceTestBase
{
    /// <summary>
    /// The code field is the first Radzen textbox on the edit page.
    /// </summary>
    private const string CodeInput = "input.rz-textbox";

    /// <summary>
    /// An active 10% code with a fresh id.
    /// </summary>
    private static DiscountCode Code(string code) =>
        new() { Id = Guid.NewGuid(), Code = code, Type = DiscountType.Percentage, Value = 10, IsActive = true };

    /// <summary>
    /// Every review is for the same product with rating 4. daysAgo sets how old the review is.
    /// </summary>
    private static ProductReview Review(string title, bool approved, int daysAgo) =>
        new() { Id = Guid.NewGuid(), Product = new Product { Name = "Desk Lamp" }, Title = title, Rating = 4, IsApproved = approved, CreatedAt = DateTime.UtcNow.AddDays(-daysAgo) };

    [Fact]
    public void Discounts_ShowServerCodes_DeleteAfterConfirm()
    {
        Seed(s =>
        {
            s.DiscountCodes.Add(Code("AUTUMN15"));
            s.DiscountCodes.Add(Code("SPRING5"));
            s.DiscountCodes[1].TimesUsed = 3;
            s.DiscountCodes[1].UsageLimit = 20;
        });
        var dialogs = Render<RadzenDialog>();
        var cut = Render<DiscountManagement>();

        cut.WaitForAssertion(() => Assert.Contains("SPRING5", cut.Markup));
        // Shown as times used / usage limit.
        Assert.Contains("3 / 20", cut.Markup);
        // The first delete button belongs to the first code, so that is the one removed.
        cut.FindAll("button").First(b => b.TextContent.Contains("delete")).Click();
        // The click runs inside the wait so it retries until the confirm dialog's Delete button
        // exists.
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").First(b => b.TextContent.Contains("Delete")).Click());

        cut.WaitForAssertion(() => Assert.DoesNotContain("AUTUMN15", cut.Markup));
        Assert.Equal("SPRING5", Store.DiscountCodes.Single().Code);
    }

    [Fact]
    public void DiscountEdit_CreateThenEdit_SavedFieldsComeBack()
    {
        var nav = Services.GetRequiredService<NavigationManager>();
        // Guid.Empty opens the page in create mode.
        var create = Render<DiscountEdit>(p => p.Add(x => x.Id, Guid.Empty));
        create.Find(CodeInput).Change("TENOFF");
        // Input 1 is the description and input 3 the value.
        create.FindAll("input")[1].Change("Ten percent off");
        create.FindAll("input")[3].Change("10");
        create.Find("form").Submit();
        // A successful save returns to the discount list.
        create.WaitForAssertion(() => Assert.EndsWith("/commerce/admin/discounts", nav.Uri));

        var id = Store.DiscountCodes.Single().Id;
        var edit = Render<DiscountEdit>(p => p.Add(x => x.Id, id));
        edit.WaitForAssertion(() => Assert.Equal("TENOFF", edit.Find(CodeInput).GetAttribute("value")));
        Assert.Equal(("Ten percent off", "10"), (edit.FindAll("input")[1].GetAttribute("value"), edit.FindAll("input")[3].GetAttribute("value")));
        edit.FindAll("input")[1].Change("Ten percent off, spring");
        edit.Find("form").Submit();

        edit.WaitForAssertion(() => Assert.Equal("Ten percent off, spring", Store.DiscountCodes.Single().Description));
        // Saving an existing code updates it in place and keeps its id.
        Assert.Equal(id, Store.DiscountCodes.Single().Id);
    }

    [Fact]
    public void Reviews_PendingOrAll_ApproveAndDeleteAfterConfirm()
    {
        Seed(s =>
        {
            s.Reviews.Add(Review("Too dim", false, 1));
            s.Reviews.Add(Review("Great lamp", true, 5));
        });
        var dialogs = Render<RadzenDialog>();
        var cut = Render<ReviewManagement>();

        cut.WaitForAssertion(() => Assert.Contains("Too dim", cut.Markup));
        // Only pending reviews show until the checkbox switches to all reviews.
        Assert.DoesNotContain("Great lamp", cut.Markup);
        cut.Find(".rz-chkbox").Click();
        cut.WaitForAssertion(() => Assert.Contains("Great lamp", cut.Markup));

        cut.Find("button[title='Approve']").Click();
        // Approving the only pending review leaves no Approve buttons.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("button[title='Approve']")));
        Assert.All(Store.Reviews, r => Assert.True(r.IsApproved));

        // Index 1 is the approved review, which is the one deleted.
        cut.FindAll("button[title='Delete']")[1].Click();
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").First(b => b.TextContent.Contains("Delete")).Click());
        cut.WaitForAssertion(() => Assert.Equal("Too dim", Store.Reviews.Single().Title));
        cut.WaitForAssertion(() => Assert.DoesNotContain("Great lamp", cut.Markup));
    }

    [Fact]
    public void Discounts_StatusFollowsTheFirstMatchingFlag()
    {
        Seed(s =>
        {
            var inactive = Code("A-OFF"); inactive.IsActive = false; inactive.ExpiresAt = DateTime.UtcNow.AddDays(-1);
            // Each code also carries a flag that comes later in the order, so the badge shows the
            // first matching flag: inactive before expired, before scheduled, before limit
            // reached.
            var expired = Code("B-OLD"); expired.ExpiresAt = DateTime.UtcNow.AddDays(-1); expired.StartsAt = DateTime.UtcNow.AddDays(1);
            // A usage limit of 0 is shown as unlimited (0 / ∞) and does not count as reached.
            var scheduled = Code("C-SOON"); scheduled.StartsAt = DateTime.UtcNow.AddDays(1); scheduled.UsageLimit = 0;
            var used = Code("D-USED"); used.UsageLimit = 2; used.TimesUsed = 2;
            s.DiscountCodes.AddRange([inactive, expired, scheduled, used, Code("E-LIVE")]);
        });
        var cut = Render<DiscountManagement>();

        cut.WaitForAssertion(() => Assert.Equal(5, cut.FindAll(".rz-badge").Count));
        Assert.Equal(new[] { "Inactive", "Expired", "Scheduled", "Limit Reached", "Active" }, cut.FindAll(".rz-badge").Select(b => b.TextContent.Trim()));
        Assert.Contains("0 / ∞", cut.Markup);
    }

    [Fact]
    public void DiscountEdit_UnknownIdOrRejectedSave_SaysSoOnThePage()
    {
        var nav = Services.GetRequiredService<NavigationManager>();
        Seed(s => s.DiscountCodes.Add(Code("TAKEN")));
        var notices = Render<RadzenNotification>();

        // An unknown id raises a notice and sends the user back to the list.
        Render<DiscountEdit>(p => p.Add(x => x.Id, Guid.NewGuid()));
        WaitForNotice(notices, "Discount not found");
        notices.WaitForAssertion(() => Assert.EndsWith("/commerce/admin/discounts", nav.Uri));

        // Fixes the URI so the failed save below can be shown not to navigate.
        nav.NavigateTo("/commerce/admin/discounts/00000000-0000-0000-0000-000000000000");
        var create = Render<DiscountEdit>(p => p.Add(x => x.Id, Guid.Empty));
        // The server refuses this save while the seeded code exists, so the store keeps one code.
        create.Find(CodeInput).Change("taken");
        create.Find("form").Submit();

        WaitForNotice(notices, "Failed to save discount");
        Assert.Single(Store.DiscountCodes);
        Assert.EndsWith("/00000000-0000-0000-0000-000000000000", nav.Uri);
    }

    [Fact]
    public void Reviews_GoneFromTheServer_ApproveAndDeleteFail()
    {
        Seed(s => s.Reviews.Add(Review("Too dim", false, 1)));
        var notices = Render<RadzenNotification>();
        var dialogs = Render<RadzenDialog>();
        var cut = Render<ReviewManagement>();
        cut.WaitForAssertion(() => Assert.Contains("Too dim", cut.Markup));
        // Cleared after load, so the page still shows the review while the server no longer has
        // it.
        Seed(s => s.Reviews.Clear());

        cut.Find("button[title='Approve']").Click();
        WaitForNotice(notices, "Failed to approve review");
        // A failed approve leaves the row marked Pending.
        Assert.Contains("Pending", cut.Markup);
        cut.Find("button[title='Delete']").Click();
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").First(b => b.TextContent.Contains("Delete")).Click());
        WaitForNotice(notices, "Failed to delete review");
    }

    [Fact]
    public void MarketingLists_WithNoApiUrl_ShowTheLoadError()
    {
        Services.AddSingleton(sp => new CommerceConfigurationService(sp.GetRequiredService<IHttpClientFactory>()));
        var notices = Render<RadzenNotification>();

        var discounts = Render<DiscountManagement>();
        var reviews = Render<ReviewManagement>();

        // The notice joins the failure prefix and the exception message.
        WaitForNotice(notices, "Failed to load discounts: The Commerce API URL is not configured");
        WaitForNotice(notices, "Failed to load reviews: The Commerce API URL is not configured");
        // The grids still render, with no rows.
        discounts.WaitForAssertion(() => Assert.Contains("rz-grid-table", discounts.Markup));
        reviews.WaitForAssertion(() => Assert.Contains("rz-grid-table", reviews.Markup));
    }

    private static void WaitForNotice(IRenderedComponent<RadzenNotification> notices, string text) =>
        notices.WaitForAssertion(() => Assert.Contains(text, notices.Markup));
}
