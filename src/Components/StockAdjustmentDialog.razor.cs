/*
 * Builds the body of a Radzen dialog for adjusting a product's stock by hand and returns the
 * result through DialogService. The caller supplies the product name, the current stock and
 * whether stock is being added or removed. The user enters a quantity in an input whose minimum is
 * one, and the dialog closes with a signed integer, or with 0 on cancel. Rendering is split into
 * nested fragments passed as ChildContent, and each fragment starts its own sequence numbers at 0.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;


namespace MelnoLia.Commerce.Admin.Components
{
    public class StockAdjustmentDialog : ComponentBase
    {
        [Inject]
        private DialogService DialogService { get; set; } = default!;

        [Parameter]
        public string ProductName { get; set; } = "";

        [Parameter]
        public int CurrentStock { get; set; }

        [Parameter]
        public bool IsAddition { get; set; }

        /// <summary>
        /// Starts at 1 to match the input's minimum. It is the only state the user edits, and
        /// Confirm reads it.
        /// </summary>
        private int quantity = 1;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenStack>(0);
            builder.AddComponentParameter(1, "Gap", "1rem");
            // The method group is cast to RenderFragment so RadzenStack can invoke it as its child
            // content.
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderBody);
            builder.CloseComponent();
        }

        private void RenderBody(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenText>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(0, "Product: ");
                content.OpenElement(1, "strong");
                content.AddContent(2, ProductName);
                content.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenText>(2);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(0, "Current Stock: ");
                content.OpenElement(1, "strong");
                content.AddContent(2, CurrentStock);
                content.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenFormField>(4);
            builder.AddComponentParameter(5, "Text", IsAddition ? "Quantity to Add" : "Quantity to Remove");
            builder.AddComponentParameter(6, "Style", "width: 100%;");
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)RenderQuantityInput);
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(8);
            builder.AddComponentParameter(9, "Orientation", Orientation.Horizontal);
            builder.AddComponentParameter(10, "Gap", "1rem");
            builder.AddComponentParameter(11, "JustifyContent", JustifyContent.End);
            builder.AddComponentParameter(12, "ChildContent", (RenderFragment)RenderButtons);
            builder.CloseComponent();
        }

        private void RenderQuantityInput(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenNumeric<int>>(0);
            // Min is passed as a decimal because that is the parameter type RadzenNumeric expects,
            // even though the value is an int.
            builder.AddComponentParameter(1, "Min", 1m);
            builder.AddComponentParameter(2, "Style", "width: 100%;");
            builder.AddComponentParameter(3, "Value", quantity);
            // Value, ValueChanged and ValueExpression together form the same two-way binding that
            // @bind-Value would generate. The callback writes the new number into quantity and,
            // because it is created with this as its receiver, re-renders the dialog.
            builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<int>(this, value => quantity = value));
            builder.AddComponentParameter(5, "ValueExpression", (System.Linq.Expressions.Expression<Func<int>>)(() => quantity));
            builder.CloseComponent();
        }

        private void RenderButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenButton>(0);
            builder.AddComponentParameter(1, "Text", "Cancel");
            builder.AddComponentParameter(2, "ButtonStyle", ButtonStyle.Light);
            builder.AddComponentParameter(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.CloseComponent();

            builder.OpenComponent<RadzenButton>(4);
            // The button's wording and style follow IsAddition, matching the field label above.
            builder.AddComponentParameter(5, "Text", IsAddition ? "Add Stock" : "Remove Stock");
            builder.AddComponentParameter(6, "ButtonStyle", IsAddition ? ButtonStyle.Success : ButtonStyle.Warning);
            builder.AddComponentParameter(7, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
            builder.CloseComponent();
        }

        private void Cancel()
        {
            // Closing with 0 gives the caller a result that means no change.
            DialogService.Close(0);
        }

        private void Confirm()
        {
            // Return positive for addition, negative for removal
            var adjustment = IsAddition ? quantity : -quantity;
            // For example, removing 5 units closes the dialog with -5, while the same entry with
            // IsAddition true returns 5.
            DialogService.Close(adjustment);
        }
    }
}
