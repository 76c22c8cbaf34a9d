// Stand-in for the Commerce Server: discount codes and product reviews.
using MelnoLia.Commerce.Admin.Models;

namespace CommerceServer;

public partial class Store
{
    public List<DiscountCode> DiscountCodes { get; set; } = new();
}

public static class MarketingEndpoints
{
    public static void MapMarketingEndpoints(this WebApplication app)
    {
        app.MapGet("/api/discounts", (Store store) =>
        {
            lock (store.Sync)
                return Results.Ok(store.DiscountCodes.OrderBy(d => d.Code).ToList());
        });

        app.MapGet("/api/discounts/{id:guid}", (Store store, Guid id) =>
        {
            lock (store.Sync)
                return store.DiscountCodes.FirstOrDefault(d => d.Id == id) is { } discount ? Results.Ok(discount) : Results.NotFound();
        });

        app.MapPost("/api/discounts", (Store store, DiscountCode discount) =>
        {
            lock (store.Sync)
            {
                if (CodeError(store, discount, Guid.Empty) is { } error)
                    return Results.BadRequest(new { error });
                discount.Id = Guid.NewGuid();
                discount.TimesUsed = 0;
                store.DiscountCodes.Add(discount);
                return Results.Ok(discount);
            }
        });

        app.MapPut("/api/discounts/{id:guid}", (Store store, Guid id, DiscountCode discount) =>
        {
            lock (store.Sync)
            {
                var index = store.DiscountCodes.FindIndex(d => d.Id == id);
                if (index < 0)
                    return Results.NotFound();
                if (CodeError(store, discount, id) is { } error)
                    return Results.BadRequest(new { error });
                discount.Id = id;
                discount.TimesUsed = store.DiscountCodes[index].TimesUsed;
                store.DiscountCodes[index] = discount;
                return Results.Ok(discount);
            }
        });

        app.MapDelete("/api/discounts/{id:guid}", (Store store, Guid id) =>
        {
            lock (store.Sync)
                return store.DiscountCodes.RemoveAll(d => d.Id == id) > 0 ? Results.NoContent() : Results.NotFound();
        });

        // approvedOnly=false lists every review, approved or not.
        app.MapGet("/api/reviews", (Store store, bool? approvedOnly) =>
        {
            lock (store.Sync)
            {
                return Results.Ok(store.Reviews
                    .Where(r => approvedOnly != true || r.IsApproved)
                    .OrderByDescending(r => r.CreatedAt)
                    .ToList());
            }
        });

        app.MapPost("/api/reviews/{id:guid}/approve", (Store store, Guid id) =>
        {
            lock (store.Sync)
            {
                var review = store.Reviews.FirstOrDefault(r => r.Id == id);
                if (review == null)
                    return Results.NotFound();
                review.IsApproved = true;
                return Results.Ok(review);
            }
        });

        app.MapDelete("/api/reviews/{id:guid}", (Store store, Guid id) =>
        {
            lock (store.Sync)
                return store.Reviews.RemoveAll(r => r.Id == id) > 0 ? Results.NoContent() : Results.NotFound();
        });
    }

    /// <summary>A code is required and unique among the other codes, whatever its case.</summary>
    private static string? CodeError(Store store, DiscountCode discount, Guid id)
    {
        if (string.IsNullOrWhiteSpace(discount.Code))
            return "A discount code is required";
        return store.DiscountCodes.Any(d => d.Id != id && string.Equals(d.Code, discount.Code, StringComparison.OrdinalIgnoreCase))
            ? $"The code '{discount.Code}' is already in use"
            : null;
    }
}
