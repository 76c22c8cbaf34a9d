/*
 * Component tests for shipping methods, payment provider settings and payment methods. They cover
 * create, edit, toggle and delete, failures reported by the server, and pages rendered with no API
 * URL. Each test seeds Store, renders a page, drives it by CSS selectors and checks the markup,
 * the notifications, the navigation URI and Store. Shipping tests use Radzen inputs and a Radzen
 * confirm dialog. Provider and method tests use the pages' own dialog markup, with awaited events
 * so each handler finishes before the next step.
 */
using System.Text.Json;
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using MelnoLia.Commerce.Admin.Pages;
using Radzen;
using Radzen.Blazor;

namespace MelnoLia.Commerce.Admin.Tests;

public class PaymentsTests : CommerceTestBase
{
    /// <summary>
    /// Read fresh at each use, so asserts see the URI after any navigation.
    /// </summary>
    private NavigationManager Nav => Services.GetRequiredService<NavigationManager>();

    /// <summary>
    /// Detail texts of all notifications raised so far.
    /// </summary>
    private IEnumerable<string> Notices => Services.GetRequiredService<NotificationService>().Messages.Select(m => m.Detail);

    /// <summary>
    /// Each method has a base cost of 4.50 and a 2–4 day estimate, shown on the list as "2-4 days".
    /// </summary>
    private static ShippingMethod Shipping(string name) =>
        new() { Id = Guid.NewGuid(), Name = name, Carrier = "DPD", BaseCost = 4.5m, EstimatedDaysMin = 2, EstimatedDaysMax = 4, IsActive = true };

    [Fact]
    public void ShippingMethods_ShowTheServersMethods_DeleteAfterConfirm()
    {
        Seed(s => { s.ShippingMethods.Add(Shipping("Standard")); s.ShippingMethods.Add(Shipping("Express")); });
        var dialogs = Render<RadzenDialog>();
        var cut = Render<ShippingMethodManagement>();

        cut.WaitForAssertion(() => Assert.Contains("Express", cut.Markup));
        Assert.Contains("2-4 days", cut.Markup);
        // Not awaited: the handler waits on the confirm dialog.
        cut.FindAll("button.rz-danger")[0].Click();
        // Single makes the test fail if the dialog shows more than one Delete button.
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").Single(b => b.TextContent.Contains("Delete")).Click());

        // The first delete button removed the second method seeded.
        cut.WaitForAssertion(() => Assert.DoesNotContain("Express", cut.Markup));
        Assert.Equal("Standard", Assert.Single(Store.ShippingMethods).Name);
    }

    [Fact]
    public async Task ShippingMethodEdit_CreatesThenUpdates_SavedFieldsComeBack()
    {
        // Guid.Empty opens the page in create mode.
        var cut = Render<ShippingMethodEdit>(p => p.Add(x => x.Id, Guid.Empty));
        await cut.FindAll("input.rz-textbox")[0].ChangeAsync("Courier Plus");
        await cut.FindAll("input.rz-textbox")[1].ChangeAsync("Evri");
        // Numeric input 0 is the base cost and input 4 the maximum days.
        await cut.FindAll(".rz-numeric input")[0].ChangeAsync("5.25");
        await cut.FindAll(".rz-numeric input")[4].ChangeAsync("3");
        await cut.Find("form").SubmitAsync(new EventArgs());

        cut.WaitForAssertion(() => Assert.EndsWith("/commerce/admin/shipping", Nav.Uri));
        var saved = Assert.Single(Store.ShippingMethods);
        // Tracking is never touched, so true is the value a new method gets.
        Assert.Equal(("Courier Plus", "Evri", 5.25m, 3, true), (saved.Name, saved.Carrier, saved.BaseCost, saved.EstimatedDaysMax, saved.TrackingAvailable));

        var edit = Render<ShippingMethodEdit>(p => p.Add(x => x.Id, saved.Id));
        edit.WaitForAssertion(() => Assert.Equal("Courier Plus", edit.FindAll("input.rz-textbox")[0].GetAttribute("value")));
        Assert.Equal("Evri", edit.FindAll("input.rz-textbox")[1].GetAttribute("value"));
        await edit.FindAll("input.rz-textbox")[1].ChangeAsync("Yodel");
        await edit.Find("form").SubmitAsync(new EventArgs());

        edit.WaitForAssertion(() => Assert.Equal("Yodel", Store.ShippingMethods.Single().Carrier));
        // The update keeps the id and the untouched name.
        Assert.Equal(("Courier Plus", saved.Id), (Store.ShippingMethods[0].Name, Store.ShippingMethods[0].Id));
    }

    [Fact]
    public async Task ShippingMethodEdit_EmptyNameOrUnknownId_ShowsErrorAndNeverSaves()
    {
        // Only the carrier is filled; the server refuses a method with no name.
        var cut = Render<ShippingMethodEdit>(p => p.Add(x => x.Id, Guid.Empty));
        await cut.FindAll("input.rz-textbox")[1].ChangeAsync("Evri");
        await cut.Find("form").SubmitAsync(new EventArgs());

        cut.WaitForAssertion(() => Assert.Contains("Failed to save", Notices));
        Assert.Empty(Store.ShippingMethods);
        // A refused save doesn't navigate, so the URI stays at the test host's root.
        Assert.Equal("http://localhost/", Nav.Uri);

        var missing = Render<ShippingMethodEdit>(p => p.Add(x => x.Id, Guid.NewGuid()));
        // An unknown id raises a notice and returns to the list.
        missing.WaitForAssertion(() => Assert.Contains("Shipping method not found", Notices));
        Assert.EndsWith("/commerce/admin/shipping", Nav.Uri);
    }

    [Fact]
    public void ShippingMethods_DeleteOfAVanishedMethod_SaysItFailed()
    {
        Seed(s => s.ShippingMethods.Add(Shipping("Standard")));
        var dialogs = Render<RadzenDialog>();
        var cut = Render<ShippingMethodManagement>();
        cut.WaitForAssertion(() => Assert.Contains("Standard", cut.Markup));
        // Cleared after load, so the page still lists the method the server no longer has.
        Seed(s => s.ShippingMethods.Clear());

        cut.Find("button.rz-danger").Click();
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").Single(b => b.TextContent.Contains("Delete")).Click());

        cut.WaitForAssertion(() => Assert.Contains("Failed to delete shipping method", Notices));
        // The row stays after the failed delete.
        Assert.Contains("Standard", cut.Markup);
    }

    /// <summary>
    /// Finds a provider card by its exact heading. Single throws if none or several match.
    /// </summary>
    private static IElement Card(IRenderedComponent<PaymentSettings> cut, string name) =>
        cut.FindAll(".provider-card").Single(c => c.QuerySelector("h3")!.TextContent == name);

    [Fact]
    public async Task PaymentSettings_ConfigureEscrowProvider_StoredValuesComeBackInTheDialog()
    {
        var cut = Render<PaymentSettings>();
        // Seven provider cards are always listed, whatever the store holds.
        cut.WaitForAssertion(() => Assert.Equal(7, cut.FindAll(".provider-card").Count));
        await Card(cut, "SilverDotPay").QuerySelector(".btn-configure")!.ClickAsync(new MouseEventArgs());
        cut.WaitForAssertion(() => cut.Find(".config-dialog"));
        // In order: the first four dialog inputs, then input 4 is the escrow checkbox and input 5
        // a number field.
        string[] values = ["https://pay.example", "M-42", "key-1", "whs-1"];
        for (var i = 0; i < values.Length; i++)
            await cut.FindAll(".dialog-body input")[i].ChangeAsync(values[i]);
        await cut.FindAll(".dialog-body input")[4].ChangeAsync(true);
        await cut.FindAll(".dialog-body input")[5].ChangeAsync("30");
        await cut.Find(".dialog-footer .btn-primary").ClickAsync(new MouseEventArgs());

        cut.WaitForAssertion(() => Assert.Contains("CONFIGURED", Card(cut, "SilverDotPay").TextContent));
        // Providers are stored under lower-case names, and each setting is a JSON value under its
        // own key.
        var stored = Store.PaymentProviders.Single(p => p.ProviderName == "silverdotpay").Config!;
        Assert.Equal("M-42", stored["MerchantId"].GetString());
        Assert.True(stored["EnableEscrow"].GetBoolean());

        await Card(cut, "SilverDotPay").QuerySelector(".btn-configure")!.ClickAsync(new MouseEventArgs());
        cut.WaitForAssertion(() => Assert.Equal("https://pay.example", cut.FindAll(".dialog-body input")[0].GetAttribute("value")));
        var inputs = cut.FindAll(".dialog-body input");
        // Reopening the dialog fills the inputs from the stored config.
        Assert.Equal(values, inputs.Take(4).Select(i => i.GetAttribute("value")));
        Assert.True(inputs[4].HasAttribute("checked"));
        Assert.Equal("30", inputs[5].GetAttribute("value"));
    }

    [Fact]
    public async Task PaymentSettings_TestReportsMissingKeys_ToggleEnablesAndDisables()
    {
        // Wraps a string as a JsonElement, the form the config values are stored in.
        JsonElement Text(string s) => JsonSerializer.SerializeToElement(s);
        Seed(s =>
        {
            s.PaymentProviders.Single(p => p.ProviderName == "paypal").Config = new() { ["ClientId"] = Text("id"), ["ClientSecret"] = Text("secret") };
            // The secret key is an empty string, and the test treats an empty value as missing.
            s.PaymentProviders.Single(p => p.ProviderName == "stripe").Config = new() { ["PublishableKey"] = Text("pk"), ["SecretKey"] = Text("") };
        });
        var cut = Render<PaymentSettings>();
        cut.WaitForAssertion(() => Assert.Equal(7, cut.FindAll(".provider-card").Count));

        await Card(cut, "PayPal").QuerySelector(".btn-test")!.ClickAsync(new MouseEventArgs());
        // A provider whose required keys are all filled reports complete, with a success result on
        // its card.
        cut.WaitForAssertion(() => Assert.Contains("PayPal configuration is complete", Card(cut, "PayPal").QuerySelector(".test-result.success")!.TextContent));
        await Card(cut, "Stripe").QuerySelector(".btn-test")!.ClickAsync(new MouseEventArgs());
        cut.WaitForAssertion(() => Assert.Contains("Stripe is missing: SecretKey", Card(cut, "Stripe").QuerySelector(".test-result.error")!.TextContent));

        // Each toggle click flips IsEnabled in the store and the card's badge together.
        await Card(cut, "Stripe").QuerySelector(".btn-toggle")!.ClickAsync(new MouseEventArgs());
        cut.WaitForAssertion(() => Assert.Contains("ENABLED", Card(cut, "Stripe").TextContent));
        Assert.True(Store.PaymentProviders.Single(p => p.ProviderName == "stripe").IsEnabled);
        await Card(cut, "Stripe").QuerySelector(".btn-toggle")!.ClickAsync(new MouseEventArgs());
        cut.WaitForAssertion(() => Assert.DoesNotContain("ENABLED", Card(cut, "Stripe").TextContent));
        Assert.False(Store.PaymentProviders.Single(p => p.ProviderName == "stripe").IsEnabled);
    }

    [Fact]
    public async Task PaymentMethods_AddEditToggleDelete()
    {
        Seed(s => s.PaymentMethods.Add(new PaymentMethod { Id = Guid.NewGuid(), Name = "Card", Code = "card", IsEnabled = true, IsDefault = true, SortOrder = 1 }));
        var cut = Render<PaymentMethodManagement>();
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".payment-card")));

        await cut.Find(".page-header .btn-primary").ClickAsync(new MouseEventArgs());
        await cut.FindAll(".dialog-body input")[0].ChangeAsync("Cash on Delivery");
        await cut.FindAll(".dialog-body input")[1].ChangeAsync("cod");
        // Select value 2 sets the method type, and the second checkbox is the default flag.
        await cut.Find(".dialog-body select").ChangeAsync("2");
        await cut.FindAll(".dialog-body input[type=checkbox]")[1].ChangeAsync(true);
        await cut.Find(".dialog-footer .btn-primary").ClickAsync(new MouseEventArgs());
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".payment-card").Count));
        var cod = Store.PaymentMethods.Single(m => m.Code == "cod");
        // The new method becomes the default and the existing card method loses that flag.
        Assert.Equal((2, 2, true), (cod.Type, cod.SortOrder, cod.IsDefault));
        Assert.False(Store.PaymentMethods.Single(m => m.Code == "card").IsDefault);

        // The new method is the second card.
        await cut.FindAll(".payment-card")[1].QuerySelector("[title=Edit]")!.ClickAsync(new MouseEventArgs());
        Assert.Equal("Cash on Delivery", cut.FindAll(".dialog-body input")[0].GetAttribute("value"));
        await cut.FindAll(".dialog-body input")[0].ChangeAsync("Cash");
        await cut.Find(".dialog-footer .btn-primary").ClickAsync(new MouseEventArgs());
        cut.WaitForAssertion(() => Assert.Equal("Cash", cut.FindAll(".payment-card h3")[1].TextContent));

        // Disable switches IsEnabled off and the card shows Disabled.
        await cut.FindAll(".payment-card")[1].QuerySelector("[title=Disable]")!.ClickAsync(new MouseEventArgs());
        cut.WaitForAssertion(() => Assert.Contains("Disabled", cut.FindAll(".payment-card")[1].TextContent));
        Assert.False(Store.PaymentMethods.Single(m => m.Code == "cod").IsEnabled);

        // Delete runs with no confirm step.
        await cut.FindAll(".payment-card")[1].QuerySelector("[title=Delete]")!.ClickAsync(new MouseEventArgs());
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".payment-card")));
        Assert.Equal("card", Assert.Single(Store.PaymentMethods).Code);
    }

    [Fact]
    public async Task PaymentMethods_SaveWithEmptyName_ShowsTheServersMessageAndKeepsTheDialog()
    {
        var cut = Render<PaymentMethodManagement>();
        cut.WaitForAssertion(() => cut.Find(".payment-methods-grid"));

        await cut.Find(".page-header .btn-primary").ClickAsync(new MouseEventArgs());
        // Only the code is filled; the name stays empty.
        await cut.FindAll(".dialog-body input")[1].ChangeAsync("cod");
        await cut.Find(".dialog-footer .btn-primary").ClickAsync(new MouseEventArgs());

        // The dialog shows the server's message after the failure prefix.
        cut.WaitForAssertion(() => Assert.Contains("Failed to save: Name is required", cut.Markup));
        // The dialog stays open and keeps the typed code.
        Assert.Equal("cod", cut.FindAll(".dialog-body input")[1].GetAttribute("value"));
        Assert.Empty(Store.PaymentMethods);
    }

    [Fact]
    public void PaymentPages_WithNoApiUrl_SettingsShowBuiltInProvidersAndMethodsShowTheError()
    {
        // Registered after the base class's configuration, so it is the one resolved and carries
        // no API URL.
        Services.AddSingleton(sp => new CommerceConfigurationService(sp.GetRequiredService<IHttpClientFactory>()));

        var settings = Render<PaymentSettings>();
        var methods = Render<PaymentMethodManagement>();

        // Seven providers still show with no API URL, three of them enabled.
        settings.WaitForAssertion(() => Assert.Equal(7, settings.FindAll(".provider-card").Count));
        Assert.Equal(3, settings.FindAll(".badge-enabled").Count);
        // The methods page shows the load failure in its error state.
        methods.WaitForAssertion(() => Assert.Contains("Failed to load payment methods", methods.Find(".error-state").TextContent));
    }
}
