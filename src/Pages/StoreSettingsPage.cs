/*
 * Blazor admin page that fetches the store's settings over HTTP, shows them as editable form
 * cards, and sends the whole edited model back with a PUT when Save is clicked. OnInitializedAsync
 * runs the GET while the first render shows a spinner. BuildRenderTree then draws cards whose
 * inputs write straight into the single _settings object through change-event binders. Each Add
 * helper wraps its markup in a render-tree region, so its local sequence numbers can restart at
 * zero. A failed load sets a flag that keeps the save button disabled. A failed save raises an
 * error notification, and a successful one shows an inline message.
 */
using System;
using System.Globalization;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace MelnoLia.Commerce.Admin.Pages
{
    /// <summary>
    /// A user who holds any one of the comma-separated roles is admitted; anyone else is refused
    /// before the page renders.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
    [Microsoft.AspNetCore.Components.Route("/commerce/admin/settings")]
    public class StoreSettingsPage : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// The one model every input reads from and writes to. LoadDataAsync replaces it outright,
        /// and the setter lambdas read the field through this at call time, so after a load they
        /// write into the new object rather than the defaults.
        /// </summary>
        private StoreSettingsModel _settings = new();
        /// <summary>
        /// Starts true so the first render, which happens before the GET finishes, shows the
        /// spinner instead of a form full of defaults.
        /// </summary>
        private bool _isLoading = true;
        private bool _isSaving = false;
        /// <summary>
        /// Null means no banner. SaveSettings clears it at the start of each save and sets it only
        /// after a successful response.
        /// </summary>
        private string? _successMessage;
        /// <summary>
        /// Set only in LoadDataAsync's catch and never cleared here, so once a load fails the save
        /// button stays disabled.
        /// </summary>
        private bool _loadFailed;

        /// <summary>
        /// Both the load and the save create a client from this factory under the name "LocalApi".
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private System.Net.Http.IHttpClientFactory HttpClientFactory { get; set; } = null!;

        [Microsoft.AspNetCore.Components.Inject]
        private Radzen.NotificationService NotificationService { get; set; } = null!;

        /// <summary>
        /// Sequence numbers are fixed literals because Blazor's diff matches frames between renders
        /// by sequence, so they must not depend on data. Card contents go through AddContent with a
        /// RenderFragment, which gets its own region, so numbering inside each card lambda restarts
        /// at 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The title's child content is a separate fragment, so its sequence 0 does not clash
            // with the outer 0.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Store Settings - Commerce Admin")));
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "admin-page");
            builder.AddMarkupContent(4, "<div class=\"page-header\"><div><h1>Store Settings</h1><p class=\"subtitle\">Configure your store's general settings</p></div></div>");

            // While loading, the form and the save button are both left out, so nothing can be
            // edited or saved against the defaults.
            if (_isLoading)
            {
                builder.AddMarkupContent(5, "<div class=\"loading-state\"><div class=\"spinner\"></div><p>Loading settings...</p></div>");
            }
            else
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "settings-grid");

                // Each card takes one top-level sequence (8 to 13). Inside the lambda, each helper
                // call takes one slot because the helper opens its own region.
                AddCard(builder, 8, "store", "General", card =>
                {
                    // StoreName is non-nullable in the model, so the binder's string? is forced
                    // with !.
                    AddInput(card, 0, "Store Name", "text", _settings.StoreName, value => _settings.StoreName = value!);
                    AddInput(card, 1, "Store Email", "email", _settings.StoreEmail, value => _settings.StoreEmail = value);
                    AddInput(card, 2, "Store Phone", "tel", _settings.StorePhone, value => _settings.StorePhone = value);
                    AddTextArea(card, 3, "Store Address", "2", _settings.StoreAddress, value => _settings.StoreAddress = value);
                });

                AddCard(builder, 9, "payments", "Currency & Tax", card =>
                {
                    // The form-row wrapper lays its two children out as two equal grid columns,
                    // per PageStyles.
                    card.OpenElement(0, "div");
                    card.AddAttribute(1, "class", "form-row");
                    // The currency select binds _settings.Currency itself rather than taking a
                    // value and setter like the other helpers.
                    AddCurrencySelect(card, 2);
                    // The symbol is a separate field, so picking a different currency code does
                    // not change the symbol.
                    AddInput(card, 3, "Currency Symbol", "text", _settings.CurrencySymbol, value => _settings.CurrencySymbol = value!);
                    card.CloseElement();
                    AddCheckbox(card, 4, "Prices include tax", _settings.PricesIncludeTax, value => _settings.PricesIncludeTax = value);
                });

                AddCard(builder, 10, "receipt_long", "Orders", card =>
                {
                    card.OpenElement(0, "div");
                    card.AddAttribute(1, "class", "form-row");
                    AddInput(card, 2, "Order Number Prefix", "text", _settings.OrderPrefix, value => _settings.OrderPrefix = value!);
                    // A null hint means no hint span is emitted under this field.
                    AddNumberInput(card, 3, "Next Order Number", _settings.NextOrderNumber, value => _settings.NextOrderNumber = value, null);
                    card.CloseElement();
                    AddCheckbox(card, 4, "Enable guest checkout", _settings.EnableGuestCheckout, value => _settings.EnableGuestCheckout = value);
                    AddCheckbox(card, 5, "Require account for checkout", _settings.RequireAccountForCheckout, value => _settings.RequireAccountForCheckout = value);
                });

                AddCard(builder, 11, "inventory", "Inventory", card =>
                {
                    AddCheckbox(card, 0, "Track inventory levels", _settings.TrackInventory, value => _settings.TrackInventory = value);
                    AddCheckbox(card, 1, "Allow backorders", _settings.AllowBackorders, value => _settings.AllowBackorders = value);
                    // The hint text is rendered under the input as a small secondary line.
                    AddNumberInput(card, 2, "Low Stock Threshold", _settings.LowStockThreshold, value => _settings.LowStockThreshold = value, "Items below this quantity will be flagged");
                });

                AddCard(builder, 12, "notifications", "Email Notifications", card =>
                {
                    AddCheckbox(card, 0, "Send order confirmation emails", _settings.SendOrderConfirmation, value => _settings.SendOrderConfirmation = value);
                    AddCheckbox(card, 1, "Send shipping notification emails", _settings.SendShippingNotification, value => _settings.SendShippingNotification = value);
                });

                AddCard(builder, 13, "palette", "Branding", card =>
                {
                    // The placeholder shows only while the field is empty.
                    AddInput(card, 0, "Logo URL", "text", _settings.LogoUrl, value => _settings.LogoUrl = value, "https://...");
                    AddInput(card, 1, "Favicon URL", "text", _settings.FaviconUrl, value => _settings.FaviconUrl = value, "https://...");
                });

                // Closes the settings-grid div opened above the cards.
                builder.CloseElement();

                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "page-actions");
                // The banner appears only after a successful save and disappears when the next
                // save starts.
                if (_successMessage != null)
                {
                    builder.OpenElement(16, "div");
                    builder.AddAttribute(17, "class", "success-message");
                    builder.AddMarkupContent(18, "<span class=\"material-icons\">check_circle</span> ");
                    builder.AddContent(19, _successMessage);
                    builder.CloseElement();
                }
                builder.OpenElement(20, "button");
                builder.AddAttribute(21, "class", "btn-primary");
                // Because the callback targets this component, Blazor re-renders when the async
                // handler first yields and again when it finishes. That is how the spinner and
                // disabled state show while the PUT is pending.
                builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettings));
                // Disabling the button while a save is running stops a second PUT from overlapping
                // the first; after a failed load it stops the defaults from overwriting the stored
                // settings.
                builder.AddAttribute(23, "disabled", _isSaving || _loadFailed);
                // The small spinner sits inside the button beside the label only while a save is
                // in flight.
                if (_isSaving)
                {
                    builder.AddMarkupContent(24, "<span class=\"spinner-sm\"></span>");
                }
                builder.AddContent(25, "Save Settings");
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the admin-page div. The style block below is emitted after it on every
            // render.
            builder.CloseElement();
            builder.AddMarkupContent(26, PageStyles);
        }

        /// <summary>
        /// The region makes the caller's sequence a single slot, so the heading and content can use
        /// fixed numbers 0 to 7 no matter where the card sits. The icon is written as the text of a
        /// material-icons span, followed by the title.
        /// </summary>
        private static void AddCard(RenderTreeBuilder builder, int sequence, string icon, string title, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "settings-card");
            builder.OpenElement(2, "h2");
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "material-icons");
            builder.AddContent(5, icon);
            builder.CloseElement();
            // The leading space separates the icon glyph from the title text.
            builder.AddContent(6, " " + title);
            builder.CloseElement();
            builder.AddContent(7, content);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Uses two sequence numbers, sequence and sequence + 1. That is why callers pass 2 and
        /// resume at 4.
        /// </summary>
        private static void AddLabel(RenderTreeBuilder builder, int sequence, string label)
        {
            builder.OpenElement(sequence, "label");
            builder.AddContent(sequence + 1, label);
            builder.CloseElement();
        }

        /// <summary>
        /// The onchange binder converts the browser's string and calls setter, so the model updates
        /// when the field commits its change, not on every keystroke.
        /// </summary>
        private void AddInput(RenderTreeBuilder builder, int sequence, string label, string type, string? value, Action<string?> setter, string? placeholder = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");
            AddLabel(builder, 2, label);
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", type);
            // When there is no placeholder, sequence 6 is simply skipped. Sequences only need to
            // stay in a fixed order, not be contiguous.
            if (placeholder != null)
            {
                builder.AddAttribute(6, "placeholder", placeholder);
            }
            builder.AddAttribute(7, "value", BindConverter.FormatValue(value, (CultureInfo?)null));
            // The current value is handed to the binder along with the setter. After the setter
            // runs, the component re-renders with the new model value.
            builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, (CultureInfo?)null));
            // This marks value as the attribute the onchange handler updates, so the renderer's
            // copy stays in step with what the user typed and the next diff does not overwrite it.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Rows is passed as a string because it goes straight into the rows attribute.
        /// </summary>
        private void AddTextArea(RenderTreeBuilder builder, int sequence, string label, string rows, string? value, Action<string?> setter)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");
            AddLabel(builder, 2, label);
            builder.OpenElement(4, "textarea");
            builder.AddAttribute(5, "rows", rows);
            builder.AddAttribute(6, "value", BindConverter.FormatValue(value, (CultureInfo?)null));
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, (CultureInfo?)null));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Formatting and parsing use the invariant culture, so a value such as 1001 is written and
        /// read without culture-specific separators, whatever the server or browser culture is.
        /// </summary>
        private void AddNumberInput(RenderTreeBuilder builder, int sequence, string label, int value, Action<int> setter, string? hint)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");
            AddLabel(builder, 2, label);
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "number");
            builder.AddAttribute(6, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            // The hint is placed inside the same form-group after the input, so it renders
            // directly below the field.
            if (hint != null)
            {
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "hint");
                builder.AddContent(10, hint);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The input sits inside its label, so clicking the text also toggles the box. Binding
        /// targets checked rather than value.
        /// </summary>
        private void AddCheckbox(RenderTreeBuilder builder, int sequence, string text, bool value, Action<bool> setter)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group checkbox-group");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "checkbox-label");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "checkbox");
            // A true value renders the checked attribute and a false value leaves it out.
            builder.AddAttribute(6, "checked", BindConverter.FormatValue(value, (CultureInfo?)null));
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, (CultureInfo?)null));
            // This tells the renderer that onchange updates checked rather than value.
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddContent(8, text);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void AddCurrencySelect(RenderTreeBuilder builder, int sequence)
        {
            // Kept as a local so it has the Action<string?> type that CreateBinder needs, matching
            // the other bound fields.
            Action<string?> setter = value => _settings.Currency = value!;

            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");
            AddLabel(builder, 2, "Currency");
            builder.OpenElement(4, "select");
            // The select's value picks whichever option has the matching code, for example GBP
            // selects the first option.
            builder.AddAttribute(5, "value", BindConverter.FormatValue(_settings.Currency, (CultureInfo?)null));
            builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, setter, _settings.Currency, (CultureInfo?)null));
            builder.SetUpdatesAttributeName("value");
            AddOption(builder, 7, "GBP", "GBP - British Pound");
            AddOption(builder, 8, "USD", "USD - US Dollar");
            AddOption(builder, 9, "EUR", "EUR - Euro");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The region lets each option use fixed numbers 0 to 2 under the sequence the select
        /// passes in (7 to 9).
        /// </summary>
        private static void AddOption(RenderTreeBuilder builder, int sequence, string value, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "option");
            builder.AddAttribute(1, "value", value);
            builder.AddContent(2, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The grid auto-fits columns at least 350px wide, so cards drop to one column on narrow
        /// screens. Colours come from var(--ss-...) custom properties, and :disabled dims the save
        /// button.
        /// </summary>
        private const string PageStyles = @"<style>
    .admin-page { padding: 2rem; max-width: 1200px; margin: 0 auto; }
    .page-header { margin-bottom: 2rem; }
    .page-header h1 { margin: 0 0 0.5rem 0; font-size: 1.75rem; }
    .subtitle { color: var(--ss-text-secondary); margin: 0; }
    .settings-grid { display: grid; grid-template-columns: repeat(auto-fit, minmax(350px, 1fr)); gap: 1.5rem; }
    .settings-card { background: var(--ss-bg-surface); border: 1px solid var(--ss-border-default); border-radius: 12px; padding: 1.5rem; }
    .settings-card h2 { display: flex; align-items: center; gap: 0.5rem; font-size: 1.125rem; margin: 0 0 1.5rem 0; padding-bottom: 1rem; border-bottom: 1px solid var(--ss-border-default); }
    .settings-card h2 .material-icons { font-size: 1.25rem; color: var(--ss-accent-500); }
    .form-group { margin-bottom: 1rem; }
    .form-group:last-child { margin-bottom: 0; }
    .form-group label { display: block; margin-bottom: 0.5rem; font-weight: 500; font-size: 0.875rem; }
    .form-group input, .form-group select, .form-group textarea { width: 100%; padding: 0.625rem 0.75rem; background: var(--ss-bg-base); border: 1px solid var(--ss-border-default); border-radius: 6px; color: var(--ss-text-primary); font-size: 0.875rem; }
    .form-row { display: grid; grid-template-columns: 1fr 1fr; gap: 1rem; }
    .checkbox-group { margin-bottom: 0.75rem; }
    .checkbox-label { display: flex; align-items: center; gap: 0.5rem; cursor: pointer; font-size: 0.875rem; }
    .checkbox-label input { width: auto; }
    .hint { display: block; font-size: 0.75rem; color: var(--ss-text-secondary); margin-top: 0.25rem; }
    .page-actions { display: flex; justify-content: flex-end; align-items: center; gap: 1rem; margin-top: 2rem; padding-top: 2rem; border-top: 1px solid var(--ss-border-default); }
    .success-message { display: flex; align-items: center; gap: 0.5rem; padding: 0.75rem 1rem; background: rgba(16, 185, 129, 0.1); border: 1px solid var(--ss-success); border-radius: 6px; color: var(--ss-success); font-size: 0.875rem; margin-right: auto; }
    .btn-primary { display: inline-flex; align-items: center; gap: 0.5rem; padding: 0.75rem 1.5rem; background: var(--ss-accent-500); color: white; border: none; border-radius: 6px; cursor: pointer; font-weight: 500; }
    .btn-primary:disabled { opacity: 0.6; }
    .spinner-sm { width: 16px; height: 16px; border: 2px solid rgba(255,255,255,0.3); border-top-color: white; border-radius: 50%; animation: spin 1s linear infinite; }
    .loading-state { text-align: center; padding: 4rem; }
    .spinner { width: 40px; height: 40px; border: 3px solid var(--ss-border-default); border-top-color: var(--ss-accent-500); border-radius: 50%; animation: spin 1s linear infinite; margin: 0 auto 1rem; }
    @keyframes spin { to { transform: rotate(360deg); } }
</style>";

        /// <summary>
        /// ComponentBase renders once when this first awaits, showing the loading state, and again
        /// after it completes.
        /// </summary>
        protected override async System.Threading.Tasks.Task OnInitializedAsync()
        {
            await LoadDataAsync();
        }

        /// <summary>
        /// GetFromJsonAsync throws on a non-success status as well as on network or JSON errors, so
        /// every failure lands in the catch.
        /// </summary>
        private async System.Threading.Tasks.Task LoadDataAsync()
        {
            // Set again here, not only in the field initializer, so any later call also shows the
            // spinner.
            _isLoading = true;
            try
            {
                // Disposing the client after each call is fine because the factory manages the
                // underlying handlers.
                using var http = HttpClientFactory.CreateClient("LocalApi");
                var result = await http.GetFromJsonAsync<StoreSettingsModel>("/api/storesettings");
                // A body that deserializes to null, such as the JSON literal null, falls back to a
                // fresh model with the defaults.
                _settings = result ?? new StoreSettingsModel();
            }
            catch (Exception ex)
            {
                // The form keeps its defaults, but they may not be saved over the stored settings.
                _loadFailed = true;
                // The exception message is shown to the user as part of the notification text.
                NotificationService.Notify(Radzen.NotificationSeverity.Error, "Error", $"Failed to load settings: {ex.Message}");
            }
            finally { _isLoading = false; }
        }

        /// <summary>
        /// Sends the entire model, not just changed fields, so the server receives every setting on
        /// each save.
        /// </summary>
        private async System.Threading.Tasks.Task SaveSettings()
        {
            _isSaving = true;
            // Cleared first so a failed save never leaves an earlier success message on screen.
            _successMessage = null;
            try
            {
                using var http = HttpClientFactory.CreateClient("LocalApi");
                var response = await http.PutAsJsonAsync("/api/storesettings", _settings);
                // PutAsJsonAsync does not throw on error statuses, so this turns a 4xx or 5xx
                // response into an exception for the catch below.
                response.EnsureSuccessStatusCode();
                _successMessage = "Settings saved successfully!";
            }
            catch (Exception ex)
            {
                NotificationService.Notify(Radzen.NotificationSeverity.Error, "Error", $"Failed to save settings: {ex.Message}");
            }
            finally { _isSaving = false; }
        }

        /// <summary>
        /// The JSON helpers use web defaults, so these properties travel as camelCase and are
        /// matched without regard to case when read. The initializers are the values the form shows
        /// when a load returns null or fails.
        /// </summary>
        private class StoreSettingsModel
        {
            public string StoreName { get; set; } = "";
            public string? StoreEmail { get; set; }
            public string? StorePhone { get; set; }
            public string? StoreAddress { get; set; }
            public string Currency { get; set; } = "GBP";
            public string CurrencySymbol { get; set; } = "£";
            public string OrderPrefix { get; set; } = "ORD";
            /// <summary>
            /// For example, a store that has never been saved starts numbering at 1001.
            /// </summary>
            public int NextOrderNumber { get; set; } = 1001;
            public bool EnableGuestCheckout { get; set; } = true;
            public bool TrackInventory { get; set; } = true;
            public int LowStockThreshold { get; set; } = 10;
            public bool PricesIncludeTax { get; set; } = true;
            public bool SendOrderConfirmation { get; set; } = true;
            public bool SendShippingNotification { get; set; } = true;
            public string? LogoUrl { get; set; }
            public string? FaviconUrl { get; set; }
            /// <summary>
            /// Defaults to false, while guest checkout defaults to true. The two flags are stored
            /// independently, and nothing here keeps them consistent.
            /// </summary>
            public bool RequireAccountForCheckout { get; set; }
            public bool AllowBackorders { get; set; }
        }
    }
}
