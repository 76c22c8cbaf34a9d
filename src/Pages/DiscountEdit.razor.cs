/*
 * Backs an admin page that creates or edits one discount code identified by the route's Guid. On
 * initialization it either builds a fresh discount or fetches the existing one through the API
 * client, and the loading and saving flags mark those async phases. SaveDiscount uses the same
 * IsNew test to choose between create and update. It reports each outcome through notifications
 * and returns to the discount list on success.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Radzen;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Pages;

[Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
[Route("/commerce/admin/discounts/{id:guid}")]
public partial class DiscountEdit : ComponentBase
{
    [Parameter]
    public Guid Id { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private NotificationService NotificationService { get; set; } = default!;

    [Inject]
    private CommerceApiClient ApiClient { get; set; } = default!;

    private bool loading = true;
    private bool saving;
    private DiscountCode? discount;

    private bool IsNew => Id == Guid.Empty;

    /// <summary>
    /// Each entry pairs a display label with a DiscountType value, read by the property names Text
    /// and Value.
    /// </summary>
    private List<object> discountTypes = new()
    {
        new { Text = "Percentage Off", Value = DiscountType.Percentage },
        new { Text = "Fixed Amount Off", Value = DiscountType.FixedAmount },
        new { Text = "Free Shipping", Value = DiscountType.FreeShipping }
    };

    protected override async Task OnInitializedAsync()
    {
        if (IsNew)
        {
            // A new discount starts active with the percentage type, so no fetch is needed and
            // loading ends at once.
            discount = new DiscountCode { IsActive = true, Type = DiscountType.Percentage };
            loading = false;
        }
        else
        {
            await LoadDiscount();
        }
    }

    private async Task LoadDiscount()
    {
        loading = true;
        try
        {
            discount = await ApiClient.GetDiscountAsync(Id);
            // A missing discount sends the user back to the list. A thrown error only notifies,
            // leaving the page with a null discount.
            if (discount == null)
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Discount not found");
                Navigation.NavigateTo("/commerce/admin/discounts");
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to load discount: {ex.Message}");
        }
        finally
        {
            // Runs on every path, so the loading state never sticks after a failure.
            loading = false;
        }
    }

    private async Task SaveDiscount()
    {
        // Nothing to save while loading failed or is still running.
        if (discount == null) return;

        saving = true;
        try
        {
            DiscountCode? result;
            if (IsNew)
            {
                result = await ApiClient.CreateDiscountAsync(discount);
            }
            else
            {
                result = await ApiClient.UpdateDiscountAsync(Id, discount);
            }

            // A null result counts as a failure and keeps the user on the page with their edits
            // intact.
            if (result != null)
            {
                NotificationService.Notify(NotificationSeverity.Success, "Success", "Discount saved");
                Navigation.NavigateTo("/commerce/admin/discounts");
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to save discount");
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to save: {ex.Message}");
        }
        finally
        {
            saving = false;
        }
    }

    private void GoBack()
    {
        // Leaves without saving; unsaved edits are dropped.
        Navigation.NavigateTo("/commerce/admin/discounts");
    }
}
