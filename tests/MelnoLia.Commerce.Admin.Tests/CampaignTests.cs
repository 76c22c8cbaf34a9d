/*
 * Component tests that drive the gift card and email campaign admin pages through their visible
 * controls. Each test seeds the store the pages load from, renders a page next to a dialog host
 * when confirmations are needed, clicks and types as a user would, and then checks both the markup
 * and the store. The store checks prove that an action reached the server and was not only
 * redrawn. WaitForAssertion retries each check until the page has re-rendered after its
 * asynchronous load or save, so checks that depend on a click are wrapped in it rather than made
 * at once.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using MelnoLia.Commerce.Admin.Pages;

namespace MelnoLia.Commerce.Admin.Tests;

public class CampaignTests : CommerceTestBase
{
    /// <summary>
    /// Builds a card whose history is one issue of the full amount and one redeem of minus the
    /// spent amount, so the balance the pages show is issued minus spent. A card with nothing spent
    /// still gets a redeem transaction of zero. Expiry is counted in days from now, so a negative
    /// value gives a card that has already expired.
    /// </summary>
    private static GiftCard Card(string code, decimal issued, decimal spent = 0, bool active = true, int expiresInDays = 365, string? email = null) => new()
    {
        Id = Guid.NewGuid(), Code = code, InitialBalance = issued, IsActive = active, RecipientEmail = email,
        ExpiresAt = DateTime.UtcNow.AddDays(expiresInDays), CreatedAt = DateTime.UtcNow.AddDays(-10),
        Transactions =
        {
            new GiftCardTransaction { CreatedAt = DateTime.UtcNow.AddDays(-10), Amount = issued, TransactionType = "issue" },
            new GiftCardTransaction { CreatedAt = DateTime.UtcNow.AddDays(-5), Amount = -spent, TransactionType = "redeem" }
        }
    };

    /// <summary>
    /// The subject is derived from the name, which lets the search test match a campaign by subject
    /// text that differs from its name.
    /// </summary>
    private static EmailCampaign Campaign(string name, string status, string audience = "all") =>
        new() { Id = Guid.NewGuid(), Name = name, Subject = $"About {name}", Status = status, TargetAudience = audience };

    [Fact]
    public void GiftCards_StatsSearchCreateDetailsDeactivateAndReactivate()
    {
        Seed(s =>
        {
            s.GiftCards.Add(Card("GC-AAAA", 50, spent: 20, email: "alice@example.com"));
            s.GiftCards.Add(Card("GC-BBBB", 25));
        });
        var dialogs = Render<RadzenDialog>();
        var cut = Render<GiftCardManagement>();

        // The two cards issue 50 + 25 = £75.00 in total and hold (50 − 20) + 25 = £55.00.
        cut.WaitForAssertion(() => Assert.Contains("£75.00", cut.Markup));
        Assert.Contains("£55.00", cut.Markup);
        // "alice" matches neither card code, only GC-AAAA's recipient email, so the search must
        // look beyond the code.
        cut.Find("input[placeholder='Search by code...']").Input("alice");
        cut.WaitForAssertion(() => Assert.DoesNotContain("GC-BBBB", cut.Markup));
        Assert.Contains("GC-AAAA", cut.Markup);

        cut.FindAll("button").Single(b => b.TextContent.Contains("Create Gift Card")).Click();
        // The dialog opens asynchronously, so setting its amount is retried until the numeric
        // input exists.
        dialogs.WaitForAssertion(() => dialogs.Find(".rz-numeric input").Change("40"));
        dialogs.FindAll("button").Single(b => b.TextContent.Contains("Create Gift Card")).Click();
        // The new £40 card raises the issued total from 75 to 115.
        cut.WaitForAssertion(() => Assert.Contains("£115.00", cut.Markup));
        var created = Store.GiftCards.Single(c => c.InitialBalance == 40);
        Assert.StartsWith("GC-", created.Code);

        // With the search still narrowed to GC-AAAA, the first View Details button is expected to
        // be that card's. Its dialog must list the upper-cased redeem entry and the balance 50 −
        // 20 = £30.00.
        cut.WaitForAssertion(() => cut.Find("[title='View Details']").Click());
        dialogs.WaitForAssertion(() => Assert.Contains("REDEEM", dialogs.Markup));
        Assert.Contains("£30.00", dialogs.Markup);
        dialogs.FindAll("button").Single(b => b.TextContent.Contains("Close")).Click();

        // Deactivation needs confirmation in a dialog, while reactivation below takes effect on a
        // single click.
        cut.WaitForAssertion(() => cut.Find("[title='Deactivate']").Click());
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").Single(b => b.TextContent == "Deactivate").Click());
        cut.WaitForAssertion(() => Assert.NotNull(cut.Find("[title='Reactivate']")));
        Assert.False(Store.GiftCards.Single(c => c.Code == "GC-AAAA").IsActive);
        cut.WaitForAssertion(() => cut.Find("[title='Reactivate']").Click());
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("[title='Reactivate']")));
        Assert.True(Store.GiftCards.Single(c => c.Code == "GC-AAAA").IsActive);
    }

    [Fact]
    public void EmailCampaigns_StatsSearchFilterAndEachActionItsStatusAllows()
    {
        Seed(s =>
        {
            // Three customers, of whom only the first is both active and accepts marketing. This
            // sets the recipient count checked after Send Now.
            s.Customers.Add(new Customer { Id = Guid.NewGuid(), IsActive = true, AcceptsMarketing = true });
            s.Customers.Add(new Customer { Id = Guid.NewGuid(), IsActive = true });
            s.Customers.Add(new Customer { Id = Guid.NewGuid(), IsActive = false, AcceptsMarketing = true });
            s.EmailCampaigns.Add(Campaign("Spring Sale", "draft", "subscribers"));
            s.EmailCampaigns.Add(Campaign("Draft Idea", "draft"));
            s.EmailCampaigns.Add(Campaign("Summer Teaser", "scheduled"));
            s.EmailCampaigns.Add(Campaign("Autumn Launch", "sending"));
            s.EmailCampaigns.Add(Campaign("Winter Hints", "paused"));
            // The only campaign with sent figures, so the stats row must read 10 sent, 30.0% opens
            // and 6.0% clicks.
            s.EmailCampaigns.Add(new EmailCampaign { Id = Guid.NewGuid(), Name = "Old News", Subject = "Last year", Status = "sent", TargetAudience = "all", SentCount = 10, OpenRate = 30, ClickRate = 6 });
        });
        var dialogs = Render<RadzenDialog>();
        var cut = Render<EmailCampaignManagement>();
        // Matches the row whose link text equals the name exactly, so "Spring Sale" and "Spring
        // Sale (Copy)" stay apart. Single throws if no row matches or more than one does.
        AngleSharp.Dom.IElement Row(string name) => cut.FindAll("tr").Single(r => r.QuerySelector("a")?.TextContent == name);
        // Clicks the action button with that title in the named row, then, when a confirm label is
        // given, clicks the dialog button whose text is exactly that label. Both steps are retried
        // until the re-rendered markup has them.
        void Act(string name, string action, string? confirm = null)
        {
            cut.WaitForAssertion(() => Row(name).QuerySelector($"[title='{action}']")!.Click());
            if (confirm != null)
                dialogs.WaitForAssertion(() => dialogs.FindAll("button").Single(b => b.TextContent == confirm).Click());
        }
        // A deleted campaign reads as "gone", so deletion can be awaited like any status change.
        string StatusOf(string name) => Store.EmailCampaigns.SingleOrDefault(c => c.Name == name)?.Status ?? "gone";

        // The h3 figures in page order are the campaign count (6), sent total, open rate and click
        // rate.
        cut.WaitForAssertion(() => Assert.Equal(new[] { "6", "10", "30.0%", "6.0%" }, cut.FindAll("h3").Select(h => h.TextContent)));
        // The buttons a row offers depend on its status: a draft gets every action, a sent
        // campaign only Edit and Duplicate.
        Assert.Equal("Edit,Duplicate,Send Now,Schedule,Delete", string.Join(",", Row("Draft Idea").QuerySelectorAll("button").Select(b => b.GetAttribute("title"))));
        Assert.Equal("Edit,Duplicate", string.Join(",", Row("Old News").QuerySelectorAll("button").Select(b => b.GetAttribute("title"))));
        // "LAST YEAR" matches only Old News's subject "Last year", so the search is by subject and
        // ignores case. It is applied on Enter.
        cut.Find("input[placeholder='Search campaigns...']").Input("LAST YEAR");
        cut.Find("input[placeholder='Search campaigns...']").KeyPress("Enter");
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Old News" }, cut.FindAll("tr a").Select(a => a.TextContent)));
        // The search text is cleared so that the status filter below is tested on its own.
        cut.Find("input[placeholder='Search campaigns...']").Input("");
        cut.WaitForAssertion(() => cut.Find("li[aria-label='Paused']").Click());
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Winter Hints" }, cut.FindAll("tr a").Select(a => a.TextContent)));
        cut.WaitForAssertion(() => cut.Find("li[aria-label='All']").Click());
        cut.WaitForAssertion(() => Assert.Equal(6, cut.FindAll("tr a").Count));

        // Spring Sale targets subscribers, and of the three seeded customers only one is active
        // and accepts marketing, so sending records a SentCount of 1.
        Act("Spring Sale", "Send Now", "Send Now");
        cut.WaitForAssertion(() => Assert.Equal("sent", StatusOf("Spring Sale")));
        Assert.Equal(1, Store.EmailCampaigns.Single(c => c.Name == "Spring Sale").SentCount);
        // Duplicating stores a draft named with " (Copy)" and opens its edit page, whose address
        // ends with the new copy's id.
        Act("Spring Sale", "Duplicate");
        cut.WaitForAssertion(() => Assert.Contains("/commerce/admin/email-campaigns/edit/", Services.GetRequiredService<NavigationManager>().Uri));
        var copy = Store.EmailCampaigns.Single(c => c.Name == "Spring Sale (Copy)");
        Assert.EndsWith($"/edit/{copy.Id}", Services.GetRequiredService<NavigationManager>().Uri);
        Assert.Equal("draft", copy.Status);
        // Scheduling sets ScheduledAt to local time about an hour ahead, with an unspecified
        // DateTimeKind. The check allows 55 to 61 minutes so that slow test runs still pass.
        Act("Spring Sale (Copy)", "Schedule", "Schedule");
        cut.WaitForAssertion(() => Assert.Equal("scheduled", StatusOf("Spring Sale (Copy)")));
        Assert.Equal(DateTimeKind.Unspecified, copy.ScheduledAt!.Value.Kind);
        Assert.InRange(copy.ScheduledAt.Value, DateTime.Now.AddMinutes(55), DateTime.Now.AddMinutes(61));
        // Each remaining action is taken from the only status that offers it: scheduled to
        // cancelled, sending to paused, paused back to sent, and a deleted draft leaves the store.
        Act("Summer Teaser", "Cancel", "Cancel Campaign");
        cut.WaitForAssertion(() => Assert.Equal("cancelled", StatusOf("Summer Teaser")));
        Act("Autumn Launch", "Pause");
        cut.WaitForAssertion(() => Assert.Equal("paused", StatusOf("Autumn Launch")));
        Act("Winter Hints", "Resume");
        cut.WaitForAssertion(() => Assert.Equal("sent", StatusOf("Winter Hints")));
        Act("Draft Idea", "Delete", "Delete");
        cut.WaitForAssertion(() => Assert.Equal("gone", StatusOf("Draft Idea")));
    }

    [Fact]
    public void CampaignEdit_RefusesAnEmptyNameThenCreatesAndEdits()
    {
        var nav = Services.GetRequiredService<NavigationManager>();
        // An Id of "new" opens the form for creating a campaign instead of loading one.
        var cut = Render<EmailCampaignEdit>(p => p.Add(x => x.Id, "new"));

        cut.Find("input[name='Subject']").Change("Fresh stock this week");
        // A submit with no name must show the validation message and store nothing.
        cut.Find("form").Submit();
        Assert.Contains("Name is required", cut.Markup);
        Assert.Empty(Store.EmailCampaigns);
        cut.Find("input[name='Name']").Change("Restock Alert");
        // Choosing the Marketing Subscribers option stores the audience as "subscribers", and a
        // new campaign starts as a draft.
        cut.Find("li[aria-label='Marketing Subscribers']").Click();
        cut.Find("form").Submit();
        cut.WaitForAssertion(() => Assert.EndsWith("/commerce/admin/email-campaigns", nav.Uri));
        var saved = Store.EmailCampaigns.Single();
        Assert.Equal(("Restock Alert", "Fresh stock this week", "subscribers", "draft"), (saved.Name, saved.Subject, saved.TargetAudience, saved.Status));

        // Reopening by the saved id must fill the form from the store before the subject is
        // changed and saved again.
        var edit = Render<EmailCampaignEdit>(p => p.Add(x => x.Id, saved.Id.ToString()));
        edit.WaitForAssertion(() => Assert.Equal("Restock Alert", edit.Find("input[name='Name']").GetAttribute("value")));
        edit.Find("input[name='Subject']").Change("Back in stock");
        edit.Find("form").Submit();
        edit.WaitForAssertion(() => Assert.Equal("Back in stock", Store.EmailCampaigns.Single().Subject));
    }

    [Fact]
    public void CampaignEdit_UnknownIdReturnsToTheListAndAFailedSaveStays()
    {
        var nav = Services.GetRequiredService<NavigationManager>();
        var notes = Services.GetRequiredService<NotificationService>();
        // Covers both an id that is not a Guid and a Guid that matches no campaign. Each must send
        // the user back to the list with "Campaign not found".
        foreach (var id in new[] { "not-an-id", Guid.NewGuid().ToString() })
        {
            // The address is reset and old messages are cleared on each pass, so the checks that
            // follow prove this pass navigated and notified.
            nav.NavigateTo("/");
            notes.Messages.Clear();
            var missing = Render<EmailCampaignEdit>(p => p.Add(x => x.Id, id));
            missing.WaitForAssertion(() => Assert.EndsWith("/commerce/admin/email-campaigns", nav.Uri));
            Assert.Contains(notes.Messages, m => m.Detail == "Campaign not found");
        }

        var campaign = Campaign("Gone Soon", "draft");
        Seed(s => s.EmailCampaigns.Add(campaign));
        nav.NavigateTo("/");
        var cut = Render<EmailCampaignEdit>(p => p.Add(x => x.Id, campaign.Id.ToString()));
        cut.WaitForAssertion(() => cut.Find("form"));
        // The campaign is removed after the form has loaded, so the save fails on the server.
        Seed(s => s.EmailCampaigns.Clear());
        cut.Find("form").Submit();
        cut.WaitForAssertion(() => Assert.Contains(notes.Messages, m => m.Detail == "Failed to save campaign"));
        // A failed save must leave the address where it was before the page was opened.
        Assert.Equal("http://localhost/", nav.Uri);
    }

    [Fact]
    public void GiftCards_StatusFilterFollowsActiveFlagExpiryAndBalance()
    {
        Seed(s =>
        {
            s.GiftCards.Add(Card("GC-LIVE", 50));
            // Each card fails exactly one condition: inactive, expired a day ago, or with 50 − 50
            // = 0 left. Each status option should therefore show one card.
            s.GiftCards.Add(Card("GC-OFF", 50, active: false));
            s.GiftCards.Add(Card("GC-OLD", 50, expiresInDays: -1));
            s.GiftCards.Add(Card("GC-USED", 50, spent: 50));
        });
        var cut = Render<GiftCardManagement>();
        cut.WaitForAssertion(() => Assert.Contains("Total Cards", cut.Markup));
        Assert.Equal(4, cut.FindAll("td code").Count);

        // Each option is clicked in turn, and the list must then show only its matching code.
        foreach (var (option, code) in new[] { ("Active", "GC-LIVE"), ("Inactive", "GC-OFF"), ("Expired", "GC-OLD"), ("Fully Redeemed", "GC-USED") })
        {
            cut.WaitForAssertion(() => cut.Find($"li[aria-label='{option}']").Click());
            cut.WaitForAssertion(() => Assert.Equal(new[] { code }, cut.FindAll("td code").Select(c => c.TextContent)));
        }
    }

    [Fact]
    public void Lists_WithNoApiUrl_ReportTheFailedLoad()
    {
        // Registered after the base setup, this becomes the resolved CommerceConfigurationService,
        // built from the client factory alone. Both list pages must then report that their load
        // failed.
        Services.AddSingleton(sp => new CommerceConfigurationService(sp.GetRequiredService<IHttpClientFactory>()));
        var notes = Services.GetRequiredService<NotificationService>();

        Render<GiftCardManagement>();
        var cut = Render<EmailCampaignManagement>();

        // Both pages are rendered before the wait, so by the time the campaign failure shows, the
        // gift card failure is expected too.
        cut.WaitForAssertion(() => Assert.Contains(notes.Messages, m => m.Detail == "Failed to load email campaigns"));
        Assert.Contains(notes.Messages, m => m.Detail == "Failed to load gift cards");
    }

    [Fact]
    public async Task Client_MissingOrRefused_AnswersNullOrFalse()
    {
        var sent = Campaign("Done", "sent");
        Seed(s => s.EmailCampaigns.Add(sent));
        var client = Services.GetRequiredService<CommerceApiClient>();

        Assert.Null(await client.GetGiftCardAsync(Guid.NewGuid()));
        // A gift card of amount zero is refused, and the client reports that as null. Pausing a
        // campaign that is already sent is refused, and reported as false.
        Assert.Null(await client.CreateGiftCardAsync(new CreateGiftCardRequest { Amount = 0 }));
        Assert.False(await client.PauseEmailCampaignAsync(sent.Id));
    }
}
