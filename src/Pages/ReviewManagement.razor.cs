/*
 * Renders an admin page for moderating product reviews, built in C# with RenderTreeBuilder calls
 * rather than Razor markup. On initialization, and again on the refresh button, LoadReviews
 * fetches reviews through CommerceApiClient into the reviews list. While that runs, the loading
 * flag makes the card show a spinner instead of the grid. The grid binds to filteredReviews, a
 * view over the list that drops approved reviews when the pending-only checkbox is on. Approving a
 * review updates the loaded object in place, while deleting asks for confirmation and then reloads
 * the whole list from the API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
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
[Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
[Route("/commerce/admin/reviews")]
public class ReviewManagement : ComponentBase
{
    /// <summary>
    /// The null! initializers only silence nullable warnings, because Blazor assigns injected
    /// properties before lifecycle methods run.
    /// </summary>
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private CommerceApiClient ApiClient { get; set; } = null!;
    
    /// <summary>
    /// Starts true so the first render, which can happen before OnInitializedAsync finishes, shows
    /// the spinner rather than an empty grid.
    /// </summary>
    private bool loading = true;
    /// <summary>
    /// Stays null until the first load finishes; a failed load replaces it with an empty list
    /// instead of leaving it null.
    /// </summary>
    private List<ProductReview>? reviews;
    /// <summary>
    /// Defaults to true so the page opens on the unapproved queue.
    /// </summary>
    private bool showPendingOnly = true;
    
    /// <summary>
    /// Evaluated on every access, and the Where is lazy, so a review whose IsApproved is set to
    /// true drops out of the pending view on the next render without any reload.
    /// </summary>
    private IEnumerable<ProductReview>? filteredReviews
        => showPendingOnly ? reviews?.Where(r => !r.IsApproved) : reviews;
    
    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders; they
    /// must stay constant and must not be computed at run time.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            title.AddContent(2, "Review Management - Commerce Admin")));
        builder.CloseComponent();
        
        builder.OpenComponent<RadzenStack>(3);
        builder.AddComponentParameter(4, "Gap", "1rem");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenRow>(6);
            stack.AddComponentParameter(7, "JustifyContent", JustifyContent.SpaceBetween);
            stack.AddComponentParameter(8, "AlignItems", AlignItems.Center);
            // Passing the method as a RenderFragment makes BuildHeader run again on each render,
            // so it always reads the current showPendingOnly.
            stack.AddAttribute(9, "ChildContent", (RenderFragment)BuildHeader);
            stack.CloseComponent();
            
            stack.OpenComponent<RadzenCard>(10);
            stack.AddAttribute(11, "ChildContent", (RenderFragment)BuildContent);
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }
    
    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddComponentParameter(1, "Size", 6);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenText>(3);
            column.AddComponentParameter(4, "TextStyle", TextStyle.H3);
            column.AddAttribute(5, "ChildContent", (RenderFragment)(text =>
                text.AddContent(6, "Review Management")));
            column.CloseComponent();
        }));
        builder.CloseComponent();
        
        builder.OpenComponent<RadzenColumn>(7);
        builder.AddComponentParameter(8, "Size", 6);
        builder.AddComponentParameter(9, "Style", "text-align: right;");
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenCheckBox<bool>>(11);
            column.AddComponentParameter(12, "Name", "pending");
            // Value, ValueChanged and ValueExpression together do by hand what @bind-Value would
            // generate in Razor.
            column.AddComponentParameter(13, "Value", showPendingOnly);
            column.AddComponentParameter(14, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, (bool value) => { showPendingOnly = value; }));
            column.AddComponentParameter(15, "ValueExpression",
                (Expression<Func<bool>>)(() => showPendingOnly));
            column.CloseComponent();
            
            column.OpenComponent<RadzenLabel>(16);
            column.AddComponentParameter(17, "Text", "Show pending only");
            column.AddComponentParameter(18, "Component", "pending");
            column.AddComponentParameter(19, "Style", "margin-left: 8px;");
            column.CloseComponent();
            
            column.OpenComponent<RadzenButton>(20);
            column.AddComponentParameter(21, "Icon", "refresh");
            column.AddComponentParameter(22, "ButtonStyle", ButtonStyle.Light);
            column.AddComponentParameter(23, "Click",
                EventCallback.Factory.Create<MouseEventArgs>(this, LoadReviews));
            column.AddComponentParameter(24, "Style", "margin-left: 1rem;");
            column.CloseComponent();
        }));
        builder.CloseComponent();
    }
    
    private void BuildContent(RenderTreeBuilder builder)
    {
        // Returns early while loading, so the grid is never built from a list that is still null.
        if (loading)
        {
            builder.OpenComponent<RadzenProgressBarCircular>(0);
            builder.AddComponentParameter(1, "ShowValue", true);
            builder.AddComponentParameter(2, "Mode", ProgressBarMode.Indeterminate);
            builder.AddComponentParameter(3, "Size", ProgressBarCircularSize.Medium);
            builder.AddAttribute(4, "Template", (RenderFragment)(template =>
                template.AddContent(5, "Loading reviews...")));
            builder.CloseComponent();
            return;
        }
        
        builder.OpenComponent<RadzenDataGrid<ProductReview>>(6);
        // Receives the possibly lazy query from filteredReviews, not a copy, so the grid reflects
        // in-place changes to reviews.
        builder.AddComponentParameter(7, "Data", filteredReviews);
        builder.AddComponentParameter(8, "AllowFiltering", true);
        builder.AddComponentParameter(9, "AllowPaging", true);
        builder.AddComponentParameter(10, "AllowSorting", true);
        builder.AddComponentParameter(11, "PageSize", 10);
        builder.AddAttribute(12, "Columns", (RenderFragment)BuildColumns);
        builder.CloseComponent();
    }
    
    private void BuildColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenDataGridColumn<ProductReview>>(0);
        // The dotted path is what the grid uses for sorting and filtering, while the Template
        // controls display and shows a fallback label when Product is null.
        builder.AddComponentParameter(1, "Property", "Product.Name");
        builder.AddComponentParameter(2, "Title", "Product");
        builder.AddComponentParameter(3, "Width", "200px");
        builder.AddAttribute(4, "Template", (RenderFragment<ProductReview>)(data => cell =>
            cell.AddContent(5, data.Product?.Name ?? "Unknown Product")));
        builder.CloseComponent();
        
        builder.OpenComponent<RadzenDataGridColumn<ProductReview>>(6);
        builder.AddComponentParameter(7, "Property", "CustomerName");
        builder.AddComponentParameter(8, "Title", "Customer");
        builder.AddComponentParameter(9, "Width", "150px");
        builder.AddAttribute(10, "Template", (RenderFragment<ProductReview>)(data => cell =>
            cell.AddContent(11, data.CustomerName ?? data.CustomerEmail ?? "Anonymous")));
        builder.CloseComponent();
        
        builder.OpenComponent<RadzenDataGridColumn<ProductReview>>(12);
        builder.AddComponentParameter(13, "Property", "Rating");
        builder.AddComponentParameter(14, "Title", "Rating");
        builder.AddComponentParameter(15, "Width", "120px");
        builder.AddAttribute(16, "Template", (RenderFragment<ProductReview>)(data => cell =>
        {
            // Draws five icons per row, filled while star is no greater than Rating. For example,
            // Rating 3 gives three filled stars and two outlines. A Rating of 0 or less gives all
            // outlines, and one above 5 gives five filled.
            for (var star = 1; star <= 5; star++)
            {
                if (star <= data.Rating)
                {
                    // Reusing the same sequence numbers on each pass of the loop is allowed,
                    // because a loop repeats the same source position.
                    cell.OpenComponent<RadzenIcon>(17);
                    cell.AddComponentParameter(18, "Icon", "star");
                    cell.AddComponentParameter(19, "Style", "color: gold; font-size: 14px;");
                    cell.CloseComponent();
                }
                else
                {
                    cell.OpenComponent<RadzenIcon>(20);
                    cell.AddComponentParameter(21, "Icon", "star_border");
                    cell.AddComponentParameter(22, "Style", "color: #ccc; font-size: 14px;");
                    cell.CloseComponent();
                }
            }
        }));
        builder.CloseComponent();
        
        builder.OpenComponent<RadzenDataGridColumn<ProductReview>>(23);
        builder.AddComponentParameter(24, "Property", "Comment");
        builder.AddComponentParameter(25, "Title", "Review");
        builder.AddAttribute(26, "Template", (RenderFragment<ProductReview>)(data => cell =>
        {
            cell.OpenElement(27, "div");
            // Clips title and comment to a single 300px line with an ellipsis, so long reviews
            // don't stretch the row.
            cell.AddAttribute(28, "style", "max-width: 300px; overflow: hidden; text-overflow: ellipsis; white-space: nowrap;");
            // The bold title and its line break appear only when a title exists; otherwise the
            // cell holds just the comment.
            if (!string.IsNullOrEmpty(data.Title))
            {
                cell.OpenElement(29, "strong");
                cell.AddContent(30, data.Title);
                cell.CloseElement();
                // Only this constant string is inserted as raw markup; Title and Comment go
                // through AddContent, which HTML-encodes text.
                cell.AddMarkupContent(31, "<br>");
            }
            cell.AddContent(32, data.Comment);
            cell.CloseElement();
        }));
        builder.CloseComponent();
        
        builder.OpenComponent<RadzenDataGridColumn<ProductReview>>(33);
        builder.AddComponentParameter(34, "Property", "IsApproved");
        builder.AddComponentParameter(35, "Title", "Status");
        builder.AddComponentParameter(36, "Width", "100px");
        builder.AddAttribute(37, "Template", (RenderFragment<ProductReview>)(data => cell =>
        {
            if (data.IsApproved)
            {
                cell.OpenComponent<RadzenBadge>(38);
                cell.AddComponentParameter(39, "BadgeStyle", BadgeStyle.Success);
                cell.AddComponentParameter(40, "Text", "Approved");
                cell.CloseComponent();
                // Returning here keeps the Pending badge from also rendering for approved reviews.
                return;
            }
            cell.OpenComponent<RadzenBadge>(41);
            cell.AddComponentParameter(42, "BadgeStyle", BadgeStyle.Warning);
            cell.AddComponentParameter(43, "Text", "Pending");
            cell.CloseComponent();
        }));
        builder.CloseComponent();
        
        builder.OpenComponent<RadzenDataGridColumn<ProductReview>>(44);
        builder.AddComponentParameter(45, "Property", "IsVerifiedPurchase");
        builder.AddComponentParameter(46, "Title", "Verified");
        builder.AddComponentParameter(47, "Width", "80px");
        builder.AddAttribute(48, "Template", (RenderFragment<ProductReview>)(data => cell =>
        {
            // Unverified reviews leave the cell empty instead of showing a negative icon.
            if (data.IsVerifiedPurchase)
            {
                cell.OpenComponent<RadzenIcon>(49);
                cell.AddComponentParameter(50, "Icon", "verified");
                cell.AddComponentParameter(51, "Style", "color: green;");
                cell.CloseComponent();
            }
        }));
        builder.CloseComponent();
        
        builder.OpenComponent<RadzenDataGridColumn<ProductReview>>(52);
        builder.AddComponentParameter(53, "Property", "CreatedAt");
        builder.AddComponentParameter(54, "Title", "Date");
        builder.AddComponentParameter(55, "Width", "120px");
        // This column has no Template, so the grid formats CreatedAt itself as month/day/year.
        builder.AddComponentParameter(56, "FormatString", "{0:MM/dd/yyyy}");
        builder.CloseComponent();
        
        // With no Property the column is bound to no field, so sorting and filtering are switched
        // off for it explicitly.
        builder.OpenComponent<RadzenDataGridColumn<ProductReview>>(57);
        builder.AddComponentParameter(58, "Title", "Actions");
        builder.AddComponentParameter(59, "Width", "150px");
        builder.AddComponentParameter(60, "Sortable", false);
        builder.AddComponentParameter(61, "Filterable", false);
        builder.AddAttribute(62, "Template", (RenderFragment<ProductReview>)(data => cell =>
        {
            // The approve button appears only for pending reviews, and the delete button follows
            // for every row.
            if (!data.IsApproved)
            {
                cell.OpenComponent<RadzenButton>(63);
                cell.AddComponentParameter(64, "Icon", "check");
                cell.AddComponentParameter(65, "ButtonStyle", ButtonStyle.Success);
                cell.AddComponentParameter(66, "Size", ButtonSize.Small);
                cell.AddComponentParameter(67, "Click",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => ApproveReview(data)));
                cell.AddComponentParameter(68, "Title", "Approve");
                cell.AddComponentParameter(69, "Style", "margin-right: 4px;");
                cell.CloseComponent();
            }
            cell.OpenComponent<RadzenButton>(70);
            cell.AddComponentParameter(71, "Icon", "delete");
            cell.AddComponentParameter(72, "ButtonStyle", ButtonStyle.Danger);
            cell.AddComponentParameter(73, "Size", ButtonSize.Small);
            cell.AddComponentParameter(74, "Click",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteReview(data)));
            cell.AddComponentParameter(75, "Title", "Delete");
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }
    
    protected override async Task OnInitializedAsync()
    {
        // Runs the first load. The page renders with the spinner until it completes.
        await LoadReviews();
    }
    
    private async Task LoadReviews()
    {
        // Set again here because LoadReviews is also the refresh handler, when loading is already
        // false.
        loading = true;
        
        try
        {
            reviews = await ApiClient.GetReviewsAsync(false); // Get all, not just approved
        }
        catch (Exception ex)
        {
            // Shows the exception message to the user and then substitutes an empty list, so the
            // grid renders with no rows instead of failing.
            NotificationService.Notify(NotificationSeverity.Error, "Error", 
                $"Failed to load reviews: {ex.Message}");
            reviews = new List<ProductReview>();
        }
        finally
        {
            // Cleared in finally so both the success and the error path leave the spinner state.
            loading = false;
        }
    }
    
    private async Task ApproveReview(ProductReview review)
    {
        var result = await ApiClient.ApproveReviewAsync(review.Id);
        
        // Any non-null result counts as success; only null is reported as a failure.
        if (result != null)
        {
            // Marks the already loaded object rather than refetching, so the Status badge flips
            // and, with pending-only on, the row leaves the filtered view.
            review.IsApproved = true;
            
            NotificationService.Notify(NotificationSeverity.Success, "Success", 
                $"Review approved");
            // Requests a render so the badge, the hidden approve button and the filtered rows show
            // the change.
            StateHasChanged();
        }
        else
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", 
                "Failed to approve review");
        }
    }
    
    private async Task DeleteReview(ProductReview review)
    {
        // Confirm yields a nullable bool, which can be null when the dialog is dismissed without
        // pressing either button.
        var confirmed = await DialogService.Confirm(
            "Are you sure you want to delete this review?",
            "Confirm Delete",
            new ConfirmOptions { OkButtonText = "Delete", CancelButtonText = "Cancel" });
        
        // Comparing with true treats both null and false as a cancel, so nothing is deleted unless
        // Delete was pressed.
        if (confirmed == true)
        {
            var success = await ApiClient.DeleteReviewAsync(review.Id);
            
            if (success)
            {
                NotificationService.Notify(NotificationSeverity.Success, "Success", 
                    "Review deleted");
                // Reloads the full list instead of removing the row locally, so the grid shows the
                // server's state after the delete.
                await LoadReviews();
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", 
                    "Failed to delete review");
            }
        }
    }
}
