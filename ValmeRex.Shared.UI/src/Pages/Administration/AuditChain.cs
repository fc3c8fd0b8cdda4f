/*
 * Renders an authorized page that lists audit chain entries in a table and lets the user check the
 * chain's integrity on demand. On initialization it calls Load, which asks the audit chain service
 * for entries and replaces the list only when the result is valid and non-null. BuildRenderTree
 * reads three fields: the entry list, the loading flag and the nullable integrity result. The
 * handlers only update these fields, and the page shows the change when it next renders. The
 * toolbar button runs VerifyIntegrity, whose outcome appears either as an alert above the table or
 * as an error snackbar.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValmeRex.Shared.UI.Pages.Administration;

[Authorize]
[Route("/audit-chain")]
public class AuditChain : ComponentBase
{
    /// <summary>
    /// Handed unchanged to the table as its EmptyIcon parameter, next to the localized EmptyTitle
    /// text.
    /// </summary>
    private const string EmptyIconSvg = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M17 7h-4v2h4c1.65 0 3 1.35 3 3s-1.35 3-3 3h-4v2h4c2.76 0 5-2.24 5-5s-2.24-5-5-5zm-6 8H7c-1.65 0-3-1.35-3-3s1.35-3 3-3h4V7H7c-2.76 0-5 2.24-5 5s2.24 5 5 5h4v-2zm-3-4h8v2H8z\"/>";

    /// <summary>
    /// True only while Load is awaiting the service; passed through as the table's Loading
    /// parameter.
    /// </summary>
    private bool _isLoading;
    /// <summary>
    /// Null means no check has succeeded yet, so no alert is drawn; true or false picks the success
    /// or error alert. A later failed check leaves the last value in place, because failures only
    /// raise a snackbar.
    /// </summary>
    private bool? _integrityResult;
    /// <summary>
    /// Starts empty so the table has a non-null item list before the first load finishes; an
    /// invalid load keeps the previous list.
    /// </summary>
    private List<AuditChainDto> _entries = new List<AuditChainDto>();

    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = default!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = default!;

    [Inject]
    private IAuditChainService Service { get; set; } = default!;

    /// <summary>
    /// Every sequence number is a fixed literal tied to its position in the code, so Blazor's
    /// diffing can match frames between renders. Numbers must stay unique within each builder or
    /// fragment, and gaps are harmless.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["AuditChain"]);
        builder.CloseComponent();

        // The alert exists only after VerifyIntegrity has stored a valid response.
        if (_integrityResult.HasValue)
        {
            var verified = _integrityResult.Value;
            builder.OpenComponent<MudAlert>(2);
            builder.AddComponentParameter(3, "Severity", verified ? Severity.Success : Severity.Error);
            builder.AddComponentParameter(4, "Class", "mb-4");
            // Child content is a fragment that picks one of two localized strings from the
            // captured verified flag.
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(alert =>
                alert.AddContent(6, (string)(verified ? L["IntegrityVerified"] : L["IntegrityCompromised"]))));
            builder.CloseComponent();
        }

        builder.OpenComponent<DataTable<AuditChainDto>>(7);
        builder.AddComponentParameter(8, "Items", (IEnumerable<AuditChainDto>)_entries);
        builder.AddComponentParameter(9, "Loading", _isLoading);
        builder.AddComponentParameter(10, "ShowSearch", false);
        builder.AddComponentParameter(11, "CountLabel", (string)L["AuditChain"]);
        builder.AddComponentParameter(12, "EmptyTitle", (string)L["NoRecordsFound"]);
        builder.AddComponentParameter(13, "EmptyIcon", EmptyIconSvg);
        // The table offers these row counts per page.
        builder.AddComponentParameter(14, "PageSizeOptions", new[] { 25, 50, 100 });

        builder.AddAttribute(15, "ToolbarActions", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<MudButton>(16);
            toolbar.AddComponentParameter(17, "Variant", Variant.Outlined);
            toolbar.AddComponentParameter(18, "Color", Color.Warning);
            // Passing this as the receiver makes the component re-render once the task returned by
            // VerifyIntegrity completes.
            toolbar.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, VerifyIntegrity));
            toolbar.AddAttribute(20, "ChildContent", (RenderFragment)(button =>
                button.AddContent(21, (string)L["VerifyIntegrity"])));
            toolbar.CloseComponent();
        }));

        builder.AddAttribute(22, "HeaderContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudTh>(23);
            header.AddAttribute(24, "ChildContent", (RenderFragment)(th => th.AddContent(25, (string)L["Sequence"])));
            header.CloseComponent();

            header.OpenComponent<MudTh>(27);
            header.AddAttribute(28, "ChildContent", (RenderFragment)(th => th.AddContent(29, (string)L["Timestamp"])));
            header.CloseComponent();

            header.OpenComponent<MudTh>(31);
            header.AddAttribute(32, "ChildContent", (RenderFragment)(th => th.AddContent(33, (string)L["Action"])));
            header.CloseComponent();

            header.OpenComponent<MudTh>(35);
            header.AddAttribute(36, "ChildContent", (RenderFragment)(th => th.AddContent(37, (string)L["EntityType"])));
            header.CloseComponent();

            header.OpenComponent<MudTh>(39);
            header.AddAttribute(40, "ChildContent", (RenderFragment)(th => th.AddContent(41, (string)L["PerformedBy"])));
            header.CloseComponent();

            header.OpenComponent<MudTh>(43);
            header.AddAttribute(44, "ChildContent", (RenderFragment)(th => th.AddContent(45, (string)L["Hash"])));
            header.CloseComponent();
        }));

        // The template is invoked once per item, with context holding the current entry. Each
        // cell's DataLabel repeats the matching header text.
        builder.AddAttribute(46, "RowTemplate", (RenderFragment<AuditChainDto>)(context => row =>
        {
            row.OpenComponent<MudTd>(47);
            row.AddComponentParameter(48, "DataLabel", (string)L["Sequence"]);
            row.AddAttribute(49, "ChildContent", (RenderFragment)(td => td.AddContent(50, context.SequenceNumber)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(52);
            row.AddComponentParameter(53, "DataLabel", (string)L["Timestamp"]);
            // "G" is the general date and long time pattern, formatted in the current culture.
            row.AddAttribute(54, "ChildContent", (RenderFragment)(td => td.AddContent(55, context.Timestamp.ToString("G"))));
            row.CloseComponent();

            row.OpenComponent<MudTd>(57);
            row.AddComponentParameter(58, "DataLabel", (string)L["Action"]);
            row.AddAttribute(59, "ChildContent", (RenderFragment)(td => td.AddContent(60, context.Action)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(62);
            row.AddComponentParameter(63, "DataLabel", (string)L["EntityType"]);
            row.AddAttribute(64, "ChildContent", (RenderFragment)(td => td.AddContent(65, context.EntityType)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(67);
            row.AddComponentParameter(68, "DataLabel", (string)L["PerformedBy"]);
            row.AddAttribute(69, "ChildContent", (RenderFragment)(td => td.AddContent(70, context.PerformedBy)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(72);
            row.AddComponentParameter(73, "DataLabel", (string)L["Hash"]);
            row.AddAttribute(74, "ChildContent", (RenderFragment)(td =>
            {
                td.OpenComponent<MudTooltip>(75);
                // The tooltip carries the full hash, while the cell shows only a shortened form.
                td.AddComponentParameter(76, "Text", context.CurrentHash);
                td.AddAttribute(77, "ChildContent", (RenderFragment)(tip =>
                {
                    tip.OpenElement(78, "code");
                    // A 64-character hash shows its first 12 characters plus "...". An 8-character
                    // hash shows all 8 plus "...", because Math.Min caps the substring length. A
                    // null or whitespace hash shows "-".
                    tip.AddContent(79, string.IsNullOrWhiteSpace(context.CurrentHash)
                        ? "-"
                        : context.CurrentHash.Substring(0, System.Math.Min(12, context.CurrentHash.Length)) + "...");
                    tip.CloseElement();
                }));
                td.CloseComponent();
            }));
            row.CloseComponent();
        }));

        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        await Load();
    }

    private async Task Load()
    {
        _isLoading = true;
        // All three filter arguments are null. CancellationToken.None means the request is never
        // cancelled from this page.
        var result = await Service.GetAuditChainAsync(null, null, null, CancellationToken.None);
        if (result.Valid && result.Response != null)
        {
            // Assigning a new list replaces the rows passed to the table on the next render.
            _entries = result.Response.ToList();
        }
        _isLoading = false;
    }

    private async Task VerifyIntegrity()
    {
        var result = await Service.VerifyChainIntegrityAsync(CancellationToken.None);
        if (result.Valid)
        {
            // Stores the service's verdict, which selects the alert severity and text in
            // BuildRenderTree.
            _integrityResult = result.Response;
        }
        else
        {
            // An invalid result leaves _integrityResult unchanged and reports the service's error
            // message instead.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }
}
