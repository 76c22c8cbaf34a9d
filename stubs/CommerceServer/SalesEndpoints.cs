// Stand-in for the Commerce Server: orders, customers and wishlists.
using MelnoLia.Commerce.Admin.Models;

namespace CommerceServer;

public partial class Store
{
    public List<StoredWishlist> Wishlists { get; set; } = new();
}

/// <summary>A wishlist as the server keeps it: the module's model plus its owner.</summary>
public class StoredWishlist : Wishlist
{
    public Guid CustomerId { get; set; }
}

public record OrderStatusUpdate(string? Status, string? TrackingNumber);

public static class SalesEndpoints
{
    private static readonly string[] OrderStatuses = ["pending", "processing", "shipped", "delivered", "cancelled"];

    // GET /api/orders (the list, with its status filter) is served by DashboardEndpoints.
    public static void MapSalesEndpoints(this WebApplication app)
    {
        app.MapGet("/api/orders/{id:guid}", (Store store, Guid id) =>
        {
            lock (store.Sync)
            {
                var order = store.Orders.FirstOrDefault(o => o.Id == id);
                return order == null ? Results.NotFound() : Results.Ok(order);
            }
        });

        app.MapPost("/api/orders", (Store store, Order order) =>
        {
            if (string.IsNullOrWhiteSpace(order.CustomerEmail))
                return Results.BadRequest(new { error = "Customer email is required" });
            if (order.Items.Count == 0 || order.Items.Any(i => string.IsNullOrWhiteSpace(i.ProductName) || i.Quantity <= 0))
                return Results.BadRequest(new { error = "Every order item needs a product name and a quantity above zero" });
            lock (store.Sync)
            {
                foreach (var item in order.Items)
                    item.TotalPrice = item.Quantity * item.UnitPrice;
                order.Subtotal = order.Items.Sum(i => i.TotalPrice);
                order.Total = order.Subtotal + order.ShippingCost + order.Tax - order.DiscountAmount;
                order.Id = Guid.NewGuid();
                do
                    order.OrderNumber = $"{store.Settings.OrderPrefix}-{store.Settings.NextOrderNumber++}";
                while (store.Orders.Any(o => o.OrderNumber == order.OrderNumber));
                order.CreatedAt = DateTime.UtcNow;
                if (string.IsNullOrEmpty(order.Status))
                    order.Status = "pending";
                if (string.IsNullOrEmpty(order.PaymentStatus))
                    order.PaymentStatus = "pending";
                var customer = store.Customers.FirstOrDefault(c => string.Equals(c.Email, order.CustomerEmail.Trim(), StringComparison.OrdinalIgnoreCase));
                order.CustomerId = customer?.Id;
                if (string.IsNullOrWhiteSpace(order.CustomerName))
                    order.CustomerName = customer?.FullName;
                store.Orders.Add(order);
                return Results.Created($"/api/orders/{order.Id}", order);
            }
        });

        app.MapPut("/api/orders/{id:guid}/status", (Store store, Guid id, OrderStatusUpdate update) =>
        {
            if (!OrderStatuses.Contains(update.Status))
                return Results.BadRequest(new { error = $"Unknown order status '{update.Status}'" });
            lock (store.Sync)
            {
                var order = store.Orders.FirstOrDefault(o => o.Id == id);
                if (order == null)
                    return Results.NotFound();
                order.Status = update.Status!;
                if (update.TrackingNumber != null)
                    order.TrackingNumber = update.TrackingNumber;
                return Results.Ok(order);
            }
        });

        app.MapGet("/api/customers", (Store store) =>
        {
            lock (store.Sync)
            {
                return Results.Ok(store.Customers.OrderBy(c => c.LastName).ThenBy(c => c.FirstName)
                    .Select(c => WithFigures(store, c)).ToList());
            }
        });

        app.MapGet("/api/customers/{id:guid}", (Store store, Guid id) =>
        {
            lock (store.Sync)
            {
                var customer = store.Customers.FirstOrDefault(c => c.Id == id);
                return customer == null ? Results.NotFound() : Results.Ok(WithFigures(store, customer));
            }
        });

        app.MapGet("/api/customers/{id:guid}/orders", (Store store, Guid id) =>
        {
            lock (store.Sync)
            {
                return Results.Ok(store.Orders.Where(o => o.CustomerId == id).OrderByDescending(o => o.CreatedAt).ToList());
            }
        });

        app.MapGet("/api/customers/{id:guid}/wishlists", (Store store, Guid id) =>
        {
            lock (store.Sync)
            {
                return Results.Ok(store.Wishlists.Where(w => w.CustomerId == id).OrderByDescending(w => w.IsDefault).ThenBy(w => w.CreatedAt)
                    .Select(w => View(store, w, withItems: false)).ToList());
            }
        });

        app.MapGet("/api/wishlists/{id:guid}", (Store store, Guid id) =>
        {
            lock (store.Sync)
            {
                var wishlist = store.Wishlists.FirstOrDefault(w => w.Id == id);
                return wishlist == null ? Results.NotFound() : Results.Ok(View(store, wishlist, withItems: true));
            }
        });
    }

    /// <summary>The customer with their order count and the sum of their sold orders.</summary>
    private static Customer WithFigures(Store store, Customer customer)
    {
        customer.TotalOrders = store.Orders.Count(o => o.CustomerId == customer.Id);
        customer.TotalSpent = store.SoldOrders.Where(o => o.CustomerId == customer.Id).Sum(o => o.Total);
        return customer;
    }

    /// <summary>A wishlist with its item count, and its items priced from the catalogue when asked.</summary>
    private static Wishlist View(Store store, StoredWishlist wishlist, bool withItems) => new()
    {
        Id = wishlist.Id,
        Name = wishlist.Name,
        ItemCount = wishlist.Items.Count,
        CreatedAt = wishlist.CreatedAt,
        IsDefault = wishlist.IsDefault,
        IsPublic = wishlist.IsPublic,
        Items = withItems
            ? wishlist.Items.Select(i =>
            {
                var product = store.Products.FirstOrDefault(p => p.Sku == i.ProductSku);
                return new WishlistItem
                {
                    ProductName = product?.Name ?? i.ProductName,
                    ProductImage = i.ProductImage,
                    ProductSku = i.ProductSku,
                    VariantName = i.VariantName,
                    Note = i.Note,
                    ProductPrice = product?.Price ?? i.ProductPrice,
                    Priority = i.Priority,
                    NotifyOnPriceDrop = i.NotifyOnPriceDrop,
                    NotifyOnBackInStock = i.NotifyOnBackInStock,
                    AddedAt = i.AddedAt
                };
            }).ToList()
            : new()
    };
}
