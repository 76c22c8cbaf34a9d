/*
 * Renders an admin page that lists email campaigns from CommerceApiClient in a paged Radzen grid,
 * with optional summary stat cards above it, and runs per-campaign actions. The markup is built by
 * hand in BuildRenderTree and in helper methods that take a base sequence number and add small
 * offsets, so callers space their bases ten apart. The fields campaigns, stats, isLoading,
 * searchTerm and filterStatus are the shared state. The filter controls write searchTerm and
 * filterStatus, LoadCampaigns reads them and replaces campaigns, and LoadStats replaces stats.
 * Data loads once after the first render, and each successful action calls the API and then
 * reloads the list, with some also reloading the stats.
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
/// Serves the page at this path; the edit links and navigation calls below point at sibling paths
/// under the same prefix, with "new" used in place of an id for a campaign not yet created.
/// </summary>
[Route("/commerce/admin/email-campaigns")]
public class EmailCampaignManagement : ComponentBase
{
    /// <summary>
    /// The framework sets these injected services before any lifecycle method runs; the
    /// null-forgiving initializers only quiet nullable warnings.
    /// </summary>
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    /// <summary>
    /// Every data read and campaign action goes through this client; the action methods below treat
    /// a false or null reply as failure and show an error notification.
    /// </summary>
    [Inject] private CommerceApiClient ApiClient { get; set; } = null!;

    /// <summary>
    /// Rows shown in the grid. Each LoadCampaigns call replaces the whole list, and a load that
    /// throws leaves it as it was.
    /// </summary>
    private List<EmailCampaign> campaigns = new();
    /// <summary>
    /// Starts true so the first render shows the spinner before OnAfterRenderAsync has fetched
    /// anything.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Stays null until LoadStats succeeds; while it is null the whole row of stat cards is left
    /// out.
    /// </summary>
    private EmailCampaignStats? stats;

    /// <summary>
    /// Holds the text box contents. It is only sent to the API when a load runs, and
    /// whitespace-only text is sent as null.
    /// </summary>
    private string searchTerm = "";
    /// <summary>
    /// Null means the "All" option, which LoadCampaigns passes on as a null status.
    /// </summary>
    private string? filterStatus;

    /// <summary>
    /// Anonymous objects that the dropdown reads through the property names "Text" and "Value"
    /// given in RenderFilterRow, so renaming either member here breaks that lookup.
    /// </summary>
    private List<object> statusOptions = new()
    {
        new { Text = "All", Value = (string?)null },
        new { Text = "Draft", Value = "draft" },
        new { Text = "Scheduled", Value = "scheduled" },
        new { Text = "Sending", Value = "sending" },
        new { Text = "Sent", Value = "sent" },
        new { Text = "Paused", Value = "paused" },
        new { Text = "Cancelled", Value = "cancelled" }
    };

    /// <summary>
    /// Sequence numbers restart at zero inside each nested RenderFragment because each fragment has
    /// its own frames; they must be fixed per call site, not unique across the page. In the page
    /// stack the header row uses 0 to 3, the optional stats row 4 to 6 and the list card 7 and 8,
    /// so the conditional stats row never shifts the numbers of the others.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddContent(0, "Email Campaigns | Commerce Admin");
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(2);
        builder.AddComponentParameter(3, "Gap", "1.5rem");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(pageBuilder =>
        {
            pageBuilder.OpenComponent<RadzenRow>(0);
            pageBuilder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
            pageBuilder.AddComponentParameter(2, "JustifyContent", JustifyContent.SpaceBetween);
            pageBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenComponent<RadzenColumn>(0);
                headerBuilder.AddComponentParameter(1, "Size", 12);
                headerBuilder.AddComponentParameter(2, "SizeMD", 6);
                headerBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(columnBuilder =>
                {
                    columnBuilder.OpenComponent<RadzenText>(0);
                    columnBuilder.AddComponentParameter(1, "TextStyle", TextStyle.H4);
                    columnBuilder.AddComponentParameter(2, "Style", "margin: 0;");
                    columnBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddContent(0, "Email Campaigns");
                    }));
                    columnBuilder.CloseComponent();
                }));
                headerBuilder.CloseComponent();

                headerBuilder.OpenComponent<RadzenColumn>(4);
                headerBuilder.AddComponentParameter(5, "Size", 12);
                headerBuilder.AddComponentParameter(6, "SizeMD", 6);
                headerBuilder.AddComponentParameter(7, "Style", "text-align: right;");
                headerBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(columnBuilder =>
                {
                    columnBuilder.OpenComponent<RadzenButton>(0);
                    columnBuilder.AddComponentParameter(1, "Text", "New Campaign");
                    columnBuilder.AddComponentParameter(2, "Icon", "add");
                    columnBuilder.AddComponentParameter(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CreateNewCampaign));
                    columnBuilder.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Primary);
                    columnBuilder.CloseComponent();
                }));
                headerBuilder.CloseComponent();
            }));
            pageBuilder.CloseComponent();

            // Copying the field into a local means the fragment below, which runs later, reads the
            // same non-null object tested here even if LoadStats reassigns stats in between.
            var currentStats = stats;
            if (currentStats != null)
            {
                pageBuilder.OpenComponent<RadzenRow>(4);
                pageBuilder.AddComponentParameter(5, "Gap", "1rem");
                pageBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(statsBuilder =>
                {
                    // Each card takes four sequence numbers from its base, so bases 0, 10, 20 and
                    // 30 keep them apart. Rates show one decimal and a percent sign, so an average
                    // open rate of 23.46 displays as "23.5%". The sent total uses N0 grouping, so
                    // 12345 shows as 12,345 in an English culture.
                    RenderStatCard(statsBuilder, 0, "background: linear-gradient(135deg, #667eea 0%, #764ba2 100%); color: white;",
                        currentStats.TotalCampaigns.ToString(), "Total Campaigns");
                    RenderStatCard(statsBuilder, 10, "background: linear-gradient(135deg, #11998e 0%, #38ef7d 100%); color: white;",
                        currentStats.TotalEmailsSent.ToString("N0"), "Emails Sent");
                    RenderStatCard(statsBuilder, 20, "background: linear-gradient(135deg, #f093fb 0%, #f5576c 100%); color: white;",
                        currentStats.AverageOpenRate.ToString("0.0") + "%", "Avg Open Rate");
                    RenderStatCard(statsBuilder, 30, "background: linear-gradient(135deg, #4facfe 0%, #00f2fe 100%); color: white;",
                        currentStats.AverageClickRate.ToString("0.0") + "%", "Avg Click Rate");
                }));
                pageBuilder.CloseComponent();
            }

            pageBuilder.OpenComponent<RadzenCard>(7);
            pageBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenComponent<RadzenStack>(0);
                cardBuilder.AddComponentParameter(1, "Gap", "1rem");
                cardBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(listBuilder =>
                {
                    // The filter row takes sequence numbers 0 to 3 on this builder, so the three
                    // branches below start at 10, 20 and 30.
                    RenderFilterRow(listBuilder);

                    // Loading takes priority over the other states, so when a render happens
                    // during a reload the old rows are hidden behind the spinner even though
                    // campaigns still holds them.
                    if (isLoading)
                    {
                        listBuilder.OpenComponent<RadzenStack>(10);
                        listBuilder.AddComponentParameter(11, "AlignItems", AlignItems.Center);
                        listBuilder.AddComponentParameter(12, "JustifyContent", JustifyContent.Center);
                        listBuilder.AddComponentParameter(13, "Style", "padding: 2rem;");
                        listBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(loadingBuilder =>
                        {
                            loadingBuilder.OpenComponent<RadzenProgressBarCircular>(0);
                            loadingBuilder.AddComponentParameter(1, "ShowValue", false);
                            loadingBuilder.AddComponentParameter(2, "Mode", ProgressBarMode.Indeterminate);
                            loadingBuilder.CloseComponent();
                        }));
                        listBuilder.CloseComponent();
                    }
                    else if (campaigns == null || !campaigns.Any())
                    {
                        // Reached when a load finished with no rows. This includes a null response
                        // and a failed first load, because LoadCampaigns falls back to an empty
                        // list and the initial list is empty.
                        listBuilder.OpenComponent<RadzenAlert>(20);
                        listBuilder.AddComponentParameter(21, "AlertStyle", AlertStyle.Info);
                        listBuilder.AddComponentParameter(22, "Variant", Variant.Flat);
                        listBuilder.AddAttribute(23, "ChildContent", (RenderFragment)(alertBuilder =>
                        {
                            alertBuilder.AddContent(0, "No email campaigns found");
                        }));
                        listBuilder.CloseComponent();
                    }
                    else
                    {
                        // The grid is only built when there is at least one row to show.
                        RenderCampaignGrid(listBuilder);
                    }
                }));
                cardBuilder.CloseComponent();
            }));
            pageBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one column holding a coloured card with a large value above a smaller label; the
    /// column is a quarter of the row on medium screens and half on small ones. It uses sequence
    /// through sequence+3 on the caller's builder, so callers leave a gap of at least four between
    /// bases, while the inner fragments number from zero. The style string carries both the
    /// background gradient and the text colour.
    /// </summary>
    private static void RenderStatCard(RenderTreeBuilder builder, int sequence, string style, string value, string label)
    {
        builder.OpenComponent<RadzenColumn>(sequence);
        builder.AddComponentParameter(sequence + 1, "Size", 6);
        builder.AddComponentParameter(sequence + 2, "SizeMD", 3);
        builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(columnBuilder =>
        {
            columnBuilder.OpenComponent<RadzenCard>(0);
            columnBuilder.AddComponentParameter(1, "Style", style);
            columnBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenComponent<RadzenStack>(0);
                cardBuilder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
                cardBuilder.AddComponentParameter(2, "Gap", "0.5rem");
                cardBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(stackBuilder =>
                {
                    stackBuilder.OpenComponent<RadzenText>(0);
                    stackBuilder.AddComponentParameter(1, "TextStyle", TextStyle.H3);
                    stackBuilder.AddComponentParameter(2, "Style", "margin: 0; color: white;");
                    stackBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddContent(0, value);
                    }));
                    stackBuilder.CloseComponent();

                    stackBuilder.OpenComponent<RadzenText>(4);
                    stackBuilder.AddComponentParameter(5, "Style", "opacity: 0.9; color: white;");
                    stackBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddContent(0, label);
                    }));
                    stackBuilder.CloseComponent();
                }));
                cardBuilder.CloseComponent();
            }));
            columnBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the search box, the status dropdown and the Search button, split 5/4/3 across the
    /// twelve-column row on medium screens and full width each on small ones. Typing alone never
    /// reloads; a load runs on Enter, on the button, or when the dropdown selection changes.
    /// </summary>
    private void RenderFilterRow(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(2, "Gap", "1rem");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(rowBuilder =>
        {
            rowBuilder.OpenComponent<RadzenColumn>(0);
            rowBuilder.AddComponentParameter(1, "Size", 12);
            rowBuilder.AddComponentParameter(2, "SizeMD", 5);
            rowBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(columnBuilder =>
            {
                columnBuilder.OpenComponent<RadzenTextBox>(0);
                columnBuilder.AddComponentParameter(1, "Placeholder", "Search campaigns...");
                columnBuilder.AddComponentParameter(2, "Style", "width: 100%;");
                // Updates searchTerm on every keystroke, so a load started by Enter or by the
                // button uses the text exactly as currently typed.
                columnBuilder.AddComponentParameter(3, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, args => searchTerm = args.Value?.ToString() ?? ""));
                columnBuilder.AddComponentParameter(4, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, async args =>
                {
                    // Only the Enter key starts a load; other keys just edit the text.
                    if (args.Key == "Enter")
                    {
                        await LoadCampaigns();
                    }
                }));
                // Binding Value back to searchTerm keeps the typed text visible across re-renders,
                // for example after a reload.
                columnBuilder.AddComponentParameter(5, "Value", searchTerm);
                columnBuilder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, value => searchTerm = value));
                // Value, ValueChanged and ValueExpression together form the same binding that
                // @bind-Value would generate in markup.
                columnBuilder.AddComponentParameter(7, "ValueExpression", (Expression<Func<string>>)(() => searchTerm));
                columnBuilder.CloseComponent();
            }));
            rowBuilder.CloseComponent();

            rowBuilder.OpenComponent<RadzenColumn>(4);
            rowBuilder.AddComponentParameter(5, "Size", 12);
            rowBuilder.AddComponentParameter(6, "SizeMD", 4);
            rowBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(columnBuilder =>
            {
                // Typed as string because every option's Value is a string or null; the selected
                // option's Value is what lands in filterStatus.
                columnBuilder.OpenComponent<RadzenDropDown<string>>(0);
                columnBuilder.AddComponentParameter(1, "Data", statusOptions);
                columnBuilder.AddComponentParameter(2, "TextProperty", "Text");
                columnBuilder.AddComponentParameter(3, "ValueProperty", "Value");
                columnBuilder.AddComponentParameter(4, "Placeholder", "Filter by status");
                columnBuilder.AddComponentParameter(5, "Style", "width: 100%;");
                // Every selection change reloads the list, including picking "All", which sends a
                // null status.
                columnBuilder.AddComponentParameter(6, "Change", EventCallback.Factory.Create<object>(this, async _ => await LoadCampaigns()));
                columnBuilder.AddComponentParameter(7, "Value", filterStatus);
                columnBuilder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => filterStatus = value));
                columnBuilder.AddComponentParameter(9, "ValueExpression", (Expression<Func<string?>>)(() => filterStatus));
                columnBuilder.CloseComponent();
            }));
            rowBuilder.CloseComponent();

            rowBuilder.OpenComponent<RadzenColumn>(8);
            rowBuilder.AddComponentParameter(9, "Size", 12);
            rowBuilder.AddComponentParameter(10, "SizeMD", 3);
            rowBuilder.AddComponentParameter(11, "Style", "text-align: right;");
            rowBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(columnBuilder =>
            {
                columnBuilder.OpenComponent<RadzenButton>(0);
                columnBuilder.AddComponentParameter(1, "Text", "Search");
                columnBuilder.AddComponentParameter(2, "Icon", "search");
                // Uses the same loader as the Enter key, so both read the current searchTerm and
                // filterStatus.
                columnBuilder.AddComponentParameter(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, LoadCampaigns));
                columnBuilder.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Light);
                columnBuilder.CloseComponent();
            }));
            rowBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Sorting and 15-row paging run in memory over the rows LoadCampaigns fetched: for example,
    /// 100 rows give six full pages and a seventh of ten. Column filtering is off because the
    /// filter row above queries the API instead. The column helpers get bases ten apart because
    /// each uses up to six sequence numbers.
    /// </summary>
    private void RenderCampaignGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenDataGrid<EmailCampaign>>(30);
        builder.AddComponentParameter(31, "Data", campaigns);
        builder.AddComponentParameter(32, "AllowFiltering", false);
        builder.AddComponentParameter(33, "AllowSorting", true);
        builder.AddComponentParameter(34, "AllowPaging", true);
        builder.AddComponentParameter(35, "PageSize", 15);
        builder.AddComponentParameter(36, "PagerHorizontalAlign", HorizontalAlign.Center);
        builder.AddAttribute(37, "Columns", (RenderFragment)(columnsBuilder =>
        {
            // Property names the field the column sorts on, while the template decides what is
            // shown. Here the name is a link to the edit page, with the subject beneath it in
            // muted small text.
            RenderColumn(columnsBuilder, 0, "Name", "Campaign", "250px", null, campaign => cellBuilder =>
            {
                cellBuilder.OpenComponent<RadzenStack>(0);
                cellBuilder.AddComponentParameter(1, "Gap", "0.25rem");
                cellBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(stackBuilder =>
                {
                    stackBuilder.OpenComponent<RadzenLink>(0);
                    stackBuilder.AddComponentParameter(1, "Path", $"/commerce/admin/email-campaigns/edit/{campaign.Id}");
                    stackBuilder.AddComponentParameter(2, "Text", campaign.Name);
                    stackBuilder.AddComponentParameter(3, "Style", "font-weight: 500;");
                    stackBuilder.CloseComponent();

                    stackBuilder.OpenElement(4, "small");
                    stackBuilder.AddAttribute(5, "style", "color: var(--rz-text-tertiary-color);");
                    stackBuilder.AddContent(6, campaign.Subject);
                    stackBuilder.CloseElement();
                }));
                cellBuilder.CloseComponent();
            });

            RenderColumn(columnsBuilder, 10, "Status", "Status", "120px", null, campaign => cellBuilder =>
            {
                // Maps the known status strings to a badge colour and label; any other value, such
                // as "archived", falls through to a light badge showing the raw string unchanged.
                var (badgeStyle, text) = campaign.Status switch
                {
                    "draft" => (BadgeStyle.Secondary, "Draft"),
                    "scheduled" => (BadgeStyle.Info, "Scheduled"),
                    "sending" => (BadgeStyle.Warning, "Sending"),
                    "sent" => (BadgeStyle.Success, "Sent"),
                    "paused" => (BadgeStyle.Dark, "Paused"),
                    "cancelled" => (BadgeStyle.Danger, "Cancelled"),
                    _ => (BadgeStyle.Light, campaign.Status)
                };

                cellBuilder.OpenComponent<RadzenBadge>(0);
                cellBuilder.AddComponentParameter(1, "BadgeStyle", badgeStyle);
                cellBuilder.AddComponentParameter(2, "Text", text);
                cellBuilder.CloseComponent();
            });

            // Only CSS capitalises the audience, so sorting and the data keep the stored casing
            // while the screen upper-cases each word's first letter.
            RenderColumn(columnsBuilder, 20, "TargetAudience", "Audience", "120px", null, campaign => cellBuilder =>
            {
                cellBuilder.OpenElement(0, "span");
                cellBuilder.AddAttribute(1, "style", "text-transform: capitalize;");
                cellBuilder.AddContent(2, campaign.TargetAudience);
                cellBuilder.CloseElement();
            });

            // N0 rounds to a whole number with the culture's group separators, so 1500 shows as
            // 1,500 in an English culture.
            RenderColumn(columnsBuilder, 30, "SentCount", "Sent", "80px", TextAlign.Right, campaign => cellBuilder =>
            {
                cellBuilder.AddContent(0, campaign.SentCount.ToString("N0"));
            });

            // Green only when strictly above 20, so 20.0 keeps the inherited colour and 20.1 turns
            // green. The number and the percent sign are added as two separate pieces of content.
            RenderColumn(columnsBuilder, 40, "OpenRate", "Opens", "80px", TextAlign.Right, campaign => cellBuilder =>
            {
                cellBuilder.OpenElement(0, "span");
                cellBuilder.AddAttribute(1, "style", "color: " + (campaign.OpenRate > 20 ? "#11998e" : "inherit") + ";");
                cellBuilder.AddContent(2, campaign.OpenRate.ToString("0.0"));
                cellBuilder.AddContent(3, "%");
                cellBuilder.CloseElement();
            });

            // Same pattern as the open rate but with a threshold of 5: 5.0 stays plain, while 5.04
            // turns green yet still displays as "5.0%".
            RenderColumn(columnsBuilder, 50, "ClickRate", "Clicks", "80px", TextAlign.Right, campaign => cellBuilder =>
            {
                cellBuilder.OpenElement(0, "span");
                cellBuilder.AddAttribute(1, "style", "color: " + (campaign.ClickRate > 5 ? "#11998e" : "inherit") + ";");
                cellBuilder.AddContent(2, campaign.ClickRate.ToString("0.0"));
                cellBuilder.AddContent(3, "%");
                cellBuilder.CloseElement();
            });

            // A sent campaign with a completion time shows that date without the time. Otherwise a
            // scheduled time shows in blue with day, month and time but no year, and failing both
            // a dash is shown. A "sent" row without CompletedAt falls through to its ScheduledAt.
            // Whichever is shown, the column sorts by ScheduledAt.
            RenderColumn(columnsBuilder, 60, "ScheduledAt", "Schedule", "130px", null, campaign => cellBuilder =>
            {
                if (campaign.Status == "sent" && campaign.CompletedAt.HasValue)
                {
                    cellBuilder.OpenElement(0, "span");
                    cellBuilder.AddContent(1, campaign.CompletedAt.Value.ToString("dd MMM yyyy"));
                    cellBuilder.CloseElement();
                }
                else if (campaign.ScheduledAt.HasValue)
                {
                    cellBuilder.OpenElement(2, "span");
                    cellBuilder.AddAttribute(3, "style", "color: #4facfe;");
                    cellBuilder.AddContent(4, campaign.ScheduledAt.Value.ToString("dd MMM HH:mm"));
                    cellBuilder.CloseElement();
                }
                else
                {
                    // Raw markup is used for the placeholder dash; the string is fixed, so no
                    // campaign data goes into it.
                    cellBuilder.AddMarkupContent(5, "<span style=\"color: var(--rz-text-tertiary-color);\">—</span>");
                }
            });

            // Built inline rather than through RenderColumn because this column has no Property
            // and turns sorting off.
            columnsBuilder.OpenComponent<RadzenDataGridColumn<EmailCampaign>>(70);
            columnsBuilder.AddComponentParameter(71, "Title", "Actions");
            columnsBuilder.AddComponentParameter(72, "Width", "200px");
            columnsBuilder.AddComponentParameter(73, "TextAlign", TextAlign.Center);
            columnsBuilder.AddComponentParameter(74, "Sortable", false);
            columnsBuilder.AddAttribute(75, "Template", (RenderFragment<EmailCampaign>)(campaign => cellBuilder =>
            {
                cellBuilder.OpenComponent<RadzenStack>(0);
                cellBuilder.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
                cellBuilder.AddComponentParameter(2, "Gap", "0.25rem");
                cellBuilder.AddComponentParameter(3, "JustifyContent", JustifyContent.Center);
                // Each row's template closes over its own campaign, so the buttons act on that
                // row.
                cellBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(actionsBuilder => RenderActions(actionsBuilder, campaign)));
                cellBuilder.CloseComponent();
            }));
            columnsBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private static void RenderColumn(RenderTreeBuilder builder, int sequence, string property, string title, string width, TextAlign? textAlign, RenderFragment<EmailCampaign> template)
    {
        builder.OpenComponent<RadzenDataGridColumn<EmailCampaign>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Property", property);
        builder.AddComponentParameter(sequence + 2, "Title", title);
        builder.AddComponentParameter(sequence + 3, "Width", width);
        if (textAlign.HasValue)
        {
            builder.AddComponentParameter(sequence + 4, "TextAlign", textAlign.Value);
        }
        builder.AddAttribute(sequence + 5, "Template", template);
        builder.CloseComponent();
    }

    /// <summary>
    /// Edit and Duplicate appear for every status. At most one status-specific group follows, and
    /// Delete appears only for drafts. A draft therefore gets five buttons, while "sent",
    /// "cancelled" or an unknown status get only the two common ones.
    /// </summary>
    private void RenderActions(RenderTreeBuilder builder, EmailCampaign campaign)
    {
        RenderActionButton(builder, 0, "edit", ButtonStyle.Light, null, "Edit",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => EditCampaign(campaign)));
        RenderActionButton(builder, 10, "content_copy", ButtonStyle.Info, Variant.Outlined, "Duplicate",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => DuplicateCampaign(campaign)));

        // Sequence bases 0 to 70 are fixed per button rather than counted. A skipped button leaves
        // its numbers unused and the later buttons keep theirs, which lets the renderer match
        // buttons between renders.
        if (campaign.Status == "draft")
        {
            RenderActionButton(builder, 20, "send", ButtonStyle.Success, Variant.Outlined, "Send Now",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => SendCampaign(campaign)));
            RenderActionButton(builder, 30, "schedule", ButtonStyle.Primary, Variant.Outlined, "Schedule",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => ScheduleCampaign(campaign)));
        }
        else if (campaign.Status == "sending")
        {
            RenderActionButton(builder, 40, "pause", ButtonStyle.Warning, Variant.Outlined, "Pause",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => PauseCampaign(campaign)));
        }
        else if (campaign.Status == "paused")
        {
            RenderActionButton(builder, 50, "play_arrow", ButtonStyle.Success, Variant.Outlined, "Resume",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => ResumeCampaign(campaign)));
        }
        else if (campaign.Status == "scheduled")
        {
            RenderActionButton(builder, 60, "cancel", ButtonStyle.Danger, Variant.Outlined, "Cancel",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => CancelCampaign(campaign)));
        }

        // Kept as a separate check after the chain so that drafts show Delete after Send Now and
        // Schedule.
        if (campaign.Status == "draft")
        {
            RenderActionButton(builder, 70, "delete", ButtonStyle.Danger, Variant.Outlined, "Delete",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteCampaign(campaign)));
        }
    }

    /// <summary>
    /// Emits one small icon button using sequence through sequence+6. Variant is left unset when
    /// null so the button keeps its default look. The title text is passed as a "title" attribute,
    /// which supplies the hover text for a button that has no visible label.
    /// </summary>
    private static void RenderActionButton(RenderTreeBuilder builder, int sequence, string icon, ButtonStyle buttonStyle, Variant? variant, string title, EventCallback<MouseEventArgs> click)
    {
        builder.OpenComponent<RadzenButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "Icon", icon);
        builder.AddComponentParameter(sequence + 2, "Size", ButtonSize.Small);
        builder.AddComponentParameter(sequence + 3, "ButtonStyle", buttonStyle);
        if (variant.HasValue)
        {
            builder.AddComponentParameter(sequence + 4, "Variant", variant.Value);
        }
        builder.AddComponentParameter(sequence + 5, "Click", click);
        builder.AddComponentParameter(sequence + 6, "title", title);
        builder.CloseComponent();
    }

    /// <summary>
    /// Loading on the first render only lets the page show its spinner first. The list loads before
    /// the stats, and the explicit StateHasChanged is needed because the framework does not
    /// re-render after OnAfterRenderAsync completes.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await LoadCampaigns();
            await LoadStats();
            StateHasChanged();
        }
    }

    /// <summary>
    /// Requests page 1 with a size of 100 using the current filters. It never calls StateHasChanged
    /// itself; the spinner and the new rows appear through the re-renders that event callbacks and
    /// OnAfterRenderAsync trigger around it.
    /// </summary>
    private async Task LoadCampaigns()
    {
        isLoading = true;
        try
        {
            // Whitespace-only search text such as "   " is sent as null rather than as a term.
            var response = await ApiClient.GetEmailCampaignsAsync(
                filterStatus,
                string.IsNullOrWhiteSpace(searchTerm) ? null : searchTerm,
                1, 100);
            // A null response and a null Campaigns list both become an empty list, which renders
            // the "No email campaigns found" alert.
            campaigns = response?.Campaigns ?? new();
        }
        catch (Exception)
        {
            // On any exception the previous campaigns stay in place and only a notification is
            // shown.
            NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to load email campaigns");
        }
        finally
        {
            // Cleared in finally so that a failed load still removes the spinner.
            isLoading = false;
        }
    }

    private async Task LoadStats()
    {
        try
        {
            // On failure stats keeps its previous value; on the first load that is null, which
            // hides the stat cards.
            stats = await ApiClient.GetEmailCampaignStatsAsync();
        }
        catch
        {
            // Stats are optional
        }
    }

    /// <summary>
    /// Goes to the edit route with "new" in place of an id.
    /// </summary>
    private void CreateNewCampaign()
    {
        NavigationManager.NavigateTo("/commerce/admin/email-campaigns/edit/new");
    }

    private void EditCampaign(EmailCampaign campaign)
    {
        NavigationManager.NavigateTo($"/commerce/admin/email-campaigns/edit/{campaign.Id}");
    }

    /// <summary>
    /// Asks for confirmation first; any answer other than true, including null, counts as not
    /// confirmed. On success both the list and the stats reload, since sending changes status and
    /// totals.
    /// </summary>
    private async Task SendCampaign(EmailCampaign campaign)
    {
        var confirmed = await DialogService.Confirm(
            $"Are you sure you want to send '{campaign.Name}' now?",
            "Confirm Send",
            new ConfirmOptions { OkButtonText = "Send Now", CancelButtonText = "Cancel" });

        if (confirmed == true)
        {
            var result = await ApiClient.SendEmailCampaignAsync(campaign.Id);
            if (result)
            {
                NotificationService.Notify(NotificationSeverity.Success, "Success", "Campaign sending started");
                await LoadCampaigns();
                await LoadStats();
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to send campaign");
            }
        }
    }

    /// <summary>
    /// Opens a custom dialog whose date picker writes into the local scheduledAt through a closure,
    /// so after the dialog closes that local holds whatever was picked. Only the Schedule button
    /// closes with true. Cancel closes with false, and any other way of closing also leaves the
    /// result not true, so no request is sent.
    /// </summary>
    private async Task ScheduleCampaign(EmailCampaign campaign)
    {
        // The default offered in the picker is the current local time plus one hour, so 14:20
        // becomes 15:20 the same day.
        var scheduledAt = DateTime.Now.AddHours(1);

        // ds is the dialog service passed to the content factory; the buttons call its Close with
        // the value that OpenAsync then returns.
        var result = await DialogService.OpenAsync("Schedule Campaign", ds =>
        {
            return builder =>
            {
                builder.OpenComponent<RadzenStack>(0);
                builder.AddComponentParameter(1, "Gap", "1rem");
                builder.AddComponentParameter(2, "Style", "padding: 1rem;");
                builder.AddAttribute(3, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    childBuilder.OpenComponent<RadzenFormField>(0);
                    childBuilder.AddComponentParameter(1, "Text", "Schedule Date & Time");
                    childBuilder.AddComponentParameter(2, "Style", "width: 100%;");
                    childBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        fieldBuilder.OpenComponent<RadzenDatePicker<DateTime>>(0);
                        fieldBuilder.AddComponentParameter(1, "ShowTime", true);
                        fieldBuilder.AddComponentParameter(2, "DateFormat", "dd/MM/yyyy HH:mm");
                        fieldBuilder.AddComponentParameter(3, "Style", "width: 100%;");
                        fieldBuilder.AddComponentParameter(4, "Value", scheduledAt);
                        // Writes back to the captured local rather than to a field, so the code
                        // after the await sees the picked value without any component state.
                        fieldBuilder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, v => scheduledAt = v));
                        fieldBuilder.AddComponentParameter(6, "ValueExpression", (Expression<Func<DateTime>>)(() => scheduledAt));
                        fieldBuilder.CloseComponent();
                    }));
                    childBuilder.CloseComponent();

                    childBuilder.OpenComponent<RadzenStack>(4);
                    childBuilder.AddComponentParameter(5, "Orientation", Orientation.Horizontal);
                    childBuilder.AddComponentParameter(6, "Gap", "0.5rem");
                    childBuilder.AddComponentParameter(7, "JustifyContent", JustifyContent.End);
                    childBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(btnBuilder =>
                    {
                        btnBuilder.OpenComponent<RadzenButton>(0);
                        btnBuilder.AddComponentParameter(1, "Text", "Cancel");
                        btnBuilder.AddComponentParameter(2, "ButtonStyle", ButtonStyle.Light);
                        btnBuilder.AddComponentParameter(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ds.Close(false)));
                        btnBuilder.CloseComponent();

                        btnBuilder.OpenComponent<RadzenButton>(4);
                        btnBuilder.AddComponentParameter(5, "Text", "Schedule");
                        btnBuilder.AddComponentParameter(6, "ButtonStyle", ButtonStyle.Primary);
                        btnBuilder.AddComponentParameter(7, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ds.Close(true)));
                        btnBuilder.CloseComponent();
                    }));
                    childBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            };
        }, new DialogOptions { Width = "400px" });

        // Only an explicit true from the Schedule button goes on to call the API.
        if (result == true)
        {
            var success = await ApiClient.ScheduleEmailCampaignAsync(campaign.Id, scheduledAt);
            if (success)
            {
                // The message shows the chosen time without a year. Only the list reloads here, so
                // the stat cards keep their earlier values.
                NotificationService.Notify(NotificationSeverity.Success, "Success", $"Campaign scheduled for {scheduledAt:dd MMM HH:mm}");
                await LoadCampaigns();
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to schedule campaign");
            }
        }
    }

    /// <summary>
    /// Pauses at once with no confirmation dialog and reloads only the list on success.
    /// </summary>
    private async Task PauseCampaign(EmailCampaign campaign)
    {
        var success = await ApiClient.PauseEmailCampaignAsync(campaign.Id);
        if (success)
        {
            NotificationService.Notify(NotificationSeverity.Success, "Success", "Campaign paused");
            await LoadCampaigns();
        }
        else
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to pause campaign");
        }
    }

    /// <summary>
    /// Mirrors PauseCampaign against the resume call; each of these buttons appears only for
    /// campaigns in the matching status.
    /// </summary>
    private async Task ResumeCampaign(EmailCampaign campaign)
    {
        var success = await ApiClient.ResumeEmailCampaignAsync(campaign.Id);
        if (success)
        {
            NotificationService.Notify(NotificationSeverity.Success, "Success", "Campaign resumed");
            await LoadCampaigns();
        }
        else
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to resume campaign");
        }
    }

    /// <summary>
    /// Asks first, with buttons labelled so that "Cancel Campaign" confirms and "Keep Scheduled"
    /// backs out; only true goes on.
    /// </summary>
    private async Task CancelCampaign(EmailCampaign campaign)
    {
        var confirmed = await DialogService.Confirm(
            $"Are you sure you want to cancel '{campaign.Name}'?",
            "Confirm Cancel",
            new ConfirmOptions { OkButtonText = "Cancel Campaign", CancelButtonText = "Keep Scheduled" });

        if (confirmed == true)
        {
            var result = await ApiClient.CancelEmailCampaignAsync(campaign.Id);
            if (result)
            {
                NotificationService.Notify(NotificationSeverity.Success, "Success", "Campaign cancelled");
                await LoadCampaigns();
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to cancel campaign");
            }
        }
    }

    /// <summary>
    /// Duplicates with no confirmation, and a null reply means failure. On success the list
    /// reloads, then navigation moves to the edit page for the new campaign's Id.
    /// </summary>
    private async Task DuplicateCampaign(EmailCampaign campaign)
    {
        var newCampaign = await ApiClient.DuplicateEmailCampaignAsync(campaign.Id);
        if (newCampaign != null)
        {
            NotificationService.Notify(NotificationSeverity.Success, "Success", "Campaign duplicated");
            await LoadCampaigns();
            NavigationManager.NavigateTo($"/commerce/admin/email-campaigns/edit/{newCampaign.Id}");
        }
        else
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to duplicate campaign");
        }
    }

    /// <summary>
    /// Only offered for drafts. After confirmation and a successful delete, both the list and the
    /// stats reload, since the campaign count changes.
    /// </summary>
    private async Task DeleteCampaign(EmailCampaign campaign)
    {
        var confirmed = await DialogService.Confirm(
            $"Are you sure you want to delete '{campaign.Name}'?",
            "Confirm Delete",
            new ConfirmOptions { OkButtonText = "Delete", CancelButtonText = "Cancel" });

        if (confirmed == true)
        {
            var result = await ApiClient.DeleteEmailCampaignAsync(campaign.Id);
            if (result)
            {
                NotificationService.Notify(NotificationSeverity.Success, "Success", "Campaign deleted");
                await LoadCampaigns();
                await LoadStats();
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to delete campaign");
            }
        }
    }
}
