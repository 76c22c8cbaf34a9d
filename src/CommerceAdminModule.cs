/*
 * Declares an application module that adds commerce administration pages to the host's navigation
 * and widgets to its home dashboard. The host supplies a ModuleContext to InitializeAsync, which
 * fills the EndPoints and Widgets lists with fixed entries and logs how many were added. Each page
 * entry carries a route, an icon, the roles allowed to open it, a sort number and a menu group.
 * Hidden detail and edit pages share a route prefix with their list page. The search and test
 * providers are always null, and DisposeAsync does no work.
 */
using Microsoft.Extensions.Logging;
using MelnoLia.AMS.Interfaces;
using MelnoLia.AMS.Models;

namespace MelnoLia.Commerce.Admin;

/// <summary>
/// Commerce Admin Module - E-commerce administration
/// </summary>
public class CommerceAdminModule : IAppModule
{
    /// <summary>Module unique identifier (Name).</summary>
    public string Name { get; set; } = "Commerce Admin";
    
    /// <summary>Module version.</summary>
    public Version Version => new(1, 0, 0);
    
    /// <summary>Module description.</summary>
    public string Description => "E-commerce administration module for managing products, orders, customers, and inventory";
    
    /// <summary>Whether the module is enabled.</summary>
    public bool Enabled { get; set; } = true;
    
    /// <summary>Material icon for the module.</summary>
    public string Icon { get; set; } = "shopping_cart";
    
    /// <summary>Module dependencies.</summary>
    public List<string> Dependencies { get; } = [];
    
    /// <summary>Module endpoints (routes/menu entries).</summary>
    public List<ModuleEndPoint> EndPoints { get; } = [];
    
    /// <summary>Module widgets (dashboard components).</summary>
    public List<ModuleWidget> Widgets { get; } = [];
    
    /// <summary>Search provider for the module (optional).</summary>
    public IModuleSearchProvider? SearchProvider => null;
    
    /// <summary>Test provider for the module (optional).</summary>
    public IModuleTest? Tests => null;
    
    /// <summary>Initialize the module with context.</summary>
    public Task InitializeAsync(ModuleContext context)
    {
        // Both context and its LoggerFactory are used without a null check, so the host must set
        // them before calling; the logger's category is this class.
        var logger = context.LoggerFactory.CreateLogger<CommerceAdminModule>();
        // Version is an expression-bodied property, so each read builds a new 1.0.0 instance; the
        // value fills the structured {Version} placeholder rather than being joined into the text.
        logger.LogInformation("Initializing Commerce Admin Module v{Version}", Version);
        
        // Define endpoints
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Dashboard",
            Path = "/commerce/admin/dashboard",
            Icon = "dashboard",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 100,
            VisibleInMenu = true,
            ModuleName = "Commerce"
        });
        
        // Order follows a block scheme: each menu group takes a hundred block (Commerce 100, Sales
        // 300, Marketing 400, Engagement 500, Procurement 600, Configuration 700), visible pages
        // sit at steps of ten, and a hidden detail page takes the next number after its list page,
        // as 201 and 202 follow 200 here. Roles is a single comma-separated string, written the
        // same way in every entry.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Products",
            Path = "/commerce/admin/products",
            Icon = "inventory_2",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 200,
            VisibleInMenu = true,
            ModuleName = "Commerce"
        });
        
        // The {id} segment is a route parameter. VisibleInMenu false with no ModuleName means the
        // page is reached by path, for example from the product list, and is not listed in the
        // menu.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Product Edit",
            Path = "/commerce/admin/products/{id}",
            Icon = "edit",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 201,
            VisibleInMenu = false
        });
        
        // This route shares the products prefix with the {id} route above and uses the literal
        // segment "create"; its Order 202 places it after the edit page.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Create Product",
            Path = "/commerce/admin/products/create",
            Icon = "add",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 202,
            VisibleInMenu = false
        });
        
        // Categories opens the 210 slot, still inside the Commerce group.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Categories",
            Path = "/commerce/admin/categories",
            Icon = "category",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 210,
            VisibleInMenu = true,
            ModuleName = "Commerce"
        });
        
        // This is the hidden edit page for categories; 211 keeps it directly after its list page.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Category Edit",
            Path = "/commerce/admin/categories/{id}",
            Icon = "edit",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 211,
            VisibleInMenu = false
        });
        
        // Inventory at 220 is the last visible Commerce entry. Dashboard, Products, Categories and
        // Inventory are the four pages shown under that group.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Inventory",
            Path = "/commerce/admin/inventory",
            Icon = "warehouse",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 220,
            VisibleInMenu = true,
            ModuleName = "Commerce"
        });
        
        // From here ModuleName changes to Sales as Order moves to the 300 block; group name and
        // hundred block change together throughout this list.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Orders",
            Path = "/commerce/admin/orders",
            Icon = "receipt_long",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 300,
            VisibleInMenu = true,
            ModuleName = "Sales"
        });
        
        // Order Details is hidden and opened by id; 301 follows the Orders list.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Order Details",
            Path = "/commerce/admin/orders/{id}",
            Icon = "receipt",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 301,
            VisibleInMenu = false
        });
        
        // Bank Reconciliation sits in the Sales group at 310, between orders and customers.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Bank Reconciliation",
            Path = "/commerce/admin/reconciliation",
            Icon = "account_balance",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 310,
            VisibleInMenu = true,
            ModuleName = "Sales"
        });
        
        // Customers is at 320; its hidden detail page follows at 321.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Customers",
            Path = "/commerce/admin/customers",
            Icon = "people",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 320,
            VisibleInMenu = true,
            ModuleName = "Sales"
        });
        
        // This is the customer detail page, reached by id rather than from the menu.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Customer Details",
            Path = "/commerce/admin/customers/{id}",
            Icon = "person",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 321,
            VisibleInMenu = false
        });
        
        // Analytics at 330 is the last Sales entry.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Analytics",
            Path = "/commerce/admin/analytics",
            Icon = "analytics",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 330,
            VisibleInMenu = true,
            ModuleName = "Sales"
        });
        
        // Discounts starts the Marketing group at 400.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Discounts",
            Path = "/commerce/admin/discounts",
            Icon = "local_offer",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 400,
            VisibleInMenu = true,
            ModuleName = "Marketing"
        });
        
        // Discount Edit is hidden and takes 401 after its list page.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Discount Edit",
            Path = "/commerce/admin/discounts/{id}",
            Icon = "edit",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 401,
            VisibleInMenu = false
        });
        
        // Reviews is listed under Marketing at 410.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Reviews",
            Path = "/commerce/admin/reviews",
            Icon = "rate_review",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 410,
            VisibleInMenu = true,
            ModuleName = "Marketing"
        });
        
        // Gift Cards uses a hyphenated path segment; its Order is 420.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Gift Cards",
            Path = "/commerce/admin/gift-cards",
            Icon = "card_giftcard",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 420,
            VisibleInMenu = true,
            ModuleName = "Marketing"
        });
        
        // Email Campaigns jumps to 450, so 430 and 440 are unused in this list.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Email Campaigns",
            Path = "/commerce/admin/email-campaigns",
            Icon = "email",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 450,
            VisibleInMenu = true,
            ModuleName = "Marketing"
        });
        
        // Unlike the other edit routes, this one puts a literal "edit" segment before {id}, so it
        // is /email-campaigns/edit/{id} and not /email-campaigns/{id}.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Email Campaign Edit",
            Path = "/commerce/admin/email-campaigns/edit/{id}",
            Icon = "edit",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 451,
            VisibleInMenu = false
        });
        
        // Loyalty Program starts the Engagement group at 500.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Loyalty Program",
            Path = "/commerce/admin/loyalty",
            Icon = "military_tech",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 500,
            VisibleInMenu = true,
            ModuleName = "Engagement"
        });
        
        // Referrals is at 510 in Engagement.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Referrals",
            Path = "/commerce/admin/referrals",
            Icon = "share",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 510,
            VisibleInMenu = true,
            ModuleName = "Engagement"
        });
        
        // Wishlists at 520 closes the Engagement group.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Wishlists",
            Path = "/commerce/admin/wishlists",
            Icon = "favorite",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 520,
            VisibleInMenu = true,
            ModuleName = "Engagement"
        });

        // The menu text says Suppliers while the path segment and ModuleName say procurement. It
        // is the only entry in the Procurement group, at 600.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Suppliers",
            Path = "/commerce/admin/procurement",
            Icon = "business",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 600,
            VisibleInMenu = true,
            ModuleName = "Procurement"
        });

        // Configuration menu items
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Payments",
            Path = "/commerce/admin/payment-settings",
            Icon = "credit_card",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 700,
            VisibleInMenu = true,
            ModuleName = "Configuration"
        });
        
        // This is the only hidden entry that still sets ModuleName. Its path /payments is separate
        // from the visible /payment-settings page at 700, and 701 keeps it next to that page.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Payment Methods (Legacy)",
            Path = "/commerce/admin/payments",
            Icon = "payment",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 701,
            VisibleInMenu = false,
            ModuleName = "Configuration"
        });
        
        // Tax Rates is at 710 in Configuration.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Tax Rates",
            Path = "/commerce/admin/taxes",
            Icon = "percent",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 710,
            VisibleInMenu = true,
            ModuleName = "Configuration"
        });
        
        // Shipping is at 720; its hidden edit page follows at 721.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Shipping",
            Path = "/commerce/admin/shipping",
            Icon = "local_shipping",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 720,
            VisibleInMenu = true,
            ModuleName = "Configuration"
        });
        
        // Shipping Method Edit is opened by id and is not shown in the menu.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Shipping Method Edit",
            Path = "/commerce/admin/shipping/{id}",
            Icon = "edit",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 721,
            VisibleInMenu = false
        });
        
        // Store Settings at 730 is followed by the API Connection page. That page alone uses the
        // /admin/commerce prefix and leaves CommerceAdmin out of its roles, so only Admin and
        // SuperAdmin are listed for it.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Store Settings",
            Path = "/commerce/admin/settings",
            Icon = "settings",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin,CommerceAdmin",
            Order = 730,
            VisibleInMenu = true,
            ModuleName = "Configuration"
        });
        
        // Commerce Setup page
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "API Connection",
            Path = "/admin/commerce/setup",
            Icon = "cloud_sync",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,SuperAdmin",
            Order = 740,
            VisibleInMenu = true,
            ModuleName = "Configuration"
        });
        
        // Widgets for Home page dashboard
        Widgets.Add(new ModuleWidget
        {
            Title = "Sales Overview",
            Description = "Revenue and order summary for today, this week, and this month",
            ComponentType = typeof(Components.SalesOverviewWidget),
            Category = "Commerce",
            Icon = "payments",
            RequiredRoles = "Admin,SuperAdmin,CommerceAdmin"
        });
        
        // This widget has the same Title as the Orders page entry, but widgets and endpoints are
        // kept in separate lists.
        Widgets.Add(new ModuleWidget
        {
            Title = "Orders",
            Description = "Pending orders and recent order activity",
            ComponentType = typeof(Components.OrdersWidget),
            Category = "Commerce",
            Icon = "receipt_long",
            RequiredRoles = "Admin,SuperAdmin,CommerceAdmin"
        });
        
        // Inventory Alerts shares the Commerce category and role list with the other widgets.
        Widgets.Add(new ModuleWidget
        {
            Title = "Inventory Alerts",
            Description = "Low stock and out of stock product warnings",
            ComponentType = typeof(Components.InventoryAlertsWidget),
            Category = "Commerce",
            Icon = "inventory",
            RequiredRoles = "Admin,SuperAdmin,CommerceAdmin"
        });
        
        // Top Products is the fourth widget. All four use Category "Commerce" and the same
        // RequiredRoles string as the commerce pages.
        Widgets.Add(new ModuleWidget
        {
            Title = "Top Products",
            Description = "Best-selling products by units sold and revenue",
            ComponentType = typeof(Components.TopProductsWidget),
            Category = "Commerce",
            Icon = "trending_up",
            RequiredRoles = "Admin,SuperAdmin,CommerceAdmin"
        });
        
        // The counts are read after all adds. On a first call the lists start empty, so this logs
        // 30 endpoints and 4 widgets. Each call appends and nothing clears the lists, so a second
        // call would hold 60 and 8.
        logger.LogInformation("Commerce Admin Module initialized with {Count} endpoints and {WidgetCount} widgets", EndPoints.Count, Widgets.Count);
        // All work is synchronous, so the method returns an already completed task instead of
        // being marked async.
        return Task.CompletedTask;
    }

    /// <summary>Cleanup when module is disposed.</summary>
    public Task DisposeAsync()
    {
        // Nothing is released here; the EndPoints and Widgets lists keep their entries after this
        // call.
        return Task.CompletedTask;
    }
}
