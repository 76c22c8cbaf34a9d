/*
 * Shows an inventory alert panel on the admin dashboard from one analytics summary, fetched when
 * the component initializes. The render method picks one of three states from the two fields that
 * the loading step sets. While the request is pending a spinner shows. A non-null summary yields
 * two stat cards and either a health or an alert line. A failed or null result yields the
 * unavailable notice. The data is loaded only from OnInitializedAsync, so it is fetched once per
 * component instance.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;


namespace MelnoLia.Commerce.Admin.Components
{
    public class InventoryAlertsWidget : ComponentBase
    {
        private const string LoadingMarkup =
            "<div class=\"text-center py-4\"><div class=\"spinner-border spinner-border-sm text-primary\" role=\"status\"><span class=\"visually-hidden\">Loading...</span></div></div>";

        private const string HealthyMarkup =
            "<div class=\"text-center py-2\"><i class=\"bi bi-check-circle text-success h4 d-block mb-1\"></i> <span class=\"text-muted small\">All inventory levels healthy</span></div>";

        private const string ViewInventoryMarkup =
            "<div class=\"mt-3\"><a href=\"/commerce/admin/inventory\" class=\"btn btn-outline-primary btn-sm w-100\"><i class=\"bi bi-box-seam me-1\"></i>View Inventory</a></div>";

        private const string UnavailableMarkup =
            "<div class=\"text-center text-muted py-3\"><i class=\"bi bi-box-seam h4 d-block mb-2\"></i> <p class=\"small mb-0\">Unable to load inventory data</p></div>";

        [Inject]
        private CommerceApiClient CommerceApi { get; set; } = default!;

        /// <summary>
        /// Starts true so the first render, which Blazor performs while OnInitializedAsync is still
        /// awaiting the request, shows the spinner rather than the unavailable notice.
        /// </summary>
        private bool _loading = true;
        private AnalyticsSummary? _summary;

        /// <summary>
        /// Null-safe sum of both counters, and 0 when there is no summary; for example, 3 low-stock
        /// plus 4 out-of-stock gives 7.
        /// </summary>
        private int TotalAlerts => (_summary?.LowStockProducts ?? 0) + (_summary?.OutOfStockProducts ?? 0);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "inventory-alerts-widget");

            if (_loading)
            {
                builder.AddMarkupContent(2, LoadingMarkup);
            }
            else if (_summary != null)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "row g-3");
                // Each card sits in a region opened at sequence 5 or 6, so the card's own sequence
                // numbers 0 to 9 do not clash with the numbers used in this method.
                RenderStatCard(builder, 5, "bg-warning-subtle", "text-warning", _summary.LowStockProducts, "Low Stock");
                RenderStatCard(builder, 6, "bg-danger-subtle", "text-danger", _summary.OutOfStockProducts, "Out of Stock");
                builder.CloseElement();

                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "mt-3 pt-2");
                if (TotalAlerts == 0)
                {
                    builder.AddMarkupContent(9, HealthyMarkup);
                }
                else
                {
                    // More than five alerts switches the banner to danger styling: a total of 5
                    // stays a warning, while 6 becomes danger.
                    var alertClass = TotalAlerts > 5 ? "alert-danger" : "alert-warning";
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", $"alert {alertClass} py-2 px-3 mb-0 small");
                    builder.AddMarkupContent(12, "<i class=\"bi bi-exclamation-triangle me-1\"></i> ");
                    // Chooses singular or plural wording: a total of 1 gives "1 product needs
                    // attention", and 7 gives "7 products need attention".
                    builder.AddContent(13, $"{TotalAlerts} product{(TotalAlerts != 1 ? "s" : "")} need{(TotalAlerts == 1 ? "s" : "")} attention");
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.AddMarkupContent(14, ViewInventoryMarkup);
            }
            else
            {
                builder.AddMarkupContent(15, UnavailableMarkup);
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Emits one half-width column card that shows a number over a label, using the colour
        /// classes the caller passes in.
        /// </summary>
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

        protected override async Task OnInitializedAsync()
        {
            await LoadDataAsync();
        }

        private async Task LoadDataAsync()
        {
            _loading = true;

            try
            {
                // Any exception from the API call is swallowed and treated like a missing summary,
                // so the widget shows its unavailable notice instead of failing the page.
                _summary = await CommerceApi.GetAnalyticsSummaryAsync();
            }
            catch
            {
                _summary = null;
            }
            finally
            {
                // Cleared in finally so the spinner goes away after both success and failure; the
                // framework renders again once OnInitializedAsync completes.
                _loading = false;
            }
        }
    }
}
