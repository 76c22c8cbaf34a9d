/*
 * Admin page that lists suppliers, purchase orders and orders awaiting delivery, and changes them
 * through the API client. OnInitializedAsync loads suppliers and orders together into two lists.
 * BuildRenderTree then draws a header, an error banner, a tab bar and the active tab's content,
 * followed by whichever of three modal dialogs is open. Event handlers change the component's
 * fields and then call the API, reload both lists, or patch the loaded objects in place, and
 * Blazor re-renders after each handler. Handlers that call the API report errors through
 * _errorMessage, and each dialog has its own show flag, form state and saving flag.
 */
using System.Globalization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Pages;

/// <summary>
/// Only users in one of the three listed roles reach the page. Both routes render the same
/// component, and _activeTab starts at suppliers whichever route was used.
/// </summary>
[Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
[Route("/commerce/admin/procurement")]
[Route("/commerce/admin/procurement/suppliers")]
public class Procurement : ComponentBase
{
    /// <summary>
    /// Filled by dependency injection before OnInitializedAsync runs; the default! only silences
    /// the nullable warning until then.
    /// </summary>
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    /// <summary>
    /// All loads and saves go through this client. The handlers treat a null reply from a save or
    /// status call as "not saved" and an exception as an error for the banner.
    /// </summary>
    [Inject] private CommerceApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Decides which tab is highlighted, which content block renders and which button the header
    /// shows. Only suppliers, orders and receiving render any content; any other value leaves the
    /// content area empty.
    /// </summary>
    private string _activeTab = "suppliers";
    
    // Suppliers
    private List<Supplier> _suppliers = new();
    /// <summary>
    /// Starts true so the first render, made before OnInitializedAsync finishes, shows the loading
    /// block instead of empty lists. LoadDataAsync sets it again at the start of each reload.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// Disables the Save Supplier button and shows its spinner while SaveSupplier waits for the
    /// API, so clicks on the disabled button during the request do nothing.
    /// </summary>
    private bool _isSaving;
    private bool _showSupplierDialog;
    /// <summary>
    /// Null means the supplier dialog creates a new supplier. Otherwise it is the loaded supplier
    /// being edited, whose Id is sent to the update call. It also picks the dialog title.
    /// </summary>
    private Supplier? _editingSupplier;
    /// <summary>
    /// Working copy bound to the dialog inputs. EditSupplier fills it as a copy, so typing does not
    /// alter the card shown behind the dialog, and Cancel simply leaves it behind.
    /// </summary>
    private Supplier _supplierForm = new();
    /// <summary>
    /// Text of the banner above the tabs; null or empty hides it. Handlers overwrite it,
    /// LoadDataAsync and SaveSupplier clear it before they start work, and the banner's close
    /// button clears it.
    /// </summary>
    private string? _errorMessage;

    // Purchase Orders
    private List<PurchaseOrder> _purchaseOrders = new();
    /// <summary>
    /// Opens the purchase order dialog in either of its modes; _viewingPO decides whether the
    /// dialog shows an existing order or the create form.
    /// </summary>
    private bool _showPODialog;
    /// <summary>
    /// When set, the dialog shows this order read-only and hides the create button; null means
    /// create mode.
    /// </summary>
    private PurchaseOrder? _viewingPO;
    /// <summary>
    /// Header fields of the order being created. Its items are kept apart in _poItems and attached
    /// only when SavePurchaseOrder sends the request.
    /// </summary>
    private CreatePurchaseOrderRequest _poForm = new();
    /// <summary>
    /// Editable item rows of the create form. Each row's inputs write straight into these objects,
    /// so the line and grand totals read the new values on the next render.
    /// </summary>
    private List<PurchaseOrderItemRequest> _poItems = new();
    /// <summary>
    /// Disables the create button and shows its spinner while the create request and the reload
    /// after it are running.
    /// </summary>
    private bool _isSavingPO;

    // Receiving
    private bool _showReceivingDialog;
    /// <summary>
    /// Order whose items are being received. It is the same object held in _purchaseOrders, so
    /// quantities and status changed during receipt show on the tabs without a reload.
    /// </summary>
    private PurchaseOrder? _receivingPO;
    /// <summary>
    /// One row per item of _receivingPO, built by StartReceiving and emptied when the dialog
    /// closes.
    /// </summary>
    private List<ReceivingItem> _receivingItems = new();
    /// <summary>
    /// Disables Confirm Receipt and shows its spinner while ConfirmReceiving waits for the status
    /// request.
    /// </summary>
    private bool _isSavingReceiving;

    /// <summary>
    /// Row model for the receiving dialog: a snapshot of one order item's quantities plus the
    /// amount typed for this receipt. QuantityReceived keeps the value from when the dialog opened,
    /// because ConfirmReceiving changes the order's items and not these rows.
    /// </summary>
    private class ReceivingItem
    {
        /// <summary>
        /// Id of the order item this row mirrors; ConfirmReceiving matches it against the order's
        /// items to apply ReceiveNow.
        /// </summary>
        public string ItemId { get; set; } = "";
        public string ProductName { get; set; } = "";
        public int QuantityOrdered { get; set; }
        public int QuantityReceived { get; set; }
        /// <summary>
        /// Amount entered in the dialog, starting at 0. Only rows above 0 are applied, and the
        /// confirm button stays disabled until at least one row is above 0.
        /// </summary>
        public int ReceiveNow { get; set; }
    }

    /// <summary>
    /// Builds the page by hand in a fixed order: the title, then the page container with header,
    /// banner, tabs and tab content, then the open dialogs outside the container, then the style
    /// block. Each call site has its own sequence number. The diff matches frames by these numbers,
    /// so a new element needs a number unused by the code around it, while loops reuse the same
    /// numbers for each item.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser tab's title; its text is passed as a RenderFragment in the
        // ChildContent attribute.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Procurement - Commerce Admin")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        // Page container for the header, banner, tabs and content. It is closed before the dialogs
        // are drawn.
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "admin-page");

        RenderHeader(builder);
        RenderErrorBanner(builder);
        RenderTabBar(builder);

        // The loading block stands in for all tab content whenever _isLoading is set, whatever tab
        // is active.
        if (_isLoading)
        {
            builder.AddMarkupContent(44, "<div class=\"loading-state\"><div class=\"spinner\"></div><p>Loading...</p></div>");
        }
        else if (_activeTab == "suppliers")
        {
            RenderSuppliersTab(builder);
        }
        else if (_activeTab == "orders")
        {
            RenderOrdersTab(builder);
        }
        else if (_activeTab == "receiving")
        {
            RenderReceivingTab(builder);
        }

        builder.CloseElement();

        // Dialogs render after the page container closes, so their fixed overlays are siblings of
        // the page rather than children of it.
        if (_showSupplierDialog)
        {
            RenderSupplierDialog(builder);
        }

        if (_showPODialog)
        {
            RenderPODialog(builder);
        }

        // Both checks are needed. RenderReceivingDialog dereferences _receivingPO with the
        // null-forgiving operator, so this condition is what keeps it from ever seeing null.
        if (_showReceivingDialog && _receivingPO != null)
        {
            RenderReceivingDialog(builder);
        }

        // Sequence 684 is above every number used by the helpers, which run from 6 to 683, so the
        // style frame never shares a number with them.
        builder.AddMarkupContent(684, PageStyles);
    }

    /// <summary>
    /// Header with the page title and one primary action that depends on the tab: Add Supplier on
    /// the suppliers tab, and Create Purchase Order on both the orders and receiving tabs.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "page-header");
        builder.AddMarkupContent(8, "<div><h1>Procurement</h1>\n<p class=\"subtitle\">Manage suppliers and purchase orders</p></div>\n");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "header-actions");
        if (_activeTab == "suppliers")
        {
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "class", "btn-primary");
            // EventCallback.Factory.Create ties the handler to this component, so Blazor
            // re-renders the page after the handler finishes.
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddSupplierDialog));
            builder.AddMarkupContent(14, "<span class=\"material-icons\">add</span>\nAdd Supplier\n");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "class", "btn-primary");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowCreatePODialog));
            builder.AddMarkupContent(18, "<span class=\"material-icons\">add</span>\nCreate Purchase Order\n");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Draws nothing while _errorMessage is null or empty, so sequence numbers 19 to 27 simply do
    /// not appear in that render.
    /// </summary>
    private void RenderErrorBanner(RenderTreeBuilder builder)
    {
        if (string.IsNullOrEmpty(_errorMessage))
            return;

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "error-banner");
        builder.AddMarkupContent(21, "<span class=\"material-icons\">error</span>\n");
        builder.OpenElement(22, "span");
        // AddContent adds the message as text, so any markup in an exception message is shown
        // literally and not parsed.
        builder.AddContent(23, _errorMessage);
        builder.CloseElement();
        builder.AddMarkupContent(24, "\n");
        builder.OpenElement(25, "button");
        // Clearing the field is enough to hide the banner: the callback's completion triggers a
        // re-render, and in that render the early return above applies.
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _errorMessage = null; }));
        builder.AddMarkupContent(27, "<span class=\"material-icons\">close</span>");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Three buttons, one per tab; the one matching _activeTab gets the active class. Inactive tabs
    /// get the class string "tab " with a trailing space, which the browser ignores.
    /// </summary>
    private void RenderTabBar(RenderTreeBuilder builder)
    {
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "tab-bar");

        builder.OpenElement(30, "button");
        builder.AddAttribute(31, "class", "tab " + (_activeTab == "suppliers" ? "active" : ""));
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetTabSuppliers));
        builder.AddMarkupContent(33, "<span class=\"material-icons\">business</span>\nSuppliers\n");
        builder.CloseElement();
        builder.AddMarkupContent(34, "\n");

        builder.OpenElement(35, "button");
        builder.AddAttribute(36, "class", "tab " + (_activeTab == "orders" ? "active" : ""));
        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetTabOrders));
        builder.AddMarkupContent(38, "<span class=\"material-icons\">receipt_long</span>\nPurchase Orders\n");
        builder.CloseElement();
        builder.AddMarkupContent(39, "\n");

        builder.OpenElement(40, "button");
        builder.AddAttribute(41, "class", "tab " + (_activeTab == "receiving" ? "active" : ""));
        builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetTabReceiving));
        builder.AddMarkupContent(43, "<span class=\"material-icons\">inventory</span>\nReceiving\n");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Supplier cards, or, when the list is empty, an empty state whose button calls the same
    /// ShowAddSupplierDialog handler as the header button.
    /// </summary>
    private void RenderSuppliersTab(RenderTreeBuilder builder)
    {
        if (_suppliers.Any())
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "suppliers-grid");
            // Each lambda below captures this pass's supplier, since foreach gives a fresh
            // variable on every pass, so each card's buttons act on their own supplier.
            foreach (var supplier in _suppliers)
            {
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "supplier-card");

                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "supplier-header");
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "supplier-avatar");
                // The avatar is the first character of Name, so a supplier whose name starts with
                // K shows K.
                builder.AddContent(53, supplier.Name.Substring(0, 1));
                builder.CloseElement();
                builder.AddMarkupContent(54, "\n");
                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "supplier-info");
                builder.OpenElement(57, "strong");
                builder.AddContent(58, supplier.Name);
                builder.CloseElement();
                builder.AddMarkupContent(59, "\n");
                builder.OpenElement(60, "span");
                builder.AddAttribute(61, "class", "supplier-code");
                builder.AddContent(62, supplier.Code);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(63, "\n");
                builder.OpenElement(64, "span");
                // Badge class and text both come from IsActive, so the card flips as soon as
                // ToggleSupplierActive writes the server's value back.
                builder.AddAttribute(65, "class", "status-badge " + (supplier.IsActive ? "status-active" : "status-inactive"));
                builder.AddContent(66, supplier.IsActive ? "Active" : "Inactive");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(67, "\n");

                builder.OpenElement(68, "div");
                builder.AddAttribute(69, "class", "supplier-details");
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "detail-row");
                builder.AddMarkupContent(72, "<span class=\"material-icons\">mail</span>\n");
                builder.OpenElement(73, "span");
                // Missing contact details render as a dash, so every card keeps the same three
                // rows.
                builder.AddContent(74, supplier.Email ?? "-");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(75, "\n");
                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "detail-row");
                builder.AddMarkupContent(78, "<span class=\"material-icons\">phone</span>\n");
                builder.OpenElement(79, "span");
                builder.AddContent(80, supplier.Phone ?? "-");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(81, "\n");
                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "class", "detail-row");
                builder.AddMarkupContent(84, "<span class=\"material-icons\">payments</span>\n");
                builder.OpenElement(85, "span");
                builder.AddContent(86, supplier.PaymentTerms ?? "-");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(87, "\n");

                builder.OpenElement(88, "div");
                builder.AddAttribute(89, "class", "supplier-actions");
                builder.OpenElement(90, "button");
                builder.AddAttribute(91, "class", "btn-icon");
                // Edit copies the supplier into _supplierForm. The card keeps showing the stored
                // values until a successful save reloads the list.
                builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditSupplier(supplier)));
                builder.AddAttribute(93, "title", "Edit");
                builder.AddMarkupContent(94, "<span class=\"material-icons\">edit</span>");
                builder.CloseElement();
                builder.AddMarkupContent(95, "\n");
                builder.OpenElement(96, "button");
                // Inactive suppliers get btn-success so the button reads as a reactivate action;
                // the title and icon switch on the same flag.
                builder.AddAttribute(97, "class", "btn-icon " + (supplier.IsActive ? "" : "btn-success"));
                builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleSupplierActive(supplier)));
                builder.AddAttribute(99, "title", supplier.IsActive ? "Deactivate" : "Activate");
                builder.OpenElement(100, "span");
                builder.AddAttribute(101, "class", "material-icons");
                builder.AddContent(102, supplier.IsActive ? "block" : "check_circle");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(103, "\n");
                builder.OpenElement(104, "button");
                builder.AddAttribute(105, "class", "btn-secondary-sm");
                // Opens the create form already set to this supplier and carrying its payment
                // terms, so the user does not have to pick the supplier from the select.
                builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CreatePOForSupplier(supplier)));
                builder.AddMarkupContent(107, "<span class=\"material-icons\">add_shopping_cart</span>\nNew PO\n");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "empty-state");
            builder.AddMarkupContent(110, "<span class=\"material-icons\">business</span>\n");
            builder.AddMarkupContent(111, "<p>No suppliers yet</p>\n");
            builder.OpenElement(112, "button");
            builder.AddAttribute(113, "class", "btn-primary");
            builder.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddSupplierDialog));
            builder.AddContent(115, "Add First Supplier");
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Draws one summary card using ten consecutive sequence numbers, from sequence to sequence +
    /// 9. Callers space their bases 11 apart and put a separator at base + 10. For example, the
    /// first card at 118 uses 118 to 127, the newline takes 128, and the next card starts at 129.
    /// </summary>
    private static void RenderStatCard(RenderTreeBuilder builder, int sequence, string iconClass, string icon, int count, string label)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "stat-card");
        // iconClass and icon are placed into raw markup, and the callers pass fixed strings for
        // them; count goes through AddContent as a number.
        builder.AddMarkupContent(sequence + 2, $"<span class=\"stat-icon {iconClass}\"><span class=\"material-icons\">{icon}</span></span>\n");
        builder.OpenElement(sequence + 3, "div");
        builder.AddAttribute(sequence + 4, "class", "stat-content");
        builder.OpenElement(sequence + 5, "span");
        builder.AddAttribute(sequence + 6, "class", "stat-value");
        builder.AddContent(sequence + 7, count);
        builder.CloseElement();
        builder.AddMarkupContent(sequence + 8, "\n");
        // label is also placed into raw markup; each of the four callers passes a literal word.
        builder.AddMarkupContent(sequence + 9, $"<span class=\"stat-label\">{label}</span>");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Status counts above the table, then one row per order, or an empty state when no orders are
    /// loaded.
    /// </summary>
    private void RenderOrdersTab(RenderTreeBuilder builder)
    {
        builder.OpenElement(116, "div");
        builder.AddAttribute(117, "class", "stats-row");
        // Each card counts loaded orders by exact status string. Only draft, ordered,
        // partially_received and received are counted, so orders that are pending, approved or
        // cancelled appear in the table but in no card.
        RenderStatCard(builder, 118, "pending", "pending", _purchaseOrders.Count(po => po.Status == "draft"), "Draft");
        builder.AddMarkupContent(128, "\n");
        RenderStatCard(builder, 129, "processing", "schedule", _purchaseOrders.Count(po => po.Status == "ordered"), "Ordered");
        builder.AddMarkupContent(139, "\n");
        RenderStatCard(builder, 140, "shipping", "local_shipping", _purchaseOrders.Count(po => po.Status == "partially_received"), "Partial");
        builder.AddMarkupContent(150, "\n");
        RenderStatCard(builder, 151, "received", "check_circle", _purchaseOrders.Count(po => po.Status == "received"), "Received");
        builder.CloseElement();

        if (_purchaseOrders.Any())
        {
            builder.OpenElement(161, "div");
            builder.AddAttribute(162, "class", "orders-table");
            builder.OpenElement(163, "table");
            // The header row is static markup, and its seven columns must stay in step with the
            // seven cells added per order below.
            builder.AddMarkupContent(164, "<thead><tr><th>PO Number</th>\n<th>Supplier</th>\n<th>Items</th>\n<th>Total</th>\n<th>Status</th>\n<th>Expected</th>\n<th>Actions</th></tr></thead>\n");
            builder.OpenElement(165, "tbody");
            foreach (var po in _purchaseOrders)
            {
                builder.OpenElement(166, "tr");

                builder.OpenElement(167, "td");
                builder.OpenElement(168, "strong");
                builder.AddContent(169, po.OrderNumber);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(170, "\n");

                builder.OpenElement(171, "td");
                builder.AddContent(172, po.SupplierName ?? "-");
                builder.CloseElement();
                builder.AddMarkupContent(173, "\n");

                builder.OpenElement(174, "td");
                // Two AddContent calls render the count and then the word, so an ItemCount of 4
                // shows "4 items".
                builder.AddContent(175, po.ItemCount);
                builder.AddContent(176, " items");
                builder.CloseElement();
                builder.AddMarkupContent(177, "\n");

                builder.OpenElement(178, "td");
                // The pound sign is fixed, while N2 formats with the current culture: under an
                // English culture 1234.5 becomes 1,234.50.
                builder.AddMarkupContent(179, "£");
                builder.AddContent(180, po.TotalAmount.ToString("N2"));
                builder.CloseElement();
                builder.AddMarkupContent(181, "\n");

                builder.OpenElement(182, "td");
                builder.OpenElement(183, "span");
                // Class and text both come from the raw status: partially_received gives the class
                // "status-badge status-partiallyreceived" and the text Partial.
                builder.AddAttribute(184, "class", StatusBadgeClass(po.Status));
                builder.AddContent(185, FormatStatus(po.Status));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(186, "\n");

                builder.OpenElement(187, "td");
                // Shows only the day and the short month name; orders without an expected date
                // show a dash.
                builder.AddContent(188, po.ExpectedDeliveryDate?.ToString("dd MMM") ?? "-");
                builder.CloseElement();
                builder.AddMarkupContent(189, "\n");

                builder.OpenElement(190, "td");
                builder.AddAttribute(191, "class", "actions-cell");
                builder.OpenElement(192, "button");
                builder.AddAttribute(193, "class", "btn-icon");
                // Opens the same dialog used for creating orders, in its read-only mode for this
                // order.
                builder.AddAttribute(194, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewPO(po)));
                builder.AddAttribute(195, "title", "View");
                builder.AddMarkupContent(196, "<span class=\"material-icons\">visibility</span>");
                builder.CloseElement();
                // At most one forward action is offered per status: draft goes to pending, pending
                // to approved, approved to ordered. Later statuses come from receiving, and any
                // other status gets only the View button.
                if (po.Status == "draft")
                {
                    builder.OpenElement(197, "button");
                    builder.AddAttribute(198, "class", "btn-icon btn-success");
                    // The handler returns a Task, so Blazor awaits the status call and re-renders
                    // when it finishes.
                    builder.AddAttribute(199, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SubmitPOForApproval(po)));
                    builder.AddAttribute(200, "title", "Submit for Approval");
                    builder.AddMarkupContent(201, "<span class=\"material-icons\">send</span>");
                    builder.CloseElement();
                }
                if (po.Status == "pending")
                {
                    builder.OpenElement(202, "button");
                    builder.AddAttribute(203, "class", "btn-icon btn-success");
                    builder.AddAttribute(204, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ApprovePO(po)));
                    builder.AddAttribute(205, "title", "Approve");
                    builder.AddMarkupContent(206, "<span class=\"material-icons\">check</span>");
                    builder.CloseElement();
                }
                if (po.Status == "approved")
                {
                    builder.OpenElement(207, "button");
                    builder.AddAttribute(208, "class", "btn-icon btn-success");
                    builder.AddAttribute(209, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MarkPOAsOrdered(po)));
                    builder.AddAttribute(210, "title", "Mark as Ordered");
                    builder.AddMarkupContent(211, "<span class=\"material-icons\">shopping_cart</span>");
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(212, "div");
            builder.AddAttribute(213, "class", "empty-state");
            builder.AddMarkupContent(214, "<span class=\"material-icons\">receipt_long</span>\n");
            builder.AddMarkupContent(215, "<p>No purchase orders yet</p>\n");
            builder.OpenElement(216, "button");
            builder.AddAttribute(217, "class", "btn-primary");
            builder.AddAttribute(218, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowCreatePODialog));
            builder.AddContent(219, "Create First PO");
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Lists orders that are ordered or partially received as cards with a preview of their items
    /// and a button that opens the receiving dialog.
    /// </summary>
    private void RenderReceivingTab(RenderTreeBuilder builder)
    {
        // Computed on every render, so an order leaves this list as soon as UpdatePOStatus writes
        // received into its Status.
        var receivingOrders = GetReceivingOrders();
        if (receivingOrders.Any())
        {
            builder.OpenElement(220, "div");
            builder.AddAttribute(221, "class", "receiving-list");
            foreach (var po in receivingOrders)
            {
                builder.OpenElement(222, "div");
                builder.AddAttribute(223, "class", "receiving-card");

                builder.OpenElement(224, "div");
                builder.AddAttribute(225, "class", "receiving-header");
                builder.OpenElement(226, "div");
                builder.OpenElement(227, "strong");
                builder.AddContent(228, po.OrderNumber);
                builder.CloseElement();
                builder.AddMarkupContent(229, "\n");
                builder.OpenElement(230, "span");
                builder.AddAttribute(231, "class", "supplier-name");
                builder.AddContent(232, "from ");
                builder.AddContent(233, po.SupplierName ?? "Unknown");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(234, "\n");
                builder.OpenElement(235, "span");
                builder.AddAttribute(236, "class", StatusBadgeClass(po.Status));
                builder.AddContent(237, FormatStatus(po.Status));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(238, "\n");

                builder.OpenElement(239, "div");
                builder.AddAttribute(240, "class", "receiving-items");
                // Only the first three items are listed. An order with 5 items shows three rows
                // and then "+ 2 more items".
                foreach (var item in po.Items.Take(3))
                {
                    builder.OpenElement(241, "div");
                    builder.AddAttribute(242, "class", "receiving-item");
                    builder.OpenElement(243, "span");
                    builder.AddAttribute(244, "class", "item-name");
                    builder.AddContent(245, item.ProductName);
                    builder.CloseElement();
                    builder.AddMarkupContent(246, "\n");
                    builder.OpenElement(247, "span");
                    builder.AddAttribute(248, "class", "item-qty");
                    // Shown as received / ordered, so an item with 4 of 10 delivered reads "4 /
                    // 10".
                    builder.AddContent(249, item.QuantityReceived);
                    builder.AddContent(250, " / ");
                    builder.AddContent(251, item.QuantityOrdered);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                if (po.Items.Count > 3)
                {
                    builder.OpenElement(252, "div");
                    builder.AddAttribute(253, "class", "receiving-item more");
                    builder.AddContent(254, "+ ");
                    builder.AddContent(255, po.Items.Count - 3);
                    builder.AddContent(256, " more items");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(257, "\n");

                builder.OpenElement(258, "div");
                builder.AddAttribute(259, "class", "receiving-actions");
                builder.OpenElement(260, "button");
                builder.AddAttribute(261, "class", "btn-primary");
                // Builds the receiving rows from this order's current quantities and opens the
                // dialog.
                builder.AddAttribute(262, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartReceiving(po)));
                builder.AddMarkupContent(263, "<span class=\"material-icons\">qr_code_scanner</span>\nReceive Items\n");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            // Also shown when orders exist but none of them is ordered or partially_received.
            builder.AddMarkupContent(264, "<div class=\"empty-state\"><span class=\"material-icons\">inventory_2</span>\n<p>No items awaiting receipt</p></div>");
        }
    }

    /// <summary>
    /// Modal for creating or editing a supplier, bound field by field to _supplierForm. Clicking
    /// the dark overlay closes it, and the inner dialog stops click propagation so clicks inside it
    /// do not reach the overlay.
    /// </summary>
    private void RenderSupplierDialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(265, "div");
        builder.AddAttribute(266, "class", "dialog-overlay");
        builder.AddAttribute(267, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
        builder.OpenElement(268, "div");
        builder.AddAttribute(269, "class", "dialog");
        // Without stopping propagation here, every click on an input would bubble up to the
        // overlay and call CloseDialog.
        builder.AddEventStopPropagationAttribute(270, "onclick", true);

        builder.OpenElement(271, "div");
        builder.AddAttribute(272, "class", "dialog-header");
        builder.OpenElement(273, "h2");
        builder.AddContent(274, _editingSupplier == null ? "Add Supplier" : "Edit Supplier");
        builder.CloseElement();
        builder.AddMarkupContent(275, "\n");
        builder.OpenElement(276, "button");
        builder.AddAttribute(277, "class", "btn-close");
        builder.AddAttribute(278, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
        builder.AddMarkupContent(279, "<span class=\"material-icons\">close</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(280, "\n");

        builder.OpenElement(281, "div");
        builder.AddAttribute(282, "class", "dialog-body");

        builder.OpenElement(283, "div");
        builder.AddAttribute(284, "class", "form-row");
        builder.OpenElement(285, "div");
        builder.AddAttribute(286, "class", "form-group");
        builder.AddMarkupContent(287, "<label>Supplier Name *</label>\n");
        builder.OpenElement(288, "input");
        builder.AddAttribute(289, "type", "text");
        builder.AddAttribute(290, "placeholder", "Acme Supplies Ltd");
        // This pair is a hand-written two-way binding. FormatValue renders the field into value,
        // and the binder writes the input's text back on change, which fires when the field is
        // committed, for example when it loses focus, and not on every keystroke.
        builder.AddAttribute(291, "value", BindConverter.FormatValue(_supplierForm.Name));
        builder.AddAttribute(292, "onchange", EventCallback.Factory.CreateBinder(this, value => _supplierForm.Name = value, _supplierForm.Name));
        // SetUpdatesAttributeName tells the renderer which attribute the binder updates, so it can
        // keep the DOM value in step with what the user typed.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(293, "\n");
        builder.OpenElement(294, "div");
        builder.AddAttribute(295, "class", "form-group");
        builder.AddMarkupContent(296, "<label>Code *</label>\n");
        builder.OpenElement(297, "input");
        builder.AddAttribute(298, "type", "text");
        builder.AddAttribute(299, "placeholder", "ACME");
        builder.AddAttribute(300, "value", BindConverter.FormatValue(_supplierForm.Code));
        builder.AddAttribute(301, "onchange", EventCallback.Factory.CreateBinder(this, value => _supplierForm.Code = value, _supplierForm.Code));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(302, "\n");

        builder.OpenElement(303, "div");
        builder.AddAttribute(304, "class", "form-row");
        builder.OpenElement(305, "div");
        builder.AddAttribute(306, "class", "form-group");
        builder.AddMarkupContent(307, "<label>Contact Name</label>\n");
        builder.OpenElement(308, "input");
        builder.AddAttribute(309, "type", "text");
        builder.AddAttribute(310, "placeholder", "John Smith");
        builder.AddAttribute(311, "value", BindConverter.FormatValue(_supplierForm.ContactName));
        builder.AddAttribute(312, "onchange", EventCallback.Factory.CreateBinder(this, value => _supplierForm.ContactName = value, _supplierForm.ContactName));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(313, "\n");

        builder.OpenElement(314, "div");
        builder.AddAttribute(315, "class", "form-row");
        builder.OpenElement(316, "div");
        builder.AddAttribute(317, "class", "form-group");
        builder.AddMarkupContent(318, "<label>Email</label>\n");
        builder.OpenElement(319, "input");
        builder.AddAttribute(320, "type", "email");
        builder.AddAttribute(321, "placeholder", "orders@supplier.example");
        builder.AddAttribute(322, "value", BindConverter.FormatValue(_supplierForm.Email));
        builder.AddAttribute(323, "onchange", EventCallback.Factory.CreateBinder(this, value => _supplierForm.Email = value, _supplierForm.Email));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(324, "\n");
        builder.OpenElement(325, "div");
        builder.AddAttribute(326, "class", "form-group");
        builder.AddMarkupContent(327, "<label>Phone</label>\n");
        builder.OpenElement(328, "input");
        builder.AddAttribute(329, "type", "tel");
        builder.AddAttribute(330, "placeholder", "+44 123 456 7890");
        builder.AddAttribute(331, "value", BindConverter.FormatValue(_supplierForm.Phone));
        builder.AddAttribute(332, "onchange", EventCallback.Factory.CreateBinder(this, value => _supplierForm.Phone = value, _supplierForm.Phone));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(333, "\n");

        builder.OpenElement(334, "div");
        builder.AddAttribute(335, "class", "form-group");
        builder.AddMarkupContent(336, "<label>Address</label>\n");
        builder.OpenElement(337, "textarea");
        builder.AddAttribute(338, "rows", "2");
        builder.AddAttribute(339, "placeholder", "Full address...");
        builder.AddAttribute(340, "value", BindConverter.FormatValue(_supplierForm.Address));
        builder.AddAttribute(341, "onchange", EventCallback.Factory.CreateBinder(this, value => _supplierForm.Address = value, _supplierForm.Address));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(342, "\n");

        builder.OpenElement(343, "div");
        builder.AddAttribute(344, "class", "form-row");
        builder.OpenElement(345, "div");
        builder.AddAttribute(346, "class", "form-group");
        builder.AddMarkupContent(347, "<label>City</label>\n");
        builder.OpenElement(348, "input");
        builder.AddAttribute(349, "type", "text");
        builder.AddAttribute(350, "placeholder", "London");
        builder.AddAttribute(351, "value", BindConverter.FormatValue(_supplierForm.City));
        builder.AddAttribute(352, "onchange", EventCallback.Factory.CreateBinder(this, value => _supplierForm.City = value, _supplierForm.City));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(353, "\n");
        builder.OpenElement(354, "div");
        builder.AddAttribute(355, "class", "form-group");
        builder.AddMarkupContent(356, "<label>Postal Code</label>\n");
        builder.OpenElement(357, "input");
        builder.AddAttribute(358, "type", "text");
        builder.AddAttribute(359, "placeholder", "SW1A 1AA");
        builder.AddAttribute(360, "value", BindConverter.FormatValue(_supplierForm.PostalCode));
        builder.AddAttribute(361, "onchange", EventCallback.Factory.CreateBinder(this, value => _supplierForm.PostalCode = value, _supplierForm.PostalCode));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(362, "\n");

        builder.OpenElement(363, "div");
        builder.AddAttribute(364, "class", "form-row");
        builder.OpenElement(365, "div");
        builder.AddAttribute(366, "class", "form-group");
        builder.AddMarkupContent(367, "<label>Payment Terms</label>\n");
        builder.OpenElement(368, "input");
        builder.AddAttribute(369, "type", "text");
        builder.AddAttribute(370, "placeholder", "Net 30");
        builder.AddAttribute(371, "value", BindConverter.FormatValue(_supplierForm.PaymentTerms));
        builder.AddAttribute(372, "onchange", EventCallback.Factory.CreateBinder(this, value => _supplierForm.PaymentTerms = value, _supplierForm.PaymentTerms));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(373, "\n");
        builder.OpenElement(374, "div");
        builder.AddAttribute(375, "class", "form-group");
        builder.AddMarkupContent(376, "<label>Lead Time (days)</label>\n");
        builder.OpenElement(377, "input");
        builder.AddAttribute(378, "type", "number");
        // The number is formatted and parsed with the invariant culture, which matches the
        // culture-independent format that HTML number inputs use.
        builder.AddAttribute(379, "value", BindConverter.FormatValue(_supplierForm.LeadTimeDays, CultureInfo.InvariantCulture));
        builder.AddAttribute(380, "onchange", EventCallback.Factory.CreateBinder(this, value => _supplierForm.LeadTimeDays = value, _supplierForm.LeadTimeDays, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(381, "\n");

        builder.OpenElement(382, "div");
        builder.AddAttribute(383, "class", "form-group");
        builder.OpenElement(384, "label");
        builder.AddAttribute(385, "class", "checkbox-label");
        builder.OpenElement(386, "input");
        builder.AddAttribute(387, "type", "checkbox");
        // A checkbox binds through checked instead of value, which is why checked is used both
        // here and in SetUpdatesAttributeName.
        builder.AddAttribute(388, "checked", BindConverter.FormatValue(_supplierForm.IsActive));
        builder.AddAttribute(389, "onchange", EventCallback.Factory.CreateBinder(this, value => _supplierForm.IsActive = value, _supplierForm.IsActive));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(390, "\nActive Supplier\n");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(391, "\n");

        builder.OpenElement(392, "div");
        builder.AddAttribute(393, "class", "dialog-footer");
        builder.OpenElement(394, "button");
        builder.AddAttribute(395, "class", "btn-secondary");
        builder.AddAttribute(396, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
        builder.AddContent(397, "Cancel");
        builder.CloseElement();
        builder.AddMarkupContent(398, "\n");
        builder.OpenElement(399, "button");
        builder.AddAttribute(400, "class", "btn-primary");
        // Required-field validation runs inside SaveSupplier, so this button is enabled even when
        // fields are empty. The validation message then appears in the page banner behind the
        // dialog.
        builder.AddAttribute(401, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSupplier));
        // A disabled button does not raise click events, so a second save cannot start while
        // _isSaving is true.
        builder.AddAttribute(402, "disabled", _isSaving);
        if (_isSaving)
        {
            builder.AddMarkupContent(403, "<span class=\"spinner-sm\"></span>");
        }
        builder.AddMarkupContent(404, " Save Supplier\n");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Modal with two modes chosen by _viewingPO: a read-only view of an existing order or the
    /// create form. The body and footer change with the mode, while the overlay, title area and
    /// close button work the same way in both.
    /// </summary>
    private void RenderPODialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(405, "div");
        builder.AddAttribute(406, "class", "dialog-overlay");
        builder.AddAttribute(407, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePODialog));
        builder.OpenElement(408, "div");
        builder.AddAttribute(409, "class", "dialog dialog-lg");
        builder.AddEventStopPropagationAttribute(410, "onclick", true);

        builder.OpenElement(411, "div");
        builder.AddAttribute(412, "class", "dialog-header");
        builder.OpenElement(413, "h2");
        builder.AddContent(414, _viewingPO != null ? "View PO: " + _viewingPO.OrderNumber : "Create Purchase Order");
        builder.CloseElement();
        builder.AddMarkupContent(415, "\n");
        builder.OpenElement(416, "button");
        builder.AddAttribute(417, "class", "btn-close");
        builder.AddAttribute(418, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePODialog));
        builder.AddMarkupContent(419, "<span class=\"material-icons\">close</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(420, "\n");

        builder.OpenElement(421, "div");
        builder.AddAttribute(422, "class", "dialog-body");
        if (_viewingPO != null)
        {
            // RenderPOView uses sequences 423 to 497 and RenderPOForm uses 498 to 602, so the two
            // branches never share numbers inside the body.
            RenderPOView(builder, _viewingPO);
        }
        else
        {
            RenderPOForm(builder);
        }
        builder.CloseElement();
        builder.AddMarkupContent(603, "\n");

        builder.OpenElement(604, "div");
        builder.AddAttribute(605, "class", "dialog-footer");
        builder.OpenElement(606, "button");
        builder.AddAttribute(607, "class", "btn-secondary");
        builder.AddAttribute(608, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePODialog));
        builder.AddContent(609, _viewingPO != null ? "Close" : "Cancel");
        builder.CloseElement();
        if (_viewingPO == null)
        {
            builder.OpenElement(610, "button");
            builder.AddAttribute(611, "class", "btn-primary");
            builder.AddAttribute(612, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SavePurchaseOrder));
            // Create stays disabled until a supplier is selected and at least one item row exists;
            // SavePurchaseOrder checks the same two conditions again.
            builder.AddAttribute(613, "disabled", _isSavingPO || !_poItems.Any() || string.IsNullOrEmpty(_poForm.SupplierId));
            if (_isSavingPO)
            {
                builder.AddMarkupContent(614, "<span class=\"spinner-sm\"></span>");
            }
            builder.AddMarkupContent(615, " Create Purchase Order\n");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Read-only summary of an order: a header with number and status, the supplier and creation
    /// date, the item table, and the money totals as stored on the order.
    /// </summary>
    private void RenderPOView(RenderTreeBuilder builder, PurchaseOrder po)
    {
        builder.OpenElement(423, "div");
        builder.AddAttribute(424, "class", "po-view");

        builder.OpenElement(425, "div");
        builder.AddAttribute(426, "class", "po-view-header");
        builder.OpenElement(427, "div");
        builder.OpenElement(428, "strong");
        builder.AddContent(429, po.OrderNumber);
        builder.CloseElement();
        builder.AddMarkupContent(430, "\n");
        builder.OpenElement(431, "span");
        builder.AddAttribute(432, "class", StatusBadgeClass(po.Status));
        builder.AddContent(433, FormatStatus(po.Status));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(434, "\n");
        builder.OpenElement(435, "div");
        builder.AddAttribute(436, "class", "po-view-meta");
        builder.OpenElement(437, "span");
        builder.AddContent(438, "Supplier: ");
        builder.OpenElement(439, "strong");
        builder.AddContent(440, po.SupplierName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(441, "\n");
        builder.OpenElement(442, "span");
        builder.AddContent(443, "Created: ");
        // Creation date as day, short month name and four-digit year, formatted with the current
        // culture.
        builder.AddContent(444, po.CreatedAt.ToString("dd MMM yyyy"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(445, "\n");

        builder.OpenElement(446, "div");
        builder.AddAttribute(447, "class", "po-items-list");
        builder.AddMarkupContent(448, "<h4>Items</h4>\n");
        builder.OpenElement(449, "table");
        builder.AddAttribute(450, "class", "po-items-table");
        builder.AddMarkupContent(451, "<thead><tr><th>Product</th>\n<th>SKU</th>\n<th>Qty</th>\n<th>Unit Cost</th>\n<th>Total</th></tr></thead>\n");
        builder.OpenElement(452, "tbody");
        foreach (var item in po.Items)
        {
            builder.OpenElement(453, "tr");
            builder.OpenElement(454, "td");
            builder.AddContent(455, item.ProductName);
            builder.CloseElement();
            builder.AddMarkupContent(456, "\n");
            builder.OpenElement(457, "td");
            builder.OpenElement(458, "code");
            builder.AddContent(459, item.ProductSku);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(460, "\n");
            builder.OpenElement(461, "td");
            builder.AddContent(462, item.QuantityOrdered);
            builder.CloseElement();
            builder.AddMarkupContent(463, "\n");
            builder.OpenElement(464, "td");
            builder.AddMarkupContent(465, "£");
            builder.AddContent(466, item.UnitCost.ToString("N2"));
            builder.CloseElement();
            builder.AddMarkupContent(467, "\n");
            builder.OpenElement(468, "td");
            builder.AddMarkupContent(469, "£");
            // Line totals come from the item's stored TotalCost, not from quantity times unit cost
            // as in the create form.
            builder.AddContent(470, item.TotalCost.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(471, "\n");

        builder.OpenElement(472, "div");
        builder.AddAttribute(473, "class", "po-summary");
        builder.OpenElement(474, "div");
        builder.AddAttribute(475, "class", "summary-row");
        builder.AddMarkupContent(476, "<span>Subtotal</span>");
        builder.OpenElement(477, "span");
        builder.AddMarkupContent(478, "£");
        builder.AddContent(479, po.SubtotalAmount.ToString("N2"));
        builder.CloseElement();
        builder.CloseElement();
        // Tax and shipping rows appear only when above zero; Subtotal and Total always show.
        if (po.TaxAmount > 0)
        {
            builder.OpenElement(480, "div");
            builder.AddAttribute(481, "class", "summary-row");
            builder.AddMarkupContent(482, "<span>Tax</span>");
            builder.OpenElement(483, "span");
            builder.AddMarkupContent(484, "£");
            builder.AddContent(485, po.TaxAmount.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();
        }
        if (po.ShippingAmount > 0)
        {
            builder.OpenElement(486, "div");
            builder.AddAttribute(487, "class", "summary-row");
            builder.AddMarkupContent(488, "<span>Shipping</span>");
            builder.OpenElement(489, "span");
            builder.AddMarkupContent(490, "£");
            builder.AddContent(491, po.ShippingAmount.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(492, "div");
        builder.AddAttribute(493, "class", "summary-row total");
        builder.AddMarkupContent(494, "<span>Total</span>");
        builder.OpenElement(495, "span");
        builder.AddMarkupContent(496, "£");
        builder.AddContent(497, po.TotalAmount.ToString("N2"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Create form: a supplier select limited to active suppliers, text inputs for the order
    /// header, and an editable item table with live line and grand totals.
    /// </summary>
    private void RenderPOForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(498, "div");
        builder.AddAttribute(499, "class", "form-group");
        builder.AddMarkupContent(500, "<label>Supplier *</label>\n");
        builder.OpenElement(501, "select");
        builder.AddAttribute(502, "value", BindConverter.FormatValue(_poForm.SupplierId));
        builder.AddAttribute(503, "onchange", EventCallback.Factory.CreateBinder(this, value => _poForm.SupplierId = value, _poForm.SupplierId));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(504, "option");
        builder.AddAttribute(505, "value");
        builder.AddContent(506, "Select supplier...");
        builder.CloseElement();
        // Only active suppliers are offered. Each option shows the name with the code in brackets,
        // for example a supplier coded ABC reads "Name (ABC)".
        foreach (var supplier in _suppliers.Where(s => s.IsActive))
        {
            builder.OpenElement(507, "option");
            // The option value is the supplier Id, which the select's binder stores in
            // _poForm.SupplierId.
            builder.AddAttribute(508, "value", supplier.Id);
            builder.AddContent(509, supplier.Name);
            builder.AddContent(510, " (");
            builder.AddContent(511, supplier.Code);
            builder.AddContent(512, ")");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(513, "\n");

        builder.OpenElement(514, "div");
        builder.AddAttribute(515, "class", "form-row");
        builder.OpenElement(516, "div");
        builder.AddAttribute(517, "class", "form-group");
        builder.AddMarkupContent(518, "<label>Payment Terms</label>\n");
        builder.OpenElement(519, "input");
        builder.AddAttribute(520, "type", "text");
        builder.AddAttribute(521, "placeholder", "Net 30");
        builder.AddAttribute(522, "value", BindConverter.FormatValue(_poForm.PaymentTerms));
        builder.AddAttribute(523, "onchange", EventCallback.Factory.CreateBinder(this, value => _poForm.PaymentTerms = value, _poForm.PaymentTerms));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(524, "\n");
        builder.OpenElement(525, "div");
        builder.AddAttribute(526, "class", "form-group");
        builder.AddMarkupContent(527, "<label>Shipping Method</label>\n");
        builder.OpenElement(528, "input");
        builder.AddAttribute(529, "type", "text");
        builder.AddAttribute(530, "placeholder", "Standard");
        builder.AddAttribute(531, "value", BindConverter.FormatValue(_poForm.ShippingMethod));
        builder.AddAttribute(532, "onchange", EventCallback.Factory.CreateBinder(this, value => _poForm.ShippingMethod = value, _poForm.ShippingMethod));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(533, "\n");

        builder.OpenElement(534, "div");
        builder.AddAttribute(535, "class", "form-group");
        builder.AddMarkupContent(536, "<label>Internal Notes</label>\n");
        builder.OpenElement(537, "textarea");
        builder.AddAttribute(538, "rows", "2");
        builder.AddAttribute(539, "placeholder", "Notes for internal use...");
        builder.AddAttribute(540, "value", BindConverter.FormatValue(_poForm.InternalNotes));
        builder.AddAttribute(541, "onchange", EventCallback.Factory.CreateBinder(this, value => _poForm.InternalNotes = value, _poForm.InternalNotes));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(542, "\n");

        builder.OpenElement(543, "div");
        builder.AddAttribute(544, "class", "po-items-section");
        builder.OpenElement(545, "div");
        builder.AddAttribute(546, "class", "section-header");
        builder.AddMarkupContent(547, "<h4>Order Items</h4>\n");
        builder.OpenElement(548, "button");
        builder.AddAttribute(549, "class", "btn-secondary-sm");
        builder.AddAttribute(550, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddPOItem));
        builder.AddMarkupContent(551, "<span class=\"material-icons\">add</span> Add Item\n");
        builder.CloseElement();
        builder.CloseElement();

        if (_poItems.Any())
        {
            builder.OpenElement(552, "table");
            builder.AddAttribute(553, "class", "po-items-table");
            builder.AddMarkupContent(554, "<thead><tr><th>Product Name</th>\n<th>SKU</th>\n<th style=\"width:80px\">Qty</th>\n<th style=\"width:100px\">Unit Cost</th>\n<th style=\"width:100px\">Total</th>\n<th style=\"width:40px\"></th></tr></thead>\n");
            builder.OpenElement(555, "tbody");
            // Each row's lambdas capture this pass's item, so a binder writes only into its own
            // row and the delete button removes that exact row.
            foreach (var item in _poItems)
            {
                builder.OpenElement(556, "tr");

                builder.OpenElement(557, "td");
                builder.OpenElement(558, "input");
                builder.AddAttribute(559, "type", "text");
                builder.AddAttribute(560, "placeholder", "Product name");
                builder.AddAttribute(561, "value", BindConverter.FormatValue(item.ProductName));
                builder.AddAttribute(562, "onchange", EventCallback.Factory.CreateBinder(this, value => item.ProductName = value, item.ProductName));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(563, "\n");

                builder.OpenElement(564, "td");
                builder.OpenElement(565, "input");
                builder.AddAttribute(566, "type", "text");
                builder.AddAttribute(567, "placeholder", "SKU");
                builder.AddAttribute(568, "value", BindConverter.FormatValue(item.ProductSku));
                builder.AddAttribute(569, "onchange", EventCallback.Factory.CreateBinder(this, value => item.ProductSku = value, item.ProductSku));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(570, "\n");

                builder.OpenElement(571, "td");
                builder.OpenElement(572, "input");
                builder.AddAttribute(573, "type", "number");
                // min only shapes the browser's number control; the binder below stores the value
                // the input sends.
                builder.AddAttribute(574, "min", "1");
                builder.AddAttribute(575, "value", BindConverter.FormatValue(item.QuantityOrdered, CultureInfo.InvariantCulture));
                builder.AddAttribute(576, "onchange", EventCallback.Factory.CreateBinder(this, value => item.QuantityOrdered = value, item.QuantityOrdered, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(577, "\n");

                builder.OpenElement(578, "td");
                builder.OpenElement(579, "input");
                builder.AddAttribute(580, "type", "number");
                builder.AddAttribute(581, "min", "0");
                builder.AddAttribute(582, "step", "0.01");
                builder.AddAttribute(583, "value", BindConverter.FormatValue(item.UnitCost, CultureInfo.InvariantCulture));
                builder.AddAttribute(584, "onchange", EventCallback.Factory.CreateBinder(this, value => item.UnitCost = value, item.UnitCost, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(585, "\n");

                builder.OpenElement(586, "td");
                builder.AddMarkupContent(587, "£");
                // The line total is recomputed on each render from the row, so quantity 3 at 2.50
                // shows 7.50.
                builder.AddContent(588, (item.QuantityOrdered * item.UnitCost).ToString("N2"));
                builder.CloseElement();
                builder.AddMarkupContent(589, "\n");

                builder.OpenElement(590, "td");
                builder.OpenElement(591, "button");
                builder.AddAttribute(592, "class", "btn-icon btn-danger");
                builder.AddAttribute(593, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemovePOItem(item)));
                builder.AddMarkupContent(594, "<span class=\"material-icons\">delete</span>");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(595, "\n");

            builder.OpenElement(596, "div");
            builder.AddAttribute(597, "class", "po-total");
            builder.AddMarkupContent(598, "<span>Total:</span>\n");
            builder.OpenElement(599, "strong");
            builder.AddMarkupContent(600, "£");
            // The grand total is the sum of the same line products: rows of 3 x 2.50 and 2 x 4.00
            // give 15.50.
            builder.AddContent(601, _poItems.Sum(i => i.QuantityOrdered * i.UnitCost).ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // The Add Item button above stays available in this state, and the create button stays
            // disabled until a row exists.
            builder.AddMarkupContent(602, "<div class=\"empty-items\">No items added yet. Click \"Add Item\" to start.</div>");
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Receiving modal for _receivingPO. Each ReceivingItem becomes a row showing the quantity
    /// ordered, the quantity already received and an input for this receipt, with the input capped
    /// in the browser at what is still outstanding.
    /// </summary>
    private void RenderReceivingDialog(RenderTreeBuilder builder)
    {
        // Not null here, because BuildRenderTree calls this method only when _receivingPO is set.
        var po = _receivingPO!;

        builder.OpenElement(616, "div");
        builder.AddAttribute(617, "class", "dialog-overlay");
        builder.AddAttribute(618, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseReceivingDialog));
        builder.OpenElement(619, "div");
        builder.AddAttribute(620, "class", "dialog dialog-lg");
        builder.AddEventStopPropagationAttribute(621, "onclick", true);

        builder.OpenElement(622, "div");
        builder.AddAttribute(623, "class", "dialog-header");
        builder.OpenElement(624, "h2");
        builder.AddContent(625, "Receive Items: ");
        builder.AddContent(626, po.OrderNumber);
        builder.CloseElement();
        builder.AddMarkupContent(627, "\n");
        builder.OpenElement(628, "button");
        builder.AddAttribute(629, "class", "btn-close");
        builder.AddAttribute(630, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseReceivingDialog));
        builder.AddMarkupContent(631, "<span class=\"material-icons\">close</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(632, "\n");

        builder.OpenElement(633, "div");
        builder.AddAttribute(634, "class", "dialog-body");
        builder.OpenElement(635, "div");
        builder.AddAttribute(636, "class", "receiving-info");
        builder.OpenElement(637, "span");
        builder.AddContent(638, "Supplier: ");
        builder.OpenElement(639, "strong");
        builder.AddContent(640, po.SupplierName);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(641, "\n");

        builder.OpenElement(642, "table");
        builder.AddAttribute(643, "class", "po-items-table");
        builder.AddMarkupContent(644, "<thead><tr><th>Product</th>\n<th>Ordered</th>\n<th>Already Received</th>\n<th>Receive Now</th></tr></thead>\n");
        builder.OpenElement(645, "tbody");
        foreach (var item in _receivingItems)
        {
            // Outstanding quantity taken from the snapshot. With 10 ordered and 4 received it is
            // 6, which is used both as the input's max and in the "/ 6 remaining" hint.
            var remaining = item.QuantityOrdered - item.QuantityReceived;

            builder.OpenElement(646, "tr");
            builder.OpenElement(647, "td");
            builder.AddContent(648, item.ProductName);
            builder.CloseElement();
            builder.AddMarkupContent(649, "\n");
            builder.OpenElement(650, "td");
            builder.AddContent(651, item.QuantityOrdered);
            builder.CloseElement();
            builder.AddMarkupContent(652, "\n");
            builder.OpenElement(653, "td");
            builder.AddContent(654, item.QuantityReceived);
            builder.CloseElement();
            builder.AddMarkupContent(655, "\n");
            builder.OpenElement(656, "td");
            builder.OpenElement(657, "input");
            builder.AddAttribute(658, "type", "number");
            builder.AddAttribute(659, "min", "0");
            builder.AddAttribute(660, "max", remaining);
            builder.AddAttribute(661, "style", "width:80px");
            builder.AddAttribute(662, "value", BindConverter.FormatValue(item.ReceiveNow, CultureInfo.InvariantCulture));
            // Writes into the ReceivingItem row, not the order item; ConfirmReceiving moves the
            // amounts onto the order.
            builder.AddAttribute(663, "onchange", EventCallback.Factory.CreateBinder(this, value => item.ReceiveNow = value, item.ReceiveNow, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(664, "\n");
            builder.OpenElement(665, "span");
            builder.AddAttribute(666, "class", "remaining-hint");
            builder.AddContent(667, "/ ");
            builder.AddContent(668, remaining);
            builder.AddContent(669, " remaining");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(670, "\n");

        builder.OpenElement(671, "div");
        builder.AddAttribute(672, "class", "dialog-footer");
        builder.OpenElement(673, "button");
        builder.AddAttribute(674, "class", "btn-secondary");
        builder.AddAttribute(675, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseReceivingDialog));
        builder.AddContent(676, "Cancel");
        builder.CloseElement();
        builder.AddMarkupContent(677, "\n");
        builder.OpenElement(678, "button");
        builder.AddAttribute(679, "class", "btn-primary");
        builder.AddAttribute(680, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmReceiving));
        // Disabled until some row has a positive amount, so ConfirmReceiving is only reached when
        // there is something to apply.
        builder.AddAttribute(681, "disabled", _isSavingReceiving || !_receivingItems.Any(i => i.ReceiveNow > 0));
        if (_isSavingReceiving)
        {
            builder.AddMarkupContent(682, "<span class=\"spinner-sm\"></span>");
        }
        builder.AddMarkupContent(683, " Confirm Receipt\n");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the badge class from the status by lowercasing it and dropping underscores. For
    /// example, partially_received becomes "status-badge status-partiallyreceived", which matches
    /// the class names in PageStyles.
    /// </summary>
    private static string StatusBadgeClass(string status) => "status-badge status-" + status.ToLower().Replace("_", "");

    /// <summary>
    /// Loads both lists once when the component starts. _isLoading is already true, so the first
    /// render shows the loading block.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadDataAsync();
    }

    /// <summary>
    /// Switching tabs only changes the field. No data is reloaded, and any open dialog keeps its
    /// state.
    /// </summary>
    private void SetTabSuppliers() => _activeTab = "suppliers";
    private void SetTabOrders() => _activeTab = "orders";
    private void SetTabReceiving() => _activeTab = "receiving";

    /// <summary>
    /// Loads suppliers and purchase orders and replaces both lists. It is also called after each
    /// successful create or update, so the page shows what the server now holds.
    /// </summary>
    private async Task LoadDataAsync()
    {
        _isLoading = true;
        // Clearing first means an earlier error disappears on reload; a failure in this load
        // writes a new one below.
        _errorMessage = null;

        try
        {
            // Both requests are started before either one is awaited, so they run at the same
            // time.
            var suppliersTask = ApiClient.GetSuppliersAsync(false);
            var ordersTask = ApiClient.GetPurchaseOrdersAsync(null, null);
            
            // WhenAll rethrows if either request fails. Both assignments below come after it, so
            // in that case neither list is replaced and the page keeps what it had.
            await Task.WhenAll(suppliersTask, ordersTask);
            
            // Awaiting tasks that have already finished just returns their results without waiting
            // again.
            _suppliers = await suppliersTask;
            _purchaseOrders = await ordersTask;
        }
        catch (Exception ex)
        {
            _errorMessage = "Failed to load data: " + ex.Message;
        }
        finally
        {
            // Reset in finally, so a failed load still replaces the loading block with the tab
            // content and the banner.
            _isLoading = false;
        }
    }

    private void ShowAddSupplierDialog()
    {
        _editingSupplier = null;
        // New suppliers start active, so the Active Supplier checkbox begins ticked.
        _supplierForm = new Supplier { IsActive = true };
        _showSupplierDialog = true;
    }

    private void EditSupplier(Supplier supplier)
    {
        _editingSupplier = supplier;
        // Field-by-field copy, so edits in the dialog touch only _supplierForm. The loaded
        // supplier is replaced only when a successful save reloads the list.
        _supplierForm = new Supplier
        {
            Id = supplier.Id,
            Name = supplier.Name,
            Code = supplier.Code,
            ContactName = supplier.ContactName,
            Email = supplier.Email,
            Phone = supplier.Phone,
            Address = supplier.Address,
            City = supplier.City,
            PostalCode = supplier.PostalCode,
            PaymentTerms = supplier.PaymentTerms,
            LeadTimeDays = supplier.LeadTimeDays,
            IsActive = supplier.IsActive
        };
        _showSupplierDialog = true;
    }

    /// <summary>
    /// Closes the supplier dialog. _supplierForm is left as it is and is rebuilt by the next call
    /// to ShowAddSupplierDialog or EditSupplier.
    /// </summary>
    private void CloseDialog()
    {
        _showSupplierDialog = false;
        _editingSupplier = null;
    }

    /// <summary>
    /// Opens the create form with a fresh request and an empty item list, dropping anything typed
    /// into a form that was cancelled earlier.
    /// </summary>
    private void ShowCreatePODialog()
    {
        _showPODialog = true;
        _viewingPO = null;
        _poForm = new CreatePurchaseOrderRequest();
        _poItems = new List<PurchaseOrderItemRequest>();
    }

    private void CreatePOForSupplier(Supplier supplier)
    {
        _showPODialog = true;
        _viewingPO = null;
        // Presets the supplier select and the payment terms from the card; the user can still
        // change both.
        _poForm = new CreatePurchaseOrderRequest { SupplierId = supplier.Id, PaymentTerms = supplier.PaymentTerms };
        _poItems = new List<PurchaseOrderItemRequest>();
    }

    /// <summary>
    /// Leaves _poForm and _poItems as they are; both are replaced the next time the create form
    /// opens.
    /// </summary>
    private void ClosePODialog()
    {
        _showPODialog = false;
        _viewingPO = null;
    }

    private void AddPOItem()
    {
        // New rows start at quantity 1 and unit cost 0, so the line total shows 0.00 until a cost
        // is typed.
        _poItems.Add(new PurchaseOrderItemRequest { QuantityOrdered = 1, UnitCost = 0 });
    }

    private void RemovePOItem(PurchaseOrderItemRequest item)
    {
        // Removes the row object handed over by the clicked row's lambda.
        _poItems.Remove(item);
    }

    /// <summary>
    /// Sends the create request with the form's items. When the server returns the new order, it
    /// reloads both lists and closes the dialog. A null reply or an exception leaves the dialog
    /// open and sets the banner.
    /// </summary>
    private async Task SavePurchaseOrder()
    {
        // Same two conditions that disable the create button; if either fails the handler returns
        // without a message.
        if (string.IsNullOrEmpty(_poForm.SupplierId) || !_poItems.Any())
            return;

        _isSavingPO = true;

        try
        {
            // Items are attached only now, so the request carries exactly the rows shown in the
            // table at the moment of saving.
            _poForm.Items = _poItems;
            var result = await ApiClient.CreatePurchaseOrderAsync(_poForm);
            
            if (result != null)
            {
                // The reload comes before closing. LoadDataAsync catches its own errors, so the
                // dialog closes even if the reload fails, and that error stays in the banner.
                await LoadDataAsync();
                ClosePODialog();
            }
            else
            {
                // The banner is on the page behind the dialog, which stays open with everything
                // that was typed.
                _errorMessage = "Failed to create purchase order";
            }
        }
        catch (Exception ex)
        {
            _errorMessage = "Error creating PO: " + ex.Message;
        }
        finally
        {
            _isSavingPO = false;
        }
    }

    /// <summary>
    /// Creates or updates a supplier depending on _editingSupplier, then reloads both lists and
    /// closes the dialog. Name and Code must contain non-whitespace text; if they do not, the
    /// message goes to the banner and nothing is sent.
    /// </summary>
    private async Task SaveSupplier()
    {
        if (string.IsNullOrWhiteSpace(_supplierForm.Name) || string.IsNullOrWhiteSpace(_supplierForm.Code))
        {
            _errorMessage = "Supplier name and code are required";
            return;
        }

        _isSaving = true;
        _errorMessage = null;

        try
        {
            Supplier? result;
            // _editingSupplier is used only for its Id; all field values come from _supplierForm.
            if (_editingSupplier == null)
            {
                result = await ApiClient.CreateSupplierAsync(_supplierForm);
            }
            else
            {
                result = await ApiClient.UpdateSupplierAsync(_editingSupplier.Id, _supplierForm);
            }

            if (result != null)
            {
                // The list is reloaded, not patched locally, so the card shows whatever the server
                // stored, including any values it changed.
                await LoadDataAsync();
                CloseDialog();
            }
            else
            {
                // On a null reply the dialog stays open with the typed values, so the user can try
                // again.
                _errorMessage = "Failed to save supplier. Please try again.";
            }
        }
        catch (Exception ex)
        {
            _errorMessage = $"Error saving supplier: {ex.Message}";
        }
        finally
        {
            _isSaving = false;
        }
    }

    /// <summary>
    /// Flips a supplier's active flag on the server and copies the returned flag onto the loaded
    /// supplier, without a reload. A null reply changes nothing and shows no message.
    /// </summary>
    private async Task ToggleSupplierActive(Supplier supplier)
    {
        try
        {
            var result = await ApiClient.ToggleSupplierActiveAsync(supplier.Id);
            if (result != null)
            {
                // The server's value is used instead of negating the flag locally, so the card
                // matches the server even if the two disagreed before.
                supplier.IsActive = result.IsActive;
                StateHasChanged();
            }
        }
        catch (Exception ex)
        {
            _errorMessage = $"Error updating supplier: {ex.Message}";
        }
    }

    /// <summary>
    /// Shows the order as held in _purchaseOrders. Nothing is fetched, so the view reflects the
    /// last load plus any status or quantity changes made since.
    /// </summary>
    private void ViewPO(PurchaseOrder po)
    {
        _viewingPO = po;
        _showPODialog = true;
    }

    /// <summary>
    /// Status is taken from the server's reply, not from newStatus. A null reply changes nothing
    /// and shows no message. Exceptions go to the banner and are not rethrown. The order's items go
    /// with the status, so the server keeps the quantities that ConfirmReceiving has raised. The
    /// answer says whether the server took the change.
    /// </summary>
    private async Task<bool> UpdatePOStatus(PurchaseOrder po, string newStatus)
    {
        try
        {
            var result = await ApiClient.UpdatePurchaseOrderStatusAsync(po.Id, newStatus, po.Items);
            if (result != null)
            {
                // Writing into the shared order object updates the table row, the stat cards and
                // the receiving list on the next render.
                po.Status = result.Status;
                StateHasChanged();
                return true;
            }
        }
        catch (Exception ex)
        {
            _errorMessage = $"Error updating PO status: {ex.Message}";
        }
        return false;
    }

    /// <summary>
    /// These are the manual steps of the workflow: draft to pending to approved to ordered. The
    /// received and partially_received statuses are asked for only by ConfirmReceiving, and the
    /// server decides between them from the received quantities sent with them.
    /// </summary>
    private Task SubmitPOForApproval(PurchaseOrder po) => UpdatePOStatus(po, "pending");
    /// <summary>
    /// Marking an order as ordered moves it onto the receiving tab, because GetReceivingOrders
    /// selects ordered orders.
    /// </summary>
    private Task ApprovePO(PurchaseOrder po) => UpdatePOStatus(po, "approved");
    private Task MarkPOAsOrdered(PurchaseOrder po) => UpdatePOStatus(po, "ordered");

    /// <summary>
    /// Orders that can still take deliveries, meaning ordered or partially_received. The list holds
    /// the same objects as _purchaseOrders, not copies.
    /// </summary>
    private List<PurchaseOrder> GetReceivingOrders()
    {
        return _purchaseOrders.Where(p => p.Status == "ordered" || p.Status == "partially_received").ToList();
    }

    /// <summary>
    /// Copies each item's quantities into a row with ReceiveNow at 0. The order itself is kept by
    /// reference, so ConfirmReceiving changes the loaded object.
    /// </summary>
    private void StartReceiving(PurchaseOrder po)
    {
        _receivingPO = po;
        _receivingItems = po.Items.Select(i => new ReceivingItem
        {
            ItemId = i.Id,
            ProductName = i.ProductName,
            QuantityOrdered = i.QuantityOrdered,
            QuantityReceived = i.QuantityReceived,
            ReceiveNow = 0
        }).ToList();
        _showReceivingDialog = true;
    }

    private void CloseReceivingDialog()
    {
        _showReceivingDialog = false;
        _receivingPO = null;
        // Empties the list that held the rows; StartReceiving builds a new list the next time the
        // dialog opens.
        _receivingItems.Clear();
    }

    /// <summary>
    /// Adds the typed amounts to the order's items, then asks the server for received or
    /// partially_received depending on the new totals. For an order with item A at 4 of 10 and item
    /// B at 5 of 5, receiving 6 of A completes every item and requests received, while receiving 3
    /// gives A 7 of 10 and requests partially_received.
    /// </summary>
    private async Task ConfirmReceiving()
    {
        // Without an order there is nothing to apply, so the handler returns before touching the
        // saving flag.
        if (_receivingPO == null) return;

        _isSavingReceiving = true;

        try
        {
            // Update received quantities in the PO
            foreach (var item in _receivingItems.Where(i => i.ReceiveNow > 0))
            {
                // Rows are matched to order items by Id; a row whose item is not found on the
                // order is skipped.
                var poItem = _receivingPO.Items.FirstOrDefault(i => i.Id == item.ItemId);
                if (poItem != null)
                {
                    // Added to the order item's own count, which UpdatePOStatus then sends
                    // together with the status.
                    poItem.QuantityReceived += item.ReceiveNow;
                }
            }

            // Check if fully received
            var allReceived = _receivingPO.Items.All(i => i.QuantityReceived >= i.QuantityOrdered);
            // Any item holding received stock counts here, including stock from earlier receipts.
            var anyReceived = _receivingPO.Items.Any(i => i.QuantityReceived > 0);

            // Starts true, so when neither status applies no request is sent and the dialog just
            // closes.
            var saved = true;
            if (allReceived)
            {
                saved = await UpdatePOStatus(_receivingPO, "received");
            }
            else if (anyReceived)
            {
                saved = await UpdatePOStatus(_receivingPO, "partially_received");
            }

            // When the server kept nothing, the quantities go back to what it holds and the
            // dialog stays open with the typed quantities. UpdatePOStatus catches its own
            // exceptions, so the catch below only sees failures from the loops and the All/Any
            // checks.
            if (!saved)
            {
                foreach (var item in _receivingItems.Where(i => i.ReceiveNow > 0))
                {
                    var poItem = _receivingPO.Items.FirstOrDefault(i => i.Id == item.ItemId);
                    if (poItem != null)
                    {
                        poItem.QuantityReceived -= item.ReceiveNow;
                    }
                }
                _errorMessage = "Failed to record receipt";
                return;
            }

            // Reached only when the server kept the change: the order keeps its new quantities and
            // the server's status, and the receiving tab re-evaluates on the next render.
            CloseReceivingDialog();
        }
        catch (Exception ex)
        {
            _errorMessage = "Error recording receipt: " + ex.Message;
        }
        finally
        {
            // Reset in finally, so the confirm button is enabled again on every path, including
            // the early return after an unsaved receipt.
            _isSavingReceiving = false;
        }
    }

    /// <summary>
    /// Display text for a status. Unknown values are shown unchanged, and null stays null, which
    /// AddContent renders as nothing.
    /// </summary>
    private string? FormatStatus(string? status) => status switch
    {
        "draft" => "Draft",
        "pending" => "Pending",
        "approved" => "Approved",
        "ordered" => "Ordered",
        "partially_received" => "Partial",
        "received" => "Received",
        "cancelled" => "Cancelled",
        _ => status
    };

    /// <summary>
    /// Style block added at the end of every render. The status-* rules must match the output of
    /// StatusBadgeClass, and status-active and status-inactive match the badges on the supplier
    /// cards.
    /// </summary>
    private const string PageStyles = """
        <style>
            .admin-page { padding: 2rem; max-width: 1400px; margin: 0 auto; }
            .page-header { display: flex; justify-content: space-between; align-items: flex-start; margin-bottom: 1.5rem; }
            .page-header h1 { margin: 0 0 0.5rem 0; font-size: 1.75rem; }
            .subtitle { color: var(--ss-text-secondary); margin: 0; }
            .header-actions { display: flex; gap: 0.75rem; }
            .btn-primary { display: inline-flex; align-items: center; gap: 0.5rem; padding: 0.75rem 1.25rem; background: var(--ss-accent-500); color: white; border: none; border-radius: 6px; cursor: pointer; font-weight: 500; }
            .btn-primary:disabled { opacity: 0.6; cursor: not-allowed; }

            .error-banner { display: flex; align-items: center; gap: 0.75rem; padding: 1rem; margin-bottom: 1rem; background: rgba(239, 68, 68, 0.1); border: 1px solid rgba(239, 68, 68, 0.3); border-radius: 8px; color: #ef4444; }
            .error-banner button { margin-left: auto; background: transparent; border: none; color: inherit; cursor: pointer; }

            /* Tabs */
            .tab-bar { display: flex; gap: 0.5rem; margin-bottom: 1.5rem; padding: 0.25rem; background: var(--ss-bg-surface); border: 1px solid var(--ss-border-default); border-radius: 8px; }
            .tab { display: flex; align-items: center; gap: 0.5rem; padding: 0.75rem 1.25rem; background: transparent; border: none; border-radius: 6px; color: var(--ss-text-secondary); cursor: pointer; font-weight: 500; transition: all 0.2s; }
            .tab:hover { color: var(--ss-text-primary); }
            .tab.active { background: var(--ss-accent-500); color: white; }
            .tab .material-icons { font-size: 1.125rem; }

            /* Suppliers Grid */
            .suppliers-grid { display: grid; grid-template-columns: repeat(auto-fill, minmax(320px, 1fr)); gap: 1.5rem; }
            .supplier-card { background: var(--ss-bg-surface); border: 1px solid var(--ss-border-default); border-radius: 12px; padding: 1.5rem; }
            .supplier-header { display: flex; align-items: center; gap: 1rem; margin-bottom: 1rem; }
            .supplier-avatar { display: flex; align-items: center; justify-content: center; width: 48px; height: 48px; background: var(--ss-accent-500); color: white; border-radius: 12px; font-size: 1.25rem; font-weight: 600; }
            .supplier-info { flex: 1; }
            .supplier-info strong { display: block; font-size: 1rem; }
            .supplier-code { font-size: 0.75rem; color: var(--ss-text-secondary); background: var(--ss-bg-base); padding: 0.125rem 0.5rem; border-radius: 4px; }
            .status-badge { padding: 0.25rem 0.5rem; border-radius: 4px; font-size: 0.75rem; font-weight: 500; }
            .status-active { background: rgba(16, 185, 129, 0.2); color: #10B981; }
            .status-inactive { background: var(--ss-bg-base); color: var(--ss-text-secondary); }
            .supplier-details { margin-bottom: 1rem; padding-bottom: 1rem; border-bottom: 1px solid var(--ss-border-default); }
            .detail-row { display: flex; align-items: center; gap: 0.5rem; padding: 0.375rem 0; font-size: 0.875rem; color: var(--ss-text-secondary); }
            .detail-row .material-icons { font-size: 1rem; color: var(--ss-text-secondary); }
            .supplier-actions { display: flex; gap: 0.5rem; }
            .btn-icon { display: flex; align-items: center; justify-content: center; width: 36px; height: 36px; background: transparent; border: 1px solid var(--ss-border-default); border-radius: 6px; color: var(--ss-text-secondary); cursor: pointer; }
            .btn-icon:hover { border-color: var(--ss-accent-500); color: var(--ss-accent-500); }
            .btn-secondary-sm { display: flex; align-items: center; gap: 0.5rem; flex: 1; justify-content: center; padding: 0.5rem 1rem; background: transparent; border: 1px solid var(--ss-border-default); border-radius: 6px; color: var(--ss-text-primary); cursor: pointer; font-size: 0.875rem; }
            .btn-secondary-sm:hover { border-color: var(--ss-accent-500); }
            .btn-secondary-sm .material-icons { font-size: 1rem; }

            /* Stats Row */
            .stats-row { display: grid; grid-template-columns: repeat(4, 1fr); gap: 1rem; margin-bottom: 1.5rem; }
            .stat-card { display: flex; align-items: center; gap: 1rem; padding: 1rem 1.25rem; background: var(--ss-bg-surface); border: 1px solid var(--ss-border-default); border-radius: 8px; }
            .stat-icon { display: flex; align-items: center; justify-content: center; width: 40px; height: 40px; border-radius: 8px; }
            .stat-icon.pending { background: rgba(245, 158, 11, 0.2); color: #F59E0B; }
            .stat-icon.processing { background: rgba(59, 130, 246, 0.2); color: #3B82F6; }
            .stat-icon.shipping { background: rgba(139, 92, 246, 0.2); color: #8B5CF6; }
            .stat-icon.received { background: rgba(16, 185, 129, 0.2); color: #10B981; }
            .stat-content { display: flex; flex-direction: column; }
            .stat-content .stat-value { font-size: 1.5rem; font-weight: 600; line-height: 1; }
            .stat-content .stat-label { font-size: 0.75rem; color: var(--ss-text-secondary); }

            /* Orders Table */
            .orders-table { background: var(--ss-bg-surface); border: 1px solid var(--ss-border-default); border-radius: 12px; overflow: hidden; }
            .orders-table table { width: 100%; border-collapse: collapse; }
            .orders-table th, .orders-table td { padding: 1rem; text-align: left; border-bottom: 1px solid var(--ss-border-default); }
            .orders-table th { background: var(--ss-bg-base); font-weight: 600; font-size: 0.875rem; color: var(--ss-text-secondary); }
            .orders-table tbody tr:last-child td { border-bottom: none; }
            .status-draft { background: var(--ss-bg-base); color: var(--ss-text-secondary); }
            .status-pending { background: rgba(245, 158, 11, 0.2); color: #F59E0B; }
            .status-approved { background: rgba(59, 130, 246, 0.2); color: #3B82F6; }
            .status-ordered { background: rgba(139, 92, 246, 0.2); color: #8B5CF6; }
            .status-received { background: rgba(16, 185, 129, 0.2); color: #10B981; }
            .status-partiallyreceived { background: rgba(245, 158, 11, 0.2); color: #F59E0B; }
            .actions-cell { display: flex; gap: 0.5rem; }
            .btn-icon.btn-success:hover { border-color: #10B981; color: #10B981; }

            /* Receiving */
            .receiving-list { display: grid; gap: 1rem; }
            .receiving-card { background: var(--ss-bg-surface); border: 1px solid var(--ss-border-default); border-radius: 12px; padding: 1.5rem; }
            .receiving-header { display: flex; justify-content: space-between; align-items: center; margin-bottom: 1rem; }
            .receiving-header strong { font-size: 1rem; }
            .supplier-name { margin-left: 0.5rem; color: var(--ss-text-secondary); font-size: 0.875rem; }
            .receiving-items { margin-bottom: 1rem; padding: 1rem; background: var(--ss-bg-base); border-radius: 8px; }
            .receiving-item { display: flex; justify-content: space-between; padding: 0.5rem 0; border-bottom: 1px solid var(--ss-border-default); font-size: 0.875rem; }
            .receiving-item:last-child { border-bottom: none; }
            .receiving-item.more { color: var(--ss-text-secondary); font-style: italic; justify-content: center; }
            .item-qty { font-weight: 500; }
            .receiving-actions { display: flex; justify-content: flex-end; }

            .empty-state { display: flex; flex-direction: column; align-items: center; justify-content: center; gap: 1rem; padding: 4rem; color: var(--ss-text-secondary); text-align: center; background: var(--ss-bg-surface); border: 1px solid var(--ss-border-default); border-radius: 12px; }
            .empty-state .material-icons { font-size: 3rem; opacity: 0.5; }

            /* Dialog */
            .dialog-overlay { position: fixed; inset: 0; background: rgba(0,0,0,0.5); display: flex; align-items: center; justify-content: center; z-index: 1000; }
            .dialog { background: var(--ss-bg-surface); border-radius: 12px; width: 90%; max-width: 550px; max-height: 90vh; overflow-y: auto; }
            .dialog-header { display: flex; justify-content: space-between; align-items: center; padding: 1.5rem; border-bottom: 1px solid var(--ss-border-default); }
            .dialog-header h2 { margin: 0; font-size: 1.25rem; }
            .btn-close { background: transparent; border: none; color: var(--ss-text-secondary); cursor: pointer; }
            .dialog-body { padding: 1.5rem; }
            .form-group { margin-bottom: 1rem; }
            .form-group label { display: block; margin-bottom: 0.5rem; font-weight: 500; font-size: 0.875rem; }
            .form-group input, .form-group select, .form-group textarea { width: 100%; padding: 0.625rem 0.75rem; background: var(--ss-bg-base); border: 1px solid var(--ss-border-default); border-radius: 6px; color: var(--ss-text-primary); }
            .form-row { display: grid; grid-template-columns: 1fr 1fr; gap: 1rem; }
            .checkbox-label { display: flex; align-items: center; gap: 0.5rem; cursor: pointer; }
            .checkbox-label input { width: auto; }
            .dialog-footer { display: flex; justify-content: flex-end; gap: 1rem; padding: 1.5rem; border-top: 1px solid var(--ss-border-default); }
            .btn-secondary { padding: 0.625rem 1.25rem; background: transparent; border: 1px solid var(--ss-border-default); border-radius: 6px; color: var(--ss-text-primary); cursor: pointer; }

            .loading-state { text-align: center; padding: 4rem; }
            .spinner { width: 40px; height: 40px; border: 3px solid var(--ss-border-default); border-top-color: var(--ss-accent-500); border-radius: 50%; animation: spin 1s linear infinite; margin: 0 auto 1rem; }
            .spinner-sm { width: 16px; height: 16px; border: 2px solid rgba(255,255,255,0.3); border-top-color: white; border-radius: 50%; animation: spin 1s linear infinite; display: inline-block; }
            @keyframes spin { to { transform: rotate(360deg); } }

            /* PO Dialog styles */
            .dialog-lg { max-width: 800px; }
            .po-view-header { display: flex; justify-content: space-between; align-items: flex-start; padding-bottom: 1rem; border-bottom: 1px solid var(--ss-border-default); margin-bottom: 1rem; }
            .po-view-meta { display: flex; flex-direction: column; gap: 0.25rem; text-align: right; font-size: 0.875rem; color: var(--ss-text-secondary); }
            .po-items-list h4 { margin: 0 0 0.75rem 0; font-size: 1rem; }
            .po-items-table { width: 100%; border-collapse: collapse; font-size: 0.875rem; }
            .po-items-table th, .po-items-table td { padding: 0.75rem; text-align: left; border-bottom: 1px solid var(--ss-border-default); }
            .po-items-table th { background: var(--ss-bg-base); font-weight: 600; }
            .po-items-table input { width: 100%; padding: 0.5rem; background: var(--ss-bg-base); border: 1px solid var(--ss-border-default); border-radius: 4px; color: var(--ss-text-primary); }
            .po-summary { margin-top: 1rem; padding-top: 1rem; border-top: 1px solid var(--ss-border-default); }
            .summary-row { display: flex; justify-content: space-between; padding: 0.25rem 0; }
            .summary-row.total { font-weight: 700; font-size: 1.1rem; padding-top: 0.5rem; border-top: 1px solid var(--ss-border-default); margin-top: 0.5rem; }
            .po-items-section { margin-top: 1rem; }
            .section-header { display: flex; justify-content: space-between; align-items: center; margin-bottom: 0.75rem; }
            .section-header h4 { margin: 0; }
            .po-total { display: flex; justify-content: flex-end; gap: 0.5rem; align-items: center; padding: 1rem 0.75rem; background: var(--ss-bg-base); border-radius: 6px; margin-top: 0.5rem; }
            .empty-items { text-align: center; padding: 2rem; color: var(--ss-text-secondary); background: var(--ss-bg-base); border-radius: 8px; }
            .btn-icon.btn-danger { color: var(--ss-error); }
            .btn-icon.btn-success { color: var(--ss-success); }

            /* Receiving dialog */
            .receiving-info { margin-bottom: 1rem; font-size: 0.875rem; }
            .remaining-hint { color: var(--ss-text-secondary); font-size: 0.75rem; margin-left: 0.5rem; }
        </style>
        """;
}
