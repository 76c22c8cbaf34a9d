/*
 * Admin page that loads discount codes from the API client and shows them in a paged, sortable,
 * filterable grid, with buttons to add, edit or delete a code. The render tree is built by hand:
 * the page content splits into a header row with the add button and a card that shows either a
 * spinner or the grid, depending on the loading flag. The grid's columns mostly come from one
 * shared helper. Deleting asks for confirmation, calls the API and, on success, reloads the whole
 * list so the grid matches the server.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Pages;

/// <summary>
/// A comma-separated role list admits a user who is in any one of the listed roles.
/// </summary>
[Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
[Route("/commerce/admin/discounts")]
public class DiscountManagement : ComponentBase
{
    /// <summary>
    /// Stays null until the first load finishes; a failed load replaces it with an empty list
    /// rather than leaving it null.
    /// </summary>
    private List<DiscountCode> discounts;
    /// <summary>
    /// Starts true so the first render, which can happen before OnInitializedAsync completes, shows
    /// the spinner instead of handing the grid a null list.
    /// </summary>
    private bool loading = true;

    [Inject]
    private NavigationManager Navigation { get; set; }

    [Inject]
    private NotificationService NotificationService { get; set; }

    [Inject]
    private DialogService DialogService { get; set; }

    [Inject]
    private CommerceApiClient ApiClient { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", new RenderFragment(title => title.AddContent(2, "Discount Management - Commerce Admin")));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(3);
        builder.AddComponentParameter(4, "Gap", "1rem");
        // Passed as a method group, so the content is built from the current field values each
        // time the stack renders its children.
        builder.AddAttribute(5, "ChildContent", new RenderFragment(RenderPageContent));
        builder.CloseComponent();
    }

    private void RenderPageContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(10);
        builder.AddComponentParameter(11, "JustifyContent", JustifyContent.SpaceBetween);
        builder.AddComponentParameter(12, "AlignItems", AlignItems.Center);
        builder.AddAttribute(13, "ChildContent", new RenderFragment(RenderHeader));
        builder.CloseComponent();

        builder.OpenComponent<RadzenCard>(14);
        builder.AddAttribute(15, "ChildContent", new RenderFragment(RenderCardContent));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenColumn>(20);
        builder.AddComponentParameter(21, "Size", 6);
        builder.AddAttribute(22, "ChildContent", new RenderFragment(column =>
        {
            column.OpenComponent<RadzenText>(23);
            column.AddComponentParameter(24, "TextStyle", TextStyle.H3);
            column.AddAttribute(25, "ChildContent", new RenderFragment(text => text.AddContent(26, "Discount Management")));
            column.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenColumn>(27);
        builder.AddComponentParameter(28, "Size", 6);
        builder.AddComponentParameter(29, "Style", "text-align: right;");
        builder.AddAttribute(30, "ChildContent", new RenderFragment(column =>
        {
            column.OpenComponent<RadzenButton>(31);
            column.AddComponentParameter(32, "Text", "Add Discount");
            column.AddComponentParameter(33, "Icon", "add");
            column.AddComponentParameter(34, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddDiscount));
            column.AddComponentParameter(35, "ButtonStyle", ButtonStyle.Success);
            column.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderCardContent(RenderTreeBuilder builder)
    {
        // The early return means the grid is never built while loading is set.
        if (loading)
        {
            builder.OpenComponent<RadzenProgressBarCircular>(40);
            builder.AddComponentParameter(41, "ShowValue", true);
            builder.AddComponentParameter(42, "Mode", ProgressBarMode.Indeterminate);
            builder.AddComponentParameter(43, "Size", ProgressBarCircularSize.Medium);
            builder.AddAttribute(44, "Template", new RenderFragment(template => template.AddContent(45, "Loading discounts...")));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<RadzenDataGrid<DiscountCode>>(46);
        // After a reload a new list is assigned to the field, so the next render passes that list
        // to the grid.
        builder.AddComponentParameter(47, "Data", discounts);
        builder.AddComponentParameter(48, "AllowFiltering", true);
        builder.AddComponentParameter(49, "AllowPaging", true);
        builder.AddComponentParameter(50, "AllowSorting", true);
        builder.AddComponentParameter(51, "PageSize", 15);
        builder.AddAttribute(52, "Columns", new RenderFragment(RenderColumns));
        builder.CloseComponent();
    }

    private void RenderColumns(RenderTreeBuilder builder)
    {
        // Column bases are spaced 10 apart because RenderColumn uses base+1 to base+4 for its
        // parameters; for example Code at 100 takes 101 for Property, 102 for Title, 103 for Width
        // and 104 for Template.
        RenderColumn(builder, 100, "Code", "Code", "150px", data => cell =>
        {
            cell.OpenElement(0, "code");
            cell.AddAttribute(1, "style", "font-weight: bold;");
            cell.AddContent(2, data.Code);
            cell.CloseElement();
        });

        // With no width and no template, the grid shows the Description property as is and chooses
        // its own width.
        RenderColumn(builder, 110, "Description", "Description", null, null);

        RenderColumn(builder, 120, "Type", "Type", "120px", data => cell =>
            cell.AddContent(0, GetTypeDisplay(data.Type)));

        RenderColumn(builder, 130, "Value", "Value", "100px", data => cell =>
            cell.AddContent(0, GetValueDisplay(data)));

        RenderColumn(builder, 140, "TimesUsed", "Uses", "80px", data => cell =>
        {
            cell.AddContent(0, data.TimesUsed);
            cell.AddContent(1, " / ");
            // A null UsageLimit means no limit and prints as ∞; for example 3 uses with no limit
            // shows "3 / ∞", and with a limit of 10 shows "3 / 10".
            cell.AddContent(2, data.UsageLimit?.ToString() ?? "∞");
        });

        // The property is null because the status comes from several flags; the column has no
        // bound property and is drawn only by its template.
        RenderColumn(builder, 150, null, "Status", "120px", data => cell =>
            RenderStatusBadge(cell, data));

        RenderColumn(builder, 160, "ExpiresAt", "Expires", "120px", data => cell =>
            cell.AddContent(0, data.ExpiresAt?.ToString("MM/dd/yyyy") ?? "Never"));

        // Built inline rather than through RenderColumn because sorting and filtering have to be
        // turned off for this column.
        builder.OpenComponent<RadzenDataGridColumn<DiscountCode>>(170);
        builder.AddComponentParameter(171, "Title", "Actions");
        builder.AddComponentParameter(172, "Width", "150px");
        builder.AddComponentParameter(173, "Sortable", false);
        builder.AddComponentParameter(174, "Filterable", false);
        builder.AddAttribute(175, "Template", (RenderFragment<DiscountCode>)(data => cell =>
        {
            cell.OpenComponent<RadzenButton>(0);
            cell.AddComponentParameter(1, "Icon", "edit");
            cell.AddComponentParameter(2, "ButtonStyle", ButtonStyle.Light);
            cell.AddComponentParameter(3, "Size", ButtonSize.Small);
            // Each lambda captures its own row's data, so each button acts on the discount in its
            // own row.
            cell.AddComponentParameter(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditDiscount(data)));
            cell.AddComponentParameter(5, "Style", "margin-right: 4px;");
            cell.CloseComponent();

            cell.OpenComponent<RadzenButton>(6);
            cell.AddComponentParameter(7, "Icon", "delete");
            cell.AddComponentParameter(8, "ButtonStyle", ButtonStyle.Danger);
            cell.AddComponentParameter(9, "Size", ButtonSize.Small);
            cell.AddComponentParameter(10, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteDiscount(data)));
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Null property, width or template arguments are skipped, but their sequence offsets stay
    /// reserved, so the numbers stay fixed whichever parameters are present.
    /// </summary>
    private static void RenderColumn(RenderTreeBuilder builder, int sequence, string property, string title, string width, RenderFragment<DiscountCode> template)
    {
        builder.OpenComponent<RadzenDataGridColumn<DiscountCode>>(sequence);
        if (property != null)
        {
            builder.AddComponentParameter(sequence + 1, "Property", property);
        }
        builder.AddComponentParameter(sequence + 2, "Title", title);
        if (width != null)
        {
            builder.AddComponentParameter(sequence + 3, "Width", width);
        }
        if (template != null)
        {
            builder.AddAttribute(sequence + 4, "Template", template);
        }
        builder.CloseComponent();
    }

    private static void RenderStatusBadge(RenderTreeBuilder builder, DiscountCode data)
    {
        BadgeStyle style;
        string text;
        // The order of the checks sets the priority: an inactive code that is also expired shows
        // "Inactive", and an active code that is both scheduled and at its limit shows
        // "Scheduled".
        if (!data.IsActive)
        {
            style = BadgeStyle.Secondary;
            text = "Inactive";
        }
        else if (data.IsExpired)
        {
            style = BadgeStyle.Danger;
            text = "Expired";
        }
        else if (data.IsNotYetActive)
        {
            style = BadgeStyle.Warning;
            text = "Scheduled";
        }
        else if (data.IsUsageLimitReached)
        {
            style = BadgeStyle.Info;
            text = "Limit Reached";
        }
        else
        {
            style = BadgeStyle.Success;
            text = "Active";
        }

        builder.OpenComponent<RadzenBadge>(0);
        builder.AddComponentParameter(1, "BadgeStyle", style);
        builder.AddComponentParameter(2, "Text", text);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadDiscounts();
    }

    private async Task LoadDiscounts()
    {
        // Set again on each call so that a render during a reload, such as the one after a delete,
        // shows the spinner.
        loading = true;
        try
        {
            discounts = await ApiClient.GetDiscountsAsync();
        }
        catch (Exception ex)
        {
            // The exception message is shown for 3000 ms, and the list is emptied so the grid
            // shows no rows rather than null data.
            NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to load discounts: " + ex.Message, 3000);
            discounts = new List<DiscountCode>();
        }
        finally
        {
            // Runs on both success and failure, so the spinner is always cleared once the fetch
            // ends.
            loading = false;
        }
    }

    private void AddDiscount()
    {
        Navigation.NavigateTo("/commerce/admin/discounts/00000000-0000-0000-0000-000000000000");
    }

    private void EditDiscount(DiscountCode discount)
    {
        Navigation.NavigateTo($"/commerce/admin/discounts/{discount.Id}");
    }

    private async Task DeleteDiscount(DiscountCode discount)
    {
        // Confirm yields a nullable bool.
        var confirmed = await DialogService.Confirm(
            "Are you sure you want to delete discount '" + discount.Code + "'?",
            "Confirm Delete",
            new ConfirmOptions { OkButtonText = "Delete", CancelButtonText = "Cancel" });

        // Comparing with true treats a dismissed dialog (null) the same as Cancel.
        if (confirmed == true)
        {
            // A false result leaves the current list untouched; the list is reloaded only after a
            // successful delete.
            if (await ApiClient.DeleteDiscountAsync(discount.Id))
            {
                NotificationService.Notify(NotificationSeverity.Success, "Success", "Discount deleted", 3000);
                await LoadDiscounts();
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to delete discount", 3000);
            }
        }
    }

    /// <summary>
    /// Any enum value not listed falls back to its enum name.
    /// </summary>
    private static string GetTypeDisplay(DiscountType type) => type switch
    {
        DiscountType.Percentage => "Percentage",
        DiscountType.FixedAmount => "Fixed Amount",
        DiscountType.FreeShipping => "Free Shipping",
        _ => type.ToString()
    };

    /// <summary>
    /// For example, a Percentage value of 15 shows "15%" and a FixedAmount of 1234.5 shows
    /// "£1,234.50", since N2 adds group separators and two decimals; FreeShipping ignores Value.
    /// </summary>
    private static string GetValueDisplay(DiscountCode discount) => discount.Type switch
    {
        DiscountType.Percentage => $"{discount.Value}%",
        DiscountType.FixedAmount => $"£{discount.Value:N2}",
        DiscountType.FreeShipping => "Free",
        _ => discount.Value.ToString()
    };
}
