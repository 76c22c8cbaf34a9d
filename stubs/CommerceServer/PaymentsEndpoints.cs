// Stand-in for the Commerce Server: shipping methods, payment providers and payment methods.
using System.Text.Json;
using MelnoLia.Commerce.Admin.Models;

namespace CommerceServer;

public partial class Store
{
    public List<ShippingMethod> ShippingMethods { get; set; } = new();
    public List<PaymentMethod> PaymentMethods { get; set; } = new();
    public List<PaymentProvider> PaymentProviders { get; set; } = PaymentProvider.Known();
}

/// <summary>A payment gateway the server offers, with its stored configuration (null until configured).</summary>
public class PaymentProvider
{
    public string ProviderName { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public bool IsEnabled { get; set; }
    public bool SupportsRefunds { get; set; } = true;
    public bool SupportsRecurring { get; set; }
    public bool SupportsAuthorization { get; set; }
    /// <summary>The configuration keys the gateway cannot work without; none means it needs no configuration.</summary>
    public string[] RequiredKeys { get; set; } = [];
    public bool TestMode { get; set; }
    public Dictionary<string, JsonElement>? Config { get; set; }

    public bool RequiresConfiguration => RequiredKeys.Length > 0;
    public bool IsConfigured => !RequiresConfiguration || Config != null;

    /// <summary>Required keys that are absent or blank in the stored configuration.</summary>
    public List<string> MissingKeys() => RequiredKeys
        .Where(k => Config == null || !Config.TryGetValue(k, out var v) || v.ValueKind != JsonValueKind.String || string.IsNullOrWhiteSpace(v.GetString()))
        .ToList();

    public static List<PaymentProvider> Known() =>
    [
        new() { ProviderName = "stripe", DisplayName = "Stripe", SupportsRecurring = true, SupportsAuthorization = true, RequiredKeys = ["PublishableKey", "SecretKey"] },
        new() { ProviderName = "square", DisplayName = "Square", SupportsAuthorization = true, RequiredKeys = ["ApplicationId", "AccessToken", "LocationId"] },
        new() { ProviderName = "paypal", DisplayName = "PayPal", SupportsRecurring = true, RequiredKeys = ["ClientId", "ClientSecret"] },
        new() { ProviderName = "silverdotpay", DisplayName = "SilverDotPay", SupportsAuthorization = true, RequiredKeys = ["ApiBaseUrl", "MerchantId", "ApiKey"] },
        new() { ProviderName = "manual", DisplayName = "Manual Payment", IsEnabled = true },
        new() { ProviderName = "bank_transfer", DisplayName = "Bank Transfer", IsEnabled = true },
        new() { ProviderName = "test_card", DisplayName = "Test Card", IsEnabled = true, SupportsAuthorization = true }
    ];
}

public static class PaymentsEndpoints
{
    public static void MapPaymentsEndpoints(this WebApplication app)
    {
        app.MapGet("/api/shipping-methods", (Store store) =>
        {
            lock (store.Sync)
                return Results.Ok(store.ShippingMethods.OrderBy(m => m.SortOrder).ThenBy(m => m.Name).ToList());
        });

        app.MapGet("/api/shipping-methods/{id:guid}", (Store store, Guid id) =>
        {
            lock (store.Sync)
                return store.ShippingMethods.FirstOrDefault(m => m.Id == id) is { } method ? Results.Ok(method) : Results.NotFound();
        });

        app.MapPost("/api/shipping-methods", (Store store, ShippingMethod method) =>
        {
            if (ShippingError(method) is { } error)
                return Results.BadRequest(new { error });
            lock (store.Sync)
            {
                method.Id = Guid.NewGuid();
                store.ShippingMethods.Add(method);
                return Results.Created($"/api/shipping-methods/{method.Id}", method);
            }
        });

        app.MapPut("/api/shipping-methods/{id:guid}", (Store store, Guid id, ShippingMethod method) =>
        {
            if (ShippingError(method) is { } error)
                return Results.BadRequest(new { error });
            lock (store.Sync)
            {
                var index = store.ShippingMethods.FindIndex(m => m.Id == id);
                if (index < 0)
                    return Results.NotFound();
                method.Id = id;
                store.ShippingMethods[index] = method;
                return Results.Ok(method);
            }
        });

        app.MapDelete("/api/shipping-methods/{id:guid}", (Store store, Guid id) =>
        {
            lock (store.Sync)
                return store.ShippingMethods.RemoveAll(m => m.Id == id) > 0 ? Results.NoContent() : Results.NotFound();
        });

        app.MapGet("/api/payment/providers", (Store store) =>
        {
            lock (store.Sync)
            {
                return Results.Ok(store.PaymentProviders.Select(p => new
                {
                    providerName = p.ProviderName,
                    displayName = p.DisplayName,
                    isEnabled = p.IsEnabled,
                    isConfigured = p.IsConfigured,
                    requiresConfiguration = p.RequiresConfiguration,
                    supportsRefunds = p.SupportsRefunds,
                    supportsRecurring = p.SupportsRecurring,
                    supportsAuthorization = p.SupportsAuthorization
                }).ToList());
            }
        });

        app.MapGet("/api/payment/providers/{name}/config", (Store store, string name) =>
        {
            lock (store.Sync)
            {
                if (Provider(store, name) is not { } p)
                    return Results.NotFound(new { error = $"Unknown payment provider '{name}'" });
                return Results.Ok(new { providerName = p.ProviderName, isConfigured = p.IsConfigured, testMode = p.TestMode, displayName = p.DisplayName, config = p.Config });
            }
        });

        // The body holds "testMode" plus the provider's own keys, stored as sent (case-sensitive).
        app.MapPost("/api/payment/providers/{name}/configure", (Store store, string name, Dictionary<string, JsonElement> body) =>
        {
            lock (store.Sync)
            {
                if (Provider(store, name) is not { } p)
                    return Results.NotFound(new { error = $"Unknown payment provider '{name}'" });
                p.TestMode = body.TryGetValue("testMode", out var testMode) && testMode.ValueKind == JsonValueKind.True;
                p.Config = body.Where(e => e.Key != "testMode").ToDictionary(e => e.Key, e => e.Value);
                return Results.Ok(new { success = true, message = $"{p.DisplayName} configuration saved", isConfigured = p.IsConfigured });
            }
        });

        // Checks the stored configuration: every key the provider needs is present and not blank.
        app.MapPost("/api/payment/providers/{name}/test", (Store store, string name) =>
        {
            lock (store.Sync)
            {
                if (Provider(store, name) is not { } p)
                    return Results.NotFound(new { error = $"Unknown payment provider '{name}'" });
                if (!p.RequiresConfiguration)
                    return Results.Ok(new { success = true, message = $"{p.DisplayName} needs no configuration" });
                if (p.Config == null)
                    return Results.Ok(new { success = false, message = $"{p.DisplayName} is not configured" });
                var missing = p.MissingKeys();
                return Results.Ok(missing.Count == 0
                    ? new { success = true, message = $"{p.DisplayName} configuration is complete{(p.TestMode ? " (test mode)" : "")}" }
                    : new { success = false, message = $"{p.DisplayName} is missing: {string.Join(", ", missing)}" });
            }
        });

        app.MapPost("/api/payment/providers/{name}/enable", (Store store, string name) => SetEnabled(store, name, true));
        app.MapPost("/api/payment/providers/{name}/disable", (Store store, string name) => SetEnabled(store, name, false));

        app.MapGet("/api/payment-methods", (Store store) =>
        {
            lock (store.Sync)
                return Results.Ok(store.PaymentMethods.OrderBy(m => m.SortOrder).ToList());
        });

        app.MapPost("/api/payment-methods", (Store store, PaymentMethod method) =>
        {
            if (PaymentMethodError(method) is { } error)
                return Results.BadRequest(new { error });
            lock (store.Sync)
            {
                method.Id = Guid.NewGuid();
                store.PaymentMethods.Add(method);
                KeepOneDefault(store, method);
                return Results.Created($"/api/payment-methods/{method.Id}", method);
            }
        });

        app.MapPut("/api/payment-methods/{id:guid}", (Store store, Guid id, PaymentMethod method) =>
        {
            if (PaymentMethodError(method) is { } error)
                return Results.BadRequest(new { error });
            lock (store.Sync)
            {
                var index = store.PaymentMethods.FindIndex(m => m.Id == id);
                if (index < 0)
                    return Results.NotFound(new { error = "Payment method not found" });
                method.Id = id;
                store.PaymentMethods[index] = method;
                KeepOneDefault(store, method);
                return Results.Ok(method);
            }
        });

        app.MapPost("/api/payment-methods/{id:guid}/toggle", (Store store, Guid id) =>
        {
            lock (store.Sync)
            {
                if (store.PaymentMethods.FirstOrDefault(m => m.Id == id) is not { } method)
                    return Results.NotFound(new { error = "Payment method not found" });
                method.IsEnabled = !method.IsEnabled;
                return Results.Ok(method);
            }
        });

        app.MapDelete("/api/payment-methods/{id:guid}", (Store store, Guid id) =>
        {
            lock (store.Sync)
                return store.PaymentMethods.RemoveAll(m => m.Id == id) > 0 ? Results.NoContent() : Results.NotFound(new { error = "Payment method not found" });
        });
    }

    private static PaymentProvider? Provider(Store store, string name) => store.PaymentProviders.FirstOrDefault(p => p.ProviderName == name);

    private static IResult SetEnabled(Store store, string name, bool enabled)
    {
        lock (store.Sync)
        {
            if (Provider(store, name) is not { } p)
                return Results.NotFound(new { error = $"Unknown payment provider '{name}'" });
            p.IsEnabled = enabled;
            return Results.Ok(new { success = true, isEnabled = p.IsEnabled });
        }
    }

    private static string? ShippingError(ShippingMethod m) => string.IsNullOrWhiteSpace(m.Name) ? "Name is required" : null;

    private static string? PaymentMethodError(PaymentMethod m) =>
        string.IsNullOrWhiteSpace(m.Name) ? "Name is required"
        : string.IsNullOrWhiteSpace(m.Code) ? "Code is required"
        : null;

    /// <summary>A method saved as the default takes the flag from every other method.</summary>
    private static void KeepOneDefault(Store store, PaymentMethod method)
    {
        if (method.IsDefault)
            store.PaymentMethods.Where(m => m != method).ToList().ForEach(m => m.IsDefault = false);
    }
}
