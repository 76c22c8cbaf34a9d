/*
 * Renders the admin page for a referral program and builds its whole UI in code rather than Razor
 * markup. After the first render it loads the referral list, the summary stats and the program
 * config through the API client, one after another, and then re-renders once. The status dropdown,
 * the two date pickers and the Search button write filter fields that LoadReferrals reads when it
 * queries. Each grid row can open a read-only details dialog, and the header button shows the
 * cached config in a dialog. A failed list load raises a notification, while failed stats or
 * config loads leave those fields null, which hides the stat cards and makes the config button
 * warn.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Pages;

[Route("/commerce/admin/referrals")]
public class ReferralManagement : ComponentBase
{
    /// <summary>
    /// Bound to the grid and replaced as a whole on each successful load. It starts empty and keeps
    /// its previous contents when a load throws.
    /// </summary>
    private List<Referral> referrals = new();
    /// <summary>
    /// Stays null until LoadStats succeeds, and BuildRenderTree leaves out the stat cards while it
    /// is null.
    /// </summary>
    private ReferralStats? stats;
    /// <summary>
    /// Loaded once after the first render and only read by ShowConfigDialog, which shows a warning
    /// instead of the dialog while this is null.
    /// </summary>
    private ReferralConfig? config;
    
    /// <summary>
    /// Starts true because the first render happens before any data is fetched, so the list area
    /// shows a spinner instead of "No referrals found".
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Null means no status filter, which is what the "All" option selects. LoadReferrals reads the
    /// current values of these three fields at request time.
    /// </summary>
    private string? filterStatus;
    private DateTime? filterFromDate;
    private DateTime? filterToDate;
    
    /// <summary>
    /// The dropdown reads these anonymous objects through the "Text" and "Value" property names
    /// given in RenderFilters. The values are the same lowercase codes that RenderStatusBadge
    /// matches.
    /// </summary>
    private List<object> statusOptions = new()
    {
        new { Text = "All", Value = (string?)null },
        new { Text = "Pending", Value = "pending" },
        new { Text = "Qualified", Value = "qualified" },
        new { Text = "Rewarded", Value = "rewarded" },
        new { Text = "Expired", Value = "expired" },
        new { Text = "Cancelled", Value = "cancelled" }
    };

    /// <summary>
    /// Turns every money amount on the page into display text, in the stat cards, grid cells and
    /// both dialogs.
    /// </summary>
    [Inject]
    private CurrencyService CurrencyService { get; set; } = default!;

    [Inject]
    private DialogService DialogService { get; set; } = default!;

    [Inject]
    private NotificationService NotificationService { get; set; } = default!;

    /// <summary>
    /// The only data source on the page. LoadReferrals, LoadStats and LoadConfig each make one call
    /// through it.
    /// </summary>
    [Inject]
    private CommerceApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Each section sits in its own region, so helper methods can number their frames from 0
    /// without clashing. The header and list keep sequence 6 and 8 whether or not the conditional
    /// stats region 7 is emitted, which lets the diff match them across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The PageTitle child content sets the browser tab title.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Referral Program | Commerce Admin")));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(3);
        builder.AddAttribute(4, "Gap", "1.5rem");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(page =>
        {
            page.OpenRegion(6);
            RenderHeader(page);
            page.CloseRegion();

            if (stats != null)
            {
                page.OpenRegion(7);
                RenderStats(page, stats);
                page.CloseRegion();
            }

            page.OpenRegion(8);
            RenderReferralList(page);
            page.CloseRegion();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Puts the heading on the left and the config button on the right. Size 12 with SizeMD 6
    /// stacks the two columns on narrow screens and places them side by side from the medium
    /// breakpoint up.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "AlignItems", AlignItems.Center);
        builder.AddAttribute(2, "JustifyContent", JustifyContent.SpaceBetween);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(4);
            row.AddAttribute(5, "Size", 12);
            row.AddAttribute(6, "SizeMD", 6);
            row.AddAttribute(7, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenText>(8);
                column.AddAttribute(9, "TextStyle", TextStyle.H4);
                column.AddAttribute(10, "Style", "margin: 0;");
                column.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddContent(12, "Referral Program")));
                column.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(13);
            row.AddAttribute(14, "Size", 12);
            row.AddAttribute(15, "SizeMD", 6);
            row.AddAttribute(16, "Style", "text-align: right;");
            row.AddAttribute(17, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenButton>(18);
                column.AddAttribute(19, "Text", "View Config");
                column.AddAttribute(20, "Icon", "settings");
                // Creating the callback with this as receiver ties it to this component, so the
                // component re-renders around the handler like any other event.
                column.AddAttribute(21, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ShowConfigDialog));
                column.AddAttribute(22, "ButtonStyle", ButtonStyle.Light);
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits six cards, each wrapped in its own region numbered 3 to 8 by RenderStatCard, so the
    /// repeated inner numbering never collides.
    /// </summary>
    private void RenderStats(RenderTreeBuilder builder, ReferralStats currentStats)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "Gap", "1rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
        {
            RenderStatCard(row, 3, "#667eea 0%, #764ba2 100%", currentStats.TotalReferralCodes, "Referral Codes");
            RenderStatCard(row, 4, "#11998e 0%, #38ef7d 100%", currentStats.TotalReferrals, "Total Referrals");
            RenderStatCard(row, 5, "#f5af19 0%, #f12711 100%", currentStats.PendingReferrals, "Pending");
            RenderStatCard(row, 6, "#4facfe 0%, #00f2fe 100%", currentStats.QualifiedReferrals, "Qualified");
            RenderStatCard(row, 7, "#f093fb 0%, #f5576c 100%", currentStats.RewardedReferrals, "Rewarded");
            // The money total is formatted to a string first, while the counts pass through as
            // numbers. The object parameter accepts both.
            RenderStatCard(row, 8, "#0f0c29 0%, #302b63 100%", CurrencyService.Format(currentStats.TotalRewardsIssued), "Rewards Issued");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Size 6 and SizeMD 2 give two cards per row on small screens (6 + 6 = 12) and all six in one
    /// row at medium and up (6 × 2 = 12). AddContent renders whatever value holds, either a count
    /// or a preformatted string.
    /// </summary>
    private static void RenderStatCard(RenderTreeBuilder builder, int sequence, string gradient, object value, string label)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddAttribute(1, "Size", 6);
        builder.AddAttribute(2, "SizeMD", 2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenCard>(4);
            // The gradient string is dropped directly into a CSS linear-gradient at 135 degrees,
            // so it must already be a valid list of colour stops.
            column.AddAttribute(5, "Style", $"background: linear-gradient(135deg, {gradient}); color: white;");
            column.AddAttribute(6, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenStack>(7);
                card.AddAttribute(8, "AlignItems", AlignItems.Center);
                card.AddAttribute(9, "Gap", "0.5rem");
                card.AddAttribute(10, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<RadzenText>(11);
                    stack.AddAttribute(12, "TextStyle", TextStyle.H3);
                    stack.AddAttribute(13, "Style", "margin: 0; color: white;");
                    stack.AddAttribute(14, "ChildContent", (RenderFragment)(text => text.AddContent(15, value)));
                    stack.CloseComponent();

                    stack.OpenComponent<RadzenText>(16);
                    stack.AddAttribute(17, "Style", "opacity: 0.9; color: white;");
                    stack.AddAttribute(18, "ChildContent", (RenderFragment)(text => text.AddContent(19, label)));
                    stack.CloseComponent();
                }));
                card.CloseComponent();
            }));
            column.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Always shows the filters. Below them it shows exactly one of three states: a spinner while
    /// loading, an info alert when there are no rows, or the grid. This way the filters stay usable
    /// even when a search returns nothing.
    /// </summary>
    private void RenderReferralList(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenStack>(2);
            card.AddAttribute(3, "Gap", "1rem");
            card.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenRegion(5);
                RenderFilters(stack);
                stack.CloseRegion();

                if (isLoading)
                {
                    stack.OpenComponent<RadzenStack>(6);
                    stack.AddAttribute(7, "AlignItems", AlignItems.Center);
                    stack.AddAttribute(8, "JustifyContent", JustifyContent.Center);
                    stack.AddAttribute(9, "Style", "padding: 2rem;");
                    stack.AddAttribute(10, "ChildContent", (RenderFragment)(loading =>
                    {
                        loading.OpenComponent<RadzenProgressBarCircular>(11);
                        loading.AddAttribute(12, "ShowValue", false);
                        loading.AddAttribute(13, "Mode", ProgressBarMode.Indeterminate);
                        loading.CloseComponent();
                    }));
                    stack.CloseComponent();
                }
                else if (referrals == null || !referrals.Any())
                {
                    stack.OpenComponent<RadzenAlert>(14);
                    stack.AddAttribute(15, "AlertStyle", AlertStyle.Info);
                    stack.AddAttribute(16, "Variant", Variant.Flat);
                    stack.AddAttribute(17, "ChildContent", (RenderFragment)(alert => alert.AddContent(18, "No referrals found")));
                    stack.CloseComponent();
                }
                else
                {
                    stack.OpenRegion(19);
                    RenderGrid(stack);
                    stack.CloseRegion();
                }
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Four columns with SizeMD 3 each fill one 12-unit row at medium width: status, from date, to
    /// date and Search.
    /// </summary>
    private void RenderFilters(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "AlignItems", AlignItems.Center);
        builder.AddAttribute(2, "Gap", "1rem");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(4);
            row.AddAttribute(5, "Size", 12);
            row.AddAttribute(6, "SizeMD", 3);
            row.AddAttribute(7, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenDropDown<string>>(8);
                column.AddAttribute(9, "Data", statusOptions);
                column.AddAttribute(10, "TextProperty", "Text");
                column.AddAttribute(11, "ValueProperty", "Value");
                column.AddAttribute(12, "Placeholder", "Filter by status");
                column.AddAttribute(13, "Style", "width: 100%;");
                column.AddAttribute(14, "AllowClear", true);
                // A status change reloads right away. The date pickers have no Change handler and
                // only take effect on Search.
                column.AddAttribute(15, "Change", EventCallback.Factory.Create<object>(this, async args => await LoadReferrals()));
                column.AddAttribute(16, "Value", filterStatus);
                // Value, ValueChanged and ValueExpression together do what @bind-Value would do in
                // markup: the handler stores the pick in filterStatus, which the reload then
                // reads.
                column.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<string>(this, value => filterStatus = value));
                // The cast is needed because AddAttribute takes an object, and the lambda has to
                // be a typed expression tree naming the bound field.
                column.AddAttribute(18, "ValueExpression", (Expression<Func<string?>>)(() => filterStatus));
                column.CloseComponent();
            }));
            row.CloseComponent();

            // One helper serves both pickers. Each call gets its own region sequence (19 and 20),
            // so their identical inner numbering stays apart.
            RenderDateFilter(row, 19, "From date", filterFromDate, value => filterFromDate = value, () => filterFromDate);
            RenderDateFilter(row, 20, "To date", filterToDate, value => filterToDate = value, () => filterToDate);

            row.OpenComponent<RadzenColumn>(21);
            row.AddAttribute(22, "Size", 12);
            row.AddAttribute(23, "SizeMD", 3);
            row.AddAttribute(24, "Style", "text-align: right;");
            row.AddAttribute(25, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenButton>(26);
                column.AddAttribute(27, "Text", "Search");
                column.AddAttribute(28, "Icon", "search");
                // Reloads using whatever the status and both date fields hold at that moment.
                column.AddAttribute(29, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, LoadReferrals));
                column.AddAttribute(30, "ButtonStyle", ButtonStyle.Light);
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The setter and expression let the same code bind either date field. The value argument is
    /// the field's value as of this render.
    /// </summary>
    private void RenderDateFilter(RenderTreeBuilder builder, int sequence, string placeholder, DateTime? value, Action<DateTime?> setValue, Expression<Func<DateTime?>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddAttribute(1, "Size", 12);
        builder.AddAttribute(2, "SizeMD", 3);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenDatePicker<DateTime?>>(4);
            column.AddAttribute(5, "Placeholder", placeholder);
            column.AddAttribute(6, "Style", "width: 100%;");
            // Only changes how the picked date is displayed. The stored value is still a DateTime.
            column.AddAttribute(7, "DateFormat", "dd/MM/yyyy");
            column.AddAttribute(8, "Value", value);
            column.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, setValue));
            column.AddAttribute(10, "ValueExpression", valueExpression);
            column.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Sorting and paging happen in the grid over the loaded list. With at most 100 rows requested
    /// and 20 per page, there are at most five pages.
    /// </summary>
    private void RenderGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenDataGrid<Referral>>(0);
        builder.AddAttribute(1, "Data", referrals);
        builder.AddAttribute(2, "AllowFiltering", false);
        builder.AddAttribute(3, "AllowSorting", true);
        builder.AddAttribute(4, "AllowPaging", true);
        builder.AddAttribute(5, "PageSize", 20);
        builder.AddAttribute(6, "PagerHorizontalAlign", HorizontalAlign.Center);
        builder.AddAttribute(7, "Columns", (RenderFragment)(columns =>
        {
            // The property strings name Referral members that the grid uses for sorting, so they
            // must match those members exactly. Each template draws the cell content for its row.
            RenderColumn(columns, 8, "ReferrerName", "Referrer", "200px", null, true,
                referral => RenderPerson(referral.ReferrerName, referral.ReferrerEmail));

            RenderColumn(columns, 9, "ReferredCustomerName", "Referred", "200px", null, true,
                referral => RenderPerson(referral.ReferredCustomerName, referral.ReferredCustomerEmail));

            RenderColumn(columns, 10, "Status", "Status", "120px", null, true,
                referral => RenderStatusBadge(referral.Status));

            RenderColumn(columns, 11, "ReferrerReward", "Referrer Reward", "120px", TextAlign.Right, true,
                referral => RenderReward(CurrencyService.Format(referral.ReferrerReward), referral.ReferrerRewardIssued));

            RenderColumn(columns, 12, "ReferredReward", "Referred Reward", "120px", TextAlign.Right, true,
                referral => RenderReward(CurrencyService.Format(referral.ReferredReward), referral.ReferredRewardIssued));

            RenderColumn(columns, 13, "QualificationDeadline", "Deadline", "120px", null, true,
                referral => RenderDeadline(referral.QualificationDeadline));

            // Shows the date only. The details dialog also shows the time.
            RenderColumn(columns, 14, "CreatedAt", "Created", "120px", null, true,
                referral => cell => cell.AddContent(0, referral.CreatedAt.ToString("dd MMM yyyy")));

            // Has no property and is marked not sortable, since it holds only a button.
            RenderColumn(columns, 15, null, "Actions", "80px", TextAlign.Center, false,
                referral => cell =>
                {
                    cell.OpenComponent<RadzenButton>(0);
                    cell.AddAttribute(1, "Icon", "visibility");
                    cell.AddAttribute(2, "Size", ButtonSize.Small);
                    cell.AddAttribute(3, "ButtonStyle", ButtonStyle.Light);
                    // The lambda captures this row's referral, so each button opens the dialog for
                    // its own record.
                    cell.AddAttribute(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewReferralDetails(referral)));
                    cell.AddAttribute(5, "title", "View Details");
                    cell.CloseComponent();
                });
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The optional attributes are added only when supplied, and a sortable column simply keeps the
    /// grid's default. Their sequence numbers (1, 4, 5) stay fixed even when skipped, so frames
    /// line up across renders.
    /// </summary>
    private static void RenderColumn(RenderTreeBuilder builder, int sequence, string? property, string title, string width, TextAlign? textAlign, bool sortable, RenderFragment<Referral> template)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenDataGridColumn<Referral>>(0);
        if (property != null)
        {
            builder.AddAttribute(1, "Property", property);
        }
        builder.AddAttribute(2, "Title", title);
        builder.AddAttribute(3, "Width", width);
        if (textAlign.HasValue)
        {
            builder.AddAttribute(4, "TextAlign", textAlign.Value);
        }
        if (!sortable)
        {
            builder.AddAttribute(5, "Sortable", false);
        }
        builder.AddAttribute(6, "Template", template);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shows the name, or "Unknown" when it is null. The email line is left out entirely when the
    /// email is null or empty.
    /// </summary>
    private static RenderFragment RenderPerson(string? name, string? email) => builder =>
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddAttribute(1, "Gap", "0.25rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenElement(3, "span");
            stack.AddContent(4, name ?? "Unknown");
            stack.CloseElement();
            if (!string.IsNullOrEmpty(email))
            {
                stack.OpenElement(5, "small");
                stack.AddAttribute(6, "style", "color: var(--rz-text-tertiary-color);");
                stack.AddContent(7, email);
                stack.CloseElement();
            }
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Matching is exact and case-sensitive. For example, "rewarded" becomes a Success badge
    /// reading "Rewarded", while "Rewarded" falls to the last arm and shows as-is in a Light badge,
    /// as does any other unlisted code.
    /// </summary>
    private static RenderFragment RenderStatusBadge(string status) => builder =>
    {
        var (badgeStyle, text) = status switch
        {
            "pending" => (BadgeStyle.Warning, "Pending"),
            "qualified" => (BadgeStyle.Info, "Qualified"),
            "rewarded" => (BadgeStyle.Success, "Rewarded"),
            "expired" => (BadgeStyle.Dark, "Expired"),
            "cancelled" => (BadgeStyle.Danger, "Cancelled"),
            _ => (BadgeStyle.Light, status)
        };

        builder.OpenComponent<RadzenBadge>(0);
        builder.AddAttribute(1, "BadgeStyle", badgeStyle);
        builder.AddAttribute(2, "Text", text);
        builder.CloseComponent();
    };

    /// <summary>
    /// Aligns to the end to match the column's right alignment, and adds a check icon under the
    /// amount once that reward is marked issued.
    /// </summary>
    private static RenderFragment RenderReward(string amount, bool issued) => builder =>
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddAttribute(1, "Gap", "0.25rem");
        builder.AddAttribute(2, "AlignItems", AlignItems.End);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenElement(4, "span");
            stack.AddContent(5, amount);
            stack.CloseElement();
            if (issued)
            {
                stack.OpenComponent<RadzenIcon>(6);
                stack.AddAttribute(7, "Icon", "check_circle");
                stack.AddAttribute(8, "Style", "color: #11998e; font-size: 0.9rem;");
                stack.CloseComponent();
            }
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Compares the deadline with the current UTC time when the cell renders. For example, a
    /// deadline one day in the past is drawn in the highlight colour, and one a day ahead keeps the
    /// inherited colour. A missing deadline shows a fixed muted dash.
    /// </summary>
    private static RenderFragment RenderDeadline(DateTime? deadline) => builder =>
    {
        if (deadline.HasValue)
        {
            var isOverdue = deadline.Value < DateTime.UtcNow;
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "style", "color: " + (isOverdue ? "#f5576c" : "inherit") + ";");
            builder.AddContent(2, deadline.Value.ToString("dd MMM yyyy"));
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(3, "<span style=\"color: var(--rz-text-tertiary-color);\">—</span>");
        }
    };

    /// <summary>
    /// Loading waits for the first render so the page can appear with its spinner. The three loads
    /// run one after another, so stats and config wait for the list. StateHasChanged is needed
    /// because returning from OnAfterRenderAsync does not render again by itself. Later renders
    /// skip all of this.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await LoadReferrals();
            await LoadStats();
            await LoadConfig();
            StateHasChanged();
        }
    }

    /// <summary>
    /// Called by the first-render load, the status dropdown's Change and the Search button. It
    /// always requests page 1 with 100 rows, newest first, so anything beyond the first 100 matches
    /// never reaches the grid.
    /// </summary>
    private async Task LoadReferrals()
    {
        isLoading = true;
        try
        {
            var result = await ApiClient.GetReferralsAsync(
                status: filterStatus,
                fromDate: filterFromDate,
                toDate: filterToDate,
                page: 1,
                pageSize: 100,
                sortBy: "createdAt",
                sortDesc: true);
            
            // A null response is treated as no results, not as an error.
            referrals = result?.Referrals ?? new();
        }
        catch (Exception)
        {
            // The list keeps its previous rows, or stays empty on the first load, and the finally
            // block still clears the spinner.
            NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to load referrals");
        }
        finally
        {
            // Runs on success and on failure alike, so the list area never stays stuck on the
            // spinner.
            isLoading = false;
        }
    }

    /// <summary>
    /// Any exception is swallowed and stats keeps its previous value. On first load that is null,
    /// so the stat cards simply do not appear.
    /// </summary>
    private async Task LoadStats()
    {
        try
        {
            stats = await ApiClient.GetReferralStatsAsync();
        }
        catch { }
    }

    /// <summary>
    /// Failures are swallowed the same way. If config stays null, the header button later shows a
    /// warning instead of the dialog.
    /// </summary>
    private async Task LoadConfig()
    {
        try
        {
            config = await ApiClient.GetReferralConfigAsync();
        }
        catch { }
    }

    /// <summary>
    /// Shows the values already cached in config and makes no API call. The dialog offers no way to
    /// edit them.
    /// </summary>
    private async Task ShowConfigDialog()
    {
        if (config == null)
        {
            NotificationService.Notify(NotificationSeverity.Warning, "Warning", "Configuration not available");
            return;
        }

        // Awaiting OpenAsync keeps this handler pending until the dialog closes. The fragment
        // reads config when the dialog renders.
        await DialogService.OpenAsync("Referral Program Configuration", ds =>
        {
            return builder =>
            {
                builder.OpenComponent<RadzenStack>(0);
                builder.AddAttribute(1, "Gap", "1rem");
                builder.AddAttribute(2, "Style", "padding: 1rem;");
                builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<RadzenCard>(4);
                    content.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenComponent<RadzenStack>(6);
                        card.AddAttribute(7, "Gap", "0.75rem");
                        card.AddAttribute(8, "ChildContent", (RenderFragment)(rows =>
                        {
                            RenderConfigRow(rows, 9, "Referrer Reward:", CurrencyService.Format(config.ReferrerReward), null);
                            RenderConfigRow(rows, 10, "Referred Customer Reward:", CurrencyService.Format(config.ReferredReward), null);
                            RenderConfigRow(rows, 11, "Minimum Order Value:", CurrencyService.Format(config.MinimumOrderValue), null);
                            // QualificationDays is shown as a plain count followed by "days".
                            RenderConfigRow(rows, 12, "Qualification Period:", $"{config.QualificationDays} days", null);
                            // Underscores become spaces, and the capitalize style raises the first
                            // letter of each word. For example, "x_y" is shown as "X Y".
                            RenderConfigRow(rows, 13, "Reward Type:", config.RewardType.Replace("_", " "), "text-transform: capitalize;");
                        }));
                        card.CloseComponent();
                    }));
                    content.CloseComponent();

                    content.OpenComponent<RadzenAlert>(14);
                    content.AddAttribute(15, "AlertStyle", AlertStyle.Info);
                    content.AddAttribute(16, "Variant", Variant.Flat);
                    content.AddAttribute(17, "ChildContent", (RenderFragment)(alert =>
                        alert.AddContent(18, "Configuration is set in the server settings. Contact administrator to change.")));
                    content.CloseComponent();
                }));
                builder.CloseComponent();
            };
        }, new DialogOptions { Width = "400px" });
    }

    /// <summary>
    /// Puts the label on the left and the bold value on the right. A null valueStyle adds no style
    /// to the value element, since Blazor drops attributes whose string value is null.
    /// </summary>
    private static void RenderConfigRow(RenderTreeBuilder builder, int sequence, string label, string value, string? valueStyle)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenStack>(0);
        builder.AddAttribute(1, "Orientation", Orientation.Horizontal);
        builder.AddAttribute(2, "JustifyContent", JustifyContent.SpaceBetween);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenElement(4, "span");
            row.AddContent(5, label);
            row.CloseElement();
            row.OpenElement(6, "strong");
            row.AddAttribute(7, "style", valueStyle);
            row.AddContent(8, value);
            row.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds four cards straight from the grid row's Referral object, in regions 4 to 7, with no
    /// further API call.
    /// </summary>
    private async Task ViewReferralDetails(Referral referral)
    {
        await DialogService.OpenAsync("Referral Details", ds =>
        {
            return builder =>
            {
                builder.OpenComponent<RadzenStack>(0);
                builder.AddAttribute(1, "Gap", "1rem");
                builder.AddAttribute(2, "Style", "padding: 1rem;");
                builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
                {
                    RenderDetailsCard(content, 4, "Referrer", "0.25rem", person =>
                    {
                        person.OpenElement(0, "span");
                        person.AddContent(1, referral.ReferrerName ?? "Unknown");
                        person.CloseElement();
                        person.OpenElement(2, "small");
                        person.AddAttribute(3, "style", "color: var(--rz-text-tertiary-color);");
                        // Unlike the grid cell, this always emits the small element. A null email
                        // adds no text, leaving the element empty.
                        person.AddContent(4, referral.ReferrerEmail);
                        person.CloseElement();
                    });

                    RenderDetailsCard(content, 5, "Referred Customer", "0.25rem", person =>
                    {
                        person.OpenElement(0, "span");
                        person.AddContent(1, referral.ReferredCustomerName ?? "Unknown");
                        person.CloseElement();
                        person.OpenElement(2, "small");
                        person.AddAttribute(3, "style", "color: var(--rz-text-tertiary-color);");
                        person.AddContent(4, referral.ReferredCustomerEmail);
                        person.CloseElement();
                    });

                    // Both rewards go through the same row helper, so issued status shows the same
                    // check icon in both.
                    RenderDetailsCard(content, 6, "Rewards", "0.5rem", rows =>
                    {
                        RenderRewardDetail(rows, 0, "Referrer Reward:", CurrencyService.Format(referral.ReferrerReward), referral.ReferrerRewardIssued);
                        RenderRewardDetail(rows, 1, "Referred Reward:", CurrencyService.Format(referral.ReferredReward), referral.ReferredRewardIssued);
                    });

                    RenderDetailsCard(content, 7, "Timeline", "0.5rem", rows =>
                    {
                        RenderTimelineRow(rows, 0, "Created:", referral.CreatedAt.ToString("dd MMM yyyy HH:mm"));
                        // The deadline row appears only when a deadline is set. Its region number
                        // 1 keeps it apart from the Created row's 0.
                        if (referral.QualificationDeadline.HasValue)
                        {
                            RenderTimelineRow(rows, 1, "Deadline:", referral.QualificationDeadline.Value.ToString("dd MMM yyyy"));
                        }
                    });
                }));
                builder.CloseComponent();
            };
        }, new DialogOptions { Width = "450px" });
    }

    /// <summary>
    /// The caller's body becomes the inner stack's child content as its own fragment, so the caller
    /// numbers its frames from 0 regardless of the card's own numbers.
    /// </summary>
    private static void RenderDetailsCard(RenderTreeBuilder builder, int sequence, string title, string gap, RenderFragment body)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenCard>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenText>(2);
            card.AddAttribute(3, "TextStyle", TextStyle.Subtitle1);
            card.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, title)));
            card.CloseComponent();

            card.OpenComponent<RadzenStack>(6);
            card.AddAttribute(7, "Gap", gap);
            card.AddAttribute(8, "Style", "margin-top: 0.5rem;");
            card.AddAttribute(9, "ChildContent", body);
            card.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Puts the label on the left and the bold amount on the right, followed by a check icon when
    /// issued is true.
    /// </summary>
    private static void RenderRewardDetail(RenderTreeBuilder builder, int sequence, string label, string amount, bool issued)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenStack>(0);
        builder.AddAttribute(1, "Orientation", Orientation.Horizontal);
        builder.AddAttribute(2, "JustifyContent", JustifyContent.SpaceBetween);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenElement(4, "span");
            row.AddContent(5, label);
            row.CloseElement();

            row.OpenComponent<RadzenStack>(6);
            row.AddAttribute(7, "Orientation", Orientation.Horizontal);
            row.AddAttribute(8, "Gap", "0.5rem");
            row.AddAttribute(9, "ChildContent", (RenderFragment)(value =>
            {
                value.OpenElement(10, "strong");
                value.AddContent(11, amount);
                value.CloseElement();
                if (issued)
                {
                    value.OpenComponent<RadzenIcon>(12);
                    value.AddAttribute(13, "Icon", "check_circle");
                    value.AddAttribute(14, "Style", "color: #11998e;");
                    value.CloseComponent();
                }
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shows a label and a preformatted text value side by side, with no styling on either.
    /// </summary>
    private static void RenderTimelineRow(RenderTreeBuilder builder, int sequence, string label, string value)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenStack>(0);
        builder.AddAttribute(1, "Orientation", Orientation.Horizontal);
        builder.AddAttribute(2, "JustifyContent", JustifyContent.SpaceBetween);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenElement(4, "span");
            row.AddContent(5, label);
            row.CloseElement();
            row.OpenElement(6, "span");
            row.AddContent(7, value);
            row.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
