/*
 * Draws a centred error card for when the Commerce API can't be reached, with an optional Retry
 * button and an optional Configure button. The render tree is built by hand, so it follows
 * `isRetrying` and the two Show flags on each render. Retry hands control to the parent's
 * `OnRetryClicked` callback and keeps the button disabled and spinning until that callback's task
 * finishes. Configure sends the browser to the setup page and passes the current address as
 * `returnUrl`.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Components;

public class ApiConnectionError : ComponentBase
{
    [Parameter]
    public string Title { get; set; } = "Cannot Connect to Commerce API";

    [Parameter]
    public string Message { get; set; } = "The Commerce Server is not reachable. Please check if it's running or configure the connection.";

    [Parameter]
    public bool ShowRetry { get; set; } = true;

    [Parameter]
    public bool ShowSetup { get; set; } = true;

    [Parameter]
    public EventCallback OnRetryClicked { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private CommerceConfigurationService ConfigService { get; set; } = default!;

    private bool isRetrying = false;

    /// <summary>
    /// Sequence numbers are fixed constants that Blazor's diff uses to match elements between
    /// renders. The two Retry branches use 17 and 18 so that switching between them replaces the
    /// content cleanly. New elements need numbers of their own, never computed ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "api-error-container");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "api-error-card");
        builder.AddMarkupContent(4, "<div class=\"api-error-icon\"><span class=\"material-icons\">cloud_off</span></div>");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "api-error-content");
        builder.OpenElement(7, "h3");
        builder.AddContent(8, Title);
        builder.CloseElement();
        builder.OpenElement(9, "p");
        builder.AddContent(10, Message);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "api-error-actions");

        if (ShowRetry)
        {
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "class", "btn btn-secondary");
            // Passing `this` as the receiver makes Blazor re-render this component after `OnRetry`
            // finishes.
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRetry));
            // A false boolean drops the `disabled` attribute altogether, so the button is only
            // disabled while a retry is running.
            builder.AddAttribute(16, "disabled", isRetrying);
            if (isRetrying)
            {
                builder.AddMarkupContent(17, "<span class=\"spinner\"></span><span>Retrying...</span>");
            }
            else
            {
                builder.AddMarkupContent(18, "<span class=\"material-icons\">refresh</span><span>Retry</span>");
            }
            builder.CloseElement();
        }

        if (ShowSetup)
        {
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "class", "btn btn-primary");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToSetup));
            builder.AddMarkupContent(22, "<span class=\"material-icons\">settings</span><span>Configure</span>");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // This `<style>` block is emitted on every render of each instance. Its selectors are not
        // scoped, so `.btn` and `.spinner` also style any matching element on the page while the
        // card is shown.
        builder.AddMarkupContent(23, """
<style>
    .api-error-container {
        padding: 2rem;
        display: flex;
        justify-content: center;
    }

    .api-error-card {
        background: var(--ss-bg-card);
        border: 1px solid rgba(239, 68, 68, 0.3);
        border-radius: 12px;
        padding: 2rem;
        max-width: 480px;
        width: 100%;
        text-align: center;
    }

    .api-error-icon {
        margin-bottom: 1rem;
    }

    .api-error-icon .material-icons {
        font-size: 3rem;
        color: #ef4444;
        opacity: 0.8;
    }

    .api-error-content h3 {
        margin: 0 0 0.5rem;
        color: var(--ss-text-primary);
        font-size: 1.25rem;
    }

    .api-error-content p {
        margin: 0;
        color: var(--ss-text-secondary);
        font-size: 0.95rem;
    }

    .api-error-actions {
        margin-top: 1.5rem;
        display: flex;
        gap: 0.75rem;
        justify-content: center;
    }

    .btn {
        display: inline-flex;
        align-items: center;
        gap: 0.5rem;
        padding: 0.625rem 1.25rem;
        border: none;
        border-radius: 6px;
        font-size: 0.9rem;
        font-weight: 500;
        cursor: pointer;
        transition: all 0.2s;
    }

    .btn:disabled {
        opacity: 0.5;
        cursor: not-allowed;
    }

    .btn-primary {
        background: var(--ss-accent);
        color: white;
    }

    .btn-primary:hover:not(:disabled) {
        filter: brightness(1.1);
    }

    .btn-secondary {
        background: var(--ss-bg-secondary);
        color: var(--ss-text-primary);
        border: 1px solid var(--ss-border-color);
    }

    .btn-secondary:hover:not(:disabled) {
        background: var(--ss-bg-hover);
    }

    .spinner {
        width: 14px;
        height: 14px;
        border: 2px solid currentColor;
        border-top-color: transparent;
        border-radius: 50%;
        animation: spin 0.8s linear infinite;
    }

    @keyframes spin {
        to { transform: rotate(360deg); }
    }
</style>
""");
    }

    /// <summary>
    /// Sets `isRetrying` and renders before awaiting, so the spinner and disabled button appear
    /// while the parent's callback runs.
    /// </summary>
    private async Task OnRetry()
    {
        isRetrying = true;
        StateHasChanged();

        try
        {
            // With no handler bound, a click only flips the flag on and back off.
            if (OnRetryClicked.HasDelegate)
            {
                await OnRetryClicked.InvokeAsync();
            }
        }
        finally
        {
            // Runs in `finally` so the button comes back even if the parent's callback throws. The
            // exception still propagates to the caller after the reset.
            isRetrying = false;
            StateHasChanged();
        }
    }

    private void GoToSetup()
    {
        // The full current URI is escaped so its own `?` and `&` characters don't break the query
        // string of the setup URL.
        var returnUrl = Uri.EscapeDataString(Navigation.Uri);
        Navigation.NavigateTo($"/admin/commerce/setup?returnUrl={returnUrl}");
    }
}
