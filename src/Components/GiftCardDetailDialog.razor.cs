/*
 * Renders a read-only view of one gift card inside a Radzen dialog, building the render tree in C#
 * instead of markup. BuildRenderTree stacks, in order, a code and status card, a balance row, a
 * details card, a transaction grid when there are transactions, and a Close button. Each builder
 * reads the GiftCard parameter directly, so it must be set before the first render. The static
 * helpers AddText, AddBadge and AddDetailRow emit repeated shapes and each takes a fixed block of
 * sequence numbers starting at the value passed in. Badge, colour and visibility choices come from
 * the card's flags, balances, expiry compared with UTC now, and each transaction's type.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using MelnoLia.Commerce.Admin.Models;
using MelnoLia.Commerce.Admin.Services;

namespace MelnoLia.Commerce.Admin.Components;

/// <summary>
/// Gift card detail dialog component.
/// </summary>
public class GiftCardDetailDialog : ComponentBase
{
    /// <summary>
    /// Supplied by whoever opens the dialog; the null-forgiving default only silences warnings.
    /// Every builder dereferences it, and Transactions must be non-null because BuildRenderTree
    /// calls Any() on it.
    /// </summary>
    [Parameter]
    public GiftCard GiftCard { get; set; } = null!;

    /// <summary>
    /// Used only by the Close button, to dismiss the dialog.
    /// </summary>
    [Inject]
    private DialogService DialogService { get; set; } = null!;

    /// <summary>
    /// Formats every money value shown: both balances and each transaction's amount and running
    /// balance.
    /// </summary>
    [Inject]
    private CurrencyService CurrencyService { get; set; } = null!;

    /// <summary>
    /// Builds the dialog layout.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are literal constants so the renderer can match frames between renders;
        // keep each call site's number fixed rather than computing it in a loop.
        builder.OpenComponent<RadzenStack>(0);
        builder.AddAttribute(1, "Gap", "1rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            BuildCodeCard(content);
            BuildBalanceRow(content);
            BuildDetailsCard(content);
            // With an empty transaction list the whole history card is skipped instead of showing
            // an empty grid.
            if (GiftCard.Transactions.Any())
            {
                BuildTransactionsCard(content);
            }
            BuildActions(content);
        }));
        builder.CloseComponent();
        // The style block is emitted as raw markup after the stack and defines the detail-row and
        // label classes that AddDetailRow writes; without it the detail rows lose their flex
        // layout and label width.
        builder.AddMarkupContent(3,
            "<style>\r\n    .detail-row {\r\n        display: flex;\r\n        padding: 0.25rem 0;\r\n    }\r\n\r\n" +
            "    .detail-row .label {\r\n        min-width: 120px;\r\n        color: var(--rz-text-tertiary-color);\r\n    }\r\n</style>");
    }

    /// <summary>
    /// Builds the card showing the code and status.
    /// </summary>
    private void BuildCodeCard(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(10);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenStack>(12);
            card.AddAttribute(13, "Gap", "0.5rem");
            card.AddAttribute(14, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenStack>(15);
                stack.AddAttribute(16, "Orientation", Orientation.Horizontal);
                stack.AddAttribute(17, "JustifyContent", JustifyContent.SpaceBetween);
                stack.AddAttribute(18, "AlignItems", AlignItems.Center);
                stack.AddAttribute(19, "ChildContent", (RenderFragment)(header =>
                {
                    // AddText uses four slots (20 to 23), so the status badge sequences start at
                    // 40 to stay clear of it.
                    AddText(header, 20, TextStyle.Overline, "margin: 0;", "Gift Card Code");
                    BuildStatusBadge(header);
                }));
                stack.CloseComponent();

                stack.OpenElement(30, "code");
                stack.AddAttribute(31, "style", "font-size: 1.5rem; font-weight: bold; background: var(--rz-base-200); padding: 0.5rem 1rem; border-radius: 4px; display: inline-block;");
                stack.AddContent(32, GiftCard.Code);
                stack.CloseElement();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the status badge of the gift card.
    /// </summary>
    private void BuildStatusBadge(RenderTreeBuilder builder)
    {
        // The checks run in precedence order, so a card that is both inactive and expired shows
        // only Inactive. An active, unexpired card with a balance of exactly 0 shows Fully
        // Redeemed.
        if (!GiftCard.IsActive)
        {
            // Sequences step by three (40, 43, 46, 49) because AddBadge uses sequence to
            // sequence+2.
            AddBadge(builder, 40, BadgeStyle.Danger, "Inactive");
        }
        else if (IsExpired())
        {
            AddBadge(builder, 43, BadgeStyle.Warning, "Expired");
        }
        else if (GiftCard.CurrentBalance == 0)
        {
            AddBadge(builder, 46, BadgeStyle.Info, "Fully Redeemed");
        }
        else
        {
            AddBadge(builder, 49, BadgeStyle.Success, "Active");
        }
    }

    /// <summary>
    /// Builds the row with the initial and current balance.
    /// </summary>
    private void BuildBalanceRow(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(60);
        builder.AddAttribute(61, "Gap", "1rem");
        builder.AddAttribute(62, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(63);
            row.AddAttribute(64, "Size", 6);
            row.AddAttribute(65, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenCard>(66);
                column.AddAttribute(67, "Style", "height: 100%;");
                column.AddAttribute(68, "ChildContent", (RenderFragment)(card =>
                {
                    // AddText takes 69 to 72, so the value text starts at 73; the second column
                    // repeats this with 86 and 90.
                    AddText(card, 69, TextStyle.Overline, "margin: 0 0 0.5rem;", "Initial Value");
                    AddText(card, 73, TextStyle.H4, "margin: 0; color: var(--rz-text-secondary-color);", CurrencyService.Format(GiftCard.InitialBalance));
                }));
                column.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(80);
            row.AddAttribute(81, "Size", 6);
            row.AddAttribute(82, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenCard>(83);
                // The second card's background depends on the balance, unlike the fixed first
                // card.
                column.AddAttribute(84, "Style", GetBalanceCardStyle());
                column.AddAttribute(85, "ChildContent", (RenderFragment)(card =>
                {
                    AddText(card, 86, TextStyle.Overline, "margin: 0 0 0.5rem; opacity: 0.9;", "Current Balance");
                    AddText(card, 90, TextStyle.H4, "margin: 0;", CurrencyService.Format(GiftCard.CurrentBalance));
                }));
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the card with the gift card details.
    /// </summary>
    private void BuildDetailsCard(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(100);
        builder.AddAttribute(101, "ChildContent", (RenderFragment)(card =>
        {
            AddText(card, 102, TextStyle.H6, "margin: 0 0 1rem;", "Details");

            card.OpenComponent<RadzenStack>(106);
            card.AddAttribute(107, "Gap", "0.5rem");
            card.AddAttribute(108, "ChildContent", (RenderFragment)(stack =>
            {
                // The month abbreviation in this custom format follows the current culture.
                AddDetailRow(stack, 110, "Created", value =>
                    value.AddContent(0, GiftCard.CreatedAt.ToString("dd MMM yyyy HH:mm")));

                // Cards without an expiry get no Expires row at all, and IsExpired then returns
                // false everywhere.
                if (GiftCard.ExpiresAt.HasValue)
                {
                    // The expiry date turns red once it is in the past and inherits the normal
                    // colour otherwise.
                    AddDetailRow(stack, 120, "Expires", value =>
                        value.AddContent(0, GiftCard.ExpiresAt.Value.ToString("dd MMM yyyy")),
                        "color: " + (IsExpired() ? "#f5576c" : "inherit") + ";");
                }

                // Recipient and Delivered rows appear only when there is a recipient email. The
                // name is printed as stored, so an empty name gives just the email in parentheses.
                if (!string.IsNullOrEmpty(GiftCard.RecipientEmail))
                {
                    AddDetailRow(stack, 130, "Recipient", value =>
                    {
                        value.AddContent(0, GiftCard.RecipientName);
                        value.AddContent(1, " (");
                        value.AddContent(2, GiftCard.RecipientEmail);
                        value.AddContent(3, ")");
                    });

                    // The method group converts to a RenderFragment and is rendered inside the
                    // row's value span.
                    AddDetailRow(stack, 140, "Delivered", BuildDeliveryStatus);
                }

                if (!string.IsNullOrEmpty(GiftCard.SenderName))
                {
                    AddDetailRow(stack, 150, "From", value => value.AddContent(0, GiftCard.SenderName));
                }

                if (!string.IsNullOrEmpty(GiftCard.Message))
                {
                    AddDetailRow(stack, 160, "Message", value =>
                    {
                        value.AddContent(0, "\"");
                        value.AddContent(1, GiftCard.Message);
                        value.AddContent(2, "\"");
                    }, "font-style: italic;");
                }

                // Rows are spaced by ten sequence numbers, leaving room for the six that
                // AddDetailRow uses.
                if (!string.IsNullOrEmpty(GiftCard.AdminNotes))
                {
                    AddDetailRow(stack, 170, "Admin Notes", value => value.AddContent(0, GiftCard.AdminNotes));
                }
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the delivery status text.
    /// </summary>
    private void BuildDeliveryStatus(RenderTreeBuilder builder)
    {
        // Delivered wins over a scheduled date. If IsDelivered is true but DeliveredAt is null,
        // the null-conditional yields null and only "Yes - " is shown.
        if (GiftCard.IsDelivered)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "style", "color: #11998e;");
            builder.AddContent(2, "Yes - ");
            builder.AddContent(3, GiftCard.DeliveredAt?.ToString("dd MMM yyyy HH:mm"));
            builder.CloseElement();
        }
        else if (GiftCard.DeliveryDate.HasValue)
        {
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "style", "color: #4facfe;");
            builder.AddContent(6, "Scheduled for ");
            builder.AddContent(7, GiftCard.DeliveryDate.Value.ToString("dd MMM yyyy"));
            builder.CloseElement();
        }
        else
        {
            // The pending case has no dynamic parts, so it is written as a static markup frame.
            builder.AddMarkupContent(8, "<span style=\"color: #f5576c;\">Pending</span>");
        }
    }

    /// <summary>
    /// Builds the card with the transaction history.
    /// </summary>
    private void BuildTransactionsCard(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(200);
        builder.AddAttribute(201, "ChildContent", (RenderFragment)(card =>
        {
            AddText(card, 202, TextStyle.H6, "margin: 0 0 1rem;", "Transaction History");

            card.OpenComponent<RadzenDataGrid<GiftCardTransaction>>(206);
            // The grid binds the transaction collection directly, and with paging off every
            // transaction renders in one list.
            card.AddAttribute(207, "Data", GiftCard.Transactions);
            card.AddAttribute(208, "AllowPaging", false);
            card.AddAttribute(209, "Density", Density.Compact);
            card.AddAttribute(210, "Style", "font-size: 0.9rem;");
            card.AddAttribute(211, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenDataGridColumn<GiftCardTransaction>>(220);
                columns.AddAttribute(221, "Property", "CreatedAt");
                columns.AddAttribute(222, "Title", "Date");
                columns.AddAttribute(223, "Width", "140px");
                // The Template controls what the cell shows, while Property names the bound field
                // on the column.
                columns.AddAttribute(224, "Template", (RenderFragment<GiftCardTransaction>)(tx => cell =>
                    cell.AddContent(0, tx.CreatedAt.ToString("dd MMM yy HH:mm"))));
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<GiftCardTransaction>>(230);
                columns.AddAttribute(231, "Property", "TransactionType");
                columns.AddAttribute(232, "Title", "Type");
                columns.AddAttribute(233, "Width", "100px");
                columns.AddAttribute(234, "Template", (RenderFragment<GiftCardTransaction>)(tx => cell =>
                    AddBadge(cell, 0, GetTypeBadgeStyle(tx.TransactionType), tx.TransactionType.ToUpper())));
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<GiftCardTransaction>>(240);
                columns.AddAttribute(241, "Property", "Amount");
                columns.AddAttribute(242, "Title", "Amount");
                columns.AddAttribute(243, "Width", "100px");
                columns.AddAttribute(244, "TextAlign", TextAlign.Right);
                columns.AddAttribute(245, "Template", (RenderFragment<GiftCardTransaction>)(tx => cell =>
                {
                    cell.OpenElement(0, "span");
                    // Zero counts as positive, so an amount of 0 shows green with a "+" prefix.
                    // For negative amounts no prefix is added, and any minus sign comes from
                    // CurrencyService.Format.
                    cell.AddAttribute(1, "style", "color: " + (tx.Amount >= 0 ? "#11998e" : "#f5576c") + ";");
                    cell.AddContent(2, tx.Amount >= 0 ? "+" : "");
                    cell.AddContent(3, CurrencyService.Format(tx.Amount));
                    cell.CloseElement();
                }));
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<GiftCardTransaction>>(250);
                columns.AddAttribute(251, "Property", "BalanceAfter");
                columns.AddAttribute(252, "Title", "Balance");
                columns.AddAttribute(253, "Width", "100px");
                columns.AddAttribute(254, "TextAlign", TextAlign.Right);
                columns.AddAttribute(255, "Template", (RenderFragment<GiftCardTransaction>)(tx => cell =>
                    cell.AddContent(0, CurrencyService.Format(tx.BalanceAfter))));
                columns.CloseComponent();

                // With no Template, this column shows the Description value as plain text.
                columns.OpenComponent<RadzenDataGridColumn<GiftCardTransaction>>(260);
                columns.AddAttribute(261, "Property", "Description");
                columns.AddAttribute(262, "Title", "Description");
                columns.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the dialog actions.
    /// </summary>
    private void BuildActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(300);
        builder.AddAttribute(301, "Orientation", Orientation.Horizontal);
        builder.AddAttribute(302, "JustifyContent", JustifyContent.End);
        builder.AddAttribute(303, "ChildContent", (RenderFragment)(actions =>
        {
            actions.OpenComponent<RadzenButton>(304);
            actions.AddAttribute(305, "Text", "Close");
            actions.AddAttribute(306, "ButtonStyle", ButtonStyle.Light);
            // Closing with null gives any caller awaiting the dialog's result a null value.
            actions.AddAttribute(307, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => DialogService.Close(null)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Adds a text component with the given style.
    /// </summary>
    private static void AddText(RenderTreeBuilder builder, int sequence, TextStyle textStyle, string style, string? text)
    {
        // Uses four consecutive sequence numbers, sequence to sequence+3, so callers space their
        // AddText calls at least four apart (69 then 73, 102 then 106).
        builder.OpenComponent<RadzenText>(sequence);
        builder.AddAttribute(sequence + 1, "TextStyle", textStyle);
        builder.AddAttribute(sequence + 2, "Style", style);
        // A null text adds no visible content, so the RadzenText renders empty.
        builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Adds a badge component.
    /// </summary>
    private static void AddBadge(RenderTreeBuilder builder, int sequence, BadgeStyle badgeStyle, string text)
    {
        // Uses three sequence numbers, sequence to sequence+2.
        builder.OpenComponent<RadzenBadge>(sequence);
        builder.AddAttribute(sequence + 1, "BadgeStyle", badgeStyle);
        builder.AddAttribute(sequence + 2, "Text", text);
        builder.CloseComponent();
    }

    /// <summary>
    /// Adds a labelled detail row.
    /// </summary>
    private static void AddDetailRow(RenderTreeBuilder builder, int sequence, string label, RenderFragment value, string? valueStyle = null)
    {
        // Uses six sequence numbers, sequence to sequence+5, and nests the label span and the
        // value span inside one div with the detail-row class.
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "detail-row");
        builder.AddMarkupContent(sequence + 2, $"<span class=\"label\">{label}:</span>");
        builder.OpenElement(sequence + 3, "span");
        // The style attribute is written only when a style is given, so most rows render a bare
        // span.
        if (valueStyle != null)
        {
            builder.AddAttribute(sequence + 4, "style", valueStyle);
        }
        // The value fragment draws its own content, numbered from zero inside that fragment, so
        // callers can pass small lambdas or methods such as BuildDeliveryStatus.
        builder.AddContent(sequence + 5, value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Gets whether the gift card has expired.
    /// </summary>
    private bool IsExpired()
    {
        // ExpiresAt is compared with UtcNow, so it is treated as a UTC time. The comparison is
        // strict, so a card whose expiry equals the current instant is not yet expired. The check
        // runs again on each render.
        return GiftCard.ExpiresAt.HasValue && GiftCard.ExpiresAt.Value < DateTime.UtcNow;
    }

    /// <summary>
    /// Gets the card style based on balance.
    /// </summary>
    private string GetBalanceCardStyle()
    {
        // A positive balance gets the green gradient with white text; zero or negative falls back
        // to the neutral base background.
        return GiftCard.CurrentBalance > 0
            ? "height: 100%; background: linear-gradient(135deg, #11998e 0%, #38ef7d 100%); color: white;"
            : "height: 100%; background: var(--rz-base-200);";
    }

    /// <summary>
    /// Gets the transaction type badge style.
    /// </summary>
    private BadgeStyle GetTypeBadgeStyle(string type)
    {
        // Matching is case-insensitive through ToLower; for example "Redeem" gives Danger. Any
        // type not listed gets the Light style.
        return type.ToLower() switch
        {
            "redeem" => BadgeStyle.Danger,
            "refund" => BadgeStyle.Warning,
            "adjust" => BadgeStyle.Info,
            _ => BadgeStyle.Light
        };
    }
}
