/*
 * Backs an admin page that lists payment providers and lets an operator configure, test and enable
 * or disable them through the commerce API. On start the provider list is fetched, and a built-in
 * fallback list is used if the call fails or yields null. Configuring runs as a pair of calls:
 * OpenConfigDialog selects a provider and fills the shared _configModel from the API, and
 * SaveConfiguration turns that model back into a dictionary and posts it. SaveConfiguration
 * depends on that order, because _selectedProvider and _configModel are only set when the dialog
 * opens. Testing and toggling post to per-provider endpoints and record the outcome in _testResult
 * or in the provider's IsEnabled flag.
 */
using System.Net.Http.Json;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;

using Microsoft.Extensions.Logging;

using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Pages;

public partial class PaymentSettings : ComponentBase {
    [Inject] private ILogger<PaymentSettings> Logger { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private CommerceApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Rows for the page. Both the success and failure paths of LoadDataAsync assign a list, so it
    /// is never null.
    /// </summary>
    private List<PaymentProviderInfo> _paymentProviders = new();
    /// <summary>
    /// Starts true, so the first render before OnInitializedAsync completes counts as loading.
    /// LoadDataAsync clears it in its finally block.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// Page-level error text. It is cleared at the start of every load and set by failed saves or
    /// toggles.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Name of the provider whose connection test is being awaited, or null when no test is
    /// running.
    /// </summary>
    private string? _testingProvider;

    // Config dialog state
    private bool _showConfigDialog;
    /// <summary>
    /// The provider passed to OpenConfigDialog. SaveConfiguration writes IsConfigured back onto
    /// this object.
    /// </summary>
    private PaymentProviderInfo? _selectedProvider;
    /// <summary>
    /// Holds the fields for every provider at once. Only the group matching the selected provider
    /// is filled or sent.
    /// </summary>
    private ProviderConfigModel _configModel = new();
    private bool _isSaving;
    /// <summary>
    /// Only the latest test outcome is kept, tagged with its provider name. Starting a new test
    /// discards the previous one.
    /// </summary>
    private TestResult? _testResult;

    protected override async Task OnInitializedAsync() {
        await LoadDataAsync();
    }

    /// <summary>
    /// Exceptions from the API call are logged and replaced by the fallback list, so callers such
    /// as SaveConfiguration can await this without their own handling.
    /// </summary>
    private async Task LoadDataAsync() {
        _isLoading = true;
        _error = null;

        try {
            // Load payment providers
            var providers = await ApiClient.GetAsync<List<PaymentProviderInfo>>("api/payment/providers");
            // A null result falls back to the defaults just as a failure does.
            _paymentProviders = providers ?? GetDefaultProviders();
        } catch (Exception ex) {
            Logger.LogError(ex, "Failed to load payment settings");
            _paymentProviders = GetDefaultProviders();
        } finally {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Fallback catalogue of seven providers. The four that need credentials start disabled and
    /// unconfigured, and the other three start enabled and configured. Each call builds fresh
    /// objects, so edits made to an earlier list never carry over.
    /// </summary>
    private List<PaymentProviderInfo> GetDefaultProviders() {
        return new List<PaymentProviderInfo> {
            new PaymentProviderInfo {
                ProviderName = "stripe",
                DisplayName = "Stripe",
                IsEnabled = false,
                IsConfigured = false,
                RequiresConfiguration = true,
                SupportsRefunds = true,
                SupportsRecurring = true,
                SupportsAuthorization = true
            },
            new PaymentProviderInfo {
                ProviderName = "square",
                DisplayName = "Square",
                IsEnabled = false,
                IsConfigured = false,
                RequiresConfiguration = true,
                SupportsRefunds = true,
                SupportsRecurring = false,
                SupportsAuthorization = true
            },
            new PaymentProviderInfo {
                ProviderName = "paypal",
                DisplayName = "PayPal",
                IsEnabled = false,
                IsConfigured = false,
                RequiresConfiguration = true,
                SupportsRefunds = true,
                SupportsRecurring = true,
                SupportsAuthorization = false
            },
            new PaymentProviderInfo {
                ProviderName = "silverdotpay",
                DisplayName = "SilverDotPay",
                IsEnabled = false,
                IsConfigured = false,
                RequiresConfiguration = true,
                SupportsRefunds = true,
                SupportsRecurring = false,
                SupportsAuthorization = true
            },
            new PaymentProviderInfo {
                ProviderName = "manual",
                DisplayName = "Manual Payment",
                IsEnabled = true,
                IsConfigured = true,
                RequiresConfiguration = false,
                SupportsRefunds = true,
                SupportsRecurring = false,
                SupportsAuthorization = false
            },
            new PaymentProviderInfo {
                ProviderName = "bank_transfer",
                DisplayName = "Bank Transfer",
                IsEnabled = true,
                IsConfigured = true,
                RequiresConfiguration = false,
                SupportsRefunds = true,
                SupportsRecurring = false,
                SupportsAuthorization = false
            },
            new PaymentProviderInfo {
                ProviderName = "test_card",
                DisplayName = "Test Card",
                IsEnabled = true,
                IsConfigured = true,
                RequiresConfiguration = false,
                SupportsRefunds = true,
                SupportsRecurring = false,
                SupportsAuthorization = true
            }
        };
    }

    private string GetProviderDescription(string providerName) {
        // Matching on the lowercased name means a value like "MANUAL" still finds its text.
        // Unknown names get the generic sentence instead of throwing.
        return providerName.ToLower() switch {
            "stripe" => "Accept credit cards, Apple Pay, Google Pay, and more with Stripe's powerful payment platform.",
            "square" => "Process payments in-store and online with Square's unified commerce solution.",
            "paypal" => "Let customers pay with PayPal balance, cards, or Pay Later options.",
            "silverdotpay" => "Crypto-fiat gateway with escrow protection for secure transactions.",
            "manual" => "Accept offline payments with manual confirmation by admin.",
            "bank_transfer" => "Bank transfer payments with reference tracking.",
            "test_card" => "Test payment provider for development and staging.",
            _ => "Payment provider for processing transactions."
        };
    }

    private async Task OpenConfigDialog(PaymentProviderInfo provider) {
        _selectedProvider = provider;
        // The model is reset before the fetch so values from a previously opened provider cannot
        // leak in. If the fetch fails, the dialog still opens with blank fields and TestMode
        // false, and the failure is only logged as a warning.
        _configModel = new ProviderConfigModel();

        // Try to load existing config
        try {
            var existingConfig = await ApiClient.GetAsync<ProviderConfigResponse>($"api/payment/providers/{provider.ProviderName}/config");
            // Both the response and its Config must be non-null. TestMode is copied only in that
            // case, so a response without Config leaves it false.
            if (existingConfig?.Config != null) {
                PopulateConfigModel(provider.ProviderName, existingConfig.Config);
                _configModel.TestMode = existingConfig.TestMode;
            }
        } catch (Exception ex) {
            Logger.LogWarning(ex, "Could not load existing config for {Provider}", provider.ProviderName);
        }

        _showConfigDialog = true;
    }

    /// <summary>
    /// Copies only the keys the API returned. A missing key keeps the model's default, and a null
    /// value becomes an empty string. Values arrive as object, so each is turned into text with
    /// ToString.
    /// </summary>
    private void PopulateConfigModel(string providerName, Dictionary<string, object?> config) {
        if (config == null) return;

        // Names outside the four configurable providers match no case, so the model stays blank.
        switch (providerName.ToLower()) {
            case "stripe":
                if (config.TryGetValue("PublishableKey", out var pk))
                    _configModel.PublishableKey = pk?.ToString() ?? "";
                if (config.TryGetValue("SecretKey", out var sk))
                    _configModel.SecretKey = sk?.ToString() ?? "";
                if (config.TryGetValue("WebhookSecret", out var whs))
                    _configModel.WebhookSecret = whs?.ToString() ?? "";
                break;

            case "square":
                if (config.TryGetValue("ApplicationId", out var appId))
                    _configModel.ApplicationId = appId?.ToString() ?? "";
                if (config.TryGetValue("AccessToken", out var accessToken))
                    _configModel.AccessToken = accessToken?.ToString() ?? "";
                if (config.TryGetValue("LocationId", out var locId))
                    _configModel.LocationId = locId?.ToString() ?? "";
                break;

            case "paypal":
                if (config.TryGetValue("ClientId", out var clientId))
                    _configModel.ClientId = clientId?.ToString() ?? "";
                if (config.TryGetValue("ClientSecret", out var clientSecret))
                    _configModel.ClientSecret = clientSecret?.ToString() ?? "";
                break;

            case "silverdotpay":
                if (config.TryGetValue("ApiBaseUrl", out var baseUrl))
                    _configModel.ApiBaseUrl = baseUrl?.ToString() ?? "";
                if (config.TryGetValue("MerchantId", out var merchantId))
                    _configModel.MerchantId = merchantId?.ToString() ?? "";
                if (config.TryGetValue("ApiKey", out var apiKey))
                    _configModel.ApiKey = apiKey?.ToString() ?? "";
                if (config.TryGetValue("WebhookSecret", out var webhookSecret))
                    _configModel.WebhookSecret = webhookSecret?.ToString() ?? "";
                if (config.TryGetValue("EnableEscrow", out var enableEscrow))
                    _configModel.EnableEscrow = bool.TryParse(enableEscrow?.ToString(), out var ee) && ee;
                if (config.TryGetValue("EscrowPeriodDays", out var escrowDays))
                    _configModel.EscrowPeriodDays = int.TryParse(escrowDays?.ToString(), out var ed) ? ed : 14;
                break;
        }
    }

    /// <summary>
    /// Clearing the selection makes any later SaveConfiguration call return early. _configModel is
    /// left as it is until the next open resets it.
    /// </summary>
    private void CloseConfigDialog() {
        _showConfigDialog = false;
        _selectedProvider = null;
    }

    private async Task SaveConfiguration() {
        // Nothing is saved unless OpenConfigDialog has selected a provider.
        if (_selectedProvider == null) return;

        _isSaving = true;

        try {
            var configData = BuildConfigDictionary(_selectedProvider.ProviderName);

            var result = await ApiClient.PostAsync<Dictionary<string, object?>, ConfigSaveResponse>(
                $"api/payment/providers/{_selectedProvider.ProviderName}/configure", configData);

            // IsConfigured is written before CloseConfigDialog nulls _selectedProvider. The reload
            // that follows then replaces the list from the API and also clears _error.
            if (result?.Success == true) {
                _selectedProvider.IsConfigured = result.IsConfigured;
                CloseConfigDialog();
                await LoadDataAsync();
            } else {
                // A false or null result leaves the dialog open, so the operator can retry.
                _error = "Failed to save configuration";
            }
        } catch (Exception ex) {
            Logger.LogError(ex, "Failed to save provider configuration");
            _error = "Failed to save configuration: " + ex.Message;
        } finally {
            _isSaving = false;
        }
    }

    /// <summary>
    /// Mirrors PopulateConfigModel with the same key names for each provider, so values that were
    /// read in are sent back under the same keys. testMode is always included, in lower camel case
    /// unlike the provider keys. A name outside the four cases yields a dictionary holding only
    /// testMode.
    /// </summary>
    private Dictionary<string, object?> BuildConfigDictionary(string providerName) {
        var config = new Dictionary<string, object?> {
            ["testMode"] = _configModel.TestMode
        };

        switch (providerName.ToLower()) {
            case "stripe":
                config["PublishableKey"] = _configModel.PublishableKey;
                config["SecretKey"] = _configModel.SecretKey;
                config["WebhookSecret"] = _configModel.WebhookSecret;
                break;

            case "square":
                config["ApplicationId"] = _configModel.ApplicationId;
                config["AccessToken"] = _configModel.AccessToken;
                config["LocationId"] = _configModel.LocationId;
                break;

            case "paypal":
                config["ClientId"] = _configModel.ClientId;
                config["ClientSecret"] = _configModel.ClientSecret;
                break;

            case "silverdotpay":
                config["ApiBaseUrl"] = _configModel.ApiBaseUrl;
                config["MerchantId"] = _configModel.MerchantId;
                config["ApiKey"] = _configModel.ApiKey;
                config["WebhookSecret"] = _configModel.WebhookSecret;
                // These two go out as bool and int, not text. PopulateConfigModel parses them from
                // their string form when they are read back.
                config["EnableEscrow"] = _configModel.EnableEscrow;
                config["EscrowPeriodDays"] = _configModel.EscrowPeriodDays;
                break;
        }

        return config;
    }

    private async Task TestConnection(PaymentProviderInfo provider) {
        _testingProvider = provider.ProviderName;
        _testResult = null;
        // Requests a render so the cleared result and the testing marker show before the POST is
        // awaited.
        StateHasChanged();

        try {
            // The body is an empty object; the provider is named only in the path.
            var result = await ApiClient.PostAsync<object, TestConnectionResponse>(
                $"api/payment/providers/{provider.ProviderName}/test", new { });

            _testResult = new TestResult {
                ProviderName = provider.ProviderName,
                Success = result?.Success ?? false,
                Message = result?.Message ?? "Unknown error"
            };
        } catch (Exception ex) {
            _testResult = new TestResult {
                ProviderName = provider.ProviderName,
                Success = false,
                Message = $"Connection test failed: {ex.Message}"
            };
        } finally {
            // Runs on both paths, so the testing marker never outlives the call.
            _testingProvider = null;
        }
    }

    private async Task ToggleProvider(PaymentProviderInfo provider) {
        try {
            // The endpoint is chosen from the current flag: an enabled provider is sent to
            // disable, and a disabled one to enable.
            var endpoint = provider.IsEnabled
                ? $"api/payment/providers/{provider.ProviderName}/disable"
                : $"api/payment/providers/{provider.ProviderName}/enable";

            var result = await ApiClient.PostAsync<object, ToggleResponse>(endpoint, new { });

            if (result?.Success == true) {
                // The local flag changes only on reported success, and it takes the server's
                // IsEnabled rather than simply flipping.
                provider.IsEnabled = result.IsEnabled;
            }
        } catch (Exception ex) {
            Logger.LogError(ex, "Failed to toggle provider {Provider}", provider.ProviderName);
            // IsEnabled is unchanged here, so the message names the action that was attempted.
            _error = $"Failed to {(provider.IsEnabled ? "disable" : "enable")} provider";
        }
    }

    // Helper classes
    private class PaymentProviderInfo {
        /// <summary>
        /// ProviderName, not DisplayName, is what every API path and provider switch uses.
        /// </summary>
        public string ProviderName { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public bool IsEnabled { get; set; }
        public bool IsConfigured { get; set; }
        public bool RequiresConfiguration { get; set; }
        public bool SupportsRefunds { get; set; }
        public bool SupportsRecurring { get; set; }
        public bool SupportsAuthorization { get; set; }
    }

    /// <summary>
    /// One flat model shared by all providers. Fields that belong to other providers keep their
    /// defaults and are neither read nor sent.
    /// </summary>
    private class ProviderConfigModel {
        // Stripe
        public string PublishableKey { get; set; } = "";
        public string SecretKey { get; set; } = "";
        public string WebhookSecret { get; set; } = "";

        // Square
        public string ApplicationId { get; set; } = "";
        public string AccessToken { get; set; } = "";
        public string LocationId { get; set; } = "";

        // PayPal
        public string ClientId { get; set; } = "";
        public string ClientSecret { get; set; } = "";

        // SilverDotPay
        public string ApiBaseUrl { get; set; } = "";
        public string MerchantId { get; set; } = "";
        public string ApiKey { get; set; } = "";
        public bool EnableEscrow { get; set; }
        /// <summary>
        /// 14 matches the fallback used when parsing a stored value fails.
        /// </summary>
        public int EscrowPeriodDays { get; set; } = 14;

        // Common
        public bool TestMode { get; set; }
    }

    /// <summary>
    /// Built locally by TestConnection from either the API reply or the caught exception.
    /// </summary>
    private class TestResult {
        public string ProviderName { get; set; } = "";
        public bool Success { get; set; }
        public string Message { get; set; } = "";
    }

    // API Response models
    private class ProviderConfigResponse {
        public string ProviderName { get; set; } = "";
        public bool IsConfigured { get; set; }
        public bool TestMode { get; set; }
        public string? DisplayName { get; set; }
        /// <summary>
        /// Values are typed object, so PopulateConfigModel converts each one through ToString
        /// before use.
        /// </summary>
        public Dictionary<string, object?>? Config { get; set; }
    }

    private class ConfigSaveResponse {
        public bool Success { get; set; }
        public string? Message { get; set; }
        /// <summary>
        /// Read only when Success is true, and then copied onto the selected provider.
        /// </summary>
        public bool IsConfigured { get; set; }
    }

    private class TestConnectionResponse {
        public bool Success { get; set; }
        public string? Message { get; set; }
    }

    private class ToggleResponse {
        public bool Success { get; set; }
        /// <summary>
        /// Holds the server's state after a toggle, which ToggleProvider copies onto the provider.
        /// </summary>
        public bool IsEnabled { get; set; }
    }
}
