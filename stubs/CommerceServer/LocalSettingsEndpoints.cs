// Stand-in for the host's local API ("LocalApi"): bank reconciliation, tax rates and store settings.
using System.Globalization;

namespace CommerceServer;

public partial class Store
{
    public List<TaxRate> TaxRates { get; set; } = new();
}

/// <summary>A local-API tax rate. Rate is a percent (20 = 20 %); one rate at most is the default.</summary>
public class TaxRate
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Code { get; set; } = "";
    public decimal Rate { get; set; }
    public string? Country { get; set; }
    public string? Region { get; set; }
    public string? Description { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsDefault { get; set; }
}

public static class LocalSettingsEndpoints
{
    public record MatchRequest(string OrderId, string? Notes);
    public record ExcludeRequest(string? Reason);
    public record ImportRow(string Date, string Description, decimal Amount);
    public record ImportRequest(string AccountId, string DateFormat, List<ImportRow> Rows);

    public static void MapLocalSettingsEndpoints(this WebApplication app)
    {
        app.MapGet("/api/bankreconciliation/accounts", (Store store) =>
        {
            lock (store.Sync)
                return Results.Ok(store.BankAccounts.ToList());
        });

        // A new default account takes the flag from the others.
        app.MapPost("/api/bankreconciliation/accounts", (Store store, BankAccount account) =>
        {
            lock (store.Sync)
            {
                account.Id = Guid.NewGuid().ToString();
                if (account.IsDefault)
                    store.BankAccounts.ForEach(a => a.IsDefault = false);
                store.BankAccounts.Add(account);
                return Results.Ok(account);
            }
        });

        app.MapPost("/api/bankreconciliation/transactions/{id}/match", (Store store, string id, MatchRequest request) =>
            UpdateTransaction(store, id, t => { t.Status = 1; t.MatchedOrderId = request.OrderId; t.Notes = request.Notes; }));

        app.MapPost("/api/bankreconciliation/transactions/{id}/exclude", (Store store, string id, ExcludeRequest request) =>
            UpdateTransaction(store, id, t => { t.Status = 3; t.Notes = request.Reason; }));

        // Sent with no body; serves both Unmatch and Restore.
        app.MapPost("/api/bankreconciliation/transactions/{id}/unmatch", (Store store, string id) =>
            UpdateTransaction(store, id, t => { t.Status = 0; t.MatchedOrderId = null; t.Notes = null; }));

        // Statement rows become unmatched transactions: a negative amount is a debit of its size.
        // Every date must parse with the given format, else nothing is added.
        app.MapPost("/api/bankreconciliation/import", (Store store, ImportRequest request) =>
        {
            lock (store.Sync)
            {
                var account = store.BankAccounts.FirstOrDefault(a => a.Id == request.AccountId);
                if (account == null)
                    return Results.NotFound(new { error = "Bank account not found" });
                var transactions = new List<BankTransaction>();
                foreach (var row in request.Rows)
                {
                    if (!DateTime.TryParseExact(row.Date.Trim(), request.DateFormat, CultureInfo.InvariantCulture,
                            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var date))
                        return Results.BadRequest(new { error = $"Date '{row.Date}' does not match {request.DateFormat}" });
                    transactions.Add(new BankTransaction
                    {
                        Id = Guid.NewGuid().ToString(),
                        BankAccountId = account.Id,
                        TransactionDate = date,
                        Description = row.Description,
                        Amount = Math.Abs(row.Amount),
                        Type = row.Amount >= 0 ? 0 : 1
                    });
                }
                store.BankTransactions.AddRange(transactions);
                account.CurrentBalance += request.Rows.Sum(r => r.Amount);
                return Results.Ok(transactions);
            }
        });

        app.MapGet("/api/taxrates", (Store store) =>
        {
            lock (store.Sync)
                return Results.Ok(store.TaxRates.ToList());
        });

        app.MapPost("/api/taxrates", (Store store, TaxRate rate) =>
        {
            lock (store.Sync)
            {
                rate.Id = Guid.NewGuid().ToString();
                store.TaxRates.Add(rate);
                KeepOneDefault(store, rate);
                return Results.Ok(rate);
            }
        });

        app.MapPut("/api/taxrates/{id}", (Store store, string id, TaxRate rate) =>
        {
            lock (store.Sync)
            {
                var index = store.TaxRates.FindIndex(r => r.Id == id);
                if (index < 0)
                    return Results.NotFound(new { error = "Tax rate not found" });
                rate.Id = id;
                store.TaxRates[index] = rate;
                KeepOneDefault(store, rate);
                return Results.Ok(rate);
            }
        });

        app.MapDelete("/api/taxrates/{id}", (Store store, string id) =>
        {
            lock (store.Sync)
                return store.TaxRates.RemoveAll(r => r.Id == id) > 0 ? Results.NoContent() : Results.NotFound(new { error = "Tax rate not found" });
        });

        app.MapGet("/api/storesettings", (Store store) =>
        {
            lock (store.Sync)
                return Results.Ok(store.Settings);
        });

        app.MapPut("/api/storesettings", (Store store, StoreSettings settings) =>
        {
            lock (store.Sync)
            {
                store.Settings = settings;
                return Results.Ok(settings);
            }
        });
    }

    private static IResult UpdateTransaction(Store store, string id, Action<BankTransaction> change)
    {
        lock (store.Sync)
        {
            var transaction = store.BankTransactions.FirstOrDefault(t => t.Id == id);
            if (transaction == null)
                return Results.NotFound(new { error = "Transaction not found" });
            change(transaction);
            return Results.Ok(transaction);
        }
    }

    /// <summary>When the saved rate is the default, no other rate stays one.</summary>
    private static void KeepOneDefault(Store store, TaxRate saved)
    {
        if (saved.IsDefault)
            store.TaxRates.Where(r => r != saved).ToList().ForEach(r => r.IsDefault = false);
    }
}
