using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Pages;

[Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
[Route("/commerce/admin/email-campaigns/edit/{Id}")]
public partial class EmailCampaignEdit : ComponentBase
{
    /// <summary>
    /// "new" or a campaign id. It stays a string because a guid constraint would reject "new".
    /// </summary>
    [Parameter]
    public string Id { get; set; } = "";

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private NotificationService NotificationService { get; set; } = default!;

    [Inject]
    private CommerceApiClient ApiClient { get; set; } = default!;

    private bool loading = true;
    private bool saving;
    private EmailCampaign? campaign;
    private Guid campaignId;

    private bool IsNew => string.Equals(Id, "new", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The audience words the server's send understands; the list page shows them capitalised.
    /// </summary>
    private List<object> audiences = new()
    {
        new { Text = "All Customers", Value = "all" },
        new { Text = "Marketing Subscribers", Value = "subscribers" }
    };

    protected override async Task OnParametersSetAsync()
    {
        loading = true;
        if (IsNew)
        {
            campaign = new EmailCampaign { TargetAudience = "all" };
        }
        else
        {
            // The client answers null for a missing campaign and for any failure, so both end
            // back at the list.
            campaign = Guid.TryParse(Id, out campaignId) ? await ApiClient.GetEmailCampaignAsync(campaignId) : null;
            if (campaign == null)
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Campaign not found");
                Navigation.NavigateTo("/commerce/admin/email-campaigns");
            }
        }
        loading = false;
    }

    private async Task SaveCampaign()
    {
        if (campaign == null) return;

        saving = true;
        try
        {
            var result = IsNew
                ? await ApiClient.CreateEmailCampaignAsync(campaign)
                : await ApiClient.UpdateEmailCampaignAsync(campaignId, campaign);

            // A null result keeps the user on the form with their edits.
            if (result != null)
            {
                NotificationService.Notify(NotificationSeverity.Success, "Success", "Campaign saved");
                Navigation.NavigateTo("/commerce/admin/email-campaigns");
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to save campaign");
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
        Navigation.NavigateTo("/commerce/admin/email-campaigns");
    }
}
