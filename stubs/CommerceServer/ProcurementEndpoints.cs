// Stand-in for the Commerce Server: suppliers, purchase orders and receiving.
using System.Text.Json;
using System.Text.Json.Nodes;
using MelnoLia.Commerce.Admin.Models;

namespace CommerceServer;

public partial class Store
{
    public List<Supplier> Suppliers { get; set; } = new();
    public List<PurchaseOrderRecord> PurchaseOrders { get; set; } = new();
}

/// <summary>A purchase order as the server keeps it: with the id of its supplier.</summary>
public class PurchaseOrderRecord : PurchaseOrder
{
    public string SupplierId { get; set; } = "";
}

public record PurchaseOrderStatusChange(string? Status, List<PurchaseOrderItem>? Items);

public static class ProcurementEndpoints
{
    /// <summary>The statuses each status may move to.</summary>
    private static readonly Dictionary<string, string[]> NextStatuses = new()
    {
        ["draft"] = ["pending"],
        ["pending"] = ["approved"],
        ["approved"] = ["ordered"],
        ["ordered"] = ["partially_received", "received"],
        ["partially_received"] = ["partially_received", "received"]
    };

    public static void MapProcurementEndpoints(this WebApplication app)
    {
        app.MapGet("/api/procurement/suppliers", (Store store, bool? activeOnly) =>
        {
            lock (store.Sync)
                return Results.Ok(store.Suppliers.Where(s => activeOnly != true || s.IsActive).OrderBy(s => s.Name).ToList());
        });

        app.MapPost("/api/procurement/suppliers", (Store store, Supplier supplier) =>
        {
            lock (store.Sync)
            {
                if (SupplierError(store, supplier) is { } error)
                    return Results.BadRequest(new { error });
                supplier.Id = Guid.NewGuid().ToString();
                store.Suppliers.Add(supplier);
                return Results.Ok(supplier);
            }
        });

        // Only the fields sent are changed; the others keep their values.
        app.MapPut("/api/procurement/suppliers/{id}", (Store store, string id, JsonObject body) =>
        {
            lock (store.Sync)
            {
                var index = store.Suppliers.FindIndex(s => s.Id == id);
                if (index < 0)
                    return Results.NotFound(new { error = "Supplier not found" });
                var merged = JsonSerializer.SerializeToNode(store.Suppliers[index], Store.JsonOptions)!.AsObject();
                foreach (var (name, value) in body)
                    merged[JsonNamingPolicy.CamelCase.ConvertName(name)] = value?.DeepClone();
                var supplier = merged.Deserialize<Supplier>(Store.JsonOptions)!;
                supplier.Id = id;
                if (SupplierError(store, supplier) is { } error)
                    return Results.BadRequest(new { error });
                store.Suppliers[index] = supplier;
                return Results.Ok(supplier);
            }
        });

        app.MapPost("/api/procurement/suppliers/{id}/toggle-active", (Store store, string id) =>
        {
            lock (store.Sync)
            {
                var supplier = store.Suppliers.FirstOrDefault(s => s.Id == id);
                if (supplier == null)
                    return Results.NotFound(new { error = "Supplier not found" });
                supplier.IsActive = !supplier.IsActive;
                return Results.Ok(supplier);
            }
        });

        app.MapGet("/api/procurement/purchase-orders", (Store store, string? status, string? supplierId) =>
        {
            lock (store.Sync)
            {
                return Results.Ok(store.PurchaseOrders
                    .Where(po => string.IsNullOrEmpty(status) || po.Status == status)
                    .Where(po => string.IsNullOrEmpty(supplierId) || po.SupplierId == supplierId)
                    .OrderByDescending(po => po.CreatedAt)
                    .ToList());
            }
        });

        app.MapPost("/api/procurement/purchase-orders", (Store store, CreatePurchaseOrderRequest request) =>
        {
            lock (store.Sync)
            {
                var supplier = store.Suppliers.FirstOrDefault(s => s.Id == request.SupplierId);
                if (supplier == null || !supplier.IsActive)
                    return Results.BadRequest(new { error = "Choose an active supplier" });
                if (request.Items.Count == 0 || request.Items.Any(i => string.IsNullOrWhiteSpace(i.ProductName) || i.QuantityOrdered < 1))
                    return Results.BadRequest(new { error = "Each item needs a product name and a quantity of at least 1" });

                var now = DateTime.UtcNow;
                var po = new PurchaseOrderRecord
                {
                    Id = Guid.NewGuid().ToString(),
                    OrderNumber = $"PO-{store.PurchaseOrders.Count + 1:D4}",
                    SupplierId = supplier.Id,
                    SupplierName = supplier.Name,
                    Status = "draft",
                    CreatedAt = now,
                    ExpectedDeliveryDate = supplier.LeadTimeDays > 0 ? now.Date.AddDays(supplier.LeadTimeDays) : null,
                    Items = request.Items.Select(i => new PurchaseOrderItem
                    {
                        Id = Guid.NewGuid().ToString(),
                        ProductName = i.ProductName!.Trim(),
                        ProductSku = string.IsNullOrWhiteSpace(i.ProductSku) ? null : i.ProductSku.Trim(),
                        QuantityOrdered = i.QuantityOrdered,
                        UnitCost = i.UnitCost,
                        TotalCost = i.QuantityOrdered * i.UnitCost
                    }).ToList()
                };
                po.ItemCount = po.Items.Count;
                po.SubtotalAmount = po.Items.Sum(i => i.TotalCost);
                po.TotalAmount = po.SubtotalAmount + po.TaxAmount + po.ShippingAmount;
                store.PurchaseOrders.Add(po);
                return Results.Ok(po);
            }
        });

        // A receipt sends the items with their running QuantityReceived: the server keeps each one,
        // raises the product's stock by what is new, and decides between received and partially_received.
        app.MapPut("/api/procurement/purchase-orders/{id}/status", (Store store, string id, PurchaseOrderStatusChange change) =>
        {
            lock (store.Sync)
            {
                var po = store.PurchaseOrders.FirstOrDefault(p => p.Id == id);
                if (po == null)
                    return Results.NotFound(new { error = "Purchase order not found" });
                if (!NextStatuses.TryGetValue(po.Status, out var next) || !next.Contains(change.Status))
                    return Results.BadRequest(new { error = $"Cannot move a purchase order from {po.Status} to {change.Status}" });

                foreach (var sent in change.Items ?? [])
                {
                    var item = po.Items.FirstOrDefault(i => i.Id == sent.Id);
                    if (item == null)
                        continue;
                    var newlyReceived = sent.QuantityReceived - item.QuantityReceived;
                    var product = store.Products.FirstOrDefault(p => !string.IsNullOrEmpty(item.ProductSku) && p.Sku == item.ProductSku)
                        ?? store.Products.FirstOrDefault(p => p.Name == item.ProductName);
                    if (product != null && newlyReceived > 0)
                        product.StockQuantity += newlyReceived;
                    item.QuantityReceived = sent.QuantityReceived;
                }

                po.Status = change.Status is "partially_received" or "received"
                    ? po.Items.All(i => i.QuantityReceived >= i.QuantityOrdered) ? "received" : "partially_received"
                    : change.Status!;
                return Results.Ok(po);
            }
        });
    }

    /// <summary>Name and code are required, and a code belongs to one supplier only.</summary>
    private static string? SupplierError(Store store, Supplier supplier)
    {
        if (string.IsNullOrWhiteSpace(supplier.Name) || string.IsNullOrWhiteSpace(supplier.Code))
            return "Supplier name and code are required";
        if (store.Suppliers.Any(s => s.Id != supplier.Id && string.Equals(s.Code, supplier.Code.Trim(), StringComparison.OrdinalIgnoreCase)))
            return $"Supplier code {supplier.Code} is already in use";
        return null;
    }
}
