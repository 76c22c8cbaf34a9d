/*
 * Renders a dashboard card that lists up to five best-selling products from an analytics summary,
 * showing a spinner, the ranked list, an empty-state note or an error note. The first render
 * happens before data arrives, and OnInitializedAsync then fetches the summary through the
 * injected API client. The shared _loading and _summary fields decide which branch BuildRenderTree
 * takes. A failed fetch leaves _summary null, which selects the error note.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Components;

public class TopProductsWidget : ComponentBase
{
    private const string ViewProductsLink =
        "<div class=\"mt-3\"><a href=\"/commerce/admin/products\" class=\"btn btn-outline-primary btn-sm w-100\"><i class=\"bi bi-box me-1\"></i>View Products\n            </a></div>";

    /// <summary>
    /// Starts true so the first render, which runs before the fetch completes, shows the spinner.
    /// </summary>
    private bool _loading = true;
    private AnalyticsSummary? _summary;

    [Inject]
    private CommerceApiClient CommerceApi { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "top-products-widget");

        if (_loading)
        {
            builder.AddMarkupContent(2,
                "<div class=\"text-center py-4\"><div class=\"spinner-border spinner-border-sm text-primary\" role=\"status\"><span class=\"visually-hidden\">Loading...</span></div></div>");
        }
        else if (_summary?.TopProducts?.Any() == true)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "list-group list-group-flush");

            var rank = 1;
            // Take(5) caps the list, and rank counts 1 through 5 in list order. The sequence
            // numbers 5–29 repeat on every iteration because they identify a position in this
            // code, not a particular element.
            foreach (var product in _summary.TopProducts.Take(5))
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "list-group-item px-0 py-2 border-0 d-flex align-items-center");

                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "badge " + GetRankBadgeClass(rank) + " me-2 rounded-circle");
                builder.AddAttribute(9, "style", "width: 24px; height: 24px; line-height: 16px;");
                builder.AddContent(10, rank);
                builder.CloseElement();
                builder.AddMarkupContent(11, "\n                    ");

                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "flex-grow-1");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "text-truncate fw-medium");
                builder.AddAttribute(16, "style", "max-width: 160px;");
                builder.AddAttribute(17, "title", product.ProductName);
                builder.AddContent(18, product.ProductName);
                builder.CloseElement();
                builder.AddMarkupContent(19, "\n                        ");
                builder.OpenElement(20, "small");
                builder.AddAttribute(21, "class", "text-muted");
                builder.AddContent(22, product.UnitsSold);
                builder.AddContent(23, " sold");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(24, "\n                    ");

                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "text-end");
                builder.OpenElement(27, "span");
                builder.AddAttribute(28, "class", "text-success fw-medium");
                // "C0" formats as currency with no decimals in the current culture, so 1234.56
                // becomes "$1,235" under en-US.
                builder.AddContent(29, product.Revenue.ToString("C0"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                rank++;
            }

            builder.CloseElement();
            // This uses a different sequence number from the identical link in the empty branch
            // because each call is a separate position in the render code.
            builder.AddMarkupContent(30, ViewProductsLink);
        }
        else if (_summary != null)
        {
            builder.AddMarkupContent(31,
                "<div class=\"text-center text-muted py-3\"><i class=\"bi bi-graph-up h4 d-block mb-2\"></i>\n            <p class=\"small mb-0\">No sales data yet</p></div>");
            builder.AddMarkupContent(32, ViewProductsLink);
        }
        else
        {
            builder.AddMarkupContent(33,
                "<div class=\"text-center text-muted py-3\"><i class=\"bi bi-trophy h4 d-block mb-2\"></i>\n            <p class=\"small mb-0\">Unable to load product data</p></div>");
        }

        builder.CloseElement();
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
            _summary = await CommerceApi.GetAnalyticsSummaryAsync();
        }
        catch
        {
            _summary = null;
        }
        finally
        {
            // Runs on both success and failure, so the spinner never stays up after the fetch
            // ends.
            _loading = false;
        }
    }

    /// <summary>
    /// Ranks 1–3 get distinct badge colours, and ranks 4 and 5 share the muted default.
    /// </summary>
    private string GetRankBadgeClass(int rank) => rank switch
    {
        1 => "bg-warning text-dark",
        2 => "bg-secondary",
        3 => "bg-danger-subtle text-danger",
        _ => "bg-light text-muted"
    };
}
