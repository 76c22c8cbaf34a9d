/*
 * Renders an admin page for matching bank transactions to orders, drawing its markup by hand with
 * a RenderTreeBuilder and reading and writing all data through a named HttpClient against
 * /api/bankreconciliation endpoints. Private fields hold the loaded accounts, transactions and
 * summary, plus the state of three modal dialogs, and BuildRenderTree reads them again on every
 * render. On start, LoadDataAsync fetches the accounts and the summary, picks a selected account,
 * and then calls LoadTransactionsAsync with that account and the status filter. Each action that
 * posts to the API (match, exclude, unmatch or restore, import, add account) reloads through
 * LoadDataAsync only after the post succeeds. Failures become Radzen error notifications, or an
 * inline message inside the import dialog.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Radzen;

namespace MelnoLia.Commerce.Admin.Pages;

/// <summary>
/// Roles takes a comma-separated list, so a user in any one of the three roles is let in. The Route
/// attribute makes this class a routable page at that path.
/// </summary>
[Authorize(Roles = "Admin,SuperAdmin,CommerceAdmin")]
[Route("/commerce/admin/reconciliation")]
public class BankReconciliation : ComponentBase
{
    /// <summary>
    /// Starts empty rather than null, so the loops in BuildRenderTree and the FirstOrDefault
    /// lookups work before the first load finishes. LoadDataAsync replaces the whole list on each
    /// reload.
    /// </summary>
    private List<BankAccountModel> _accounts = new();
    /// <summary>
    /// Rows for the selected account and status filter, replaced by LoadTransactionsAsync. The list
    /// is never null: the initial value, a null JSON body and a failed request all leave an empty
    /// list.
    /// </summary>
    private List<TransactionModel> _transactions = new();
    /// <summary>
    /// Figures for the summary cards. A null reply from the API is replaced by a blank model, so
    /// the cards show zeros.
    /// </summary>
    private SummaryModel _summary = new();
    /// <summary>
    /// Null until the first load picks an account. After that it stays set across reloads, because
    /// LoadDataAsync fills it only while it is empty. It is sent as accountId and decides which
    /// account card gets the selected class.
    /// </summary>
    private string _selectedAccountId;
    /// <summary>
    /// An empty string means no status query parameter is sent. Otherwise it holds one of the
    /// option values "0", "1" or "3", which is passed as status= exactly as stored.
    /// </summary>
    private string _statusFilter = "";
    /// <summary>
    /// Starts true so that the first render, which happens before OnInitializedAsync finishes
    /// awaiting, shows the spinner instead of empty tables.
    /// </summary>
    private bool _isLoading = true;

    // Match dialog
    private bool _showMatchDialog;
    /// <summary>
    /// The row the match dialog acts on; its Id builds the match URL. CloseMatchDialog sets it to
    /// null, which is why the dialog markup reads it with ?.
    /// </summary>
    private TransactionModel _matchingTransaction;
    /// <summary>
    /// Prefilled from the transaction's Reference when the dialog opens. While it is empty, the
    /// Match button is disabled and MatchTransaction returns without posting.
    /// </summary>
    private string _matchOrderId = "";
    private string _matchNotes = "";

    // Import dialog
    private bool _showImportDialog;
    /// <summary>
    /// Value of the account select. An empty string is the placeholder option, and it keeps the
    /// Import button disabled.
    /// </summary>
    private string _importAccountId = "";
    /// <summary>
    /// One of the three option values. It is sent alongside the rows, while the preview keeps each
    /// date as the raw CSV text and never parses it with this format.
    /// </summary>
    private string _importDateFormat = "dd/MM/yyyy";
    /// <summary>
    /// The last file chosen in the picker; the dialog shows its name and size. ShowImportDialog and
    /// CloseImportDialog both reset it to null.
    /// </summary>
    private IBrowserFile _importFile;
    /// <summary>
    /// Holds every parsed row, not only the five drawn in the preview. Its count labels the Import
    /// button, and the whole list is posted by ImportTransactions.
    /// </summary>
    private List<ImportPreviewRow> _importPreview = new();
    /// <summary>
    /// Null hides the error box. It is set by a failed file read or a failed import, and cleared
    /// when the dialog opens, closes or gets a new file.
    /// </summary>
    private string _importError;

    // Account dialog
    private bool _showAccountDialog;
    /// <summary>
    /// Null means the dialog adds a new account. It decides the dialog heading and which branch
    /// SaveAccount takes. ShowAccountDialog and CloseAccountDialog both set it to null.
    /// </summary>
    private BankAccountModel _editingAccount;
    /// <summary>
    /// The account form's inputs bind directly to this object's properties. ShowAccountDialog
    /// replaces it with a fresh instance, so input from an earlier opening does not carry over.
    /// </summary>
    private BankAccountModel _accountForm = new();

    /// <summary>
    /// Every request creates a client named LocalApi and disposes it after use. The URLs below are
    /// relative, so they only resolve if that named client is registered with a base address.
    /// </summary>
    [Inject] private IHttpClientFactory HttpClientFactory { get; set; }
    /// <summary>
    /// Radzen service that shows every error notice on this page; the success paths post no notice.
    /// </summary>
    [Inject] private NotificationService NotificationService { get; set; }

    /// <summary>
    /// Draws the page from the fields above on each render: the header buttons, then either the
    /// spinner or the summary cards, account cards and transactions table, then any open dialogs,
    /// then the style block. The integer on each builder call is a sequence number that Blazor's
    /// diff uses to match output between renders. Each number belongs to one place in the source,
    /// which is why numbers repeat inside loops. Markup added later needs its own new numbers
    /// rather than reused or reordered ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Bank Reconciliation - Commerce Admin")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "admin-page");

        // Header
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "page-header");
        // AddMarkupContent inserts raw HTML, and this file uses it only for fixed text. Values
        // from data go through AddContent, which HTML-encodes them.
        builder.AddMarkupContent(7, "<div><h1>Bank Reconciliation</h1>\n            <p class=\"subtitle\">Match bank transactions with orders</p></div>\n        ");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "header-actions");
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "btn-secondary");
        // Creating the callback with this as the receiver makes Blazor re-render this component
        // after ShowImportDialog runs, so the dialog appears.
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowImportDialog));
        builder.AddMarkupContent(13, "<span class=\"material-icons\">upload_file</span>\n                Import Statement\n            ");
        builder.CloseElement();
        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "class", "btn-primary");
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAccountDialog));
        builder.AddMarkupContent(17, "<span class=\"material-icons\">add</span>\n                Add Account\n            ");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // While loading, only the header and the spinner render. The dialogs are drawn after this
        // if/else, so an open dialog still shows during a reload.
        if (_isLoading)
        {
            builder.AddMarkupContent(18, "<div class=\"loading-state\"><div class=\"spinner\"></div>\n            <p>Loading reconciliation data...</p></div>");
        }
        else
        {
            // Summary cards
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "summary-cards");

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "summary-card");
            builder.AddMarkupContent(23, "<span class=\"material-icons\">account_balance</span>");
            builder.OpenElement(24, "div");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "summary-value");
            builder.AddContent(27, _summary.TotalTransactions);
            builder.CloseElement();
            builder.AddMarkupContent(28, "<div class=\"summary-label\">Total Transactions</div>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "summary-card warning");
            builder.AddMarkupContent(31, "<span class=\"material-icons\">pending</span>");
            builder.OpenElement(32, "div");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "summary-value");
            builder.AddContent(35, _summary.UnmatchedCount);
            builder.CloseElement();
            builder.AddMarkupContent(36, "<div class=\"summary-label\">Unmatched</div>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "summary-card success");
            builder.AddMarkupContent(39, "<span class=\"material-icons\">check_circle</span>");
            builder.OpenElement(40, "div");
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "summary-value");
            builder.AddContent(43, _summary.MatchedCount);
            builder.CloseElement();
            builder.AddMarkupContent(44, "<div class=\"summary-label\">Matched</div>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "summary-card info");
            builder.AddMarkupContent(47, "<span class=\"material-icons\">money</span>");
            builder.OpenElement(48, "div");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "summary-value");
            // The pound sign is fixed text whatever the account's Currency. N2 gives two decimals
            // with group separators in the current culture, so 1234.5 shows as £1,234.50 under an
            // English culture.
            builder.AddMarkupContent(51, "£");
            builder.AddContent(52, _summary.UnmatchedCredits.ToString("N2"));
            builder.CloseElement();
            builder.AddMarkupContent(53, "<div class=\"summary-label\">Unmatched Credits</div>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Bank accounts
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "section");
            builder.AddMarkupContent(56, "<h2>Bank Accounts</h2>");
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "accounts-grid");
            // Each foreach iteration has its own account variable, so every card's click lambda
            // selects that card's Id and not the last account in the list.
            foreach (var account in _accounts)
            {
                builder.OpenElement(59, "div");
                // Only the card whose Id equals _selectedAccountId gets the selected class. On the
                // other cards the trailing space is harmless in a class list.
                builder.AddAttribute(60, "class", "account-card " + (_selectedAccountId == account.Id ? "selected" : ""));
                builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAccount(account.Id)));
                builder.AddMarkupContent(62, "<div class=\"account-icon\"><span class=\"material-icons\">account_balance</span></div>");
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "account-info");
                builder.OpenElement(65, "h4");
                builder.AddContent(66, account.Name);
                builder.CloseElement();
                builder.OpenElement(67, "p");
                builder.AddContent(68, account.SortCode);
                builder.AddMarkupContent(69, " · ");
                builder.AddContent(70, account.AccountNumber);
                builder.CloseElement();
                builder.OpenElement(71, "p");
                builder.AddAttribute(72, "class", "account-balance");
                builder.AddMarkupContent(73, "Balance: £");
                builder.AddContent(74, account.CurrentBalance.ToString("N2"));
                builder.CloseElement();
                builder.CloseElement();
                // The badge is positioned in the card's top-right corner by the .account-card
                // .badge rule in PageStyles.
                if (account.IsDefault)
                {
                    builder.AddMarkupContent(75, "<span class=\"badge badge-primary\">Default</span>");
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Transactions
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "section");
            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "section-header");
            builder.AddMarkupContent(80, "<h2>Transactions</h2>");
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "filters");
            builder.OpenElement(83, "select");
            // Together, value, onchange and SetUpdatesAttributeName form a two-way binding. The
            // browser returns the chosen option as a string, which is stored in _statusFilter and
            // then triggers a reload of the transactions only, not of the accounts or the summary.
            builder.AddAttribute(84, "value", BindConverter.FormatValue(_statusFilter));
            builder.AddAttribute(85, "onchange", EventCallback.Factory.CreateBinder(this, new Func<string, Task>(async value =>
            {
                _statusFilter = value;
                await LoadTransactionsAsync();
            }), _statusFilter));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(86, "option");
            // The value attribute is added with no content, so choosing All Status yields an empty
            // string. LoadTransactionsAsync then omits the status parameter.
            builder.AddAttribute(87, "value");
            builder.AddContent(88, "All Status");
            builder.CloseElement();
            builder.OpenElement(89, "option");
            // Option values are the numeric Status codes: 0 unmatched, 1 matched, 3 excluded.
            // GetStatusText also names 2, but this list has no option for it.
            builder.AddAttribute(90, "value", "0");
            builder.AddContent(91, "Unmatched");
            builder.CloseElement();
            builder.OpenElement(92, "option");
            builder.AddAttribute(93, "value", "1");
            builder.AddContent(94, "Matched");
            builder.CloseElement();
            builder.OpenElement(95, "option");
            builder.AddAttribute(96, "value", "3");
            builder.AddContent(97, "Excluded");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "transactions-table");
            builder.OpenElement(100, "table");
            builder.AddMarkupContent(101, "<thead><tr><th>Date</th><th>Description</th><th>Reference</th><th>Amount</th><th>Status</th><th>Actions</th></tr></thead>");
            builder.OpenElement(102, "tbody");
            // This row appears both when the API returns no transactions and after a failed load,
            // because both leave _transactions empty.
            if (!_transactions.Any())
            {
                builder.AddMarkupContent(103, "<tr><td colspan=\"6\" class=\"empty-state\">No transactions found</td></tr>");
            }
            else
            {
                foreach (var tx in _transactions)
                {
                    builder.OpenElement(104, "tr");
                    // Type 1 gives the row the debit class; any other Type gives no row class.
                    builder.AddAttribute(105, "class", tx.Type == 1 ? "debit" : "");
                    builder.OpenElement(106, "td");
                    builder.AddContent(107, tx.TransactionDate.ToString("dd MMM yyyy"));
                    builder.CloseElement();
                    builder.OpenElement(108, "td");
                    builder.AddContent(109, tx.Description);
                    builder.CloseElement();
                    builder.OpenElement(110, "td");
                    builder.AddContent(111, tx.Reference ?? "-");
                    builder.CloseElement();
                    builder.OpenElement(112, "td");
                    // The sign and the colour come from Type, not from the sign of Amount, and
                    // Math.Abs drops any sign the number carries. For example, Type 1 with Amount
                    // -25.5 shows -£25.50, Type 1 with 25.5 also shows -£25.50, and Type 0 with 40
                    // shows +£40.00. Any Type other than 0 is drawn as a debit.
                    builder.AddAttribute(113, "class", tx.Type == 0 ? "amount-credit" : "amount-debit");
                    builder.AddContent(114, tx.Type == 0 ? "+" : "-");
                    builder.AddMarkupContent(115, "£");
                    builder.AddContent(116, Math.Abs(tx.Amount).ToString("N2"));
                    builder.CloseElement();
                    builder.OpenElement(117, "td");
                    builder.OpenElement(118, "span");
                    // The CSS class and the label are looked up separately, so status 2 gets the
                    // unmatched colour with the text Partial.
                    builder.AddAttribute(119, "class", "status-badge status-" + GetStatusClass(tx.Status));
                    builder.AddContent(120, GetStatusText(tx.Status));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(121, "td");
                    builder.AddAttribute(122, "class", "actions-cell");
                    // The actions depend on Status. Unmatched rows can be matched or excluded,
                    // matched rows show their order ID with an Unmatch button, and excluded rows
                    // show their note with a Restore button. Any other status leaves the cell
                    // empty.
                    if (tx.Status == 0)
                    {
                        builder.OpenElement(123, "button");
                        builder.AddAttribute(124, "class", "btn-sm btn-primary");
                        builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowMatchDialog(tx)));
                        builder.AddContent(126, "Match");
                        builder.CloseElement();
                        builder.OpenElement(127, "button");
                        builder.AddAttribute(128, "class", "btn-sm btn-secondary");
                        builder.AddAttribute(129, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExcludeTransaction(tx)));
                        builder.AddContent(130, "Exclude");
                        builder.CloseElement();
                    }
                    else if (tx.Status == 1)
                    {
                        builder.OpenElement(131, "span");
                        builder.AddAttribute(132, "class", "matched-order");
                        builder.AddContent(133, "Order: ");
                        builder.AddContent(134, tx.MatchedOrderId);
                        builder.CloseElement();
                        builder.OpenElement(135, "button");
                        builder.AddAttribute(136, "class", "btn-sm btn-secondary");
                        builder.AddAttribute(137, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UnmatchTransaction(tx)));
                        builder.AddContent(138, "Unmatch");
                        builder.CloseElement();
                    }
                    else if (tx.Status == 3)
                    {
                        builder.OpenElement(139, "span");
                        builder.AddAttribute(140, "class", "excluded-note");
                        builder.AddAttribute(141, "title", tx.Notes);
                        // Notes longer than 20 characters show their first 20 characters plus an
                        // ellipsis, with the full text in the title tooltip. For null notes the
                        // lifted comparison is false, so null is rendered, which shows nothing.
                        builder.AddContent(142, tx.Notes?.Length > 20 ? tx.Notes.Substring(0, 20) + "..." : tx.Notes);
                        builder.CloseElement();
                        builder.OpenElement(143, "button");
                        builder.AddAttribute(144, "class", "btn-sm btn-secondary");
                        // Restore calls the same unmatch endpoint as the Unmatch button. This page
                        // sets no status itself; the row's new status comes from the reload.
                        builder.AddAttribute(145, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UnmatchTransaction(tx)));
                        builder.AddContent(146, "Restore");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Each dialog is drawn only while its own flag is true, so closing one removes its markup
        // and any unbound input state. The three flags are independent of each other.
        if (_showMatchDialog)
        {
            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "dialog-overlay");
            // Clicking the dark overlay closes the dialog. The inner dialog stops onclick from
            // propagating, so clicks inside it never reach the overlay's handler.
            builder.AddAttribute(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMatchDialog));
            builder.OpenElement(150, "div");
            builder.AddAttribute(151, "class", "dialog");
            builder.AddEventStopPropagationAttribute(152, "onclick", true);

            builder.OpenElement(153, "div");
            builder.AddAttribute(154, "class", "dialog-header");
            builder.AddMarkupContent(155, "<h2>Match Transaction</h2>");
            builder.OpenElement(156, "button");
            builder.AddAttribute(157, "class", "btn-close");
            builder.AddAttribute(158, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMatchDialog));
            builder.AddMarkupContent(159, "<span class=\"material-icons\">close</span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(160, "div");
            builder.AddAttribute(161, "class", "dialog-body");
            builder.OpenElement(162, "div");
            builder.AddAttribute(163, "class", "match-transaction-info");
            builder.OpenElement(164, "p");
            builder.OpenElement(165, "strong");
            builder.AddContent(166, _matchingTransaction?.Description);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(167, "p");
            builder.AddMarkupContent(168, "Amount: £");
            // This line shows the signed Amount without Math.Abs, unlike the table, so a negative
            // amount appears with its minus sign after the pound sign.
            builder.AddContent(169, _matchingTransaction?.Amount.ToString("N2"));
            builder.CloseElement();
            builder.OpenElement(170, "p");
            builder.AddContent(171, "Date: ");
            builder.AddContent(172, _matchingTransaction?.TransactionDate.ToString("dd MMM yyyy"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(173, "div");
            builder.AddAttribute(174, "class", "form-group");
            builder.AddMarkupContent(175, "<label>Order ID</label>");
            builder.OpenElement(176, "input");
            builder.AddAttribute(177, "type", "text");
            builder.AddAttribute(178, "placeholder", "e.g., ORD-1001");
            builder.AddAttribute(179, "value", BindConverter.FormatValue(_matchOrderId));
            // onchange fires when the edited value is committed, typically when the user leaves
            // the field. So _matchOrderId, and with it the Match button's disabled state, updates
            // then rather than on each keystroke.
            builder.AddAttribute(180, "onchange", EventCallback.Factory.CreateBinder(this, value => _matchOrderId = value, _matchOrderId));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(181, "div");
            builder.AddAttribute(182, "class", "form-group");
            builder.AddMarkupContent(183, "<label>Notes (optional)</label>");
            builder.OpenElement(184, "textarea");
            builder.AddAttribute(185, "placeholder", "Additional notes...");
            builder.AddAttribute(186, "value", BindConverter.FormatValue(_matchNotes));
            builder.AddAttribute(187, "onchange", EventCallback.Factory.CreateBinder(this, value => _matchNotes = value, _matchNotes));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(188, "div");
            builder.AddAttribute(189, "class", "dialog-footer");
            builder.OpenElement(190, "button");
            builder.AddAttribute(191, "class", "btn-secondary");
            builder.AddAttribute(192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMatchDialog));
            builder.AddContent(193, "Cancel");
            builder.CloseElement();
            builder.OpenElement(194, "button");
            builder.AddAttribute(195, "class", "btn-primary");
            builder.AddAttribute(196, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MatchTransaction));
            // A false bool makes Blazor leave out the disabled attribute entirely; true renders
            // it.
            builder.AddAttribute(197, "disabled", string.IsNullOrEmpty(_matchOrderId));
            builder.AddContent(198, "Match Transaction");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        if (_showImportDialog)
        {
            builder.OpenElement(199, "div");
            builder.AddAttribute(200, "class", "dialog-overlay");
            // Same close-on-overlay pattern as the match dialog, with stop-propagation on the
            // inner box at the next sequence numbers.
            builder.AddAttribute(201, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseImportDialog));
            builder.OpenElement(202, "div");
            builder.AddAttribute(203, "class", "dialog dialog-lg");
            builder.AddEventStopPropagationAttribute(204, "onclick", true);

            builder.OpenElement(205, "div");
            builder.AddAttribute(206, "class", "dialog-header");
            builder.AddMarkupContent(207, "<h2>Import Bank Statement</h2>");
            builder.OpenElement(208, "button");
            builder.AddAttribute(209, "class", "btn-close");
            builder.AddAttribute(210, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseImportDialog));
            builder.AddMarkupContent(211, "<span class=\"material-icons\">close</span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(212, "div");
            builder.AddAttribute(213, "class", "dialog-body");

            builder.OpenElement(214, "div");
            builder.AddAttribute(215, "class", "form-group");
            builder.AddMarkupContent(216, "<label>Bank Account</label>");
            builder.OpenElement(217, "select");
            // The select starts on the account Id set by ShowImportDialog. The empty placeholder
            // option lets the user clear the choice, which disables Import.
            builder.AddAttribute(218, "value", BindConverter.FormatValue(_importAccountId));
            builder.AddAttribute(219, "onchange", EventCallback.Factory.CreateBinder(this, value => _importAccountId = value, _importAccountId));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(220, "option");
            builder.AddAttribute(221, "value");
            builder.AddContent(222, "Select account...");
            builder.CloseElement();
            foreach (var account in _accounts)
            {
                builder.OpenElement(223, "option");
                builder.AddAttribute(224, "value", account.Id);
                builder.AddContent(225, account.Name);
                builder.AddContent(226, " (");
                builder.AddContent(227, account.AccountNumber);
                builder.AddContent(228, ")");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(229, "div");
            builder.AddAttribute(230, "class", "form-group");
            builder.AddMarkupContent(231, "<label>Statement File (CSV)</label>");
            builder.OpenElement(232, "div");
            builder.AddAttribute(233, "class", "file-upload");
            // InputFile raises OnChange with the chosen file, and HandleFileUpload parses it at
            // once. accept is passed through to the file input, where it filters the browser's
            // picker to .csv names.
            builder.OpenComponent<InputFile>(234);
            builder.AddComponentParameter(235, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleFileUpload));
            builder.AddComponentParameter(236, "accept", ".csv");
            builder.CloseComponent();
            if (_importFile != null)
            {
                builder.OpenElement(237, "span");
                builder.AddAttribute(238, "class", "file-name");
                builder.AddMarkupContent(239, "<span class=\"material-icons\">description</span>\n                                ");
                builder.AddContent(240, _importFile.Name);
                builder.AddContent(241, " (");
                // Size is the length of the file in bytes as reported by the browser, shown before
                // any reading is done.
                builder.AddContent(242, _importFile.Size);
                builder.AddMarkupContent(243, " bytes)");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(244, "<span class=\"file-hint\">Select a CSV file to import</span>");
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(245, "div");
            builder.AddAttribute(246, "class", "form-group");
            builder.AddMarkupContent(247, "<label>Date Format</label>");
            builder.OpenElement(248, "select");
            builder.AddAttribute(249, "value", BindConverter.FormatValue(_importDateFormat));
            builder.AddAttribute(250, "onchange", EventCallback.Factory.CreateBinder(this, value => _importDateFormat = value, _importDateFormat));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(251, "option");
            builder.AddAttribute(252, "value", "dd/MM/yyyy");
            builder.AddContent(253, "DD/MM/YYYY");
            builder.CloseElement();
            builder.OpenElement(254, "option");
            builder.AddAttribute(255, "value", "MM/dd/yyyy");
            builder.AddContent(256, "MM/DD/YYYY");
            builder.CloseElement();
            builder.OpenElement(257, "option");
            builder.AddAttribute(258, "value", "yyyy-MM-dd");
            builder.AddContent(259, "YYYY-MM-DD");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The preview block appears only once at least one line has parsed into a row. The
            // count paragraph below reports the full number of rows.
            if (_importPreview.Any())
            {
                builder.OpenElement(260, "div");
                builder.AddAttribute(261, "class", "import-preview");
                builder.AddMarkupContent(262, "<label>Preview (first 5 rows)</label>");
                builder.OpenElement(263, "table");
                builder.AddAttribute(264, "class", "preview-table");
                builder.AddMarkupContent(265, "<thead><tr><th>Date</th><th>Description</th><th>Amount</th></tr></thead>");
                builder.OpenElement(266, "tbody");
                // Only the first five rows are drawn here, while the count and the Import button
                // use every parsed row.
                foreach (var row in _importPreview.Take(5))
                {
                    builder.OpenElement(267, "tr");
                    builder.OpenElement(268, "td");
                    // Date is the raw text from the CSV, so it shows exactly as written in the
                    // file, whatever date format is selected.
                    builder.AddContent(269, row.Date);
                    builder.CloseElement();
                    builder.OpenElement(270, "td");
                    builder.AddContent(271, row.Description);
                    builder.CloseElement();
                    builder.OpenElement(272, "td");
                    builder.AddMarkupContent(273, "£");
                    // An amount field that failed to parse was stored as 0, so it shows here as
                    // £0.00.
                    builder.AddContent(274, row.Amount.ToString("N2"));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(275, "p");
                builder.AddAttribute(276, "class", "preview-count");
                builder.AddContent(277, _importPreview.Count);
                builder.AddContent(278, " transactions found");
                builder.CloseElement();
                builder.CloseElement();
            }

            if (_importError != null)
            {
                builder.OpenElement(279, "div");
                builder.AddAttribute(280, "class", "import-error");
                builder.AddMarkupContent(281, "<span class=\"material-icons\">error</span>\n                        ");
                builder.AddContent(282, _importError);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(283, "div");
            builder.AddAttribute(284, "class", "dialog-footer");
            builder.OpenElement(285, "button");
            builder.AddAttribute(286, "class", "btn-secondary");
            builder.AddAttribute(287, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseImportDialog));
            builder.AddContent(288, "Cancel");
            builder.CloseElement();
            builder.OpenElement(289, "button");
            builder.AddAttribute(290, "class", "btn-primary");
            builder.AddAttribute(291, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ImportTransactions));
            // Import stays disabled until the file has yielded at least one row and an account is
            // chosen. ImportTransactions relies on this and does not check either condition
            // itself.
            builder.AddAttribute(292, "disabled", !_importPreview.Any() || string.IsNullOrEmpty(_importAccountId));
            builder.AddMarkupContent(293, "\n                    Import ");
            builder.AddContent(294, _importPreview.Count);
            builder.AddMarkupContent(295, " Transactions\n                ");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        if (_showAccountDialog)
        {
            builder.OpenElement(296, "div");
            builder.AddAttribute(297, "class", "dialog-overlay");
            builder.AddAttribute(298, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAccountDialog));
            builder.OpenElement(299, "div");
            builder.AddAttribute(300, "class", "dialog");
            builder.AddEventStopPropagationAttribute(301, "onclick", true);

            builder.OpenElement(302, "div");
            builder.AddAttribute(303, "class", "dialog-header");
            builder.OpenElement(304, "h2");
            // The heading reads from _editingAccount, which ShowAccountDialog always sets to null
            // before opening.
            builder.AddContent(305, _editingAccount == null ? "Add Bank Account" : "Edit Bank Account");
            builder.CloseElement();
            builder.OpenElement(306, "button");
            builder.AddAttribute(307, "class", "btn-close");
            builder.AddAttribute(308, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAccountDialog));
            builder.AddMarkupContent(309, "<span class=\"material-icons\">close</span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(310, "div");
            builder.AddAttribute(311, "class", "dialog-body");

            builder.OpenElement(312, "div");
            builder.AddAttribute(313, "class", "form-group");
            builder.AddMarkupContent(314, "<label>Account Name</label>");
            builder.OpenElement(315, "input");
            builder.AddAttribute(316, "type", "text");
            builder.AddAttribute(317, "placeholder", "Main Business Account");
            builder.AddAttribute(318, "value", BindConverter.FormatValue(_accountForm.Name));
            // Each input writes straight into the matching _accountForm property when its change
            // is committed, so SaveAccount posts whatever these bindings last stored.
            builder.AddAttribute(319, "onchange", EventCallback.Factory.CreateBinder(this, value => _accountForm.Name = value, _accountForm.Name));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(320, "div");
            builder.AddAttribute(321, "class", "form-row");
            builder.OpenElement(322, "div");
            builder.AddAttribute(323, "class", "form-group");
            builder.AddMarkupContent(324, "<label>Account Number</label>");
            builder.OpenElement(325, "input");
            builder.AddAttribute(326, "type", "text");
            builder.AddAttribute(327, "placeholder", "12345678");
            builder.AddAttribute(328, "value", BindConverter.FormatValue(_accountForm.AccountNumber));
            builder.AddAttribute(329, "onchange", EventCallback.Factory.CreateBinder(this, value => _accountForm.AccountNumber = value, _accountForm.AccountNumber));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(330, "div");
            builder.AddAttribute(331, "class", "form-group");
            builder.AddMarkupContent(332, "<label>Sort Code</label>");
            builder.OpenElement(333, "input");
            builder.AddAttribute(334, "type", "text");
            builder.AddAttribute(335, "placeholder", "12-34-56");
            builder.AddAttribute(336, "value", BindConverter.FormatValue(_accountForm.SortCode));
            builder.AddAttribute(337, "onchange", EventCallback.Factory.CreateBinder(this, value => _accountForm.SortCode = value, _accountForm.SortCode));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(338, "div");
            builder.AddAttribute(339, "class", "form-group");
            builder.AddMarkupContent(340, "<label>Currency</label>");
            builder.OpenElement(341, "select");
            // The select shows GBP for a fresh form, because both ShowAccountDialog and the model
            // default set Currency to "GBP".
            builder.AddAttribute(342, "value", BindConverter.FormatValue(_accountForm.Currency));
            builder.AddAttribute(343, "onchange", EventCallback.Factory.CreateBinder(this, value => _accountForm.Currency = value, _accountForm.Currency));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(344, "option");
            builder.AddAttribute(345, "value", "GBP");
            builder.AddMarkupContent(346, "GBP (£)");
            builder.CloseElement();
            builder.OpenElement(347, "option");
            builder.AddAttribute(348, "value", "USD");
            builder.AddContent(349, "USD ($)");
            builder.CloseElement();
            builder.OpenElement(350, "option");
            builder.AddAttribute(351, "value", "EUR");
            builder.AddMarkupContent(352, "EUR (€)");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(353, "div");
            builder.AddAttribute(354, "class", "form-group");
            builder.OpenElement(355, "label");
            builder.AddAttribute(356, "class", "checkbox-label");
            builder.OpenElement(357, "input");
            builder.AddAttribute(358, "type", "checkbox");
            // The checkbox binds through the checked attribute with a bool binder, so
            // BindConverter turns the box's state into true or false for IsDefault.
            builder.AddAttribute(359, "checked", BindConverter.FormatValue(_accountForm.IsDefault));
            builder.AddAttribute(360, "onchange", EventCallback.Factory.CreateBinder(this, value => _accountForm.IsDefault = value, _accountForm.IsDefault));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(361, "\n                        Set as default account\n                    ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(362, "div");
            builder.AddAttribute(363, "class", "dialog-footer");
            builder.OpenElement(364, "button");
            builder.AddAttribute(365, "class", "btn-secondary");
            builder.AddAttribute(366, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAccountDialog));
            builder.AddContent(367, "Cancel");
            builder.CloseElement();
            builder.OpenElement(368, "button");
            builder.AddAttribute(369, "class", "btn-primary");
            builder.AddAttribute(370, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAccount));
            builder.AddContent(371, "Save Account");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        // The style block is emitted last on every render as raw markup. Its rules are not scoped
        // to the component and apply to matching classes anywhere in the document while the page
        // is shown.
        builder.AddMarkupContent(372, PageStyles);
    }

    /// <summary>
    /// Written as a raw string literal, so the CSS quotes need no escaping. The class names must
    /// match the strings written in BuildRenderTree, such as "status-" followed by the output of
    /// GetStatusClass.
    /// </summary>
    private const string PageStyles = """
<style>
    .admin-page {
        padding: 2rem;
        max-width: 1400px;
        margin: 0 auto;
    }

    .page-header {
        display: flex;
        justify-content: space-between;
        align-items: flex-start;
        margin-bottom: 2rem;
        flex-wrap: wrap;
        gap: 1rem;
    }

    .page-header h1 {
        margin: 0 0 0.5rem 0;
        font-size: 1.75rem;
    }

    .subtitle {
        color: var(--ss-text-secondary);
        margin: 0;
    }

    .header-actions {
        display: flex;
        gap: 1rem;
    }

    .btn-primary, .btn-secondary {
        display: inline-flex;
        align-items: center;
        gap: 0.5rem;
        padding: 0.75rem 1.25rem;
        border-radius: 6px;
        cursor: pointer;
        font-weight: 500;
        font-size: 0.875rem;
    }

    .btn-primary {
        background: var(--ss-accent-500);
        color: white;
        border: none;
    }

    .btn-secondary {
        background: transparent;
        border: 1px solid var(--ss-border-default);
        color: var(--ss-text-primary);
    }

    .summary-cards {
        display: grid;
        grid-template-columns: repeat(auto-fit, minmax(200px, 1fr));
        gap: 1rem;
        margin-bottom: 2rem;
    }

    .summary-card {
        background: var(--ss-bg-surface);
        border: 1px solid var(--ss-border-default);
        border-radius: 12px;
        padding: 1.25rem;
        display: flex;
        align-items: center;
        gap: 1rem;
    }

    .summary-card .material-icons {
        font-size: 2rem;
        color: var(--ss-text-secondary);
    }

    .summary-card.warning .material-icons { color: var(--ss-warning); }
    .summary-card.success .material-icons { color: var(--ss-success); }
    .summary-card.info .material-icons { color: var(--ss-accent-500); }

    .summary-value {
        font-size: 1.5rem;
        font-weight: 700;
    }

    .summary-label {
        font-size: 0.875rem;
        color: var(--ss-text-secondary);
    }

    .section {
        margin-bottom: 2rem;
    }

    .section h2 {
        font-size: 1.25rem;
        margin: 0 0 1rem 0;
    }

    .section-header {
        display: flex;
        justify-content: space-between;
        align-items: center;
        margin-bottom: 1rem;
    }

    .section-header h2 {
        margin: 0;
    }

    .filters select {
        padding: 0.5rem 1rem;
        background: var(--ss-bg-surface);
        border: 1px solid var(--ss-border-default);
        border-radius: 6px;
        color: var(--ss-text-primary);
    }

    .accounts-grid {
        display: grid;
        grid-template-columns: repeat(auto-fill, minmax(280px, 1fr));
        gap: 1rem;
    }

    .account-card {
        background: var(--ss-bg-surface);
        border: 2px solid var(--ss-border-default);
        border-radius: 12px;
        padding: 1rem;
        display: flex;
        align-items: flex-start;
        gap: 1rem;
        cursor: pointer;
        transition: all 0.2s;
        position: relative;
    }

    .account-card:hover {
        border-color: var(--ss-accent-500);
    }

    .account-card.selected {
        border-color: var(--ss-accent-500);
        background: rgba(0, 187, 255, 0.05);
    }

    .account-icon {
        width: 48px;
        height: 48px;
        background: var(--ss-bg-base);
        border-radius: 8px;
        display: flex;
        align-items: center;
        justify-content: center;
    }

    .account-icon .material-icons {
        font-size: 24px;
        color: var(--ss-accent-500);
    }

    .account-info h4 {
        margin: 0 0 0.25rem 0;
        font-size: 1rem;
    }

    .account-info p {
        margin: 0;
        font-size: 0.875rem;
        color: var(--ss-text-secondary);
    }

    .account-balance {
        font-weight: 600;
        color: var(--ss-text-primary) !important;
        margin-top: 0.5rem !important;
    }

    .account-card .badge {
        position: absolute;
        top: 0.75rem;
        right: 0.75rem;
    }

    .transactions-table {
        background: var(--ss-bg-surface);
        border: 1px solid var(--ss-border-default);
        border-radius: 12px;
        overflow: hidden;
    }

    .transactions-table table {
        width: 100%;
        border-collapse: collapse;
    }

    .transactions-table th,
    .transactions-table td {
        padding: 1rem;
        text-align: left;
        border-bottom: 1px solid var(--ss-border-default);
    }

    .transactions-table th {
        background: var(--ss-bg-base);
        font-weight: 600;
        font-size: 0.875rem;
        color: var(--ss-text-secondary);
    }

    .transactions-table tbody tr:last-child td {
        border-bottom: none;
    }

    .transactions-table tbody tr:hover {
        background: var(--ss-bg-base);
    }

    .amount-credit { color: var(--ss-success); font-weight: 600; }
    .amount-debit { color: var(--ss-error); font-weight: 600; }

    .status-badge {
        display: inline-block;
        padding: 0.25rem 0.5rem;
        border-radius: 4px;
        font-size: 0.75rem;
        font-weight: 500;
    }

    .status-unmatched { background: rgba(234, 179, 8, 0.2); color: #d97706; }
    .status-matched { background: rgba(16, 185, 129, 0.2); color: var(--ss-success); }
    .status-excluded { background: var(--ss-bg-base); color: var(--ss-text-secondary); }

    .actions-cell {
        display: flex;
        align-items: center;
        gap: 0.5rem;
    }

    .btn-sm {
        padding: 0.375rem 0.75rem;
        font-size: 0.8rem;
        border-radius: 4px;
        cursor: pointer;
    }

    .btn-sm.btn-primary {
        background: var(--ss-accent-500);
        color: white;
        border: none;
    }

    .btn-sm.btn-secondary {
        background: transparent;
        border: 1px solid var(--ss-border-default);
        color: var(--ss-text-secondary);
    }

    .matched-order, .excluded-note {
        font-size: 0.8rem;
        color: var(--ss-text-secondary);
    }

    .empty-state {
        text-align: center;
        color: var(--ss-text-secondary);
        padding: 2rem !important;
    }

    .badge {
        padding: 0.25rem 0.5rem;
        border-radius: 4px;
        font-size: 0.75rem;
        font-weight: 500;
    }

    .badge-primary {
        background: var(--ss-accent-500);
        color: white;
    }

    /* Dialog */
    .dialog-overlay {
        position: fixed;
        inset: 0;
        background: rgba(0, 0, 0, 0.5);
        display: flex;
        align-items: center;
        justify-content: center;
        z-index: 1000;
    }

    .dialog {
        background: var(--ss-bg-surface);
        border-radius: 12px;
        width: 90%;
        max-width: 500px;
    }

    .dialog-header {
        display: flex;
        justify-content: space-between;
        align-items: center;
        padding: 1.5rem;
        border-bottom: 1px solid var(--ss-border-default);
    }

    .dialog-header h2 {
        margin: 0;
        font-size: 1.25rem;
    }

    .btn-close {
        background: transparent;
        border: none;
        color: var(--ss-text-secondary);
        cursor: pointer;
    }

    .dialog-body {
        padding: 1.5rem;
    }

    .match-transaction-info {
        background: var(--ss-bg-base);
        padding: 1rem;
        border-radius: 8px;
        margin-bottom: 1rem;
    }

    .match-transaction-info p {
        margin: 0.25rem 0;
        font-size: 0.875rem;
    }

    .form-group {
        margin-bottom: 1rem;
    }

    .form-group label {
        display: block;
        margin-bottom: 0.5rem;
        font-weight: 500;
        font-size: 0.875rem;
    }

    .form-group input,
    .form-group textarea {
        width: 100%;
        padding: 0.625rem 0.75rem;
        background: var(--ss-bg-base);
        border: 1px solid var(--ss-border-default);
        border-radius: 6px;
        color: var(--ss-text-primary);
    }

    .dialog-footer {
        display: flex;
        justify-content: flex-end;
        gap: 1rem;
        padding: 1.5rem;
        border-top: 1px solid var(--ss-border-default);
    }

    .loading-state {
        text-align: center;
        padding: 4rem 2rem;
    }

    .spinner {
        width: 40px;
        height: 40px;
        border: 3px solid var(--ss-border-default);
        border-top-color: var(--ss-accent-500);
        border-radius: 50%;
        animation: spin 1s linear infinite;
        margin: 0 auto 1rem;
    }

    @keyframes spin {
        to { transform: rotate(360deg); }
    }

    /* Import dialog styles */
    .file-upload { padding: 1rem; border: 2px dashed var(--ss-border-default); border-radius: 8px; text-align: center; }
    .file-name { display: flex; align-items: center; gap: 0.5rem; justify-content: center; color: var(--ss-text-primary); }
    .file-hint { color: var(--ss-text-secondary); font-size: 0.875rem; }
    .import-preview { margin-top: 1rem; }
    .import-preview label { display: block; margin-bottom: 0.5rem; font-weight: 600; }
    .preview-table { width: 100%; border-collapse: collapse; font-size: 0.875rem; }
    .preview-table th, .preview-table td { padding: 0.5rem; text-align: left; border-bottom: 1px solid var(--ss-border-default); }
    .preview-table th { background: var(--ss-bg-base); font-weight: 600; }
    .preview-count { margin-top: 0.5rem; font-size: 0.8rem; color: var(--ss-text-secondary); }
    .import-error { display: flex; align-items: center; gap: 0.5rem; padding: 1rem; background: rgba(239, 68, 68, 0.1); color: #dc2626; border-radius: 6px; margin-top: 1rem; }

    /* Account dialog styles */
    .form-row { display: grid; grid-template-columns: 1fr 1fr; gap: 1rem; }
    .checkbox-label { display: flex !important; align-items: center; gap: 0.5rem; cursor: pointer; }
    .checkbox-label input { width: auto; }
</style>
""";

    /// <summary>
    /// Runs once when the component first initialises. The first render has already happened with
    /// _isLoading true, and Blazor renders again when this task completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadDataAsync();
    }

    /// <summary>
    /// Reloads accounts and summary, then transactions, in that order, because transactions are
    /// filtered by the account chosen here. The spinner shows for the whole call. Any failure is
    /// shown as an error notice and leaves whatever lists were already loaded.
    /// </summary>
    private async Task LoadDataAsync()
    {
        _isLoading = true;
        try
        {
            // using disposes the client when the try block ends. IHttpClientFactory pools the
            // underlying handlers, so a new client per call does not open a fresh connection each
            // time.
            using var http = HttpClientFactory.CreateClient("LocalApi");

            // GetFromJsonAsync throws on a non-success status code or on malformed JSON, which
            // lands in the catch below. A literal JSON null returns null, which ?? turns into an
            // empty list.
            var accounts = await http.GetFromJsonAsync<List<BankAccountModel>>("/api/bankreconciliation/accounts");
            _accounts = accounts ?? new List<BankAccountModel>();

            // This request carries neither the selected account nor the status filter, so the
            // cards do not change when either one changes.
            var summary = await http.GetFromJsonAsync<SummaryModel>("/api/bankreconciliation/summary");
            _summary = summary ?? new SummaryModel();

            // An account is picked only when none is chosen yet: the first with IsDefault set,
            // otherwise the first in the list. For example, accounts A (not default) and B
            // (default) select B, and if neither is default A is selected. Later reloads keep
            // whatever the user chose.
            if (_accounts.Any() && string.IsNullOrEmpty(_selectedAccountId))
            {
                _selectedAccountId = _accounts.FirstOrDefault(a => a.IsDefault)?.Id ?? _accounts.First().Id;
            }

            // LoadTransactionsAsync has its own catch, so a transactions failure never reaches the
            // catch below.
            await LoadTransactionsAsync();
        }
        catch (Exception ex)
        {
            // If the accounts or summary request fails, LoadTransactionsAsync is skipped for this
            // call, and the transaction list keeps its previous contents.
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to load bank data: {ex.Message}");
        }
        finally
        {
            // The finally block clears the spinner on both success and failure, so the page never
            // stays in the loading state.
            _isLoading = false;
        }
    }

    /// <summary>
    /// Builds the query from the selected account and the status filter, adding each one only when
    /// it is non-empty. For example, account a1 with filter "0" gives
    /// /api/bankreconciliation/transactions?accountId=a1&amp;status=0, while no account and an
    /// empty filter give the bare path. LoadDataAsync, SelectAccount and the status select all call
    /// it.
    /// </summary>
    private async Task LoadTransactionsAsync()
    {
        try
        {
            using var http = HttpClientFactory.CreateClient("LocalApi");
            var url = "/api/bankreconciliation/transactions";
            var queryParams = new List<string>();

            if (!string.IsNullOrEmpty(_selectedAccountId))
                queryParams.Add($"accountId={_selectedAccountId}");
            if (!string.IsNullOrEmpty(_statusFilter))
                queryParams.Add($"status={_statusFilter}");

            if (queryParams.Any())
                url += "?" + string.Join("&", queryParams);

            var transactions = await http.GetFromJsonAsync<List<TransactionModel>>(url);
            // A null JSON body becomes an empty list, which shows the "No transactions found" row.
            _transactions = transactions ?? new List<TransactionModel>();
        }
        catch (Exception ex)
        {
            // The previous account's or filter's rows are not left on screen as if current.
            _transactions = new List<TransactionModel>();
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to load transactions: {ex.Message}");
        }
    }

    /// <summary>
    /// Reloads only the transaction list: the accounts and summary keep their current values. No
    /// spinner shows, because _isLoading is not touched.
    /// </summary>
    private async Task SelectAccount(string accountId)
    {
        _selectedAccountId = accountId;
        await LoadTransactionsAsync();
    }

    /// <summary>
    /// Maps Status to the CSS suffix used after "status-". Both 2 and any unknown value fall back
    /// to the unmatched colour, so only three status classes exist.
    /// </summary>
    private string GetStatusClass(int status) => status switch
    {
        0 => "unmatched",
        1 => "matched",
        3 => "excluded",
        _ => "unmatched"
    };

    /// <summary>
    /// Gives the label for the status badge. Unlike GetStatusClass, it names 2 Partial and shows
    /// Unknown for any value outside 0 to 3.
    /// </summary>
    private string GetStatusText(int status) => status switch
    {
        0 => "Unmatched",
        1 => "Matched",
        2 => "Partial",
        3 => "Excluded",
        _ => "Unknown"
    };

    /// <summary>
    /// Opens the dialog for tx, prefilling the order ID with its Reference (or an empty string when
    /// that is null) and clearing any old notes. Only unmatched rows have a Match button that leads
    /// here.
    /// </summary>
    private void ShowMatchDialog(TransactionModel tx)
    {
        _matchingTransaction = tx;
        _matchOrderId = tx.Reference ?? "";
        _matchNotes = "";
        _showMatchDialog = true;
    }

    /// <summary>
    /// Leaves _matchOrderId and _matchNotes as they were; ShowMatchDialog resets both the next time
    /// the dialog opens.
    /// </summary>
    private void CloseMatchDialog()
    {
        _showMatchDialog = false;
        _matchingTransaction = null;
    }

    private async Task MatchTransaction()
    {
        // Returns without posting when no transaction is set or the order ID is empty, which is
        // the same condition that disables the button.
        if (_matchingTransaction == null || string.IsNullOrEmpty(_matchOrderId)) return;

        try
        {
            using var http = HttpClientFactory.CreateClient("LocalApi");
            // A 4xx or 5xx reply throws like a network failure: both skip the reload, leave the
            // dialog open and say why.
            var response = await http.PostAsJsonAsync($"/api/bankreconciliation/transactions/{_matchingTransaction.Id}/match", new
            {
                OrderId = _matchOrderId,
                Notes = _matchNotes
            });
            response.EnsureSuccessStatusCode();

            // The data is reloaded before the dialog closes. LoadDataAsync catches its own errors,
            // so once the post has succeeded the dialog closes even if the reload fails.
            await LoadDataAsync();
            CloseMatchDialog();
        }
        catch (Exception ex)
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to match transaction: {ex.Message}");
        }
    }

    /// <summary>
    /// Excludes the row at once, with no prompt, sending the fixed Reason text in the JSON body. On
    /// success the full reload shows the row as the API now reports it. On failure the list is left
    /// as it was and an error notice appears.
    /// </summary>
    private async Task ExcludeTransaction(TransactionModel tx)
    {
        try
        {
            using var http = HttpClientFactory.CreateClient("LocalApi");
            (await http.PostAsJsonAsync($"/api/bankreconciliation/transactions/{tx.Id}/exclude", new { Reason = "Excluded by user" })).EnsureSuccessStatusCode();
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to exclude transaction: {ex.Message}");
        }
    }

    /// <summary>
    /// Used by both the Unmatch button on matched rows and the Restore button on excluded rows. It
    /// posts with null content to the unmatch endpoint, and on a success status reloads accounts,
    /// summary and transactions.
    /// </summary>
    private async Task UnmatchTransaction(TransactionModel tx)
    {
        try
        {
            using var http = HttpClientFactory.CreateClient("LocalApi");
            (await http.PostAsync($"/api/bankreconciliation/transactions/{tx.Id}/unmatch", null)).EnsureSuccessStatusCode();
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to update transaction: {ex.Message}");
        }
    }

    /// <summary>
    /// Resets every import field for a fresh start. The account defaults to the first one in the
    /// list, not to the default account the page selects, and to an empty string when there are no
    /// accounts.
    /// </summary>
    private void ShowImportDialog()
    {
        _showImportDialog = true;
        _importAccountId = _accounts.FirstOrDefault()?.Id ?? "";
        _importDateFormat = "dd/MM/yyyy";
        _importFile = null;
        _importPreview.Clear();
        _importError = null;
    }

    /// <summary>
    /// Leaves the account and date format as they are; ShowImportDialog resets both on the next
    /// open.
    /// </summary>
    private void CloseImportDialog()
    {
        _showImportDialog = false;
        _importFile = null;
        _importPreview.Clear();
        _importError = null;
    }

    /// <summary>
    /// Reads the whole chosen file into memory and builds the preview rows from it. Each new
    /// selection starts from a cleared preview and error, so rows from an earlier file never mix
    /// in.
    /// </summary>
    private async Task HandleFileUpload(InputFileChangeEventArgs e)
    {
        _importFile = e.File;
        _importPreview.Clear();
        _importError = null;

        try
        {
            // 512000 is the largest size in bytes the stream will accept. A bigger file makes the
            // read throw before any parsing starts, so it ends in the catch with an empty preview.
            using var stream = _importFile.OpenReadStream(512000);
            using var reader = new StreamReader(stream);
            var content = await reader.ReadToEndAsync();

            // Splitting on \n and dropping empty entries removes blank lines. The first remaining
            // line is treated as the header and skipped, whatever it contains.
            var lines = content.Split('\n', StringSplitOptions.RemoveEmptyEntries).Skip(1); // Skip header
            foreach (var line in lines)
            {
                // Splits only on commas outside double quotes, so a quoted description may hold a
                // comma. Quotes are then trimmed from the ends of each field.
                var parts = Regex.Split(line, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                // Lines with fewer than three fields are skipped silently, and any fields after
                // the third are ignored. For example, x,"Coffee, milk",4.20 splits into three
                // fields because the inner comma has an odd number of quotes after it, giving
                // Description Coffee, milk and Amount 4.20.
                if (parts.Length >= 3)
                {
                    // decimal.TryParse uses the current culture. An amount it cannot read becomes
                    // 0 instead of dropping the row, so such a row is still counted and posted.
                    // Trim('"') strips quotes only at the ends of a field, not spaces.
                    _importPreview.Add(new ImportPreviewRow
                    {
                        Date = parts[0].Trim('"'),
                        Description = parts[1].Trim('"'),
                        Amount = decimal.TryParse(parts[2].Trim('"'), out var amt) ? amt : 0
                    });
                }
            }
        }
        catch (Exception ex)
        {
            // Any rows added before the failure stay in the preview. _importFile is still set, so
            // the file name shows beside the error.
            _importError = "Error reading file: " + ex.Message;
        }
    }

    /// <summary>
    /// Posts the previewed rows with the chosen account and date format; the local API adds them
    /// as unmatched transactions. Then closes the dialog and reloads the data; a refused or failed
    /// import keeps the dialog open with the error.
    /// </summary>
    private async Task ImportTransactions()
    {
        try
        {
            using var http = HttpClientFactory.CreateClient("LocalApi");
            // Rows is the whole preview list, with each Date as unparsed text. The JSON helpers
            // use web defaults, so the anonymous object's properties are sent in camel case.
            var response = await http.PostAsJsonAsync("/api/bankreconciliation/import", new
            {
                AccountId = _importAccountId,
                DateFormat = _importDateFormat,
                Rows = _importPreview
            });
            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            _importError = "Import failed: " + ex.Message;
            return;
        }

        // The preview and file are not cleared here; ShowImportDialog clears them the next time
        // the dialog opens.
        _showImportDialog = false;
        await LoadDataAsync();
    }

    /// <summary>
    /// Always opens in add mode, with a fresh form whose Currency is GBP, matching the first option
    /// in the currency select.
    /// </summary>
    private void ShowAccountDialog()
    {
        _showAccountDialog = true;
        _editingAccount = null;
        _accountForm = new BankAccountModel { Currency = "GBP" };
    }

    /// <summary>
    /// Keeps the form object until the next ShowAccountDialog replaces it.
    /// </summary>
    private void CloseAccountDialog()
    {
        _showAccountDialog = false;
        _editingAccount = null;
    }

    /// <summary>
    /// Posts a new account to the local API, which assigns its Id and, for a new default, clears
    /// the flag on the other accounts; the reload then shows the server's list.
    /// </summary>
    private async Task SaveAccount()
    {
        // In add mode the post must succeed before the dialog closes. On failure the code notifies
        // and returns, leaving the dialog open with its input intact.
        if (_editingAccount == null)
        {
            try
            {
                using var http = HttpClientFactory.CreateClient("LocalApi");
                (await http.PostAsJsonAsync("/api/bankreconciliation/accounts", _accountForm)).EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to save account: {ex.Message}");
                return;
            }
        }
        else
        {
            // First expects the edited account to still be in _accounts, and this lookup sits
            // outside any try. It copies the form values into the listed object, and the
            // LoadDataAsync call below then replaces _accounts with the API's list.
            var existing = _accounts.First(a => a.Id == _editingAccount.Id);
            existing.Name = _accountForm.Name;
            existing.AccountNumber = _accountForm.AccountNumber;
            existing.SortCode = _accountForm.SortCode;
            existing.Currency = _accountForm.Currency;
            existing.IsDefault = _accountForm.IsDefault;
        }

        // The dialog closes before the reload, so the render after the first await shows the
        // spinner without the dialog over it.
        _showAccountDialog = false;
        await LoadDataAsync();
    }

    /// <summary>
    /// Used both to read accounts and to post a new one, so a new account is sent with an empty Id
    /// and a CurrentBalance of 0. The web JSON defaults match property names regardless of case.
    /// The string defaults keep a fresh form's inputs from binding to null.
    /// </summary>
    private class BankAccountModel
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string AccountNumber { get; set; } = "";
        public string SortCode { get; set; } = "";
        public string Currency { get; set; } = "GBP";
        public bool IsDefault { get; set; }
        public decimal CurrentBalance { get; set; }
    }

    /// <summary>
    /// Type 0 is shown as a credit with a plus sign, and any other value as a debit. Status is 0
    /// unmatched, 1 matched, 2 partial or 3 excluded, as named by GetStatusText. Reference,
    /// MatchedOrderId and Notes may be null, and the rendering copes with that.
    /// </summary>
    private class TransactionModel
    {
        public string Id { get; set; } = "";
        public string BankAccountId { get; set; } = "";
        public DateTime TransactionDate { get; set; }
        public string Description { get; set; } = "";
        public string Reference { get; set; }
        public decimal Amount { get; set; }
        public int Type { get; set; }
        public int Status { get; set; }
        public string MatchedOrderId { get; set; }
        public string Notes { get; set; }
    }

    /// <summary>
    /// Filled from the summary endpoint; a null reply leaves every figure at zero.
    /// </summary>
    private class SummaryModel
    {
        public int TotalTransactions { get; set; }
        public int UnmatchedCount { get; set; }
        public int MatchedCount { get; set; }
        public int ExcludedCount { get; set; }
        public decimal TotalCredits { get; set; }
        public decimal TotalDebits { get; set; }
        public decimal UnmatchedCredits { get; set; }
    }

    /// <summary>
    /// One parsed CSV line, kept for the preview and posted unchanged as an import row. Date stays
    /// the raw text, and Amount is 0 when the field did not parse.
    /// </summary>
    private class ImportPreviewRow
    {
        public string Date { get; set; } = "";
        public string Description { get; set; } = "";
        public decimal Amount { get; set; }
    }
}
