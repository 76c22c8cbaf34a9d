/*
 * Shows one customer and their orders for the route id on an admin page. On initialization it
 * loads the customer and then the orders in sequence through the API client. Each load clears its
 * own loading flag in finally, so the flag resets even when the call throws. If no customer is
 * returned, the page shows an error notification and navigates to the customer list. Order status
 * strings map to badge styles.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Pages;

[Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
[Route("/commerce/admin/customers/{id:guid}")]
public partial class CustomerDetails : ComponentBase
{
    [Parameter]
    public Guid Id { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private NotificationService NotificationService { get; set; } = null!;

    [Inject]
    private CommerceApiClient ApiClient { get; set; } = null!;

    private Customer? customer;
    private List<Order>? orders;
    private bool loading = true;
    private bool ordersLoading = true;

    protected override async Task OnInitializedAsync()
    {
        await LoadCustomer();
        // This still runs after a not-found redirect, because LoadCustomer returns normally in
        // that case.
        await LoadOrders();
    }

    private async Task LoadCustomer()
    {
        loading = true;
        try
        {
            customer = await ApiClient.GetCustomerAsync(Id);

            if (customer == null)
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Customer not found");
                Navigation.NavigateTo("/commerce/admin/customers");
            }
        }
        catch (Exception ex)
        {
            // On an exception there is no redirect, and the customer keeps its prior value, which
            // is null on first load.
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to load customer: {ex.Message}");
        }
        finally
        {
            loading = false;
        }
    }

    private async Task LoadOrders()
    {
        ordersLoading = true;
        try
        {
            orders = await ApiClient.GetCustomerOrdersAsync(Id);
        }
        catch (Exception ex)
        {
            // Failure yields an empty list rather than null, so the orders section renders as
            // empty.
            orders = new List<Order>();
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to load orders: {ex.Message}");
        }
        finally
        {
            ordersLoading = false;
        }
    }

    private void GoBack()
    {
        Navigation.NavigateTo("/commerce/admin/customers");
    }

    private static BadgeStyle GetStatusBadgeStyle(string status)
    {
        // ToLower makes matching case-insensitive, so "Shipped" gives Primary; unrecognized
        // statuses fall back to Secondary.
        return status.ToLower() switch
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
