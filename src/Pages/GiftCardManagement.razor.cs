/*
 * Renders an admin page for gift cards: a paged, sortable grid with summary tiles, a text search
 * and a status filter, from which an operator can create, inspect, deactivate and reactivate
 * cards. The page is built directly with RenderTreeBuilder instead of markup. After the first
 * render it loads every card into allCards and the summary figures into stats. FilterCards derives
 * filteredCards from allCards, searchTerm and filterStatus, and the grid binds only to
 * filteredCards. Each action that changes a card goes through the API client and, on success,
 * reloads cards and then stats so both show the change.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using MelnoLia.Commerce.Admin.Components;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Pages;

/// <summary>
/// Routable page component whose builder methods stand in for a template, so every element and
/// attribute below is emitted by hand.
/// </summary>
[Route("/commerce/admin/gift-cards")]
public class GiftCardManagement : ComponentBase
{
    /// <summary>
    /// The framework assigns injected services before lifecycle methods run; default! only silences
    /// the nullable warning until then.
    /// </summary>
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private CommerceApiClient ApiClient { get; set; } = default!;
    [Inject] private CurrencyService CurrencyService { get; set; } = default!;

    /// <summary>
    /// Holds the full result of the last successful load, kept apart from filteredCards so that
    /// search and status changes re-filter in memory without another API call; a failed load leaves
    /// the previous list here.
    /// </summary>
    private List<GiftCard> allCards = new();
    private List<GiftCard> filteredCards = new();
    /// <summary>
    /// Starts true so the first render, which happens before OnAfterRenderAsync starts loading,
    /// shows the spinner instead of the empty-list alert.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// An empty string means no text filter; FilterCards also ignores a term that is only
    /// whitespace.
    /// </summary>
    private string searchTerm = "";
    /// <summary>
    /// Stays null until LoadStats succeeds; while it is null the stat tiles are left out entirely.
    /// </summary>
    private GiftCardStats? stats;

    /// <summary>
    /// The "All" Value is cast to string? so that it can carry null, and every entry binds to the
    /// string-typed dropdown.
    /// </summary>
    private List<object> statusOptions = new()
    {
        new { Text = "All", Value = (string?)null },
        new { Text = "Active", Value = "active" },
        new { Text = "Inactive", Value = "inactive" },
        new { Text = "Expired", Value = "expired" },
        new { Text = "Fully Redeemed", Value = "redeemed" }
    };
    /// <summary>
    /// Null or empty means no status filter; otherwise it holds one of the Value strings from
    /// statusOptions, matched by the switch in FilterCards.
    /// </summary>
    private string? filterStatus;

    /// <summary>
    /// Page title, then a stack holding the header, the stats row when stats is present, and the
    /// card list. The integer arguments are the sequence numbers the renderer uses to match frames
    /// between renders, which is why they are fixed literals and never computed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, "Gift Card Management | Commerce Admin");
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(3);
        builder.AddAttribute(4, "Gap", "1.5rem");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            RenderHeader(content);
            // This check stops RenderStats from dereferencing stats before the first successful
            // load or after LoadStats has failed.
            if (stats is not null)
            {
                RenderStats(content);
            }
            RenderCardList(content);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Title on the left and create button on the right from the medium breakpoint up; with Size
    /// 12, each column takes a full row on small screens.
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
                column.AddAttribute(11, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(12, "Gift Card Management");
                }));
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
                column.AddAttribute(19, "Text", "Create Gift Card");
                column.AddAttribute(20, "Icon", "add_card");
                // Because the callback is bound with this as its receiver, the component
                // re-renders after ShowCreateDialog's task completes, so the reloaded list appears
                // without an explicit StateHasChanged.
                column.AddAttribute(21, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ShowCreateDialog));
                column.AddAttribute(22, "ButtonStyle", ButtonStyle.Primary);
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds four tiles. Counts are passed as raw numbers and money totals are first formatted
    /// through CurrencyService, which is why RenderStatCard takes the value as object.
    /// </summary>
    private void RenderStats(RenderTreeBuilder builder)
    {
        // This method is only called when stats is non-null. The local keeps that instance for the
        // row's ChildContent fragment, which runs when the row renders, not now.
        var current = stats!;

        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "Gap", "1rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
        {
            RenderStatCard(row, "linear-gradient(135deg, #667eea 0%, #764ba2 100%)", current.TotalCards, "Total Cards");
            RenderStatCard(row, "linear-gradient(135deg, #11998e 0%, #38ef7d 100%)", current.ActiveCards, "Active Cards");
            RenderStatCard(row, "linear-gradient(135deg, #f093fb 0%, #f5576c 100%)", CurrencyService.Format(current.TotalValueIssued), "Total Issued");
            RenderStatCard(row, "linear-gradient(135deg, #4facfe 0%, #00f2fe 100%)", CurrencyService.Format(current.OutstandingLiability), "Outstanding");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Static, so everything it shows arrives as arguments and no component state is read. Size 6
    /// with SizeMD 3 gives two tiles per row on small screens and four from medium up.
    /// </summary>
    private static void RenderStatCard(RenderTreeBuilder builder, string background, object value, string label)
    {
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddAttribute(1, "Size", 6);
        builder.AddAttribute(2, "SizeMD", 3);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenCard>(4);
            column.AddAttribute(5, "Style", $"background: {background}; color: white;");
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
                    stack.AddAttribute(14, "ChildContent", (RenderFragment)(text =>
                    {
                        // AddContent with an object writes its string form, so an int 42 renders
                        // as 42 and a preformatted currency string is shown unchanged.
                        text.AddContent(15, value);
                    }));
                    stack.CloseComponent();

                    stack.OpenComponent<RadzenText>(16);
                    stack.AddAttribute(17, "Style", "opacity: 0.9; color: white;");
                    stack.AddAttribute(18, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(19, label);
                    }));
                    stack.CloseComponent();
                }));
                card.CloseComponent();
            }));
            column.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The toolbar is always shown, even while loading, followed by exactly one of three things:
    /// the spinner while isLoading, an info alert when filteredCards is empty, or the grid.
    /// </summary>
    private void RenderCardList(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<RadzenStack>(2);
            panel.AddAttribute(3, "Gap", "1rem");
            panel.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                RenderToolbar(stack);

                if (isLoading)
                {
                    stack.OpenComponent<RadzenStack>(5);
                    stack.AddAttribute(6, "AlignItems", AlignItems.Center);
                    stack.AddAttribute(7, "JustifyContent", JustifyContent.Center);
                    stack.AddAttribute(8, "Style", "padding: 2rem;");
                    stack.AddAttribute(9, "ChildContent", (RenderFragment)(loading =>
                    {
                        loading.OpenComponent<RadzenProgressBarCircular>(10);
                        loading.AddAttribute(11, "ShowValue", false);
                        loading.AddAttribute(12, "Mode", ProgressBarMode.Indeterminate);
                        loading.CloseComponent();
                    }));
                    stack.CloseComponent();
                }
                else if (!filteredCards.Any())
                {
                    // Reached both when the API returned no cards and when search or status
                    // filtering removed every card; the message is the same in both cases.
                    stack.OpenComponent<RadzenAlert>(13);
                    stack.AddAttribute(14, "AlertStyle", AlertStyle.Info);
                    stack.AddAttribute(15, "Variant", Variant.Flat);
                    stack.AddAttribute(16, "ChildContent", (RenderFragment)(alert =>
                    {
                        alert.AddMarkupContent(17, "No gift cards found");
                    }));
                    stack.CloseComponent();
                }
                else
                {
                    RenderGrid(stack);
                }
            }));
            panel.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Three equal columns on medium screens: search box, status dropdown and refresh button.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "AlignItems", AlignItems.Center);
        builder.AddAttribute(2, "Gap", "1rem");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(4);
            row.AddAttribute(5, "Size", 12);
            row.AddAttribute(6, "SizeMD", 4);
            row.AddAttribute(7, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenTextBox>(8);
                column.AddAttribute(9, "Placeholder", "Search by code...");
                column.AddAttribute(10, "Style", "width: 100%;");
                // Filtering runs on every keystroke through the raw oninput event, so typing "ab"
                // calls FilterCards twice. The handler stores the text in searchTerm first because
                // FilterCards reads the field, not the event argument.
                column.AddAttribute(11, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, args =>
                {
                    searchTerm = args.Value?.ToString() ?? "";
                    FilterCards();
                }));
                column.AddAttribute(12, "Value", searchTerm);
                // ValueChanged and ValueExpression complete the two-way binding so the box keeps
                // showing searchTerm across re-renders; this callback does not re-filter, which is
                // left to oninput.
                column.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
                {
                    searchTerm = value;
                }));
                column.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => searchTerm));
                column.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(15);
            row.AddAttribute(16, "Size", 12);
            row.AddAttribute(17, "SizeMD", 4);
            row.AddAttribute(18, "ChildContent", (RenderFragment)(column =>
            {
                // The dropdown is typed as string, so the selected option's Value, read through
                // ValueProperty from the anonymous objects, lands in filterStatus; choosing All
                // yields null.
                column.OpenComponent<RadzenDropDown<string>>(19);
                column.AddAttribute(20, "Data", statusOptions);
                column.AddAttribute(21, "TextProperty", "Text");
                column.AddAttribute(22, "ValueProperty", "Value");
                column.AddAttribute(23, "Placeholder", "Filter by status");
                column.AddAttribute(24, "Style", "width: 100%;");
                // Change only calls FilterCards, which reads filterStatus, so it depends on
                // ValueChanged having stored the new selection first.
                column.AddAttribute(25, "Change", EventCallback.Factory.Create<object>(this, args =>
                {
                    FilterCards();
                }));
                column.AddAttribute(26, "Value", filterStatus);
                column.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
                {
                    filterStatus = value;
                }));
                // The null-forgiving operator only fits the nullable field into the
                // Expression<Func<string>> type the binding expects; it does not change the value.
                column.AddAttribute(28, "ValueExpression", (Expression<Func<string>>)(() => filterStatus!));
                column.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(29);
            row.AddAttribute(30, "Size", 12);
            row.AddAttribute(31, "SizeMD", 4);
            row.AddAttribute(32, "Style", "text-align: right;");
            row.AddAttribute(33, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenButton>(34);
                column.AddAttribute(35, "Text", "Refresh");
                column.AddAttribute(36, "Icon", "refresh");
                // Refresh reloads only the card list, not stats. It keeps the current search and
                // status, because LoadGiftCards re-applies FilterCards to the fresh data.
                column.AddAttribute(37, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, LoadGiftCards));
                column.AddAttribute(38, "ButtonStyle", ButtonStyle.Light);
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Grid over filteredCards with sorting and 20 rows per page, so 45 matching cards give three
    /// pages of 20, 20 and 5. The grid's own column filtering is off because the toolbar does the
    /// filtering.
    /// </summary>
    private void RenderGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenDataGrid<GiftCard>>(0);
        builder.AddAttribute(1, "Data", filteredCards);
        builder.AddAttribute(2, "AllowFiltering", false);
        builder.AddAttribute(3, "AllowSorting", true);
        builder.AddAttribute(4, "AllowPaging", true);
        builder.AddAttribute(5, "PageSize", 20);
        builder.AddAttribute(6, "PagerHorizontalAlign", HorizontalAlign.Center);
        builder.AddAttribute(7, "Columns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<RadzenDataGridColumn<GiftCard>>(10);
            // Property names the GiftCard member the column sorts by, while Template replaces the
            // default cell text.
            columns.AddAttribute(11, "Property", "Code");
            columns.AddAttribute(12, "Title", "Code");
            columns.AddAttribute(13, "Width", "180px");
            columns.AddAttribute(14, "Template", (RenderFragment<GiftCard>)(card => cell =>
            {
                cell.OpenElement(15, "code");
                cell.AddAttribute(16, "style", "font-size: 0.9rem;");
                cell.AddContent(17, card.Code);
                cell.CloseElement();
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<GiftCard>>(20);
            columns.AddAttribute(21, "Property", "InitialBalance");
            columns.AddAttribute(22, "Title", "Initial");
            columns.AddAttribute(23, "Width", "100px");
            columns.AddAttribute(24, "TextAlign", TextAlign.Right);
            columns.AddAttribute(25, "Template", (RenderFragment<GiftCard>)(card => cell =>
            {
                cell.AddContent(26, CurrencyService.Format(card.InitialBalance));
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<GiftCard>>(30);
            columns.AddAttribute(31, "Property", "CurrentBalance");
            columns.AddAttribute(32, "Title", "Balance");
            columns.AddAttribute(33, "Width", "100px");
            columns.AddAttribute(34, "TextAlign", TextAlign.Right);
            columns.AddAttribute(35, "Template", (RenderFragment<GiftCard>)(card => cell =>
            {
                cell.OpenElement(36, "span");
                // Positive balances are green; zero, and any negative value, fall to grey.
                cell.AddAttribute(37, "style", "color: " + (card.CurrentBalance > 0 ? "#11998e" : "#999") + ";");
                cell.AddContent(38, CurrencyService.Format(card.CurrentBalance));
                cell.CloseElement();
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<GiftCard>>(40);
            columns.AddAttribute(41, "Property", "RecipientEmail");
            columns.AddAttribute(42, "Title", "Recipient");
            columns.AddAttribute(43, "Width", "200px");
            columns.AddAttribute(44, "Template", (RenderFragment<GiftCard>)(card => cell =>
            {
                // The name and its line break are emitted only when a name exists, so email-only
                // cards show a single line; the email element is always written, even when the
                // email is null or empty.
                if (!string.IsNullOrEmpty(card.RecipientName))
                {
                    cell.OpenElement(45, "span");
                    cell.AddContent(46, card.RecipientName);
                    cell.CloseElement();
                    cell.AddMarkupContent(47, "<br>");
                }
                cell.OpenElement(48, "small");
                cell.AddAttribute(49, "style", "color: var(--rz-text-tertiary-color);");
                cell.AddContent(50, card.RecipientEmail);
                cell.CloseElement();
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<GiftCard>>(60);
            columns.AddAttribute(61, "Property", "IsActive");
            columns.AddAttribute(62, "Title", "Status");
            columns.AddAttribute(63, "Width", "120px");
            columns.AddAttribute(64, "Template", (RenderFragment<GiftCard>)(card => cell =>
            {
                // Badges are checked in the order inactive, expired, redeemed, active, so exactly
                // one shows. An inactive card with a past expiry and zero balance therefore shows
                // Inactive, although the expired and redeemed status filters would also list it.
                var isExpired = card.ExpiresAt.HasValue && card.ExpiresAt < DateTime.UtcNow;
                // Only a balance of exactly zero counts as redeemed here, the same test the
                // redeemed filter uses.
                var isRedeemed = card.CurrentBalance == 0;

                if (!card.IsActive)
                {
                    cell.OpenComponent<RadzenBadge>(65);
                    cell.AddAttribute(66, "BadgeStyle", BadgeStyle.Danger);
                    cell.AddAttribute(67, "Text", "Inactive");
                    cell.CloseComponent();
                }
                else if (isExpired)
                {
                    cell.OpenComponent<RadzenBadge>(68);
                    cell.AddAttribute(69, "BadgeStyle", BadgeStyle.Warning);
                    cell.AddAttribute(70, "Text", "Expired");
                    cell.CloseComponent();
                }
                else if (isRedeemed)
                {
                    cell.OpenComponent<RadzenBadge>(71);
                    cell.AddAttribute(72, "BadgeStyle", BadgeStyle.Info);
                    cell.AddAttribute(73, "Text", "Redeemed");
                    cell.CloseComponent();
                }
                else
                {
                    cell.OpenComponent<RadzenBadge>(74);
                    cell.AddAttribute(75, "BadgeStyle", BadgeStyle.Success);
                    cell.AddAttribute(76, "Text", "Active");
                    cell.CloseComponent();
                }
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<GiftCard>>(80);
            columns.AddAttribute(81, "Property", "IsDelivered");
            columns.AddAttribute(82, "Title", "Delivered");
            columns.AddAttribute(83, "Width", "100px");
            columns.AddAttribute(84, "Template", (RenderFragment<GiftCard>)(card => cell =>
            {
                // A null or empty recipient email shows N/A whatever IsDelivered says; only cards
                // with an email get the delivered or pending icon.
                if (string.IsNullOrEmpty(card.RecipientEmail))
                {
                    cell.AddMarkupContent(85, "<span style=\"color: var(--rz-text-tertiary-color);\">N/A</span>");
                }
                else if (card.IsDelivered)
                {
                    cell.OpenComponent<RadzenIcon>(86);
                    cell.AddAttribute(87, "Icon", "check_circle");
                    cell.AddAttribute(88, "Style", "color: #11998e;");
                    cell.CloseComponent();
                }
                else
                {
                    cell.OpenComponent<RadzenIcon>(89);
                    cell.AddAttribute(90, "Icon", "schedule");
                    cell.AddAttribute(91, "Style", "color: #f5576c;");
                    cell.CloseComponent();
                }
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<GiftCard>>(100);
            columns.AddAttribute(101, "Property", "ExpiresAt");
            columns.AddAttribute(102, "Title", "Expires");
            columns.AddAttribute(103, "Width", "120px");
            columns.AddAttribute(104, "Template", (RenderFragment<GiftCard>)(card => cell =>
            {
                if (card.ExpiresAt.HasValue)
                {
                    cell.OpenElement(105, "span");
                    // Past expiry dates are red, compared against UtcNow as in the Expired badge
                    // and the expired filter.
                    cell.AddAttribute(106, "style", "color: " + (card.ExpiresAt < DateTime.UtcNow ? "#f5576c" : "inherit") + ";");
                    // Shown as day, abbreviated month and four-digit year using the current
                    // culture; the time of day is dropped.
                    cell.AddContent(107, card.ExpiresAt.Value.ToString("dd MMM yyyy"));
                    cell.CloseElement();
                }
                else
                {
                    cell.AddMarkupContent(108, "<span style=\"color: var(--rz-text-tertiary-color);\">Never</span>");
                }
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<GiftCard>>(110);
            columns.AddAttribute(111, "Property", "CreatedAt");
            columns.AddAttribute(112, "Title", "Created");
            columns.AddAttribute(113, "Width", "120px");
            columns.AddAttribute(114, "Template", (RenderFragment<GiftCard>)(card => cell =>
            {
                cell.AddContent(115, card.CreatedAt.ToString("dd MMM yyyy"));
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<GiftCard>>(120);
            columns.AddAttribute(121, "Title", "Actions");
            columns.AddAttribute(122, "Width", "140px");
            columns.AddAttribute(123, "TextAlign", TextAlign.Center);
            // The Actions column has no Property, so sorting and filtering are switched off for it
            // explicitly.
            columns.AddAttribute(124, "Sortable", false);
            columns.AddAttribute(125, "Filterable", false);
            columns.AddAttribute(126, "Template", (RenderFragment<GiftCard>)(card => cell =>
            {
                cell.OpenComponent<RadzenStack>(127);
                cell.AddAttribute(128, "Orientation", Orientation.Horizontal);
                cell.AddAttribute(129, "Gap", "0.25rem");
                cell.AddAttribute(130, "JustifyContent", JustifyContent.Center);
                cell.AddAttribute(131, "ChildContent", (RenderFragment)(actions =>
                {
                    actions.OpenComponent<RadzenButton>(132);
                    actions.AddAttribute(133, "Icon", "visibility");
                    actions.AddAttribute(134, "Size", ButtonSize.Small);
                    actions.AddAttribute(135, "ButtonStyle", ButtonStyle.Light);
                    // Each lambda captures that row's card, so a click acts on the right card even
                    // after the grid is sorted or paged.
                    actions.AddAttribute(136, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDetailsDialog(card)));
                    actions.AddAttribute(137, "title", "View Details");
                    actions.CloseComponent();

                    // Only one of deactivate or reactivate is offered, chosen by IsActive; expired
                    // or fully redeemed cards that are still active get the deactivate button.
                    if (card.IsActive)
                    {
                        actions.OpenComponent<RadzenButton>(138);
                        actions.AddAttribute(139, "Icon", "block");
                        actions.AddAttribute(140, "Size", ButtonSize.Small);
                        actions.AddAttribute(141, "ButtonStyle", ButtonStyle.Danger);
                        actions.AddAttribute(142, "Variant", Variant.Outlined);
                        actions.AddAttribute(143, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeactivateCard(card)));
                        actions.AddAttribute(144, "title", "Deactivate");
                        actions.CloseComponent();
                    }
                    else
                    {
                        actions.OpenComponent<RadzenButton>(145);
                        actions.AddAttribute(146, "Icon", "check_circle");
                        actions.AddAttribute(147, "Size", ButtonSize.Small);
                        actions.AddAttribute(148, "ButtonStyle", ButtonStyle.Success);
                        actions.AddAttribute(149, "Variant", Variant.Outlined);
                        actions.AddAttribute(150, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ReactivateCard(card)));
                        actions.AddAttribute(151, "title", "Reactivate");
                        actions.CloseComponent();
                    }
                }));
                cell.CloseComponent();
            }));
            columns.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Loading starts after the first render, so the spinner is already visible while the API calls
    /// run. Cards load before stats, one after the other. StateHasChanged is needed because
    /// finishing OnAfterRenderAsync does not trigger a new render by itself.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await LoadGiftCards();
            await LoadStats();
            StateHasChanged();
        }
    }

    /// <summary>
    /// Sets isLoading, replaces allCards and re-applies the current filters. On any exception it
    /// shows an error and keeps the previous allCards and filteredCards. It never calls
    /// StateHasChanged; a re-render comes from the event callback that invoked it or, on the first
    /// load, from OnAfterRenderAsync.
    /// </summary>
    private async Task LoadGiftCards()
    {
        // When called straight from the Refresh button, the event handling renders once at the
        // first await, so this value shows the spinner during the reload.
        isLoading = true;
        try
        {
            allCards = await ApiClient.GetGiftCardsAsync();
            FilterCards();
        }
        catch (Exception)
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to load gift cards");
        }
        finally
        {
            // Cleared in finally so a failed request cannot leave the spinner up.
            isLoading = false;
        }
    }

    /// <summary>
    /// Failures are swallowed without a notification and stats keeps its previous value; on the
    /// first load that value is null, which hides the tiles.
    /// </summary>
    private async Task LoadStats()
    {
        try
        {
            stats = await ApiClient.GetGiftCardStatsAsync();
        }
        catch
        {
            // Ignore stats errors
        }
    }

    /// <summary>
    /// Rebuilds filteredCards from allCards by applying the text search and then the status filter;
    /// both are optional, and a card must pass both. It works only on memory and must run after any
    /// change to allCards, searchTerm or filterStatus, because the grid reads filteredCards, not
    /// allCards.
    /// </summary>
    private void FilterCards()
    {
        var result = allCards.AsEnumerable();

        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            // Case-insensitive substring match on the code, recipient email or recipient name,
            // where a null email or name counts as no match. The term "smith" keeps a card whose
            // RecipientName is "Jo Smith" even when its code does not contain it.
            result = result.Where(c =>
                c.Code.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ||
                (c.RecipientEmail?.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (c.RecipientName?.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ?? false));
        }

        if (!string.IsNullOrEmpty(filterStatus))
        {
            // The time is read once so every card in this pass is compared against the same
            // instant.
            var now = DateTime.UtcNow;
            // The status groups overlap. Redeemed takes any zero-balance card and expired any past
            // expiry, active or not, while active needs the active flag, a positive balance and no
            // past expiry. A card whose ExpiresAt equals now exactly matches neither active nor
            // expired. An unknown value leaves the list unfiltered.
            result = filterStatus switch
            {
                "active" => result.Where(c => c.IsActive && c.CurrentBalance > 0 && (c.ExpiresAt == null || c.ExpiresAt > now)),
                "inactive" => result.Where(c => !c.IsActive),
                "expired" => result.Where(c => c.ExpiresAt != null && c.ExpiresAt < now),
                "redeemed" => result.Where(c => c.CurrentBalance == 0),
                _ => result
            };
        }

        // The list is built here so the deferred Where chain, whose lambdas read searchTerm, is
        // evaluated now and not later when the grid enumerates it.
        filteredCards = result.ToList();
    }

    /// <summary>
    /// Opens the create dialog with no parameters; clicking the overlay does not close it. Only a
    /// result of exactly true from the dialog's close reloads cards and stats and shows the success
    /// message; cancel, close or any other result does nothing.
    /// </summary>
    private async Task ShowCreateDialog()
    {
        var result = await DialogService.OpenAsync<GiftCardCreateDialog>("Create Gift Card",
            new Dictionary<string, object>(),
            new DialogOptions
            {
                Width = "500px",
                Height = "auto",
                CloseDialogOnOverlayClick = false
            });

        if (result == true)
        {
            await LoadGiftCards();
            await LoadStats();
            NotificationService.Notify(NotificationSeverity.Success, "Success", "Gift card created successfully");
        }
    }

    private async Task ShowDetailsDialog(GiftCard card)
    {
        // Fetches the card again by Id instead of reusing the grid row and opens the details
        // dialog only when that returns non-null; a null result shows nothing and raises no
        // notification.
        var detailed = await ApiClient.GetGiftCardAsync(card.Id);
        if (detailed is not null)
        {
            await DialogService.OpenAsync<GiftCardDetailDialog>("Gift Card Details",
                new Dictionary<string, object> { { "GiftCard", detailed } },
                new DialogOptions
                {
                    Width = "600px",
                    Height = "auto"
                });
        }
    }

    private async Task DeactivateCard(GiftCard card)
    {
        // Confirm returns a nullable bool, so only an explicit true goes ahead; Cancel or closing
        // the dialog leaves the card unchanged.
        var confirmed = await DialogService.Confirm(
            $"Are you sure you want to deactivate gift card {card.Code}?",
            "Confirm Deactivation",
            new ConfirmOptions { OkButtonText = "Deactivate", CancelButtonText = "Cancel" });

        if (confirmed == true)
        {
            // The API reports the outcome through its return value, and the same fixed reason text
            // is sent with every deactivation.
            var success = await ApiClient.DeactivateGiftCardAsync(card.Id, "Deactivated by admin");
            if (success)
            {
                NotificationService.Notify(NotificationSeverity.Success, "Success", "Gift card deactivated");
                // Cards are reloaded before stats so the grid, badges and tiles all show the
                // change, while the current search and status filter stay applied.
                await LoadGiftCards();
                await LoadStats();
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to deactivate gift card");
            }
        }
    }

    /// <summary>
    /// Unlike deactivation, reactivation asks for no confirmation; otherwise it handles success and
    /// failure the same way as DeactivateCard.
    /// </summary>
    private async Task ReactivateCard(GiftCard card)
    {
        var success = await ApiClient.ReactivateGiftCardAsync(card.Id);
        if (success)
        {
            NotificationService.Notify(NotificationSeverity.Success, "Success", "Gift card reactivated");
            await LoadGiftCards();
            await LoadStats();
        }
        else
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to reactivate gift card");
        }
    }
}
