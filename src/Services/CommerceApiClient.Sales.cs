/*
 * Admin-side calls for the sales part of the commerce API: orders, customers and their wishlists.
 * Each method builds a relative path, plus an HTTP method and body for writes, and passes it to
 * one of the class's shared request helpers, returning that helper's task unchanged.
 */
using MelnoLia.Commerce.Admin.Models;

namespace MelnoLia.Commerce.Admin.Services;

public partial class CommerceApiClient
{
    public Task<List<Order>> GetOrdersAsync() => GetListAsync<Order>("api/orders");

    /// <summary>
    /// Uri.EscapeDataString escapes the status, so a value containing spaces, &amp; or = still
    /// arrives as a single status query value.
    /// </summary>
    public Task<List<Order>> GetOrdersByStatusAsync(string status) =>
        GetListAsync<Order>($"api/orders?status={Uri.EscapeDataString(status)}");

    /// <summary>
    /// Interpolating a Guid puts it in the path in its default hyphenated form.
    /// </summary>
    public Task<Order?> GetOrderAsync(Guid id) => GetOrNullAsync<Order>($"api/orders/{id}");

    public Task<Order?> CreateOrderAsync(Order order) => TrySendAsync<Order>(HttpMethod.Post, "api/orders", order);

    /// <summary>Sets the status, and the tracking number when one is given.</summary>
    public Task<bool> UpdateOrderStatusAsync(Guid orderId, string status, string? trackingNumber = null) =>
        TrySendOkAsync(HttpMethod.Put, $"api/orders/{orderId}/status", new { status, trackingNumber });

    public Task<List<Customer>> GetCustomersAsync() => GetListAsync<Customer>("api/customers");

    public Task<Customer?> GetCustomerAsync(Guid id) => GetOrNullAsync<Customer>($"api/customers/{id}");

    /// <summary>The customer's orders, newest first.</summary>
    public Task<List<Order>> GetCustomerOrdersAsync(Guid customerId) => GetListAsync<Order>($"api/customers/{customerId}/orders");

    /// <summary>The customer's wishlists without their items.</summary>
    public Task<List<Wishlist>> GetCustomerWishlistsAsync(Guid customerId) =>
        GetListAsync<Wishlist>($"api/customers/{customerId}/wishlists");

    public Task<Wishlist?> GetWishlistAsync(Guid wishlistId) => TryGetAsync<Wishlist>($"api/wishlists/{wishlistId}");
}
