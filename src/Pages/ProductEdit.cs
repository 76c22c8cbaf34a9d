/*
 * A Blazor admin page that creates a new product or edits an existing one, picked by which of its
 * two routes matched. On start, OnInitializedAsync either builds a fresh Product in memory or
 * fetches one through LoadProduct. The loading flag decides whether BuildRenderTree shows a
 * spinner or the form. The form binds each input two-way to a property of the single shared
 * product field, so typing changes that object directly. Submitting runs SaveProduct, which checks
 * name and SKU, sends a create or an update through the API client, and returns to the product
 * list on success. The TypeInference helpers render the generic numeric and checkbox inputs with
 * their type argument fixed by the call site.
 */
#pragma warning disable 1591

namespace MelnoLia.Commerce.Admin.Pages
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    #line default
    using MelnoLia.Commerce.Admin.Models;
    using MelnoLia.Commerce.Admin.Services;
    using Radzen;
    using Radzen.Blazor;

    /// <summary>
    /// Only signed-in users in at least one of the listed roles can open either route, because
    /// ASP.NET Core treats a comma-separated Roles list as "any of". The {id:guid} constraint means
    /// a segment that is not a GUID never reaches this page through the first route. The literal
    /// create route supplies no id, so the Id parameter stays null there.
    /// </summary>
    [global::Microsoft.AspNetCore.Authorization.AuthorizeAttribute(
    Roles = "Admin,SuperAdmin,CommerceAdmin")]
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/commerce/admin/products/{id:guid}")]
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/commerce/admin/products/create")]
    public class ProductEdit : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning restore 1998
        /// <summary>
        /// Describes the page as a tree: a browser title, a header row with a back button, and then
        /// either a loading card or the product form. The integer passed with each Open or Add call
        /// is a sequence number. The renderer uses it to match frames between renders, so each
        /// number must stay fixed to its position and ascend through the method. When you add or
        /// remove a frame, give it a new unused literal rather than renumbering the neighbours.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Sets the browser tab title. The two AddContent calls are written next to each other,
            // so on the create route the title reads "Create Product - Commerce Admin", and on an
            // edit route it reads "Edit Product - Commerce Admin".
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, IsNew ? "Create Product" : "Edit Product");
                __builder2.AddContent(3, " - Commerce Admin");
            }
            ));
            __builder.CloseComponent();
            // The markup strings here and below are only line breaks and indentation between
            // components. They affect whitespace in the output, not layout or behaviour.
            __builder.AddMarkupContent(4, "\r\n\r\n");
            // The outer vertical stack holds both the header row and whichever body branch is
            // chosen below. Its 1rem gap spaces them apart.
            __builder.OpenComponent<Radzen.Blazor.RadzenStack>(5);
            __builder.AddComponentParameter(6, "Gap", "1rem");
            __builder.AddAttribute(7, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Radzen.Blazor.RadzenRow>(8);
                // TypeCheck returns its argument unchanged. It is here so that a value of the
                // wrong type for the component parameter fails at compile time instead of at
                // render time.
                __builder2.AddComponentParameter(9, "JustifyContent", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.JustifyContent>(global::Radzen.JustifyContent.SpaceBetween));
                __builder2.AddComponentParameter(10, "AlignItems", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.AlignItems>(global::Radzen.AlignItems.Center));
                __builder2.AddAttribute(11, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<Radzen.Blazor.RadzenColumn>(12);
                    // Two columns of Size 6 split the row's twelve-unit grid in half. The title
                    // sits on the left and the back button on the right.
                    __builder3.AddComponentParameter(13, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>(6));
                    __builder3.AddAttribute(14, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<Radzen.Blazor.RadzenText>(15);
                        __builder4.AddComponentParameter(16, "TextStyle", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Blazor.TextStyle>(global::Radzen.Blazor.TextStyle.H3));
                        __builder4.AddAttribute(17, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            // Same IsNew test as the browser title, so the heading and the tab
                            // always agree on create versus edit mode.
                            __builder5.AddContent(18, IsNew ? "Create Product" : "Edit Product");
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(19, "\r\n        ");
                    __builder3.OpenComponent<Radzen.Blazor.RadzenColumn>(20);
                    __builder3.AddComponentParameter(21, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>(6));
                    __builder3.AddComponentParameter(22, "Style", "text-align: right;");
                    __builder3.AddAttribute(23, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<Radzen.Blazor.RadzenButton>(24);
                        __builder4.AddComponentParameter(25, "Text", "Back to Products");
                        __builder4.AddComponentParameter(26, "Icon", "arrow_back");
                        __builder4.AddComponentParameter(27, "ButtonStyle", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ButtonStyle>(global::Radzen.ButtonStyle.Light));
                        // The back button calls GoBack directly and never touches SaveProduct. Any
                        // edits held in the product object are dropped when the page is left.
                        __builder4.AddComponentParameter(28, "Click", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, GoBack)));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                // loading starts true. When editing, the first render happens while
                // OnInitializedAsync is still waiting on the API, so this branch shows the spinner
                // at that point. For a new product the flag is cleared before any await, so the
                // spinner is normally never seen.
                if (loading)
                {
                    __builder2.OpenComponent<Radzen.Blazor.RadzenCard>(29);
                    __builder2.AddAttribute(30, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.OpenComponent<Radzen.Blazor.RadzenProgressBarCircular>(31);
                        __builder3.AddComponentParameter(32, "ShowValue", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                        // Indeterminate mode shows an animated spinner with no progress value. The
                        // Template replaces the value display with the fixed "Loading..." text.
                        __builder3.AddComponentParameter(33, "Mode", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ProgressBarMode>(global::Radzen.ProgressBarMode.Indeterminate));
                        __builder3.AddComponentParameter(34, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ProgressBarCircularSize>(global::Radzen.ProgressBarCircularSize.Medium));
                        __builder3.AddAttribute(35, "Template", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.AddContent(36, "Loading...");
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                }
                else
                {
                    // After loading ends, product can still be null: the API may have returned
                    // nothing (the page then also navigates away) or thrown an exception. In both
                    // cases only the header row renders, and the error notification is the only
                    // feedback.
                    if (product != null)
                    {
                        __builder2.OpenComponent<Radzen.Blazor.RadzenCard>(37);
                        __builder2.AddAttribute(38, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                            // The form takes product as its Data and calls SaveProduct as its
                            // Submit handler. The Save button further down has ButtonType.Submit,
                            // which is what raises this event. SaveProduct reads the shared
                            // product field rather than the argument the form passes in.
                            __builder3.OpenComponent<Radzen.Blazor.RadzenTemplateForm<MelnoLia.Commerce.Admin.Models.Product>>(39);
                            __builder3.AddComponentParameter(40, "Data", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MelnoLia.Commerce.Admin.Models.Product>(product));
                            __builder3.AddComponentParameter(41, "Submit", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<MelnoLia.Commerce.Admin.Models.Product>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MelnoLia.Commerce.Admin.Models.Product>(this, SaveProduct)));
                            // The child content receives the form's EditContext as context.
                            // Nothing here reads it; the inputs reach it only through their
                            // ValueExpression parameters.
                            __builder3.AddAttribute(42, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.Forms.EditContext>)((context) => (__builder4) => {
                                __builder4.OpenComponent<Radzen.Blazor.RadzenStack>(43);
                                __builder4.AddComponentParameter(44, "Gap", "1rem");
                                __builder4.AddAttribute(45, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                    __builder5.OpenComponent<Radzen.Blazor.RadzenRow>(46);
                                    __builder5.AddComponentParameter(47, "Gap", "1rem");
                                    __builder5.AddAttribute(48, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.OpenComponent<Radzen.Blazor.RadzenColumn>(49);
                                        // Name takes 8 of the 12 grid units and SKU takes the
                                        // remaining 4 in the same row.
                                        __builder6.AddComponentParameter(50, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>(8));
                                        __builder6.AddAttribute(51, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                            __builder7.OpenComponent<Radzen.Blazor.RadzenFormField>(52);
                                            __builder7.AddComponentParameter(53, "Text", "Product Name");
                                            __builder7.AddComponentParameter(54, "Style", "width: 100%;");
                                            __builder7.AddAttribute(55, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                                __builder8.OpenComponent<Radzen.Blazor.RadzenTextBox>(56);
                                                __builder8.AddComponentParameter(57, "Style", "width: 100%;");
                                                // Each text input gets three parameters that
                                                // together make a two-way binding. Value shows the
                                                // current property, ValueChanged writes the edited
                                                // text back into product, and ValueExpression tells
                                                // the surrounding form which field this input
                                                // belongs to. The same three-part pattern repeats
                                                // for every input below.
                                                __builder8.AddComponentParameter(58, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(product.Name));
                                                // The lambda assigns straight onto the shared
                                                // product instance. Because the callback is created
                                                // with this as receiver, the page re-renders after
                                                // each change, so other parts of the tree that read
                                                // the property see the new value.
                                                __builder8.AddComponentParameter(59, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<string>(this, __value => product.Name = __value, product.Name))));
                                                __builder8.AddComponentParameter(60, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => product.Name));
                                                __builder8.CloseComponent();
                                            }
                                            ));
                                            __builder7.CloseComponent();
                                        }
                                        ));
                                        __builder6.CloseComponent();
                                        __builder6.AddMarkupContent(61, "\r\n                        ");
                                        __builder6.OpenComponent<Radzen.Blazor.RadzenColumn>(62);
                                        __builder6.AddComponentParameter(63, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>(4));
                                        __builder6.AddAttribute(64, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                            __builder7.OpenComponent<Radzen.Blazor.RadzenFormField>(65);
                                            __builder7.AddComponentParameter(66, "Text", "SKU");
                                            __builder7.AddComponentParameter(67, "Style", "width: 100%;");
                                            __builder7.AddAttribute(68, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                                __builder8.OpenComponent<Radzen.Blazor.RadzenTextBox>(69);
                                                __builder8.AddComponentParameter(70, "Style", "width: 100%;");
                                                // SKU is one of the two fields SaveProduct requires.
                                                // An empty or whitespace-only value here blocks
                                                // saving with a warning.
                                                __builder8.AddComponentParameter(71, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(product.Sku));
                                                __builder8.AddComponentParameter(72, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<string>(this, __value => product.Sku = __value, product.Sku))));
                                                __builder8.AddComponentParameter(73, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => product.Sku));
                                                __builder8.CloseComponent();
                                            }
                                            ));
                                            __builder7.CloseComponent();
                                        }
                                        ));
                                        __builder6.CloseComponent();
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(74, "\r\n\r\n                    ");
                                    // The slug is edited independently. Nothing in this component
                                    // derives it from the product name, so it stays whatever the
                                    // user or the API supplied.
                                    __builder5.OpenComponent<Radzen.Blazor.RadzenFormField>(75);
                                    __builder5.AddComponentParameter(76, "Text", "Slug");
                                    __builder5.AddComponentParameter(77, "Style", "width: 100%;");
                                    __builder5.AddAttribute(78, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.OpenComponent<Radzen.Blazor.RadzenTextBox>(79);
                                        __builder6.AddComponentParameter(80, "Style", "width: 100%;");
                                        __builder6.AddComponentParameter(81, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(product.Slug));
                                        __builder6.AddComponentParameter(82, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<string>(this, __value => product.Slug = __value, product.Slug))));
                                        __builder6.AddComponentParameter(83, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => product.Slug));
                                        __builder6.CloseComponent();
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(84, "\r\n\r\n                    ");
                                    __builder5.OpenComponent<Radzen.Blazor.RadzenFormField>(85);
                                    __builder5.AddComponentParameter(86, "Text", "Short Description");
                                    __builder5.AddComponentParameter(87, "Style", "width: 100%;");
                                    __builder5.AddAttribute(88, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        // The label "Short Description" is bound to
                                        // product.Description, while "Full Description" below maps
                                        // to LongDescription. Keep this label-to-property pairing
                                        // in mind when renaming either.
                                        __builder6.OpenComponent<Radzen.Blazor.RadzenTextArea>(89);
                                        __builder6.AddComponentParameter(90, "Rows", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(3));
                                        __builder6.AddComponentParameter(91, "Style", "width: 100%;");
                                        __builder6.AddComponentParameter(92, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(product.Description));
                                        __builder6.AddComponentParameter(93, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<string>(this, __value => product.Description = __value, product.Description))));
                                        __builder6.AddComponentParameter(94, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => product.Description));
                                        __builder6.CloseComponent();
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(95, "\r\n\r\n                    ");
                                    __builder5.OpenComponent<Radzen.Blazor.RadzenFormField>(96);
                                    __builder5.AddComponentParameter(97, "Text", "Full Description");
                                    __builder5.AddComponentParameter(98, "Style", "width: 100%;");
                                    __builder5.AddAttribute(99, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        // The rich-text editor produces an HTML string, and that
                                        // string is stored as-is in LongDescription. The 300px
                                        // height keeps it from pushing the remaining fields far
                                        // down.
                                        __builder6.OpenComponent<Radzen.Blazor.RadzenHtmlEditor>(100);
                                        __builder6.AddComponentParameter(101, "Style", "height: 300px;");
                                        __builder6.AddComponentParameter(102, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(product.LongDescription));
                                        __builder6.AddComponentParameter(103, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<string>(this, __value => product.LongDescription = __value, product.LongDescription))));
                                        __builder6.AddComponentParameter(104, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => product.LongDescription));
                                        __builder6.CloseComponent();
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(105, "\r\n\r\n                    ");
                                    __builder5.OpenComponent<Radzen.Blazor.RadzenRow>(106);
                                    __builder5.AddComponentParameter(107, "Gap", "1rem");
                                    __builder5.AddAttribute(108, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.OpenComponent<Radzen.Blazor.RadzenColumn>(109);
                                        __builder6.AddComponentParameter(110, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>(4));
                                        __builder6.AddAttribute(111, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                            __builder7.OpenComponent<Radzen.Blazor.RadzenFormField>(112);
                                            __builder7.AddComponentParameter(113, "Text", "Price");
                                            __builder7.AddComponentParameter(114, "Style", "width: 100%;");
                                            __builder7.AddAttribute(115, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                                // Price is a non-nullable decimal, so the helper is
                                                // closed over decimal and the field always holds a
                                                // number. The "c" argument is the standard .NET
                                                // currency format: under an en-US culture a value of
                                                // 12.5 displays as $12.50. The sequence numbers 116
                                                // to 121 are passed in so the helper places its
                                                // frames exactly where an inline component would.
                                                global::__Blazor.MelnoLia.Commerce.Admin.Pages.ProductEdit.TypeInference.CreateRadzenNumeric_0<decimal>(__builder8, 116, 117, "c", 118, "width: 100%;", 119, product.Price, 120, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<decimal>(this, __value => product.Price = __value, product.Price)), 121, () => product.Price);
                                            }
                                            ));
                                            __builder7.CloseComponent();
                                        }
                                        ));
                                        __builder6.CloseComponent();
                                        __builder6.AddMarkupContent(122, "\r\n                        ");
                                        __builder6.OpenComponent<Radzen.Blazor.RadzenColumn>(123);
                                        __builder6.AddComponentParameter(124, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>(4));
                                        __builder6.AddAttribute(125, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                            __builder7.OpenComponent<Radzen.Blazor.RadzenFormField>(126);
                                            __builder7.AddComponentParameter(127, "Text", "Compare At Price");
                                            __builder7.AddComponentParameter(128, "Style", "width: 100%;");
                                            __builder7.AddAttribute(129, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                                // Compare At Price is a nullable decimal, so this
                                                // input may be left empty and the property then
                                                // keeps null. It otherwise renders like Price,
                                                // including the currency format.
                                                global::__Blazor.MelnoLia.Commerce.Admin.Pages.ProductEdit.TypeInference.CreateRadzenNumeric_1<decimal?>(__builder8, 130, 131, "c", 132, "width: 100%;", 133, product.CompareAtPrice, 134, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal?>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<decimal?>(this, __value => product.CompareAtPrice = __value, product.CompareAtPrice)), 135, () => product.CompareAtPrice);
                                            }
                                            ));
                                            __builder7.CloseComponent();
                                        }
                                        ));
                                        __builder6.CloseComponent();
                                        __builder6.AddMarkupContent(136, "\r\n                        ");
                                        __builder6.OpenComponent<Radzen.Blazor.RadzenColumn>(137);
                                        __builder6.AddComponentParameter(138, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>(4));
                                        __builder6.AddAttribute(139, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                            __builder7.OpenComponent<Radzen.Blazor.RadzenFormField>(140);
                                            __builder7.AddComponentParameter(141, "Text", "Cost Price");
                                            __builder7.AddComponentParameter(142, "Style", "width: 100%;");
                                            __builder7.AddAttribute(143, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                                // Cost Price follows the same nullable-decimal,
                                                // currency-formatted pattern as Compare At Price. It
                                                // fills the third Size-4 column, which completes the
                                                // twelve-unit row.
                                                global::__Blazor.MelnoLia.Commerce.Admin.Pages.ProductEdit.TypeInference.CreateRadzenNumeric_2<decimal?>(__builder8, 144, 145, "c", 146, "width: 100%;", 147, product.CostPrice, 148, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal?>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<decimal?>(this, __value => product.CostPrice = __value, product.CostPrice)), 149, () => product.CostPrice);
                                            }
                                            ));
                                            __builder7.CloseComponent();
                                        }
                                        ));
                                        __builder6.CloseComponent();
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(150, "\r\n\r\n                    ");
                                    __builder5.OpenComponent<Radzen.Blazor.RadzenRow>(151);
                                    __builder5.AddComponentParameter(152, "Gap", "1rem");
                                    __builder5.AddAttribute(153, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.OpenComponent<Radzen.Blazor.RadzenColumn>(154);
                                        __builder6.AddComponentParameter(155, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>(4));
                                        __builder6.AddAttribute(156, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                            __builder7.OpenComponent<Radzen.Blazor.RadzenFormField>(157);
                                            __builder7.AddComponentParameter(158, "Text", "Stock Quantity");
                                            __builder7.AddComponentParameter(159, "Style", "width: 100%;");
                                            __builder7.AddAttribute(160, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                                // Stock quantity is a non-nullable int with no
                                                // Format argument, so it shows as a plain whole
                                                // number. Because of that, its helper takes one
                                                // fewer string argument than the price helpers.
                                                global::__Blazor.MelnoLia.Commerce.Admin.Pages.ProductEdit.TypeInference.CreateRadzenNumeric_3<int>(__builder8, 161, 162, "width: 100%;", 163, product.StockQuantity, 164, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<int>(this, __value => product.StockQuantity = __value, product.StockQuantity)), 165, () => product.StockQuantity);
                                            }
                                            ));
                                            __builder7.CloseComponent();
                                        }
                                        ));
                                        __builder6.CloseComponent();
                                        __builder6.AddMarkupContent(166, "\r\n                        ");
                                        __builder6.OpenComponent<Radzen.Blazor.RadzenColumn>(167);
                                        __builder6.AddComponentParameter(168, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>(4));
                                        __builder6.AddAttribute(169, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                            __builder7.OpenComponent<Radzen.Blazor.RadzenFormField>(170);
                                            __builder7.AddComponentParameter(171, "Text", "Low Stock Threshold");
                                            __builder7.AddComponentParameter(172, "Style", "width: 100%;");
                                            __builder7.AddAttribute(173, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                                // The low-stock threshold is an int?, so it can be
                                                // left empty (null), unlike stock quantity which
                                                // always holds a number.
                                                global::__Blazor.MelnoLia.Commerce.Admin.Pages.ProductEdit.TypeInference.CreateRadzenNumeric_4<int?>(__builder8, 174, 175, "width: 100%;", 176, product.LowStockThreshold, 177, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int?>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<int?>(this, __value => product.LowStockThreshold = __value, product.LowStockThreshold)), 178, () => product.LowStockThreshold);
                                            }
                                            ));
                                            __builder7.CloseComponent();
                                        }
                                        ));
                                        __builder6.CloseComponent();
                                        __builder6.AddMarkupContent(179, "\r\n                        ");
                                        __builder6.OpenComponent<Radzen.Blazor.RadzenColumn>(180);
                                        __builder6.AddComponentParameter(181, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>(4));
                                        __builder6.AddAttribute(182, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                            __builder7.OpenComponent<Radzen.Blazor.RadzenFormField>(183);
                                            __builder7.AddComponentParameter(184, "Text", "Weight (g)");
                                            __builder7.AddComponentParameter(185, "Style", "width: 100%;");
                                            __builder7.AddAttribute(186, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                                // Weight is a nullable decimal with no currency
                                                // format. The label states grams as the unit, but
                                                // the code performs no conversion, so whatever
                                                // number is entered is stored directly.
                                                global::__Blazor.MelnoLia.Commerce.Admin.Pages.ProductEdit.TypeInference.CreateRadzenNumeric_5<decimal?>(__builder8, 187, 188, "width: 100%;", 189, product.Weight, 190, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal?>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<decimal?>(this, __value => product.Weight = __value, product.Weight)), 191, () => product.Weight);
                                            }
                                            ));
                                            __builder7.CloseComponent();
                                        }
                                        ));
                                        __builder6.CloseComponent();
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(192, "\r\n\r\n                    ");
                                    __builder5.OpenComponent<Radzen.Blazor.RadzenRow>(193);
                                    __builder5.AddComponentParameter(194, "Gap", "1rem");
                                    __builder5.AddAttribute(195, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.OpenComponent<Radzen.Blazor.RadzenColumn>(196);
                                        __builder6.AddComponentParameter(197, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>(4));
                                        __builder6.AddAttribute(198, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                            // The checkbox is given the name "isActive", and the
                                            // RadzenLabel beneath points at it through
                                            // Component="isActive". That pairing links the
                                            // clickable label text to the box, so changing one
                                            // string requires changing the other. For a new
                                            // product this box starts ticked, because
                                            // OnInitializedAsync sets IsActive to true.
                                            global::__Blazor.MelnoLia.Commerce.Admin.Pages.ProductEdit.TypeInference.CreateRadzenCheckBox_6<bool>(__builder7, 199, 200, "isActive", 201, product.IsActive, 202, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<bool>(this, __value => product.IsActive = __value, product.IsActive)), 203, () => product.IsActive);
                                            __builder7.AddMarkupContent(204, "\r\n                            ");
                                            __builder7.OpenComponent<Radzen.Blazor.RadzenLabel>(205);
                                            __builder7.AddComponentParameter(206, "Text", "Active");
                                            __builder7.AddComponentParameter(207, "Component", "isActive");
                                            __builder7.AddComponentParameter(208, "Style", "margin-left: 8px;");
                                            __builder7.CloseComponent();
                                        }
                                        ));
                                        __builder6.CloseComponent();
                                        __builder6.AddMarkupContent(209, "\r\n                        ");
                                        __builder6.OpenComponent<Radzen.Blazor.RadzenColumn>(210);
                                        __builder6.AddComponentParameter(211, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>(4));
                                        __builder6.AddAttribute(212, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                            // Same name-and-label pairing as the Active box, here
                                            // using "isFeatured".
                                            global::__Blazor.MelnoLia.Commerce.Admin.Pages.ProductEdit.TypeInference.CreateRadzenCheckBox_7<bool>(__builder7, 213, 214, "isFeatured", 215, product.IsFeatured, 216, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<bool>(this, __value => product.IsFeatured = __value, product.IsFeatured)), 217, () => product.IsFeatured);
                                            __builder7.AddMarkupContent(218, "\r\n                            ");
                                            __builder7.OpenComponent<Radzen.Blazor.RadzenLabel>(219);
                                            __builder7.AddComponentParameter(220, "Text", "Featured");
                                            __builder7.AddComponentParameter(221, "Component", "isFeatured");
                                            __builder7.AddComponentParameter(222, "Style", "margin-left: 8px;");
                                            __builder7.CloseComponent();
                                        }
                                        ));
                                        __builder6.CloseComponent();
                                        __builder6.AddMarkupContent(223, "\r\n                        ");
                                        __builder6.OpenComponent<Radzen.Blazor.RadzenColumn>(224);
                                        __builder6.AddComponentParameter(225, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>(4));
                                        __builder6.AddAttribute(226, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                            // Same name-and-label pairing, using "allowBackorder".
                                            // The three flag columns of Size 4 share one
                                            // twelve-unit row.
                                            global::__Blazor.MelnoLia.Commerce.Admin.Pages.ProductEdit.TypeInference.CreateRadzenCheckBox_8<bool>(__builder7, 227, 228, "allowBackorder", 229, product.AllowBackorder, 230, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<bool>(this, __value => product.AllowBackorder = __value, product.AllowBackorder)), 231, () => product.AllowBackorder);
                                            __builder7.AddMarkupContent(232, "\r\n                            ");
                                            __builder7.OpenComponent<Radzen.Blazor.RadzenLabel>(233);
                                            __builder7.AddComponentParameter(234, "Text", "Allow Backorder");
                                            __builder7.AddComponentParameter(235, "Component", "allowBackorder");
                                            __builder7.AddComponentParameter(236, "Style", "margin-left: 8px;");
                                            __builder7.CloseComponent();
                                        }
                                        ));
                                        __builder6.CloseComponent();
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(237, "\r\n\r\n                    ");
                                    // A plain H6 heading that visually groups the two meta fields
                                    // below it. It has no effect on binding or saving.
                                    __builder5.OpenComponent<Radzen.Blazor.RadzenText>(238);
                                    __builder5.AddComponentParameter(239, "TextStyle", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Blazor.TextStyle>(global::Radzen.Blazor.TextStyle.H6));
                                    __builder5.AddAttribute(240, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.AddContent(241, "SEO Settings");
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(242, "\r\n                    ");
                                    __builder5.OpenComponent<Radzen.Blazor.RadzenFormField>(243);
                                    __builder5.AddComponentParameter(244, "Text", "Meta Title");
                                    __builder5.AddComponentParameter(245, "Style", "width: 100%;");
                                    __builder5.AddAttribute(246, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.OpenComponent<Radzen.Blazor.RadzenTextBox>(247);
                                        __builder6.AddComponentParameter(248, "Style", "width: 100%;");
                                        __builder6.AddComponentParameter(249, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(product.MetaTitle));
                                        __builder6.AddComponentParameter(250, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<string>(this, __value => product.MetaTitle = __value, product.MetaTitle))));
                                        __builder6.AddComponentParameter(251, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => product.MetaTitle));
                                        __builder6.CloseComponent();
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(252, "\r\n                    ");
                                    __builder5.OpenComponent<Radzen.Blazor.RadzenFormField>(253);
                                    __builder5.AddComponentParameter(254, "Text", "Meta Description");
                                    __builder5.AddComponentParameter(255, "Style", "width: 100%;");
                                    __builder5.AddAttribute(256, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        // Meta Description uses a two-row text area bound to
                                        // product.MetaDescription with the same three-part binding
                                        // as the other text inputs.
                                        __builder6.OpenComponent<Radzen.Blazor.RadzenTextArea>(257);
                                        __builder6.AddComponentParameter(258, "Rows", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(2));
                                        __builder6.AddComponentParameter(259, "Style", "width: 100%;");
                                        __builder6.AddComponentParameter(260, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(product.MetaDescription));
                                        __builder6.AddComponentParameter(261, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<string>(this, __value => product.MetaDescription = __value, product.MetaDescription))));
                                        __builder6.AddComponentParameter(262, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => product.MetaDescription));
                                        __builder6.CloseComponent();
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(263, "\r\n\r\n                    ");
                                    // The horizontal stack with End justification pushes Cancel
                                    // and Save to the right edge of the form.
                                    __builder5.OpenComponent<Radzen.Blazor.RadzenStack>(264);
                                    __builder5.AddComponentParameter(265, "Orientation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Orientation>(global::Radzen.Orientation.Horizontal));
                                    __builder5.AddComponentParameter(266, "Gap", "1rem");
                                    __builder5.AddComponentParameter(267, "JustifyContent", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.JustifyContent>(global::Radzen.JustifyContent.End));
                                    __builder5.AddAttribute(268, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        // Cancel is not given ButtonType.Submit, so clicking it
                                        // only runs GoBack and never starts SaveProduct. It
                                        // behaves the same as the header's back button.
                                        __builder6.OpenComponent<Radzen.Blazor.RadzenButton>(269);
                                        __builder6.AddComponentParameter(270, "Text", "Cancel");
                                        __builder6.AddComponentParameter(271, "ButtonStyle", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ButtonStyle>(global::Radzen.ButtonStyle.Light));
                                        __builder6.AddComponentParameter(272, "Click", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, GoBack)));
                                        __builder6.CloseComponent();
                                        __builder6.AddMarkupContent(273, "\r\n                        ");
                                        __builder6.OpenComponent<Radzen.Blazor.RadzenButton>(274);
                                        __builder6.AddComponentParameter(275, "Text", "Save");
                                        __builder6.AddComponentParameter(276, "ButtonType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ButtonType>(global::Radzen.ButtonType.Submit));
                                        __builder6.AddComponentParameter(277, "ButtonStyle", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ButtonStyle>(global::Radzen.ButtonStyle.Primary));
                                        __builder6.AddComponentParameter(278, "Icon", "save");
                                        // IsBusy follows the saving flag. SaveProduct sets saving
                                        // before its first await, and the page re-renders when
                                        // that await yields, so the button shows its busy state
                                        // while the API call is in flight. The flag is cleared in
                                        // SaveProduct's finally block.
                                        __builder6.AddComponentParameter(279, "IsBusy", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(saving));
                                        __builder6.CloseComponent();
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                }
                                ));
                                __builder4.CloseComponent();
                            }
                            ));
                            __builder3.CloseComponent();
                        }
                        ));
                        __builder2.CloseComponent();
                    }
                }
            }
            ));
            __builder.CloseComponent();
        }
        #pragma warning restore 1998
#nullable restore

    /// <summary>
    /// Filled from the {id:guid} route segment. On the create route it stays null. IsNew also
    /// treats Guid.Empty as no id, so a route carrying that value opens the create form instead of
    /// fetching a product.
    /// </summary>
    [Parameter]
    public Guid? Id { get; set; }
    
    /// <summary>
    /// Assigned by the framework's dependency injection when the component is created, before any
    /// lifecycle method runs. The default! initializer only silences the nullable warning. Used for
    /// every exit back to the product list.
    /// </summary>
    [Inject]
    private NavigationManager Navigation { get; set; } = default!;
    
    /// <summary>
    /// Shows the toast messages for load failures, validation warnings, and save results. Every
    /// call in this page passes a 3000 ms duration.
    /// </summary>
    [Inject]
    private NotificationService NotificationService { get; set; } = default!;
    
    /// <summary>
    /// The API client is the only source and sink of product data here: it provides one fetch call
    /// and separate create and update calls, each returning an ApiResult.
    /// </summary>
    [Inject]
    private CommerceApiClient ApiClient { get; set; } = default!;
    
    /// <summary>
    /// The single product instance that the render tree, the form bindings, and SaveProduct all
    /// share. It is null until initialization finishes and stays null if loading fails. Inputs
    /// write into it directly, so after a failed save the user's edits are still present for
    /// another attempt.
    /// </summary>
    private Product product;
    /// <summary>
    /// True only between the validation checks and the end of the API call in SaveProduct. It
    /// drives the Save button's busy state.
    /// </summary>
    private bool saving;
    /// <summary>
    /// Starts true so that the first render of an edit route shows the spinner instead of an empty
    /// form while the fetch is pending.
    /// </summary>
    private bool loading = true;
    /// <summary>
    /// Computed from Id on every read, so rendering, initialization, and SaveProduct always agree
    /// on whether this is a create or an update.
    /// </summary>
    private bool IsNew => Id == null || Id == Guid.Empty;

    /// <summary>
    /// Runs once when the component first initializes. The create path finishes without awaiting,
    /// so the form appears on the first render. The edit path awaits the fetch, so the spinner is
    /// shown first.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (IsNew)
        {
            // A new product starts with only IsActive set to true; every other property keeps
            // whatever default the Product type gives it. Until it is saved, it exists only in
            // this page's memory.
            product = new Product { IsActive = true };
            // Clearing the flag here lets the first render go straight to the form instead of the
            // spinner branch.
            loading = false;
        }
        else
        {
            await LoadProduct();
        }
    }

    /// <summary>
    /// Fetches the product named by Id into the shared field. There are three outcomes. A returned
    /// product is shown in the form. A null result shows "Product not found" and navigates to the
    /// list. An exception shows its message and leaves product null, so only the header renders. In
    /// every case the finally block turns the spinner off.
    /// </summary>
    private async Task LoadProduct()
    {
        loading = true;
        try
        {
            // Reached only from the edit branch of OnInitializedAsync, where IsNew is false and Id
            // therefore holds a value. The null-forgiving operator only silences the compiler.
            product = await ApiClient.GetProductAsync(Id!.Value);
            if (product == null)
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", "Product not found", duration: 3000);
                // The error toast is raised before navigating, so it appears as the user is sent
                // back to the product list instead of being left on an empty edit page.
                Navigation.NavigateTo("/commerce/admin/products");
            }
        }
        catch (Exception ex)
        {
            // The exception text is shown to the user. For example, a failed request might appear
            // as "Failed to load product: " followed by the message. Nothing is retried, and the
            // page remains on the header with no form.
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to load product: {ex.Message}", duration: 3000);
        }
        finally
        {
            // Clearing the flag in finally makes sure the spinner is removed after success, after
            // the not-found case, and after an exception alike.
            loading = false;
        }
    }

    /// <summary>
    /// Handles form submission. It first checks that product exists and that name and SKU are
    /// present, then sets saving, then calls the create or update API depending on IsNew. On
    /// success it shows a toast and navigates to the product list. On any failure it leaves the
    /// user on the form with their edits intact and an error toast. The saving flag is reset in
    /// every path.
    /// </summary>
    private async Task SaveProduct()
    {
        // Guards against submission when no product is loaded. In practice the form is not
        // rendered in that state.
        if (product == null) return;

        // Validate required fields
        if (string.IsNullOrWhiteSpace(product.Name))
        {
            // IsNullOrWhiteSpace treats a name of only spaces as missing, the same as null or
            // empty. The name check comes first, so if both name and SKU are blank, only this
            // warning is shown. It returns before saving is set, so the Save button never shows as
            // busy.
            NotificationService.Notify(NotificationSeverity.Warning, "Validation", "Product name is required", duration: 3000);
            return;
        }
        // The SKU check is only reached once the name has passed, and it applies the same
        // whitespace rule.
        if (string.IsNullOrWhiteSpace(product.Sku))
        {
            NotificationService.Notify(NotificationSeverity.Warning, "Validation", "Product SKU is required", duration: 3000);
            return;
        }

        // Set before the first await, so the re-render that happens when the API call yields shows
        // the Save button as busy.
        saving = true;
        try
        {
            ApiResult<Product> result;
            if (IsNew)
            {
                // A create sends the whole product object and relies on the API to assign its
                // identity. Id is not involved on this branch.
                result = await ApiClient.CreateProductWithResultAsync(product);
            }
            else
            {
                // An update sends the route's Id together with the edited object. Id!.Value is
                // valid here because IsNew is false, so Id is non-null.
                result = await ApiClient.UpdateProductWithResultAsync(Id!.Value, product);
            }
            
            // Both conditions must hold for success. A result marked Success but with null Data is
            // treated as a failure and falls into the else branch.
            if (result.Success && result.Data != null)
            {
                NotificationService.Notify(NotificationSeverity.Success, "Success", "Product saved successfully", duration: 3000);
                // Returning to the list discards this page and its product instance. The toast is
                // raised first so it appears alongside the navigation.
                Navigation.NavigateTo("/commerce/admin/products");
            }
            else
            {
                // The API's error text is shown when present. When the result carries no error
                // text, for example a Success result with null Data, the fixed fallback message is
                // used instead.
                var errorMessage = result.Error ?? "An unknown error occurred";
                NotificationService.Notify(NotificationSeverity.Error, "Error", errorMessage, duration: 3000);
            }
        }
        catch (Exception ex)
        {
            // Exceptions thrown by the create or update calls are reported with their message
            // prefixed by "Failed to save product: ". The edits stay in product so the user can
            // try again.
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to save product: {ex.Message}", duration: 3000);
        }
        finally
        {
            // Resetting in finally clears the busy state after success, after an API error, and
            // after an exception alike. Without this, the Save button would stay busy after a
            // failed attempt.
            saving = false;
        }
    }

    /// <summary>
    /// Shared by the header's back button and the form's Cancel button. It navigates without asking
    /// for confirmation, so any unsaved edits, which live only in product, are lost.
    /// </summary>
    private void GoBack()
    {
        Navigation.NavigateTo("/commerce/admin/products");
    }

#nullable disable
    }
}
namespace __Blazor.MelnoLia.Commerce.Admin.Pages.ProductEdit
{
    #line hidden
    /// <summary>
    /// Each helper opens a generic RadzenNumeric or RadzenCheckBox whose TValue is fixed by the
    /// call in BuildRenderTree: decimal, decimal?, int, int? or bool. The helper then sets that
    /// component's attributes in order. The caller supplies the sequence number for every attribute
    /// alongside its value, so the frames land at the same positions as if the component had been
    /// written inline. Each value parameter is typed to match the TValue used at its one call site.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Used only for Price. It sets Format, Style, Value, ValueChanged and ValueExpression on a
        /// decimal numeric input. The sequence numbers passed in must keep ascending in this
        /// attribute order.
        /// </summary>
        public static void CreateRadzenNumeric_0<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.String __arg1, int __seq2, global::System.Decimal __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<global::System.Decimal> __arg3, int __seq4, global::System.Linq.Expressions.Expression<global::System.Func<global::System.Decimal>> __arg4)
        {
            __builder.OpenComponent<global::Radzen.Blazor.RadzenNumeric<TValue>>(seq);
            __builder.AddAttribute(__seq0, "Format", __arg0);
            __builder.AddAttribute(__seq1, "Style", __arg1);
            __builder.AddAttribute(__seq2, "Value", __arg2);
            __builder.AddAttribute(__seq3, "ValueChanged", __arg3);
            __builder.AddAttribute(__seq4, "ValueExpression", __arg4);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Used only for Compare At Price. It has the same attribute set and order as the Price
        /// helper, but its value, callback and expression are typed as a nullable decimal, so a
        /// null value can pass through the input.
        /// </summary>
        public static void CreateRadzenNumeric_1<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.String __arg1, int __seq2, global::System.Nullable<global::System.Decimal> __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<global::System.Nullable<global::System.Decimal>> __arg3, int __seq4, global::System.Linq.Expressions.Expression<global::System.Func<global::System.Nullable<global::System.Decimal>>> __arg4)
        {
            __builder.OpenComponent<global::Radzen.Blazor.RadzenNumeric<TValue>>(seq);
            __builder.AddAttribute(__seq0, "Format", __arg0);
            __builder.AddAttribute(__seq1, "Style", __arg1);
            __builder.AddAttribute(__seq2, "Value", __arg2);
            __builder.AddAttribute(__seq3, "ValueChanged", __arg3);
            __builder.AddAttribute(__seq4, "ValueExpression", __arg4);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Used only for Cost Price. It has the same shape as the Compare At Price helper, with a
        /// nullable decimal value and a Format string.
        /// </summary>
        public static void CreateRadzenNumeric_2<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.String __arg1, int __seq2, global::System.Nullable<global::System.Decimal> __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<global::System.Nullable<global::System.Decimal>> __arg3, int __seq4, global::System.Linq.Expressions.Expression<global::System.Func<global::System.Nullable<global::System.Decimal>>> __arg4)
        {
            __builder.OpenComponent<global::Radzen.Blazor.RadzenNumeric<TValue>>(seq);
            __builder.AddAttribute(__seq0, "Format", __arg0);
            __builder.AddAttribute(__seq1, "Style", __arg1);
            __builder.AddAttribute(__seq2, "Value", __arg2);
            __builder.AddAttribute(__seq3, "ValueChanged", __arg3);
            __builder.AddAttribute(__seq4, "ValueExpression", __arg4);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Used only for Stock Quantity. It takes no Format argument, so the first string is Style,
        /// followed by an int value, callback and expression.
        /// </summary>
        public static void CreateRadzenNumeric_3<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Int32 __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<global::System.Int32> __arg2, int __seq3, global::System.Linq.Expressions.Expression<global::System.Func<global::System.Int32>> __arg3)
        {
            __builder.OpenComponent<global::Radzen.Blazor.RadzenNumeric<TValue>>(seq);
            __builder.AddAttribute(__seq0, "Style", __arg0);
            __builder.AddAttribute(__seq1, "Value", __arg1);
            __builder.AddAttribute(__seq2, "ValueChanged", __arg2);
            __builder.AddAttribute(__seq3, "ValueExpression", __arg3);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Used only for Low Stock Threshold. It has the same four attributes as the stock helper,
        /// with the value side typed as a nullable int.
        /// </summary>
        public static void CreateRadzenNumeric_4<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Nullable<global::System.Int32> __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<global::System.Nullable<global::System.Int32>> __arg2, int __seq3, global::System.Linq.Expressions.Expression<global::System.Func<global::System.Nullable<global::System.Int32>>> __arg3)
        {
            __builder.OpenComponent<global::Radzen.Blazor.RadzenNumeric<TValue>>(seq);
            __builder.AddAttribute(__seq0, "Style", __arg0);
            __builder.AddAttribute(__seq1, "Value", __arg1);
            __builder.AddAttribute(__seq2, "ValueChanged", __arg2);
            __builder.AddAttribute(__seq3, "ValueExpression", __arg3);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Used only for Weight. It has no Format, just Style followed by a nullable decimal value,
        /// callback and expression, so weights are shown as plain numbers.
        /// </summary>
        public static void CreateRadzenNumeric_5<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Nullable<global::System.Decimal> __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<global::System.Nullable<global::System.Decimal>> __arg2, int __seq3, global::System.Linq.Expressions.Expression<global::System.Func<global::System.Nullable<global::System.Decimal>>> __arg3)
        {
            __builder.OpenComponent<global::Radzen.Blazor.RadzenNumeric<TValue>>(seq);
            __builder.AddAttribute(__seq0, "Style", __arg0);
            __builder.AddAttribute(__seq1, "Value", __arg1);
            __builder.AddAttribute(__seq2, "ValueChanged", __arg2);
            __builder.AddAttribute(__seq3, "ValueExpression", __arg3);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Used for the Active box. Name is set first, and it must match the Component string on
        /// the RadzenLabel rendered after it in BuildRenderTree so that the label stays linked to
        /// this checkbox.
        /// </summary>
        public static void CreateRadzenCheckBox_6<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Boolean __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<global::System.Boolean> __arg2, int __seq3, global::System.Linq.Expressions.Expression<global::System.Func<global::System.Boolean>> __arg3)
        {
            __builder.OpenComponent<global::Radzen.Blazor.RadzenCheckBox<TValue>>(seq);
            __builder.AddAttribute(__seq0, "Name", __arg0);
            __builder.AddAttribute(__seq1, "Value", __arg1);
            __builder.AddAttribute(__seq2, "ValueChanged", __arg2);
            __builder.AddAttribute(__seq3, "ValueExpression", __arg3);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Used for the Featured box. It is identical to the Active helper apart from its call
        /// site, so the Name passed there must match its label's Component.
        /// </summary>
        public static void CreateRadzenCheckBox_7<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Boolean __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<global::System.Boolean> __arg2, int __seq3, global::System.Linq.Expressions.Expression<global::System.Func<global::System.Boolean>> __arg3)
        {
            __builder.OpenComponent<global::Radzen.Blazor.RadzenCheckBox<TValue>>(seq);
            __builder.AddAttribute(__seq0, "Name", __arg0);
            __builder.AddAttribute(__seq1, "Value", __arg1);
            __builder.AddAttribute(__seq2, "ValueChanged", __arg2);
            __builder.AddAttribute(__seq3, "ValueExpression", __arg3);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Used for the Allow Backorder box. It has the same attribute order and bool typing as the
        /// other two checkbox helpers.
        /// </summary>
        public static void CreateRadzenCheckBox_8<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Boolean __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<global::System.Boolean> __arg2, int __seq3, global::System.Linq.Expressions.Expression<global::System.Func<global::System.Boolean>> __arg3)
        {
            __builder.OpenComponent<global::Radzen.Blazor.RadzenCheckBox<TValue>>(seq);
            __builder.AddAttribute(__seq0, "Name", __arg0);
            __builder.AddAttribute(__seq1, "Value", __arg1);
            __builder.AddAttribute(__seq2, "ValueChanged", __arg2);
            __builder.AddAttribute(__seq3, "ValueExpression", __arg3);
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
