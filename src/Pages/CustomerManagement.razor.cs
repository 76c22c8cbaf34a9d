/*
 * Shows admins a paged, sortable and filterable grid of customers fetched once when the page
 * initializes, with a spinner while the fetch runs. The render tree is built by hand:
 * BuildRenderTree lays out the title, heading and card, and hands the card body to
 * RenderCardContent and the grid columns to RenderColumns. LoadCustomers writes the loading flag
 * and customer list, and RenderCardContent reads them to choose between spinner and grid. Clicking
 * a row navigates to that customer's detail route by Id.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Radzen;
using Radzen.Blazor;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Pages;

/// <summary>
/// Customer management page for viewing customers
/// </summary>
[Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
[Route("/commerce/admin/customers")]
public class CustomerManagement : ComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private CommerceApiClient ApiClient { get; set; } = null!;

    /// <summary>
    /// Null until the first fetch finishes; a failed fetch leaves an empty list, so the grid gets
    /// no rows instead of null.
    /// </summary>
    private List<Customer>? customers;
    /// <summary>
    /// Starts true because the first render happens while the awaited fetch is still pending, so it
    /// must show the spinner.
    /// </summary>
    private bool loading = true;

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders, and
    /// each lambda or delegated method is its own fragment, which is why numbering restarts at 0 in
    /// RenderCardContent and RenderColumns.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            title.AddContent(2, "Customer Management - Commerce Admin")));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(3);
        builder.AddComponentParameter(4, "Gap", "1rem");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenText>(6);
            stack.AddComponentParameter(7, "TextStyle", TextStyle.H3);
            stack.AddAttribute(8, "ChildContent", (RenderFragment)(heading =>
                heading.AddContent(9, "Customer Management")));
            stack.CloseComponent();

            stack.OpenComponent<RadzenCard>(10);
            // The method group runs on every render of the card, so it always reads the current
            // loading and customers values.
            stack.AddAttribute(11, "ChildContent", (RenderFragment)RenderCardContent);
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderCardContent(RenderTreeBuilder card)
    {
        // Cleared only in LoadCustomers' finally block, and the re-render after OnInitializedAsync
        // completes then swaps the spinner for the grid.
        if (loading)
        {
            card.OpenComponent<RadzenProgressBarCircular>(0);
            card.AddComponentParameter(1, "ShowValue", true);
            card.AddComponentParameter(2, "Mode", ProgressBarMode.Indeterminate);
            card.AddComponentParameter(3, "Size", ProgressBarCircularSize.Medium);
            card.AddAttribute(4, "Template", (RenderFragment)(template =>
                template.AddContent(5, "Loading customers...")));
            card.CloseComponent();
            // Returning here keeps the grid out of the spinner render; the grid's sequence numbers
            // start at 6 so they don't overlap the spinner's 0 to 5.
            return;
        }

        card.OpenComponent<RadzenDataGrid<Customer>>(6);
        card.AddComponentParameter(7, "Data", customers);
        card.AddComponentParameter(8, "AllowFiltering", true);
        card.AddComponentParameter(9, "AllowPaging", true);
        card.AddComponentParameter(10, "AllowSorting", true);
        card.AddComponentParameter(11, "PageSize", 15);
        card.AddComponentParameter(12, "RowClick",
            EventCallback.Factory.Create<DataGridRowMouseEventArgs<Customer>>(this, ViewCustomer));
        card.AddComponentParameter(13, "Style", "cursor: pointer;");
        card.AddAttribute(14, "Columns", (RenderFragment)RenderColumns);
        card.CloseComponent();
    }

    private void RenderColumns(RenderTreeBuilder columns)
    {
        columns.OpenComponent<RadzenDataGridColumn<Customer>>(0);
        columns.AddComponentParameter(1, "Property", "FullName");
        columns.AddComponentParameter(2, "Title", "Name");
        columns.AddComponentParameter(3, "Width", "200px");
        columns.CloseComponent();

        columns.OpenComponent<RadzenDataGridColumn<Customer>>(4);
        columns.AddComponentParameter(5, "Property", "Email");
        columns.AddComponentParameter(6, "Title", "Email");
        columns.AddComponentParameter(7, "Width", "220px");
        columns.CloseComponent();

        columns.OpenComponent<RadzenDataGridColumn<Customer>>(8);
        columns.AddComponentParameter(9, "Property", "TotalOrders");
        columns.AddComponentParameter(10, "Title", "Orders");
        columns.AddComponentParameter(11, "Width", "80px");
        columns.CloseComponent();

        columns.OpenComponent<RadzenDataGridColumn<Customer>>(12);
        columns.AddComponentParameter(13, "Property", "TotalSpent");
        columns.AddComponentParameter(14, "Title", "Total Spent");
        columns.AddComponentParameter(15, "Width", "120px");
        // The template changes only how the cell looks, and Property stays TotalSpent so sorting
        // and filtering still use the numeric value; 1234.5 renders as £1,234.50 where the current
        // culture groups with commas.
        columns.AddAttribute(16, "Template", (RenderFragment<Customer>)(data => cell =>
        {
            cell.AddMarkupContent(17, "£");
            cell.AddContent(18, data.TotalSpent.ToString("N2"));
        }));
        columns.CloseComponent();

        columns.OpenComponent<RadzenDataGridColumn<Customer>>(19);
        columns.AddComponentParameter(20, "Property", "IsActive");
        columns.AddComponentParameter(21, "Title", "Status");
        columns.AddComponentParameter(22, "Width", "100px");
        columns.AddAttribute(23, "Template", (RenderFragment<Customer>)(data => cell =>
        {
            cell.OpenComponent<RadzenBadge>(24);
            // Both the colour and the label follow IsActive, so true shows a Success "Active"
            // badge and false a Secondary "Inactive" one.
            cell.AddComponentParameter(25, "BadgeStyle", data.IsActive ? BadgeStyle.Success : BadgeStyle.Secondary);
            cell.AddComponentParameter(26, "Text", data.IsActive ? "Active" : "Inactive");
            cell.CloseComponent();
        }));
        columns.CloseComponent();

        columns.OpenComponent<RadzenDataGridColumn<Customer>>(27);
        columns.AddComponentParameter(28, "Property", "CreatedAt");
        columns.AddComponentParameter(29, "Title", "Joined");
        columns.AddComponentParameter(30, "Width", "120px");
        // Month-first pattern applied to the default cell text, whatever the user's culture.
        columns.AddComponentParameter(31, "FormatString", "{0:MM/dd/yyyy}");
        columns.CloseComponent();

        columns.OpenComponent<RadzenDataGridColumn<Customer>>(32);
        columns.AddComponentParameter(33, "Property", "LastLoginAt");
        columns.AddComponentParameter(34, "Title", "Last Login");
        columns.AddComponentParameter(35, "Width", "140px");
        columns.AddAttribute(36, "Template", (RenderFragment<Customer>)(data => cell =>
            cell.AddContent(37, data.LastLoginAt?.ToString("MM/dd/yyyy HH:mm") ?? "Never")));
        columns.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadCustomers();
    }

    private async Task LoadCustomers()
    {
        // Already true on the first call, but this puts the spinner back if the method runs again.
        loading = true;

        try
        {
            customers = await ApiClient.GetCustomersAsync();
        }
        catch (Exception ex)
        {
            // The exception message is shown in a notification that lasts 3000 milliseconds.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = $"Failed to load customers: {ex.Message}",
                Duration = 3000
            });
            // An empty list lets the grid render with no rows after a failure.
            customers = new List<Customer>();
        }
        finally
        {
            // Runs on both success and failure, so the spinner never stays up once the fetch ends.
            loading = false;
        }
    }

    private void ViewCustomer(DataGridRowMouseEventArgs<Customer> args)
    {
        Navigation.NavigateTo($"/commerce/admin/customers/{args.Data.Id}");
    }
}
