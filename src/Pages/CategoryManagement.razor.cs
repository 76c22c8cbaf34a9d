/*
 * Shows an admin page that lists categories in a paged, sortable and filterable grid, with buttons
 * to add, edit and delete them. OnInitializedAsync fills the categories field through the API
 * client, and RenderContent shows a spinner while loading is true and the grid after it turns
 * false. Add and edit navigate to a detail route keyed by a category id. Delete asks for
 * confirmation, calls the API, and on success reloads the whole list from the server.
 * BuildRenderTree builds the page from RenderHeader, RenderContent and RenderColumns.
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
/// A user in any one of the three listed roles may open the page.
/// </summary>
[Authorize(Roles = "CommerceAdmin,Admin,SuperAdmin")]
[Route("/commerce/admin/categories")]
public class CategoryManagement : ComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private CommerceApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Stays null until the first load finishes, and becomes an empty list if that load throws, so
    /// the grid is handed a list once loading is false.
    /// </summary>
    private List<Category>? categories;
    /// <summary>
    /// Starts true because the first render happens before OnInitializedAsync completes, so the
    /// spinner is shown instead of a grid with no data yet.
    /// </summary>
    private bool loading = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            title.AddContent(2, "Category Management - Commerce Admin")));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(3);
        builder.AddComponentParameter(4, "Gap", "1rem");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            // RenderHeader writes straight into this builder using sequences 0 to 3, so the card
            // below starts at 100 to keep sequence numbers distinct within the same builder.
            RenderHeader(stack);

            stack.OpenComponent<RadzenCard>(100);
            // The card calls RenderContent each time it renders, so it reads the current loading
            // and categories values on each pass.
            stack.AddAttribute(101, "ChildContent", (RenderFragment)RenderContent);
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddComponentParameter(1, "JustifyContent", JustifyContent.SpaceBetween);
        builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(4);
            row.AddComponentParameter(5, "Size", 6);
            row.AddAttribute(6, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenText>(7);
                column.AddComponentParameter(8, "TextStyle", TextStyle.H3);
                column.AddAttribute(9, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(10, "Category Management")));
                column.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(11);
            row.AddComponentParameter(12, "Size", 6);
            row.AddComponentParameter(13, "Style", "text-align: right;");
            row.AddAttribute(14, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenButton>(15);
                column.AddComponentParameter(16, "Text", "Add Category");
                column.AddComponentParameter(17, "Icon", "add");
                // Creating the callback with this as receiver makes the page re-render after the
                // handler runs.
                column.AddComponentParameter(18, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddCategory));
                column.AddComponentParameter(19, "ButtonStyle", ButtonStyle.Success);
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        // The early return means the spinner (sequences 0 to 5) and the grid (6 to 12) never
        // appear together, and their sequence ranges do not overlap.
        if (loading)
        {
            builder.OpenComponent<RadzenProgressBarCircular>(0);
            builder.AddComponentParameter(1, "ShowValue", true);
            builder.AddComponentParameter(2, "Mode", ProgressBarMode.Indeterminate);
            builder.AddComponentParameter(3, "Size", ProgressBarCircularSize.Medium);
            builder.AddAttribute(4, "Template", (RenderFragment)(template =>
                template.AddContent(5, "Loading categories...")));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<RadzenDataGrid<Category>>(6);
        builder.AddComponentParameter(7, "Data", categories);
        builder.AddComponentParameter(8, "AllowFiltering", true);
        builder.AddComponentParameter(9, "AllowPaging", true);
        builder.AddComponentParameter(10, "AllowSorting", true);
        builder.AddComponentParameter(11, "PageSize", 15);
        builder.AddAttribute(12, "Columns", (RenderFragment)RenderColumns);
        builder.CloseComponent();
    }

    private void RenderColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenDataGridColumn<Category>>(0);
        // Each Property string names a Category member, which the grid uses to read, sort and
        // filter that column.
        builder.AddComponentParameter(1, "Property", "Name");
        builder.AddComponentParameter(2, "Title", "Name");
        builder.AddComponentParameter(3, "Width", "250px");
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<Category>>(4);
        builder.AddComponentParameter(5, "Property", "Slug");
        builder.AddComponentParameter(6, "Title", "Slug");
        builder.AddComponentParameter(7, "Width", "200px");
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<Category>>(8);
        builder.AddComponentParameter(9, "Property", "Description");
        builder.AddComponentParameter(10, "Title", "Description");
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<Category>>(11);
        builder.AddComponentParameter(12, "Property", "IsActive");
        builder.AddComponentParameter(13, "Title", "Status");
        builder.AddComponentParameter(14, "Width", "100px");
        // The outer lambda receives the row's Category and returns the cell fragment. Badge style
        // and text both come from IsActive: true gives a Success badge reading "Active", and false
        // gives a Secondary badge reading "Inactive".
        builder.AddAttribute(15, "Template", (RenderFragment<Category>)(data => status =>
        {
            status.OpenComponent<RadzenBadge>(16);
            status.AddComponentParameter(17, "BadgeStyle", data.IsActive ? BadgeStyle.Success : BadgeStyle.Secondary);
            status.AddComponentParameter(18, "Text", data.IsActive ? "Active" : "Inactive");
            status.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<Category>>(19);
        builder.AddComponentParameter(20, "Property", "SortOrder");
        builder.AddComponentParameter(21, "Title", "Order");
        builder.AddComponentParameter(22, "Width", "80px");
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<Category>>(23);
        // The column has no Property to sort or filter on, so both features are turned off for it.
        builder.AddComponentParameter(24, "Title", "Actions");
        builder.AddComponentParameter(25, "Width", "150px");
        builder.AddComponentParameter(26, "Sortable", false);
        builder.AddComponentParameter(27, "Filterable", false);
        builder.AddAttribute(28, "Template", (RenderFragment<Category>)(data => actions =>
        {
            actions.OpenComponent<RadzenButton>(29);
            actions.AddComponentParameter(30, "Icon", "edit");
            actions.AddComponentParameter(31, "ButtonStyle", ButtonStyle.Light);
            actions.AddComponentParameter(32, "Size", ButtonSize.Small);
            // The lambda captures this row's data, so each button acts on its own category and not
            // on the last row rendered.
            actions.AddComponentParameter(33, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditCategory(data)));
            actions.AddComponentParameter(34, "Style", "margin-right: 4px;");
            actions.CloseComponent();

            actions.OpenComponent<RadzenButton>(35);
            actions.AddComponentParameter(36, "Icon", "delete");
            actions.AddComponentParameter(37, "ButtonStyle", ButtonStyle.Danger);
            actions.AddComponentParameter(38, "Size", ButtonSize.Small);
            // DeleteCategory returns a Task, and the callback awaits it, so the page re-renders
            // once the confirm, delete and reload have finished.
            actions.AddComponentParameter(39, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteCategory(data)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadCategories();
    }

    private async Task LoadCategories()
    {
        // Set true so that any render during the fetch shows the spinner. The finally block clears
        // it whether the call succeeds or throws.
        loading = true;
        try
        {
            categories = await ApiClient.GetCategoriesAsync();
        }
        catch (Exception ex)
        {
            // A load failure is only reported as a notification, so the page stays usable and
            // shows an empty grid.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = $"Failed to load categories: {ex.Message}",
                Duration = 3000
            });
            categories = [];
        }
        finally
        {
            loading = false;
        }
    }

    private void AddCategory()
    {
        // Uses the same detail route as EditCategory, with Guid.Empty as the id segment instead of
        // an existing category's id.
        Navigation.NavigateTo($"/commerce/admin/categories/{Guid.Empty}");
    }

    private void EditCategory(Category category)
    {
        Navigation.NavigateTo($"/commerce/admin/categories/{category.Id}");
    }

    private async Task DeleteCategory(Category category)
    {
        // Confirm yields a nullable bool, which is null when the dialog is dismissed without a
        // choice. Comparing with true treats a dismissal the same as Cancel.
        var confirmed = await DialogService.Confirm(
            $"Are you sure you want to delete '{category.Name}'?",
            "Confirm Delete",
            new ConfirmOptions { OkButtonText = "Delete", CancelButtonText = "Cancel" });

        if (confirmed == true)
        {
            // The API reports the outcome as a bool, and only true leads to the reload.
            var success = await ApiClient.DeleteCategoryAsync(category.Id);
            if (success)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = "Success",
                    Detail = "Category deleted",
                    Duration = 3000
                });
                // Reloads from the server instead of removing the row locally, so the grid matches
                // the stored data after the delete.
                await LoadCategories();
            }
            else
            {
                // On failure the current list is left as it is, so the category stays visible in
                // the grid.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Failed to delete category",
                    Duration = 3000
                });
            }
        }
    }
}
