/*
 * Renders a store admin dashboard from hand-written render-tree code and fills it from JSON
 * endpoints on a local API. OnInitializedAsync and the header's refresh button both run
 * LoadDataAsync. LoadDataAsync replaces the stats, recent orders, low-stock and unmatched-payment
 * fields, then clears the loading flag. While that flag is set, only the header and a spinner
 * render. Afterwards the summary cards and panels are drawn from those fields, each panel capping
 * its rows and falling back to an empty-state message. A failed request empties only its own
 * section and raises a Radzen error notification.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using MelnoLia.Commerce.Admin.Components;
using System.Net.Http.Json;
using Radzen;

namespace MelnoLia.Commerce.Admin.Pages;

/// <summary>
/// Comma-separated roles are alternatives, so a user in any one of the three roles may open the
/// page, and both routes below lead to this same component.
/// </summary>
[Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
[Route("/commerce/admin")]
[Route("/commerce/admin/dashboard")]
public class AdminDashboard : ComponentBase
{
    /// <summary>
    /// Both services are set by dependency injection before OnInitializedAsync runs; the default!
    /// initialisers only silence nullable warnings.
    /// </summary>
    [Inject] private IHttpClientFactory HttpClientFactory { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    
    /// <summary>
    /// Rendering state shared by the render helpers and LoadDataAsync. Each field starts as an
    /// empty object rather than null, so the first render and any failed load can be drawn without
    /// null checks.
    /// </summary>
    private DashboardStats _stats = new();
    private List<RecentOrder> _recentOrders = new();
    private List<LowStockItem> _lowStockItems = new();
    private List<UnmatchedPayment> _unmatchedPayments = new();
    /// <summary>
    /// Starts true so the first render, which happens while OnInitializedAsync is still awaiting,
    /// shows the spinner instead of zeroed cards and empty panels.
    /// </summary>
    private bool _isLoading = true;

    /// <summary>
    /// Sequence numbers are fixed per source position, as the diffing renderer requires. Each
    /// helper is wrapped in OpenRegion so it gets its own numbering space and can start again at 0
    /// without clashing with the numbers used here.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Dashboard - Commerce Admin")));
        builder.CloseComponent();

        // Rendered before the dashboard content in both the loading and loaded states; no
        // parameters are passed to it here.
        builder.OpenComponent<RequireCommerceApi>(3);
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "dashboard");

        builder.OpenRegion(6);
        RenderHeader(builder);
        builder.CloseRegion();

        // While loading, the summary and content grid are left out entirely, so during a refresh
        // the old figures disappear rather than sitting beside the spinner.
        if (_isLoading)
        {
            builder.AddMarkupContent(7, "<div class=\"loading-state\"><div class=\"spinner\"></div>\r\n            <p>Loading dashboard...</p></div>");
        }
        else
        {
            builder.OpenRegion(8);
            RenderSummary(builder);
            builder.CloseRegion();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "content-grid");

            builder.OpenRegion(11);
            RenderRecentOrders(builder);
            builder.CloseRegion();

            // Quick actions carry no data, so they go in as a single markup frame; placing them
            // between the orders panel and the low stock panel decides which grid cells each panel
            // occupies.
            builder.AddMarkupContent(12, QuickActionsMarkup);

            builder.OpenRegion(13);
            RenderLowStock(builder);
            builder.CloseRegion();

            builder.OpenRegion(14);
            RenderUnmatchedPayments(builder);
            builder.CloseRegion();

            builder.CloseElement();
        }

        builder.CloseElement();

        // The style block is emitted after the dashboard div on every render, including the
        // loading one, so the header and spinner are styled before any data arrives.
        builder.AddMarkupContent(15, DashboardStyles);
    }

    /// <summary>
    /// The header renders in both loading and loaded states, so the refresh button is always
    /// reachable.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dashboard-header");
        builder.AddMarkupContent(2, "<div><h1>Commerce Dashboard</h1>\r\n            <p class=\"subtitle\">Overview of your store's performance</p></div>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "header-actions");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "last-updated");
        builder.AddContent(7, "Last updated: ");
        // The clock is read on each render, so this shows the local time of the latest render
        // where the component runs, not necessarily the moment the data was fetched.
        builder.AddContent(8, DateTime.Now.ToString("HH:mm"));
        builder.CloseElement();
        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "class", "btn-refresh");
        // Created with this component as receiver, so Blazor re-renders the page when
        // RefreshData's task completes and the new data appears without a further StateHasChanged
        // call.
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshData));
        builder.AddMarkupContent(12, "<span class=\"material-icons\">refresh</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Three cards go through RenderTrendCard, each in its own region because the helper always
    /// numbers from 0. The pending card has no trend and is built inline with a link to the pending
    /// orders list.
    /// </summary>
    private void RenderSummary(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "summary-grid");

        builder.OpenRegion(2);
        RenderTrendCard(builder, "card-orders", "shopping_cart", _stats.TodayOrders, "Orders Today", _stats.OrdersTrend);
        builder.CloseRegion();

        builder.OpenRegion(3);
        // Revenue uses the current culture's currency format with no decimals, unlike the order
        // and payment panels, which prefix a fixed pound sign; under en-GB a revenue of 1234.4
        // shows as £1,234.
        RenderTrendCard(builder, "card-revenue", "payments", _stats.TodayRevenue.ToString("C0"), "Revenue Today", _stats.RevenueTrend);
        builder.CloseRegion();

        builder.OpenRegion(4);
        RenderTrendCard(builder, "card-customers", "people", _stats.NewCustomers, "New Customers", _stats.CustomersTrend);
        builder.CloseRegion();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "summary-card card-pending");
        builder.AddMarkupContent(7, "<div class=\"card-icon\"><span class=\"material-icons\">pending_actions</span></div>");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "card-content");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "card-value");
        builder.AddContent(12, _stats.PendingOrders);
        builder.CloseElement();
        builder.AddMarkupContent(13, "<span class=\"card-label\">Pending Orders</span>");
        builder.CloseElement();
        builder.AddMarkupContent(14, "<a href=\"/commerce/admin/orders?status=pending\" class=\"card-link\">View all</a>");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// value is typed as object so integer counts and the preformatted revenue string share one
    /// helper; icon and label are joined into raw markup, and every caller here passes fixed
    /// strings. A trend of zero or more counts as up: -12 gives the trending_down icon, class
    /// trend-down and the text 12%, while 0 gives trending_up and 0%.
    /// </summary>
    private static void RenderTrendCard(RenderTreeBuilder builder, string cardClass, string icon, object value, string label, int trend)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "summary-card " + cardClass);
        builder.AddMarkupContent(2, "<div class=\"card-icon\"><span class=\"material-icons\">" + icon + "</span></div>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card-content");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "card-value");
        builder.AddContent(7, value);
        builder.CloseElement();
        builder.AddMarkupContent(8, "<span class=\"card-label\">" + label + "</span>");
        builder.CloseElement();
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "card-trend " + (trend >= 0 ? "trend-up" : "trend-down"));
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "material-icons");
        builder.AddContent(13, trend >= 0 ? "trending_up" : "trending_down");
        builder.CloseElement();
        // The sign is carried by the icon and class, so only the magnitude is printed; Math.Abs
        // throws OverflowException for int.MinValue.
        builder.AddContent(14, Math.Abs(trend));
        builder.AddContent(15, "%");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows a table when at least one order is loaded, otherwise an empty-state line; the panel
    /// header and its View all link render either way.
    /// </summary>
    private void RenderRecentOrders(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "panel panel-orders");
        builder.AddMarkupContent(2, "<div class=\"panel-header\"><h2><span class=\"material-icons\">receipt_long</span> Recent Orders</h2>\r\n                    <a href=\"/commerce/admin/orders\" class=\"panel-link\">View all</a></div>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "panel-body");

        if (_recentOrders.Any())
        {
            builder.OpenElement(5, "table");
            builder.AddAttribute(6, "class", "data-table");
            builder.AddMarkupContent(7, "<thead><tr><th>Order</th>\r\n                                    <th>Customer</th>\r\n                                    <th>Total</th>\r\n                                    <th>Status</th></tr></thead>");
            builder.OpenElement(8, "tbody");
            // At most five rows are drawn, even if the API returns more than the limit it was
            // asked for. Reusing the same sequence numbers on each iteration is the expected
            // pattern inside loops.
            foreach (var order in _recentOrders.Take(5))
            {
                builder.OpenElement(9, "tr");
                builder.OpenElement(10, "td");
                builder.OpenElement(11, "strong");
                builder.AddContent(12, order.OrderNumber);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(13, "td");
                builder.AddContent(14, order.CustomerName);
                builder.CloseElement();
                builder.OpenElement(15, "td");
                // The pound sign is fixed, while N2 uses the current culture's separators, so a
                // total of 1234.5 reads £1,234.50 under en-GB.
                builder.AddContent(16, "£" + order.Total.ToString("N2"));
                builder.CloseElement();
                builder.OpenElement(17, "td");
                builder.OpenElement(18, "span");
                // Status is lowercased into a class suffix, so Pending becomes status-pending and
                // matches one of the four status styles. Any other value, including the empty
                // default, yields a class with no style rule and an unstyled badge.
                builder.AddAttribute(19, "class", "status-badge status-" + order.Status.ToLower());
                builder.AddContent(20, order.Status);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(21, "<div class=\"empty-state\">No recent orders</div>");
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Lists up to five items; when there are none, a success message replaces the list so the
    /// panel body is never blank.
    /// </summary>
    private void RenderLowStock(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "panel panel-alerts");
        builder.AddMarkupContent(2, "<div class=\"panel-header\"><h2><span class=\"material-icons\">warning</span> Low Stock Alerts</h2>\r\n                    <a href=\"/commerce/admin/inventory?filter=low\" class=\"panel-link\">View all</a></div>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "panel-body");

        if (_lowStockItems.Any())
        {
            builder.OpenElement(5, "ul");
            builder.AddAttribute(6, "class", "alert-list");
            foreach (var item in _lowStockItems.Take(5))
            {
                builder.OpenElement(7, "li");
                // Zero stock marks the whole row out-of-stock and the count as zero, and any other
                // count gets the low styling. The page applies no threshold of its own; which
                // items appear is decided by the endpoint.
                builder.AddAttribute(8, "class", "alert-item " + (item.Stock == 0 ? "out-of-stock" : ""));
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "alert-info");
                builder.OpenElement(11, "strong");
                builder.AddContent(12, item.Name);
                builder.CloseElement();
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "sku");
                builder.AddContent(15, "SKU: ");
                builder.AddContent(16, item.Sku);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(17, "span");
                builder.AddAttribute(18, "class", "stock-count " + (item.Stock == 0 ? "zero" : "low"));
                builder.AddContent(19, item.Stock);
                builder.AddContent(20, " in stock");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(21, "<div class=\"empty-state success\"><span class=\"material-icons\">check_circle</span>\r\n                            All items adequately stocked\r\n                        </div>");
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows at most four payments, one fewer than the other panels. An empty list, which
    /// LoadDataAsync also produces when the summary reports no unmatched items, shows a success
    /// message instead.
    /// </summary>
    private void RenderUnmatchedPayments(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "panel panel-payments");
        builder.AddMarkupContent(2, "<div class=\"panel-header\"><h2><span class=\"material-icons\">account_balance_wallet</span> Unmatched Payments</h2>\r\n                    <a href=\"/commerce/admin/reconciliation\" class=\"panel-link\">Reconcile</a></div>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "panel-body");

        if (_unmatchedPayments.Any())
        {
            builder.OpenElement(5, "ul");
            builder.AddAttribute(6, "class", "payment-list");
            foreach (var payment in _unmatchedPayments.Take(4))
            {
                builder.OpenElement(7, "li");
                builder.AddAttribute(8, "class", "payment-item");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "payment-info");
                builder.OpenElement(11, "strong");
                builder.AddContent(12, payment.Description);
                builder.CloseElement();
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "payment-date");
                // Two-digit day and abbreviated month name with no year, with month names from the
                // current culture.
                builder.AddContent(15, payment.Date.ToString("dd MMM"));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(16, "span");
                builder.AddAttribute(17, "class", "payment-amount");
                // Amounts use the same fixed pound sign with culture-formatted N2 as the order
                // totals.
                builder.AddContent(18, "£" + payment.Amount.ToString("N2"));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(19, "<div class=\"empty-state success\"><span class=\"material-icons\">check_circle</span>\r\n                            All payments matched\r\n                        </div>");
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Static markup for six links in a three-column grid, giving two rows on wide screens; the
    /// media query in the styles switches to two columns, and so three rows, at 1024px and
    /// narrower.
    /// </summary>
    private const string QuickActionsMarkup =
        "<div class=\"panel panel-actions\"><div class=\"panel-header\"><h2><span class=\"material-icons\">bolt</span> Quick Actions</h2></div>\r\n" +
        "                <div class=\"panel-body actions-grid\"><a href=\"/commerce/admin/products/create\" class=\"action-card\"><span class=\"material-icons\">add_box</span>\r\n" +
        "                        <span>Add Product</span></a>\r\n" +
        "                    <a href=\"/commerce/admin/orders\" class=\"action-card\"><span class=\"material-icons\">local_shipping</span>\r\n" +
        "                        <span>Process Orders</span></a>\r\n" +
        "                    <a href=\"/commerce/admin/inventory\" class=\"action-card\"><span class=\"material-icons\">inventory_2</span>\r\n" +
        "                        <span>Update Stock</span></a>\r\n" +
        "                    <a href=\"/commerce/admin/discounts/00000000-0000-0000-0000-000000000000\" class=\"action-card\"><span class=\"material-icons\">sell</span>\r\n" +
        "                        <span>Create Discount</span></a>\r\n" +
        "                    <a href=\"/commerce/admin/reconciliation\" class=\"action-card\"><span class=\"material-icons\">account_balance</span>\r\n" +
        "                        <span>Reconcile Bank</span></a>\r\n" +
        "                    <a href=\"/commerce/admin/customers\" class=\"action-card\"><span class=\"material-icons\">person_add</span>\r\n" +
        "                        <span>Add Customer</span></a></div></div>";

    /// <summary>
    /// A plain style element, so these rules apply document-wide to any element sharing the class
    /// names. In the two-column content grid the orders panel spans both columns, quick actions and
    /// low stock share the next row, and unmatched payments sits alone below them; at 1024px and
    /// narrower everything stacks into one column.
    /// </summary>
    private const string DashboardStyles = @"<style>
    .dashboard { padding: 2rem; max-width: 1400px; margin: 0 auto; }
    .dashboard-header { display: flex; justify-content: space-between; align-items: flex-start; margin-bottom: 2rem; }
    .dashboard-header h1 { margin: 0 0 0.5rem 0; font-size: 1.75rem; }
    .subtitle { color: var(--ss-text-secondary); margin: 0; }
    .header-actions { display: flex; align-items: center; gap: 1rem; }
    .last-updated { font-size: 0.875rem; color: var(--ss-text-secondary); }
    .btn-refresh { display: flex; align-items: center; justify-content: center; width: 40px; height: 40px; background: var(--ss-bg-surface); border: 1px solid var(--ss-border-default); border-radius: 8px; color: var(--ss-text-secondary); cursor: pointer; transition: all 0.2s; }
    .btn-refresh:hover { border-color: var(--ss-accent-500); color: var(--ss-accent-500); }

    /* Summary Cards */
    .summary-grid { display: grid; grid-template-columns: repeat(auto-fit, minmax(240px, 1fr)); gap: 1.5rem; margin-bottom: 2rem; }
    .summary-card { display: flex; align-items: center; gap: 1rem; padding: 1.5rem; background: var(--ss-bg-surface); border: 1px solid var(--ss-border-default); border-radius: 12px; position: relative; overflow: hidden; }
    .summary-card::before { content: ''; position: absolute; top: 0; left: 0; width: 4px; height: 100%; }
    .card-orders::before { background: var(--ss-accent-500); }
    .card-revenue::before { background: #10B981; }
    .card-customers::before { background: #8B5CF6; }
    .card-pending::before { background: #F59E0B; }
    .card-icon { display: flex; align-items: center; justify-content: center; width: 48px; height: 48px; border-radius: 12px; background: var(--ss-bg-base); }
    .card-orders .card-icon { color: var(--ss-accent-500); }
    .card-revenue .card-icon { color: #10B981; }
    .card-customers .card-icon { color: #8B5CF6; }
    .card-pending .card-icon { color: #F59E0B; }
    .card-content { flex: 1; }
    .card-value { display: block; font-size: 1.75rem; font-weight: 700; line-height: 1.2; }
    .card-label { font-size: 0.875rem; color: var(--ss-text-secondary); }
    .card-trend { display: flex; align-items: center; gap: 0.25rem; font-size: 0.875rem; font-weight: 500; }
    .card-trend .material-icons { font-size: 1rem; }
    .trend-up { color: #10B981; }
    .trend-down { color: #EF4444; }
    .card-link { font-size: 0.75rem; color: var(--ss-accent-500); text-decoration: none; }
    .card-link:hover { text-decoration: underline; }

    /* Content Grid */
    .content-grid { display: grid; grid-template-columns: repeat(2, 1fr); gap: 1.5rem; }
    .panel { background: var(--ss-bg-surface); border: 1px solid var(--ss-border-default); border-radius: 12px; overflow: hidden; }
    .panel-orders { grid-column: span 2; }
    .panel-header { display: flex; justify-content: space-between; align-items: center; padding: 1rem 1.5rem; border-bottom: 1px solid var(--ss-border-default); }
    .panel-header h2 { display: flex; align-items: center; gap: 0.5rem; margin: 0; font-size: 1rem; font-weight: 600; }
    .panel-header h2 .material-icons { font-size: 1.25rem; color: var(--ss-accent-500); }
    .panel-link { font-size: 0.875rem; color: var(--ss-accent-500); text-decoration: none; }
    .panel-link:hover { text-decoration: underline; }
    .panel-body { padding: 1rem 1.5rem; }

    /* Data Table */
    .data-table { width: 100%; border-collapse: collapse; }
    .data-table th, .data-table td { padding: 0.75rem 1rem; text-align: left; }
    .data-table th { font-size: 0.75rem; font-weight: 600; color: var(--ss-text-secondary); text-transform: uppercase; letter-spacing: 0.05em; }
    .data-table tbody tr { border-top: 1px solid var(--ss-border-default); }
    .data-table tbody tr:hover { background: var(--ss-bg-base); }
    .status-badge { padding: 0.25rem 0.5rem; border-radius: 4px; font-size: 0.75rem; font-weight: 500; }
    .status-pending { background: rgba(245, 158, 11, 0.2); color: #D97706; }
    .status-processing { background: rgba(59, 130, 246, 0.2); color: #3B82F6; }
    .status-completed { background: rgba(16, 185, 129, 0.2); color: #10B981; }
    .status-cancelled { background: rgba(239, 68, 68, 0.2); color: #EF4444; }

    /* Quick Actions */
    .actions-grid { display: grid; grid-template-columns: repeat(3, 1fr); gap: 0.75rem; }
    .action-card { display: flex; flex-direction: column; align-items: center; gap: 0.5rem; padding: 1rem; background: var(--ss-bg-base); border: 1px solid var(--ss-border-default); border-radius: 8px; text-decoration: none; color: var(--ss-text-primary); transition: all 0.2s; }
    .action-card:hover { border-color: var(--ss-accent-500); background: var(--ss-bg-surface); }
    .action-card .material-icons { font-size: 1.5rem; color: var(--ss-accent-500); }
    .action-card span:last-child { font-size: 0.75rem; font-weight: 500; text-align: center; }

    /* Alert List */
    .alert-list, .payment-list { list-style: none; padding: 0; margin: 0; }
    .alert-item, .payment-item { display: flex; justify-content: space-between; align-items: center; padding: 0.75rem 0; border-bottom: 1px solid var(--ss-border-default); }
    .alert-item:last-child, .payment-item:last-child { border-bottom: none; }
    .alert-info, .payment-info { display: flex; flex-direction: column; gap: 0.25rem; }
    .alert-info strong, .payment-info strong { font-size: 0.875rem; }
    .sku, .payment-date { font-size: 0.75rem; color: var(--ss-text-secondary); }
    .stock-count { font-size: 0.875rem; font-weight: 500; padding: 0.25rem 0.5rem; border-radius: 4px; }
    .stock-count.low { background: rgba(245, 158, 11, 0.2); color: #D97706; }
    .stock-count.zero { background: rgba(239, 68, 68, 0.2); color: #EF4444; }
    .payment-amount { font-weight: 600; color: #10B981; }
    .out-of-stock { background: rgba(239, 68, 68, 0.05); margin: 0 -1.5rem; padding: 0.75rem 1.5rem !important; }

    /* Empty State */
    .empty-state { display: flex; align-items: center; justify-content: center; gap: 0.5rem; padding: 2rem; color: var(--ss-text-secondary); font-size: 0.875rem; }
    .empty-state.success { color: #10B981; }
    .empty-state .material-icons { font-size: 1.25rem; }

    /* Loading */
    .loading-state { text-align: center; padding: 4rem; }
    .spinner { width: 40px; height: 40px; border: 3px solid var(--ss-border-default); border-top-color: var(--ss-accent-500); border-radius: 50%; animation: spin 1s linear infinite; margin: 0 auto 1rem; }
    @keyframes spin { to { transform: rotate(360deg); } }

    @media (max-width: 1024px) {
        .content-grid { grid-template-columns: 1fr; }
        .panel-orders { grid-column: span 1; }
        .actions-grid { grid-template-columns: repeat(2, 1fr); }
    }
</style>";

    /// <summary>
    /// Blazor renders once when this await first yields, showing the spinner, and again when the
    /// task completes with the loaded data.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadDataAsync();
    }

    /// <summary>
    /// The explicit StateHasChanged queues a render with the spinner before the requests start; the
    /// event callback renders again once loading has finished.
    /// </summary>
    private async Task RefreshData()
    {
        _isLoading = true;
        StateHasChanged();
        await LoadDataAsync();
    }

    /// <summary>
    /// Requests run one after another rather than in parallel, so total time is the sum of four or
    /// five calls. Each section's field is replaced rather than mutated, and every path through the
    /// method leaves it non-null.
    /// </summary>
    private async Task LoadDataAsync()
    {
        // Set here as well as by RefreshData, so any call path shows the spinner on its next
        // render; the finally block always clears it.
        _isLoading = true;
        
        try
        {
            // Relative paths below resolve against the base address configured for this named
            // client, and disposing the client is fine because the factory owns the pooled
            // handlers. An exception from CreateClient itself is not caught here; it propagates
            // after the finally block runs.
            using var http = HttpClientFactory.CreateClient("LocalApi");
            
            // Each request has its own try/catch, so one failing endpoint empties only its own
            // section and says so. The others still load live data.
            try
            {
                var stats = await http.GetFromJsonAsync<DashboardStats>("/api/dashboard/stats");
                // A JSON null body gives empty stats.
                _stats = stats ?? new DashboardStats();
            }
            catch (Exception ex)
            {
                // Zeroed stats make every card show 0 and every trend read as up 0%, because
                // RenderTrendCard treats zero as up.
                _stats = new DashboardStats();
                NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to load dashboard figures: {ex.Message}");
            }
            
            try
            {
                // The limit asks the server for five orders; the panel separately caps what it
                // displays at five.
                var orders = await http.GetFromJsonAsync<List<RecentOrder>>("/api/orders?limit=5");
                _recentOrders = orders ?? new List<RecentOrder>();
            }
            catch (Exception ex)
            {
                // Thrown when the service is unreachable, answers an error or sends invalid JSON.
                _recentOrders = new List<RecentOrder>();
                NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to load recent orders: {ex.Message}");
            }
            
            try
            {
                // No threshold is sent, so the server's idea of low stock is used exactly as
                // returned.
                var items = await http.GetFromJsonAsync<List<LowStockItem>>("/api/inventory/low-stock");
                _lowStockItems = items ?? new List<LowStockItem>();
            }
            catch (Exception ex)
            {
                _lowStockItems = new List<LowStockItem>();
                NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to load low stock items: {ex.Message}");
            }
            
            try
            {
                // A missing summary, or a count of zero or less, skips the transactions call and
                // leaves the panel showing its all-matched message.
                var summary = await http.GetFromJsonAsync<ReconciliationSummary>("/api/bankreconciliation/summary");
                // The lifted comparison is false for a null summary. So the transaction list is
                // fetched only when the summary exists and reports at least one unmatched item;
                // otherwise the list is emptied so no earlier payments stay on screen.
                _unmatchedPayments = new List<UnmatchedPayment>();
                if (summary?.UnmatchedCount > 0)
                {
                    // A second request is made only after the count check. Neither request's
                    // failure is distinguished: either one throwing empties the list and says so.
                    var txs = await http.GetFromJsonAsync<List<UnmatchedPayment>>("/api/bankreconciliation/transactions?status=0");
                    _unmatchedPayments = txs ?? new List<UnmatchedPayment>();
                }
            }
            catch (Exception ex)
            {
                // This reset matters when the summary request throws: the reset inside the try
                // comes after that call, so it would not have run and the previous payments would
                // otherwise remain.
                _unmatchedPayments = new List<UnmatchedPayment>();
                NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to load unmatched payments: {ex.Message}");
            }
        }
        finally
        {
            // Runs even when client creation throws, so the spinner cannot stay on screen after a
            // failed load.
            _isLoading = false;
        }
    }

    // Classes
    private class DashboardStats
    {
        /// <summary>
        /// Fields bind by name from the stats JSON. GetFromJsonAsync uses web defaults, so
        /// camelCase names match, and any field missing from the response stays 0. Trends are whole
        /// percentages whose sign selects the arrow.
        /// </summary>
        public int TodayOrders { get; set; }
        public int OrdersTrend { get; set; }
        public decimal TodayRevenue { get; set; }
        public int RevenueTrend { get; set; }
        public int NewCustomers { get; set; }
        public int CustomersTrend { get; set; }
        public int PendingOrders { get; set; }
    }
    
    private class RecentOrder
    {
        /// <summary>
        /// Strings default to empty, so a field missing from the JSON renders blank; Status also
        /// feeds the badge class.
        /// </summary>
        public string OrderNumber { get; set; } = "";
        public string CustomerName { get; set; } = "";
        public decimal Total { get; set; }
        public string Status { get; set; } = "";
    }
    
    private class LowStockItem
    {
        public string Name { get; set; } = "";
        public string Sku { get; set; } = "";
        /// <summary>
        /// A value of exactly 0 switches the row to out-of-stock styling; every other value is
        /// shown as low.
        /// </summary>
        public int Stock { get; set; }
    }
    
    private class UnmatchedPayment
    {
        /// <summary>
        /// Only these three fields are read from each transaction, and other JSON properties are
        /// ignored by default.
        /// </summary>
        public string Description { get; set; } = "";
        public decimal Amount { get; set; }
        /// <summary>
        /// Binds the transactionDate JSON property to Date; if the property is absent, Date stays
        /// DateTime.MinValue.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("transactionDate")]
        public DateTime Date { get; set; }
    }
    
    private class ReconciliationSummary
    {
        /// <summary>
        /// The only field read from the summary. It gates the transactions request, so a missing
        /// count reads as 0 and skips that request.
        /// </summary>
        public int UnmatchedCount { get; set; }
    }
}
