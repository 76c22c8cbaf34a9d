/*
 * Admin page that lists customers and shows the wishlists of the selected customer. After the
 * first render it loads all customers once and turns each into an id-and-label pair. Wishlist
 * loading needs selectedCustomerId to be set, fetches the summary list, then each wishlist's
 * details, and raises isLoading for the duration. API failures become error notifications and are
 * not rethrown.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Pages;

[Route("/commerce/admin/wishlists")]
public partial class WishlistManagement
{
    #region Dependencies

    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private CommerceApiClient ApiClient { get; set; } = null!;
    [Inject] private CurrencyService CurrencyService { get; set; } = null!;

    #endregion

    #region State

    private List<CustomerDisplay> customers = new();
    private List<Wishlist> wishlists = new();
    private Guid? selectedCustomerId;
    private bool isLoading;

    #endregion

    #region Lifecycle

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await LoadCustomers();
            // OnAfterRenderAsync does not re-render by itself, so without this call the loaded
            // customers would not appear.
            StateHasChanged();
        }
    }

    #endregion

    #region Data Loading

    private async Task LoadCustomers()
    {
        try
        {
            var apiCustomers = await ApiClient.GetCustomersAsync();
            // Builds the label from the first name, a space, the last name, then the email in
            // parentheses.
            customers = apiCustomers.Select(c => new CustomerDisplay
            {
                Id = c.Id,
                DisplayName = $"{c.FirstName} {c.LastName} ({c.Email})"
            }).ToList();
        }
        catch (Exception)
        {
            // The previous customer list is kept, which is empty on the first load.
            NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to load customers");
        }
    }

    private async Task LoadCustomerWishlists()
    {
        // With no customer selected, it returns before isLoading or wishlists change.
        if (!selectedCustomerId.HasValue) return;

        isLoading = true;
        try
        {
            wishlists = await ApiClient.GetCustomerWishlistsAsync(selectedCustomerId.Value);

            // Load items for each wishlist
            var detailedWishlists = new List<Wishlist>();
            foreach (var wishlist in wishlists)
            {
                // Awaited one at a time, so three wishlists cost four API calls in total.
                var detailed = await ApiClient.GetWishlistAsync(wishlist.Id);
                // Null details are dropped, so fewer wishlists may be shown than the summary
                // returned.
                if (detailed != null)
                {
                    detailedWishlists.Add(detailed);
                }
            }
            // Reassigned only after every fetch succeeds; if one throws, the summary lists fetched
            // above stay shown.
            wishlists = detailedWishlists;
        }
        catch (Exception)
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to load wishlists");
        }
        finally
        {
            // Runs on failure too, so the loading flag is always cleared.
            isLoading = false;
        }
    }

    #endregion

    #region Display Models

    private class CustomerDisplay
    {
        public Guid Id { get; set; }
        public string DisplayName { get; set; } = string.Empty;
    }

    #endregion
}
