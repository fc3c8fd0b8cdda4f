/*
 * Renders a clinical decision support page with two tabs: one lists active clinical alerts, and
 * the other lists clinical rules and can show an inline add or edit form above them. The page is
 * built by hand in BuildRenderTree rather than from markup. OnInitializedAsync calls LoadData,
 * which fills _alerts and _rules from CdsService, and each successful acknowledge, dismiss, save
 * or delete calls LoadData again so both tables are refreshed from the service. The rule form
 * edits the object held in _editRule, which AddRule or EditRule creates and SaveRule sends, while
 * _showRuleForm decides whether the form is drawn. Small helpers build the repeated MudBlazor
 * pieces, each resolving its text through the injected localizer.
 */
using ValmeRex.Data.Models;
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

namespace ValmeRex.Shared.UI.Pages.Clinical;

[Authorize]
[Route("/clinical-alerts")]
public class ClinicalAlerts : ComponentBase
{
    /// <summary>
    /// These strings are inner SVG markup, passed as the Icon, EmptyIcon and StartIcon parameters
    /// of the MudBlazor components that draw them.
    /// </summary>
    private const string ActiveAlertsIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M18 16v-5c0-3.07-1.64-5.64-4.5-6.32V4c0-.83-.67-1.5-1.5-1.5s-1.5.67-1.5 1.5v.68C7.63 5.36 6 7.92 6 11v5l-2 2v1h16v-1l-2-2zm-5 0h-2v-2h2v2zm0-4h-2V8h2v4zm-1 10c1.1 0 2-.9 2-2h-4c0 1.1.89 2 2 2z\"/>";
    private const string NoAlertsIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 22c1.1 0 2-.9 2-2h-4c0 1.1.9 2 2 2zm6-6v-5c0-3.07-1.63-5.64-4.5-6.32V4c0-.83-.67-1.5-1.5-1.5s-1.5.67-1.5 1.5v.68C7.64 5.36 6 7.92 6 11v5l-2 2v1h16v-1l-2-2zm-2 1H8v-6c0-2.48 1.51-4.5 4-4.5s4 2.02 4 4.5v6zM7.58 4.08L6.15 2.65C3.75 4.48 2.17 7.3 2.03 10.5h2c.15-2.65 1.51-4.97 3.55-6.42zm12.39 6.42h2c-.15-3.2-1.73-6.02-4.12-7.85l-1.42 1.43c2.02 1.45 3.39 3.77 3.54 6.42z\"/>";
    private const string RulesIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M16.54,11L13,7.46l1.41-1.41l2.12,2.12l4.24-4.24l1.41,1.41L16.54,11z M11,7H2v2h9V7z M21,13.41L19.59,12L17,14.59 L14.41,12L13,13.41L15.59,16L13,18.59L14.41,20L17,17.41L19.59,20L21,18.59L18.41,16L21,13.41z M11,15H2v2h9V15z\"/></g>";
    private const string CheckIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16.17L4.83 12l-1.42 1.41L9 19 21 7l-1.41-1.41z\"/>";
    private const string CloseIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    /// <summary>
    /// Shared by both tables as their page-size choices.
    /// </summary>
    private static readonly int[] PageSizeOptions = { 10, 25, 50 };
    /// <summary>
    /// These are the values a rule's Severity can be set to in the form; each one is also the
    /// localizer key for its visible label, and GetSeverityTone maps them to pill tones.
    /// </summary>
    private static readonly string[] SeverityOptions = { "Info", "Warning", "Critical", "Blocking" };

    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private ValmeRexalDecisionSupportService CdsService { get; set; } = default!;

    /// <summary>
    /// LoadData replaces the whole list; starting with empty lists lets the first render bind both
    /// tables before any data arrives.
    /// </summary>
    private List<ClinicalAlertDto> _alerts = new();
    private List<ClinicalRuleDto> _rules = new();
    /// <summary>
    /// Starts true so the tables show their loading state in the first render, which Blazor
    /// performs while OnInitializedAsync is still awaiting the service.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// Cancel and a successful save set this back to false but leave _editRule assigned.
    /// </summary>
    private bool _showRuleForm;
    /// <summary>
    /// This is always a separate object from the table rows, so typing in the form changes nothing
    /// in _rules until a save succeeds and LoadData reloads the list.
    /// </summary>
    private ClinicalRuleDto? _editRule;

    /// <summary>
    /// Sequence numbers restart at 0 inside every RenderFragment lambda because each fragment is
    /// its own region; they must stay fixed per source position so the diff can match old and new
    /// frames.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", L["ClinicalDecisionSupport"].Value);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(0);
            card.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudTabs>(0);
                content.AddComponentParameter(1, "Elevation", 2);
                content.AddComponentParameter(2, "Rounded", true);
                content.AddComponentParameter(3, "ApplyEffectsToContainer", true);
                content.AddComponentParameter(4, "TabPanelsClass", "pa-4");
                content.AddAttribute(5, "ChildContent", (RenderFragment)(tabs =>
                {
                    tabs.OpenComponent<MudTabPanel>(0);
                    tabs.AddComponentParameter(1, "Text", L["ActiveAlerts"].Value);
                    tabs.AddComponentParameter(2, "Icon", ActiveAlertsIcon);
                    // The tab panels receive RenderAlertsTab and RenderRulesTab as fragments, so
                    // each render reads the fields' current values.
                    tabs.AddAttribute(3, "ChildContent", (RenderFragment)RenderAlertsTab);
                    tabs.CloseComponent();

                    tabs.OpenComponent<MudTabPanel>(4);
                    tabs.AddComponentParameter(5, "Text", L["Rules"].Value);
                    tabs.AddComponentParameter(6, "Icon", RulesIcon);
                    tabs.AddAttribute(7, "ChildContent", (RenderFragment)RenderRulesTab);
                    tabs.CloseComponent();
                }));
                content.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderAlertsTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<ClinicalAlertDto>>(0);
        builder.AddComponentParameter(1, "Items", (IEnumerable<ClinicalAlertDto>)_alerts);
        builder.AddComponentParameter(2, "Loading", _isLoading);
        builder.AddComponentParameter(3, "ShowSearch", false);
        builder.AddComponentParameter(4, "CountLabel", L["ActiveAlerts"].Value);
        builder.AddComponentParameter(5, "EmptyTitle", L["NoDataAvailable"].Value);
        builder.AddComponentParameter(6, "EmptyIcon", NoAlertsIcon);
        builder.AddComponentParameter(7, "PageSizeOptions", PageSizeOptions);
        // The header keys are listed in the same order as the cells that RenderAlertRow writes.
        builder.AddAttribute(8, "HeaderContent", (RenderFragment)(header =>
            RenderHeaders(header, "Patient", "Type", "Severity", "Message", "Date", "Actions")));
        // Given one alert, the template returns a fragment that writes that alert's cells through
        // RenderAlertRow.
        builder.AddAttribute(9, "RowTemplate", (RenderFragment<ClinicalAlertDto>)(alert => row => RenderAlertRow(row, alert)));
        builder.CloseComponent();
    }

    private void RenderAlertRow(RenderTreeBuilder builder, ClinicalAlertDto alert)
    {
        // Each cell passes its column key again as its DataLabel, so a cell's label text matches
        // its header.
        RenderCell(builder, "Patient", cell => cell.AddContent(0, alert.PatientName));
        RenderCell(builder, "Type", cell => cell.AddContent(0, LocalizerExtensions.Lookup(L, alert.AlertType)));
        RenderCell(builder, "Severity", cell =>
            RenderStatusPill(cell, GetSeverityTone(alert.Severity), LocalizerExtensions.Lookup(L, alert.Severity)));
        RenderCell(builder, "Message", cell => cell.AddContent(0, LocalizerExtensions.ServerMessage(L, alert.Message)));
        // In a custom format, "/" and ":" are the current culture's date and time separators; the
        // order is always day, month, year, then 24-hour time.
        RenderCell(builder, "Date", cell => cell.AddContent(0, alert.CreatedAt.ToString("dd/MM/yyyy HH:mm")));
        RenderCell(builder, "Actions", cell =>
        {
            // An acknowledged alert gets an empty Actions cell; only unacknowledged alerts show
            // both buttons.
            if (alert.IsAcknowledged) return;
            // Creating the callback with this as receiver makes Blazor re-render the page once the
            // handler's task completes.
            RenderIconButton(cell, CheckIcon, Color.Success, "Acknowledge",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Acknowledge(alert)), withTitle: true);
            RenderIconButton(cell, CloseIcon, Color.Default, "Dismiss",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Dismiss(alert)), withTitle: true);
        });
    }

    private void RenderRulesTab(RenderTreeBuilder builder)
    {
        // The form code dereferences _editRule with the null-forgiving operator, so the form is
        // drawn only when an edit object exists as well as the flag being set.
        if (_showRuleForm && _editRule != null)
        {
            // The Key is the _editRule instance; AddRule and EditRule each assign a new instance,
            // so the key differs every time the form is opened.
            builder.OpenComponent<RevealOnChange>(0);
            builder.AddComponentParameter(1, "Key", _editRule);
            builder.AddComponentParameter(2, "WhenShown", true);
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(3);
            builder.AddComponentParameter(4, "Class", "pa-4 mb-4");
            builder.AddComponentParameter(5, "Elevation", 2);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderRuleForm);
            builder.CloseComponent();
        }

        // The table keeps sequence numbers 7 onward whether or not the form branch runs, so its
        // frames match across renders when the form appears or disappears.
        builder.OpenComponent<DataTable<ClinicalRuleDto>>(7);
        builder.AddComponentParameter(8, "Items", (IEnumerable<ClinicalRuleDto>)_rules);
        builder.AddComponentParameter(9, "Loading", _isLoading);
        builder.AddComponentParameter(10, "ShowSearch", false);
        builder.AddComponentParameter(11, "CountLabel", L["Rules"].Value);
        builder.AddComponentParameter(12, "EmptyTitle", L["NoDataAvailable"].Value);
        builder.AddComponentParameter(13, "EmptyIcon", RulesIcon);
        builder.AddComponentParameter(14, "PageSizeOptions", PageSizeOptions);
        builder.AddAttribute(15, "ToolbarActions", (RenderFragment)RenderAddRuleButton);
        builder.AddAttribute(16, "HeaderContent", (RenderFragment)(header =>
            RenderHeaders(header, "Name", "Category", "Severity", "Active", "Actions")));
        builder.AddAttribute(17, "RowTemplate", (RenderFragment<ClinicalRuleDto>)(rule => row => RenderRuleRow(row, rule)));
        // The same Add button is rendered both in the toolbar and as the empty-state action.
        builder.AddAttribute(18, "EmptyAction", (RenderFragment)RenderAddRuleButton);
        builder.CloseComponent();
    }

    /// <summary>
    /// Every input writes straight into _editRule through its ValueChanged callback. Because the
    /// callback targets this component, the page re-renders after each change, so the diagnosis
    /// fields appear as soon as the category changes.
    /// </summary>
    private void RenderRuleForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
        {
            // An item with xs 12 and sm 4 gives three fields per row from the small breakpoint up
            // and one per row below it; a null sm keeps the item full width at every size.
            RenderGridItem(grid, 12, 4, item =>
            {
                item.OpenComponent<MudTextField<string>>(0);
                item.AddComponentParameter(1, "AutoFocus", true);
                item.AddComponentParameter(2, "Variant", Variant.Outlined);
                item.AddComponentParameter(3, "Label", L["Name"].Value);
                item.AddComponentParameter(4, "Required", true);
                item.AddComponentParameter(5, "RequiredError", L["Required"].Value);
                item.AddComponentParameter(6, "Value", _editRule!.Name);
                item.AddComponentParameter(7, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => _editRule!.Name = value));
                item.CloseComponent();
            });
            RenderGridItem(grid, 12, 4, item =>
                RenderSelect(item, "Category", _editRule!.Category, value => _editRule!.Category = value,
                    Enum.GetNames<ClinicalRuleType>()));
            RenderGridItem(grid, 12, 4, item =>
                RenderSelect(item, "Severity", _editRule!.Severity, value => _editRule!.Severity = value,
                    SeverityOptions));
            RenderGridItem(grid, 12, null, item =>
                RenderTextField(item, "Condition", _editRule!.Condition, value => _editRule!.Condition = value,
                    lines: 3, helperTextKey: "ClinicalRuleConditionHelp"));
            RenderGridItem(grid, 12, null, item =>
                RenderTextField(item, "Message", _editRule!.Message, value => _editRule!.Message = value,
                    lines: 2));
            RenderGridItem(grid, 12, null, item =>
                RenderTextField(item, "Recommendation", _editRule!.Recommendation, value => _editRule!.Recommendation = value));

            // This compares against one of those enum names. For example, picking
            // DiagnosisSuggestion adds the suggested-diagnosis field (8 of 12 columns) and the ICD
            // code field (4 of 12), which share one row from the small breakpoint up.
            if (_editRule!.Category == "DiagnosisSuggestion")
            {
                RenderGridItem(grid, 12, 8, item =>
                    RenderTextField(item, "SuggestedDiagnosis", _editRule!.SuggestedDiagnosis, value => _editRule!.SuggestedDiagnosis = value,
                        helperTextKey: "ClinicalRuleSuggestedDiagnosisHelp"));
                RenderGridItem(grid, 12, 4, item =>
                    RenderTextField(item, "IcdCode", _editRule!.SuggestedIcdCode, value => _editRule!.SuggestedIcdCode = value));
            }

            RenderGridItem(grid, 12, null, item =>
            {
                item.OpenComponent<MudSwitch<bool>>(0);
                item.AddComponentParameter(1, "Label", L["Active"].Value);
                item.AddComponentParameter(2, "Color", Color.Primary);
                item.AddComponentParameter(3, "Value", _editRule!.IsActive);
                item.AddComponentParameter(4, "ValueChanged",
                    EventCallback.Factory.Create<bool>(this, value => _editRule!.IsActive = value));
                item.CloseComponent();
            });
        }));
        builder.CloseComponent();

        // Numbering continues from the grid's 0 and 1 because these frames belong to the same
        // builder.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex justify-end mt-4");

        builder.OpenComponent<MudButton>(4);
        builder.AddComponentParameter(5, "Variant", Variant.Outlined);
        // Cancel only hides the form. _editRule keeps the unsaved input until the next Add or Edit
        // replaces it with a new object.
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showRuleForm = false; }));
        builder.AddComponentParameter(7, "Class", "me-2");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(button => button.AddContent(0, L["Cancel"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(9);
        builder.AddComponentParameter(10, "Variant", Variant.Filled);
        builder.AddComponentParameter(11, "Color", Color.Primary);
        // SaveRule checks only the name; the other fields are sent as typed.
        builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveRule));
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(button => button.AddContent(0, L["Save"].Value)));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderRuleRow(RenderTreeBuilder builder, ClinicalRuleDto rule)
    {
        RenderCell(builder, "Name", cell => cell.AddContent(0, rule.Name));
        RenderCell(builder, "Category", cell => cell.AddContent(0, LocalizerExtensions.Lookup(L, rule.Category)));
        RenderCell(builder, "Severity", cell =>
            RenderStatusPill(cell, GetSeverityTone(rule.Severity), LocalizerExtensions.Lookup(L, rule.Severity)));
        // Active rules get a success pill, and inactive ones a muted pill with the Inactive label.
        RenderCell(builder, "Active", cell =>
        {
            if (rule.IsActive)
                RenderStatusPill(cell, StatusTone.Success, L["Active"].Value);
            else
                RenderStatusPill(cell, StatusTone.Muted, L["Inactive"].Value);
        });
        RenderCell(builder, "Actions", cell =>
        {
            // Edit passes no colour, so the button keeps its default colour, and no title, so only
            // aria-label names it.
            RenderIconButton(cell, EditIcon, null, "Edit",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => EditRule(rule)), withTitle: false);
            RenderIconButton(cell, DeleteIcon, Color.Error, "Delete",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteRule(rule)), withTitle: true);
        });
    }

    private void RenderAddRuleButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "StartIcon", AddIcon);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddRule));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(button => button.AddContent(0, L["Add"].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// The loop reuses sequence 0 for every header, which Blazor accepts for repeated siblings;
    /// headers appear in the order the keys are given.
    /// </summary>
    private void RenderHeaders(RenderTreeBuilder builder, params string[] labelKeys)
    {
        foreach (var key in labelKeys)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(th => th.AddContent(0, L[key].Value)));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// The column key becomes the cell's localized DataLabel, and the given fragment is used
    /// unchanged as the cell's content.
    /// </summary>
    private void RenderCell(RenderTreeBuilder builder, string labelKey, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", L[labelKey].Value);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// This helper is static because it needs no localizer: callers pass an already localized
    /// label.
    /// </summary>
    private static void RenderStatusPill(RenderTreeBuilder builder, StatusTone tone, string? label)
    {
        builder.OpenComponent<StatusPill>(0);
        builder.AddComponentParameter(1, "Tone", tone);
        builder.AddComponentParameter(2, "Label", label);
        builder.CloseComponent();
    }

    /// <summary>
    /// A null colour leaves the Color parameter unset, so the component's default applies, and
    /// sequence 3 is skipped. The aria-label is always set from labelKey, and withTitle adds the
    /// same text as the title.
    /// </summary>
    private void RenderIconButton(RenderTreeBuilder builder, string icon, Color? color, string labelKey,
        EventCallback<MouseEventArgs> onClick, bool withTitle)
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", icon);
        builder.AddComponentParameter(2, "Size", Size.Small);
        if (color.HasValue)
            builder.AddComponentParameter(3, "Color", color.Value);
        builder.AddComponentParameter(4, "OnClick", onClick);
        builder.AddComponentParameter(5, "aria-label", L[labelKey].Value);
        if (withTitle)
            builder.AddComponentParameter(6, "title", L[labelKey].Value);
        builder.CloseComponent();
    }

    /// <summary>
    /// A null sm skips the sm parameter, so only the xs width applies.
    /// </summary>
    private static void RenderGridItem(RenderTreeBuilder builder, int xs, int? sm, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", xs);
        if (sm.HasValue)
            builder.AddComponentParameter(2, "sm", sm.Value);
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Lines and HelperText are added only when given. helperTextKey is a localizer key, not
    /// display text.
    /// </summary>
    private void RenderTextField(RenderTreeBuilder builder, string labelKey, string? value, Action<string> setValue,
        int? lines = null, string? helperTextKey = null)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", L[labelKey].Value);
        if (lines.HasValue)
            builder.AddComponentParameter(3, "Lines", lines.Value);
        if (helperTextKey != null)
            builder.AddComponentParameter(4, "HelperText", L[helperTextKey].Value);
        builder.AddComponentParameter(5, "Value", value);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each option string is both the value that is stored and the localizer key for the item's
    /// visible text.
    /// </summary>
    private void RenderSelect(RenderTreeBuilder builder, string labelKey, string? value, Action<string> setValue,
        IEnumerable<string> options)
    {
        builder.OpenComponent<MudSelect<string>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", L[labelKey].Value);
        builder.AddComponentParameter(3, "Value", value);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(select =>
        {
            foreach (var option in options)
            {
                select.OpenComponent<MudSelectItem<string>>(0);
                select.AddComponentParameter(1, "Value", option);
                select.AddAttribute(2, "ChildContent", (RenderFragment)(item => item.AddContent(0, L[option].Value)));
                select.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Loading begins here; later reloads come only from the action handlers.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    /// <summary>
    /// The two lists load one after the other. A result that is not Valid, or that has a null
    /// Response, leaves that list unchanged, so a failed rules call still shows freshly loaded
    /// alerts. The finally block clears _isLoading even if a call throws, and the exception then
    /// reaches the caller.
    /// </summary>
    private async Task LoadData()
    {
        _isLoading = true;
        try
        {
            var alertsResult = await CdsService.GetActiveAlertsAsync();
            if (alertsResult.Valid && alertsResult.Response != null)
                _alerts = alertsResult.Response.ToList();

            var rulesResult = await CdsService.GetRulesAsync();
            if (rulesResult.Valid && rulesResult.Response != null)
                _rules = rulesResult.Response.ToList();
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// On success the page reloads both lists from the service instead of editing _alerts in place;
    /// on failure it shows the result's error message and leaves the table unchanged.
    /// </summary>
    private async Task Acknowledge(ClinicalAlertDto alert)
    {
        var result = await CdsService.AcknowledgeAlertAsync(alert.Id, Guid.Empty);
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Works the same way as Acknowledge but calls DismissAlertAsync, with the same reload on
    /// success and error message on failure.
    /// </summary>
    private async Task Dismiss(ClinicalAlertDto alert)
    {
        var result = await CdsService.DismissAlertAsync(alert.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// A new rule starts as Warning and active. No Id is assigned here, which decides SaveRule's
    /// branch.
    /// </summary>
    private void AddRule()
    {
        _editRule = new ClinicalRuleDto { Severity = "Warning", IsActive = true };
        _showRuleForm = true;
    }

    /// <summary>
    /// Copies the row property by property into a new object, so the table row stays untouched
    /// while the form is edited.
    /// </summary>
    private void EditRule(ClinicalRuleDto r)
    {
        _editRule = new ClinicalRuleDto
        {
            Id = r.Id, Name = r.Name, RuleType = r.RuleType, Severity = r.Severity,
            Specialty = r.Specialty, Condition = r.Condition, Message = r.Message,
            Recommendation = r.Recommendation, IsActive = r.IsActive, Priority = r.Priority,
            SuggestedDiagnosis = r.SuggestedDiagnosis, SuggestedIcdCode = r.SuggestedIcdCode
        };
        _showRuleForm = true;
    }

    /// <summary>
    /// A blank or whitespace-only name returns with no message and leaves the form open. An Id
    /// equal to Guid.Empty selects CreateRuleAsync; any other Id selects UpdateRuleAsync. On
    /// failure the form stays open with the user's input so it can be saved again.
    /// </summary>
    private async Task SaveRule()
    {
        if (_editRule == null || string.IsNullOrWhiteSpace(_editRule.Name)) return;

        var result = _editRule.Id == Guid.Empty
            ? await CdsService.CreateRuleAsync(_editRule)
            : await CdsService.UpdateRuleAsync(_editRule);

        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _showRuleForm = false;
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Nothing is deleted unless the confirmation call returns true; the rule's name is passed to
    /// that call.
    /// </summary>
    private async Task DeleteRule(ClinicalRuleDto item)
    {
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, item.Name)) return;
        var result = await CdsService.DeleteRuleAsync(item.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Only Critical and Warning get their own tones. Info, Blocking, null and any other text all
    /// fall to Info, so a Blocking alert shows the same tone as an Info one.
    /// </summary>
    private StatusTone GetSeverityTone(string? severity) => severity switch
    {
        "Critical" => StatusTone.Danger,
        "Warning" => StatusTone.Warning,
        _ => StatusTone.Info
    };
}
