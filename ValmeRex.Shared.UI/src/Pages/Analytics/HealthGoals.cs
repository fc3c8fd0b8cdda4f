/*
 * A Blazor page at /health-goals that requires authorization and shows one patient's health goals
 * in a table, each row with a delete button. The table's search box takes a patient id. Only text
 * that parses as a Guid triggers a fetch, and that fetch replaces the listed goals. Rendering
 * reads three fields (_items, _isLoading, _patientSearch), and the search and delete handlers
 * update them. Deleting asks for confirmation first, then calls the service and removes the row
 * locally without fetching again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ValmeRex.Services.DTOs;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Analytics;

[Microsoft.AspNetCore.Authorization.Authorize]
[Microsoft.AspNetCore.Authorization.Authorize]
[Microsoft.AspNetCore.Components.Route("/health-goals")]
public class HealthGoals : global::Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// Every visible label is looked up here by key, including the column headers and per-cell data
    /// labels built by the helper methods below.
    /// </summary>
    [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Microsoft.Extensions.Localization.IStringLocalizer<global::ValmeRex.Shared.UI.AppStrings> L { get; set; }
    [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::MudBlazor.IDialogService DialogService { get; set; }
    [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::MudBlazor.ISnackbar Snackbar { get; set; }
    [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::ValmeRex.Services.Interfaces.IHealthGoalService GoalService { get; set; }

    private const string EmptyIconSvg = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19.07 4.93l-1.41 1.41C19.1 7.79 20 9.79 20 12c0 4.42-3.58 8-8 8s-8-3.58-8-8c0-4.08 3.05-7.44 7-7.93v2.02C8.16 6.57 6 9.03 6 12c0 3.31 2.69 6 6 6s6-2.69 6-6c0-1.66-.67-3.16-1.76-4.24l-1.41 1.41C15.55 9.9 16 10.9 16 12c0 2.21-1.79 4-4 4s-4-1.79-4-4c0-1.86 1.28-3.41 3-3.86v2.14c-.6.35-1 .98-1 1.72 0 1.1.9 2 2 2s2-.9 2-2c0-.74-.4-1.38-1-1.72V2h-1C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10c0-2.76-1.12-5.26-2.93-7.07z\"/>";
    private const string DeleteIconSvg = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    /// <summary>
    /// Whitespace markup placed between table cells, shared by the header and the row templates.
    /// </summary>
    private const string CellSeparator = "\r\n                ";

    /// <summary>
    /// Each helper call takes three sequence numbers (sequence, +1, +2), so the literal numbers
    /// skip ahead to match. For example, the header cell at 17 uses 17 to 19, and the separator
    /// that follows uses 20.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageHeader>(0);
        __builder.AddComponentParameter(1, "Title", (string)L["HealthGoals"]);
        __builder.CloseComponent();
        __builder.AddMarkupContent(2, "\r\n\r\n");

        __builder.OpenComponent<MudCard>(3);
        __builder.AddAttribute(4, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(5);
            card.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<DataTable<PatientHealthGoalDto>>(7);
                // The row template runs once per goal, with the goal bound to context.
                content.AddComponentParameter(8, "Items", (IEnumerable<PatientHealthGoalDto>)_items);
                content.AddComponentParameter(9, "Loading", _isLoading);
                content.AddComponentParameter(10, "SearchTerm", _patientSearch);
                content.AddComponentParameter(11, "SearchTermChanged", EventCallback.Factory.Create<string>(this, OnHealthGoalsSearchChanged));
                content.AddComponentParameter(12, "SearchPlaceholder", (string)L["PatientId"]);
                content.AddComponentParameter(13, "CountLabel", (string)L["HealthGoals"]);
                // Shown with EmptyIcon when _items is empty, which includes the state before any
                // valid search.
                content.AddComponentParameter(14, "EmptyTitle", (string)L["NoRecordsFound"]);
                content.AddComponentParameter(15, "EmptyIcon", EmptyIconSvg);
                content.AddAttribute(16, "HeaderContent", (RenderFragment)(header =>
                {
                    AddHeaderCell(header, 17, "Patient");
                    header.AddMarkupContent(20, CellSeparator);
                    AddHeaderCell(header, 21, "Description");
                    header.AddMarkupContent(24, CellSeparator);
                    AddHeaderCell(header, 25, "GoalType");
                    header.AddMarkupContent(28, CellSeparator);
                    AddHeaderCell(header, 29, "TargetValue");
                    header.AddMarkupContent(32, CellSeparator);
                    AddHeaderCell(header, 33, "CurrentValue");
                    header.AddMarkupContent(36, CellSeparator);
                    AddHeaderCell(header, 37, "Status");
                    header.AddMarkupContent(40, CellSeparator);
                    AddHeaderCell(header, 41, "Actions");
                }));
                content.AddAttribute(44, "RowTemplate", (RenderFragment<PatientHealthGoalDto>)(context => row =>
                {
                    // AddRowCell at 45 takes 45 to 47, so content inside the cell starts at 48.
                    AddRowCell(row, 45, "Patient", cell => cell.AddContent(48, context.PatientName));
                    row.AddMarkupContent(49, CellSeparator);
                    AddRowCell(row, 50, "Description", cell => cell.AddContent(53, context.Description));
                    row.AddMarkupContent(54, CellSeparator);
                    AddRowCell(row, 55, "GoalType", cell => cell.AddContent(58, context.GoalType));
                    row.AddMarkupContent(59, CellSeparator);
                    AddRowCell(row, 60, "TargetValue", cell =>
                    {
                        cell.AddContent(63, context.TargetValue);
                        cell.AddContent(64, " ");
                        cell.AddContent(65, context.Unit);
                    });
                    row.AddMarkupContent(66, CellSeparator);
                    AddRowCell(row, 67, "CurrentValue", cell =>
                    {
                        cell.AddContent(70, context.CurrentValue);
                        cell.AddContent(71, " ");
                        cell.AddContent(72, context.Unit);
                    });
                    row.AddMarkupContent(73, CellSeparator);
                    AddRowCell(row, 74, "Status", cell =>
                    {
                        // Only the exact string "Achieved" gets the success pill. Any other
                        // status, null included, shows as in progress.
                        if (context.Status == "Achieved")
                        {
                            cell.OpenComponent<StatusPill>(77);
                            cell.AddComponentParameter(78, "Tone", StatusTone.Success);
                            cell.AddComponentParameter(79, "Label", (string)L["Achieved"]);
                            cell.CloseComponent();
                            return;
                        }
                        cell.OpenComponent<StatusPill>(80);
                        cell.AddComponentParameter(81, "Tone", StatusTone.Info);
                        cell.AddComponentParameter(82, "Label", (string)L["InProgress"]);
                        cell.CloseComponent();
                    });
                    row.AddMarkupContent(83, CellSeparator);
                    AddRowCell(row, 84, "Actions", cell =>
                    {
                        cell.OpenComponent<MudIconButton>(87);
                        cell.AddComponentParameter(88, "aria-label", L["Delete"]);
                        cell.AddComponentParameter(89, "title", L["Delete"]);
                        cell.AddComponentParameter(90, "Icon", DeleteIconSvg);
                        cell.AddComponentParameter(91, "Size", Size.Small);
                        cell.AddComponentParameter(92, "Color", Color.Error);
                        // The lambda captures this row's context, so each button deletes its own
                        // goal by id.
                        cell.AddComponentParameter(93, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)));
                        cell.CloseComponent();
                    });
                }));
                content.CloseComponent();
            }));
            card.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Builds a column header whose text is the localized value of labelKey, using sequence numbers
    /// sequence through sequence + 2.
    /// </summary>
    private void AddHeaderCell(RenderTreeBuilder builder, int sequence, string labelKey)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(cell => cell.AddContent(sequence + 2, (string)L[labelKey])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a data cell whose DataLabel is the localized column name and whose body is the given
    /// fragment, using sequence numbers sequence through sequence + 2.
    /// </summary>
    private void AddRowCell(RenderTreeBuilder builder, int sequence, string labelKey, RenderFragment cellContent)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddComponentParameter(sequence + 1, "DataLabel", (string)L[labelKey]);
        builder.AddAttribute(sequence + 2, "ChildContent", cellContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Starts empty and is replaced only after a successful fetch.
    /// </summary>
    private List<PatientHealthGoalDto> _items = new();
    private bool _isLoading;
    private string _patientSearch = "";

    /// <summary>
    /// The term is stored before validation, so the search box keeps whatever was typed even when
    /// it is rejected. For an invalid id, a warning appears and the current rows stay as they are.
    /// For a valid one, the page renders with the loading flag set while the service call runs,
    /// because an async EventCallback bound to this component re-renders at its first await and
    /// again when it finishes.
    /// </summary>
    private async Task OnHealthGoalsSearchChanged(string term)
    {
        _patientSearch = term;
        if (!Guid.TryParse(_patientSearch, out var pid)) { Snackbar.Add(L["InvalidPatientId"], Severity.Warning); return; }
        _isLoading = true;
        var result = await GoalService.GetPatientGoalsAsync(pid);
        // A successful result with a null Response clears the table. A failed result keeps the
        // previous rows and shows the error.
        if (result.Valid) _items = result.Response?.ToList() ?? new();
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        _isLoading = false;
    }

    /// <summary>
    /// Called from a row's delete button with that row's goal id.
    /// </summary>
    private async Task Delete(Guid id)
    {
        // The dialog receives the matching row's description, or null if no row has this id.
        // Declining stops here without calling the service.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, _items.FirstOrDefault(x => x.Id == id)?.Description)) return;
        var result = await GoalService.DeleteGoalAsync(id);
        // On success, every local row with this id is removed, so the table updates without a new
        // fetch. On failure, the rows stay and the error is shown.
        if (result.Valid) { _items.RemoveAll(x => x.Id == id); Snackbar.Add(L["Deleted"], Severity.Success); }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }
}
