/*
 * Shows a product list for commerce admins, limited to three roles and built by hand with
 * RenderTreeBuilder calls. On initialisation the page asks CommerceApiClient for the products, and
 * the shared loading flag decides whether the card shows a spinner or a sortable, filterable and
 * paged Radzen grid. Loading failures raise an error notification and leave an empty list behind.
 * The header button goes to the create route, and clicking a grid row goes to that product's own
 * route by Id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using MelnoLia.Commerce.Admin.Components;
using MelnoLia.Commerce.Admin.Services;
using MelnoLia.Commerce.Admin.Models;
namespace MelnoLia.Commerce.Admin.Pages
{
    /// <summary>
    /// Roles are comma-separated, so a user in any one of the three listed roles is authorised.
    /// </summary>
    [Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
    [Route("/commerce/admin/products")]
    public class ProductManagement : ComponentBase
    {
        #nullable disable
        /// <summary>
        /// Nullable checks are switched off around each injected property so the compiler does not
        /// warn that a non-nullable property is left unassigned; the framework sets these after
        /// construction.
        /// </summary>
        [Inject]
        private NavigationManager Navigation { get; set; }
        #nullable restore
        #nullable disable
        [Inject]
        private NotificationService NotificationService { get; set; }
        #nullable restore
        #nullable disable
        [Inject]
        private DialogService DialogService { get; set; }
        #nullable restore
        #nullable disable
        [Inject]
        private CommerceApiClient ApiClient { get; set; }
        #nullable restore
        /// <summary>
        /// Stays null until LoadProducts finishes, then holds either the API result or an empty
        /// list after a failure.
        /// </summary>
        private List<Product>? products;
        /// <summary>
        /// Starts true because Blazor renders once before OnInitializedAsync completes, and that
        /// first pass must show the spinner, not a grid bound to a null list.
        /// </summary>
        private bool loading = true;

        /// <summary>
        /// Each RenderFragment gets its own builder, so sequence numbers restart at zero inside
        /// each lambda and helper method. Within one builder they must stay fixed literals so the
        /// diff can match frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Product Management - Commerce Admin")));
            builder.CloseComponent();

            builder.OpenComponent<RequireCommerceApi>(3);
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(4);
            builder.AddComponentParameter(5, "Gap", "1rem");
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenRow>(7);
                stack.AddComponentParameter(8, "JustifyContent", JustifyContent.SpaceBetween);
                stack.AddComponentParameter(9, "AlignItems", AlignItems.Center);
                // Passing BuildHeader and BuildContent as method groups means they run again on
                // every render, so BuildContent always reads the current loading value.
                stack.AddComponentParameter(10, "ChildContent", (RenderFragment)BuildHeader);
                stack.CloseComponent();

                stack.OpenComponent<RadzenCard>(11);
                stack.AddComponentParameter(12, "ChildContent", (RenderFragment)BuildContent);
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildHeader(RenderTreeBuilder row)
        {
            row.OpenComponent<RadzenColumn>(0);
            row.AddComponentParameter(1, "Size", 6);
            row.AddComponentParameter(2, "ChildContent", (RenderFragment)(left =>
            {
                left.OpenComponent<RadzenText>(3);
                left.AddComponentParameter(4, "TextStyle", TextStyle.H3);
                left.AddComponentParameter(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, "Product Management")));
                left.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(7);
            row.AddComponentParameter(8, "Size", 6);
            row.AddComponentParameter(9, "Style", "text-align: right;");
            row.AddComponentParameter(10, "ChildContent", (RenderFragment)(right =>
            {
                right.OpenComponent<RadzenButton>(11);
                right.AddComponentParameter(12, "Text", "Add Product");
                right.AddComponentParameter(13, "Icon", "add");
                right.AddComponentParameter(14, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddProduct));
                right.AddComponentParameter(15, "ButtonStyle", ButtonStyle.Success);
                right.CloseComponent();
            }));
            row.CloseComponent();
        }

        private void BuildContent(RenderTreeBuilder card)
        {
            // The early return means the grid is never built while products may still be null.
            if (loading)
            {
                card.OpenComponent<RadzenProgressBarCircular>(0);
                card.AddComponentParameter(1, "ShowValue", true);
                card.AddComponentParameter(2, "Mode", ProgressBarMode.Indeterminate);
                card.AddComponentParameter(3, "Size", ProgressBarCircularSize.Medium);
                card.AddComponentParameter(4, "Template", (RenderFragment)(template => template.AddContent(5, "Loading products...")));
                card.CloseComponent();
                return;
            }

            // The grid's sequence numbers continue from the spinner's (6 onward, not 0), so the
            // two branches never share numbers and the diff treats them as different frames.
            card.OpenComponent<RadzenDataGrid<Product>>(6);
            card.AddComponentParameter(7, "Data", products);
            card.AddComponentParameter(8, "AllowFiltering", true);
            card.AddComponentParameter(9, "AllowPaging", true);
            card.AddComponentParameter(10, "AllowSorting", true);
            card.AddComponentParameter(11, "PageSize", 10);
            card.AddComponentParameter(12, "FilterMode", FilterMode.SimpleWithMenu);
            // Using this as the callback receiver makes the component re-render after EditProduct
            // runs.
            card.AddComponentParameter(13, "RowClick", EventCallback.Factory.Create<DataGridRowMouseEventArgs<Product>>(this, EditProduct));
            card.AddComponentParameter(14, "Style", "height: 600px; cursor: pointer;");
            card.AddComponentParameter(15, "Columns", (RenderFragment)BuildColumns);
            card.CloseComponent();
        }

        private void BuildColumns(RenderTreeBuilder columns)
        {
            columns.OpenComponent<RadzenDataGridColumn<Product>>(0);
            columns.AddComponentParameter(1, "Property", "Name");
            columns.AddComponentParameter(2, "Title", "Product Name");
            columns.AddComponentParameter(3, "Width", "200px");
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<Product>>(4);
            columns.AddComponentParameter(5, "Property", "Sku");
            columns.AddComponentParameter(6, "Title", "SKU");
            columns.AddComponentParameter(7, "Width", "120px");
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<Product>>(8);
            columns.AddComponentParameter(9, "Property", "Price");
            columns.AddComponentParameter(10, "Title", "Price");
            columns.AddComponentParameter(11, "Width", "100px");
            // Price is shown as a pound sign plus N2 format in the current culture, so 1234.5
            // becomes £1,234.50 where the culture groups with commas.
            columns.AddComponentParameter(12, "Template", (RenderFragment<Product>)(data => cell =>
            {
                cell.AddContent(0, "£");
                cell.AddContent(1, data.Price.ToString("N2"));
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<Product>>(13);
            columns.AddComponentParameter(14, "Property", "StockQuantity");
            columns.AddComponentParameter(15, "Title", "Stock");
            columns.AddComponentParameter(16, "Width", "80px");
            columns.AddComponentParameter(17, "Template", (RenderFragment<Product>)(data => cell =>
            {
                cell.OpenComponent<RadzenBadge>(0);
                // Five or fewer counts as low stock: 5, 0 or a negative value gets the Danger
                // style, while 6 gets Success.
                cell.AddComponentParameter(1, "BadgeStyle", data.StockQuantity <= 5 ? BadgeStyle.Danger : BadgeStyle.Success);
                cell.AddComponentParameter(2, "Text", data.StockQuantity.ToString());
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<Product>>(18);
            columns.AddComponentParameter(19, "Property", "IsActive");
            columns.AddComponentParameter(20, "Title", "Status");
            columns.AddComponentParameter(21, "Width", "100px");
            columns.AddComponentParameter(22, "Template", (RenderFragment<Product>)(data => cell =>
            {
                cell.OpenComponent<RadzenBadge>(0);
                cell.AddComponentParameter(1, "BadgeStyle", data.IsActive ? BadgeStyle.Success : BadgeStyle.Secondary);
                cell.AddComponentParameter(2, "Text", data.IsActive ? "Active" : "Inactive");
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<Product>>(23);
            columns.AddComponentParameter(24, "Property", "IsFeatured");
            columns.AddComponentParameter(25, "Title", "Featured");
            columns.AddComponentParameter(26, "Width", "100px");
            columns.AddComponentParameter(27, "Template", (RenderFragment<Product>)(data => cell =>
            {
                // A product that is not featured leaves the cell empty instead of showing a
                // placeholder.
                if (data.IsFeatured)
                {
                    cell.OpenComponent<RadzenIcon>(0);
                    cell.AddComponentParameter(1, "Icon", "star");
                    cell.AddComponentParameter(2, "Style", "color: gold;");
                    cell.CloseComponent();
                }
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<Product>>(28);
            columns.AddComponentParameter(29, "Property", "CreatedAt");
            columns.AddComponentParameter(30, "Title", "Created");
            columns.AddComponentParameter(31, "Width", "120px");
            // The column shows dates as month/day/year, so 3 April appears as 04/03 followed by
            // the year.
            columns.AddComponentParameter(32, "FormatString", "{0:MM/dd/yyyy}");
            columns.CloseComponent();
        }

        /// <summary>
        /// After this await finishes, Blazor renders again, and that render sees loading false and
        /// the filled list.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadProducts();
        }

        /// <summary>
        /// Sets loading at the start so the flag stays true for the whole fetch. No StateHasChanged
        /// call is made here, so the spinner only shows during the framework's own render passes.
        /// </summary>
        private async Task LoadProducts()
        {
            loading = true;
            
            try 
            {
                products = await ApiClient.GetProductsAsync();
            }
            catch (Exception ex)
            {
                // The message includes the exception text and the notification stays visible for
                // 3000 ms.
                NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to load products: {ex.Message}", duration: 3000);
                // Replacing the list with an empty one lets the grid render with no rows instead
                // of receiving null.
                products = new List<Product>();
            }
            finally
            {
                // Runs on both success and failure, so the page never stays stuck on the spinner
                // once the call returns or throws.
                loading = false;
            }
        }

        private void AddProduct()
        {
            // Goes to the fixed create route; nothing on this page is saved or reloaded first.
            Navigation.NavigateTo("/commerce/admin/products/create");
        }

        private void EditProduct(DataGridRowMouseEventArgs<Product> args)
        {
            // The target URL is built from the clicked row's Id, so each row opens its own
            // product's page.
            Navigation.NavigateTo($"/commerce/admin/products/{args.Data.Id}");
        }
    }
}
