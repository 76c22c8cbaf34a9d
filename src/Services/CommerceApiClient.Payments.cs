using MelnoLia.Commerce.Admin.Models;

namespace MelnoLia.Commerce.Admin.Services;

public partial class CommerceApiClient
{
    public Task<List<ShippingMethod>> GetShippingMethodsAsync() => GetListAsync<ShippingMethod>("api/shipping-methods");

    public Task<ShippingMethod?> GetShippingMethodAsync(Guid id) => GetOrNullAsync<ShippingMethod>($"api/shipping-methods/{id}");

    public Task<ShippingMethod?> CreateShippingMethodAsync(ShippingMethod method) =>
        TrySendAsync<ShippingMethod>(HttpMethod.Post, "api/shipping-methods", method);

    public Task<ShippingMethod?> UpdateShippingMethodAsync(Guid id, ShippingMethod method) =>
        TrySendAsync<ShippingMethod>(HttpMethod.Put, $"api/shipping-methods/{id}", method);

    public Task<bool> DeleteShippingMethodAsync(Guid id) => TrySendOkAsync(HttpMethod.Delete, $"api/shipping-methods/{id}");

    /// <summary>A GET of any relative path; throws on a non-2xx answer.</summary>
    public Task<T?> GetAsync<T>(string path) => SendAsync<T>(HttpMethod.Get, path);

    /// <summary>A POST of any relative path; throws on a non-2xx answer.</summary>
    public Task<TResponse?> PostAsync<TRequest, TResponse>(string path, TRequest body) =>
        SendAsync<TResponse>(HttpMethod.Post, path, body);

    public Task<List<PaymentMethod>> GetPaymentMethodsAsync() => GetListAsync<PaymentMethod>("api/payment-methods");

    public Task<PaymentMethod?> CreatePaymentMethodAsync(PaymentMethod method) =>
        SendAsync<PaymentMethod>(HttpMethod.Post, "api/payment-methods", method);

    public Task<PaymentMethod?> UpdatePaymentMethodAsync(Guid id, PaymentMethod method) =>
        SendAsync<PaymentMethod>(HttpMethod.Put, $"api/payment-methods/{id}", method);

    /// <summary>Flips the method's enabled flag and answers the method as it now stands.</summary>
    public Task<PaymentMethod?> TogglePaymentMethodAsync(Guid id) =>
        SendAsync<PaymentMethod>(HttpMethod.Post, $"api/payment-methods/{id}/toggle");

    /// <summary>Throws with the server's message when the delete fails.</summary>
    public async Task<bool> DeletePaymentMethodAsync(Guid id)
    {
        using var response = await SendRawAsync(HttpMethod.Delete, $"api/payment-methods/{id}", null);
        await EnsureSuccessAsync(response);
        return true;
    }
}
