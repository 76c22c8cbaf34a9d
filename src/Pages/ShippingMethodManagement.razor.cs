/*
 * Admin page, open only to the listed roles, that shows shipping methods fetched from the commerce
 * API and offers add, edit and delete actions. The list loads once on initialization. Add and edit
 * navigate to a per-method route. Delete asks for confirmation, calls the API and reloads the list
 * on success.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Pages;

[Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
[Route("/commerce/admin/shipping")]
public partial class ShippingMethodManagement : ComponentBase
{
    /// <summary>
    /// Starts true so the view is in its loading state before the first fetch finishes.
    /// </summary>
    private bool loading = true;
    /// <summary>
    /// Null until the first load ends; a failed load leaves it empty rather than null.
    /// </summary>
    private List<ShippingMethod> shippingMethods;
    
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private CommerceApiClient ApiClient { get; set; } = default!;
    
    protected override async Task OnInitializedAsync()
    {
        await LoadMethods();
    }
    
    private async Task LoadMethods()
    {
        loading = true;
        try
        {
            shippingMethods = await ApiClient.GetShippingMethodsAsync();
        }
        catch (Exception ex)
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to load shipping methods: {ex.Message}");
            // An empty list keeps the page renderable after the error notice.
            shippingMethods = new();
        }
        finally
        {
            // Reset in finally so the flag clears whether the fetch succeeds or throws.
            loading = false;
        }
    }
    
    private void AddMethod()
    {
        Navigation.NavigateTo("/commerce/admin/shipping/00000000-0000-0000-0000-000000000000");
    }
    
    private void EditMethod(ShippingMethod method)
    {
        Navigation.NavigateTo($"/commerce/admin/shipping/{method.Id}");
    }
    
    private async Task DeleteMethod(ShippingMethod method)
    {
        var result = await DialogService.Confirm(
            $"Are you sure you want to delete '{method.Name}'?",
            "Confirm Delete",
            new ConfirmOptions { OkButtonText = "Delete", CancelButtonText = "Cancel" }
        );
        
        // Confirm yields a nullable bool, so comparing with true treats cancel and a dismissed
        // dialog (null) alike as no.
        if (result == true)
        {
            // Failure here comes back as a false flag; any exception thrown by the call is not
            // caught in this method.
            var success = await ApiClient.DeleteShippingMethodAsync(method.Id);
            if (success)
            {
                NotificationService.Notify(NotificationSeverity.Success, "Success", "Shipping method deleted");
                // Refetching instead of removing the item locally keeps the list in step with the
                // server.
                await LoadMethods();
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to delete shipping method");
            }
        }
    }
}
