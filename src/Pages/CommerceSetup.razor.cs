/*
 * Backs an admin page where the commerce API address is entered, tested and stored. On load it
 * fills the input from the saved address. TestConnection and SaveConfiguration each clear both
 * messages, set a busy flag and await the configuration service. Each reports the service's error
 * or any exception text, and clears the flag in finally. After a successful save it shows a
 * notification and reloads at a return address kept within the app's base URI.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Pages
{
    [Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
    [Route("/admin/commerce/setup")]
    public partial class CommerceSetup
    {
        [Inject] private NotificationService NotificationService { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private CommerceConfigurationService ConfigService { get; set; }

        [SupplyParameterFromQuery] public string ReturnUrl { get; set; }

        /// <summary>
        /// Stays empty when nothing is saved, because OnInitialized only overwrites it with a
        /// non-empty value.
        /// </summary>
        private string apiUrl = "";
        private string errorMessage;
        private string successMessage;
        private bool isValidating;
        private bool isSaving;
        private bool connectionTested;
        private bool connectionValid;

        protected override void OnInitialized()
        {
            // Load existing configuration if available
            var existingUrl = ConfigService.GetApiUrl();
            if (!string.IsNullOrEmpty(existingUrl))
            {
                apiUrl = existingUrl;
            }
        }

        private async Task TestConnection()
        {
            errorMessage = null;
            successMessage = null;
            isValidating = true;
            connectionTested = false;
            // Reset before the await, so if the call throws, connectionTested stays false and no
            // earlier result carries over.
            connectionValid = false;

            try
            {
                var (isValid, error) = await ConfigService.ValidateConnectionAsync(apiUrl);

                connectionTested = true;
                connectionValid = isValid;

                if (isValid)
                {
                    successMessage = "Connection successful! Commerce Server is reachable.";
                }
                else
                {
                    // A failed check with no error text still gets a message.
                    errorMessage = error ?? "Failed to connect to Commerce Server";
                }
            }
            catch (Exception ex)
            {
                errorMessage = $"Error testing connection: {ex.Message}";
            }
            finally
            {
                isValidating = false;
            }
        }

        private async Task SaveConfiguration()
        {
            errorMessage = null;
            successMessage = null;
            isSaving = true;

            try
            {
                var (success, error) = await ConfigService.SetApiUrlAsync(apiUrl);

                if (success)
                {
                    NotificationService.Notify(NotificationSeverity.Success, "Configuration Saved",
                        "Commerce API connection configured successfully.", 3000);

                    // Navigate to return URL or default
                    var returnUrl = GetLocalReturnUrl();
                    // forceLoad requests a full browser reload rather than in-app navigation,
                    // unlike Cancel.
                    Navigation.NavigateTo(returnUrl, forceLoad: true);
                }
                else
                {
                    errorMessage = error ?? "Failed to save configuration";
                }
            }
            catch (Exception ex)
            {
                errorMessage = $"Error saving configuration: {ex.Message}";
            }
            finally
            {
                isSaving = false;
            }
        }

        private void Cancel()
        {
            Navigation.NavigateTo("/commerce/admin", forceLoad: false);
        }

        private string GetLocalReturnUrl()
        {
            if (!string.IsNullOrEmpty(ReturnUrl)
                && Uri.TryCreate(new Uri(Navigation.BaseUri), ReturnUrl, out var target)
                && target.AbsoluteUri.StartsWith(Navigation.BaseUri, StringComparison.OrdinalIgnoreCase))
            {
                return target.AbsoluteUri;
            }

            // Used when ReturnUrl is absent, unparsable or points outside the base URI.
            return "/commerce/admin";
        }
    }
}
