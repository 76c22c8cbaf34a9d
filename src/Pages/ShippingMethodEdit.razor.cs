/*
 * Renders an admin page that creates or edits one shipping method, building all of its Radzen
 * markup in code instead of Razor markup. During initialization the component either creates a
 * ShippingMethod with defaults or loads one through the API client. The form binds every input
 * directly to that single instance. Submitting sends the same instance to the create or update
 * call, depending on IsNew, and returns to the shipping list on success. The loading and saving
 * flags drive what the render tree shows: a spinner while loading, and a busy Save button while
 * saving.
 */
using System.Linq.Expressions;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;

namespace MelnoLia.Commerce.Admin.Pages;

/// <summary>
/// Only users in at least one of the three listed roles can open the page, and the route constraint
/// accepts only Guid values for id.
/// </summary>
[Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
[Route("/commerce/admin/shipping/{id:guid}")]
public class ShippingMethodEdit : ComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private CommerceApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Bound from the route; IsNew compares it with Guid.Empty to choose between create and edit
    /// mode.
    /// </summary>
    [Parameter] public Guid Id { get; set; }

    /// <summary>
    /// Starts true so that a render before loading completes shows the spinner instead of nothing.
    /// </summary>
    private bool loading = true;
    private bool saving = false;
    /// <summary>
    /// The one model instance shared by the form, every input binding and SaveMethod. It is null
    /// until initialization sets it, and it stays null when a load throws.
    /// </summary>
    private ShippingMethod? method;

    /// <summary>
    /// Drives the titles, the defaults set in OnInitializedAsync and which API call SaveMethod
    /// makes.
    /// </summary>
    private bool IsNew => Id == Guid.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, IsNew ? "Add Shipping Method" : "Edit Shipping Method");
            title.AddContent(3, " - Commerce Admin");
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(4);
        builder.AddAttribute(5, "Gap", "1rem");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(page =>
        {
            page.OpenComponent<RadzenRow>(7);
            page.AddAttribute(8, "JustifyContent", JustifyContent.SpaceBetween);
            page.AddAttribute(9, "AlignItems", AlignItems.Center);
            page.AddAttribute(10, "ChildContent", (RenderFragment)(header =>
            {
                header.AddContent(11, Column(6, RenderHeading));
                header.AddContent(12, Column(6, RenderBackButton, "text-align: right;"));
            }));
            page.CloseComponent();

            // While loading, only the spinner card shows. Afterwards, the form card appears only
            // if method exists, so after a failed load only the header row remains.
            if (loading)
            {
                page.AddContent(13, Card(RenderLoading));
            }
            else if (method != null)
            {
                page.AddContent(14, Card(RenderForm));
            }
        }));
        builder.CloseComponent();
    }

    private void RenderHeading(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenText>(0);
        builder.AddAttribute(1, "TextStyle", TextStyle.H3);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
            text.AddContent(3, IsNew ? "Add Shipping Method" : "Edit Shipping Method")));
        builder.CloseComponent();
    }

    private void RenderBackButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenButton>(0);
        builder.AddAttribute(1, "Text", "Back");
        builder.AddAttribute(2, "Icon", "arrow_back");
        builder.AddAttribute(3, "ButtonStyle", ButtonStyle.Light);
        // Leaves through GoBack, so nothing is saved.
        builder.AddAttribute(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
        builder.CloseComponent();
    }

    private void RenderLoading(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenProgressBarCircular>(0);
        builder.AddAttribute(1, "ShowValue", true);
        builder.AddAttribute(2, "Mode", ProgressBarMode.Indeterminate);
        builder.AddAttribute(3, "Size", ProgressBarCircularSize.Medium);
        builder.CloseComponent();
    }

    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenTemplateForm<ShippingMethod>>(0);
        // Data is the same object that the inputs write to, so edits already sit in method when
        // Submit fires.
        builder.AddAttribute(1, "Data", method);
        // SaveMethod takes no argument, so the submitted model is ignored and the method field,
        // which is the same instance as Data, is used instead.
        builder.AddAttribute(2, "Submit", EventCallback.Factory.Create<ShippingMethod>(this, SaveMethod));
        // The EditContext argument is not used; every call returns the RenderFields method.
        builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => RenderFields));
        builder.CloseComponent();
    }

    /// <summary>
    /// The method! assertions depend on BuildRenderTree rendering the form only when method is
    /// non-null.
    /// </summary>
    private void RenderFields(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddAttribute(1, "Gap", "1rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(fields =>
        {
            // Each input receives the current value, a setter that writes back into method, and a
            // ValueExpression naming the same property, so the form's EditContext can identify and
            // validate that field.
            fields.AddContent(3, Row(
                Column(6, FormField("Name", TextBox(method!.Name, value => method!.Name = value, () => method!.Name))),
                Column(6, FormField("Carrier", TextBox(method!.Carrier, value => method!.Carrier = value, () => method!.Carrier)))));

            fields.AddContent(4, FormField("Description", TextArea(method!.Description, value => method!.Description = value, () => method!.Description)));

            // The three cost inputs pass the "c" currency format string; the remaining numeric
            // inputs pass none.
            fields.AddContent(5, Row(
                Column(4, FormField("Base Cost", Numeric(method!.BaseCost, value => method!.BaseCost = value, () => method!.BaseCost, "c"))),
                Column(4, FormField("Cost per kg", Numeric(method!.CostPerKg, value => method!.CostPerKg = value, () => method!.CostPerKg, "c"))),
                Column(4, FormField("Free Shipping Over", Numeric(method!.FreeShippingThreshold, value => method!.FreeShippingThreshold = value, () => method!.FreeShippingThreshold, "c")))));

            fields.AddContent(6, Row(
                Column(4, FormField("Min Days", Numeric(method!.EstimatedDaysMin, value => method!.EstimatedDaysMin = value, () => method!.EstimatedDaysMin))),
                Column(4, FormField("Max Days", Numeric(method!.EstimatedDaysMax, value => method!.EstimatedDaysMax = value, () => method!.EstimatedDaysMax))),
                Column(4, FormField("Max Weight (kg)", Numeric(method!.MaxWeight, value => method!.MaxWeight = value, () => method!.MaxWeight)))));

            // The checkboxes are not wrapped in FormField, because CheckBox renders its own label
            // beside each one.
            fields.AddContent(7, Row(
                Column(4, CheckBox("isActive", "Active", method!.IsActive, value => method!.IsActive = value, () => method!.IsActive)),
                Column(4, CheckBox("tracking", "Tracking Available", method!.TrackingAvailable, value => method!.TrackingAvailable = value, () => method!.TrackingAvailable)),
                Column(4, FormField("Sort Order", Numeric(method!.SortOrder, value => method!.SortOrder = value, () => method!.SortOrder)))));

            fields.OpenComponent<RadzenStack>(8);
            fields.AddAttribute(9, "Orientation", Orientation.Horizontal);
            fields.AddAttribute(10, "Gap", "1rem");
            fields.AddAttribute(11, "JustifyContent", JustifyContent.End);
            fields.AddAttribute(12, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<RadzenButton>(13);
                buttons.AddAttribute(14, "Text", "Cancel");
                buttons.AddAttribute(15, "ButtonStyle", ButtonStyle.Light);
                buttons.AddAttribute(16, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
                buttons.CloseComponent();

                buttons.OpenComponent<RadzenButton>(17);
                buttons.AddAttribute(18, "Text", "Save");
                // As a submit button it triggers the template form's Submit callback, which is why
                // it has no Click handler.
                buttons.AddAttribute(19, "ButtonType", ButtonType.Submit);
                buttons.AddAttribute(20, "ButtonStyle", ButtonStyle.Primary);
                buttons.AddAttribute(21, "Icon", "save");
                // Shows the button as busy while SaveMethod has saving set, from its first await
                // until its finally block clears the flag.
                buttons.AddAttribute(22, "IsBusy", saving);
                buttons.CloseComponent();
            }));
            fields.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private static RenderFragment Card(RenderFragment content) => builder =>
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddAttribute(1, "ChildContent", content);
        builder.CloseComponent();
    };

    /// <summary>
    /// Every column is added with sequence number 3 from the same loop line. The sequence marks a
    /// source position, so repeated numbers inside a loop are expected.
    /// </summary>
    private static RenderFragment Row(params RenderFragment[] columns) => builder =>
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "Gap", "1rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
        {
            foreach (var column in columns)
            {
                row.AddContent(3, column);
            }
        }));
        builder.CloseComponent();
    };

    private static RenderFragment Column(int size, RenderFragment content, string? style = null) => builder =>
    {
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddAttribute(1, "Size", size);
        // When no style is given, Style is left unset instead of being passed as null. The heading
        // column passes none, and the back-button column right-aligns.
        if (style != null)
        {
            builder.AddAttribute(2, "Style", style);
        }
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
    };

    private static RenderFragment FormField(string text, RenderFragment content) => builder =>
    {
        builder.OpenComponent<RadzenFormField>(0);
        builder.AddAttribute(1, "Text", text);
        builder.AddAttribute(2, "Style", "width: 100%;");
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
    };

    /// <summary>
    /// The value is captured when the fragment is built. Each re-render of RenderFields builds new
    /// fragments with current values, while setValue writes edits back into method.
    /// </summary>
    private RenderFragment TextBox(string value, Action<string> setValue, Expression<Func<string>> valueExpression) => builder =>
    {
        builder.OpenComponent<RadzenTextBox>(0);
        builder.AddAttribute(1, "Style", "width: 100%;");
        builder.AddAttribute(2, "Value", value);
        // Created with this page as the receiver, so every change also re-renders the page.
        builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.AddAttribute(4, "ValueExpression", valueExpression);
        builder.CloseComponent();
    };

    private RenderFragment TextArea(string value, Action<string> setValue, Expression<Func<string>> valueExpression) => builder =>
    {
        builder.OpenComponent<RadzenTextArea>(0);
        builder.AddAttribute(1, "Rows", 2);
        builder.AddAttribute(2, "Style", "width: 100%;");
        builder.AddAttribute(3, "Value", value);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.AddAttribute(5, "ValueExpression", valueExpression);
        builder.CloseComponent();
    };

    /// <summary>
    /// TValue is inferred from the bound property, which selects the matching RadzenNumeric type.
    /// For example, the cost fields and the day fields each get their own property's type. A null
    /// format leaves Format unset.
    /// </summary>
    private RenderFragment Numeric<TValue>(TValue value, Action<TValue> setValue, Expression<Func<TValue>> valueExpression, string? format = null) => builder =>
    {
        builder.OpenComponent<RadzenNumeric<TValue>>(0);
        if (format != null)
        {
            builder.AddAttribute(1, "Format", format);
        }
        builder.AddAttribute(2, "Style", "width: 100%;");
        builder.AddAttribute(3, "Value", value);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.AddAttribute(5, "ValueExpression", valueExpression);
        builder.CloseComponent();
    };

    /// <summary>
    /// Emits two sibling components: the checkbox itself and a label beside it.
    /// </summary>
    private RenderFragment CheckBox(string name, string label, bool value, Action<bool> setValue, Expression<Func<bool>> valueExpression) => builder =>
    {
        builder.OpenComponent<RadzenCheckBox<bool>>(0);
        builder.AddAttribute(1, "Name", name);
        builder.AddAttribute(2, "Value", value);
        builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.AddAttribute(4, "ValueExpression", valueExpression);
        builder.CloseComponent();

        builder.OpenComponent<RadzenLabel>(5);
        builder.AddAttribute(6, "Text", label);
        // Matches the checkbox Name, which links the label to that checkbox.
        builder.AddAttribute(7, "Component", name);
        builder.AddAttribute(8, "Style", "margin-left: 8px;");
        builder.CloseComponent();
    };

    /// <summary>
    /// New records get a fresh instance with IsActive and TrackingAvailable switched on and make no
    /// API call. Existing records are fetched, and loading stays true until that fetch ends.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (IsNew)
        {
            method = new ShippingMethod { IsActive = true, TrackingAvailable = true };
            loading = false;
        }
        else
        {
            await LoadMethod();
        }
    }

    /// <summary>
    /// Sets loading again, so the spinner shows even when the method is called on its own.
    /// </summary>
    private async Task LoadMethod()
    {
        loading = true;
        try
        {
            method = await ApiClient.GetShippingMethodAsync(Id);
            // A null result is treated as not found: the user is notified and sent back to the
            // list.
            if (method == null)
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Shipping method not found");
                Navigation.NavigateTo("/commerce/admin/shipping");
            }
        }
        catch (Exception ex)
        {
            // An exception only notifies. It leaves method null, so the page shows the header
            // without a form.
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to load: {ex.Message}");
        }
        finally
        {
            // Runs in every case, so the spinner always goes away.
            loading = false;
        }
    }

    private async Task SaveMethod()
    {
        // With no model there is nothing to send.
        if (method == null) return;

        saving = true;
        try
        {
            ShippingMethod? result;
            // Create sends only the model, while update also sends the route Id.
            if (IsNew)
            {
                result = await ApiClient.CreateShippingMethodAsync(method);
            }
            else
            {
                result = await ApiClient.UpdateShippingMethodAsync(Id, method);
            }

            // A null result counts as a failure. The user stays on the page with their edits kept,
            // so they can retry.
            if (result != null)
            {
                NotificationService.Notify(NotificationSeverity.Success, "Success", "Shipping method saved");
                Navigation.NavigateTo("/commerce/admin/shipping");
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to save");
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to save: {ex.Message}");
        }
        finally
        {
            // Runs after success, failure and exceptions alike, so the Save button never stays
            // busy.
            saving = false;
        }
    }

    /// <summary>
    /// Shared by the Back and Cancel buttons. Unsaved edits to method are simply dropped, because
    /// nothing is sent.
    /// </summary>
    private void GoBack() => Navigation.NavigateTo("/commerce/admin/shipping");
}
