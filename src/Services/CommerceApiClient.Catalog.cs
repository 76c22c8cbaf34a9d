/*
 * Catalog calls for products, categories and inventory. Product saves go through SendProductAsync,
 * which turns the throwing SendAsync into an ApiResult that carries either the saved product or
 * the server's message and status code. Category writes and stock adjustments instead return null
 * or false on failure and give no reason.
 */
using MelnoLia.Commerce.Admin.Models;

namespace MelnoLia.Commerce.Admin.Services;

public partial class CommerceApiClient
{
    public Task<List<Product>> GetProductsAsync() => GetListAsync<Product>("api/products");

    public Task<Product?> GetProductAsync(Guid id) => GetOrNullAsync<Product>($"api/products/{id}");

    public Task<ApiResult<Product>> CreateProductWithResultAsync(Product product) =>
        SendProductAsync(HttpMethod.Post, "api/products", product);

    public Task<ApiResult<Product>> UpdateProductWithResultAsync(Guid id, Product product) =>
        SendProductAsync(HttpMethod.Put, $"api/products/{id}", product);

    /// <summary>The saved product, or the server's message and status when it refuses.</summary>
    private async Task<ApiResult<Product>> SendProductAsync(HttpMethod method, string path, Product product)
    {
        try
        {
            return ApiResult<Product>.Ok((await SendAsync<Product>(method, path, product))!);
        }
        catch (HttpRequestException ex)
        {
            // Only HttpRequestException is caught; other exceptions reach the caller. A failure
            // with no HTTP status, such as a connection error, yields status 0, and a refusal
            // yields its own code, such as 409.
            return ApiResult<Product>.Fail(ex.Message, (int?)ex.StatusCode ?? 0);
        }
    }

    public Task<List<Category>> GetCategoriesAsync() => GetListAsync<Category>("api/categories");

    public Task<Category?> GetCategoryAsync(Guid id) => GetOrNullAsync<Category>($"api/categories/{id}");

    public Task<Category?> CreateCategoryAsync(Category category) =>
        TrySendAsync<Category>(HttpMethod.Post, "api/categories", category);

    public Task<Category?> UpdateCategoryAsync(Guid id, Category category) =>
        TrySendAsync<Category>(HttpMethod.Put, $"api/categories/{id}", category);

    public Task<bool> DeleteCategoryAsync(Guid id) => TrySendOkAsync(HttpMethod.Delete, $"api/categories/{id}");

    public Task<List<InventoryItem>> GetInventoryAsync() => GetListAsync<InventoryItem>("api/inventory");

    /// <summary>Moves a product's stock by a signed amount; false on any failure.</summary>
    public Task<bool> AdjustStockAsync(Guid productId, int adjustment, string reason) =>
        TrySendOkAsync(HttpMethod.Post, $"api/inventory/{productId}/adjust", new { adjustment, reason });
}
