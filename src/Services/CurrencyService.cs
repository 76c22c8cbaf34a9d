using System.Globalization;

namespace MelnoLia.Commerce.Admin.Services;

/// <summary>
/// Formats money with the store's symbol and two decimals, keeping a leading minus sign.
/// </summary>
public class CurrencyService
{
    public string Symbol { get; set; } = "£";

    public string Format(decimal amount) =>
        (amount < 0 ? "-" : "") + Symbol + Math.Abs(amount).ToString("N2", CultureInfo.InvariantCulture);
}
