/*
 * Shows a dialog form for issuing a gift card and sends it to the Commerce API. Each Radzen field
 * binds two-way to one property of a single `CreateGiftCardRequest`: the field shows the current
 * value and writes edits straight back into that object. Cancel closes the dialog with false.
 * Create validates the amount, calls the API and closes with true only when a result comes back.
 * On a null result or an exception the dialog stays open with the entered values and shows an
 * error notification, so the user can try again.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Components;

public class GiftCardCreateDialog : ComponentBase
{
    [Inject]
    private NotificationService NotificationService { get; set; } = default!;

    [Inject]
    private DialogService DialogService { get; set; } = default!;

    [Inject]
    private CommerceApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// This one request object is what the form edits and what gets submitted. It starts at an
    /// Amount of 50, inside the 5–1000 range the numeric field allows.
    /// </summary>
    private CreateGiftCardRequest request = new() { Amount = 50 };
    /// <summary>
    /// While true, this flag disables the Create button and shows it as busy, so a second click
    /// can't send a second request.
    /// </summary>
    private bool isCreating;

    /// <summary>
    /// Each field sits inside a nested `RenderFragment` lambda. Sequence numbers run on through all
    /// of them and must stay fixed constants for Blazor's diff.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Gap", "1rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<RadzenFormField>(3);
            content.AddComponentParameter(4, "Text", "Amount");
            content.AddComponentParameter(5, "Variant", Variant.Outlined);
            content.AddComponentParameter(6, "Style", "width: 100%;");
            content.AddAttribute(7, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<RadzenNumeric<decimal>>(8);
                // Min and Max are decimals because that is the parameter type; a plain int here
                // would not match at runtime.
                field.AddComponentParameter(9, "Min", 5m);
                field.AddComponentParameter(10, "Max", 1000m);
                field.AddComponentParameter(11, "Step", "5");
                field.AddComponentParameter(12, "Placeholder", "Enter amount");
                field.AddComponentParameter(13, "Style", "width: 100%;");
                // `Value`, `ValueChanged` and `ValueExpression` together are the hand-written form
                // of `@bind-Value`. `ValueExpression` names the bound property so form components
                // can identify the field.
                field.AddComponentParameter(14, "Value", request.Amount);
                // Because `this` is the receiver, each edit re-renders the dialog, which
                // re-evaluates the Create button's `Disabled` state.
                field.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => request.Amount = value));
                field.AddComponentParameter(16, "ValueExpression", (Expression<Func<decimal>>)(() => request.Amount));
                field.CloseComponent();
            }));
            content.CloseComponent();

            content.OpenComponent<RadzenFormField>(17);
            content.AddComponentParameter(18, "Text", "Recipient Email");
            content.AddComponentParameter(19, "Variant", Variant.Outlined);
            content.AddComponentParameter(20, "Style", "width: 100%;");
            content.AddAttribute(21, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<RadzenTextBox>(22);
                field.AddComponentParameter(23, "Placeholder", "Optional - for email delivery");
                field.AddComponentParameter(24, "Style", "width: 100%;");
                // The text fields are optional and are not checked here. Whatever they hold,
                // including null, goes into the request as is.
                field.AddComponentParameter(25, "Value", request.RecipientEmail);
                field.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, value => request.RecipientEmail = value));
                field.AddComponentParameter(27, "ValueExpression", (Expression<Func<string>>)(() => request.RecipientEmail));
                field.CloseComponent();
            }));
            content.CloseComponent();

            content.OpenComponent<RadzenFormField>(28);
            content.AddComponentParameter(29, "Text", "Recipient Name");
            content.AddComponentParameter(30, "Variant", Variant.Outlined);
            content.AddComponentParameter(31, "Style", "width: 100%;");
            content.AddAttribute(32, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<RadzenTextBox>(33);
                field.AddComponentParameter(34, "Placeholder", "Optional");
                field.AddComponentParameter(35, "Style", "width: 100%;");
                field.AddComponentParameter(36, "Value", request.RecipientName);
                field.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<string>(this, value => request.RecipientName = value));
                field.AddComponentParameter(38, "ValueExpression", (Expression<Func<string>>)(() => request.RecipientName));
                field.CloseComponent();
            }));
            content.CloseComponent();

            content.OpenComponent<RadzenFormField>(39);
            content.AddComponentParameter(40, "Text", "Sender Name");
            content.AddComponentParameter(41, "Variant", Variant.Outlined);
            content.AddComponentParameter(42, "Style", "width: 100%;");
            content.AddAttribute(43, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<RadzenTextBox>(44);
                field.AddComponentParameter(45, "Placeholder", "Optional");
                field.AddComponentParameter(46, "Style", "width: 100%;");
                field.AddComponentParameter(47, "Value", request.SenderName);
                field.AddComponentParameter(48, "ValueChanged", EventCallback.Factory.Create<string>(this, value => request.SenderName = value));
                field.AddComponentParameter(49, "ValueExpression", (Expression<Func<string>>)(() => request.SenderName));
                field.CloseComponent();
            }));
            content.CloseComponent();

            content.OpenComponent<RadzenFormField>(50);
            content.AddComponentParameter(51, "Text", "Personal Message");
            content.AddComponentParameter(52, "Variant", Variant.Outlined);
            content.AddComponentParameter(53, "Style", "width: 100%;");
            content.AddAttribute(54, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<RadzenTextArea>(55);
                field.AddComponentParameter(56, "Placeholder", "Optional personal message");
                field.AddComponentParameter(57, "Rows", 3);
                field.AddComponentParameter(58, "Style", "width: 100%;");
                field.AddComponentParameter(59, "Value", request.Message);
                field.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<string>(this, value => request.Message = value));
                field.AddComponentParameter(61, "ValueExpression", (Expression<Func<string>>)(() => request.Message));
                field.CloseComponent();
            }));
            content.CloseComponent();

            content.OpenComponent<RadzenFormField>(62);
            content.AddComponentParameter(63, "Text", "Delivery Date");
            content.AddComponentParameter(64, "Variant", Variant.Outlined);
            content.AddComponentParameter(65, "Style", "width: 100%;");
            content.AddAttribute(66, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<RadzenDatePicker<DateTime?>>(67);
                // Dates are shown and typed day-first, so 05/03/2025 means 5 March.
                field.AddComponentParameter(68, "DateFormat", "dd/MM/yyyy");
                // `DateTime.Today` is read on each render, so today is the earliest delivery date
                // the picker offers.
                field.AddComponentParameter(69, "Min", DateTime.Today);
                field.AddComponentParameter(70, "Placeholder", "Optional - when to send email");
                field.AddComponentParameter(71, "Style", "width: 100%;");
                field.AddComponentParameter(72, "Value", request.DeliveryDate);
                field.AddComponentParameter(73, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => request.DeliveryDate = value));
                field.AddComponentParameter(74, "ValueExpression", (Expression<Func<DateTime?>>)(() => request.DeliveryDate));
                field.CloseComponent();
            }));
            content.CloseComponent();

            content.OpenComponent<RadzenFormField>(75);
            content.AddComponentParameter(76, "Text", "Expiry Date");
            content.AddComponentParameter(77, "Variant", Variant.Outlined);
            content.AddComponentParameter(78, "Style", "width: 100%;");
            content.AddAttribute(79, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<RadzenDatePicker<DateTime?>>(80);
                field.AddComponentParameter(81, "DateFormat", "dd/MM/yyyy");
                // Expiry must be at least one day after today, which keeps a card from being
                // created already expired.
                field.AddComponentParameter(82, "Min", DateTime.Today.AddDays(1));
                field.AddComponentParameter(83, "Placeholder", "Default: 24 months from now");
                field.AddComponentParameter(84, "Style", "width: 100%;");
                field.AddComponentParameter(85, "Value", request.ExpiresAt);
                field.AddComponentParameter(86, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => request.ExpiresAt = value));
                field.AddComponentParameter(87, "ValueExpression", (Expression<Func<DateTime?>>)(() => request.ExpiresAt));
                field.CloseComponent();
            }));
            content.CloseComponent();

            content.OpenComponent<RadzenFormField>(88);
            content.AddComponentParameter(89, "Text", "Admin Notes");
            content.AddComponentParameter(90, "Variant", Variant.Outlined);
            content.AddComponentParameter(91, "Style", "width: 100%;");
            content.AddAttribute(92, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<RadzenTextArea>(93);
                field.AddComponentParameter(94, "Placeholder", "Internal notes (not visible to customer)");
                field.AddComponentParameter(95, "Rows", 2);
                field.AddComponentParameter(96, "Style", "width: 100%;");
                field.AddComponentParameter(97, "Value", request.AdminNotes);
                field.AddComponentParameter(98, "ValueChanged", EventCallback.Factory.Create<string>(this, value => request.AdminNotes = value));
                field.AddComponentParameter(99, "ValueExpression", (Expression<Func<string>>)(() => request.AdminNotes));
                field.CloseComponent();
            }));
            content.CloseComponent();

            content.OpenComponent<RadzenStack>(100);
            content.AddComponentParameter(101, "Orientation", Orientation.Horizontal);
            content.AddComponentParameter(102, "Gap", "1rem");
            content.AddComponentParameter(103, "JustifyContent", JustifyContent.End);
            content.AddComponentParameter(104, "Style", "margin-top: 1rem;");
            content.AddAttribute(105, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<RadzenButton>(106);
                buttons.AddComponentParameter(107, "Text", "Cancel");
                buttons.AddComponentParameter(108, "ButtonStyle", ButtonStyle.Light);
                // Closing with false lets the opener tell a cancel apart from a successful
                // creation.
                buttons.AddComponentParameter(109, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => DialogService.Close(false)));
                buttons.CloseComponent();

                buttons.OpenComponent<RadzenButton>(110);
                buttons.AddComponentParameter(111, "Text", "Create Gift Card");
                buttons.AddComponentParameter(112, "ButtonStyle", ButtonStyle.Primary);
                buttons.AddComponentParameter(113, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CreateGiftCard));
                // Example: with Amount 50 and no request running, the button is enabled. With
                // Amount 3, or during a create, it is disabled.
                buttons.AddComponentParameter(114, "Disabled", request.Amount < 5 || isCreating);
                buttons.AddComponentParameter(115, "IsBusy", isCreating);
                buttons.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The amount check here matches the button's `Disabled` rule, so this method never sends a
    /// request below 5 whatever triggers it.
    /// </summary>
    private async Task CreateGiftCard()
    {
        if (request.Amount < 5)
        {
            NotificationService.Notify(NotificationSeverity.Warning, "Invalid Amount", 
                "Amount must be at least 5", 
                duration: 3000);
            return;
        }

        // Blazor re-renders when this handler yields at the await, so the busy state shows while
        // the API call is pending.
        isCreating = true;
        try
        {
            // A null result is handled as a failure without throwing: the user is told, and the
            // form keeps its values.
            var result = await ApiClient.CreateGiftCardAsync(request);
            
            if (result != null)
            {
                // Closing with true tells whatever opened the dialog that a card was created.
                DialogService.Close(true);
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", 
                    "Failed to create gift card", 
                    duration: 3000);
            }
        }
        catch (Exception ex)
        {
            // Only the exception message is shown. The dialog stays open, and `finally` below
            // clears the busy state.
            NotificationService.Notify(NotificationSeverity.Error, "Error", 
                ex.Message, 
                duration: 3000);
        }
        finally
        {
            // Once the handler completes, Blazor renders again, so after any failure the Create
            // button becomes clickable once more.
            isCreating = false;
        }
    }
}
