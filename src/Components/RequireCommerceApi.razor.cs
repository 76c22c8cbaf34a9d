/*
 * Guards admin pages that need the commerce API. On initialization it asks the configuration
 * service whether setup is done and, if not, sends the browser to the setup page with the current
 * address as a return target. Its own output is a redirect notice while unconfigured, plus a style
 * block that is always emitted.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MelnoLia.Commerce.Admin.Services;


namespace MelnoLia.Commerce.Admin.Components
{
    public class RequireCommerceApi : ComponentBase
    {
        private const string RedirectMarkup =
            "<div class=\"redirect-notice\"><span class=\"material-icons\">settings</span> <span>Redirecting to API setup...</span></div>";

        private const string StyleMarkup =
            "<style>\n" +
            "    .redirect-notice {\n" +
            "        display: flex;\n" +
            "        align-items: center;\n" +
            "        justify-content: center;\n" +
            "        gap: 0.5rem;\n" +
            "        padding: 2rem;\n" +
            "        color: var(--ss-text-secondary);\n" +
            "    }\n" +
            "</style>";

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        [Inject]
        private CommerceConfigurationService ConfigService { get; set; } = default!;

        /// <summary>
        /// Defaults to true, but OnInitialized runs before the first render, so the notice reflects
        /// the real check from the start.
        /// </summary>
        private bool _isConfigured = true;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!_isConfigured)
            {
                builder.AddMarkupContent(0, RedirectMarkup);
            }

            builder.AddMarkupContent(1, StyleMarkup);
        }

        protected override void OnInitialized()
        {
            _isConfigured = ConfigService.IsConfigured();

            if (!_isConfigured)
            {
                // Encode the current URI to return after configuration
                var returnUrl = Uri.EscapeDataString(Navigation.Uri);
                // forceLoad false keeps the navigation inside the running Blazor app instead of
                // triggering a full page reload.
                Navigation.NavigateTo($"/admin/commerce/setup?returnUrl={returnUrl}", forceLoad: false);
            }
        }
    }
}
