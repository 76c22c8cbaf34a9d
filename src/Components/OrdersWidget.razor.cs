/*
 * Renders the orders panel of the admin dashboard from an analytics summary fetched once on
 * initialization. The render method chooses between a spinner, the populated view and an
 * unavailable notice, based on the loading flag and the summary as the loading step leaves them.
 * The populated view shows pending-order and pending-review counts, up to four recent orders and a
 * link to the full order list. Each order row combines a status badge, a shortened customer name
 * and a rounded total, each produced by a small helper method.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;


namespace MelnoLia.Commerce.Admin.Components
{
    public class OrdersWidget : ComponentBase
    {
        private const string LoadingMarkup =
            "<div class=\"text-center py-4\"><div class=\"spinner-border spinner-border-sm text-primary\" role=\"status\"><span class=\"visually-hidden\">Loading...</span></div></div>";

        private const string ViewOrdersMarkup =
            "<div class=\"mt-3\"><a href=\"/commerce/admin/orders\" class=\"btn btn-outline-primary btn-sm w-100\"><i class=\"bi bi-receipt me-1\"></i>View All Orders</a></div>";

        private const string UnavailableMarkup =
            "<div class=\"text-center text-muted py-3\"><i class=\"bi bi-receipt h4 d-block mb-2\"></i> <p class=\"small mb-0\">Unable to load order data</p></div>";

        [Inject]
        private CommerceApiClient CommerceApi { get; set; } = default!;

        /// <summary>
        /// True until the fetch finishes, so the first render, which happens while the request is
        /// awaited, shows the spinner.
        /// </summary>
        private bool _loading = true;
        private AnalyticsSummary? _summary;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "orders-widget");

            if (_loading)
            {
                builder.AddMarkupContent(2, LoadingMarkup);
            }
            else if (_summary != null)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "row g-3");
                RenderStatCard(builder, 5, "bg-warning-subtle", "text-warning", _summary.PendingOrders, "Pending");
                RenderStatCard(builder, 6, "bg-info-subtle", "text-info", _summary.PendingReviews, "Reviews");
                builder.CloseElement();

                // Comparing with true treats a null list and an empty list alike, and in both
                // cases the Recent Orders section is left out.
                if (_summary.RecentOrders?.Any() == true)
                {
                    builder.OpenElement(7, "div");
                    builder.AddAttribute(8, "class", "mt-3");
                    builder.AddMarkupContent(9, "<h6 class=\"text-muted mb-2 small\">Recent Orders</h6>");
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "list-group list-group-flush small");
                    // Only the first four orders are shown, in the order the summary supplies
                    // them. Every row uses sequence 12, which works because RenderOrder wraps each
                    // row in its own region.
                    foreach (var order in _summary.RecentOrders.Take(4))
                    {
                        RenderOrder(builder, 12, order);
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.AddMarkupContent(13, ViewOrdersMarkup);
            }
            else
            {
                builder.AddMarkupContent(14, UnavailableMarkup);
            }

            builder.CloseElement();
        }

        private static void RenderStatCard(RenderTreeBuilder builder, int sequence, string cardClass, string valueClass, int value, string label)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-6");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", $"stat-card {cardClass} rounded-3 p-3");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", $"stat-value h3 mb-1 {valueClass}");
            builder.AddContent(6, value);
            builder.CloseElement();
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "stat-label text-muted small");
            builder.AddContent(9, label);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderOrder(RenderTreeBuilder builder, int sequence, RecentOrder order)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "list-group-item px-0 py-2 border-0 d-flex align-items-center");

            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", $"badge {GetStatusBadgeClass(order.Status)} me-2");
            builder.AddContent(4, GetStatusIcon(order.Status));
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "flex-grow-1 text-truncate");
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "fw-medium");
            builder.AddContent(9, $"#{order.OrderNumber}");
            builder.CloseElement();
            builder.AddMarkupContent(10, " <span class=\"text-muted mx-1\">-</span> ");
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "text-truncate");
            builder.AddContent(13, TruncateName(order.CustomerName));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "text-muted ms-2");
            // C0 formats the total as currency in the current culture with no decimal places, so
            // under en-US a total of 1234.56 shows as $1,235.
            builder.AddContent(16, order.Total.ToString("C0"));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            await LoadDataAsync();
        }

        private async Task LoadDataAsync()
        {
            _loading = true;

            try
            {
                // A failure of any kind leaves the summary null, which selects the unavailable
                // notice on the next render.
                _summary = await CommerceApi.GetAnalyticsSummaryAsync();
            }
            catch
            {
                _summary = null;
            }
            finally
            {
                _loading = false;
            }
        }

        private string GetStatusBadgeClass(string status)
        {
            // Matching ignores case because of ToLowerInvariant, and any unrecognised status falls
            // back to the same grey class that refunded uses.
            return status.ToLowerInvariant() switch
            {
                "pending" => "bg-warning text-dark",
                "processing" => "bg-info",
                "shipped" => "bg-primary",
                "delivered" => "bg-success",
                "cancelled" => "bg-danger",
                "refunded" => "bg-secondary",
                _ => "bg-secondary"
            };
        }

        private string GetStatusIcon(string status)
        {
            // Uses the same status keys as the badge class, and any other status gets a plain
            // bullet.
            return status.ToLowerInvariant() switch
            {
                "pending" => "⏳",
                "processing" => "⚙\uFE0F",
                "shipped" => "📦",
                "delivered" => "✓",
                "cancelled" => "✗",
                "refunded" => "↩",
                _ => "•"
            };
        }

        private string TruncateName(string? name)
        {
            // A name made only of spaces passes this check and is returned unchanged by the last
            // line, because splitting leaves no parts.
            if (string.IsNullOrEmpty(name))
                return "";

            // Splitting drops empty entries, so repeated spaces between words do not produce empty
            // parts.
            var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2)
            {
                // A name of two or more words keeps the first word plus the initial of the second,
                // so "First Last Name" becomes "First L.".
                return $"{parts[0]} {parts[1][0]}.";
            }
            // A single word longer than 12 characters is cut to its first 12 plus an ellipsis, so
            // "Christopherson" becomes "Christophers..."; a word of 12 characters or fewer is
            // returned unchanged.
            return name.Length > 12 ? name[..12] + "..." : name;
        }
    }
}
