/*
 * Renders an authorized page for maintaining ICD codes, CPT codes and the codes attached to one
 * examination, building its whole UI in C# with RenderTreeBuilder. The page sits inside
 * ModuleGuard and holds a header, three tab panels that each contain a DataTable, and three edit
 * dialogs whose visibility flags are component fields. Changing a search term, or clicking the
 * examination-id adornment, calls the injected service and replaces the matching list field. Add
 * buttons reset a DTO and open its dialog; Save posts the DTO and reloads the list on success;
 * Delete asks for confirmation, then calls the service and reloads. Small helpers return reusable
 * RenderFragments for cells, headers, buttons, bound inputs and dialogs.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ValmeRex.Shared.UI.Pages;

[Authorize]
[Route("/medical-coding")]
public class MedicalCoding : ComponentBase
{
    /// <summary>
    /// SVG path markup passed to MudBlazor icon parameters below, as Icon, StartIcon, AdornmentIcon
    /// or EmptyIcon values.
    /// </summary>
    private const string CodeIcon = """<path d="M0 0h24v24H0V0z" fill="none"/><path d="M9.4 16.6L4.8 12l4.6-4.6L8 6l-6 6 6 6 1.4-1.4zm5.2 0l4.6-4.6-4.6-4.6L16 6l6 6-6 6-1.4-1.4z"/>""";
    private const string CptTabIcon = """<path d="M0 0h24v24H0z" fill="none"/><path d="M19 3H5c-1.1 0-1.99.9-1.99 2L3 19c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-1 11h-4v4h-4v-4H6v-4h4V6h4v4h4v4z"/>""";
    private const string CptEmptyIcon = """<path d="M0 0h24v24H0V0z" fill="none"/><path d="M19 3H5c-1.1 0-1.99.9-1.99 2L3 19c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V5h14v14zm-8.5-2h3v-3.5H17v-3h-3.5V7h-3v3.5H7v3h3.5z"/>""";
    private const string EncounterTabIcon = """<path d="M0 0h24v24H0z" fill="none"/><path d="M19 3h-4.18C14.4 1.84 13.3 1 12 1c-1.3 0-2.4.84-2.82 2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-7 0c.55 0 1 .45 1 1s-.45 1-1 1-1-.45-1-1 .45-1 1-1zm2 14H7v-2h7v2zm3-4H7v-2h10v2zm0-4H7V7h10v2z"/>""";
    private const string EncounterEmptyIcon = """<path d="M0 0h24v24H0V0z" fill="none"/><path d="M7 15h7v2H7zm0-4h10v2H7zm0-4h10v2H7zm12-4h-4.18C14.4 1.84 13.3 1 12 1c-1.3 0-2.4.84-2.82 2H5c-.14 0-.27.01-.4.04-.39.08-.74.28-1.01.55-.18.18-.33.4-.43.64-.1.23-.16.49-.16.77v14c0 .27.06.54.16.78s.25.45.43.64c.27.27.62.47 1.01.55.13.02.26.03.4.03h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-7-.25c.41 0 .75.34.75.75s-.34.75-.75.75-.75-.34-.75-.75.34-.75.75-.75zM19 19H5V5h14v14z"/>""";
    private const string SearchIcon = """<path d="M0 0h24v24H0z" fill="none"/><path d="M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z"/>""";
    private const string AddIcon = """<path d="M0 0h24v24H0z" fill="none"/><path d="M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z"/>""";
    private const string DeleteIcon = """<path d="M0 0h24v24H0z" fill="none"/><path d="M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z"/>""";

    /// <summary>
    /// Used only to hand to DialogConfirmations when a delete needs confirming.
    /// </summary>
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private IMedicalCodingService Service { get; set; } = default!;
    /// <summary>
    /// Every visible caption on the page is looked up through this localizer by key.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;


    /// <summary>
    /// Current search terms, updated by the tables' SearchTermChanged callbacks before the matching
    /// search reads them.
    /// </summary>
    private string _icdSearch = string.Empty;
    private string _cptSearch = string.Empty;
    /// <summary>
    /// Raw text of the examination-id filter. It is parsed as a Guid only when loading or adding,
    /// so text that does not parse makes those actions do nothing.
    /// </summary>
    private string _examIdStr = string.Empty;
    /// <summary>
    /// These stay null until the first search or load finishes. They become an empty list when the
    /// service reports an invalid result.
    /// </summary>
    private List<IcdCodeDto>? _icdCodes;
    private List<CptCodeDto>? _cptCodes;
    private List<EncounterCodeDto>? _encounterCodes;

    /// <summary>
    /// DTOs edited by the open dialog. Their properties are bound directly by the dialog inputs,
    /// and the New* methods replace them before each dialog opens.
    /// </summary>
    private IcdCodeDto _icdDto = new();
    private CptCodeDto _cptDto = new();
    private EncounterCodeCreateDto _encDto = new();

    /// <summary>
    /// Read on every render and written by VisibleChanged, the Cancel button, or a successful save.
    /// </summary>
    private bool _showIcdDialog;
    private bool _showCptDialog;
    private bool _showEncDialog;

    /// <summary>
    /// The page is only ever rendered as ModuleGuard's ChildContent under the module key
    /// "MedicalCoding", so what ModuleGuard does with that key governs what the user sees.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "MedicalCoding");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers are constants within this frame so Blazor's diffing can match frames
    /// between renders. The three dialogs are always present in the tree, and their flags decide
    /// whether they show.
    /// </summary>
    private void BuildPage(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", L["MedicalCoding"].Value);
        builder.CloseComponent();

        builder.OpenComponent<MudTabs>(2);
        builder.AddComponentParameter(3, "Elevation", 2);
        builder.AddComponentParameter(4, "Rounded", true);
        builder.AddComponentParameter(5, "ApplyEffectsToContainer", true);
        builder.AddComponentParameter(6, "TabPanelsClass", "pa-4");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildTabs);
        builder.CloseComponent();

        // Each input shows the field's value at render time and writes back through a setter
        // lambda. Because the EventCallbacks are created with this component as receiver, Blazor
        // re-renders the page after each change, so the input reflects the new value.
        builder.AddContent(8, EditDialog(_showIcdDialog, value => _showIcdDialog = value, "IcdCode", content =>
        {
            content.AddContent(0, BoundTextField("Code", _icdDto.Code, value => _icdDto.Code = value));
            content.AddContent(1, BoundTextField("Description", _icdDto.Description, value => _icdDto.Description = value));
            content.AddContent(2, BoundTextField("Category", _icdDto.Category, value => _icdDto.Category = value));
            content.AddContent(3, ActiveSwitch(_icdDto.IsActive, value => _icdDto.IsActive = value));
        }, SaveIcd));

        builder.AddContent(9, EditDialog(_showCptDialog, value => _showCptDialog = value, "CptCode", content =>
        {
            content.AddContent(0, BoundTextField("Code", _cptDto.Code, value => _cptDto.Code = value));
            content.AddContent(1, BoundTextField("Description", _cptDto.Description, value => _cptDto.Description = value));
            content.AddContent(2, BoundTextField("Category", _cptDto.Category, value => _cptDto.Category = value));
            content.AddContent(3, BoundNumericField("StandardFee", _cptDto.StandardFee, value => _cptDto.StandardFee = value));
            content.AddContent(4, ActiveSwitch(_cptDto.IsActive, value => _cptDto.IsActive = value));
        }, SaveCpt));

        builder.AddContent(10, EditDialog(_showEncDialog, value => _showEncDialog = value, "EncounterCode", content =>
        {
            // BoundTextField infers T from the DTO property's type, so MudTextField<T> converts
            // the typed text into that type.
            content.AddContent(0, BoundTextField("IcdCodeId", _encDto.IcdCodeId, value => _encDto.IcdCodeId = value));
            content.AddContent(1, BoundTextField("CptCodeId", _encDto.CptCodeId, value => _encDto.CptCodeId = value));
            content.AddContent(2, BoundTextField("Modifier", _encDto.Modifier, value => _encDto.Modifier = value));
            // Starts at 1 because NewEncounterCode seeds it.
            content.AddContent(3, BoundNumericField("Units", _encDto.Units, value => _encDto.Units = value));
            content.AddContent(4, BoundTextField("Notes", _encDto.Notes, value => _encDto.Notes = value, lines: 2));
        }, SaveEncounterCode));
    }

    /// <summary>
    /// Sequence numbers 0 through 11 run on across all three panels because they share one
    /// fragment, and each frame needs its own fixed number.
    /// </summary>
    private void BuildTabs(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTabPanel>(0);
        builder.AddComponentParameter(1, "Text", L["IcdCodes"].Value);
        builder.AddComponentParameter(2, "Icon", CodeIcon);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildIcdTable);
        builder.CloseComponent();

        builder.OpenComponent<MudTabPanel>(4);
        builder.AddComponentParameter(5, "Text", L["CptCodes"].Value);
        builder.AddComponentParameter(6, "Icon", CptTabIcon);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildCptTable);
        builder.CloseComponent();

        builder.OpenComponent<MudTabPanel>(8);
        builder.AddComponentParameter(9, "Text", L["EncounterCodes"].Value);
        builder.AddComponentParameter(10, "Icon", EncounterTabIcon);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)BuildEncounterTable);
        builder.CloseComponent();
    }

    /// <summary>
    /// The search box is two-way: the table gets _icdSearch and reports edits to
    /// OnIcdSearchChanged, which stores the term and queries the service.
    /// </summary>
    private void BuildIcdTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<IcdCodeDto>>(0);
        builder.AddComponentParameter(1, "Items", _icdCodes);
        builder.AddComponentParameter(2, "SearchTerm", _icdSearch);
        builder.AddComponentParameter(3, "SearchTermChanged", EventCallback.Factory.Create<string>(this, OnIcdSearchChanged));
        builder.AddComponentParameter(4, "SearchPlaceholder", L["Search"].Value);
        builder.AddComponentParameter(5, "CountLabel", L["IcdCodes"].Value);
        builder.AddComponentParameter(6, "EmptyTitle", L["NoDataAvailable"].Value);
        builder.AddComponentParameter(7, "EmptyIcon", CodeIcon);
        builder.AddAttribute(8, "ToolbarActions", AddButton(NewIcd));
        builder.AddAttribute(9, "HeaderContent", HeaderCells("Code", "Description", "Category", "Actions"));
        // The outer lambda takes the row item and returns a fragment. Each delete button therefore
        // captures its own row's code.
        builder.AddAttribute(10, "RowTemplate", (RenderFragment<IcdCodeDto>)(code => row =>
        {
            row.AddContent(0, Cell("Code", TextContent(code.Code)));
            row.AddContent(1, Cell("Description", TextContent(code.Description)));
            row.AddContent(2, Cell("Category", TextContent(code.Category)));
            row.AddContent(3, Cell("Actions", DeleteButton(() => DeleteIcd(code))));
        }));
        builder.CloseComponent();
    }

    private void BuildCptTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<CptCodeDto>>(0);
        builder.AddComponentParameter(1, "Items", _cptCodes);
        builder.AddComponentParameter(2, "SearchTerm", _cptSearch);
        builder.AddComponentParameter(3, "SearchTermChanged", EventCallback.Factory.Create<string>(this, OnCptSearchChanged));
        builder.AddComponentParameter(4, "SearchPlaceholder", L["Search"].Value);
        builder.AddComponentParameter(5, "CountLabel", L["CptCodes"].Value);
        builder.AddComponentParameter(6, "EmptyTitle", L["NoDataAvailable"].Value);
        builder.AddComponentParameter(7, "EmptyIcon", CptEmptyIcon);
        builder.AddAttribute(8, "ToolbarActions", AddButton(NewCpt));
        builder.AddAttribute(9, "HeaderContent", HeaderCells("Code", "Description", "Category", "StandardFee", "Actions"));
        builder.AddAttribute(10, "RowTemplate", (RenderFragment<CptCodeDto>)(code => row =>
        {
            row.AddContent(0, Cell("Code", TextContent(code.Code)));
            row.AddContent(1, Cell("Description", TextContent(code.Description)));
            row.AddContent(2, Cell("Category", TextContent(code.Category)));
            // StandardFee is nullable. "N2" formats it with two decimals and group separators in
            // the current culture, so 1234.5 becomes "1,234.50" under en-US; null gives null text
            // and an empty cell.
            row.AddContent(3, Cell("StandardFee", TextContent(code.StandardFee?.ToString("N2"))));
            row.AddContent(4, Cell("Actions", DeleteButton(() => DeleteCpt(code))));
        }));
        builder.CloseComponent();
    }

    private void BuildEncounterTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<EncounterCodeDto>>(0);
        builder.AddComponentParameter(1, "Items", _encounterCodes);
        // The built-in search is hidden. The Filters slot supplies an examination-id field
        // instead.
        builder.AddComponentParameter(2, "ShowSearch", false);
        builder.AddComponentParameter(3, "CountLabel", L["EncounterCodes"].Value);
        builder.AddComponentParameter(4, "EmptyTitle", L["NoDataAvailable"].Value);
        builder.AddComponentParameter(5, "EmptyIcon", EncounterEmptyIcon);
        builder.AddAttribute(6, "Filters", (RenderFragment)(filters =>
        {
            filters.OpenComponent<MudTextField<string>>(0);
            filters.AddComponentParameter(1, "Variant", Variant.Outlined);
            filters.AddComponentParameter(2, "Label", L["ExaminationId"].Value);
            filters.AddComponentParameter(3, "Margin", Margin.Dense);
            filters.AddComponentParameter(4, "Adornment", Adornment.End);
            filters.AddComponentParameter(5, "AdornmentIcon", SearchIcon);
            // Typing only updates _examIdStr. Nothing loads until the adornment icon is clicked,
            // which runs LoadEncounterCodes and ignores the mouse arguments.
            filters.AddComponentParameter(6, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadEncounterCodes));
            filters.AddComponentParameter(7, "Style", "min-width:220px;");
            filters.AddComponentParameter(8, "Value", _examIdStr);
            filters.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _examIdStr = value));
            filters.CloseComponent();
        }));
        builder.AddAttribute(7, "ToolbarActions", AddButton(NewEncounterCode));
        builder.AddAttribute(8, "HeaderContent", HeaderCells("IcdCode", "CptCode", "Modifier", "Units", "Notes", "Actions"));
        builder.AddAttribute(9, "RowTemplate", (RenderFragment<EncounterCodeDto>)(code => row =>
        {
            row.AddContent(0, Cell("IcdCode", TextContent(code.IcdCodeDisplay)));
            row.AddContent(1, Cell("CptCode", TextContent(code.CptCodeDisplay)));
            row.AddContent(2, Cell("Modifier", TextContent(code.Modifier)));
            row.AddContent(3, Cell("Units", TextContent(code.Units.ToString())));
            row.AddContent(4, Cell("Notes", TextContent(code.Notes)));
            // The row passes its Id rather than the whole DTO, because the removal call takes only
            // the Guid.
            row.AddContent(5, Cell("Actions", DeleteButton(() => RemoveEncounterCode(code.Id))));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// A blank or whitespace term returns before any call, so the previous results stay on screen.
    /// Otherwise the list becomes the service's response when Valid is set, and an empty list when
    /// it is not.
    /// </summary>
    private async Task SearchIcd()
    {
        if (string.IsNullOrWhiteSpace(_icdSearch)) return;
        var result = await Service.SearchIcdCodesAsync(_icdSearch);
        _icdCodes = result.Valid ? result.Response!.ToList() : new();
    }

    private async Task SearchCpt()
    {
        if (string.IsNullOrWhiteSpace(_cptSearch)) return;
        var result = await Service.SearchCptCodesAsync(_cptSearch);
        _cptCodes = result.Valid ? result.Response!.ToList() : new();
    }

    /// <summary>
    /// TryParse accepts the standard Guid formats, with or without hyphens or braces. Unparsable
    /// text leaves the current list unchanged.
    /// </summary>
    private async Task LoadEncounterCodes()
    {
        if (!Guid.TryParse(_examIdStr, out var examId)) return;
        var result = await Service.GetEncounterCodesAsync(examId);
        _encounterCodes = result.Valid ? result.Response!.ToList() : new();
    }

    /// <summary>
    /// Each handler stores the term first, because the search method reads the field and not the
    /// argument.
    /// </summary>
    private async Task OnIcdSearchChanged(string term) { _icdSearch = term; await SearchIcd(); }
    private async Task OnCptSearchChanged(string term) { _cptSearch = term; await SearchCpt(); }

    /// <summary>
    /// IsActive starts true so the dialog's switch opens switched on.
    /// </summary>
    private void NewIcd()
    {
        _icdDto = new IcdCodeDto { IsActive = true };
        _showIcdDialog = true;
    }

    private void NewCpt()
    {
        _cptDto = new CptCodeDto { IsActive = true };
        _showCptDialog = true;
    }

    /// <summary>
    /// Without a valid examination id, Add does nothing. The parsed id is copied into the DTO when
    /// the dialog opens, so later edits to the filter text do not change it.
    /// </summary>
    private void NewEncounterCode()
    {
        if (!Guid.TryParse(_examIdStr, out var examId)) return;
        _encDto = new EncounterCodeCreateDto { ExaminationId = examId, Units = 1 };
        _showEncDialog = true;
    }

    /// <summary>
    /// If the service reports failure, the dialog stays open with the entered values and this code
    /// shows no message. The refresh after success goes through SearchIcd, so with a blank search
    /// term the list is not reloaded.
    /// </summary>
    private async Task SaveIcd()
    {
        var result = await Service.CreateIcdCodeAsync(_icdDto);
        if (result.Valid) { _showIcdDialog = false; await SearchIcd(); }
    }

    /// <summary>
    /// Same flow as SaveIcd. The fee is sent in whatever state the numeric field left it.
    /// </summary>
    private async Task SaveCpt()
    {
        var result = await Service.CreateCptCodeAsync(_cptDto);
        if (result.Valid) { _showCptDialog = false; await SearchCpt(); }
    }

    /// <summary>
    /// The reload after saving uses the current filter text. That text may differ from the
    /// ExaminationId stored in the DTO if the filter was edited while the dialog was open.
    /// </summary>
    private async Task SaveEncounterCode()
    {
        var result = await Service.AddEncounterCodeAsync(_encDto);
        if (result.Valid) { _showEncDialog = false; await LoadEncounterCodes(); }
    }

    /// <summary>
    /// Passes the code text to the confirmation helper. If the user declines, nothing else happens.
    /// The delete call's result is not checked, so the list reloads either way, subject to
    /// SearchIcd's blank-term early return.
    /// </summary>
    private async Task DeleteIcd(IcdCodeDto code)
    {
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, code.Code))
        {
            return;
        }

        await Service.DeleteIcdCodeAsync(code.Id);
        await SearchIcd();
    }

    /// <summary>
    /// Same flow as DeleteIcd, for CPT codes.
    /// </summary>
    private async Task DeleteCpt(CptCodeDto code)
    {
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, code.Code))
        {
            return;
        }

        await Service.DeleteCptCodeAsync(code.Id);
        await SearchCpt();
    }

    /// <summary>
    /// Unlike the code deletes, no item text is passed to the confirmation. The reload depends on
    /// the filter text still parsing as a Guid.
    /// </summary>
    private async Task RemoveEncounterCode(Guid id)
    {
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L))
        {
            return;
        }

        await Service.RemoveEncounterCodeAsync(id);
        await LoadEncounterCodes();
    }

    /// <summary>
    /// Static, because it touches no instance state. Null text adds nothing visible.
    /// </summary>
    private static RenderFragment TextContent(string? text) => builder => builder.AddContent(0, text);

    /// <summary>
    /// Every header cell reuses sequence 0 inside the loop, which Blazor allows for frames produced
    /// by a loop. Column order follows the keys as passed.
    /// </summary>
    private RenderFragment HeaderCells(params string[] keys) => builder =>
    {
        foreach (var key in keys)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", TextContent(L[key].Value));
            builder.CloseComponent();
        }
    };

    /// <summary>
    /// DataLabel receives the localized column caption for the cell, and the caller's fragment
    /// becomes the cell's content.
    /// </summary>
    private RenderFragment Cell(string labelKey, RenderFragment content) => builder =>
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", L[labelKey].Value);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
    };

    /// <summary>
    /// Takes a synchronous Action because the New* handlers only reset state and set a flag. The
    /// EventCallback re-renders afterwards, which is what opens the dialog.
    /// </summary>
    private RenderFragment AddButton(Action onClick) => builder =>
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "StartIcon", AddIcon);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(5, "ChildContent", TextContent(L["Add"].Value));
        builder.CloseComponent();
    };

    /// <summary>
    /// Takes a Func&lt;Task&gt; so the EventCallback awaits the whole confirm, delete and reload
    /// sequence before the page re-renders.
    /// </summary>
    private RenderFragment DeleteButton(Func<Task> onClick) => builder =>
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", DeleteIcon);
        builder.AddComponentParameter(2, "Color", Color.Error);
        builder.AddComponentParameter(3, "Size", Size.Small);
        builder.AddComponentParameter(4, "aria-label", L["Delete"]);
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.CloseComponent();
    };

    /// <summary>
    /// The Lines parameter is added only when a value is given. Skipping sequence 3 is fine,
    /// because sequence numbers only need to stay in order and be fixed in the source.
    /// </summary>
    private RenderFragment BoundTextField<T>(string labelKey, T value, Action<T> setValue, int? lines = null) => builder =>
    {
        builder.OpenComponent<MudTextField<T>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", L[labelKey].Value);
        if (lines.HasValue)
        {
            builder.AddComponentParameter(3, "Lines", lines.Value);
        }
        builder.AddComponentParameter(4, "Margin", Margin.Dense);
        builder.AddComponentParameter(5, "Value", value);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
        builder.CloseComponent();
    };

    /// <summary>
    /// T comes from the bound property, so it must be a numeric type that MudNumericField&lt;T&gt;
    /// supports.
    /// </summary>
    private RenderFragment BoundNumericField<T>(string labelKey, T value, Action<T> setValue) => builder =>
    {
        builder.OpenComponent<MudNumericField<T>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", L[labelKey].Value);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
        builder.CloseComponent();
    };

    private RenderFragment ActiveSwitch(bool value, Action<bool> setValue) => builder =>
    {
        builder.OpenComponent<MudSwitch<bool>>(0);
        builder.AddComponentParameter(1, "Label", L["Active"].Value);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "Value", value);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
        builder.CloseComponent();
    };

    /// <summary>
    /// The visible flag and its setter make the dialog two-way bound. Cancel closes it through
    /// setVisible(false) without restoring the DTO, which is harmless because the New* methods
    /// replace it on the next open. Save runs the caller's task, and only that task decides whether
    /// the dialog closes.
    /// </summary>
    private RenderFragment EditDialog(bool visible, Action<bool> setVisible, string titleKey, RenderFragment content, Func<Task> save) => builder =>
    {
        builder.OpenComponent<MudDialog>(0);
        // A new DialogOptions instance is created on every render, with large maximum width and
        // full width.
        builder.AddComponentParameter(1, "Options", new DialogOptions { MaxWidth = MaxWidth.Large, FullWidth = true });
        builder.AddComponentParameter(2, "Visible", visible);
        builder.AddComponentParameter(3, "VisibleChanged", EventCallback.Factory.Create<bool>(this, setVisible));
        builder.AddAttribute(4, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(0);
            title.AddComponentParameter(1, "Typo", Typo.h6);
            title.AddAttribute(2, "ChildContent", TextContent(L[titleKey].Value));
            title.CloseComponent();
        }));
        builder.AddAttribute(5, "DialogContent", content);
        builder.AddAttribute(6, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(0);
            actions.AddComponentParameter(1, "Variant", Variant.Text);
            actions.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => setVisible(false)));
            actions.AddAttribute(3, "ChildContent", TextContent(L["Cancel"].Value));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(4);
            actions.AddComponentParameter(5, "Variant", Variant.Filled);
            actions.AddComponentParameter(6, "Color", Color.Primary);
            actions.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, save));
            actions.AddAttribute(8, "ChildContent", TextContent(L["Save"].Value));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    };
}
