/*
 * Backs an admin page that edits one category, or creates one when Id is the empty Guid.
 * Initialization first fetches the parent-category options. It then either builds a fresh active
 * Category in memory or fetches the existing one through CommerceApiClient. SaveCategory sends the
 * shared category field as a create or an update, depending on IsNew. A successful save, a missing
 * category and GoBack all navigate to the category list.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Pages;

public partial class CategoryEdit : ComponentBase
{
    [Parameter] public Guid Id { get; set; }
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private CommerceApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Stays null until a category is built or fetched; SaveCategory does nothing while it is null.
    /// </summary>
    private Category? category;
    private List<Category> parentCategories = [];
    /// <summary>
    /// Starts true, so the page counts as loading before OnInitializedAsync finishes; both
    /// initialization branches clear it.
    /// </summary>
    private bool loading = true;
    private bool saving;

    private bool IsNew => Id == Guid.Empty;

    protected override async Task OnInitializedAsync()
    {
        // Parent options load first in both modes, before the category itself is built or fetched.
        await LoadParentCategories();

        if (IsNew)
        {
            category = new Category { IsActive = true };
            loading = false;
        }
        else
        {
            await LoadCategory();
        }
    }

    private async Task LoadParentCategories()
    {
        try
        {
            var allCategories = await ApiClient.GetCategoriesAsync();
            // Exclude self from parent options (can't be parent of itself)
            parentCategories = allCategories.Where(c => c.Id != Id).ToList();
        }
        catch
        {
            // Any failure leaves an empty option list and shows no error.
            parentCategories = [];
        }
    }

    private async Task LoadCategory()
    {
        loading = true;
        try
        {
            // A null result means the category was not found: an error is shown and the page
            // leaves for the list.
            category = await ApiClient.GetCategoryAsync(Id);
            if (category == null)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Category not found",
                    Duration = 3000
                });
                Navigation.NavigateTo("/commerce/admin/categories");
            }
        }
        catch (Exception ex)
        {
            // Here category is not assigned, so it keeps its prior value (null on first load) and
            // the page does not navigate.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = $"Failed to load category: {ex.Message}",
                Duration = 3000
            });
        }
        finally
        {
            loading = false;
        }
    }

    private async Task SaveCategory()
    {
        if (category == null) return;

        saving = true;
        try
        {
            Category? result;
            if (IsNew)
            {
                result = await ApiClient.CreateCategoryAsync(category);
            }
            else
            {
                result = await ApiClient.UpdateCategoryAsync(Id, category);
            }

            // A null result counts as a failure: the error is shown and the page stays open with
            // the edits intact.
            if (result != null)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = "Success",
                    Detail = "Category saved",
                    Duration = 3000
                });
                Navigation.NavigateTo("/commerce/admin/categories");
            }
            else
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Failed to save category",
                    Duration = 3000
                });
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = $"Failed to save: {ex.Message}",
                Duration = 3000
            });
        }
        finally
        {
            // Reset in finally, so the flag clears even when the save throws.
            saving = false;
        }
    }

    private void GoBack()
    {
        Navigation.NavigateTo("/commerce/admin/categories");
    }
}
