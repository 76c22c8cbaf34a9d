/*
 * Renders a sales summary that fetches the analytics summary once on initialization and picks one
 * of three views from two fields. _loading starts true, so the first render, which happens while
 * the API call is still being awaited, shows the spinner. When OnInitializedAsync completes, the
 * component renders again and shows either six stat cards plus an analytics link, or the
 * unavailable message when the call threw or returned null. Each card goes through RenderStatCard,
 * which wraps its elements in a region so every card can reuse the same inner sequence numbers.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Components;

/// <summary>
/// Dashboard widget with revenue and order counts for today, this week and this month from the
/// analytics summary, with a loading and a failed state.
/// </summary>
public class SalesOverviewWidget : ComponentBase
{
    private const string LoadingMarkup =
        "<div class=\"text-center py-4\"><div class=\"spinner-border spinner-border-sm text-primary\" role=\"status\"><span class=\"visually-hidden\">Loading...</span></div></div>";

    private const string ViewAnalyticsMarkup =
        "<div class=\"mt-3\"><a href=\"/commerce/admin/analytics\" class=\"btn btn-outline-primary btn-sm w-100\"><i class=\"bi bi-graph-up me-1\"></i>View Analytics</a></div>";

    private const string UnavailableMarkup =
        "<div class=\"text-center text-muted py-3\"><i class=\"bi bi-cash-stack h4 d-block mb-2\"></i> <p class=\"small mb-0\">Unable to load sales data</p></div>";

    /// <summary>
    /// Stays true until LoadDataAsync finishes, whatever its outcome. Starting at true is what
    /// makes the first render show the spinner instead of the unavailable message.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Null both before loading and after a failed or empty fetch; BuildRenderTree tells those two
    /// cases apart only through _loading.
    /// </summary>
    private AnalyticsSummary? _summary;

    [Inject]
    private CommerceApiClient CommerceApi { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sales-overview-widget");

        // Sequence numbers are fixed literals and are never shared between branches, so the diff
        // can match elements across renders when the state flips from loading to loaded.
        if (_loading)
        {
            builder.AddMarkupContent(2, LoadingMarkup);
        }
        else if (_summary != null)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row g-3");
            // C0 formats in the current culture with no decimals and rounds the amount, so 1234.56
            // becomes "$1,235" under en-US. Order counts are passed as int and take the int
            // overload.
            RenderStatCard(builder, 5, "bg-success-subtle", "text-success", _summary.RevenueToday.ToString("C0"), "Revenue Today");
            RenderStatCard(builder, 6, "bg-primary-subtle", "text-primary", _summary.OrdersToday, "Orders Today");
            RenderStatCard(builder, 7, "bg-success-subtle", "text-success", _summary.RevenueThisWeek.ToString("C0"), "Revenue This Week");
            RenderStatCard(builder, 8, "bg-primary-subtle", "text-primary", _summary.OrdersThisWeek, "Orders This Week");
            RenderStatCard(builder, 9, "bg-success-subtle", "text-success", _summary.RevenueThisMonth.ToString("C0"), "Revenue This Month");
            RenderStatCard(builder, 10, "bg-primary-subtle", "text-primary", _summary.OrdersThisMonth, "Orders This Month");
            builder.CloseElement();

            builder.AddMarkupContent(11, ViewAnalyticsMarkup);
        }
        else
        {
            builder.AddMarkupContent(12, UnavailableMarkup);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Overload resolution picks this for the order counts; the int is formatted in the current
    /// culture and handed to the string variant.
    /// </summary>
    private static void RenderStatCard(RenderTreeBuilder builder, int sequence, string cardClass, string valueClass, int value, string label) =>
        RenderStatCard(builder, sequence, cardClass, valueClass, value.ToString(), label);

    /// <summary>
    /// The string variant takes a value already formatted, such as revenue in C0.
    /// </summary>
    private static void RenderStatCard(RenderTreeBuilder builder, int sequence, string cardClass, string valueClass, string value, string label)
    {
        // The region gives each card its own sequence-number scope, so the 0 to 9 below clash
        // neither with the caller's numbers nor with the other cards. col-6 places two cards on
        // each row.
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
        // Setting the flag again only matters if this runs after the first load; on the first call
        // it is already true.
        _loading = true;
        try
        {
            _summary = await CommerceApi.GetAnalyticsSummaryAsync();
        }
        catch
        {
            // Any exception is swallowed and leads to the unavailable view, with nothing logged or
            // rethrown.
            _summary = null;
        }
        finally
        {
            // Runs on success and failure alike, so the spinner never stays up. No StateHasChanged
            // is needed, because the framework re-renders once OnInitializedAsync returns.
            _loading = false;
        }
    }
}
