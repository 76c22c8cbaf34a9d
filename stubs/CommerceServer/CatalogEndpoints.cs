// Stand-in for the Commerce Server: products, categories and inventory.
using MelnoLia.Commerce.Admin.Models;

namespace CommerceServer;

public partial class Store
{
    public List<Category> Categories { get; set; } = new();
    public List<StockAdjustment> StockAdjustments { get; set; } = new();
}

/// <summary>A kept record of one manual stock change.</summary>
public class StockAdjustment
{
    public Guid ProductId { get; set; }
    public int Adjustment { get; set; }
    public string Reason { get; set; } = "";
    public DateTime CreatedAt { get; set; }
}

public static class CatalogEndpoints
{
    public static void MapCatalogEndpoints(this WebApplication app)
    {
        app.MapGet("/api/products", (Store store) =>
        {
            lock (store.Sync)
                return Results.Ok(store.Products.OrderBy(p => p.Name).ToList());
        });

        app.MapGet("/api/products/{id:guid}", (Store store, Guid id) =>
        {
            lock (store.Sync)
                return store.Products.FirstOrDefault(p => p.Id == id) is { } product ? Results.Ok(product) : Results.NotFound();
        });

        app.MapPost("/api/products", (Store store, Product product) =>
        {
            lock (store.Sync)
            {
                if (ProductError(store, product, Guid.Empty) is { } error)
                    return Results.BadRequest(new { error });
                product.Id = Guid.NewGuid();
                product.CreatedAt = DateTime.UtcNow;
                store.Products.Add(product);
                return Results.Created($"/api/products/{product.Id}", product);
            }
        });

        app.MapPut("/api/products/{id:guid}", (Store store, Guid id, Product product) =>
        {
            lock (store.Sync)
            {
                var index = store.Products.FindIndex(p => p.Id == id);
                if (index < 0)
                    return Results.NotFound();
                if (ProductError(store, product, id) is { } error)
                    return Results.BadRequest(new { error });
                product.Id = id;
                product.CreatedAt = store.Products[index].CreatedAt;
                store.Products[index] = product;
                return Results.Ok(product);
            }
        });

        app.MapGet("/api/categories", (Store store) =>
        {
            lock (store.Sync)
                return Results.Ok(store.Categories.OrderBy(c => c.SortOrder).ThenBy(c => c.Name).ToList());
        });

        app.MapGet("/api/categories/{id:guid}", (Store store, Guid id) =>
        {
            lock (store.Sync)
                return store.Categories.FirstOrDefault(c => c.Id == id) is { } category ? Results.Ok(category) : Results.NotFound();
        });

        app.MapPost("/api/categories", (Store store, Category category) =>
        {
            lock (store.Sync)
            {
                category.Id = Guid.NewGuid();
                if (CategoryError(store, category) is { } error)
                    return Results.BadRequest(new { error });
                store.Categories.Add(category);
                return Results.Created($"/api/categories/{category.Id}", category);
            }
        });

        app.MapPut("/api/categories/{id:guid}", (Store store, Guid id, Category category) =>
        {
            lock (store.Sync)
            {
                var index = store.Categories.FindIndex(c => c.Id == id);
                if (index < 0)
                    return Results.NotFound();
                category.Id = id;
                if (CategoryError(store, category) is { } error)
                    return Results.BadRequest(new { error });
                store.Categories[index] = category;
                return Results.Ok(category);
            }
        });

        // Children of a deleted category move up to its parent.
        app.MapDelete("/api/categories/{id:guid}", (Store store, Guid id) =>
        {
            lock (store.Sync)
            {
                if (store.Categories.FirstOrDefault(c => c.Id == id) is not { } category)
                    return Results.NotFound();
                store.Categories.Remove(category);
                foreach (var child in store.Categories.Where(c => c.ParentId == id))
                    child.ParentId = category.ParentId;
                return Results.NoContent();
            }
        });

        // One row per product. Reserved stock is what pending and processing orders hold of its SKU;
        // low stock compares the stock with the threshold, reorder compares what is still available.
        app.MapGet("/api/inventory", (Store store) =>
        {
            lock (store.Sync)
            {
                var reserved = store.Orders.Where(o => o.Status is "pending" or "processing")
                    .SelectMany(o => o.Items)
                    .GroupBy(i => i.ProductSku)
                    .ToDictionary(g => g.Key, g => g.Sum(i => i.Quantity));
                return Results.Ok(store.Products.OrderBy(p => p.Name).Select(p =>
                {
                    var held = reserved.GetValueOrDefault(p.Sku);
                    return new InventoryItem
                    {
                        ProductId = p.Id,
                        ProductName = p.Name,
                        Sku = p.Sku,
                        StockQuantity = p.StockQuantity,
                        ReservedQuantity = held,
                        AvailableQuantity = p.StockQuantity - held,
                        StockStatus = p.StockQuantity > 0 ? "in_stock" : p.AllowBackorder ? "on_backorder" : "out_of_stock",
                        IsLowStock = p.StockQuantity <= store.ThresholdOf(p),
                        NeedsReorder = p.StockQuantity - held <= store.ThresholdOf(p)
                    };
                }).ToList());
            }
        });

        app.MapPost("/api/inventory/{productId:guid}/adjust", (Store store, Guid productId, StockAdjustment body) =>
        {
            lock (store.Sync)
            {
                if (store.Products.FirstOrDefault(p => p.Id == productId) is not { } product)
                    return Results.NotFound();
                if (product.StockQuantity + body.Adjustment < 0)
                    return Results.BadRequest(new { error = "Stock cannot go below zero" });
                product.StockQuantity += body.Adjustment;
                body.ProductId = productId;
                body.CreatedAt = DateTime.UtcNow;
                store.StockAdjustments.Add(body);
                return Results.Ok(product);
            }
        });
    }

    private static string? ProductError(Store store, Product product, Guid id)
    {
        if (product.Price < 0)
            return "Price cannot be negative";
        if (store.Products.Any(p => p.Id != id && string.Equals(p.Sku, product.Sku, StringComparison.OrdinalIgnoreCase)))
            return $"SKU '{product.Sku}' is already in use";
        return null;
    }

    /// <summary>The parent must exist, and following parents up from it must never reach the category itself.</summary>
    private static string? CategoryError(Store store, Category category)
    {
        for (var parentId = category.ParentId; parentId != null; parentId = store.Categories.FirstOrDefault(c => c.Id == parentId)?.ParentId)
        {
            if (parentId == category.Id)
                return "A category cannot be its own ancestor";
            if (store.Categories.All(c => c.Id != parentId))
                return "Parent category not found";
        }
        return null;
    }
}
