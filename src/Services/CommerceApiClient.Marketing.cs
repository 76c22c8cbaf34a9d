/*
 * Discount and review calls, thin wrappers that pass an entity or id to the shared request
 * helpers; writes that return data use TrySendAsync and deletes use TrySendOkAsync. The review
 * filter interpolates its bool directly, so it reaches the query as True or False, unlike the
 * lowercase form that the procurement and loyalty calls write.
 */
using MelnoLia.Commerce.Admin.Models;

namespace MelnoLia.Commerce.Admin.Services;

public partial class CommerceApiClient
{
    public Task<List<DiscountCode>> GetDiscountsAsync() => GetListAsync<DiscountCode>("api/discounts");

    public Task<DiscountCode?> GetDiscountAsync(Guid id) => GetOrNullAsync<DiscountCode>($"api/discounts/{id}");

    public Task<DiscountCode?> CreateDiscountAsync(DiscountCode discount) =>
        TrySendAsync<DiscountCode>(HttpMethod.Post, "api/discounts", discount);

    public Task<DiscountCode?> UpdateDiscountAsync(Guid id, DiscountCode discount) =>
        TrySendAsync<DiscountCode>(HttpMethod.Put, $"api/discounts/{id}", discount);

    public Task<bool> DeleteDiscountAsync(Guid id) => TrySendOkAsync(HttpMethod.Delete, $"api/discounts/{id}");

    /// <summary>False means every review, approved or not.</summary>
    public Task<List<ProductReview>> GetReviewsAsync(bool approvedOnly) =>
        GetListAsync<ProductReview>($"api/reviews?approvedOnly={approvedOnly}");

    /// <summary>
    /// Posts no body; the id in the path is all the server receives.
    /// </summary>
    public Task<ProductReview?> ApproveReviewAsync(Guid id) =>
        TrySendAsync<ProductReview>(HttpMethod.Post, $"api/reviews/{id}/approve");

    public Task<bool> DeleteReviewAsync(Guid id) => TrySendOkAsync(HttpMethod.Delete, $"api/reviews/{id}");
}
