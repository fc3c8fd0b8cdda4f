/*
 * Renders the authorized /certificates page as a hand-built render tree instead of Razor markup.
 * All content sits inside a ModuleGuard and shows one MudTabs tab holding a certificate table,
 * plus two dialogs that are always in the tree and shown or hidden by boolean flags. Templates
 * load once at initialization. Choosing a patient in the autocomplete loads that patient's
 * certificates into _certificates, and the toolbar buttons stay disabled until a patient is
 * chosen. New, Edit and NewFromTemplate fill a fresh DTO and its date fields, then open a dialog.
 * Save, SaveFromTemplate, Issue, Revoke and Delete call a service, and on success reload the list
 * through OnPatientSelected(_selectedPatient).
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Documents;

/// <summary>
/// Only authenticated users can reach the page, and the route attribute makes the class routable
/// even though it has no .razor markup.
/// </summary>
[Authorize]
[Route("/certificates")]
public class Certificates : ComponentBase
{
    // ── icons ────────────────────────────────────────────────────────────────

    private const string VerifiedUserIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 1L3 5v6c0 5.55 3.84 10.74 9 12 5.16-1.26 9-6.45 9-12V5l-9-4zm-2 16l-4-4 1.41-1.41L10 14.17l6.59-6.59L18 9l-8 8z\"/>";
    /// <summary>
    /// These constants are raw SVG path markup without an enclosing svg element, the same form as
    /// VerifiedUserIcon above, and are passed straight to MudBlazor Icon and StartIcon parameters.
    /// </summary>
    private const string EmptyListIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 1L3 5v6c0 5.55 3.84 10.74 9 12 5.16-1.26 9-6.45 9-12V5l-9-4zm7 10c0 4.52-2.98 8.69-7 9.93-4.02-1.24-7-5.41-7-9.93V6.3l7-3.11 7 3.11V11zm-11.59.59L6 13l4 4 8-8-1.41-1.42L10 14.17z\"/>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string DescriptionIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M14 2H6c-1.1 0-1.99.9-1.99 2L4 20c0 1.1.89 2 1.99 2H18c1.1 0 2-.9 2-2V8l-6-6zm2 16H8v-2h8v2zm0-4H8v-2h8v2zm-3-5V3.5L18.5 9H13z\"/>";
    private const string PrintIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 8H5c-1.66 0-3 1.34-3 3v6h4v4h12v-4h4v-6c0-1.66-1.34-3-3-3zm-3 11H8v-5h8v5zm3-7c-.55 0-1-.45-1-1s.45-1 1-1 1 .45 1 1-.45 1-1 1zm-1-9H6v4h12V3z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string CheckIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16.17L4.83 12l-1.42 1.41L9 19 21 7l-1.41-1.41z\"/>";
    private const string CancelIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.47 2 2 6.47 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    /// <summary>
    /// The array order is the column order, and it must stay in step with the eight AddCell calls
    /// in BuildRow, which use the same keys in the same order. Each key is also the localization
    /// key for the header text.
    /// </summary>
    private static readonly string[] HeaderKeys =
    [
        "CertificateNumber", "CertificateType", "IssueDate", "ValidFrom", "ValidTo", "Status", "SickLeaveDays", "Actions"
    ];

    /// <summary>
    /// These are the string values offered by the template dialog's Type select. Each value is
    /// stored as-is in _templateDto.Type and doubles as its own localization key for the item text.
    /// </summary>
    private static readonly string[] TemplateTypes = ["SickLeave", "FitToWork", "MedicalReport", "Referral"];

    // ── injections ────────────────────────────────────────────────────────────

    [Inject] IDialogService DialogService { get; set; } = default!;
    [Inject] ISnackbar Snackbar { get; set; } = default!;
    [Inject] NavigationManager Navigation { get; set; } = default!;
    [Inject] IPatientService PatientService { get; set; } = default!;
    /// <summary>
    /// The certificate-template service is used only for loading templates and creating a
    /// certificate from one; every other certificate operation goes through Service below.
    /// </summary>
    [Inject] ICertificateService TemplateService { get; set; } = default!;
    [Inject] IMedicalCertificateService Service { get; set; } = default!;
    [Inject] IStringLocalizer<AppStrings> L { get; set; } = default!;

    // ── data ─────────────────────────────────────────────────────────────────

    private PatientDto? _selectedPatient;
    /// <summary>
    /// A null list means no patient is selected, and that null is passed through to the DataTable.
    /// A loaded patient whose fetch failed gets an empty list instead.
    /// </summary>
    private List<MedicalCertificateDto>? _certificates;
    /// <summary>
    /// Starts empty so the template select renders with no items if loading fails or has not
    /// finished.
    /// </summary>
    private List<CertificateTemplateDto> _templates = new();

    /// <summary>
    /// The certificate dialog's date pickers bind to these two fields rather than to _dto. Save
    /// copies them into _dto just before calling the service, so edits here are not seen by the DTO
    /// until then.
    /// </summary>
    private DateTime? _validFrom;
    private DateTime? _validTo;
    /// <summary>
    /// Bound to the certificate dialog's Visible parameter; set by New and Edit, cleared by Cancel
    /// or a successful Save.
    /// </summary>
    private bool _showDialog;
    /// <summary>
    /// Replaced with a new instance by New and Edit rather than reset, so values typed into an
    /// abandoned dialog never carry over.
    /// </summary>
    private MedicalCertificateCreateUpdateDto _dto = new();

    /// <summary>
    /// Same split as _validFrom/_validTo, but for the template dialog; SaveFromTemplate copies them
    /// into _templateDto.
    /// </summary>
    private DateTime? _templateStartDate;
    private DateTime? _templateEndDate;
    private bool _showTemplateDialog;
    private MedicalCertificateCreateDto _templateDto = new();

    // ── layout ────────────────────────────────────────────────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Everything the page shows, dialogs included, is rendered as this guard's ChildContent.
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "MedicalCertificates");
        // A RenderFragment is rendered later by the receiving component into its own frames, so
        // the sequence numbers inside it form their own space. They only need to stay fixed per
        // call site for Blazor's diffing.
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<PageHeader>(3);
            content.AddComponentParameter(4, "Title", L["MedicalCertificates"].Value);
            content.CloseComponent();

            content.OpenComponent<MudTabs>(5);
            content.AddComponentParameter(6, "Elevation", 2);
            content.AddComponentParameter(7, "Rounded", true);
            content.AddComponentParameter(8, "ApplyEffectsToContainer", true);
            content.AddComponentParameter(9, "TabPanelsClass", "pa-4");
            // The tab strip holds a single panel, built by BuildCertificatesTab.
            content.AddComponentParameter(10, "ChildContent", (RenderFragment)BuildCertificatesTab);
            content.CloseComponent();

            // AddDialog consumes seven sequence numbers starting at the one given, so 20–26 and
            // 40–46 do not overlap each other or the 3–10 used above. The first dialog edits _dto
            // and saves through Save.
            AddDialog(content, 20, _showDialog, v => _showDialog = v, "MedicalCertificate", BuildCertificateFields, () => _showDialog = false, Save);
            // The second dialog edits _templateDto and saves through SaveFromTemplate; both
            // dialogs share the helper and differ only in flag, title, fields and callbacks.
            AddDialog(content, 40, _showTemplateDialog, v => _showTemplateDialog = v, "NewFromTemplate", BuildTemplateFields, () => _showTemplateDialog = false, SaveFromTemplate);
        }));
        builder.CloseComponent();
    }

    private void BuildCertificatesTab(RenderTreeBuilder tabs)
    {
        tabs.OpenComponent<MudTabPanel>(0);
        tabs.AddComponentParameter(1, "Text", L["MedicalCertificates"].Value);
        tabs.AddComponentParameter(2, "Icon", VerifiedUserIcon);
        tabs.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildCertificatesTable);
        tabs.CloseComponent();
    }

    private void BuildCertificatesTable(RenderTreeBuilder panel)
    {
        panel.OpenComponent<DataTable<MedicalCertificateDto>>(0);
        // Passes null while no patient is selected; the table is given EmptyTitle and EmptyIcon
        // for display when there is nothing to list.
        panel.AddComponentParameter(1, "Items", (IEnumerable<MedicalCertificateDto>?)_certificates);
        panel.AddComponentParameter(2, "ShowSearch", false);
        panel.AddComponentParameter(3, "CountLabel", L["MedicalCertificates"].Value);
        panel.AddComponentParameter(4, "EmptyTitle", L["NoDataAvailable"].Value);
        panel.AddComponentParameter(5, "EmptyIcon", EmptyListIcon);
        panel.AddComponentParameter(6, "Filters", (RenderFragment)BuildFilters);
        panel.AddComponentParameter(7, "ToolbarActions", (RenderFragment)BuildToolbarActions);
        panel.AddComponentParameter(8, "HeaderContent", (RenderFragment)BuildHeader);
        // RowTemplate maps each certificate to a fragment, so BuildRow runs once per row with that
        // row's DTO captured as context.
        panel.AddComponentParameter(9, "RowTemplate", (RenderFragment<MedicalCertificateDto>)(context => row => BuildRow(row, context)));
        panel.CloseComponent();
    }

    private void BuildFilters(RenderTreeBuilder filters)
    {
        // Patient search lives in the table's Filters slot. Picking an entry fires ValueChanged,
        // and that callback does the loading in OnPatientSelected.
        filters.OpenComponent<MudAutocomplete<PatientDto>>(0);
        filters.AddComponentParameter(1, "Variant", Variant.Outlined);
        filters.AddComponentParameter(2, "Label", L["SearchPatients"].Value);
        filters.AddComponentParameter(3, "Value", _selectedPatient);
        // MudAutocomplete calls this with the typed text and a cancellation token, which
        // SearchPatients forwards to the patient service.
        filters.AddComponentParameter(4, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
        // Null maps to an empty string so a cleared selection shows a blank box.
        filters.AddComponentParameter(5, "ToStringFunc", new Func<PatientDto?, string?>(p => p?.Name ?? ""));
        filters.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<PatientDto?>(this, OnPatientSelected));
        filters.AddComponentParameter(7, "Margin", Margin.Dense);
        filters.AddComponentParameter(8, "Style", "min-width:220px;");
        filters.CloseComponent();
    }

    private void BuildToolbarActions(RenderTreeBuilder toolbar)
    {
        toolbar.OpenComponent<MudButton>(0);
        toolbar.AddComponentParameter(1, "Variant", Variant.Filled);
        toolbar.AddComponentParameter(2, "Color", Color.Primary);
        toolbar.AddComponentParameter(3, "StartIcon", AddIcon);
        toolbar.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, New));
        // Disabled while no patient is chosen, because New dereferences _selectedPatient with the
        // null-forgiving operator.
        toolbar.AddComponentParameter(5, "Disabled", _selectedPatient is null);
        toolbar.AddComponentParameter(6, "ChildContent", Localized("Add"));
        toolbar.CloseComponent();

        toolbar.OpenComponent<MudButton>(7);
        toolbar.AddComponentParameter(8, "Variant", Variant.Outlined);
        toolbar.AddComponentParameter(9, "Color", Color.Primary);
        toolbar.AddComponentParameter(10, "StartIcon", DescriptionIcon);
        toolbar.AddComponentParameter(11, "Class", "ms-2");
        toolbar.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NewFromTemplate));
        // Same guard as the Add button, since NewFromTemplate also reads _selectedPatient!.Id.
        toolbar.AddComponentParameter(13, "Disabled", _selectedPatient is null);
        toolbar.AddComponentParameter(14, "ChildContent", Localized("NewFromTemplate"));
        toolbar.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder header)
    {
        // Reusing sequences 0–2 on each pass is the normal pattern for frames emitted in a loop;
        // one MudTh is produced per key.
        foreach (var key in HeaderKeys)
        {
            header.OpenComponent<MudTh>(0);
            header.AddComponentParameter(1, "ChildContent", Localized(key));
            header.CloseComponent();
        }
    }

    private void BuildRow(RenderTreeBuilder row, MedicalCertificateDto context)
    {
        // AddCell uses sequence, sequence+1 and sequence+2, so starts advance by three. For
        // example, Status at 15 takes 15–17 and SickLeaveDays starts at 18.
        AddCell(row, 0, "CertificateNumber", cell => cell.AddContent(0, context.CertificateNumber));
        // The type name from the DTO is itself used as a localization key.
        AddCell(row, 3, "CertificateType", cell => cell.AddContent(0, L[context.CertificateTypeName].Value));
        // The "d" format gives the short date pattern of the current culture. ValidFrom and
        // ValidTo below are nullable, so a missing date produces a null string and the cell shows
        // no text.
        AddCell(row, 6, "IssueDate", cell => cell.AddContent(0, context.IssueDate.ToString("d")));
        AddCell(row, 9, "ValidFrom", cell => cell.AddContent(0, context.ValidFrom?.ToString("d")));
        AddCell(row, 12, "ValidTo", cell => cell.AddContent(0, context.ValidTo?.ToString("d")));
        AddCell(row, 15, "Status", cell =>
        {
            cell.OpenComponent<StatusPill>(0);
            // GetCertificateStatusTone maps Issued, Revoked and Draft to fixed tones and any other
            // status to Neutral.
            cell.AddComponentParameter(1, "Tone", GetCertificateStatusTone(context.Status));
            // As with the type, the status name is used as a localization key for the pill label.
            cell.AddComponentParameter(2, "Label", L[context.StatusName].Value);
            cell.CloseComponent();
        });
        AddCell(row, 18, "SickLeaveDays", cell => cell.AddContent(0, context.SickLeaveDays));
        AddCell(row, 21, "Actions", cell => BuildRowActions(cell, context));
    }

    private void BuildRowActions(RenderTreeBuilder actions, MedicalCertificateDto context)
    {
        actions.OpenComponent<MudIconButton>(0);
        actions.AddComponentParameter(1, "Icon", PrintIcon);
        actions.AddComponentParameter(2, "Size", Size.Small);
        actions.AddComponentParameter(3, "Color", Color.Primary);
        actions.AddComponentParameter(4, "aria-label", L["Print"].Value);
        actions.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PrintCertificate(context)));
        actions.CloseComponent();

        actions.OpenComponent<MudIconButton>(6);
        actions.AddComponentParameter(7, "Icon", EditIcon);
        actions.AddComponentParameter(8, "Size", Size.Small);
        actions.AddComponentParameter(9, "aria-label", L["Edit"].Value);
        actions.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)));
        actions.CloseComponent();

        // Only one of the two status-dependent buttons can appear: Issue for drafts and Revoke for
        // issued certificates. Print, Edit and Delete are always present, so a revoked certificate
        // shows just those three.
        if (context.Status == MedicalCertificateStatus.Draft)
        {
            actions.OpenComponent<MudIconButton>(11);
            actions.AddComponentParameter(12, "Icon", CheckIcon);
            actions.AddComponentParameter(13, "Color", Color.Success);
            actions.AddComponentParameter(14, "Size", Size.Small);
            actions.AddComponentParameter(15, "aria-label", L["Issue"].Value);
            // Only the id is captured; after a successful call the whole list is reloaded rather
            // than updating this row in place.
            actions.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Issue(context.Id)));
            actions.CloseComponent();
        }

        if (context.Status == MedicalCertificateStatus.Issued)
        {
            actions.OpenComponent<MudIconButton>(17);
            actions.AddComponentParameter(18, "Icon", CancelIcon);
            actions.AddComponentParameter(19, "Color", Color.Warning);
            actions.AddComponentParameter(20, "Size", Size.Small);
            actions.AddComponentParameter(21, "aria-label", L["Revoke"].Value);
            actions.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Revoke(context.Id)));
            actions.CloseComponent();
        }

        // Delete is offered for every status; the confirmation happens inside Delete, not here.
        actions.OpenComponent<MudIconButton>(23);
        actions.AddComponentParameter(24, "Icon", DeleteIcon);
        actions.AddComponentParameter(25, "Color", Color.Error);
        actions.AddComponentParameter(26, "Size", Size.Small);
        actions.AddComponentParameter(27, "aria-label", L["Delete"].Value);
        actions.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)));
        actions.CloseComponent();
    }

    private void BuildCertificateFields(RenderTreeBuilder fields)
    {
        // The select lists every value of MedicalCertificateType in enum order, each labelled by
        // looking up its enum name as a localization key.
        fields.OpenComponent<MudSelect<MedicalCertificateType>>(0);
        fields.AddComponentParameter(1, "Variant", Variant.Outlined);
        fields.AddComponentParameter(2, "Label", L["CertificateType"].Value);
        fields.AddComponentParameter(3, "Margin", Margin.Dense);
        fields.AddComponentParameter(4, "Value", _dto.CertificateType);
        fields.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<MedicalCertificateType>(this, v => _dto.CertificateType = v));
        fields.AddComponentParameter(6, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var t in Enum.GetValues<MedicalCertificateType>())
            {
                items.OpenComponent<MudSelectItem<MedicalCertificateType>>(0);
                items.AddComponentParameter(1, "Value", t);
                items.AddComponentParameter(2, "ChildContent", Localized(t.ToString()));
                items.CloseComponent();
            }
        }));
        fields.CloseComponent();

        // Field sequences step by ten because each helper uses up to seven slots (sequence to
        // sequence+6). For example, this text field takes 10–16 and stays clear of the date picker
        // at 20.
        AddTextField(fields, 10, "Diagnosis", null, _dto.Diagnosis, v => _dto.Diagnosis = v);
        // Bound to _validFrom, not _dto.ValidFrom; see Save for the copy.
        AddDatePicker(fields, 20, "ValidFrom", _validFrom, v => _validFrom = v);
        AddDatePicker(fields, 30, "ValidTo", _validTo, v => _validTo = v);
        AddNumericField(fields, 40, "SickLeaveDays", _dto.SickLeaveDays, v => _dto.SickLeaveDays = v);
        AddTextField(fields, 50, "Recommendations", 3, _dto.Recommendations, v => _dto.Recommendations = v);
        AddTextField(fields, 60, "Notes", 2, _dto.Notes, v => _dto.Notes = v);
    }

    private void BuildTemplateFields(RenderTreeBuilder fields)
    {
        // The value type is Guid? so that Clearable can reset the choice to null rather than to an
        // empty Guid.
        fields.OpenComponent<MudSelect<Guid?>>(0);
        fields.AddComponentParameter(1, "Variant", Variant.Outlined);
        fields.AddComponentParameter(2, "Label", L["Template"].Value);
        fields.AddComponentParameter(3, "Margin", Margin.Dense);
        fields.AddComponentParameter(4, "Clearable", true);
        fields.AddComponentParameter(5, "Value", _templateDto.TemplateId);
        fields.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, v => _templateDto.TemplateId = v));
        fields.AddComponentParameter(7, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var t in _templates)
            {
                items.OpenComponent<MudSelectItem<Guid?>>(0);
                // The id is cast to Guid? to match the select's value type; otherwise the item's
                // Value would not be the parameter type MudSelectItem<Guid?> expects.
                items.AddComponentParameter(1, "Value", (Guid?)t.Id);
                items.AddComponentParameter(2, "ChildContent", (RenderFragment)(item => item.AddContent(0, t.Name)));
                items.CloseComponent();
            }
        }));
        fields.CloseComponent();

        // Sequences 8–14 continue after the template select's 0–7, leaving 20 onward for the
        // helper-built fields below.
        fields.OpenComponent<MudSelect<string>>(8);
        fields.AddComponentParameter(9, "Variant", Variant.Outlined);
        fields.AddComponentParameter(10, "Label", L["Type"].Value);
        fields.AddComponentParameter(11, "Margin", Margin.Dense);
        fields.AddComponentParameter(12, "Value", _templateDto.Type);
        fields.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _templateDto.Type = v));
        fields.AddComponentParameter(14, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var type in TemplateTypes)
            {
                items.OpenComponent<MudSelectItem<string>>(0);
                items.AddComponentParameter(1, "Value", type);
                items.AddComponentParameter(2, "ChildContent", Localized(type));
                items.CloseComponent();
            }
        }));
        fields.CloseComponent();

        // These pickers write to _templateStartDate and _templateEndDate, which SaveFromTemplate
        // copies into the DTO.
        AddDatePicker(fields, 20, "StartDate", _templateStartDate, v => _templateStartDate = v);
        AddDatePicker(fields, 30, "EndDate", _templateEndDate, v => _templateEndDate = v);
        AddNumericField(fields, 40, "NumberOfDays", _templateDto.NumberOfDays, v => _templateDto.NumberOfDays = v);
        AddTextField(fields, 50, "Diagnosis", null, _templateDto.Diagnosis, v => _templateDto.Diagnosis = v);
        AddTextField(fields, 60, "Content", 4, _templateDto.Content, v => _templateDto.Content = v);
    }

    // ── layout helpers ────────────────────────────────────────────────────────

    private RenderFragment Localized(string key) => builder => builder.AddContent(0, L[key].Value);

    /// <summary>
    /// Emits one table cell using three sequence numbers. The localized DataLabel goes with the
    /// cell content, and in MudBlazor tables it is typically shown as the cell's caption on narrow
    /// screens.
    /// </summary>
    private void AddCell(RenderTreeBuilder builder, int sequence, string labelKey, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddComponentParameter(sequence + 1, "DataLabel", L[labelKey].Value);
        builder.AddComponentParameter(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a MudDialog with title, body and Cancel/Save buttons, using sequences sequence
    /// through sequence+6.
    /// </summary>
    private void AddDialog(RenderTreeBuilder builder, int sequence, bool visible, Action<bool> setVisible, string titleKey,
        RenderFragment content, Action cancel, Func<Task> save)
    {
        builder.OpenComponent<MudDialog>(sequence);
        // A new options object is created on each render, with full width up to the large size.
        builder.AddComponentParameter(sequence + 1, "Options", new DialogOptions { MaxWidth = MaxWidth.Large, FullWidth = true });
        builder.AddComponentParameter(sequence + 2, "Visible", visible);
        // The two-way binding writes back through setVisible, so when the dialog closes itself the
        // page's flag is updated too.
        builder.AddComponentParameter(sequence + 3, "VisibleChanged", EventCallback.Factory.Create<bool>(this, setVisible));
        builder.AddComponentParameter(sequence + 4, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(0);
            title.AddComponentParameter(1, "Typo", Typo.h6);
            title.AddComponentParameter(2, "ChildContent", Localized(titleKey));
            title.CloseComponent();
        }));
        builder.AddComponentParameter(sequence + 5, "DialogContent", content);
        builder.AddComponentParameter(sequence + 6, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(0);
            actions.AddComponentParameter(1, "Variant", Variant.Text);
            // Cancel only clears the flag; the DTO is kept until the next New or Edit replaces it.
            actions.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, cancel));
            actions.AddComponentParameter(3, "ChildContent", Localized("Cancel"));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(4);
            actions.AddComponentParameter(5, "Variant", Variant.Filled);
            actions.AddComponentParameter(6, "Color", Color.Primary);
            // Because the callback is created with this as the receiver, the page re-renders after
            // the awaited save finishes. That is what hides the dialog or shows the reloaded list.
            actions.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, save));
            actions.AddComponentParameter(8, "ChildContent", Localized("Save"));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Only the field uses the lines argument; null leaves MudTextField's default of a single line.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, int sequence, string labelKey, int? lines, string? value, Action<string> setValue)
    {
        builder.OpenComponent<MudTextField<string>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(sequence + 2, "Label", L[labelKey].Value);
        // Skipping sequence+3 when no line count is given is allowed, because sequence numbers
        // only need to be fixed per source location, not contiguous.
        if (lines.HasValue)
        {
            builder.AddComponentParameter(sequence + 3, "Lines", lines.Value);
        }
        builder.AddComponentParameter(sequence + 4, "Margin", Margin.Dense);
        builder.AddComponentParameter(sequence + 5, "Value", value);
        builder.AddComponentParameter(sequence + 6, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.CloseComponent();
    }

    private void AddDatePicker(RenderTreeBuilder builder, int sequence, string labelKey, DateTime? date, Action<DateTime?> setDate)
    {
        // Date-only input; the picked DateTime? is passed back through setDate without conversion.
        builder.OpenComponent<MudDatePicker>(sequence);
        builder.AddComponentParameter(sequence + 1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(sequence + 2, "Label", L[labelKey].Value);
        builder.AddComponentParameter(sequence + 3, "Margin", Margin.Dense);
        builder.AddComponentParameter(sequence + 4, "Date", date);
        builder.AddComponentParameter(sequence + 5, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, setDate));
        builder.CloseComponent();
    }

    private void AddNumericField(RenderTreeBuilder builder, int sequence, string labelKey, int? value, Action<int?> setValue)
    {
        // A nullable int, so clearing the field stores null rather than zero.
        builder.OpenComponent<MudNumericField<int?>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(sequence + 2, "Label", L[labelKey].Value);
        builder.AddComponentParameter(sequence + 3, "Margin", Margin.Dense);
        builder.AddComponentParameter(sequence + 4, "Value", value);
        builder.AddComponentParameter(sequence + 5, "ValueChanged", EventCallback.Factory.Create<int?>(this, setValue));
        builder.CloseComponent();
    }

    // ── lifecycle ─────────────────────────────────────────────────────────────

    protected override async Task OnInitializedAsync()
    {
        // Runs once when the page is first initialized. A failed or empty response leaves
        // _templates as the empty list with no message, so the template select simply has no
        // options.
        var result = await TemplateService.GetTemplatesAsync();
        if (result.Valid && result.Response is not null)
        {
            _templates = result.Response.ToList();
        }
    }

    // ── patient search ────────────────────────────────────────────────────────

    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        // Blank or whitespace input returns no matches without calling the service.
        if (string.IsNullOrWhiteSpace(value))
        {
            return [];
        }

        var result = await PatientService.SearchPatientsAsync(value, ct);
        // A failed search yields an empty suggestion list rather than an error message.
        return result.Valid ? result.Response : [];
    }

    private async Task OnPatientSelected(PatientDto? patient)
    {
        // Set before awaiting, so the toolbar buttons switch on at once and the guard below can
        // compare against the latest selection.
        _selectedPatient = patient;
        if (patient is null)
        {
            // Clearing the autocomplete drops back to the no-patient state, and the table receives
            // null again.
            _certificates = null;
            return;
        }

        // The reload helpers pass _selectedPatient itself, so for them the reference check that
        // follows always passes.
        var result = await Service.GetByPatientAsync(patient.Id);
        // A later selection made while this call ran owns the list.
        if (!ReferenceEquals(_selectedPatient, patient)) return;
        // Example: select A, whose fetch is slow, then select B; B's list arrives first, and when
        // A's fetch finishes the check sees B is selected and returns, so A's list is never shown.
        _certificates = result.Valid ? result.Response.ToList() : [];
    }

    private void New()
    {
        // Relies on the Add button being disabled while no patient is chosen. The DTO gets only
        // the patient id, ValidFrom starts at today and ValidTo is cleared.
        _dto = new MedicalCertificateCreateUpdateDto { PatientId = _selectedPatient!.Id };
        _validFrom = DateTime.Today;
        _validTo = null;
        _showDialog = true;
    }

    private void Edit(MedicalCertificateDto c)
    {
        // Copies the row into a new DTO so the table's instance is not edited in place. The Id is
        // carried so the save call gets the existing certificate's id, and PatientId comes from
        // the current selection, not from the row.
        _dto = new MedicalCertificateCreateUpdateDto
        {
            Id = c.Id,
            PatientId = _selectedPatient!.Id,
            CertificateType = c.CertificateType,
            Diagnosis = c.Diagnosis,
            Recommendations = c.Recommendations,
            Notes = c.Notes,
            ValidFrom = c.ValidFrom,
            ValidTo = c.ValidTo,
            SickLeaveDays = c.SickLeaveDays
        };
        // Seeds the bound date fields from the row, since the pickers read them rather than _dto.
        _validFrom = c.ValidFrom;
        _validTo = c.ValidTo;
        _showDialog = true;
    }

    private void NewFromTemplate()
    {
        // Mirrors New for the template dialog: a fresh DTO with the patient id, start date today
        // and no end date.
        _templateDto = new MedicalCertificateCreateDto { PatientId = _selectedPatient!.Id };
        _templateStartDate = DateTime.Today;
        _templateEndDate = null;
        _showTemplateDialog = true;
    }

    private void PrintCertificate(MedicalCertificateDto certificate)
    {
        // forceLoad false keeps navigation inside the running app instead of a full page reload.
        Navigation.NavigateTo($"/print/MedicalCertificate/{certificate.Id}", forceLoad: false);
    }

    private async Task Save()
    {
        // The date fields must be copied before the call, or the DTO would still hold the dates it
        // was created with.
        _dto.ValidFrom = _validFrom;
        _dto.ValidTo = _validTo;
        var result = await Service.CreateOrUpdateAsync(_dto);
        // On failure the dialog stays open with the user's input and the error goes to a snackbar;
        // a successful Save shows no success message.
        if (result.Valid)
        {
            _showDialog = false;
            // Reloads the selected patient's certificates so the table shows the saved row.
            await OnPatientSelected(_selectedPatient);
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task SaveFromTemplate()
    {
        // Same copy step as Save, for the template DTO.
        _templateDto.StartDate = _templateStartDate;
        _templateDto.EndDate = _templateEndDate;
        var result = await TemplateService.CreateCertificateAsync(_templateDto);
        if (result.Valid)
        {
            _showTemplateDialog = false;
            // Unlike Save, success here shows a confirmation snackbar before the list reloads.
            Snackbar.Add(L["SavedSuccessfully"]!, Severity.Success);
            await OnPatientSelected(_selectedPatient);
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task Issue(Guid id)
    {
        // Issue needs only the id; on success the reload brings back the new status, which
        // replaces the Issue button with Revoke.
        var result = await Service.IssueAsync(id);
        if (result.Valid)
        {
            await OnPatientSelected(_selectedPatient);
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task Revoke(Guid id)
    {
        // On success the reload shows the revoked status, which removes the Revoke button.
        var result = await Service.RevokeAsync(id);
        if (result.Valid)
        {
            await OnPatientSelected(_selectedPatient);
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task Delete(Guid id)
    {
        // The certificate number is looked up only for the confirmation text and is null if the id
        // is not in the current list.
        var cert = _certificates?.FirstOrDefault(c => c.Id == id);
        // A declined confirmation returns before any service call, so nothing is deleted.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, cert?.CertificateNumber))
        {
            return;
        }
        var result = await Service.DeleteAsync(id);
        if (result.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"]!, Severity.Success);
            // Reloading after a delete is what removes the row; the local list is not edited.
            await OnPatientSelected(_selectedPatient);
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    // ── shared status helpers ─────────────────────────────────────────────────

    private static StatusTone GetCertificateStatusTone(ValmeRex.Data.Models.MedicalCertificateStatus status) =>
        status switch
        {
            ValmeRex.Data.Models.MedicalCertificateStatus.Issued => StatusTone.Success,
            ValmeRex.Data.Models.MedicalCertificateStatus.Revoked => StatusTone.Danger,
            ValmeRex.Data.Models.MedicalCertificateStatus.Draft => StatusTone.Muted,
            _ => StatusTone.Neutral
        };
}
