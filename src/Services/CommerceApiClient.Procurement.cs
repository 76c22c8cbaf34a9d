/*
 * Supplier and purchase-order calls. Ids are strings and pass through Uri.EscapeDataString before
 * entering a path, so an id containing a reserved character such as a slash stays a single path
 * segment. The supplier filter writes its flag as lowercase true or false. The order list sends
 * null filters as empty values, so both null give status=&supplierId=. Status updates send the
 * status together with the items list, which is null unless the caller passes lines.
 */
using MelnoLia.Commerce.Admin.Models;

namespace MelnoLia.Commerce.Admin.Services;

public partial class CommerceApiClient
{
    /// <summary>activeOnly false lists inactive suppliers too.</summary>
    public Task<List<Supplier>> GetSuppliersAsync(bool activeOnly) =>
        GetListAsync<Supplier>($"api/procurement/suppliers?activeOnly={(activeOnly ? "true" : "false")}");

    /// <summary>Every order comes with its items, SupplierName and ItemCount.</summary>
    public Task<List<PurchaseOrder>> GetPurchaseOrdersAsync(string? status, string? supplierId) =>
        GetListAsync<PurchaseOrder>($"api/procurement/purchase-orders?status={Uri.EscapeDataString(status ?? "")}&supplierId={Uri.EscapeDataString(supplierId ?? "")}");

    public Task<Supplier?> CreateSupplierAsync(Supplier supplier) =>
        TrySendAsync<Supplier>(HttpMethod.Post, "api/procurement/suppliers", supplier);

    public Task<Supplier?> UpdateSupplierAsync(string id, Supplier supplier) =>
        TrySendAsync<Supplier>(HttpMethod.Put, $"api/procurement/suppliers/{Uri.EscapeDataString(id)}", supplier);

    /// <summary>
    /// Posts no body and returns the supplier as saved, so the caller reads the new IsActive
    /// instead of flipping its own copy.
    /// </summary>
    public Task<Supplier?> ToggleSupplierActiveAsync(string id) =>
        TrySendAsync<Supplier>(HttpMethod.Post, $"api/procurement/suppliers/{Uri.EscapeDataString(id)}/toggle-active");

    public Task<PurchaseOrder?> CreatePurchaseOrderAsync(CreatePurchaseOrderRequest request) =>
        TrySendAsync<PurchaseOrder>(HttpMethod.Post, "api/procurement/purchase-orders", request);

    /// <summary>Items, when given, carry each line's QuantityReceived so that the server keeps what was received.</summary>
    public Task<PurchaseOrder?> UpdatePurchaseOrderStatusAsync(string id, string status, List<PurchaseOrderItem>? items = null) =>
        TrySendAsync<PurchaseOrder>(HttpMethod.Put, $"api/procurement/purchase-orders/{Uri.EscapeDataString(id)}/status", new { status, items });
}
