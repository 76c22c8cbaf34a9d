/*
 * Renders an admin page that lists commerce orders in a sortable, filterable, paged grid and lets
 * staff create a manual order in an in-page dialog. BuildRenderTree builds the render tree by hand
 * and hands off to helper methods for the header row, the orders card, the grid columns and the
 * dialog. LoadOrders reads the status filter field and fills the orders list that the grid shows;
 * the page's status query and the header dropdown both feed that filter. The dialog edits three
 * private form models, which CalculateSubtotal, CalculateTotal and CanCreateOrder read on each
 * render. CreateManualOrder maps those models into an Order, posts it and reloads the list.
 */
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using MelnoLia.Commerce.Admin.Components;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Pages
{
    /// <summary>
    /// Access needs any one of the comma-separated roles. The route is fixed, and the status filter
    /// arrives only through the query string.
    /// </summary>
    [Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
    [Route("/commerce/admin/orders")]
    public class OrderManagement : ComponentBase
    {
        /// <summary>
        /// Blazor sets these injected services before any lifecycle method runs; the default!
        /// initializer only silences the nullable warning.
        /// </summary>
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private CommerceApiClient ApiClient { get; set; } = default!;

        /// <summary>
        /// Bound from the "status" query string value. Only OnInitializedAsync reads it, so it
        /// seeds the filter once for this component instance; after that, the dropdown supplies the
        /// filter.
        /// </summary>
        [SupplyParameterFromQuery(Name = "status")] public string? StatusQuery { get; set; }

        /// <summary>
        /// Starts true so the first render, which happens while OnInitializedAsync awaits the API,
        /// shows the spinner instead of a grid over a null list.
        /// </summary>
        private bool loading = true;
        /// <summary>
        /// Null until the first load finishes. Each LoadOrders call replaces it wholesale, and a
        /// failed load sets it to an empty list.
        /// </summary>
        private List<Order>? orders;
        /// <summary>
        /// Either null, meaning every order, or a lower-case status such as "pending". The dropdown
        /// shows a selected item only when this matches one of the Values in statusOptions.
        /// </summary>
        private string? statusFilter;

        /// <summary>
        /// Anonymous objects that the dropdown reads through the property names given as
        /// TextProperty and ValueProperty. The cast on the first entry types its null Value as
        /// string?, so choosing "All Orders" sets a null filter and LoadOrders then fetches every
        /// order.
        /// </summary>
        private List<object> statusOptions = new()
        {
            new { Text = "All Orders", Value = (string?)null },
            new { Text = "Pending", Value = "pending" },
            new { Text = "Processing", Value = "processing" },
            new { Text = "Shipped", Value = "shipped" },
            new { Text = "Delivered", Value = "delivered" },
            new { Text = "Cancelled", Value = "cancelled" }
        };

        // Create Order Dialog
        private bool _showCreateOrderDialog;
        /// <summary>
        /// True while CreateManualOrder runs. It swaps the dialog body for a spinner, disables the
        /// Create Order button and makes a second call return at once.
        /// </summary>
        private bool _isCreatingOrder;
        /// <summary>
        /// OpenCreateOrderDialog replaces the three form models with fresh instances each time the
        /// dialog opens, so values typed before a cancel do not carry over. The input bindings
        /// write straight into these instances.
        /// </summary>
        private CreateOrderModel _newOrder = new();
        private List<CreateOrderItemModel> _newOrderItems = new();
        private AddressModel _shippingAddress = new();

        /// <summary>
        /// Emitted as raw markup at the end of every render, whether or not the dialog is open. The
        /// class names match those set in BuildCreateOrderDialog. Colours come from CSS custom
        /// properties on the page, and only the danger colour has a fixed fallback.
        /// </summary>
        private const string DialogStyles =
            "<style>\n" +
            "    .dialog-lg { width: 800px; max-width: 95vw; max-height: 90vh; overflow-y: auto; }\n" +
            "    .create-order-form { display: flex; flex-direction: column; gap: 1.5rem; }\n" +
            "    .form-section { padding: 1rem; background: var(--ss-surface); border-radius: 8px; }\n" +
            "    .form-section h3 { margin: 0 0 1rem 0; font-size: 1rem; font-weight: 600; color: var(--ss-text); }\n" +
            "    .form-row { display: grid; grid-template-columns: repeat(auto-fit, minmax(150px, 1fr)); gap: 1rem; }\n" +
            "    .form-group { display: flex; flex-direction: column; gap: 0.25rem; }\n" +
            "    .form-group label { font-size: 0.75rem; font-weight: 500; color: var(--ss-text-secondary); }\n" +
            "    .form-group input, .form-group select, .form-group textarea { padding: 0.5rem; background: var(--ss-bg); border: 1px solid var(--ss-border); border-radius: 4px; color: var(--ss-text); font-size: 0.875rem; }\n" +
            "    .items-table { width: 100%; border-collapse: collapse; margin-bottom: 0.5rem; }\n" +
            "    .items-table th, .items-table td { padding: 0.5rem; text-align: left; border-bottom: 1px solid var(--ss-border); }\n" +
            "    .items-table input { width: 100%; }\n" +
            "    .items-table input[type=\"number\"] { width: 80px; }\n" +
            "    .order-total { display: flex; justify-content: flex-end; gap: 2rem; padding: 1rem 0; font-weight: 600; font-size: 1rem; }\n" +
            "    .btn-secondary { display: inline-flex; align-items: center; gap: 0.25rem; padding: 0.5rem 1rem; background: var(--ss-surface); border: 1px solid var(--ss-border); border-radius: 4px; color: var(--ss-text); cursor: pointer; }\n" +
            "    .btn-primary { padding: 0.5rem 1rem; background: var(--ss-accent); border: none; border-radius: 4px; color: white; cursor: pointer; }\n" +
            "    .btn-primary:disabled { opacity: 0.5; cursor: not-allowed; }\n" +
            "    .btn-icon.btn-danger { background: transparent; border: none; color: var(--ss-danger, #ef4444); cursor: pointer; padding: 0.25rem; }\n" +
            "</style>";

        /// <summary>
        /// Every OpenComponent, OpenElement and AddAttribute call carries a sequence number that
        /// Blazor's diff uses to match this render with the previous one. Each number must stay
        /// tied to its own call site, so new markup needs new numbers rather than a renumbering of
        /// existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The page title's child content is a fragment that writes the title text.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Order Management - Commerce Admin")));
            builder.CloseComponent();

            // Rendered with no parameters before the page body, on every render.
            builder.OpenComponent<RequireCommerceApi>(4);
            builder.CloseComponent();

            // The stack holds the header row and the orders card one above the other, with a 1rem
            // gap.
            builder.OpenComponent<RadzenStack>(6);
            builder.AddComponentParameter(7, "Gap", "1rem");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenRow>(9);
                stack.AddComponentParameter(10, "JustifyContent", JustifyContent.SpaceBetween);
                stack.AddComponentParameter(11, "AlignItems", AlignItems.Center);
                // A method group cast to RenderFragment. Blazor calls it with the child builder
                // whenever the row renders, so the header always reads the current statusFilter.
                stack.AddAttribute(12, "ChildContent", (RenderFragment)BuildHeaderRow);
                stack.CloseComponent();

                // The card's content switches between spinner and grid inside BuildOrdersCard, so
                // the card frame stays put while orders load.
                stack.OpenComponent<RadzenCard>(43);
                stack.AddAttribute(44, "ChildContent", (RenderFragment)BuildOrdersCard);
                stack.CloseComponent();
            }));
            builder.CloseComponent();

            // The dialog is built only while this flag is set, so closing it removes its whole
            // subtree, bound inputs included, from the DOM.
            if (_showCreateOrderDialog)
            {
                BuildCreateOrderDialog(builder);
            }

            // Comes after the dialog so the style block sits last in the page output on every
            // render.
            builder.AddMarkupContent(381, DialogStyles);
        }

        private void BuildHeaderRow(RenderTreeBuilder row)
        {
            // The first of two half-width columns in Radzen's twelve-column row. This one holds
            // the page heading; the second holds the Create Order button and the status filter.
            row.OpenComponent<RadzenColumn>(13);
            row.AddComponentParameter(14, "Size", 6);
            row.AddAttribute(15, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenText>(16);
                column.AddComponentParameter(17, "TextStyle", TextStyle.H3);
                column.AddAttribute(18, "ChildContent", (RenderFragment)(text => text.AddContent(19, "Order Management")));
                column.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(21);
            row.AddComponentParameter(22, "Size", 6);
            row.AddComponentParameter(23, "Style", "text-align: right;");
            row.AddAttribute(24, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenButton>(25);
                column.AddComponentParameter(26, "Text", "Create Order");
                column.AddComponentParameter(27, "Icon", "add");
                // Passing this as the receiver makes Blazor re-render the page after the handler,
                // which is how the dialog appears once OpenCreateOrderDialog sets its flag.
                column.AddComponentParameter(28, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreateOrderDialog));
                column.AddComponentParameter(29, "ButtonStyle", ButtonStyle.Success);
                column.AddComponentParameter(30, "Style", "margin-right: 1rem;");
                column.CloseComponent();
                // Puts a literal space between the button and the dropdown.
                column.AddMarkupContent(31, " ");

                // Value, ValueChanged and ValueExpression together form the same two-way binding
                // that @bind-Value would produce. ValueChanged writes the chosen option's Value
                // into statusFilter.
                column.OpenComponent<RadzenDropDown<string>>(32);
                column.AddComponentParameter(33, "Data", statusOptions);
                column.AddComponentParameter(34, "TextProperty", "Text");
                column.AddComponentParameter(35, "ValueProperty", "Value");
                column.AddComponentParameter(36, "Placeholder", "Filter by status");
                // OnStatusFilterChange ignores the event value and relies on statusFilter already
                // holding the new choice from ValueChanged.
                column.AddComponentParameter(37, "Change", EventCallback.Factory.Create<object>(this, OnStatusFilterChange));
                column.AddComponentParameter(38, "Style", "width: 200px;");
                column.AddComponentParameter(39, "Value", statusFilter);
                column.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<string>(this, value => statusFilter = value));
                // The expression points at statusFilter so the dropdown can identify the bound
                // field.
                column.AddComponentParameter(41, "ValueExpression", (Expression<Func<string?>>)(() => statusFilter));
                column.CloseComponent();
            }));
            row.CloseComponent();
        }

        private void BuildOrdersCard(RenderTreeBuilder card)
        {
            // While a load is in flight, the card shows only the indeterminate spinner and returns
            // early, so the grid is never built over stale or null data.
            if (loading)
            {
                card.OpenComponent<RadzenProgressBarCircular>(45);
                card.AddComponentParameter(46, "ShowValue", true);
                card.AddComponentParameter(47, "Mode", ProgressBarMode.Indeterminate);
                card.AddComponentParameter(48, "Size", ProgressBarCircularSize.Medium);
                // The template replaces the numeric value with fixed text beside the spinner.
                card.AddAttribute(49, "Template", (RenderFragment)(template => template.AddContent(50, "Loading orders...")));
                card.CloseComponent();
                return;
            }

            // The grid receives the whole list and does its own filtering, sorting and paging in
            // memory, fifteen rows per page. Only the status filter goes to the API.
            card.OpenComponent<RadzenDataGrid<Order>>(51);
            card.AddComponentParameter(52, "Data", orders);
            card.AddComponentParameter(53, "AllowFiltering", true);
            card.AddComponentParameter(54, "AllowPaging", true);
            card.AddComponentParameter(55, "AllowSorting", true);
            card.AddComponentParameter(56, "PageSize", 15);
            // Clicking anywhere on a row opens the order's detail page through ViewOrder.
            card.AddComponentParameter(57, "RowClick", EventCallback.Factory.Create<DataGridRowMouseEventArgs<Order>>(this, ViewOrder));
            card.AddComponentParameter(58, "Style", "cursor: pointer;");
            // Columns are supplied as a method group, just like the header row and the card
            // content.
            card.AddAttribute(59, "Columns", (RenderFragment)BuildOrderColumns);
            card.CloseComponent();
        }

        /// <summary>
        /// Each column names an Order property by string. Sorting and filtering work on that
        /// property even where a Template changes what the cell shows.
        /// </summary>
        private void BuildOrderColumns(RenderTreeBuilder columns)
        {
            columns.OpenComponent<RadzenDataGridColumn<Order>>(60);
            columns.AddComponentParameter(61, "Property", "OrderNumber");
            columns.AddComponentParameter(62, "Title", "Order #");
            columns.AddComponentParameter(63, "Width", "120px");
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<Order>>(65);
            columns.AddComponentParameter(66, "Property", "CustomerName");
            columns.AddComponentParameter(67, "Title", "Customer");
            columns.AddComponentParameter(68, "Width", "180px");
            // Shows the customer name, else the email, else "Guest". Sorting and filtering still
            // act on CustomerName alone, not on the text shown.
            columns.AddAttribute(69, "Template", (RenderFragment<Order>)(data => content =>
            {
                content.OpenElement(70, "span");
                content.AddContent(71, data.CustomerName ?? data.CustomerEmail ?? "Guest");
                content.CloseElement();
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<Order>>(73);
            columns.AddComponentParameter(74, "Property", "Total");
            columns.AddComponentParameter(75, "Title", "Total");
            columns.AddComponentParameter(76, "Width", "100px");
            columns.AddAttribute(77, "Template", (RenderFragment<Order>)(data => content =>
            {
                content.AddMarkupContent(78, "£");
                // "N2" uses the current culture, so under en-GB a Total of 1234.5 shows as
                // "£1,234.50". The pound sign is prefixed whatever the culture, and sorting uses
                // the numeric Total.
                content.AddContent(79, data.Total.ToString("N2"));
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<Order>>(81);
            columns.AddComponentParameter(82, "Property", "Status");
            columns.AddComponentParameter(83, "Title", "Status");
            columns.AddComponentParameter(84, "Width", "120px");
            columns.AddAttribute(85, "Template", (RenderFragment<Order>)(data => content =>
            {
                content.OpenComponent<RadzenBadge>(86);
                // The badge colour comes from the status matched case-insensitively, while the
                // badge text shows the status exactly as stored.
                content.AddComponentParameter(87, "BadgeStyle", GetStatusBadgeStyle(data.Status));
                content.AddComponentParameter(88, "Text", data.Status);
                content.CloseComponent();
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<Order>>(90);
            columns.AddComponentParameter(91, "Property", "PaymentStatus");
            columns.AddComponentParameter(92, "Title", "Payment");
            columns.AddComponentParameter(93, "Width", "120px");
            columns.AddAttribute(94, "Template", (RenderFragment<Order>)(data => content =>
            {
                content.OpenComponent<RadzenBadge>(95);
                // Same pattern as the status badge, but with the payment colour mapping.
                content.AddComponentParameter(96, "BadgeStyle", GetPaymentBadgeStyle(data.PaymentStatus));
                content.AddComponentParameter(97, "Text", data.PaymentStatus);
                content.CloseComponent();
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<Order>>(99);
            columns.AddComponentParameter(100, "Property", "CreatedAt");
            columns.AddComponentParameter(101, "Title", "Date");
            columns.AddComponentParameter(102, "Width", "140px");
            // CreatedAt renders as month/day/year followed by hours:minutes on a 24-hour clock.
            columns.AddComponentParameter(103, "FormatString", "{0:MM/dd/yyyy HH:mm}");
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<Order>>(105);
            columns.AddComponentParameter(106, "Title", "Actions");
            columns.AddComponentParameter(107, "Width", "100px");
            // This column has no Property, so sorting and filtering are switched off for it.
            columns.AddComponentParameter(108, "Sortable", false);
            columns.AddComponentParameter(109, "Filterable", false);
            columns.AddAttribute(110, "Template", (RenderFragment<Order>)(data => content =>
            {
                content.OpenComponent<RadzenButton>(111);
                content.AddComponentParameter(112, "Icon", "visibility");
                content.AddComponentParameter(113, "ButtonStyle", ButtonStyle.Info);
                content.AddComponentParameter(114, "Size", ButtonSize.Small);
                // Navigates to the same detail URL as ViewOrder, using the Id of the row this
                // template was rendered for.
                content.AddComponentParameter(115, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo($"/commerce/admin/orders/{data.Id}")));
                content.CloseComponent();
            }));
            columns.CloseComponent();
        }

        /// <summary>
        /// Builds a hand-rolled modal: an overlay, then a dialog with header, body and footer. The
        /// body holds five form sections bound to _newOrder, _newOrderItems and _shippingAddress.
        /// Each input's onchange writes its model and then triggers a re-render, so the totals and
        /// the Create Order button's state follow the latest values.
        /// </summary>
        private void BuildCreateOrderDialog(RenderTreeBuilder builder)
        {
            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "dialog-overlay");
            // A click on the overlay closes the dialog. Whatever was typed stays in the models
            // until the next open resets them.
            builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCreateOrderDialog));

            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "dialog dialog-lg");
            // Stops clicks inside the dialog from bubbling up to the overlay, which would
            // otherwise close the dialog on every click in the form.
            builder.AddEventStopPropagationAttribute(121, "onclick", true);

            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "dialog-header");
            builder.AddMarkupContent(124, "<h2>Create Manual Order</h2>");
            // The × button closes the dialog the same way as the overlay and Cancel.
            builder.OpenElement(125, "button");
            builder.AddAttribute(126, "class", "dialog-close");
            builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCreateOrderDialog));
            builder.AddContent(128, "×");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "class", "dialog-body");
            // While an order is being created, a spinner replaces the form. With the inputs gone,
            // nothing can change the models mid-submit. The footer still renders.
            if (_isCreatingOrder)
            {
                builder.AddMarkupContent(132, "<div class=\"loading-state\"><div class=\"spinner\"></div><p>Creating order...</p></div>");
            }
            else
            {
                builder.OpenElement(133, "div");
                builder.AddAttribute(134, "class", "create-order-form");

                // Customer Information
                builder.OpenElement(135, "div");
                builder.AddAttribute(136, "class", "form-section");
                builder.AddMarkupContent(137, "<h3>Customer Information</h3>");
                builder.OpenElement(138, "div");
                builder.AddAttribute(139, "class", "form-row");

                builder.OpenElement(140, "div");
                builder.AddAttribute(141, "class", "form-group");
                builder.AddMarkupContent(142, "<label>Email *</label>");
                builder.OpenElement(143, "input");
                builder.AddAttribute(144, "type", "email");
                builder.AddAttribute(145, "placeholder", "customer@example.com");
                // Each input uses the expanded form of @bind: value carries the formatted model
                // value, and the onchange binder writes the browser's string back through the
                // lambda. Because it binds on change, the model updates when the field loses focus
                // rather than on each keystroke.
                builder.AddAttribute(146, "value", BindConverter.FormatValue(_newOrder.CustomerEmail));
                builder.AddAttribute(147, "onchange", EventCallback.Factory.CreateBinder(this, value => _newOrder.CustomerEmail = value, _newOrder.CustomerEmail));
                // Tells the renderer that onchange updates the element's value, so its diff keeps
                // in step with what the browser now shows instead of treating the field as
                // unchanged.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(149, "div");
                builder.AddAttribute(150, "class", "form-group");
                builder.AddMarkupContent(151, "<label>Customer Name</label>");
                builder.OpenElement(152, "input");
                builder.AddAttribute(153, "type", "text");
                builder.AddAttribute(154, "placeholder", "John Doe");
                builder.AddAttribute(155, "value", BindConverter.FormatValue(_newOrder.CustomerName));
                builder.AddAttribute(156, "onchange", EventCallback.Factory.CreateBinder(this, value => _newOrder.CustomerName = value, _newOrder.CustomerName));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                // Order Items
                builder.OpenElement(158, "div");
                builder.AddAttribute(159, "class", "form-section");
                builder.AddMarkupContent(160, "<h3>Order Items</h3>");
                // The table and its header appear only once an item exists. With no items, only
                // the Add Item button shows.
                if (_newOrderItems.Any())
                {
                    builder.OpenElement(161, "table");
                    builder.AddAttribute(162, "class", "items-table");
                    builder.AddMarkupContent(163, "<thead><tr><th>Product</th><th>SKU</th><th>Qty</th><th>Unit Price</th><th>Total</th><th></th></tr></thead>");
                    builder.OpenElement(164, "tbody");
                    // Every row reuses the same sequence numbers, as loops must. Each lambda below
                    // captures that iteration's item, so edits and removal act on the right row.
                    foreach (var item in _newOrderItems)
                    {
                        builder.OpenElement(165, "tr");

                        builder.OpenElement(166, "td");
                        builder.OpenElement(167, "input");
                        builder.AddAttribute(168, "type", "text");
                        builder.AddAttribute(169, "value", BindConverter.FormatValue(item.ProductName));
                        builder.AddAttribute(170, "onchange", EventCallback.Factory.CreateBinder(this, value => item.ProductName = value, item.ProductName));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(172, "td");
                        builder.OpenElement(173, "input");
                        builder.AddAttribute(174, "type", "text");
                        builder.AddAttribute(175, "value", BindConverter.FormatValue(item.ProductSku));
                        builder.AddAttribute(176, "onchange", EventCallback.Factory.CreateBinder(this, value => item.ProductSku = value, item.ProductSku));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(178, "td");
                        builder.OpenElement(179, "input");
                        builder.AddAttribute(180, "type", "number");
                        // The min attribute only constrains the browser's spinner and validation.
                        // CanCreateOrder separately requires at least one named row with a
                        // quantity above zero.
                        builder.AddAttribute(181, "min", "1");
                        // Number inputs send values with a dot as the decimal separator, so
                        // quantity and price parse and format with the invariant culture rather
                        // than the page's culture.
                        builder.AddAttribute(182, "value", BindConverter.FormatValue(item.Quantity, CultureInfo.InvariantCulture));
                        builder.AddAttribute(183, "onchange", EventCallback.Factory.CreateBinder(this, value => item.Quantity = value, item.Quantity, CultureInfo.InvariantCulture));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(185, "td");
                        builder.OpenElement(186, "input");
                        builder.AddAttribute(187, "type", "number");
                        builder.AddAttribute(188, "min", "0");
                        builder.AddAttribute(189, "step", "0.01");
                        builder.AddAttribute(190, "value", BindConverter.FormatValue(item.UnitPrice, CultureInfo.InvariantCulture));
                        builder.AddAttribute(191, "onchange", EventCallback.Factory.CreateBinder(this, value => item.UnitPrice = value, item.UnitPrice, CultureInfo.InvariantCulture));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(193, "td");
                        builder.AddMarkupContent(194, "£");
                        // Recomputed on each render from the bound values, e.g. a quantity of 3 at
                        // 2.50 shows £7.50.
                        builder.AddContent(195, (item.Quantity * item.UnitPrice).ToString("N2"));
                        builder.CloseElement();

                        builder.OpenElement(197, "td");
                        builder.OpenElement(198, "button");
                        builder.AddAttribute(199, "class", "btn-icon btn-danger");
                        // Removal works by reference, so two rows holding identical values remain
                        // distinct.
                        builder.AddAttribute(200, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveOrderItem(item)));
                        builder.AddMarkupContent(201, "<span class=\"material-icons\">delete</span>");
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.OpenElement(202, "button");
                builder.AddAttribute(203, "class", "btn-secondary");
                // Adds a blank row with quantity 1 and price 0. The row stays out of the submitted
                // order until it has a product name.
                builder.AddAttribute(204, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddOrderItem));
                builder.AddMarkupContent(205, "<span class=\"material-icons\">add</span> Add Item");
                builder.CloseElement();
                builder.CloseElement();

                // Shipping Address
                builder.OpenElement(207, "div");
                builder.AddAttribute(208, "class", "form-section");
                builder.AddMarkupContent(209, "<h3>Shipping Address</h3>");

                builder.OpenElement(210, "div");
                builder.AddAttribute(211, "class", "form-row");

                // The first and last name inputs share one form row. Address lines follow on their
                // own, then city, postal code and country share a row.
                builder.OpenElement(212, "div");
                builder.AddAttribute(213, "class", "form-group");
                builder.AddMarkupContent(214, "<label>First Name *</label>");
                builder.OpenElement(215, "input");
                builder.AddAttribute(216, "type", "text");
                builder.AddAttribute(217, "value", BindConverter.FormatValue(_shippingAddress.FirstName));
                builder.AddAttribute(218, "onchange", EventCallback.Factory.CreateBinder(this, value => _shippingAddress.FirstName = value, _shippingAddress.FirstName));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(220, "div");
                builder.AddAttribute(221, "class", "form-group");
                builder.AddMarkupContent(222, "<label>Last Name *</label>");
                builder.OpenElement(223, "input");
                builder.AddAttribute(224, "type", "text");
                builder.AddAttribute(225, "value", BindConverter.FormatValue(_shippingAddress.LastName));
                builder.AddAttribute(226, "onchange", EventCallback.Factory.CreateBinder(this, value => _shippingAddress.LastName = value, _shippingAddress.LastName));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(228, "div");
                builder.AddAttribute(229, "class", "form-group");
                builder.AddMarkupContent(230, "<label>Address Line 1 *</label>");
                builder.OpenElement(231, "input");
                builder.AddAttribute(232, "type", "text");
                builder.AddAttribute(233, "value", BindConverter.FormatValue(_shippingAddress.AddressLine1));
                builder.AddAttribute(234, "onchange", EventCallback.Factory.CreateBinder(this, value => _shippingAddress.AddressLine1 = value, _shippingAddress.AddressLine1));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(236, "div");
                builder.AddAttribute(237, "class", "form-group");
                builder.AddMarkupContent(238, "<label>Address Line 2</label>");
                builder.OpenElement(239, "input");
                builder.AddAttribute(240, "type", "text");
                builder.AddAttribute(241, "value", BindConverter.FormatValue(_shippingAddress.AddressLine2));
                builder.AddAttribute(242, "onchange", EventCallback.Factory.CreateBinder(this, value => _shippingAddress.AddressLine2 = value, _shippingAddress.AddressLine2));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(244, "div");
                builder.AddAttribute(245, "class", "form-row");

                builder.OpenElement(246, "div");
                builder.AddAttribute(247, "class", "form-group");
                builder.AddMarkupContent(248, "<label>City *</label>");
                builder.OpenElement(249, "input");
                builder.AddAttribute(250, "type", "text");
                builder.AddAttribute(251, "value", BindConverter.FormatValue(_shippingAddress.City));
                builder.AddAttribute(252, "onchange", EventCallback.Factory.CreateBinder(this, value => _shippingAddress.City = value, _shippingAddress.City));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(254, "div");
                builder.AddAttribute(255, "class", "form-group");
                builder.AddMarkupContent(256, "<label>Postal Code *</label>");
                builder.OpenElement(257, "input");
                builder.AddAttribute(258, "type", "text");
                builder.AddAttribute(259, "value", BindConverter.FormatValue(_shippingAddress.PostalCode));
                builder.AddAttribute(260, "onchange", EventCallback.Factory.CreateBinder(this, value => _shippingAddress.PostalCode = value, _shippingAddress.PostalCode));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(262, "div");
                builder.AddAttribute(263, "class", "form-group");
                builder.AddMarkupContent(264, "<label>Country *</label>");
                builder.OpenElement(265, "input");
                builder.AddAttribute(266, "type", "text");
                builder.AddAttribute(267, "value", BindConverter.FormatValue(_shippingAddress.Country));
                builder.AddAttribute(268, "onchange", EventCallback.Factory.CreateBinder(this, value => _shippingAddress.Country = value, _shippingAddress.Country));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                // Order Summary
                builder.OpenElement(270, "div");
                builder.AddAttribute(271, "class", "form-section");
                builder.AddMarkupContent(272, "<h3>Order Summary</h3>");

                builder.OpenElement(273, "div");
                builder.AddAttribute(274, "class", "form-row");

                builder.OpenElement(275, "div");
                builder.AddAttribute(276, "class", "form-group");
                builder.AddMarkupContent(277, "<label>Shipping Cost</label>");
                builder.OpenElement(278, "input");
                builder.AddAttribute(279, "type", "number");
                builder.AddAttribute(280, "min", "0");
                builder.AddAttribute(281, "step", "0.01");
                builder.AddAttribute(282, "value", BindConverter.FormatValue(_newOrder.ShippingCost, CultureInfo.InvariantCulture));
                // Shipping, tax and discount feed CalculateTotal directly, so a change here
                // updates the Total after the next render.
                builder.AddAttribute(283, "onchange", EventCallback.Factory.CreateBinder(this, value => _newOrder.ShippingCost = value, _newOrder.ShippingCost, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(285, "div");
                builder.AddAttribute(286, "class", "form-group");
                builder.AddMarkupContent(287, "<label>Tax Amount</label>");
                builder.OpenElement(288, "input");
                builder.AddAttribute(289, "type", "number");
                builder.AddAttribute(290, "min", "0");
                builder.AddAttribute(291, "step", "0.01");
                builder.AddAttribute(292, "value", BindConverter.FormatValue(_newOrder.TaxAmount, CultureInfo.InvariantCulture));
                builder.AddAttribute(293, "onchange", EventCallback.Factory.CreateBinder(this, value => _newOrder.TaxAmount = value, _newOrder.TaxAmount, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(295, "div");
                builder.AddAttribute(296, "class", "form-group");
                builder.AddMarkupContent(297, "<label>Discount Amount</label>");
                builder.OpenElement(298, "input");
                builder.AddAttribute(299, "type", "number");
                builder.AddAttribute(300, "min", "0");
                builder.AddAttribute(301, "step", "0.01");
                builder.AddAttribute(302, "value", BindConverter.FormatValue(_newOrder.DiscountAmount, CultureInfo.InvariantCulture));
                builder.AddAttribute(303, "onchange", EventCallback.Factory.CreateBinder(this, value => _newOrder.DiscountAmount = value, _newOrder.DiscountAmount, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(305, "div");
                builder.AddAttribute(306, "class", "order-total");
                builder.OpenElement(307, "span");
                builder.AddMarkupContent(308, "Subtotal: £");
                // Both summary figures are recomputed on each render from the models, so they
                // reflect the last committed onchange.
                builder.AddContent(309, CalculateSubtotal().ToString("N2"));
                builder.CloseElement();
                builder.OpenElement(311, "span");
                builder.AddMarkupContent(312, "Total: £");
                builder.AddContent(313, CalculateTotal().ToString("N2"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                // Payment
                builder.OpenElement(315, "div");
                builder.AddAttribute(316, "class", "form-section");
                builder.AddMarkupContent(317, "<h3>Payment</h3>");

                builder.OpenElement(318, "div");
                builder.AddAttribute(319, "class", "form-row");

                builder.OpenElement(320, "div");
                builder.AddAttribute(321, "class", "form-group");
                builder.AddMarkupContent(322, "<label>Payment Status</label>");
                builder.OpenElement(323, "select");
                // The select shows the option whose value equals _newOrder.PaymentStatus.
                // OpenCreateOrderDialog sets that to "pending", which is one of the options listed
                // below.
                builder.AddAttribute(324, "value", BindConverter.FormatValue(_newOrder.PaymentStatus));
                builder.AddAttribute(325, "onchange", EventCallback.Factory.CreateBinder(this, value => _newOrder.PaymentStatus = value, _newOrder.PaymentStatus));
                builder.SetUpdatesAttributeName("value");
                builder.OpenElement(326, "option");
                builder.AddAttribute(327, "value", "pending");
                builder.AddContent(328, "Pending");
                builder.CloseElement();
                builder.OpenElement(330, "option");
                builder.AddAttribute(331, "value", "paid");
                builder.AddContent(332, "Paid");
                builder.CloseElement();
                builder.OpenElement(334, "option");
                builder.AddAttribute(335, "value", "failed");
                builder.AddContent(336, "Failed");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(338, "div");
                builder.AddAttribute(339, "class", "form-group");
                builder.AddMarkupContent(340, "<label>Payment Method</label>");
                builder.OpenElement(341, "select");
                builder.AddAttribute(342, "value", BindConverter.FormatValue(_newOrder.PaymentMethod));
                // Works like the status select. OpenCreateOrderDialog sets the preset value
                // "manual", which matches the first option.
                builder.AddAttribute(343, "onchange", EventCallback.Factory.CreateBinder(this, value => _newOrder.PaymentMethod = value, _newOrder.PaymentMethod));
                builder.SetUpdatesAttributeName("value");
                builder.OpenElement(344, "option");
                builder.AddAttribute(345, "value", "manual");
                builder.AddContent(346, "Manual / Cash");
                builder.CloseElement();
                builder.OpenElement(348, "option");
                builder.AddAttribute(349, "value", "bank_transfer");
                builder.AddContent(350, "Bank Transfer");
                builder.CloseElement();
                builder.OpenElement(352, "option");
                builder.AddAttribute(353, "value", "card");
                builder.AddContent(354, "Card Payment");
                builder.CloseElement();
                builder.OpenElement(356, "option");
                builder.AddAttribute(357, "value", "invoice");
                builder.AddContent(358, "Invoice");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(360, "div");
                builder.AddAttribute(361, "class", "form-group");
                builder.AddMarkupContent(362, "<label>Internal Notes</label>");
                builder.OpenElement(363, "textarea");
                builder.AddAttribute(364, "rows", "2");
                builder.AddAttribute(365, "placeholder", "Notes visible to staff only...");
                // The textarea binds on change like the inputs. Notes may be left empty and pass
                // through to the order as null.
                builder.AddAttribute(366, "value", BindConverter.FormatValue(_newOrder.Notes));
                builder.AddAttribute(367, "onchange", EventCallback.Factory.CreateBinder(this, value => _newOrder.Notes = value, _newOrder.Notes));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(369, "div");
            builder.AddAttribute(370, "class", "dialog-footer");
            builder.OpenElement(371, "button");
            builder.AddAttribute(372, "class", "btn-secondary");
            // Cancel only hides the dialog, and the form values stay until the next open.
            builder.AddAttribute(373, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCreateOrderDialog));
            builder.AddContent(374, "Cancel");
            builder.CloseElement();
            builder.OpenElement(376, "button");
            builder.AddAttribute(377, "class", "btn-primary");
            // Blazor awaits the async handler, re-rendering once when it first yields and again
            // when it finishes. The page then shows either the refreshed list or the dialog still
            // open after a failure.
            builder.AddAttribute(378, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateManualOrder));
            // The button stays disabled until CanCreateOrder passes, and while an order is being
            // created. It is re-evaluated on every render, which happens after each onchange.
            builder.AddAttribute(379, "disabled", _isCreatingOrder || !CanCreateOrder());
            builder.AddContent(380, "Create Order");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // Lower-cases the query value, so "?status=Shipped" becomes "shipped", matching both
            // the dropdown values and the filter sent to the API. An empty or missing value means
            // all orders.
            statusFilter = string.IsNullOrEmpty(StatusQuery) ? null : StatusQuery.ToLowerInvariant();
            await LoadOrders();
        }

        /// <summary>
        /// Sets loading, then fetches either all orders or only those matching statusFilter. It
        /// clears loading in finally whatever happens. A failure shows an error notification and
        /// leaves an empty list so the grid still renders.
        /// </summary>
        private async Task LoadOrders()
        {
            // When called from an event handler, Blazor renders once as soon as this method first
            // awaits, so the spinner shows during the fetch.
            loading = true;
            try
            {
                if (string.IsNullOrEmpty(statusFilter))
                {
                    orders = await ApiClient.GetOrdersAsync();
                }
                else
                {
                    orders = await ApiClient.GetOrdersByStatusAsync(statusFilter);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message reaches the user. The empty list below replaces any
                // orders shown before.
                NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to load orders: {ex.Message}");
                orders = new List<Order>();
            }
            finally
            {
                loading = false;
            }
        }

        /// <summary>
        /// Ignores the dropdown's event value; LoadOrders reads statusFilter, which the
        /// ValueChanged binding has already set.
        /// </summary>
        private async Task OnStatusFilterChange()
        {
            await LoadOrders();
        }

        private void ViewOrder(DataGridRowMouseEventArgs<Order> args)
        {
            // Uses the clicked row's Order to build the detail URL.
            Navigation.NavigateTo($"/commerce/admin/orders/{args.Data.Id}");
        }

        /// <summary>
        /// Matches case-insensitively through ToLower: "Shipped" becomes "shipped" and maps to
        /// Primary. Any status outside the five listed gets Secondary.
        /// </summary>
        private static BadgeStyle GetStatusBadgeStyle(string status) => status.ToLower() switch
        {
            "pending" => BadgeStyle.Warning,
            "processing" => BadgeStyle.Info,
            "shipped" => BadgeStyle.Primary,
            "delivered" => BadgeStyle.Success,
            "cancelled" => BadgeStyle.Danger,
            _ => BadgeStyle.Secondary
        };

        /// <summary>
        /// Same scheme for payment. "refunded" has a colour although the create form never offers
        /// it, and unlisted values get Secondary.
        /// </summary>
        private static BadgeStyle GetPaymentBadgeStyle(string status) => status.ToLower() switch
        {
            "pending" => BadgeStyle.Warning,
            "paid" => BadgeStyle.Success,
            "failed" => BadgeStyle.Danger,
            "refunded" => BadgeStyle.Info,
            _ => BadgeStyle.Secondary
        };

        // Create Order Methods
        private void OpenCreateOrderDialog()
        {
            // Starts a fresh order with pending payment, the manual method and "United Kingdom"
            // preset as the country, then shows the dialog. Items start empty.
            _newOrder = new CreateOrderModel { PaymentStatus = "pending", PaymentMethod = "manual" };
            _newOrderItems = new List<CreateOrderItemModel>();
            _shippingAddress = new AddressModel { Country = "United Kingdom" };
            _showCreateOrderDialog = true;
        }

        private void CloseCreateOrderDialog()
        {
            // Only hides the dialog. The models keep their values until the next open replaces
            // them.
            _showCreateOrderDialog = false;
        }

        private void AddOrderItem()
        {
            // The defaults set here are the same as the model's own defaults.
            _newOrderItems.Add(new CreateOrderItemModel { Quantity = 1, UnitPrice = 0 });
        }

        private void RemoveOrderItem(CreateOrderItemModel item)
        {
            // Removes only the first reference match; each row is a separate instance.
            _newOrderItems.Remove(item);
        }

        private decimal CalculateSubtotal()
        {
            // Sums quantity times unit price over every row, named or not. For example, 2 × 10.00
            // plus 1 × 5.50 gives 25.50, and with no rows the sum is 0.
            return _newOrderItems.Sum(i => i.Quantity * i.UnitPrice);
        }

        private decimal CalculateTotal()
        {
            // Adds shipping and tax and subtracts the discount, with no rounding or lower bound.
            // Continuing the subtotal example, 25.50 + 4.00 + 5.10 − 2.00 = 32.60.
            return CalculateSubtotal() + _newOrder.ShippingCost + _newOrder.TaxAmount - _newOrder.DiscountAmount;
        }

        private bool CanCreateOrder()
        {
            return !string.IsNullOrWhiteSpace(_newOrder.CustomerEmail) &&
                   _newOrderItems.Any(i => !string.IsNullOrWhiteSpace(i.ProductName) && i.Quantity > 0) &&
                   !string.IsNullOrWhiteSpace(_shippingAddress.FirstName) &&
                   !string.IsNullOrWhiteSpace(_shippingAddress.LastName) &&
                   !string.IsNullOrWhiteSpace(_shippingAddress.AddressLine1) &&
                   !string.IsNullOrWhiteSpace(_shippingAddress.City) &&
                   !string.IsNullOrWhiteSpace(_shippingAddress.PostalCode);
        }

        /// <summary>
        /// Builds an Order from the three form models and posts it through CreateOrderAsync. On a
        /// non-null result it announces the order number, closes the dialog and reloads the list. A
        /// null result or an exception leaves the dialog open with the typed values intact and
        /// shows an error notification.
        /// </summary>
        private async Task CreateManualOrder()
        {
            // A click that reached the server before the disabled button did creates nothing.
            if (_isCreatingOrder) return;
            // Set before the first await, so the render triggered while the request is pending
            // already shows the spinner and the disabled button.
            _isCreatingOrder = true;
            try
            {
                // The form's TaxAmount maps to Order.Tax. Since this method does not re-run
                // CanCreateOrder, null address fields become empty strings and a null country
                // becomes "GB". Items keep every row that has a product name, whatever its
                // quantity, and each TotalPrice is computed here as quantity times unit price.
                var order = new Order
                {
                    CustomerEmail = _newOrder.CustomerEmail,
                    CustomerName = _newOrder.CustomerName,
                    ShippingCost = _newOrder.ShippingCost,
                    Tax = _newOrder.TaxAmount,
                    DiscountAmount = _newOrder.DiscountAmount,
                    PaymentStatus = _newOrder.PaymentStatus,
                    PaymentMethod = _newOrder.PaymentMethod,
                    Notes = _newOrder.Notes,
                    ShippingAddress = new Address
                    {
                        FirstName = _shippingAddress.FirstName ?? "",
                        LastName = _shippingAddress.LastName ?? "",
                        AddressLine1 = _shippingAddress.AddressLine1 ?? "",
                        AddressLine2 = _shippingAddress.AddressLine2,
                        City = _shippingAddress.City ?? "",
                        PostalCode = _shippingAddress.PostalCode ?? "",
                        Country = _shippingAddress.Country ?? "GB"
                    },
                    Items = _newOrderItems
                        .Where(i => !string.IsNullOrWhiteSpace(i.ProductName))
                        .Select(i => new OrderItem
                        {
                            ProductName = i.ProductName ?? "",
                            ProductSku = i.ProductSku ?? "",
                            Quantity = i.Quantity,
                            UnitPrice = i.UnitPrice,
                            TotalPrice = i.Quantity * i.UnitPrice
                        })
                        .ToList()
                };

                var result = await ApiClient.CreateOrderAsync(order);

                // A null result counts as failure, with no exception involved.
                if (result != null)
                {
                    // The order number shown comes from the API's returned Order, not from
                    // anything built here.
                    NotificationService.Notify(NotificationSeverity.Success, "Order Created", $"Order #{result.OrderNumber} created successfully");
                    _showCreateOrderDialog = false;
                    // The reload runs while _isCreatingOrder is still true. The dialog is already
                    // hidden by then, so only the grid's spinner shows.
                    await LoadOrders();
                }
                else
                {
                    NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to create order");
                }
            }
            catch (Exception ex)
            {
                // The exception message is shown as it is. The form keeps its values so the user
                // can retry.
                NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to create order: {ex.Message}");
            }
            finally
            {
                // Cleared in finally so the form and button come back after a failure as well as
                // after a success.
                _isCreatingOrder = false;
            }
        }

        /// <summary>
        /// Holds the dialog's customer, summary and payment fields. Money fields are decimal, so
        /// the totals add without binary floating-point rounding.
        /// </summary>
        private class CreateOrderModel
        {
            public string? CustomerEmail { get; set; }
            public string? CustomerName { get; set; }
            public decimal ShippingCost { get; set; }
            public decimal TaxAmount { get; set; }
            public decimal DiscountAmount { get; set; }
            public string? Notes { get; set; }
            /// <summary>
            /// These defaults match the first option of each select, so both selects hold a valid
            /// choice even before OpenCreateOrderDialog sets them.
            /// </summary>
            public string PaymentStatus { get; set; } = "pending";
            public string PaymentMethod { get; set; } = "manual";
        }

        /// <summary>
        /// Holds one editable item row. The quantity defaults to 1 and the unit price to 0 until
        /// edited.
        /// </summary>
        private class CreateOrderItemModel
        {
            public string? ProductName { get; set; }
            public string? ProductSku { get; set; }
            public decimal UnitPrice { get; set; }
            public int Quantity { get; set; } = 1;
        }

        /// <summary>
        /// Holds the shipping address as typed. Every field is nullable because the inputs start
        /// empty, and only Country is preset when the dialog opens.
        /// </summary>
        private class AddressModel
        {
            public string? FirstName { get; set; }
            public string? LastName { get; set; }
            public string? AddressLine1 { get; set; }
            public string? AddressLine2 { get; set; }
            public string? City { get; set; }
            public string? PostalCode { get; set; }
            public string? Country { get; set; }
        }
    }
}
