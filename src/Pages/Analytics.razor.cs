/*
 * Admin dashboard page that fetches one analytics summary from the commerce API when it
 * initialises and renders it as Radzen cards, rows and data grids built directly in C# render-tree
 * code. LoadAnalytics fills the summary and loading fields, and BuildRenderTree reads them on
 * every render to show a spinner, a not-available message or the full dashboard. BuildPageContent
 * lays out the sections and hands each card or grid column to a static helper. Every helper wraps
 * its output in a region so it can number its own frames from zero. If the API call throws, a
 * warning toast appears and fixed sample figures are shown instead.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using MelnoLia.Commerce.Admin;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;
using System;
using System.Threading.Tasks;
using System.Linq;
namespace MelnoLia.Commerce.Admin.Pages
{
    /// <summary>
    /// Any user in at least one of the three listed roles may open the page, and the Route
    /// attribute registers this component as the page for that URL.
    /// </summary>
    [Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
    [Route("/commerce/admin/analytics")]
    public class Analytics : ComponentBase
    {
        [Inject]
        private NotificationService NotificationService { get; set; } = default!;

        /// <summary>
        /// Source of the summary. Its call in LoadAnalytics is the only await this page makes.
        /// </summary>
        [Inject]
        private CommerceApiClient ApiClient { get; set; } = default!;

        /// <summary>
        /// Null until the load finishes. It stays null if the API returns no summary without
        /// throwing, and the render then shows the not-available card.
        /// </summary>
        private AnalyticsSummary? summary;
        /// <summary>
        /// Starts true because the first render happens before the awaited API call returns. That
        /// render therefore shows the spinner rather than the not-available card.
        /// </summary>
        private bool loading = true;

        /// <summary>
        /// Top-level render: sets the browser tab title and puts all page content inside one
        /// vertical stack with 1rem spacing. Sequence numbers are fixed literals so Blazor's diff
        /// can match frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Commerce Analytics - Admin")));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(2);
            builder.AddAttribute(3, "Gap", "1rem");
            // The method group becomes a RenderFragment that the stack invokes during its own
            // render, so BuildPageContent sees the field values current at that moment.
            builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildPageContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// Chooses one of three states in order: loading, no data, or the full dashboard. Each
        /// branch uses its own sequence numbers (1–2, 3–4, then 5 onward), so frames from different
        /// branches are never matched against each other when the state changes between renders.
        /// </summary>
        private void BuildPageContent(RenderTreeBuilder builder)
        {
            AddText(builder, 0, "Commerce Analytics", TextStyle.H3);

            if (loading)
            {
                builder.OpenComponent<RadzenCard>(1);
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<RadzenProgressBarCircular>(0);
                    card.AddAttribute(1, "ShowValue", true);
                    card.AddAttribute(2, "Mode", ProgressBarMode.Indeterminate);
                    card.AddAttribute(3, "Size", ProgressBarCircularSize.Medium);
                    card.AddAttribute(4, "Template", (RenderFragment)(template => template.AddContent(0, "Loading analytics...")));
                    card.CloseComponent();
                }));
                builder.CloseComponent();
                // Returning here means no dashboard sections are emitted while loading.
                return;
            }

            // Copied to a local so the lambdas below capture the value checked here, and the
            // compiler treats it as non-null. Those lambdas run later, when each row or card
            // renders its content.
            var data = summary;
            if (data == null)
            {
                builder.OpenComponent<RadzenCard>(3);
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(card =>
                    AddText(card, 0, "Analytics data not available. Connect to a Commerce API to view statistics.", style: "color: #888;")));
                builder.CloseComponent();
                return;
            }

            // First row: four headline figures. Money uses N2 in the current culture, so 1250.00m
            // becomes £1,250.00 under an English culture.
            builder.OpenComponent<RadzenRow>(5);
            builder.AddAttribute(6, "Gap", "1rem");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(row =>
            {
                AddGradientCard(row, 0, "linear-gradient(135deg, #667eea 0%, #764ba2 100%)", "£" + data.RevenueToday.ToString("N2"), "Today's Revenue");
                AddGradientCard(row, 1, "linear-gradient(135deg, #11998e 0%, #38ef7d 100%)", data.OrdersToday.ToString(), "Today's Orders");
                AddGradientCard(row, 2, "linear-gradient(135deg, #f093fb 0%, #f5576c 100%)", data.TotalCustomers.ToString(), "Total Customers");
                AddGradientCard(row, 3, "linear-gradient(135deg, #4facfe 0%, #00f2fe 100%)", "£" + data.AverageOrderValue.ToString("N2"), "Avg Order Value");
            }));
            builder.CloseComponent();

            // Second row: two cards, each listing week, month and all-time figures as label/value
            // pairs.
            builder.OpenComponent<RadzenRow>(8);
            builder.AddAttribute(9, "Gap", "1rem");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(row =>
            {
                AddOverviewCard(row, 0, "Revenue Overview",
                    ("This Week:", "£" + data.RevenueThisWeek.ToString("N2")),
                    ("This Month:", "£" + data.RevenueThisMonth.ToString("N2")),
                    ("Total:", "£" + data.TotalRevenue.ToString("N2")));
                AddOverviewCard(row, 1, "Order Statistics",
                    ("This Week:", data.OrdersThisWeek.ToString()),
                    ("This Month:", data.OrdersThisMonth.ToString()),
                    ("Total:", data.TotalOrders.ToString()));
            }));
            builder.CloseComponent();

            // Third row: three counters for work awaiting attention, each with a coloured border
            // and an icon.
            builder.OpenComponent<RadzenRow>(11);
            builder.AddAttribute(12, "Gap", "1rem");
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(row =>
            {
                AddAlertCard(row, 0, "#ffc107", data.PendingOrders.ToString(), "Pending Orders", "pending_actions");
                AddAlertCard(row, 1, "#dc3545", data.LowStockProducts.ToString(), "Low Stock Items", "inventory");
                AddAlertCard(row, 2, "#17a2b8", data.PendingReviews.ToString(), "Pending Reviews", "rate_review");
            }));
            builder.CloseComponent();

            var topProducts = data.TopProducts;
            // A null list and an empty list both skip the whole card, heading included, so no
            // empty grid is shown.
            if (topProducts != null && topProducts.Any())
            {
                builder.OpenComponent<RadzenCard>(14);
                builder.AddAttribute(15, "ChildContent", (RenderFragment)(card =>
                {
                    AddText(card, 0, "Top Products", TextStyle.H5);
                    card.OpenComponent<RadzenDataGrid<TopProduct>>(1);
                    card.AddAttribute(2, "Data", topProducts);
                    card.AddAttribute(3, "Style", "margin-top: 1rem;");
                    card.AddAttribute(4, "Columns", (RenderFragment)(columns =>
                    {
                        // Columns bind by property-name string, so renaming a TopProduct property
                        // must be mirrored here.
                        AddGridColumn<TopProduct>(columns, 0, "ProductName", "Product");
                        AddGridColumn<TopProduct>(columns, 1, "UnitsSold", "Units Sold", "120px");
                        // The template replaces the default cell text so revenue shows with the
                        // pound sign and two decimals.
                        AddGridColumn<TopProduct>(columns, 2, "Revenue", "Revenue", "120px",
                            product => cell => cell.AddContent(0, "£" + product.Revenue.ToString("N2")));
                    }));
                    card.CloseComponent();
                }));
                builder.CloseComponent();
            }

            var recentOrders = data.RecentOrders;
            if (recentOrders != null && recentOrders.Any())
            {
                builder.OpenComponent<RadzenCard>(16);
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(card =>
                {
                    AddText(card, 0, "Recent Orders", TextStyle.H5);
                    card.OpenComponent<RadzenDataGrid<RecentOrder>>(1);
                    card.AddAttribute(2, "Data", recentOrders);
                    card.AddAttribute(3, "Style", "margin-top: 1rem;");
                    card.AddAttribute(4, "Columns", (RenderFragment)(columns =>
                    {
                        AddGridColumn<RecentOrder>(columns, 0, "OrderNumber", "Order #", "120px");
                        AddGridColumn<RecentOrder>(columns, 1, "CustomerName", "Customer");
                        AddGridColumn<RecentOrder>(columns, 2, "Total", "Total", "100px",
                            order => cell => cell.AddContent(0, "£" + order.Total.ToString("N2")));
                        // The badge colour comes from GetStatusBadgeStyle, while the raw status
                        // string is shown as its text.
                        AddGridColumn<RecentOrder>(columns, 3, "Status", "Status", "100px",
                            order => cell =>
                            {
                                cell.OpenComponent<RadzenBadge>(0);
                                cell.AddAttribute(1, "BadgeStyle", GetStatusBadgeStyle(order.Status));
                                cell.AddAttribute(2, "Text", order.Status);
                                cell.CloseComponent();
                            });
                        // There is no template here, so Radzen formats the value itself: month/day
                        // followed by 24-hour time.
                        AddGridColumn<RecentOrder>(columns, 4, "CreatedAt", "Date", "140px", formatString: "{0:MM/dd HH:mm}");
                    }));
                    card.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Emits one RadzenText inside a region keyed by the caller's sequence. Callers can
        /// therefore place several texts at 0, 1, 2 while the frames inside always number 0–3.
        /// TextStyle and Style are added only when given; skipping sequence 1 or 2 is allowed
        /// because numbers only need to rise within a location.
        /// </summary>
        private static void AddText(RenderTreeBuilder builder, int sequence, string text, TextStyle? textStyle = null, string? style = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenText>(0);
            if (textStyle.HasValue)
            {
                builder.AddAttribute(1, "TextStyle", textStyle.Value);
            }
            if (style != null)
            {
                builder.AddAttribute(2, "Style", style);
            }
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Size 3 of Radzen's 12-column grid, so the four gradient cards together fill one row. The
        /// background string is inserted into the inline style as-is, for example a linear-gradient
        /// expression.
        /// </summary>
        private static void AddGradientCard(RenderTreeBuilder builder, int sequence, string background, string value, string label)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddAttribute(1, "Size", 3);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenCard>(0);
                column.AddAttribute(1, "Style", $"text-align: center; background: {background}; color: white;");
                column.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
                {
                    AddText(card, 0, value, TextStyle.H4);
                    AddText(card, 1, label);
                }));
                column.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// params lets callers pass any number of (Label, Value) tuples. Each tuple becomes one
        /// row, with the label on the left and the value right-aligned, in two half-width columns.
        /// Size 6 makes two overview cards share a row. With no tuples, only the title is shown
        /// above an empty stack.
        /// </summary>
        private static void AddOverviewCard(RenderTreeBuilder builder, int sequence, string title, params (string Label, string Value)[] rows)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddAttribute(1, "Size", 6);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenCard>(0);
                column.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
                {
                    AddText(card, 0, title, TextStyle.H5);
                    card.OpenComponent<RadzenStack>(1);
                    card.AddAttribute(2, "Gap", "0.5rem");
                    card.AddAttribute(3, "Style", "margin-top: 1rem;");
                    card.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
                    {
                        // Every iteration reuses sequence numbers 0–6 for its row. This is
                        // expected in a loop, since the frames come from the same source location.
                        // Each lambda captures that iteration's own label and value because
                        // foreach variables are fresh per iteration.
                        foreach (var (label, value) in rows)
                        {
                            stack.OpenComponent<RadzenRow>(0);
                            stack.AddAttribute(1, "ChildContent", (RenderFragment)(row =>
                            {
                                row.OpenComponent<RadzenColumn>(0);
                                row.AddAttribute(1, "Size", 6);
                                row.AddAttribute(2, "ChildContent", (RenderFragment)(cell => AddText(cell, 0, label)));
                                row.CloseComponent();

                                row.OpenComponent<RadzenColumn>(3);
                                row.AddAttribute(4, "Size", 6);
                                row.AddAttribute(5, "Style", "text-align: right;");
                                row.AddAttribute(6, "ChildContent", (RenderFragment)(cell => AddText(cell, 0, value, TextStyle.H6)));
                                row.CloseComponent();
                            }));
                            stack.CloseComponent();
                        }
                    }));
                    card.CloseComponent();
                }));
                column.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Size 4 puts three alert cards on one row. The colour is used for both the left border
        /// and the icon, so the two always match. The horizontal stack with SpaceBetween places the
        /// number-and-label block on the left and the icon on the right.
        /// </summary>
        private static void AddAlertCard(RenderTreeBuilder builder, int sequence, string color, string value, string label, string icon)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddAttribute(1, "Size", 4);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenCard>(0);
                column.AddAttribute(1, "Style", $"border-left: 4px solid {color};");
                column.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<RadzenStack>(0);
                    card.AddAttribute(1, "Orientation", Orientation.Horizontal);
                    card.AddAttribute(2, "JustifyContent", JustifyContent.SpaceBetween);
                    card.AddAttribute(3, "AlignItems", AlignItems.Center);
                    card.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
                    {
                        // Wrapping both texts in one div makes them a single flex item, so value
                        // and label stay stacked vertically.
                        stack.OpenElement(0, "div");
                        AddText(stack, 1, value, TextStyle.H4);
                        AddText(stack, 2, label);
                        stack.CloseElement();

                        stack.OpenComponent<RadzenIcon>(3);
                        stack.AddAttribute(4, "Icon", icon);
                        stack.AddAttribute(5, "Style", $"font-size: 48px; color: {color};");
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
        /// Builds one RadzenDataGridColumn for TItem. Width, FormatString and Template are added
        /// only when supplied, so the grid's defaults apply otherwise. Property is a name string
        /// that the grid resolves against TItem for its default cell display.
        /// </summary>
        private static void AddGridColumn<TItem>(RenderTreeBuilder builder, int sequence, string property, string title,
            string? width = null, RenderFragment<TItem>? template = null, string? formatString = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenDataGridColumn<TItem>>(0);
            builder.AddAttribute(1, "Property", property);
            builder.AddAttribute(2, "Title", title);
            if (width != null)
            {
                builder.AddAttribute(3, "Width", width);
            }
            if (formatString != null)
            {
                builder.AddAttribute(4, "FormatString", formatString);
            }
            if (template != null)
            {
                builder.AddAttribute(5, "Template", template);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Blazor renders once while this await is pending and renders again after it completes. By
        /// then loading is false and summary is set.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadAnalytics();
        }

        /// <summary>
        /// Sets loading first, and the finally block always clears it, whether the call succeeds,
        /// returns null or throws.
        /// </summary>
        private async Task LoadAnalytics()
        {
            loading = true;

            try
            {
                summary = await ApiClient.GetAnalyticsSummaryAsync();
            }
            catch (Exception)
            {
                // Any exception is treated as the API being unreachable. A warning toast is shown
                // for 3000 ms (three seconds), and sample figures replace the summary so the
                // dashboard still renders.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Warning,
                    Summary = "Notice",
                    Detail = "Analytics not available - API not connected",
                    Duration = 3000
                });

                // Demo data
                summary = CreateDemoData();
            }
            finally
            {
                loading = false;
            }
        }

        /// <summary>
        /// Fixed sample summary. The recent orders are timed relative to the current UTC time (2, 5
        /// and 8 hours earlier), so their Date column moves with each call. Their lowercase
        /// statuses map to Info, Primary and Warning badges in GetStatusBadgeStyle.
        /// </summary>
        private static AnalyticsSummary CreateDemoData()
        {
            return new AnalyticsSummary
            {
                TotalRevenue = 125750.00m,
                RevenueToday = 1250.00m,
                RevenueThisWeek = 8500.00m,
                RevenueThisMonth = 32500.00m,
                TotalOrders = 1523,
                OrdersToday = 12,
                OrdersThisWeek = 87,
                OrdersThisMonth = 312,
                TotalCustomers = 847,
                NewCustomersThisMonth = 45,
                AverageOrderValue = 82.56m,
                PendingOrders = 8,
                LowStockProducts = 5,
                OutOfStockProducts = 2,
                PendingReviews = 12,
                TopProducts = new List<TopProduct>
                {
                    new() { ProductName = "Premium Widget", UnitsSold = 234, Revenue = 11700.00m },
                    new() { ProductName = "Standard Package", UnitsSold = 189, Revenue = 9450.00m },
                    new() { ProductName = "Deluxe Bundle", UnitsSold = 156, Revenue = 15600.00m }
                },
                RecentOrders = new List<RecentOrder>
                {
                    new() { OrderNumber = "ORD-2024-1523", CustomerName = "John Smith", Total = 149.99m, Status = "processing", CreatedAt = DateTime.UtcNow.AddHours(-2) },
                    new() { OrderNumber = "ORD-2024-1522", CustomerName = "Jane Doe", Total = 89.50m, Status = "shipped", CreatedAt = DateTime.UtcNow.AddHours(-5) },
                    new() { OrderNumber = "ORD-2024-1521", CustomerName = "Bob Wilson", Total = 225.00m, Status = "pending", CreatedAt = DateTime.UtcNow.AddHours(-8) }
                }
            };
        }

        /// <summary>
        /// Lowercases first so casing does not matter: "Shipped" and "shipped" both give Primary.
        /// Any status outside the five listed, such as "refunded", falls to Secondary.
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
    }
}
