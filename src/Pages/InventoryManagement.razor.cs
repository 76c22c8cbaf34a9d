/*
 * Admin page for viewing product stock and changing it by hand. At initialization an optional
 * "filter" query value picks the stock filter, then the whole inventory is fetched from the
 * commerce API and narrowed into a filtered copy. Summary counts are always taken from the full
 * list, not the filtered one. A stock change goes through a dialog, sends the signed amount to the
 * API, and on success reloads the inventory so the counts and filtered list match the new stock.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Pages;

[Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
[Route("/commerce/admin/inventory")]
public partial class InventoryManagement
{
    // Stock filter options
    private List<object> stockFilterOptions = new()
    {
        new { Text = "All Items", Value = "all" },
        new { Text = "In Stock", Value = "in_stock" },
        new { Text = "Low Stock", Value = "low" },
        new { Text = "Out of Stock", Value = "out" },
        new { Text = "Needs Reorder", Value = "reorder" }
    };

    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private CommerceApiClient ApiClient { get; set; } = null!;

    /// <summary>
    /// Starts true because the first load begins during initialization; LoadInventory sets it back
    /// to false whether the fetch succeeds or fails.
    /// </summary>
    private bool loading = true;
    private List<InventoryItem>? inventory;
    /// <summary>
    /// Derived from inventory by ApplyFilter, so it has to be rebuilt whenever inventory or
    /// stockFilter changes.
    /// </summary>
    private List<InventoryItem>? filteredInventory;
    /// <summary>
    /// Expected to hold one of the Value strings above; any other value falls to ApplyFilter's
    /// default case and keeps every item.
    /// </summary>
    private string stockFilter = "all";

    [SupplyParameterFromQuery(Name = "filter")] public string? FilterQuery { get; set; }

    // Computed properties for summary cards
    private int totalInStock => inventory?.Count(i => i.StockQuantity > 0) ?? 0;
    /// <summary>
    /// These count over the full inventory and give 0 while it is null; an item with negative stock
    /// would count as neither in stock nor out of stock.
    /// </summary>
    private int lowStockCount => inventory?.Count(i => i.IsLowStock) ?? 0;
    private int outOfStockCount => inventory?.Count(i => i.StockQuantity == 0) ?? 0;
    private int needsReorderCount => inventory?.Count(i => i.NeedsReorder) ?? 0;

    protected override async Task OnInitializedAsync()
    {
        // A missing or empty query value leaves the "all" default in place.
        if (!string.IsNullOrEmpty(FilterQuery)) stockFilter = FilterQuery;
        await LoadInventory();
    }

    private async Task LoadInventory()
    {
        loading = true;

        try
        {
            inventory = await ApiClient.GetInventoryAsync();
            ApplyFilter();
        }
        catch (Exception ex)
        {
            // On failure both lists become empty rather than null, so every count reads 0.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = $"Failed to load inventory: {ex.Message}",
                Duration = 3000
            });
            inventory = new List<InventoryItem>();
            filteredInventory = new List<InventoryItem>();
        }
        finally
        {
            loading = false;
        }
    }

    private void ApplyFilter()
    {
        // The default case still copies the list with ToList; a null inventory gives a null result
        // in every case.
        filteredInventory = stockFilter switch
        {
            "in_stock" => inventory?.Where(i => i.StockQuantity > 0).ToList(),
            "low" => inventory?.Where(i => i.IsLowStock).ToList(),
            "out" => inventory?.Where(i => i.StockQuantity == 0).ToList(),
            "reorder" => inventory?.Where(i => i.NeedsReorder).ToList(),
            _ => inventory?.ToList()
        };
    }

    private async Task AdjustStock(InventoryItem item, bool isAddition)
    {
        // The dialog asks for the quantity and closes with it signed; Cancel (0) or closing it (null) sends nothing.
        var result = await DialogService.OpenAsync<MelnoLia.Commerce.Admin.Components.StockAdjustmentDialog>(isAddition ? "Add Stock" : "Remove Stock", new Dictionary<string, object?> { ["ProductName"] = item.ProductName, ["CurrentStock"] = item.StockQuantity, ["IsAddition"] = isAddition });
        // This one pattern rejects a closed dialog (null), a non-int result and Cancel (0).
        if (result is not int adjustment || adjustment == 0) return;

        var success = await ApiClient.AdjustStockAsync(
            item.ProductId,
            adjustment,
            isAddition ? "Manual addition" : "Manual removal");

        if (success)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Success,
                Summary = "Success",
                Detail = $"Stock {(isAddition ? "increased" : "decreased")} by {Math.Abs(adjustment)}",
                Duration = 3000
            });

            // The reload refreshes both the counts and the filtered list; the failure branch does
            // not reload, so the old figures stay.
            await LoadInventory();
        }
        else
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = "Failed to adjust stock",
                Duration = 3000
            });
        }
    }

    private static BadgeStyle GetStockBadgeStyle(InventoryItem item)
    {
        // Zero stock is checked first, so an item that is both empty and flagged low shows Danger.
        if (item.StockQuantity == 0) return BadgeStyle.Danger;
        if (item.IsLowStock) return BadgeStyle.Warning;
        return BadgeStyle.Success;
    }

    private static BadgeStyle GetStatusBadgeStyle(string status)
    {
        // ToLower makes the match case-insensitive, so "IN_STOCK" maps to Success; any unknown
        // status gets Secondary.
        return status.ToLower() switch
        {
            "in_stock" => BadgeStyle.Success,
            "out_of_stock" => BadgeStyle.Danger,
            "on_backorder" => BadgeStyle.Warning,
            _ => BadgeStyle.Secondary
        };
    }
}
