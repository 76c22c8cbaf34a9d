/*
 * Renders an admin page for loyalty accounts: summary stat cards, a per-tier breakdown, a
 * filterable and pageable accounts grid, and dialogs for tier details, transaction history, bonus
 * awards and point adjustments. The first render shows a spinner because isLoading starts true.
 * OnAfterRenderAsync then loads accounts, stats and tiers in turn and forces a second render.
 * Every fetch and change goes through CommerceApiClient, and results land in the private fields
 * that BuildRenderTree reads on each render. After a successful award or adjustment, accounts and
 * stats are reloaded so the grid and cards reflect the new balances, while tiers are never
 * reloaded.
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

/// <summary>
/// Loyalty program management page for administrators
/// </summary>
[Route("/commerce/admin/loyalty")]
public class LoyaltyManagement : ComponentBase
{
    /// <summary>
    /// The framework sets injected properties before the component's lifecycle methods run, so the
    /// null! initializer only quiets nullable warnings and is never the value seen at use.
    /// </summary>
    [Inject]
    private DialogService DialogService { get; set; } = null!;

    [Inject]
    private NotificationService NotificationService { get; set; } = null!;

    /// <summary>
    /// Every read and write of loyalty data on this page goes through this client: accounts, stats,
    /// tiers, transaction history, bonus awards and adjustments.
    /// </summary>
    [Inject]
    private CommerceApiClient ApiClient { get; set; } = null!;

    /// <summary>
    /// Used only to format monetary amounts: the Total Redeemed stat card and the Value column of
    /// the grid.
    /// </summary>
    [Inject]
    private CurrencyService CurrencyService { get; set; } = null!;

    /// <summary>
    /// Starts empty and is swapped wholesale by LoadAccounts. A failed load leaves the previous
    /// list in place rather than clearing it.
    /// </summary>
    private List<LoyaltyAccount> accounts = new();
    /// <summary>
    /// Filled once by LoadTiers at first render and read only by ShowTiersDialog. If that load
    /// fails or returns nothing, the dialog opens with no tier cards.
    /// </summary>
    private List<TierInfo> tiers = new();
    /// <summary>
    /// Starts true so the first render, before any data has arrived, shows the spinner instead of
    /// the "No loyalty accounts found" alert.
    /// </summary>
    private bool isLoading = true;

    // Filters
    private string? filterTier;
    /// <summary>
    /// The min and max point filters are bound to the numeric inputs but only reach the server when
    /// LoadAccounts runs: on the Search button, on a tier change, or after an award or adjustment.
    /// </summary>
    private int? filterMinPoints;
    private int? filterMaxPoints;
    /// <summary>
    /// Anonymous objects whose Text and Value members the tier dropdown reads by name through
    /// TextProperty and ValueProperty. The "All Tiers" entry carries a null Value, so picking it
    /// clears filterTier just as the clear button does.
    /// </summary>
    private List<object> tierOptions = new()
    {
        new { Text = "All Tiers", Value = (string?)null },
        new { Text = "Bronze", Value = "bronze" },
        new { Text = "Silver", Value = "silver" },
        new { Text = "Gold", Value = "gold" },
        new { Text = "Platinum", Value = "platinum" }
    };

    // Stats
    private LoyaltyStats? stats;

    /// <summary>
    /// Builds the whole page by hand with RenderTreeBuilder. Each nested RenderFragment lambda gets
    /// its own builder, so sequence numbers restart at 0 inside each one. Within one builder, each
    /// distinct call site keeps a fixed number so the diff can match frames between renders;
    /// branches that appear conditionally use their own numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sets the browser tab title through PageTitle, whose text is supplied as ChildContent.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Loyalty Program | Commerce Admin")));
        builder.CloseComponent();

        // The outer vertical stack holds, in order, the header row, the optional stats sections
        // and the accounts card, spaced 1.5rem apart.
        builder.OpenComponent<RadzenStack>(2);
        builder.AddComponentParameter(3, "Gap", "1.5rem");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(b =>
        {
            // Header
            b.OpenComponent<RadzenRow>(0);
            b.AddComponentParameter(1, "AlignItems", AlignItems.Center);
            b.AddComponentParameter(2, "JustifyContent", JustifyContent.SpaceBetween);
            // The header row puts the title and the "View Tiers" button at opposite ends through
            // SpaceBetween.
            b.AddAttribute(3, "ChildContent", (RenderFragment)(c =>
            {
                // In Radzen's 12-unit column grid, Size 12 with SizeMD 6 stacks the two header
                // halves on small screens and places them side by side from the medium breakpoint
                // up.
                c.OpenComponent<RadzenColumn>(0);
                c.AddComponentParameter(1, "Size", 12);
                c.AddComponentParameter(2, "SizeMD", 6);
                c.AddAttribute(3, "ChildContent", (RenderFragment)(d =>
                {
                    d.OpenComponent<RadzenText>(0);
                    d.AddComponentParameter(1, "TextStyle", TextStyle.H4);
                    d.AddComponentParameter(2, "Style", "margin: 0;");
                    d.AddAttribute(3, "ChildContent", (RenderFragment)(e => e.AddContent(0, "Loyalty Program")));
                    d.CloseComponent();
                }));
                c.CloseComponent();

                c.OpenComponent<RadzenColumn>(4);
                c.AddComponentParameter(5, "Size", 12);
                c.AddComponentParameter(6, "SizeMD", 6);
                c.AddComponentParameter(7, "Style", "text-align: right;");
                c.AddAttribute(8, "ChildContent", (RenderFragment)(d =>
                {
                    d.OpenComponent<RadzenButton>(0);
                    d.AddComponentParameter(1, "Text", "View Tiers");
                    d.AddComponentParameter(2, "Icon", "military_tech");
                    // Passing this as the receiver means that, once ShowTiersDialog finishes, this
                    // component is asked to re-render.
                    d.AddComponentParameter(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ShowTiersDialog));
                    d.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Light);
                    d.CloseComponent();
                }));
                c.CloseComponent();
            }));
            b.CloseComponent();

            // Stats
            if (stats is { } currentStats)
            {
                // Reached only when LoadStats has stored a non-null value. currentStats is a
                // non-null local copy that the nested lambdas capture, so a later change to the
                // stats field cannot swap data mid-render.
                b.OpenComponent<RadzenRow>(4);
                b.AddComponentParameter(5, "Gap", "1rem");
                b.AddAttribute(6, "ChildContent", (RenderFragment)(c =>
                {
                    c.OpenComponent<RadzenColumn>(0);
                    // Size 6 with SizeMD 3 gives two cards per row on small screens and all four
                    // in one row from medium up.
                    c.AddComponentParameter(1, "Size", 6);
                    c.AddComponentParameter(2, "SizeMD", 3);
                    c.AddAttribute(3, "ChildContent", (RenderFragment)(d =>
                    {
                        d.OpenComponent<RadzenCard>(0);
                        d.AddComponentParameter(1, "Style", "background: linear-gradient(135deg, #667eea 0%, #764ba2 100%); color: white;");
                        d.AddAttribute(2, "ChildContent", (RenderFragment)(e =>
                        {
                            e.OpenComponent<RadzenStack>(0);
                            e.AddComponentParameter(1, "AlignItems", AlignItems.Center);
                            e.AddComponentParameter(2, "Gap", "0.5rem");
                            e.AddAttribute(3, "ChildContent", (RenderFragment)(f =>
                            {
                                f.OpenComponent<RadzenText>(0);
                                f.AddComponentParameter(1, "TextStyle", TextStyle.H3);
                                f.AddComponentParameter(2, "Style", "margin: 0; color: white;");
                                // AddContent with a non-string value renders its ToString()
                                // output, so the account count appears without thousands
                                // separators, unlike the points card.
                                f.AddAttribute(3, "ChildContent", (RenderFragment)(g => g.AddContent(0, currentStats.TotalAccounts)));
                                f.CloseComponent();

                                f.OpenComponent<RadzenText>(4);
                                f.AddComponentParameter(5, "Style", "opacity: 0.9; color: white;");
                                f.AddAttribute(6, "ChildContent", (RenderFragment)(g => g.AddContent(0, "Total Accounts")));
                                f.CloseComponent();
                            }));
                            e.CloseComponent();
                        }));
                        d.CloseComponent();
                    }));
                    c.CloseComponent();

                    c.OpenComponent<RadzenColumn>(4);
                    c.AddComponentParameter(5, "Size", 6);
                    c.AddComponentParameter(6, "SizeMD", 3);
                    c.AddAttribute(7, "ChildContent", (RenderFragment)(d =>
                    {
                        d.OpenComponent<RadzenCard>(0);
                        d.AddComponentParameter(1, "Style", "background: linear-gradient(135deg, #11998e 0%, #38ef7d 100%); color: white;");
                        d.AddAttribute(2, "ChildContent", (RenderFragment)(e =>
                        {
                            e.OpenComponent<RadzenStack>(0);
                            e.AddComponentParameter(1, "AlignItems", AlignItems.Center);
                            e.AddComponentParameter(2, "Gap", "0.5rem");
                            e.AddAttribute(3, "ChildContent", (RenderFragment)(f =>
                            {
                                f.OpenComponent<RadzenText>(0);
                                f.AddComponentParameter(1, "TextStyle", TextStyle.H3);
                                f.AddComponentParameter(2, "Style", "margin: 0; color: white;");
                                f.AddAttribute(3, "ChildContent", (RenderFragment)(g => g.AddContent(0, currentStats.ActiveAccounts)));
                                f.CloseComponent();

                                f.OpenComponent<RadzenText>(4);
                                f.AddComponentParameter(5, "Style", "opacity: 0.9; color: white;");
                                f.AddAttribute(6, "ChildContent", (RenderFragment)(g => g.AddContent(0, "Active Accounts")));
                                f.CloseComponent();
                            }));
                            e.CloseComponent();
                        }));
                        d.CloseComponent();
                    }));
                    c.CloseComponent();

                    c.OpenComponent<RadzenColumn>(8);
                    c.AddComponentParameter(9, "Size", 6);
                    c.AddComponentParameter(10, "SizeMD", 3);
                    c.AddAttribute(11, "ChildContent", (RenderFragment)(d =>
                    {
                        d.OpenComponent<RadzenCard>(0);
                        d.AddComponentParameter(1, "Style", "background: linear-gradient(135deg, #f093fb 0%, #f5576c 100%); color: white;");
                        d.AddAttribute(2, "ChildContent", (RenderFragment)(e =>
                        {
                            e.OpenComponent<RadzenStack>(0);
                            e.AddComponentParameter(1, "AlignItems", AlignItems.Center);
                            e.AddComponentParameter(2, "Gap", "0.5rem");
                            e.AddAttribute(3, "ChildContent", (RenderFragment)(f =>
                            {
                                f.OpenComponent<RadzenText>(0);
                                f.AddComponentParameter(1, "TextStyle", TextStyle.H3);
                                f.AddComponentParameter(2, "Style", "margin: 0; color: white;");
                                // "N0" adds group separators and drops decimals according to the
                                // current culture, so 1234567 renders as "1,234,567" under an
                                // English culture.
                                f.AddAttribute(3, "ChildContent", (RenderFragment)(g => g.AddContent(0, currentStats.TotalPointsCirculating.ToString("N0"))));
                                f.CloseComponent();

                                f.OpenComponent<RadzenText>(4);
                                f.AddComponentParameter(5, "Style", "opacity: 0.9; color: white;");
                                f.AddAttribute(6, "ChildContent", (RenderFragment)(g => g.AddContent(0, "Points in Circulation")));
                                f.CloseComponent();
                            }));
                            e.CloseComponent();
                        }));
                        d.CloseComponent();
                    }));
                    c.CloseComponent();

                    c.OpenComponent<RadzenColumn>(12);
                    c.AddComponentParameter(13, "Size", 6);
                    c.AddComponentParameter(14, "SizeMD", 3);
                    c.AddAttribute(15, "ChildContent", (RenderFragment)(d =>
                    {
                        d.OpenComponent<RadzenCard>(0);
                        d.AddComponentParameter(1, "Style", "background: linear-gradient(135deg, #4facfe 0%, #00f2fe 100%); color: white;");
                        d.AddAttribute(2, "ChildContent", (RenderFragment)(e =>
                        {
                            e.OpenComponent<RadzenStack>(0);
                            e.AddComponentParameter(1, "AlignItems", AlignItems.Center);
                            e.AddComponentParameter(2, "Gap", "0.5rem");
                            e.AddAttribute(3, "ChildContent", (RenderFragment)(f =>
                            {
                                f.OpenComponent<RadzenText>(0);
                                f.AddComponentParameter(1, "TextStyle", TextStyle.H3);
                                f.AddComponentParameter(2, "Style", "margin: 0; color: white;");
                                // The formatting of the redeemed total is left entirely to
                                // CurrencyService.
                                f.AddAttribute(3, "ChildContent", (RenderFragment)(g => g.AddContent(0, CurrencyService.Format(currentStats.TotalValueRedeemed))));
                                f.CloseComponent();

                                f.OpenComponent<RadzenText>(4);
                                f.AddComponentParameter(5, "Style", "opacity: 0.9; color: white;");
                                f.AddAttribute(6, "ChildContent", (RenderFragment)(g => g.AddContent(0, "Total Redeemed")));
                                f.CloseComponent();
                            }));
                            e.CloseComponent();
                        }));
                        d.CloseComponent();
                    }));
                    c.CloseComponent();
                }));
                b.CloseComponent();

                // The tier breakdown card is skipped when the stats carry no tier entries, so an
                // empty card is never shown.
                if (currentStats.AccountsByTier.Any())
                {
                    b.OpenComponent<RadzenCard>(7);
                    b.AddAttribute(8, "ChildContent", (RenderFragment)(c =>
                    {
                        c.OpenComponent<RadzenText>(0);
                        c.AddComponentParameter(1, "TextStyle", TextStyle.Subtitle1);
                        c.AddComponentParameter(2, "Style", "margin-bottom: 1rem;");
                        c.AddAttribute(3, "ChildContent", (RenderFragment)(d => d.AddContent(0, "Accounts by Tier")));
                        c.CloseComponent();

                        c.OpenComponent<RadzenRow>(4);
                        c.AddComponentParameter(5, "Gap", "1rem");
                        c.AddAttribute(6, "ChildContent", (RenderFragment)(d =>
                        {
                            // Since C# 5, each foreach iteration has its own loop variable, so
                            // every column's lambda captures its own tier entry rather than the
                            // last one. All columns reuse the same sequence numbers, which Blazor
                            // diffs by position.
                            foreach (var tier in currentStats.AccountsByTier)
                            {
                                d.OpenComponent<RadzenColumn>(0);
                                d.AddComponentParameter(1, "Size", 6);
                                d.AddComponentParameter(2, "SizeMD", 3);
                                d.AddAttribute(3, "ChildContent", (RenderFragment)(e =>
                                {
                                    e.OpenComponent<RadzenStack>(0);
                                    e.AddComponentParameter(1, "AlignItems", AlignItems.Center);
                                    e.AddComponentParameter(2, "Gap", "0.25rem");
                                    e.AddAttribute(3, "ChildContent", (RenderFragment)(f =>
                                    {
                                        f.OpenComponent<RadzenText>(0);
                                        f.AddComponentParameter(1, "TextStyle", TextStyle.H5);
                                        f.AddComponentParameter(2, "Style", "margin: 0;");
                                        // The entry's Value is printed large, and its Key appears
                                        // beneath it.
                                        f.AddAttribute(3, "ChildContent", (RenderFragment)(g => g.AddContent(0, tier.Value)));
                                        f.CloseComponent();

                                        f.OpenComponent<RadzenText>(4);
                                        // The tier key picks the label color through GetTierColor,
                                        // and CSS capitalize changes only the display, for example
                                        // showing "gold" as "Gold".
                                        f.AddComponentParameter(5, "Style", $"text-transform: capitalize; color: {GetTierColor(tier.Key)};");
                                        f.AddAttribute(6, "ChildContent", (RenderFragment)(g => g.AddContent(0, tier.Key)));
                                        f.CloseComponent();
                                    }));
                                    e.CloseComponent();
                                }));
                                d.CloseComponent();
                            }
                        }));
                        c.CloseComponent();
                    }));
                    b.CloseComponent();
                }
            }

            // Accounts
            b.OpenComponent<RadzenCard>(9);
            // The accounts card always renders. Its stack holds the filter row first, then exactly
            // one of spinner, empty alert or grid.
            b.AddAttribute(10, "ChildContent", (RenderFragment)(c =>
            {
                c.OpenComponent<RadzenStack>(0);
                c.AddComponentParameter(1, "Gap", "1rem");
                c.AddAttribute(2, "ChildContent", (RenderFragment)(d =>
                {
                    d.OpenComponent<RadzenRow>(0);
                    d.AddComponentParameter(1, "AlignItems", AlignItems.Center);
                    d.AddComponentParameter(2, "Gap", "1rem");
                    d.AddAttribute(3, "ChildContent", (RenderFragment)(e =>
                    {
                        e.OpenComponent<RadzenColumn>(0);
                        e.AddComponentParameter(1, "Size", 12);
                        e.AddComponentParameter(2, "SizeMD", 3);
                        e.AddAttribute(3, "ChildContent", (RenderFragment)(f =>
                        {
                            // The generic type argument is string, matching the Value members in
                            // tierOptions, with null used for "no tier filter".
                            f.OpenComponent<RadzenDropDown<string>>(0);
                            f.AddComponentParameter(1, "Data", tierOptions);
                            f.AddComponentParameter(2, "TextProperty", "Text");
                            f.AddComponentParameter(3, "ValueProperty", "Value");
                            f.AddComponentParameter(4, "Placeholder", "Filter by tier");
                            f.AddComponentParameter(5, "Style", "width: 100%;");
                            f.AddComponentParameter(6, "AllowClear", true);
                            // Change reloads immediately with the current filters. It reads
                            // filterTier, which the ValueChanged callback below writes.
                            f.AddComponentParameter(7, "Change", EventCallback.Factory.Create<object>(this, _ => LoadAccounts()));
                            f.AddComponentParameter(8, "Value", filterTier);
                            // ValueChanged together with Value and ValueExpression is the
                            // hand-written form of @bind-Value. ValueExpression is what lets the
                            // component identify the bound field.
                            f.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, v => filterTier = v));
                            f.AddComponentParameter(10, "ValueExpression", (Expression<Func<string?>>)(() => filterTier));
                            f.CloseComponent();
                        }));
                        e.CloseComponent();

                        e.OpenComponent<RadzenColumn>(4);
                        e.AddComponentParameter(5, "Size", 12);
                        e.AddComponentParameter(6, "SizeMD", 3);
                        e.AddAttribute(7, "ChildContent", (RenderFragment)(f =>
                        {
                            // int? lets the box be empty, which leaves that bound unset and sends
                            // null to the API.
                            f.OpenComponent<RadzenNumeric<int?>>(0);
                            f.AddComponentParameter(1, "Placeholder", "Min points");
                            f.AddComponentParameter(2, "Style", "width: 100%;");
                            // Min is given as a decimal because Radzen's numeric component takes
                            // its bounds as decimals whatever the bound type. It stops typed
                            // values below zero.
                            f.AddComponentParameter(3, "Min", 0m);
                            f.AddComponentParameter(4, "Value", filterMinPoints);
                            f.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<int?>(this, v => filterMinPoints = v));
                            f.AddComponentParameter(6, "ValueExpression", (Expression<Func<int?>>)(() => filterMinPoints));
                            f.CloseComponent();
                        }));
                        e.CloseComponent();

                        e.OpenComponent<RadzenColumn>(8);
                        e.AddComponentParameter(9, "Size", 12);
                        e.AddComponentParameter(10, "SizeMD", 3);
                        e.AddAttribute(11, "ChildContent", (RenderFragment)(f =>
                        {
                            f.OpenComponent<RadzenNumeric<int?>>(0);
                            f.AddComponentParameter(1, "Placeholder", "Max points");
                            f.AddComponentParameter(2, "Style", "width: 100%;");
                            f.AddComponentParameter(3, "Min", 0m);
                            f.AddComponentParameter(4, "Value", filterMaxPoints);
                            f.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<int?>(this, v => filterMaxPoints = v));
                            f.AddComponentParameter(6, "ValueExpression", (Expression<Func<int?>>)(() => filterMaxPoints));
                            f.CloseComponent();
                        }));
                        e.CloseComponent();

                        e.OpenComponent<RadzenColumn>(12);
                        e.AddComponentParameter(13, "Size", 12);
                        e.AddComponentParameter(14, "SizeMD", 3);
                        e.AddComponentParameter(15, "Style", "text-align: right;");
                        e.AddAttribute(16, "ChildContent", (RenderFragment)(f =>
                        {
                            f.OpenComponent<RadzenButton>(0);
                            f.AddComponentParameter(1, "Text", "Search");
                            f.AddComponentParameter(2, "Icon", "search");
                            // This is the only way that changes to the min and max point inputs
                            // trigger a reload, because those inputs have no Change handler.
                            f.AddComponentParameter(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAccounts));
                            f.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Light);
                            f.CloseComponent();
                        }));
                        e.CloseComponent();
                    }));
                    d.CloseComponent();

                    // Loading wins over everything else, so the empty-list alert never flashes
                    // while a request is still in flight.
                    if (isLoading)
                    {
                        d.OpenComponent<RadzenStack>(4);
                        d.AddComponentParameter(5, "AlignItems", AlignItems.Center);
                        d.AddComponentParameter(6, "JustifyContent", JustifyContent.Center);
                        d.AddComponentParameter(7, "Style", "padding: 2rem;");
                        d.AddAttribute(8, "ChildContent", (RenderFragment)(e =>
                        {
                            e.OpenComponent<RadzenProgressBarCircular>(0);
                            e.AddComponentParameter(1, "ShowValue", false);
                            e.AddComponentParameter(2, "Mode", ProgressBarMode.Indeterminate);
                            e.CloseComponent();
                        }));
                        d.CloseComponent();
                    }
                    else if (accounts == null || !accounts.Any())
                    {
                        // Shown when a load returns no accounts or a null result, since
                        // LoadAccounts turns a null result into an empty list.
                        d.OpenComponent<RadzenAlert>(9);
                        d.AddComponentParameter(10, "AlertStyle", AlertStyle.Info);
                        d.AddComponentParameter(11, "Variant", Variant.Flat);
                        d.AddAttribute(12, "ChildContent", (RenderFragment)(e => e.AddMarkupContent(0, "No loyalty accounts found")));
                        d.CloseComponent();
                    }
                    else
                    {
                        // Sorting and paging run in the browser over whatever LoadAccounts
                        // returned. Built-in column filtering is off because the filter row above
                        // does filtering on the server.
                        d.OpenComponent<RadzenDataGrid<LoyaltyAccount>>(13);
                        d.AddComponentParameter(14, "Data", accounts);
                        d.AddComponentParameter(15, "AllowFiltering", false);
                        d.AddComponentParameter(16, "AllowSorting", true);
                        d.AddComponentParameter(17, "AllowPaging", true);
                        // Twenty rows per page, paged locally, so pages past the first cover only
                        // accounts already fetched.
                        d.AddComponentParameter(18, "PageSize", 20);
                        d.AddComponentParameter(19, "PagerHorizontalAlign", HorizontalAlign.Center);
                        d.AddAttribute(20, "Columns", (RenderFragment)(e =>
                        {
                            e.OpenComponent<RadzenDataGridColumn<LoyaltyAccount>>(0);
                            e.AddComponentParameter(1, "Property", "CustomerName");
                            e.AddComponentParameter(2, "Title", "Customer");
                            e.AddComponentParameter(3, "Width", "200px");
                            // Each column Template is a RenderFragment<LoyaltyAccount>. The grid
                            // calls it once per row with that row's account, and it returns the
                            // fragment that draws the cell.
                            e.AddAttribute(4, "Template", (RenderFragment<LoyaltyAccount>)(account => f =>
                            {
                                f.OpenComponent<RadzenStack>(0);
                                f.AddComponentParameter(1, "Gap", "0.25rem");
                                f.AddAttribute(2, "ChildContent", (RenderFragment)(g =>
                                {
                                    g.OpenElement(0, "span");
                                    // A null name shows as "Unknown", so the first line of the
                                    // cell is never blank because of a missing name.
                                    g.AddContent(1, account.CustomerName ?? "Unknown");
                                    g.CloseElement();
                                    // The email line is added only when present, so accounts
                                    // without one get a single-line cell.
                                    if (!string.IsNullOrEmpty(account.CustomerEmail))
                                    {
                                        g.OpenElement(2, "small");
                                        g.AddAttribute(3, "style", "color: var(--rz-text-tertiary-color);");
                                        g.AddContent(4, account.CustomerEmail);
                                        g.CloseElement();
                                    }
                                }));
                                f.CloseComponent();
                            }));
                            e.CloseComponent();

                            e.OpenComponent<RadzenDataGridColumn<LoyaltyAccount>>(5);
                            e.AddComponentParameter(6, "Property", "Tier");
                            e.AddComponentParameter(7, "Title", "Tier");
                            e.AddComponentParameter(8, "Width", "120px");
                            e.AddAttribute(9, "Template", (RenderFragment<LoyaltyAccount>)(account => f =>
                            {
                                f.OpenComponent<RadzenBadge>(0);
                                // Tier must be non-null here and in GetTierColor, because both
                                // call string methods on it directly.
                                f.AddComponentParameter(1, "Text", account.Tier.ToUpper());
                                f.AddComponentParameter(2, "Style", $"background-color: {GetTierColor(account.Tier)}; text-transform: uppercase;");
                                f.CloseComponent();
                            }));
                            e.CloseComponent();

                            e.OpenComponent<RadzenDataGridColumn<LoyaltyAccount>>(10);
                            e.AddComponentParameter(11, "Property", "PointsBalance");
                            e.AddComponentParameter(12, "Title", "Balance");
                            e.AddComponentParameter(13, "Width", "120px");
                            e.AddComponentParameter(14, "TextAlign", TextAlign.Right);
                            e.AddAttribute(15, "Template", (RenderFragment<LoyaltyAccount>)(account => f =>
                            {
                                f.OpenElement(0, "span");
                                f.AddAttribute(1, "style", "font-weight: 500; color: #11998e;");
                                // The balance uses the same culture-aware "N0" grouping as the
                                // stat cards. The bold, colored styling is fixed for every row.
                                f.AddContent(2, account.PointsBalance.ToString("N0"));
                                f.CloseElement();
                            }));
                            e.CloseComponent();

                            e.OpenComponent<RadzenDataGridColumn<LoyaltyAccount>>(16);
                            e.AddComponentParameter(17, "Property", "LifetimePointsEarned");
                            e.AddComponentParameter(18, "Title", "Lifetime");
                            e.AddComponentParameter(19, "Width", "120px");
                            e.AddComponentParameter(20, "TextAlign", TextAlign.Right);
                            e.AddAttribute(21, "Template", (RenderFragment<LoyaltyAccount>)(account => f =>
                                f.AddContent(0, account.LifetimePointsEarned.ToString("N0"))));
                            e.CloseComponent();

                            e.OpenComponent<RadzenDataGridColumn<LoyaltyAccount>>(22);
                            e.AddComponentParameter(23, "Property", "PointsValue");
                            e.AddComponentParameter(24, "Title", "Value");
                            e.AddComponentParameter(25, "Width", "100px");
                            e.AddComponentParameter(26, "TextAlign", TextAlign.Right);
                            e.AddAttribute(27, "Template", (RenderFragment<LoyaltyAccount>)(account => f =>
                                f.AddContent(0, CurrencyService.Format(account.PointsValue))));
                            e.CloseComponent();

                            e.OpenComponent<RadzenDataGridColumn<LoyaltyAccount>>(28);
                            e.AddComponentParameter(29, "Property", "IsActive");
                            e.AddComponentParameter(30, "Title", "Status");
                            e.AddComponentParameter(31, "Width", "100px");
                            e.AddAttribute(32, "Template", (RenderFragment<LoyaltyAccount>)(account => f =>
                            {
                                // The badges for the two states use different sequence numbers, so
                                // the diff treats a change in status as replacing one badge with
                                // the other.
                                if (account.IsActive)
                                {
                                    f.OpenComponent<RadzenBadge>(0);
                                    f.AddComponentParameter(1, "BadgeStyle", BadgeStyle.Success);
                                    f.AddComponentParameter(2, "Text", "Active");
                                    f.CloseComponent();
                                }
                                else
                                {
                                    f.OpenComponent<RadzenBadge>(3);
                                    f.AddComponentParameter(4, "BadgeStyle", BadgeStyle.Danger);
                                    f.AddComponentParameter(5, "Text", "Inactive");
                                    f.CloseComponent();
                                }
                            }));
                            e.CloseComponent();

                            e.OpenComponent<RadzenDataGridColumn<LoyaltyAccount>>(33);
                            e.AddComponentParameter(34, "Property", "CreatedAt");
                            e.AddComponentParameter(35, "Title", "Joined");
                            e.AddComponentParameter(36, "Width", "120px");
                            e.AddAttribute(37, "Template", (RenderFragment<LoyaltyAccount>)(account => f =>
                                f.AddContent(0, account.CreatedAt.ToString("dd MMM yyyy"))));
                            e.CloseComponent();

                            e.OpenComponent<RadzenDataGridColumn<LoyaltyAccount>>(38);
                            e.AddComponentParameter(39, "Title", "Actions");
                            e.AddComponentParameter(40, "Width", "140px");
                            e.AddComponentParameter(41, "TextAlign", TextAlign.Center);
                            // The Actions column has no Property, and sorting is switched off so
                            // the grid does not try to sort it.
                            e.AddComponentParameter(42, "Sortable", false);
                            e.AddAttribute(43, "Template", (RenderFragment<LoyaltyAccount>)(account => f =>
                            {
                                f.OpenComponent<RadzenStack>(0);
                                f.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
                                f.AddComponentParameter(2, "Gap", "0.25rem");
                                f.AddComponentParameter(3, "JustifyContent", JustifyContent.Center);
                                f.AddAttribute(4, "ChildContent", (RenderFragment)(g =>
                                {
                                    g.OpenComponent<RadzenButton>(0);
                                    g.AddComponentParameter(1, "Icon", "history");
                                    g.AddComponentParameter(2, "Size", ButtonSize.Small);
                                    g.AddComponentParameter(3, "ButtonStyle", ButtonStyle.Light);
                                    // Each button's lambda captures the row's account, so a click
                                    // acts on that row even after the grid pages or re-sorts.
                                    g.AddComponentParameter(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewTransactions(account)));
                                    g.AddComponentParameter(5, "title", "View Transactions");
                                    g.CloseComponent();

                                    g.OpenComponent<RadzenButton>(6);
                                    g.AddComponentParameter(7, "Icon", "add_circle");
                                    g.AddComponentParameter(8, "Size", ButtonSize.Small);
                                    g.AddComponentParameter(9, "ButtonStyle", ButtonStyle.Success);
                                    g.AddComponentParameter(10, "Variant", Variant.Text);
                                    g.AddComponentParameter(11, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => AwardPoints(account)));
                                    g.AddComponentParameter(12, "title", "Award Points");
                                    g.CloseComponent();

                                    g.OpenComponent<RadzenButton>(13);
                                    g.AddComponentParameter(14, "Icon", "tune");
                                    g.AddComponentParameter(15, "Size", ButtonSize.Small);
                                    g.AddComponentParameter(16, "ButtonStyle", ButtonStyle.Info);
                                    g.AddComponentParameter(17, "Variant", Variant.Text);
                                    g.AddComponentParameter(18, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => AdjustPoints(account)));
                                    g.AddComponentParameter(19, "title", "Adjust Points");
                                    g.CloseComponent();
                                }));
                                f.CloseComponent();
                            }));
                            e.CloseComponent();
                        }));
                        d.CloseComponent();
                    }
                }));
                c.CloseComponent();
            }));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Data is loaded after the first render, not during initialization. The page therefore appears
    /// at once with its spinner, and the loads run after that.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The three loads run one after another. Accounts come first, so the grid is settled
            // before stats and tiers, which fail silently.
            await LoadAccounts();
            await LoadStats();
            await LoadTiers();
            // OnAfterRenderAsync does not trigger a render on its own, so without this call the
            // fetched data would not appear until some other event re-rendered the page.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Fetches the account list using the three current filter fields and stores it for the grid.
    /// Called at first render, from the tier dropdown's Change, from the Search button, and after a
    /// successful award or adjustment.
    /// </summary>
    private async Task LoadAccounts()
    {
        // When LoadAccounts runs from an event callback, the framework re-renders when the handler
        // first awaits, so the spinner replaces the grid while the request is pending. At first
        // render there is no such render, so the flag only matters on the later one.
        isLoading = true;
        try
        {
            // The tier, minimum and maximum filters go in as given, with null meaning no
            // restriction. The other arguments are fixed, so each request differs only by the
            // three filters.
            var result = await ApiClient.GetLoyaltyAccountsAsync(
                filterTier,
                null,
                filterMinPoints,
                filterMaxPoints,
                1,
                100,
                "createdAt",
                true);
            // A null response, or one with null Accounts, becomes an empty list, which sends the
            // page to the "No loyalty accounts found" alert rather than failing.
            accounts = result?.Accounts ?? new();
        }
        catch (Exception)
        {
            // Any exception only raises an error toast. accounts keeps whatever it held before, so
            // the grid may still show the results of the last successful load.
            NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to load loyalty accounts");
        }
        finally
        {
            // Cleared in finally so that a failed request cannot leave the spinner up for good.
            isLoading = false;
        }
    }

    /// <summary>
    /// Any failure is swallowed and stats keeps its previous value. At first load that value is
    /// null, which hides both stat sections.
    /// </summary>
    private async Task LoadStats()
    {
        try
        {
            stats = await ApiClient.GetLoyaltyStatsAsync();
        }
        catch
        {
            // Stats are optional
        }
    }

    /// <summary>
    /// Any failure is swallowed, leaving tiers as it was, an empty list at first load, so the tiers
    /// dialog simply shows no cards.
    /// </summary>
    private async Task LoadTiers()
    {
        try
        {
            tiers = await ApiClient.GetLoyaltyTiersAsync();
        }
        catch
        {
            // Tiers are optional
        }
    }

    /// <summary>
    /// Maps a tier name to a fixed CSS color, ignoring case, so "Gold" and "GOLD" both give
    /// "#ffd700". Any unrecognized name falls back to "#667eea".
    /// </summary>
    private string GetTierColor(string tier) => tier.ToLower() switch
    {
        "bronze" => "#cd7f32",
        "silver" => "#c0c0c0",
        "gold" => "#ffd700",
        "platinum" => "#e5e4e2",
        _ => "#667eea"
    };

    /// <summary>
    /// Opens a dialog listing each tier from the tiers field. It fetches nothing itself, so it
    /// shows what LoadTiers got at first render.
    /// </summary>
    private async Task ShowTiersDialog()
    {
        await DialogService.OpenAsync("Loyalty Tiers", ds => builder =>
        {
            builder.OpenComponent<RadzenStack>(0);
            builder.AddComponentParameter(1, "Gap", "1rem");
            builder.AddComponentParameter(2, "Style", "padding: 1rem;");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
            {
                // One card per tier in the order LoadTiers returned them. As with the grid, the
                // captured foreach variable is separate for each card.
                foreach (var tier in tiers)
                {
                    b.OpenComponent<RadzenCard>(0);
                    b.AddAttribute(1, "ChildContent", (RenderFragment)(c =>
                    {
                        c.OpenComponent<RadzenStack>(0);
                        c.AddComponentParameter(1, "Gap", "0.5rem");
                        c.AddAttribute(2, "ChildContent", (RenderFragment)(d =>
                        {
                            d.OpenComponent<RadzenStack>(0);
                            d.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
                            d.AddComponentParameter(2, "AlignItems", AlignItems.Center);
                            d.AddComponentParameter(3, "Gap", "0.5rem");
                            d.AddAttribute(4, "ChildContent", (RenderFragment)(e =>
                            {
                                e.OpenComponent<RadzenIcon>(0);
                                e.AddComponentParameter(1, "Icon", "military_tech");
                                // The tier icon takes its color from GetTierColor using the tier's
                                // Name, matched without regard to case as in the grid badges.
                                e.AddComponentParameter(2, "Style", $"color: {GetTierColor(tier.Name)};");
                                e.CloseComponent();

                                e.OpenComponent<RadzenText>(3);
                                e.AddComponentParameter(4, "TextStyle", TextStyle.H6);
                                e.AddComponentParameter(5, "Style", "margin: 0; text-transform: capitalize;");
                                e.AddAttribute(6, "ChildContent", (RenderFragment)(f => f.AddContent(0, tier.Name)));
                                e.CloseComponent();

                                e.OpenComponent<RadzenText>(7);
                                e.AddComponentParameter(8, "Style", "color: var(--rz-text-tertiary-color);");
                                e.AddAttribute(9, "ChildContent", (RenderFragment)(f =>
                                {
                                    f.AddContent(0, "(");
                                    // The threshold is built from three pieces, so 5000 with an
                                    // English culture reads "(5,000+ points)".
                                    f.AddContent(1, tier.MinimumLifetimePoints.ToString("N0"));
                                    f.AddContent(2, "+ points)");
                                }));
                                e.CloseComponent();
                            }));
                            d.CloseComponent();

                            d.OpenComponent<RadzenText>(5);
                            d.AddAttribute(6, "ChildContent", (RenderFragment)(e => e.AddContent(0, tier.Description)));
                            d.CloseComponent();

                            d.OpenComponent<RadzenText>(7);
                            d.AddComponentParameter(8, "Style", "font-weight: 500;");
                            d.AddAttribute(9, "ChildContent", (RenderFragment)(e =>
                            {
                                e.AddContent(0, "Points Multiplier: ");
                                // The "0.0" format always shows one decimal place, so 1.5 reads
                                // "1.5x" and 2 reads "2.0x".
                                e.AddContent(1, tier.PointsMultiplier.ToString("0.0"));
                                e.AddContent(2, "x");
                            }));
                            d.CloseComponent();

                            // The benefits list is added only when the tier has entries, so an
                            // empty list produces no empty stack. Benefits itself must not be
                            // null.
                            if (tier.Benefits.Any())
                            {
                                d.OpenComponent<RadzenStack>(10);
                                d.AddComponentParameter(11, "Gap", "0.25rem");
                                d.AddAttribute(12, "ChildContent", (RenderFragment)(e =>
                                {
                                    foreach (var benefit in tier.Benefits)
                                    {
                                        e.OpenComponent<RadzenStack>(0);
                                        e.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
                                        e.AddComponentParameter(2, "Gap", "0.5rem");
                                        e.AddAttribute(3, "ChildContent", (RenderFragment)(f =>
                                        {
                                            f.OpenComponent<RadzenIcon>(0);
                                            f.AddComponentParameter(1, "Icon", "check");
                                            f.AddComponentParameter(2, "Style", "color: #11998e;");
                                            f.CloseComponent();
                                            f.OpenElement(3, "span");
                                            f.AddContent(4, benefit);
                                            f.CloseElement();
                                        }));
                                        e.CloseComponent();
                                    }
                                }));
                                d.CloseComponent();
                            }
                        }));
                        c.CloseComponent();
                    }));
                    b.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }, new DialogOptions { Width = "500px", Height = "auto" });
    }

    /// <summary>
    /// Fetches the account's history on each click, with no caching, and shows it newest first in a
    /// scrolling dialog. The fixed 50 is passed through to the API unchanged.
    /// </summary>
    private async Task ViewTransactions(LoyaltyAccount account)
    {
        var detail = await ApiClient.GetLoyaltyAccountWithTransactionsAsync(account.CustomerId, 50);
        // A null detail opens no dialog and shows no message, so the click appears to do nothing.
        if (detail != null)
        {
            await DialogService.OpenAsync($"Transactions - {account.CustomerName ?? "Customer"}",
                ds => builder =>
                {
                    builder.OpenComponent<RadzenStack>(0);
                    builder.AddComponentParameter(1, "Gap", "1rem");
                    builder.AddComponentParameter(2, "Style", "padding: 1rem; max-height: 400px; overflow: auto;");
                    builder.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
                    {
                        // An account with no transactions gets a single info alert in place of the
                        // list.
                        if (!detail.Transactions.Any())
                        {
                            b.OpenComponent<RadzenAlert>(0);
                            b.AddComponentParameter(1, "AlertStyle", AlertStyle.Info);
                            b.AddAttribute(2, "ChildContent", (RenderFragment)(c => c.AddContent(0, "No transactions found")));
                            b.CloseComponent();
                        }
                        else
                        {
                            // Sorted here by CreatedAt, newest first, so the order does not depend
                            // on the order the API returns.
                            foreach (var tx in detail.Transactions.OrderByDescending(t => t.CreatedAt))
                            {
                                b.OpenComponent<RadzenCard>(0);
                                b.AddComponentParameter(1, "Style", "padding: 0.75rem;");
                                b.AddAttribute(2, "ChildContent", (RenderFragment)(c =>
                                {
                                    c.OpenComponent<RadzenStack>(0);
                                    c.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
                                    c.AddComponentParameter(2, "JustifyContent", JustifyContent.SpaceBetween);
                                    c.AddComponentParameter(3, "AlignItems", AlignItems.Center);
                                    c.AddAttribute(4, "ChildContent", (RenderFragment)(d =>
                                    {
                                        d.OpenComponent<RadzenStack>(0);
                                        d.AddComponentParameter(1, "Gap", "0.25rem");
                                        d.AddAttribute(2, "ChildContent", (RenderFragment)(e =>
                                        {
                                            e.OpenElement(0, "span");
                                            e.AddAttribute(1, "style", "font-weight: 500;");
                                            e.AddContent(2, tx.Description);
                                            e.CloseElement();
                                            e.OpenElement(3, "small");
                                            e.AddAttribute(4, "style", "color: var(--rz-text-tertiary-color);");
                                            e.AddContent(5, tx.CreatedAt.ToString("dd MMM yyyy HH:mm"));
                                            e.CloseElement();
                                        }));
                                        d.CloseComponent();

                                        d.OpenElement(3, "span");
                                        // Zero and positive amounts are green and negatives red,
                                        // with zero counted as a gain.
                                        d.AddAttribute(4, "style", $"font-weight: 500; color: {(tx.Points >= 0 ? "#11998e" : "#f5576c")};");
                                        // A "+" is prepended only for non-negative amounts.
                                        // Negatives already carry a minus sign from their own
                                        // formatting, so 30 shows "+30", -30 shows "-30" and 0
                                        // shows "+0".
                                        d.AddContent(5, tx.Points >= 0 ? "+" : "");
                                        d.AddContent(6, tx.Points);
                                        d.CloseElement();
                                    }));
                                    c.CloseComponent();
                                }));
                                b.CloseComponent();
                            }
                        }
                    }));
                    builder.CloseComponent();
                }, new DialogOptions { Width = "500px", Height = "500px" });
        }
    }

    /// <summary>
    /// Collects a positive amount and a reason in a modal, then calls the bonus endpoint only if
    /// all checks pass. A dismissal or incomplete input closes the dialog with no request and no
    /// message.
    /// </summary>
    private async Task AwardPoints(LoyaltyAccount account)
    {
        // These locals are captured by the dialog's closures. The ValueChanged callbacks write
        // them while the dialog is open, and the code after the await reads their final values.
        var points = 0;
        var reason = "";

        var result = await DialogService.OpenAsync("Award Bonus Points", ds => builder =>
        {
            builder.OpenComponent<RadzenStack>(0);
            builder.AddComponentParameter(1, "Gap", "1rem");
            builder.AddComponentParameter(2, "Style", "padding: 1rem;");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
            {
                // Points input
                b.OpenComponent<RadzenFormField>(0);
                b.AddComponentParameter(1, "Text", "Points to Award");
                b.AddComponentParameter(2, "Style", "width: 100%;");
                b.AddAttribute(3, "ChildContent", (RenderFragment)(c =>
                {
                    c.OpenComponent<RadzenNumeric<int>>(0);
                    // Min 1 keeps typed values at one or above. The starting value is still 0, so
                    // the later points > 0 check rejects an untouched field.
                    c.AddComponentParameter(1, "Min", 1m);
                    c.AddComponentParameter(2, "Style", "width: 100%;");
                    c.AddComponentParameter(3, "Value", points);
                    c.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<int>(this, v => points = v));
                    c.AddComponentParameter(5, "ValueExpression", (Expression<Func<int>>)(() => points));
                    c.CloseComponent();
                }));
                b.CloseComponent();

                // Reason input
                b.OpenComponent<RadzenFormField>(5);
                b.AddComponentParameter(6, "Text", "Reason");
                b.AddComponentParameter(7, "Style", "width: 100%;");
                b.AddAttribute(8, "ChildContent", (RenderFragment)(c =>
                {
                    c.OpenComponent<RadzenTextBox>(0);
                    c.AddComponentParameter(1, "Style", "width: 100%;");
                    c.AddComponentParameter(2, "Placeholder", "e.g., Promotional bonus");
                    c.AddComponentParameter(3, "Value", reason);
                    c.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, v => reason = v));
                    c.AddComponentParameter(5, "ValueExpression", (Expression<Func<string>>)(() => reason));
                    c.CloseComponent();
                }));
                b.CloseComponent();

                // Buttons
                b.OpenComponent<RadzenStack>(10);
                b.AddComponentParameter(11, "Orientation", Orientation.Horizontal);
                b.AddComponentParameter(12, "Gap", "0.5rem");
                b.AddComponentParameter(13, "JustifyContent", JustifyContent.End);
                b.AddAttribute(14, "ChildContent", (RenderFragment)(c =>
                {
                    c.OpenComponent<RadzenButton>(0);
                    c.AddComponentParameter(1, "Text", "Cancel");
                    c.AddComponentParameter(2, "ButtonStyle", ButtonStyle.Light);
                    // Close hands its argument back as the result of OpenAsync: false for Cancel,
                    // true for Award.
                    c.AddComponentParameter(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ds.Close(false)));
                    c.CloseComponent();

                    c.OpenComponent<RadzenButton>(4);
                    c.AddComponentParameter(5, "Text", "Award");
                    c.AddComponentParameter(6, "ButtonStyle", ButtonStyle.Success);
                    c.AddComponentParameter(7, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ds.Close(true)));
                    c.CloseComponent();
                }));
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }, new DialogOptions { Width = "400px" });

        // Proceeds only on an explicit true from the Award button, with at least one point and a
        // non-empty reason. A dialog closed any other way gives a result that is not true and is
        // ignored.
        if (result == true && points > 0 && !string.IsNullOrEmpty(reason))
        {
            // Any non-null response counts as success, and a null one triggers the error toast.
            var success = await ApiClient.AwardBonusPointsAsync(account.CustomerId, points, reason);
            if (success != null)
            {
                NotificationService.Notify(NotificationSeverity.Success, "Success", $"Awarded {points} points");
                // Accounts and stats are reloaded so the balance in the grid and the circulation
                // totals include the award. Tiers are not reloaded.
                await LoadAccounts();
                await LoadStats();
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to award points");
            }
        }
    }

    /// <summary>
    /// Works like AwardPoints but allows negative amounts to deduct points, and calls the
    /// adjustment endpoint.
    /// </summary>
    private async Task AdjustPoints(LoyaltyAccount account)
    {
        var points = 0;
        var reason = "";

        var result = await DialogService.OpenAsync("Adjust Points", ds => builder =>
        {
            builder.OpenComponent<RadzenStack>(0);
            builder.AddComponentParameter(1, "Gap", "1rem");
            builder.AddComponentParameter(2, "Style", "padding: 1rem;");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
            {
                // The warning is the only in-dialog hint that deductions are entered as negative
                // numbers.
                b.OpenComponent<RadzenAlert>(0);
                b.AddComponentParameter(1, "AlertStyle", AlertStyle.Warning);
                b.AddComponentParameter(2, "Variant", Variant.Flat);
                b.AddAttribute(3, "ChildContent", (RenderFragment)(c => c.AddMarkupContent(0,
                    "Use negative values to deduct points")));
                b.CloseComponent();

                // Points input
                b.OpenComponent<RadzenFormField>(4);
                b.AddComponentParameter(5, "Text", "Point Adjustment");
                b.AddComponentParameter(6, "Style", "width: 100%;");
                b.AddAttribute(7, "ChildContent", (RenderFragment)(c =>
                {
                    // No Min is set, unlike the award dialog, so both signs can be entered.
                    // Nothing here limits a deduction to the account's current balance.
                    c.OpenComponent<RadzenNumeric<int>>(0);
                    c.AddComponentParameter(1, "Style", "width: 100%;");
                    c.AddComponentParameter(2, "Value", points);
                    c.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<int>(this, v => points = v));
                    c.AddComponentParameter(4, "ValueExpression", (Expression<Func<int>>)(() => points));
                    c.CloseComponent();
                }));
                b.CloseComponent();

                // Reason input
                b.OpenComponent<RadzenFormField>(8);
                b.AddComponentParameter(9, "Text", "Reason");
                b.AddComponentParameter(10, "Style", "width: 100%;");
                b.AddAttribute(11, "ChildContent", (RenderFragment)(c =>
                {
                    c.OpenComponent<RadzenTextBox>(0);
                    c.AddComponentParameter(1, "Style", "width: 100%;");
                    c.AddComponentParameter(2, "Placeholder", "e.g., Correction, refund");
                    c.AddComponentParameter(3, "Value", reason);
                    c.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, v => reason = v));
                    c.AddComponentParameter(5, "ValueExpression", (Expression<Func<string>>)(() => reason));
                    c.CloseComponent();
                }));
                b.CloseComponent();

                // Buttons
                b.OpenComponent<RadzenStack>(12);
                b.AddComponentParameter(13, "Orientation", Orientation.Horizontal);
                b.AddComponentParameter(14, "Gap", "0.5rem");
                b.AddComponentParameter(15, "JustifyContent", JustifyContent.End);
                b.AddAttribute(16, "ChildContent", (RenderFragment)(c =>
                {
                    c.OpenComponent<RadzenButton>(0);
                    c.AddComponentParameter(1, "Text", "Cancel");
                    c.AddComponentParameter(2, "ButtonStyle", ButtonStyle.Light);
                    c.AddComponentParameter(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ds.Close(false)));
                    c.CloseComponent();

                    c.OpenComponent<RadzenButton>(4);
                    c.AddComponentParameter(5, "Text", "Adjust");
                    c.AddComponentParameter(6, "ButtonStyle", ButtonStyle.Primary);
                    c.AddComponentParameter(7, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ds.Close(true)));
                    c.CloseComponent();
                }));
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }, new DialogOptions { Width = "400px" });

        // Any non-zero amount is accepted, for example -250 for a deduction or 100 for a credit.
        // Zero or an empty reason drops the request without a message.
        if (result == true && points != 0 && !string.IsNullOrEmpty(reason))
        {
            var success = await ApiClient.AdjustLoyaltyPointsAsync(account.CustomerId, points, reason);
            if (success != null)
            {
                // The toast repeats the signed amount as entered, so a deduction of 250 reads
                // "Points adjusted by -250". Accounts and stats are then reloaded, as after an
                // award.
                NotificationService.Notify(NotificationSeverity.Success, "Success", $"Points adjusted by {points}");
                await LoadAccounts();
                await LoadStats();
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to adjust points");
            }
        }
    }
}
