/*
 * Renders an admin page that fetches tax rates from an HTTP API, lists them in a table, and lets a
 * user add, edit or delete them through a modal dialog. Four fields drive the render: _isLoading
 * picks the spinner or the table, _taxRates fills the rows, _showDialog adds the dialog, and
 * _editingRate sets the dialog title and whether saving posts a new rate or puts an existing one.
 * Each handler that touches the server ends by reloading the whole list through LoadDataAsync, so
 * the table shows the last successful fetch. Exceptions from the requests are caught and shown as
 * notifications rather than rethrown.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;
using System.Net.Http.Json;
using Radzen;

namespace MelnoLia.Commerce.Admin.Pages;

/// <summary>
/// The roles are alternatives, so a user in any one of the three may open the page at this route.
/// </summary>
[Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
[Route("/commerce/admin/taxes")]
public class TaxRateManagement : ComponentBase
{
    /// <summary>
    /// The framework assigns both injected services before OnInitializedAsync runs; the null!
    /// initialisers only quiet nullability warnings.
    /// </summary>
    [Inject]
    private IHttpClientFactory HttpClientFactory { get; set; } = null!;

    [Inject]
    private NotificationService NotificationService { get; set; } = null!;

    /// <summary>
    /// Rows shown in the table. Each successful load replaces the list wholesale, and a failed load
    /// leaves the previous contents in place.
    /// </summary>
    private List<TaxRateModel> _taxRates = [];
    /// <summary>
    /// Starts true so that the first render, which happens before the initial fetch finishes, shows
    /// the spinner instead of an empty table.
    /// </summary>
    private bool _isLoading = true;
    private bool _showDialog;
    /// <summary>
    /// The row object the dialog was opened for, or null when adding. SaveRate uses it only to
    /// choose between POST and PUT, and the dialog header uses it only to pick its title.
    /// </summary>
    private TaxRateModel? _editingRate;
    /// <summary>
    /// Working copy bound to the dialog inputs. It is never the same object as a row in _taxRates,
    /// so typing in the dialog leaves the table unchanged until a save and reload.
    /// </summary>
    private TaxRateModel _formModel = new();

    /// <summary>
    /// Builds the page tree by hand. Each sequence number is tied to its position in this method
    /// and must stay the same between renders, because the renderer matches frames by it when
    /// diffing. The loop body reuses the same numbers for every row, which is the expected pattern
    /// for repeated content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Tax Rates - Commerce Admin")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "admin-page");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "page-header");
        builder.AddMarkupContent(8, "<div><h1>Tax Configuration</h1>\r\n            <p class=\"subtitle\">Manage tax rates and VAT settings</p></div>\r\n        ");
        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "class", "btn-primary");
        // Passing this as the receiver makes the component re-render after the handler returns,
        // which is how setting _showDialog makes the dialog appear.
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddDialog));
        builder.AddMarkupContent(12, "<span class=\"material-icons\">add</span>\r\n            Add Tax Rate\r\n        ");
        builder.CloseElement();
        builder.CloseElement();

        // While loading, the spinner replaces the whole table, so rows from an earlier fetch are
        // hidden during a render that happens mid-load.
        if (_isLoading)
        {
            builder.AddMarkupContent(13, "<div class=\"loading-state\"><div class=\"spinner\"></div>\r\n            <p>Loading tax rates...</p></div>");
        }
        else
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tax-table");
            builder.OpenElement(16, "table");
            builder.AddMarkupContent(17, "<thead><tr><th>Name</th>\r\n                        <th>Code</th>\r\n                        <th>Rate</th>\r\n                        <th>Country/Region</th>\r\n                        <th>Status</th>\r\n                        <th>Actions</th></tr></thead>\r\n                ");
            builder.OpenElement(18, "tbody");

            foreach (var rate in _taxRates)
            {
                builder.OpenElement(19, "tr");

                builder.OpenElement(20, "td");
                builder.OpenElement(21, "strong");
                builder.AddContent(22, rate.Name);
                builder.CloseElement();
                // The Default badge is added inside the name cell, and only for rates flagged as
                // default.
                if (rate.IsDefault)
                    builder.AddMarkupContent(23, "<span class=\"badge badge-primary\">Default</span>");
                builder.CloseElement();
                builder.AddMarkupContent(24, "\r\n                            ");

                builder.OpenElement(25, "td");
                builder.OpenElement(26, "code");
                builder.AddContent(27, rate.Code);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(28, "\r\n                            ");

                builder.OpenElement(29, "td");
                builder.AddAttribute(30, "class", "rate-cell");
                // The "0.00" format always shows two decimals, using the current culture's
                // separator; for example 20 becomes "20.00%" and 5.5 becomes "5.50%".
                builder.AddContent(31, rate.Rate.ToString("0.00"));
                builder.AddContent(32, "%");
                builder.CloseElement();
                builder.AddMarkupContent(33, "\r\n                            ");

                builder.OpenElement(34, "td");
                // Country and region share one cell. A null country reads "All", and a non-null
                // region appends "/ region". So Country "GB" with Region "Scotland" gives "GB /
                // Scotland", and both null give "All ".
                builder.AddContent(35, rate.Country ?? "All");
                builder.AddContent(36, " ");
                builder.AddContent(37, rate.Region != null ? "/ " + rate.Region : "");
                builder.CloseElement();
                builder.AddMarkupContent(38, "\r\n                            ");

                builder.OpenElement(39, "td");
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "status-badge " + (rate.IsEnabled ? "status-active" : "status-inactive"));
                builder.AddContent(42, rate.IsEnabled ? "Active" : "Inactive");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(43, "\r\n                            ");

                builder.OpenElement(44, "td");
                builder.AddAttribute(45, "class", "actions-cell");
                builder.OpenElement(46, "button");
                builder.AddAttribute(47, "class", "btn-icon");
                // Each iteration's lambda captures its own rate variable, so every row's buttons
                // act on that row's rate and not on the last row's.
                builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditRate(rate)));
                builder.AddAttribute(49, "title", "Edit");
                builder.AddMarkupContent(50, "<span class=\"material-icons\">edit</span>");
                builder.CloseElement();
                builder.AddMarkupContent(51, "\r\n                                ");
                builder.OpenElement(52, "button");
                builder.AddAttribute(53, "class", "btn-icon btn-danger");
                // The explicit Func<Task> selects the async overload, so the callback awaits
                // DeleteRate and renders again after it completes. There is no confirmation step:
                // one click sends the request.
                builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => DeleteRate(rate))));
                builder.AddAttribute(55, "title", "Delete");
                builder.AddMarkupContent(56, "<span class=\"material-icons\">delete</span>");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        // The dialog exists in the tree only while _showDialog is true. Closing it removes it
        // entirely, so its inputs are rebuilt from _formModel each time it opens.
        if (_showDialog)
        {
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "dialog-overlay");
            // Clicking the dimmed backdrop closes the dialog without saving.
            builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "dialog");
            // Stops clicks inside the dialog from bubbling up to the overlay, whose handler would
            // otherwise close the dialog on every click in a field.
            builder.AddEventStopPropagationAttribute(62, "onclick", true);

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "dialog-header");
            builder.OpenElement(65, "h2");
            builder.AddContent(66, _editingRate == null ? "Add Tax Rate" : "Edit Tax Rate");
            builder.CloseElement();
            builder.AddMarkupContent(67, "\r\n                ");
            builder.OpenElement(68, "button");
            builder.AddAttribute(69, "class", "btn-close");
            builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
            builder.AddMarkupContent(71, "<span class=\"material-icons\">close</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(72, "\r\n            ");

            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "dialog-body");

            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "form-group");
            builder.AddMarkupContent(77, "<label>Name</label>\r\n                    ");
            builder.OpenElement(78, "input");
            builder.AddAttribute(79, "type", "text");
            builder.AddAttribute(80, "placeholder", "e.g., Standard VAT");
            // The inputs bind on onchange, so _formModel updates when a field commits its value
            // (typically on blur), not on each keystroke. SetUpdatesAttributeName tells the
            // renderer that the browser changes this attribute itself, so the renderer keeps the
            // DOM and the model in step.
            builder.AddAttribute(81, "value", BindConverter.FormatValue(_formModel.Name));
            builder.AddAttribute(82, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _formModel.Name = value, _formModel.Name));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(83, "\r\n                ");

            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "form-row");
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "form-group");
            builder.AddMarkupContent(88, "<label>Code</label>\r\n                        ");
            builder.OpenElement(89, "input");
            builder.AddAttribute(90, "type", "text");
            builder.AddAttribute(91, "placeholder", "e.g., VAT_STANDARD");
            builder.AddAttribute(92, "value", BindConverter.FormatValue(_formModel.Code));
            builder.AddAttribute(93, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _formModel.Code = value, _formModel.Code));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(94, "\r\n                    ");
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "form-group");
            builder.AddMarkupContent(97, "<label>Rate (%)</label>\r\n                        ");
            builder.OpenElement(98, "input");
            builder.AddAttribute(99, "type", "number");
            builder.AddAttribute(100, "step", "0.01");
            // Invariant culture in both directions matches the dot that number inputs use. A rate
            // of 7.5 is written and read as "7.5" whatever the user's culture.
            builder.AddAttribute(101, "value", BindConverter.FormatValue(_formModel.Rate, CultureInfo.InvariantCulture));
            builder.AddAttribute(102, "onchange", EventCallback.Factory.CreateBinder(this, (decimal value) => _formModel.Rate = value, _formModel.Rate, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(103, "\r\n                ");

            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "form-row");
            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "form-group");
            builder.AddMarkupContent(108, "<label>Country</label>\r\n                        ");
            builder.OpenElement(109, "input");
            builder.AddAttribute(110, "type", "text");
            builder.AddAttribute(111, "placeholder", "e.g., GB");
            builder.AddAttribute(112, "value", BindConverter.FormatValue(_formModel.Country));
            // Country and the other optional text fields bind as nullable strings, matching the
            // nullable properties on the model.
            builder.AddAttribute(113, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => _formModel.Country = value, _formModel.Country));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(114, "\r\n                    ");
            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "form-group");
            builder.AddMarkupContent(117, "<label>Region (optional)</label>\r\n                        ");
            builder.OpenElement(118, "input");
            builder.AddAttribute(119, "type", "text");
            builder.AddAttribute(120, "placeholder", "e.g., Scotland");
            builder.AddAttribute(121, "value", BindConverter.FormatValue(_formModel.Region));
            builder.AddAttribute(122, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => _formModel.Region = value, _formModel.Region));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(123, "\r\n                ");

            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "class", "form-group");
            builder.AddMarkupContent(126, "<label>Description</label>\r\n                    ");
            builder.OpenElement(127, "textarea");
            builder.AddAttribute(128, "placeholder", "Description...");
            builder.AddAttribute(129, "value", BindConverter.FormatValue(_formModel.Description));
            builder.AddAttribute(130, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => _formModel.Description = value, _formModel.Description));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(131, "\r\n                ");

            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "class", "form-row checkboxes");
            builder.OpenElement(134, "label");
            builder.AddAttribute(135, "class", "checkbox-label");
            builder.OpenElement(136, "input");
            builder.AddAttribute(137, "type", "checkbox");
            // Checkboxes bind through the checked attribute rather than value, so the toggle state
            // flows both ways.
            builder.AddAttribute(138, "checked", BindConverter.FormatValue(_formModel.IsEnabled));
            builder.AddAttribute(139, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => _formModel.IsEnabled = value, _formModel.IsEnabled));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(140, "\r\n                        Enabled\r\n                    ");
            builder.CloseElement();
            builder.AddMarkupContent(141, "\r\n                    ");
            builder.OpenElement(142, "label");
            builder.AddAttribute(143, "class", "checkbox-label");
            builder.OpenElement(144, "input");
            builder.AddAttribute(145, "type", "checkbox");
            builder.AddAttribute(146, "checked", BindConverter.FormatValue(_formModel.IsDefault));
            builder.AddAttribute(147, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => _formModel.IsDefault = value, _formModel.IsDefault));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(148, "\r\n                        Default Rate\r\n                    ");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(149, "\r\n            ");

            builder.OpenElement(150, "div");
            builder.AddAttribute(151, "class", "dialog-footer");
            builder.OpenElement(152, "button");
            builder.AddAttribute(153, "class", "btn-secondary");
            // Cancel runs the same path as the close button and the backdrop, discarding the
            // working copy's edits.
            builder.AddAttribute(154, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
            builder.AddContent(155, "Cancel");
            builder.CloseElement();
            builder.AddMarkupContent(156, "\r\n                ");
            builder.OpenElement(157, "button");
            builder.AddAttribute(158, "class", "btn-primary");
            // Save runs SaveRate, and the click handler's automatic re-render reflects whatever
            // state SaveRate leaves behind.
            builder.AddAttribute(159, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveRate));
            builder.AddContent(160, "Save");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        // This style block is emitted as plain markup on every render. Its selectors are global to
        // the document, not confined to this component.
        builder.AddMarkupContent(161, "<style>\r\n    .admin-page { padding: 2rem; max-width: 1200px; margin: 0 auto; }\r\n    .page-header { display: flex; justify-content: space-between; align-items: flex-start; margin-bottom: 2rem; }\r\n    .page-header h1 { margin: 0 0 0.5rem 0; font-size: 1.75rem; }\r\n    .subtitle { color: var(--ss-text-secondary); margin: 0; }\r\n    .btn-primary { display: inline-flex; align-items: center; gap: 0.5rem; padding: 0.75rem 1.25rem; background: var(--ss-accent-500); color: white; border: none; border-radius: 6px; cursor: pointer; font-weight: 500; }\r\n    .tax-table { background: var(--ss-bg-surface); border: 1px solid var(--ss-border-default); border-radius: 12px; overflow: hidden; }\r\n    .tax-table table { width: 100%; border-collapse: collapse; }\r\n    .tax-table th, .tax-table td { padding: 1rem; text-align: left; border-bottom: 1px solid var(--ss-border-default); }\r\n    .tax-table th { background: var(--ss-bg-base); font-weight: 600; font-size: 0.875rem; color: var(--ss-text-secondary); }\r\n    .tax-table tbody tr:last-child td { border-bottom: none; }\r\n    .rate-cell { font-weight: 600; font-size: 1.125rem; }\r\n    code { background: var(--ss-bg-base); padding: 0.25rem 0.5rem; border-radius: 4px; font-size: 0.875rem; }\r\n    .badge { margin-left: 0.5rem; padding: 0.125rem 0.5rem; background: var(--ss-accent-500); color: white; border-radius: 4px; font-size: 0.7rem; }\r\n    .status-badge { padding: 0.25rem 0.5rem; border-radius: 4px; font-size: 0.75rem; font-weight: 500; }\r\n    .status-active { background: rgba(16, 185, 129, 0.2); color: var(--ss-success); }\r\n    .status-inactive { background: var(--ss-bg-base); color: var(--ss-text-secondary); }\r\n    .actions-cell { display: flex; gap: 0.5rem; }\r\n    .btn-icon { display: flex; align-items: center; justify-content: center; width: 32px; height: 32px; background: transparent; border: 1px solid var(--ss-border-default); border-radius: 6px; color: var(--ss-text-secondary); cursor: pointer; }\r\n    .btn-icon:hover { border-color: var(--ss-accent-500); color: var(--ss-accent-500); }\r\n    .btn-icon.btn-danger:hover { border-color: var(--ss-error); color: var(--ss-error); }\r\n    .dialog-overlay { position: fixed; inset: 0; background: rgba(0,0,0,0.5); display: flex; align-items: center; justify-content: center; z-index: 1000; }\r\n    .dialog { background: var(--ss-bg-surface); border-radius: 12px; width: 90%; max-width: 500px; }\r\n    .dialog-header { display: flex; justify-content: space-between; align-items: center; padding: 1.5rem; border-bottom: 1px solid var(--ss-border-default); }\r\n    .dialog-header h2 { margin: 0; font-size: 1.25rem; }\r\n    .btn-close { background: transparent; border: none; color: var(--ss-text-secondary); cursor: pointer; }\r\n    .dialog-body { padding: 1.5rem; }\r\n    .form-group { margin-bottom: 1rem; }\r\n    .form-group label { display: block; margin-bottom: 0.5rem; font-weight: 500; font-size: 0.875rem; }\r\n    .form-group input, .form-group textarea { width: 100%; padding: 0.625rem 0.75rem; background: var(--ss-bg-base); border: 1px solid var(--ss-border-default); border-radius: 6px; color: var(--ss-text-primary); }\r\n    .form-row { display: grid; grid-template-columns: 1fr 1fr; gap: 1rem; }\r\n    .form-row.checkboxes { display: flex; gap: 1.5rem; }\r\n    .checkbox-label { display: flex; align-items: center; gap: 0.5rem; cursor: pointer; }\r\n    .dialog-footer { display: flex; justify-content: flex-end; gap: 1rem; padding: 1.5rem; border-top: 1px solid var(--ss-border-default); }\r\n    .btn-secondary { padding: 0.625rem 1.25rem; background: transparent; border: 1px solid var(--ss-border-default); border-radius: 6px; color: var(--ss-text-primary); cursor: pointer; }\r\n    .loading-state { text-align: center; padding: 4rem; }\r\n    .spinner { width: 40px; height: 40px; border: 3px solid var(--ss-border-default); border-top-color: var(--ss-accent-500); border-radius: 50%; animation: spin 1s linear infinite; margin: 0 auto 1rem; }\r\n    @keyframes spin { to { transform: rotate(360deg); } }\r\n</style>");
    }

    /// <summary>
    /// The framework renders once while this await is pending, showing the spinner, and again after
    /// it completes with the fetched rows.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadDataAsync();
    }

    private async Task LoadDataAsync()
    {
        // The flag is set again for later reloads. It only shows in the UI if a render happens
        // while the request is still pending.
        _isLoading = true;
        try
        {
            // Relative paths resolve against the named client's base address. Disposing the client
            // after each call is the normal pattern with IHttpClientFactory, which pools the
            // underlying handlers.
            using var http = HttpClientFactory.CreateClient("LocalApi");
            // A response body of JSON null deserialises to null, which becomes an empty list
            // rather than a null field.
            var taxRates = await http.GetFromJsonAsync<List<TaxRateModel>>("/api/taxrates");
            _taxRates = taxRates ?? [];
        }
        catch (Exception ex)
        {
            // The message includes the exception text. _taxRates keeps whatever it held before,
            // and the finally block still clears the spinner.
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to load tax rates: {ex.Message}");
        }
        finally { _isLoading = false; }
    }

    /// <summary>
    /// Add mode has no original row. The fresh model is enabled by default and has an empty Id,
    /// which is sent as-is in the POST body.
    /// </summary>
    private void ShowAddDialog()
    {
        _editingRate = null;
        _formModel = new TaxRateModel { IsEnabled = true };
        _showDialog = true;
    }

    /// <summary>
    /// Copies every field into a new model so that cancelling discards the edits. Id is carried
    /// over because SaveRate builds the PUT path from it.
    /// </summary>
    private void EditRate(TaxRateModel rate)
    {
        _editingRate = rate;
        _formModel = new TaxRateModel
        {
            Id = rate.Id,
            Name = rate.Name,
            Code = rate.Code,
            Rate = rate.Rate,
            Country = rate.Country,
            Region = rate.Region,
            Description = rate.Description,
            IsEnabled = rate.IsEnabled,
            IsDefault = rate.IsDefault
        };
        // Opening the dialog only sets the flag; the click handler's re-render draws it with the
        // copied values.
        _showDialog = true;
    }

    /// <summary>
    /// _formModel is left in place because both open paths replace it before the dialog is shown
    /// again.
    /// </summary>
    private void CloseDialog()
    {
        _showDialog = false;
        _editingRate = null;
    }

    /// <summary>
    /// A null _editingRate sends a POST to the collection; otherwise the full model is sent as a
    /// PUT to /api/taxrates/{Id}. Any exception, including a non-success status, lands in the catch
    /// below.
    /// </summary>
    private async Task SaveRate()
    {
        try
        {
            using var http = HttpClientFactory.CreateClient("LocalApi");

            HttpResponseMessage response;
            if (_editingRate == null)
                response = await http.PostAsJsonAsync("/api/taxrates", _formModel);
            else
                response = await http.PutAsJsonAsync($"/api/taxrates/{_formModel.Id}", _formModel);
            // A refused save throws, so the dialog stays open with the edits and says why.
            response.EnsureSuccessStatusCode();

            // The list reloads before the dialog closes. LoadDataAsync catches its own errors, so
            // a failed reload after a successful save still closes the dialog and reports a load
            // error instead of a save error.
            await LoadDataAsync();
            CloseDialog();
        }
        catch (Exception ex)
        {
            // Reached before CloseDialog runs, so _showDialog and _formModel stay as they were.
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to save tax rate: {ex.Message}");
        }
    }

    /// <summary>
    /// Removes a rate and refreshes the table. The reload runs whatever status DeleteAsync returns;
    /// only exceptions thrown while sending reach the catch.
    /// </summary>
    private async Task DeleteRate(TaxRateModel rate)
    {
        try
        {
            using var http = HttpClientFactory.CreateClient("LocalApi");
            await http.DeleteAsync($"/api/taxrates/{rate.Id}");
            // Reloading rather than removing the row locally makes the table match the server's
            // current list.
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to delete tax rate: {ex.Message}");
        }
    }

    /// <summary>
    /// One shape serves both as the JSON read from and sent to the API and as the form's working
    /// copy. System.Net.Http.Json's web defaults write camelCase names and read names
    /// case-insensitively.
    /// </summary>
    private class TaxRateModel
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Code { get; set; } = "";
        /// <summary>
        /// Held as a percentage figure, since the table appends "%" to it; for example 20 is shown
        /// as "20.00%".
        /// </summary>
        public decimal Rate { get; set; }
        public string? Country { get; set; }
        public string? Region { get; set; }
        public string? Description { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsDefault { get; set; }
    }
}
