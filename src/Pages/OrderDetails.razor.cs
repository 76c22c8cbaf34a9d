/*
 * Code-behind for an admin page that shows one order, identified by the GUID in the route. On
 * initialization it fetches the order through the API client. A null result shows an error and
 * returns to the order list, while an exception only shows an error. The loading and updating
 * flags are set around each API call and are reset in finally blocks. Updating sends the in-memory
 * order's current Status and TrackingNumber, so edits made to that object are what gets saved.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;
using System.ComponentModel.DataAnnotations;

namespace MelnoLia.Commerce.Admin.Pages;

[Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
[Route("/commerce/admin/orders/{id:guid}")]
public partial class OrderDetails
{
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private CommerceApiClient ApiClient { get; set; } = default!;

    [Parameter] public Guid Id { get; set; }

    private bool loading = true;
    private Order? order;
    private bool updating;

    protected override async Task OnInitializedAsync()
    {
        await LoadOrder();
    }

    private async Task LoadOrder()
    {
        loading = true;
        try
        {
            // Load order from API
            order = await ApiClient.GetOrderAsync(Id);
            
            if (order == null)
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Order not found");
                // The redirect follows the notification, and the finally block still clears
                // loading afterwards.
                Navigation.NavigateTo("/commerce/admin/orders");
            }
        }
        catch (Exception ex)
        {
            // On failure the order keeps its previous value, which is null on first load, and no
            // redirect happens.
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to load order: {ex.Message}");
        }
        finally
        {
            loading = false;
        }
    }

    private async Task UpdateStatus()
    {
        // Guards against running before a successful load or after a not-found result.
        if (order == null) return;
        updating = true;
        
        try
        {
            // A false result means the API rejected the update, unlike an exception. The order is
            // not reloaded, so the local values stay as sent.
            var success = await ApiClient.UpdateOrderStatusAsync(order.Id, order.Status, order.TrackingNumber);
            
            if (success)
            {
                NotificationService.Notify(NotificationSeverity.Success, "Success", "Order status updated");
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to update order status");
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to update: {ex.Message}");
        }
        finally
        {
            updating = false;
        }
    }

    private void GoBack()
    {
        Navigation.NavigateTo("/commerce/admin/orders");
    }

    /// <summary>
    /// Matching is case-insensitive through ToLower, so "Paid" gives Success, and any unlisted
    /// status gives Secondary.
    /// </summary>
    private static BadgeStyle GetPaymentBadgeStyle(string status) => status.ToLower() switch
    {
        "pending" => BadgeStyle.Warning,
        "paid" => BadgeStyle.Success,
        "failed" => BadgeStyle.Danger,
        "refunded" => BadgeStyle.Info,
        _ => BadgeStyle.Secondary
    };

    /// <summary>
    /// Candidate status strings, all lowercase.
    /// </summary>
    private List<string> orderStatuses = new()
    {
        "pending",
        "processing",
        "shipped",
        "delivered",
        "cancelled"
    };
}
