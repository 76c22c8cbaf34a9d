/*
 * Renders an admin page that lists store payment methods as cards and lets the user add, edit,
 * enable or disable, and delete them through the injected API client. The render tree is built by
 * hand. BuildRenderTree picks a spinner, an error panel or the card grid from _isLoading and
 * _error, and appends the modal dialog when _showDialog is set. Save, toggle and delete each call
 * the server first and, once that call returns without throwing, call LoadDataAsync, so the grid
 * shows a freshly fetched list rather than local edits. The dialog binds its inputs to _formModel,
 * a separate copy, and _editingMethod decides whether Save creates or updates.
 */
using System.Globalization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Pages;

/// <summary>
/// A user needs any one of the three listed roles to reach the page, because a comma-separated
/// Roles value is an OR, not an AND.
/// </summary>
[Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
[Route("/commerce/admin/payments")]
public class PaymentMethodManagement : ComponentBase
{
    /// <summary>
    /// The framework fills these injected properties before OnInitializedAsync runs; the null!
    /// initializers only quiet nullable warnings until then.
    /// </summary>
    [Inject] private ILogger<PaymentMethodManagement> Logger { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private CommerceApiClient ApiClient { get; set; } = null!;

    /// <summary>
    /// Holds the list as the API returned it. It is only ever replaced as a whole on each load and
    /// never edited in place; rendering sorts a view of it by SortOrder.
    /// </summary>
    private List<PaymentMethod> _paymentMethods = new();
    /// <summary>
    /// Starts true so the first render, which can happen while OnInitializedAsync is still awaiting
    /// the API, shows the spinner instead of an empty grid.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// A non-null value switches the main area from the grid to the error panel. LoadDataAsync
    /// clears it at its start, and failures in save, toggle and delete set it.
    /// </summary>
    private string? _error;
    private bool _showDialog = false;
    private bool _isSaving = false;
    /// <summary>
    /// Null means the dialog is in add mode. Otherwise it references the list item being edited,
    /// and it chooses both the dialog title and the update branch in SaveMethod.
    /// </summary>
    private PaymentMethod? _editingMethod = null;
    /// <summary>
    /// Target of every dialog input binding. ShowAddDialog and EditMethod each assign a fresh
    /// instance before showing the dialog, so typing in the dialog never changes a card until a
    /// save and reload.
    /// </summary>
    private PaymentMethod _formModel = new();

    /// <summary>
    /// Sequence numbers are fixed per source position and rise through this method and its two
    /// helpers, which lets the diffing match unchanged parts between renders. PageStyles takes 233,
    /// after the dialog's range of 84–232.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser tab title from its child content fragment.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Payment Methods - Commerce Admin")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "admin-page");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "page-header");
        builder.AddMarkupContent(8, "<div><h1>Payment Methods</h1>\r\n            <p class=\"subtitle\">Configure payment options for your store</p></div>\r\n        ");
        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "class", "btn-primary");
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddDialog));
        builder.AddMarkupContent(12, "<span class=\"material-icons\">add</span>\r\n            Add Payment Method\r\n        ");
        builder.CloseElement();
        builder.CloseElement();

        // Loading takes precedence over an error, and the grid appears only when neither is set.
        // An empty list gives an empty grid with no message.
        if (_isLoading)
        {
            builder.AddMarkupContent(13, "<div class=\"loading-state\"><div class=\"spinner\"></div>\r\n            <p>Loading payment methods...</p></div>");
        }
        else if (_error != null)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "error-state");
            builder.AddMarkupContent(16, "<span class=\"material-icons\">error</span>\r\n            ");
            builder.OpenElement(17, "p");
            builder.AddContent(18, _error);
            builder.CloseElement();
            builder.AddMarkupContent(19, "\r\n            ");
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "class", "btn-retry");
            // Retry runs LoadDataAsync directly. That method clears _error first, so a successful
            // reload brings the grid back.
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadDataAsync));
            builder.AddContent(23, "Retry");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "payment-methods-grid");
            // OrderBy sorts a copy and leaves _paymentMethods untouched. It is a stable sort, so
            // methods with equal SortOrder keep the order the API returned them in.
            foreach (var method in _paymentMethods.OrderBy(m => m.SortOrder))
            {
                // Every card reuses the same sequence numbers, 26–83. The diffing accepts this for
                // content produced inside a loop.
                BuildPaymentCard(builder, method);
            }
            builder.CloseElement();
        }

        builder.CloseElement();

        // The dialog is rendered after and outside the admin-page div. Its overlay class is
        // fixed-position with inset 0, so it covers the whole viewport.
        if (_showDialog)
        {
            BuildDialog(builder);
        }

        // The style block is written as raw markup at the end of the tree on every render.
        builder.AddMarkupContent(233, PageStyles);
    }

    /// <summary>
    /// Writes one card into the grid element the caller has open. Each button handler is a lambda
    /// that captures this call's method argument, so Edit, Toggle and Delete act on the card they
    /// belong to and not on the loop's last item.
    /// </summary>
    private void BuildPaymentCard(RenderTreeBuilder builder, PaymentMethod method)
    {
        builder.OpenElement(26, "div");
        // A disabled method gets the extra disabled class, which PageStyles dims to 0.6 opacity.
        // An enabled method ends up with a trailing space in the class string, which browsers
        // ignore.
        builder.AddAttribute(27, "class", "payment-card " + (!method.IsEnabled ? "disabled" : ""));

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "payment-header");
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "payment-icon");
        // A null or empty IconUrl falls back to the generic payment glyph. When an image is shown,
        // its alt text is the method name.
        if (!string.IsNullOrEmpty(method.IconUrl))
        {
            builder.OpenElement(32, "img");
            builder.AddAttribute(33, "src", method.IconUrl);
            builder.AddAttribute(34, "alt", method.Name);
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(35, "<span class=\"material-icons\">payment</span>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(36, "\r\n                        ");
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "payment-status");
        // The Default badge appears only when IsDefault is set, while the Active or Disabled badge
        // always appears. A default but disabled method therefore shows both Default and Disabled.
        if (method.IsDefault)
        {
            builder.AddMarkupContent(39, "<span class=\"badge badge-primary\">Default</span>");
        }
        builder.OpenElement(40, "span");
        builder.AddAttribute(41, "class", "badge " + (method.IsEnabled ? "badge-success" : "badge-muted"));
        builder.AddContent(42, method.IsEnabled ? "Active" : "Disabled");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(43, "\r\n\r\n                    ");
        builder.OpenElement(44, "h3");
        builder.AddContent(45, method.Name);
        builder.CloseElement();
        builder.AddMarkupContent(46, "\r\n                    ");
        builder.OpenElement(47, "p");
        builder.AddAttribute(48, "class", "payment-code");
        builder.AddContent(49, method.Code);
        builder.CloseElement();
        builder.AddMarkupContent(50, "\r\n                    ");
        builder.OpenElement(51, "p");
        builder.AddAttribute(52, "class", "payment-desc");
        // Name, code and description go through AddContent, which HTML-encodes them.
        // InstructionsHtml is edited in the dialog but never displayed on this page.
        builder.AddContent(53, method.Description);
        builder.CloseElement();

        // The fee strip shows only when at least one fee is set. For example, PercentageFee 1.5
        // with FixedFee 0.2 renders "Fees: 1.5% + £0.20", and FixedFee 0.2 alone renders "Fees: +
        // £0.20".
        if (method.FixedFee.HasValue || method.PercentageFee.HasValue)
        {
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "payment-fees");
            builder.AddMarkupContent(56, "<span class=\"material-icons\">info</span>\r\n                            Fees:\r\n");
            if (method.PercentageFee.HasValue)
            {
                builder.OpenElement(57, "span");
                // The format 0.0 gives exactly one decimal place, so 2 shows as 2.0 and 1.5 stays
                // 1.5.
                builder.AddContent(58, method.PercentageFee.Value.ToString("0.0"));
                builder.AddContent(59, "%");
                builder.CloseElement();
            }
            if (method.FixedFee.HasValue)
            {
                builder.OpenElement(60, "span");
                // The plus and pound sign are static markup. The amount after them uses two
                // decimals, so 0.2 becomes 0.20.
                builder.AddMarkupContent(61, "+ £");
                builder.AddContent(62, method.FixedFee.Value.ToString("0.00"));
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "payment-actions");
        builder.OpenElement(65, "button");
        builder.AddAttribute(66, "class", "btn-icon");
        builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditMethod(method)));
        builder.AddAttribute(68, "title", "Edit");
        builder.AddMarkupContent(69, "<span class=\"material-icons\">edit</span>");
        builder.CloseElement();
        builder.AddMarkupContent(70, "\r\n                        ");
        builder.OpenElement(71, "button");
        builder.AddAttribute(72, "class", "btn-icon");
        builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleMethod(method)));
        // The title and glyph reflect the current state: an enabled method offers Disable with the
        // toggle_on glyph, and a disabled one offers Enable with toggle_off.
        builder.AddAttribute(74, "title", method.IsEnabled ? "Disable" : "Enable");
        builder.OpenElement(75, "span");
        builder.AddAttribute(76, "class", "material-icons");
        builder.AddContent(77, method.IsEnabled ? "toggle_on" : "toggle_off");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(78, "\r\n                        ");
        builder.OpenElement(79, "button");
        builder.AddAttribute(80, "class", "btn-icon btn-danger");
        // Delete calls the API straight from the click. The grid changes only after the reload
        // that follows a call that did not throw.
        builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteMethod(method)));
        builder.AddAttribute(82, "title", "Delete");
        builder.AddMarkupContent(83, "<span class=\"material-icons\">delete</span>");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds one modal used for both add and edit. Each input reads from _formModel and writes
    /// back on onchange, not oninput, so a field updates when it is committed or loses focus, and
    /// the model holds those committed values when Save is clicked.
    /// </summary>
    private void BuildDialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "dialog-overlay");
        // Clicking the dark overlay closes the dialog and drops the edits. The inner dialog stops
        // click propagation, so clicks inside it never reach this handler.
        builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
        builder.OpenElement(87, "div");
        builder.AddAttribute(88, "class", "dialog");
        builder.AddEventStopPropagationAttribute(89, "onclick", true);

        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "class", "dialog-header");
        builder.OpenElement(92, "h2");
        builder.AddContent(93, _editingMethod == null ? "Add Payment Method" : "Edit Payment Method");
        builder.CloseElement();
        builder.AddMarkupContent(94, "\r\n                ");
        builder.OpenElement(95, "button");
        builder.AddAttribute(96, "class", "btn-close");
        builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
        builder.AddMarkupContent(98, "<span class=\"material-icons\">close</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(99, "\r\n            ");

        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "dialog-body");

        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "form-group");
        builder.AddMarkupContent(104, "<label>Name</label>\r\n                    ");
        builder.OpenElement(105, "input");
        builder.AddAttribute(106, "type", "text");
        builder.AddAttribute(107, "placeholder", "e.g., Credit Card");
        // FormatValue and CreateBinder are the two halves of a two-way binding.
        // SetUpdatesAttributeName tells the renderer that this handler changes the value
        // attribute, so the renderer keeps the DOM value in step with the model.
        builder.AddAttribute(108, "value", BindConverter.FormatValue(_formModel.Name));
        builder.AddAttribute(109, "onchange", EventCallback.Factory.CreateBinder(this, value => _formModel.Name = value, _formModel.Name));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(110, "\r\n                ");

        builder.OpenElement(111, "div");
        builder.AddAttribute(112, "class", "form-group");
        builder.AddMarkupContent(113, "<label>Code</label>\r\n                    ");
        builder.OpenElement(114, "input");
        builder.AddAttribute(115, "type", "text");
        builder.AddAttribute(116, "placeholder", "e.g., stripe");
        builder.AddAttribute(117, "value", BindConverter.FormatValue(_formModel.Code));
        builder.AddAttribute(118, "onchange", EventCallback.Factory.CreateBinder(this, value => _formModel.Code = value, _formModel.Code));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(119, "\r\n                ");

        builder.OpenElement(120, "div");
        builder.AddAttribute(121, "class", "form-group");
        builder.AddMarkupContent(122, "<label>Description</label>\r\n                    ");
        builder.OpenElement(123, "textarea");
        builder.AddAttribute(124, "placeholder", "Description shown to customers");
        builder.AddAttribute(125, "value", BindConverter.FormatValue(_formModel.Description));
        builder.AddAttribute(126, "onchange", EventCallback.Factory.CreateBinder(this, value => _formModel.Description = value, _formModel.Description));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(127, "\r\n                ");

        builder.OpenElement(128, "div");
        builder.AddAttribute(129, "class", "form-row");
        builder.OpenElement(130, "div");
        builder.AddAttribute(131, "class", "form-group");
        builder.AddMarkupContent(132, "<label>Type</label>\r\n                        ");
        builder.OpenElement(133, "select");
        // The option values are the strings 0 to 4, and the binder converts the chosen string into
        // the Type property. The labels and numbers here must line up with the values Type holds.
        builder.AddAttribute(134, "value", BindConverter.FormatValue(_formModel.Type));
        builder.AddAttribute(135, "onchange", EventCallback.Factory.CreateBinder(this, value => _formModel.Type = value, _formModel.Type));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(136, "option");
        builder.AddAttribute(137, "value", "0");
        builder.AddContent(138, "Online");
        builder.CloseElement();
        builder.AddMarkupContent(139, "\r\n                            ");
        builder.OpenElement(140, "option");
        builder.AddAttribute(141, "value", "1");
        builder.AddContent(142, "Bank Transfer");
        builder.CloseElement();
        builder.AddMarkupContent(143, "\r\n                            ");
        builder.OpenElement(144, "option");
        builder.AddAttribute(145, "value", "2");
        builder.AddContent(146, "Cash");
        builder.CloseElement();
        builder.AddMarkupContent(147, "\r\n                            ");
        builder.OpenElement(148, "option");
        builder.AddAttribute(149, "value", "3");
        builder.AddContent(150, "Crypto");
        builder.CloseElement();
        builder.AddMarkupContent(151, "\r\n                            ");
        builder.OpenElement(152, "option");
        builder.AddAttribute(153, "value", "4");
        builder.AddContent(154, "Other");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(155, "\r\n                    ");
        builder.OpenElement(156, "div");
        builder.AddAttribute(157, "class", "form-group");
        builder.AddMarkupContent(158, "<label>Sort Order</label>\r\n                        ");
        builder.OpenElement(159, "input");
        builder.AddAttribute(160, "type", "number");
        // Invariant culture formats and parses the number the way the browser's number input sends
        // it, with a dot as decimal separator, whatever the server culture is.
        builder.AddAttribute(161, "value", BindConverter.FormatValue(_formModel.SortOrder, CultureInfo.InvariantCulture));
        builder.AddAttribute(162, "onchange", EventCallback.Factory.CreateBinder(this, value => _formModel.SortOrder = value, _formModel.SortOrder, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(163, "\r\n                ");

        builder.OpenElement(164, "div");
        builder.AddAttribute(165, "class", "form-row");
        builder.OpenElement(166, "div");
        builder.AddAttribute(167, "class", "form-group");
        builder.AddMarkupContent(168, "<label>Fixed Fee (£)</label>\r\n                        ");
        builder.OpenElement(169, "input");
        builder.AddAttribute(170, "type", "number");
        builder.AddAttribute(171, "step", "0.01");
        // FixedFee is nullable. Clearing the field binds null, which hides that fee on the card,
        // while 0 is a set fee and shows as + £0.00.
        builder.AddAttribute(172, "value", BindConverter.FormatValue(_formModel.FixedFee, CultureInfo.InvariantCulture));
        builder.AddAttribute(173, "onchange", EventCallback.Factory.CreateBinder(this, value => _formModel.FixedFee = value, _formModel.FixedFee, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(174, "\r\n                    ");
        builder.OpenElement(175, "div");
        builder.AddAttribute(176, "class", "form-group");
        builder.AddMarkupContent(177, "<label>Percentage Fee (%)</label>\r\n                        ");
        builder.OpenElement(178, "input");
        builder.AddAttribute(179, "type", "number");
        // The step values of 0.1 here and 0.01 above set the browser's increments for the two fee
        // inputs.
        builder.AddAttribute(180, "step", "0.1");
        builder.AddAttribute(181, "value", BindConverter.FormatValue(_formModel.PercentageFee, CultureInfo.InvariantCulture));
        builder.AddAttribute(182, "onchange", EventCallback.Factory.CreateBinder(this, value => _formModel.PercentageFee = value, _formModel.PercentageFee, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(183, "\r\n                ");

        builder.OpenElement(184, "div");
        builder.AddAttribute(185, "class", "form-group");
        builder.AddMarkupContent(186, "<label>Icon URL</label>\r\n                    ");
        builder.OpenElement(187, "input");
        builder.AddAttribute(188, "type", "text");
        builder.AddAttribute(189, "placeholder", "https://...");
        builder.AddAttribute(190, "value", BindConverter.FormatValue(_formModel.IconUrl));
        builder.AddAttribute(191, "onchange", EventCallback.Factory.CreateBinder(this, value => _formModel.IconUrl = value, _formModel.IconUrl));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(192, "\r\n                ");

        builder.OpenElement(193, "div");
        builder.AddAttribute(194, "class", "form-group");
        builder.AddMarkupContent(195, "<label>Instructions HTML (for bank transfer, etc.)</label>\r\n                    ");
        builder.OpenElement(196, "textarea");
        builder.AddAttribute(197, "rows", "3");
        builder.AddAttribute(198, "placeholder", "<p>Payment instructions...</p>");
        builder.AddAttribute(199, "value", BindConverter.FormatValue(_formModel.InstructionsHtml));
        builder.AddAttribute(200, "onchange", EventCallback.Factory.CreateBinder(this, value => _formModel.InstructionsHtml = value, _formModel.InstructionsHtml));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(201, "\r\n                ");

        builder.OpenElement(202, "div");
        builder.AddAttribute(203, "class", "form-row checkboxes");
        builder.OpenElement(204, "label");
        builder.AddAttribute(205, "class", "checkbox-label");
        builder.OpenElement(206, "input");
        builder.AddAttribute(207, "type", "checkbox");
        // Checkbox bindings use checked instead of value. Ticking Default changes only this
        // model's flag before it is sent on save.
        builder.AddAttribute(208, "checked", BindConverter.FormatValue(_formModel.IsEnabled));
        builder.AddAttribute(209, "onchange", EventCallback.Factory.CreateBinder(this, value => _formModel.IsEnabled = value, _formModel.IsEnabled));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(210, "\r\n                        Enabled\r\n                    ");
        builder.CloseElement();
        builder.AddMarkupContent(211, "\r\n                    ");
        builder.OpenElement(212, "label");
        builder.AddAttribute(213, "class", "checkbox-label");
        builder.OpenElement(214, "input");
        builder.AddAttribute(215, "type", "checkbox");
        builder.AddAttribute(216, "checked", BindConverter.FormatValue(_formModel.IsDefault));
        builder.AddAttribute(217, "onchange", EventCallback.Factory.CreateBinder(this, value => _formModel.IsDefault = value, _formModel.IsDefault));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(218, "\r\n                        Default Method\r\n                    ");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(219, "\r\n            ");

        builder.OpenElement(220, "div");
        builder.AddAttribute(221, "class", "dialog-footer");
        builder.OpenElement(222, "button");
        builder.AddAttribute(223, "class", "btn-secondary");
        builder.AddAttribute(224, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
        builder.AddContent(225, "Cancel");
        builder.CloseElement();
        builder.AddMarkupContent(226, "\r\n                ");
        builder.OpenElement(227, "button");
        builder.AddAttribute(228, "class", "btn-primary");
        builder.AddAttribute(229, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveMethod));
        // When disabled is false the renderer leaves the attribute out. While a save runs, the
        // button is disabled and a small spinner shows before its label.
        builder.AddAttribute(230, "disabled", _isSaving);
        if (_isSaving)
        {
            builder.AddMarkupContent(231, "<span class=\"spinner-sm\"></span>");
        }
        builder.AddMarkupContent(232, "                    Save\r\n                ");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Runs once when the component initializes. The page renders with the spinner while the load
    /// awaits, and renders again when it completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        Logger.LogInformation("PaymentMethodManagement: OnInitializedAsync called");
        await LoadDataAsync();
    }

    /// <summary>
    /// Shared by initialization, Retry and every successful mutation. It catches all exceptions
    /// itself, so callers never see a load failure; they only find _error set and the grid replaced
    /// by the error panel. _isLoading is reset in finally on both paths.
    /// </summary>
    private async Task LoadDataAsync()
    {
        _isLoading = true;
        _error = null;
        Logger.LogInformation("PaymentMethodManagement: LoadDataAsync started");
        try
        {
            _paymentMethods = await ApiClient.GetPaymentMethodsAsync();
            Logger.LogInformation("PaymentMethodManagement: Loaded {Count} payment methods", _paymentMethods.Count);
        }
        catch (Exception ex)
        {
            // The exception message is shown to the user with a short prefix, and the full
            // exception goes to the log.
            _error = "Failed to load payment methods: " + ex.Message;
            Logger.LogError(ex, "PaymentMethodManagement: Failed to load payment methods");
        }
        finally { _isLoading = false; }
    }

    private void ShowAddDialog()
    {
        Logger.LogInformation("PaymentMethodManagement: ShowAddDialog called");
        _editingMethod = null;
        // New methods start enabled and are placed after the current list. For example, 3 loaded
        // methods give SortOrder 4. The user can change this default, and equal values sort in API
        // order.
        _formModel = new PaymentMethod { IsEnabled = true, SortOrder = _paymentMethods.Count + 1 };
        _showDialog = true;
    }

    private void EditMethod(PaymentMethod method)
    {
        Logger.LogInformation("PaymentMethodManagement: EditMethod called for {Id}", method.Id);
        _editingMethod = method;
        // Copies each field into a new instance instead of binding the list item, so Cancel or an
        // overlay click leaves the card untouched. Id is copied so SaveMethod updates the right
        // record. A PaymentMethod property not listed here would be sent with its default value on
        // update.
        _formModel = new PaymentMethod
        {
            Id = method.Id,
            Name = method.Name,
            Code = method.Code,
            Description = method.Description,
            Type = method.Type,
            IsEnabled = method.IsEnabled,
            IsDefault = method.IsDefault,
            SortOrder = method.SortOrder,
            IconUrl = method.IconUrl,
            InstructionsHtml = method.InstructionsHtml,
            FixedFee = method.FixedFee,
            PercentageFee = method.PercentageFee
        };
        _showDialog = true;
    }

    /// <summary>
    /// Resets only visibility and mode. _formModel keeps its values until ShowAddDialog or
    /// EditMethod replaces it, so reopening the dialog always starts from a fresh copy.
    /// </summary>
    private void CloseDialog()
    {
        _showDialog = false;
        _editingMethod = null;
    }

    /// <summary>
    /// Chooses create or update from _editingMethod, then reloads and closes. The API results are
    /// only logged as present or absent, and the flow continues the same either way. If the create
    /// or update call throws, the dialog stays open with the user's input and _error replaces the
    /// grid behind it. Because LoadDataAsync catches its own failures, a failed reload after a
    /// successful save still closes the dialog.
    /// </summary>
    private async Task SaveMethod()
    {
        _isSaving = true;
        Logger.LogInformation("PaymentMethodManagement: SaveMethod called, editing={IsEditing}", _editingMethod != null);
        try
        {
            if (_editingMethod == null)
            {
                var created = await ApiClient.CreatePaymentMethodAsync(_formModel);
                Logger.LogInformation("PaymentMethodManagement: Create result = {Result}", created != null);
            }
            else
            {
                // The id comes from the form copy, which EditMethod filled from the edited item,
                // so it equals _editingMethod.Id.
                var updated = await ApiClient.UpdatePaymentMethodAsync(_formModel.Id, _formModel);
                Logger.LogInformation("PaymentMethodManagement: Update result = {Result}", updated != null);
            }
            // Reloads before closing so the grid shows what the server stored rather than the
            // form's values.
            await LoadDataAsync();
            CloseDialog();
        }
        catch (Exception ex)
        {
            // This sets the same _error that drives the error panel. The next successful
            // LoadDataAsync, through Retry or another action, clears it.
            _error = "Failed to save: " + ex.Message;
            Logger.LogError(ex, "PaymentMethodManagement: Failed to save payment method");
        }
        finally { _isSaving = false; }
    }

    /// <summary>
    /// Flips the enabled state on the server by id instead of changing the local item, then reloads
    /// so the badge, dimming and toggle glyph come from the fetched list. On failure nothing is
    /// reloaded, and _error shows the error panel until a retry.
    /// </summary>
    private async Task ToggleMethod(PaymentMethod method)
    {
        Logger.LogInformation("PaymentMethodManagement: ToggleMethod called for {Id}", method.Id);
        try
        {
            var result = await ApiClient.TogglePaymentMethodAsync(method.Id);
            Logger.LogInformation("PaymentMethodManagement: Toggle result = {Result}", result != null);
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            _error = "Failed to toggle: " + ex.Message;
            Logger.LogError(ex, "PaymentMethodManagement: Failed to toggle payment method");
        }
    }

    /// <summary>
    /// The boolean result is only logged. The list is reloaded whether it is true or false, as long
    /// as the call does not throw; an exception sets _error instead.
    /// </summary>
    private async Task DeleteMethod(PaymentMethod method)
    {
        Logger.LogInformation("PaymentMethodManagement: DeleteMethod called for {Id}", method.Id);
        try
        {
            var result = await ApiClient.DeletePaymentMethodAsync(method.Id);
            Logger.LogInformation("PaymentMethodManagement: Delete success = {Success}", result);
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            _error = "Failed to delete: " + ex.Message;
            Logger.LogError(ex, "PaymentMethodManagement: Failed to delete payment method");
        }
    }

    /// <summary>
    /// A raw string literal, so the CSS quotes and braces need no escaping. Colours come from --ss-
    /// CSS custom properties, which this block uses but does not define.
    /// </summary>
    private const string PageStyles = """
        <style>
            .admin-page {
                padding: 2rem;
                max-width: 1400px;
                margin: 0 auto;
            }

            .page-header {
                display: flex;
                justify-content: space-between;
                align-items: flex-start;
                margin-bottom: 2rem;
            }

            .page-header h1 {
                margin: 0 0 0.5rem 0;
                font-size: 1.75rem;
            }

            .subtitle {
                color: var(--ss-text-secondary);
                margin: 0;
            }

            .btn-primary {
                display: inline-flex;
                align-items: center;
                gap: 0.5rem;
                padding: 0.75rem 1.25rem;
                background: var(--ss-accent-500);
                color: white;
                border: none;
                border-radius: 6px;
                cursor: pointer;
                font-weight: 500;
            }

            .btn-primary:hover {
                background: var(--ss-accent-400);
            }

            .btn-primary .material-icons {
                font-size: 1.25rem;
            }

            .loading-state, .error-state {
                text-align: center;
                padding: 4rem 2rem;
            }

            .spinner {
                width: 40px;
                height: 40px;
                border: 3px solid var(--ss-border-default);
                border-top-color: var(--ss-accent-500);
                border-radius: 50%;
                animation: spin 1s linear infinite;
                margin: 0 auto 1rem;
            }

            @keyframes spin {
                to { transform: rotate(360deg); }
            }

            .payment-methods-grid {
                display: grid;
                grid-template-columns: repeat(auto-fill, minmax(300px, 1fr));
                gap: 1.5rem;
            }

            .payment-card {
                background: var(--ss-bg-surface);
                border: 1px solid var(--ss-border-default);
                border-radius: 12px;
                padding: 1.5rem;
                transition: all 0.2s;
            }

            .payment-card:hover {
                border-color: var(--ss-accent-500);
            }

            .payment-card.disabled {
                opacity: 0.6;
            }

            .payment-header {
                display: flex;
                justify-content: space-between;
                align-items: flex-start;
                margin-bottom: 1rem;
            }

            .payment-icon {
                width: 48px;
                height: 48px;
                background: var(--ss-bg-base);
                border-radius: 8px;
                display: flex;
                align-items: center;
                justify-content: center;
            }

            .payment-icon img {
                width: 32px;
                height: 32px;
                object-fit: contain;
            }

            .payment-icon .material-icons {
                font-size: 28px;
                color: var(--ss-text-secondary);
            }

            .payment-status {
                display: flex;
                gap: 0.5rem;
            }

            .badge {
                padding: 0.25rem 0.5rem;
                border-radius: 4px;
                font-size: 0.75rem;
                font-weight: 500;
            }

            .badge-primary {
                background: var(--ss-accent-500);
                color: white;
            }

            .badge-success {
                background: var(--ss-success);
                color: white;
            }

            .badge-muted {
                background: var(--ss-bg-base);
                color: var(--ss-text-secondary);
            }

            .payment-card h3 {
                margin: 0 0 0.25rem 0;
                font-size: 1.125rem;
            }

            .payment-code {
                font-family: monospace;
                color: var(--ss-text-secondary);
                font-size: 0.875rem;
                margin: 0 0 0.5rem 0;
            }

            .payment-desc {
                color: var(--ss-text-secondary);
                font-size: 0.875rem;
                margin: 0 0 1rem 0;
                line-height: 1.4;
            }

            .payment-fees {
                display: flex;
                align-items: center;
                gap: 0.5rem;
                padding: 0.5rem 0.75rem;
                background: var(--ss-bg-base);
                border-radius: 6px;
                font-size: 0.875rem;
                color: var(--ss-text-secondary);
                margin-bottom: 1rem;
            }

            .payment-fees .material-icons {
                font-size: 1rem;
            }

            .payment-actions {
                display: flex;
                gap: 0.5rem;
                border-top: 1px solid var(--ss-border-default);
                padding-top: 1rem;
                margin-top: 1rem;
            }

            .btn-icon {
                display: flex;
                align-items: center;
                justify-content: center;
                width: 36px;
                height: 36px;
                background: transparent;
                border: 1px solid var(--ss-border-default);
                border-radius: 6px;
                color: var(--ss-text-secondary);
                cursor: pointer;
                transition: all 0.2s;
            }

            .btn-icon:hover {
                border-color: var(--ss-accent-500);
                color: var(--ss-accent-500);
            }

            .btn-icon.btn-danger:hover {
                border-color: var(--ss-error);
                color: var(--ss-error);
            }

            .btn-icon .material-icons {
                font-size: 1.125rem;
            }

            /* Dialog styles */
            .dialog-overlay {
                position: fixed;
                inset: 0;
                background: rgba(0, 0, 0, 0.5);
                display: flex;
                align-items: center;
                justify-content: center;
                z-index: 1000;
            }

            .dialog {
                background: var(--ss-bg-surface);
                border-radius: 12px;
                width: 90%;
                max-width: 500px;
                max-height: 90vh;
                overflow-y: auto;
            }

            .dialog-header {
                display: flex;
                justify-content: space-between;
                align-items: center;
                padding: 1.5rem;
                border-bottom: 1px solid var(--ss-border-default);
            }

            .dialog-header h2 {
                margin: 0;
                font-size: 1.25rem;
            }

            .btn-close {
                background: transparent;
                border: none;
                color: var(--ss-text-secondary);
                cursor: pointer;
                padding: 0.25rem;
            }

            .dialog-body {
                padding: 1.5rem;
            }

            .form-group {
                margin-bottom: 1rem;
            }

            .form-group label {
                display: block;
                margin-bottom: 0.5rem;
                font-weight: 500;
                font-size: 0.875rem;
            }

            .form-group input,
            .form-group select,
            .form-group textarea {
                width: 100%;
                padding: 0.625rem 0.75rem;
                background: var(--ss-bg-base);
                border: 1px solid var(--ss-border-default);
                border-radius: 6px;
                color: var(--ss-text-primary);
                font-size: 0.875rem;
            }

            .form-group textarea {
                resize: vertical;
                min-height: 80px;
            }

            .form-row {
                display: grid;
                grid-template-columns: 1fr 1fr;
                gap: 1rem;
            }

            .form-row.checkboxes {
                display: flex;
                gap: 1.5rem;
            }

            .checkbox-label {
                display: flex;
                align-items: center;
                gap: 0.5rem;
                cursor: pointer;
            }

            .checkbox-label input {
                width: auto;
            }

            .dialog-footer {
                display: flex;
                justify-content: flex-end;
                gap: 1rem;
                padding: 1.5rem;
                border-top: 1px solid var(--ss-border-default);
            }

            .btn-secondary {
                padding: 0.625rem 1.25rem;
                background: transparent;
                border: 1px solid var(--ss-border-default);
                border-radius: 6px;
                color: var(--ss-text-primary);
                cursor: pointer;
            }

            .btn-secondary:hover {
                border-color: var(--ss-accent-500);
            }

            .spinner-sm {
                width: 16px;
                height: 16px;
                border: 2px solid rgba(255,255,255,0.3);
                border-top-color: white;
                border-radius: 50%;
                animation: spin 1s linear infinite;
                margin-right: 0.5rem;
            }
        </style>
        """;
}
