/*
 * Renders an administration page that lists disease programs in a paged table and edits one
 * program at a time in an inline form above it. OnInitializedAsync fills _programs from the
 * program service and raises _isLoading while it waits, and the table shows that flag. Add and
 * Edit put a working DTO in _editing and set _showForm; the form fields write into that DTO
 * through their ValueChanged callbacks. Save creates or updates depending on whether Id is
 * Guid.Empty, then fetches the whole list again. Delete asks for confirmation, calls the service
 * and removes the row locally, and both report their outcome in a snackbar.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Administration;

[Authorize]
[Authorize]
[Route("/disease-programs")]
public class DiseasePrograms : ComponentBase
{
    /// <summary>
    /// SVG inner markup handed to the DataTable as EmptyIcon, shown only in the table's empty
    /// state.
    /// </summary>
    private const string ProgramsIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M20,4H4C2.9,4,2,4.9,2,6v3h2V6h16v3h2V6C22,4.9,21.1,4,20,4z\"/><path d=\"M20,18H4v-3H2v3c0,1.1,0.9,2,2,2h16c1.1,0,2-0.9,2-2v-3h-2V18z\"/><path d=\"M14.89,7.55c-0.34-0.68-1.45-0.68-1.79,0L10,13.76l-1.11-2.21C8.72,11.21,8.38,11,8,11H2v2h5.38l1.72,3.45 C9.28,16.79,9.62,17,10,17s0.72-0.21,0.89-0.55L14,10.24l1.11,2.21C15.28,12.79,15.62,13,16,13h6v-2h-5.38L14.89,7.55z\"/></g></g>";

    [Inject]
    IDiseaseProgramService ProgramService { get; set; } = default!;
    [Inject]
    IDialogService DialogService { get; set; } = default!;
    [Inject]
    ISnackbar Snackbar { get; set; } = default!;
    /// <summary>
    /// Source of every visible label and message; the (string) casts elsewhere turn its
    /// LocalizedString into plain text for string-typed parameters.
    /// </summary>
    [Inject]
    IStringLocalizer<AppStrings> L { get; set; } = default!;

    /// <summary>
    /// Backing list for the table; it starts empty so the first render has rows to bind, is
    /// replaced whole on each load and is changed in place on delete.
    /// </summary>
    private List<DiseaseProgramDto> _programs = [];
    /// <summary>
    /// True only while GetProgramsAsync is awaited; passed to the table as Loading.
    /// </summary>
    private bool _isLoading;
    private bool _showForm;
    /// <summary>
    /// Working copy being edited, never a row object from _programs, so typing in the form leaves
    /// the table unchanged until a save succeeds and the list is fetched again.
    /// </summary>
    private DiseaseProgramDto? _editing;

    /// <summary>
    /// Hand-built render tree. The sequence numbers are fixed literals so Blazor's diff can match
    /// frames between renders; give any new frame its own literal instead of computing one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["DiseasePrograms"]);
        builder.CloseComponent();

        // The form renders only when both flags agree. Cancel clears _showForm but keeps _editing,
        // and the next Add or Edit replaces that object.
        if (_showForm && _editing is not null)
        {
            // Gets the _editing object itself as Key. Add and Edit each create a new object, so
            // the key changes every time the form opens, even when the same row is edited twice.
            builder.OpenComponent<RevealOnChange>(2);
            builder.AddComponentParameter(3, "Key", (object)_editing);
            builder.AddComponentParameter(4, "WhenShown", true);
            builder.CloseComponent();

            // Three fields sit in a grid of widths 4, 4 and 2 on sm and up, and each takes the
            // full row of 12 on xs.
            builder.OpenComponent<MudPaper>(6);
            builder.AddComponentParameter(7, "Class", "pa-4 mb-4");
            builder.AddComponentParameter(8, "Elevation", 2);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudGrid>(10);
                paper.AddAttribute(11, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(12);
                    grid.AddComponentParameter(13, "xs", 12);
                    grid.AddComponentParameter(14, "sm", 4);
                    grid.AddAttribute(15, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(16);
                        item.AddComponentParameter(17, "AutoFocus", true);
                        item.AddComponentParameter(18, "Variant", Variant.Outlined);
                        item.AddComponentParameter(19, "Label", (string)L["Name"]);
                        item.AddComponentParameter(20, "Required", true);
                        item.AddComponentParameter(21, "RequiredError", (string)L["Required"]);
                        // The null-forgiving operator is needed because the callback runs later.
                        // It relies on _editing staying set while the form is shown, and the shown
                        // code never resets it to null.
                        item.AddComponentParameter(22, "Value", _editing!.Name);
                        item.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editing!.Name = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(25);
                    grid.AddComponentParameter(26, "xs", 12);
                    grid.AddComponentParameter(27, "sm", 4);
                    grid.AddAttribute(28, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(29);
                        item.AddComponentParameter(30, "Variant", Variant.Outlined);
                        item.AddComponentParameter(31, "Label", (string)L["Description"]);
                        item.AddComponentParameter(32, "Value", _editing!.Description);
                        item.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editing!.Description = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(35);
                    grid.AddComponentParameter(36, "xs", 12);
                    grid.AddComponentParameter(37, "sm", 2);
                    grid.AddAttribute(38, "ChildContent", (RenderFragment)(item =>
                    {
                        // Nullable int lets the user clear the field, which stores null in
                        // DurationMonths.
                        item.OpenComponent<MudNumericField<int?>>(39);
                        item.AddComponentParameter(40, "Variant", Variant.Outlined);
                        item.AddComponentParameter(41, "Label", (string)L["DurationMonths"]);
                        item.AddComponentParameter(42, "Value", _editing!.DurationMonths);
                        item.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _editing!.DurationMonths = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                paper.CloseComponent();

                paper.OpenElement(45, "div");
                paper.AddAttribute(46, "class", "d-flex justify-end mt-4");

                paper.OpenComponent<MudButton>(47);
                paper.AddComponentParameter(48, "Variant", Variant.Outlined);
                // Only hides the form; nothing is sent and the copy in _editing is dropped.
                paper.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showForm = false));
                paper.AddComponentParameter(50, "Class", "me-2");
                paper.AddAttribute(51, "ChildContent", (RenderFragment)(button => button.AddContent(52, (string)L["Cancel"])));
                paper.CloseComponent();

                paper.OpenComponent<MudButton>(54);
                paper.AddComponentParameter(55, "Variant", Variant.Filled);
                paper.AddComponentParameter(56, "Color", Color.Primary);
                // Save decides between create and update and keeps the form open on failure.
                paper.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                paper.AddAttribute(58, "ChildContent", (RenderFragment)(button => button.AddContent(59, (string)L["Save"])));
                paper.CloseComponent();

                paper.CloseElement();
            }));
            builder.CloseComponent();
        }

        // Items is the live _programs list, so the RemoveAll in Delete shows on the next render
        // without a new fetch.
        builder.OpenComponent<DataTable<DiseaseProgramDto>>(60);
        builder.AddComponentParameter(61, "Items", (IEnumerable<DiseaseProgramDto>)_programs);
        builder.AddComponentParameter(62, "Loading", _isLoading);
        builder.AddComponentParameter(63, "ShowSearch", false);
        builder.AddComponentParameter(64, "CountLabel", (string)L["DiseasePrograms"]);
        builder.AddComponentParameter(65, "EmptyTitle", (string)L["NoRecordsFound"]);
        builder.AddComponentParameter(66, "EmptyIcon", ProgramsIcon);
        // Page-size choices offered to the user.
        builder.AddComponentParameter(67, "PageSizeOptions", new[] { 10, 25, 50 });
        builder.AddAttribute(68, "ToolbarActions", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<MudButton>(69);
            toolbar.AddComponentParameter(70, "Variant", Variant.Filled);
            toolbar.AddComponentParameter(71, "Color", Color.Primary);
            toolbar.AddComponentParameter(72, "StartIcon", Icons.Material.Filled.Add);
            // Same Add handler as the empty-state button further down, so a new program can be
            // started from either place.
            toolbar.AddComponentParameter(73, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
            toolbar.AddAttribute(74, "ChildContent", (RenderFragment)(button => button.AddContent(75, (string)L["Add"])));
            toolbar.CloseComponent();
        }));
        builder.AddAttribute(76, "HeaderContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudTh>(77);
            header.AddAttribute(78, "ChildContent", (RenderFragment)(th => th.AddContent(79, (string)L["Name"])));
            header.CloseComponent();

            header.OpenComponent<MudTh>(81);
            header.AddAttribute(82, "ChildContent", (RenderFragment)(th => th.AddContent(83, (string)L["Description"])));
            header.CloseComponent();

            header.OpenComponent<MudTh>(85);
            header.AddAttribute(86, "ChildContent", (RenderFragment)(th => th.AddContent(87, (string)L["DurationMonths"])));
            header.CloseComponent();

            header.OpenComponent<MudTh>(89);
            header.AddAttribute(90, "ChildContent", (RenderFragment)(th => th.AddContent(91, (string)L["EnrollmentCount"])));
            header.CloseComponent();

            header.OpenComponent<MudTh>(93);
            header.AddAttribute(94, "ChildContent", (RenderFragment)(th => th.AddContent(95, (string)L["Actions"])));
            header.CloseComponent();
        }));
        // context is the program for this row; the Edit and Delete lambdas capture it, so each
        // button acts on its own row.
        builder.AddAttribute(96, "RowTemplate", (RenderFragment<DiseaseProgramDto>)(context => row =>
        {
            row.OpenComponent<MudTd>(97);
            row.AddComponentParameter(98, "DataLabel", (string)L["Name"]);
            row.AddAttribute(99, "ChildContent", (RenderFragment)(td => td.AddContent(100, context.Name)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(102);
            row.AddComponentParameter(103, "DataLabel", (string)L["Description"]);
            row.AddAttribute(104, "ChildContent", (RenderFragment)(td => td.AddContent(105, context.Description)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(107);
            row.AddComponentParameter(108, "DataLabel", (string)L["DurationMonths"]);
            // The cast to object? lets a program with no duration render an empty cell instead of
            // a number.
            row.AddAttribute(109, "ChildContent", (RenderFragment)(td => td.AddContent(110, (object?)context.DurationMonths)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(112);
            row.AddComponentParameter(113, "DataLabel", (string)L["EnrollmentCount"]);
            row.AddAttribute(114, "ChildContent", (RenderFragment)(td =>
            {
                td.OpenComponent<MudChip<string>>(115);
                td.AddComponentParameter(116, "Size", (Size?)Size.Small);
                td.AddComponentParameter(117, "Color", (Color?)Color.Info);
                // Enrollment count is shown here only; the form has no field for it and Edit does
                // not copy it.
                td.AddAttribute(118, "ChildContent", (RenderFragment)(chip => chip.AddContent(119, (object?)context.EnrollmentCount)));
                td.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(121);
            row.AddComponentParameter(122, "DataLabel", (string)L["Actions"]);
            row.AddAttribute(123, "ChildContent", (RenderFragment)(td =>
            {
                td.OpenComponent<MudIconButton>(124);
                td.AddComponentParameter(125, "Icon", Icons.Material.Filled.Edit);
                td.AddComponentParameter(126, "Size", Size.Small);
                // Edit gets the row object but copies it before anything can change it.
                td.AddComponentParameter(127, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)));
                td.AddComponentParameter(128, "aria-label", L["Edit"]);
                td.AddComponentParameter(129, "title", L["Edit"]);
                td.CloseComponent();

                td.OpenComponent<MudIconButton>(131);
                td.AddComponentParameter(132, "Icon", Icons.Material.Filled.Delete);
                td.AddComponentParameter(133, "Size", Size.Small);
                td.AddComponentParameter(134, "Color", Color.Error);
                // Only the Id is passed; Delete looks the name up again in _programs for the
                // confirmation text.
                td.AddComponentParameter(135, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)));
                td.AddComponentParameter(136, "aria-label", L["Delete"]);
                td.AddComponentParameter(137, "title", L["Delete"]);
                td.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.AddAttribute(138, "EmptyAction", (RenderFragment)(empty =>
        {
            empty.OpenComponent<MudButton>(139);
            empty.AddComponentParameter(140, "Variant", Variant.Filled);
            empty.AddComponentParameter(141, "Color", Color.Primary);
            empty.AddComponentParameter(142, "StartIcon", Icons.Material.Filled.Add);
            empty.AddComponentParameter(143, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
            empty.AddAttribute(144, "ChildContent", (RenderFragment)(button => button.AddContent(145, (string)L["Add"])));
            empty.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Also called by Save to fetch the list again. If the result is invalid, _programs keeps its
    /// previous contents, which is empty on the first load; a valid result with a null Response
    /// gives an empty list.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Set before the await so the render Blazor performs while the call is pending shows the
        // table as loading.
        _isLoading = true;
        var result = await ProgramService.GetProgramsAsync();
        if (result.Valid)
            _programs = result.Response?.ToList() ?? [];
        _isLoading = false;
    }

    /// <summary>
    /// Starts a blank program; Save treats it as new only if its Id is still Guid.Empty.
    /// </summary>
    private void Add()
    {
        _editing = new DiseaseProgramDto();
        _showForm = true;
    }

    private void Edit(DiseaseProgramDto p)
    {
        // Copies six fields into a new DTO so form edits stay off the table row. Any field not
        // listed, such as EnrollmentCount, keeps its default in the object sent to
        // UpdateProgramAsync.
        _editing = new DiseaseProgramDto
        {
            Id = p.Id,
            Name = p.Name,
            Description = p.Description,
            DiseaseType = p.DiseaseType,
            DurationMonths = p.DurationMonths,
            IsActive = p.IsActive
        };
        _showForm = true;
    }

    private async Task Save()
    {
        // Guards against a Save with no working copy; nothing is sent.
        if (_editing is null) return;
        // Guid.Empty marks a new program. Example: after Add the Id is still empty, so
        // CreateProgramAsync runs; after Edit the Id is the row's own, so UpdateProgramAsync runs
        // with that Id.
        var result = _editing.Id == Guid.Empty
            ? await ProgramService.CreateProgramAsync(_editing)
            : await ProgramService.UpdateProgramAsync(_editing.Id, _editing);
        if (result.Valid)
        {
            _showForm = false;
            Snackbar.Add(L["Saved"], Severity.Success);
            // Fetches the full list again instead of patching _programs, so the table shows
            // exactly what the service returns; _isLoading toggles again during the fetch.
            await OnInitializedAsync();
        }
        else
        {
            // On failure the form stays open with the user's input so it can be corrected and
            // saved again.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task Delete(Guid id)
    {
        // The name is null if no loaded row has this Id. Declining the dialog returns before the
        // service is called.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, _programs.FirstOrDefault(p => p.Id == id)?.Name)) return;
        var result = await ProgramService.DeleteProgramAsync(id);
        if (result.Valid)
        {
            // Removes the row in place rather than fetching again; because the table holds this
            // same list, the row disappears on the render that follows this handler.
            _programs.RemoveAll(p => p.Id == id);
            Snackbar.Add(L["Deleted"], Severity.Success);
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }
}
