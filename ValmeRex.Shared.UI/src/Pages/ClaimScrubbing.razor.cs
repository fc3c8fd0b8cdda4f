/*
 * Renders a page with two tabs. One lists claim scrub rules with add, edit and delete actions; the
 * other scrubs one claim by its id and shows the resulting log entries. Rules come from
 * IClaimScrubService into _rules on initialization, after a valid save and after each confirmed
 * delete, and scrub results replace _logs. One shared dialog edits _ruleDto: NewRule or EditRule
 * fills it and sets _showRuleDialog, and SaveRule sends it back to the service. The render tree is
 * built by hand in C#, with small helpers for headers, cells, status pills, read-only checkboxes
 * and text fields.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.DTOs;
using ValmeRex.Data.Models;
using Microsoft.Extensions.Localization;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Shared.UI;

namespace ValmeRex.Shared.UI.Pages
{
    /// <summary>
    /// Requires an authorized user and is routed at /claim-scrubbing; BuildRenderTree also places
    /// all content inside ModuleGuard with the ClaimsScrubbing module name.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Route("/claim-scrubbing")]
    public class ClaimScrubbing : ComponentBase
    {
        /// <summary>
        /// SVG markup fragments passed as Icon, StartIcon, EmptyIcon and AdornmentIcon parameters
        /// to MudBlazor components and DataTable.
        /// </summary>
        private const string RuleIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M16.54,11L13,7.46l1.41-1.41l2.12,2.12l4.24-4.24l1.41,1.41L16.54,11z M11,7H2v2h9V7z M21,13.41L19.59,12L17,14.59 L14.41,12L13,13.41L15.59,16L13,18.59L14.41,20L17,17.41L19.59,20L21,18.59L18.41,16L21,13.41z M11,15H2v2h9V15z\"/></g>";
        private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
        private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
        private const string ScrubIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 19.59V8l-6-6H6c-1.1 0-1.99.9-1.99 2L4 20c0 1.1.89 2 1.99 2H18c.45 0 .85-.15 1.19-.4l-4.43-4.43c-.8.52-1.74.83-2.76.83-2.76 0-5-2.24-5-5s2.24-5 5-5 5 2.24 5 5c0 1.02-.31 1.96-.83 2.75L20 19.59zM9 13c0 1.66 1.34 3 3 3s3-1.34 3-3-1.34-3-3-3-3 1.34-3 3z\"/>";
        private const string ScrubEmptyIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M14 2H6c-1.1 0-1.99.9-1.99 2L4 20c0 1.1.89 2 1.99 2H18c1.1 0 2-.9 2-2V8l-6-6zM6 4h7l5 5v8.58l-1.84-1.84c1.28-1.94 1.07-4.57-.64-6.28C14.55 8.49 13.28 8 12 8c-1.28 0-2.55.49-3.53 1.46-1.950 1.95-1.95 5.11 0 7.05.97.97 2.25 1.46 3.53 1.46.96 0 1.920-.28 2.75-.83L17.6 20H6V4zm8.11 11.1c-.56.56-1.31.88-2.11.88s-1.55-.31-2.11-.88c-.56-.56-.88-1.31-.88-2.11s.31-1.55.88-2.11c.56-.57 1.31-.88 2.11-.88s1.55.31 2.11.88c.56.56.88 1.31.88 2.11s-.31 1.55-.88 2.11z\"/>";
        private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.910 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";

        /// <summary>
        /// Used only by DeleteRule, through ConfirmDeleteAsync, to ask before a rule is removed.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private IDialogService DialogService { get; set; }

        /// <summary>
        /// GetRulesAsync, CreateOrUpdateRuleAsync and ScrubClaimAsync results are read through
        /// Valid and Response; the DeleteRuleAsync result is awaited but not read.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        IClaimScrubService Service { get; set; }

        /// <summary>
        /// Every visible label is looked up by key here, including column headers, cell data labels
        /// and the enum member names in the result-level select.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        IStringLocalizer<AppStrings> L { get; set; }

        /// <summary>
        /// Rows of the rules table; LoadRules replaces the whole list and sets it to an empty list
        /// when the response is not valid.
        /// </summary>
        private List<ClaimScrubRuleDto> _rules = new();
        /// <summary>
        /// Rows of the scrub tab; empty until ScrubClaim runs with a parsable id, then replaced by
        /// each scrub's results.
        /// </summary>
        private List<ClaimScrubLogDto> _logs = new();
        /// <summary>
        /// Form model of the rule dialog; its inputs write straight into it through ValueChanged,
        /// so edits stay here after Cancel until NewRule or EditRule assigns a new object.
        /// </summary>
        private ClaimScrubRuleCreateUpdateDto _ruleDto = new();

        /// <summary>
        /// Bound to the dialog's Visible; set by NewRule and EditRule, cleared by Cancel, by the
        /// dialog's VisibleChanged and by a valid save.
        /// </summary>
        private bool _showRuleDialog;
        /// <summary>
        /// Raw text of the claim id field; it is parsed as a Guid only when the search adornment is
        /// clicked.
        /// </summary>
        private string _claimIdStr = string.Empty;

        /// <summary>
        /// Tree is ModuleGuard containing PageHeader, MudTabs with both tab panels, and the rule
        /// dialog. The dialog sits beside the tabs, so its visibility depends on _showRuleDialog
        /// alone, not on the active tab.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ModuleGuard>(0);
            builder.AddComponentParameter(1, "Module", "ClaimsScrubbing");
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<PageHeader>(3);
                content.AddComponentParameter(4, "Title", L["ClaimScrubbing"].Value);
                content.CloseComponent();

                content.OpenComponent<MudTabs>(5);
                content.AddComponentParameter(6, "Elevation", 2);
                content.AddComponentParameter(7, "Rounded", true);
                content.AddComponentParameter(8, "ApplyEffectsToContainer", true);
                content.AddComponentParameter(9, "TabPanelsClass", "pa-4");
                content.AddComponentParameter(10, "ChildContent", (RenderFragment)(tabs =>
                {
                    RenderRulesTab(tabs);
                    RenderScrubTab(tabs);
                }));
                content.CloseComponent();

                RenderRuleDialog(content);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Rules tab: a DataTable over _rules whose toolbar and empty state both use
        /// RenderAddButton, so a first rule can be created while the list is empty. Header keys
        /// match the RenderCell label keys in the row template, keeping header text and per-cell
        /// data labels in step.
        /// </summary>
        private void RenderRulesTab(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTabPanel>(0);
            builder.AddComponentParameter(1, "Text", L["ScrubRules"].Value);
            builder.AddComponentParameter(2, "Icon", RuleIcon);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<DataTable<ClaimScrubRuleDto>>(4);
                panel.AddComponentParameter(5, "Items", (IEnumerable<ClaimScrubRuleDto>)_rules);
                panel.AddComponentParameter(6, "ShowSearch", false);
                panel.AddComponentParameter(7, "CountLabel", L["ScrubRules"].Value);
                panel.AddComponentParameter(8, "EmptyTitle", L["NoDataAvailable"].Value);
                panel.AddComponentParameter(9, "EmptyIcon", RuleIcon);
                panel.AddComponentParameter(10, "ToolbarActions", (RenderFragment)RenderAddButton);
                panel.AddComponentParameter(11, "HeaderContent", (RenderFragment)(header =>
                    RenderHeaders(header, "RuleName", "Description", "ResultLevel", "Active", "SortOrder", "Actions")));
                // For each rule this returns a fragment that writes one MudTd per header, in the
                // same order as the header keys above.
                panel.AddComponentParameter(12, "RowTemplate", (RenderFragment<ClaimScrubRuleDto>)(rule => row =>
                {
                    RenderCell(row, "RuleName", cell => cell.AddContent(0, rule.RuleName));
                    RenderCell(row, "Description", cell => cell.AddContent(0, rule.Description));
                    // GetResultTone picks the pill color from ResultLevel, while the text is the
                    // DTO's ResultLevelName.
                    RenderCell(row, "ResultLevel", cell => RenderStatus(cell, GetResultTone(rule.ResultLevel), rule.ResultLevelName));
                    RenderCell(row, "Active", cell => RenderReadOnlyCheck(cell, rule.IsActive));
                    RenderCell(row, "SortOrder", cell => cell.AddContent(0, rule.SortOrder));
                    RenderCell(row, "Actions", cell =>
                    {
                        cell.OpenComponent<MudIconButton>(0);
                        cell.AddComponentParameter(1, "Icon", EditIcon);
                        cell.AddComponentParameter(2, "Size", Size.Small);
                        cell.AddComponentParameter(3, "aria-label", L["Edit"]);
                        // The closure captures this row's rule; EditRule copies it into _ruleDto
                        // and opens the dialog.
                        cell.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditRule(rule)));
                        cell.CloseComponent();

                        cell.OpenComponent<MudIconButton>(5);
                        cell.AddComponentParameter(6, "Icon", DeleteIcon);
                        cell.AddComponentParameter(7, "Color", Color.Error);
                        cell.AddComponentParameter(8, "Size", Size.Small);
                        cell.AddComponentParameter(9, "aria-label", L["Delete"]);
                        // Wrapped in Func<Task> so the EventCallback awaits DeleteRule, including
                        // its confirmation and reload, before the component re-renders.
                        cell.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => DeleteRule(rule))));
                        cell.CloseComponent();
                    });
                }));
                panel.AddComponentParameter(13, "EmptyAction", (RenderFragment)RenderAddButton);
                panel.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Scrub tab: the Filters slot holds the claim id box, whose search adornment runs
        /// ScrubClaim; results show in a DataTable over _logs, with no toolbar or empty action.
        /// </summary>
        private void RenderScrubTab(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTabPanel>(0);
            builder.AddComponentParameter(1, "Text", L["ScrubClaim"].Value);
            builder.AddComponentParameter(2, "Icon", ScrubIcon);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<DataTable<ClaimScrubLogDto>>(4);
                panel.AddComponentParameter(5, "Items", (IEnumerable<ClaimScrubLogDto>)_logs);
                panel.AddComponentParameter(6, "ShowSearch", false);
                panel.AddComponentParameter(7, "CountLabel", L["ScrubClaim"].Value);
                panel.AddComponentParameter(8, "EmptyTitle", L["NoDataAvailable"].Value);
                panel.AddComponentParameter(9, "EmptyIcon", ScrubEmptyIcon);
                panel.AddComponentParameter(10, "Filters", (RenderFragment)(filters =>
                {
                    filters.OpenComponent<MudTextField<string>>(0);
                    filters.AddComponentParameter(1, "Variant", Variant.Outlined);
                    filters.AddComponentParameter(2, "Label", L["InsuranceClaimId"].Value);
                    filters.AddComponentParameter(3, "Margin", Margin.Dense);
                    filters.AddComponentParameter(4, "Adornment", Adornment.End);
                    filters.AddComponentParameter(5, "AdornmentIcon", SearchIcon);
                    // Scrubbing starts only on the adornment click; typing only updates
                    // _claimIdStr through ValueChanged.
                    filters.AddComponentParameter(6, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(ScrubClaim)));
                    filters.AddComponentParameter(7, "Style", "min-width:260px;");
                    filters.AddComponentParameter(8, "Value", _claimIdStr);
                    filters.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _claimIdStr = value));
                    filters.CloseComponent();
                }));
                panel.AddComponentParameter(11, "HeaderContent", (RenderFragment)(header =>
                    RenderHeaders(header, "RuleName", "Result", "Message", "Date", "Overridden")));
                panel.AddComponentParameter(12, "RowTemplate", (RenderFragment<ClaimScrubLogDto>)(log => row =>
                {
                    RenderCell(row, "RuleName", cell => cell.AddContent(0, log.RuleName));
                    RenderCell(row, "Result", cell => RenderStatus(cell, GetResultTone(log.Result), log.ResultName));
                    // The message goes through the ServerMessage extension on the localizer, not
                    // the key indexer used for other labels.
                    RenderCell(row, "Message", cell => cell.AddContent(0, L.ServerMessage(log.Message)));
                    // "g" is the current culture's general short date and short time pattern.
                    RenderCell(row, "Date", cell => cell.AddContent(0, log.ScrubDate.ToString("g")));
                    RenderCell(row, "Overridden", cell => RenderReadOnlyCheck(cell, log.WasOverridden));
                }));
                panel.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Rule editor dialog with two-way visibility bound to _showRuleDialog. Each input reads
        /// _ruleDto on render and writes back on change, so the form shows whichever DTO NewRule or
        /// EditRule last assigned.
        /// </summary>
        private void RenderRuleDialog(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddComponentParameter(1, "Options", new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });
            builder.AddComponentParameter(2, "Visible", _showRuleDialog);
            builder.AddComponentParameter(3, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showRuleDialog = value));
            builder.AddComponentParameter(4, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(0);
                title.AddComponentParameter(1, "Typo", Typo.h6);
                title.AddComponentParameter(2, "ChildContent", (RenderFragment)(text => text.AddContent(3, L["ScrubRule"].Value)));
                title.CloseComponent();
            }));
            builder.AddComponentParameter(5, "DialogContent", (RenderFragment)(form =>
            {
                RenderTextField(form, "RuleName", _ruleDto.RuleName, value => _ruleDto.RuleName = value, null);
                // The last argument is the line count: null keeps a one-line field, while 2 and 3
                // give multi-line boxes for description and rule expression.
                RenderTextField(form, "Description", _ruleDto.Description, value => _ruleDto.Description = value, 2);
                RenderTextField(form, "RuleExpression", _ruleDto.RuleExpression, value => _ruleDto.RuleExpression = value, 3);

                form.OpenComponent<MudSelect<ClaimScrubResult>>(0);
                form.AddComponentParameter(1, "Variant", Variant.Outlined);
                form.AddComponentParameter(2, "Label", L["ResultLevel"].Value);
                form.AddComponentParameter(3, "Margin", Margin.Dense);
                form.AddComponentParameter(4, "Value", _ruleDto.ResultLevel);
                form.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<ClaimScrubResult>(this, value => _ruleDto.ResultLevel = value));
                form.AddComponentParameter(6, "ChildContent", (RenderFragment)(select =>
                {
                    // One option per ClaimScrubResult value, ordered by underlying value; each
                    // label is localized by the member name, so every member needs a resource key.
                    foreach (var result in Enum.GetValues<ClaimScrubResult>())
                    {
                        select.OpenComponent<MudSelectItem<ClaimScrubResult>>(0);
                        select.AddComponentParameter(1, "Value", result);
                        select.AddComponentParameter(2, "ChildContent", (RenderFragment)(item => item.AddContent(3, L[result.ToString()].Value)));
                        select.CloseComponent();
                    }
                }));
                form.CloseComponent();

                RenderTextField(form, "ErrorMessage", _ruleDto.ErrorMessage, value => _ruleDto.ErrorMessage = value, null);

                form.OpenComponent<MudNumericField<int>>(7);
                form.AddComponentParameter(8, "Variant", Variant.Outlined);
                form.AddComponentParameter(9, "Label", L["SortOrder"].Value);
                form.AddComponentParameter(10, "Margin", Margin.Dense);
                form.AddComponentParameter(11, "Value", _ruleDto.SortOrder);
                form.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _ruleDto.SortOrder = value));
                form.CloseComponent();

                form.OpenComponent<MudSwitch<bool>>(13);
                form.AddComponentParameter(14, "Label", L["Active"].Value);
                form.AddComponentParameter(15, "Color", Color.Primary);
                form.AddComponentParameter(16, "Value", _ruleDto.IsActive);
                form.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _ruleDto.IsActive = value));
                form.CloseComponent();
            }));
            builder.AddComponentParameter(6, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(0);
                actions.AddComponentParameter(1, "Variant", Variant.Text);
                // Cancel only hides the dialog; values already written to _ruleDto remain until
                // the next NewRule or EditRule replaces it.
                actions.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showRuleDialog = false));
                actions.AddComponentParameter(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, L["Cancel"].Value)));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(5);
                actions.AddComponentParameter(6, "Variant", Variant.Filled);
                actions.AddComponentParameter(7, "Color", Color.Primary);
                // SaveRule is awaited; the dialog stays open when the service response is not
                // valid.
                actions.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(SaveRule)));
                actions.AddComponentParameter(9, "ChildContent", (RenderFragment)(text => text.AddContent(10, L["Save"].Value)));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shared by the rules table's toolbar and its empty-state action; both open a blank,
        /// active rule form through NewRule.
        /// </summary>
        private void RenderAddButton(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Filled);
            builder.AddComponentParameter(2, "Color", Color.Primary);
            builder.AddComponentParameter(3, "StartIcon", AddIcon);
            builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(NewRule)));
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, L["Add"].Value)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits one MudTh per key, with the localized key as header text; key order sets column
        /// order and must match the RenderCell order in the row template.
        /// </summary>
        private void RenderHeaders(RenderTreeBuilder builder, params string[] keys)
        {
            foreach (var key in keys)
            {
                builder.OpenComponent<MudTh>(0);
                builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(header => header.AddContent(2, L[key].Value)));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// DataLabel gives the cell its localized column name, which MudBlazor tables show next to
        /// the value in their stacked small-screen layout.
        /// </summary>
        private void RenderCell(RenderTreeBuilder builder, string labelKey, RenderFragment content)
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddComponentParameter(1, "DataLabel", L[labelKey].Value);
            builder.AddComponentParameter(2, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Static because it needs no localizer; the caller supplies both tone and label text.
        /// </summary>
        private static void RenderStatus(RenderTreeBuilder builder, StatusTone tone, string label)
        {
            builder.OpenComponent<StatusPill>(0);
            builder.AddComponentParameter(1, "Tone", tone);
            builder.AddComponentParameter(2, "Label", label);
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows a boolean as a checkbox the user cannot toggle, used for the active and overridden
        /// flags.
        /// </summary>
        private static void RenderReadOnlyCheck(RenderTreeBuilder builder, bool value)
        {
            builder.OpenComponent<MudCheckBox<bool>>(0);
            builder.AddComponentParameter(1, "Value", value);
            builder.AddComponentParameter(2, "ReadOnly", true);
            builder.CloseComponent();
        }

        /// <summary>
        /// Lines is added only when a count is given, so single-line fields keep the component
        /// default. setValue becomes an EventCallback on this component, so each change also
        /// re-renders the page.
        /// </summary>
        private void RenderTextField(RenderTreeBuilder builder, string labelKey, string value, Action<string> setValue, int? lines)
        {
            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Outlined);
            builder.AddComponentParameter(2, "Label", L[labelKey].Value);
            if (lines.HasValue)
            {
                builder.AddComponentParameter(3, "Lines", lines.Value);
            }
            builder.AddComponentParameter(4, "Margin", Margin.Dense);
            builder.AddComponentParameter(5, "Value", value);
            builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.CloseComponent();
        }

        /// <summary>
        /// Only rules load at start; logs stay empty until a claim is scrubbed.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadRules();
        }

        /// <summary>
        /// An invalid response empties the table instead of keeping old rows, so a failed reload
        /// after save or delete shows no rules.
        /// </summary>
        private async Task LoadRules()
        {
            var response = await Service.GetRulesAsync();
            _rules = response.Valid ? response.Response.ToList() : new List<ClaimScrubRuleDto>();
        }

        /// <summary>
        /// Starts from a new DTO with IsActive preset to true and every other field at its default,
        /// then opens the dialog.
        /// </summary>
        private void NewRule()
        {
            _ruleDto = new ClaimScrubRuleCreateUpdateDto { IsActive = true };
            _showRuleDialog = true;
        }

        /// <summary>
        /// Copies each field, Id included, into a new DTO instead of editing the row object, so
        /// dialog changes do not show in the table until a valid save reloads the list.
        /// </summary>
        private void EditRule(ClaimScrubRuleDto rule)
        {
            _ruleDto = new ClaimScrubRuleCreateUpdateDto
            {
                Id = rule.Id,
                RuleName = rule.RuleName,
                Description = rule.Description,
                RuleExpression = rule.RuleExpression,
                ResultLevel = rule.ResultLevel,
                ErrorMessage = rule.ErrorMessage,
                SortOrder = rule.SortOrder,
                IsActive = rule.IsActive
            };
            _showRuleDialog = true;
        }

        /// <summary>
        /// On a valid response the dialog closes and the list reloads; otherwise nothing changes
        /// and the dialog keeps the entered values.
        /// </summary>
        private async Task SaveRule()
        {
            var response = await Service.CreateOrUpdateRuleAsync(_ruleDto);
            if (response.Valid)
            {
                _showRuleDialog = false;
                await LoadRules();
            }
        }

        /// <summary>
        /// Returns early when the confirmation is declined; otherwise deletes by id and reloads the
        /// list from the service.
        /// </summary>
        private async Task DeleteRule(ClaimScrubRuleDto rule)
        {
            if (!await DialogService.ConfirmDeleteAsync(L, rule.RuleName))
            {
                return;
            }
            await Service.DeleteRuleAsync(rule.Id);
            await LoadRules();
        }

        /// <summary>
        /// Text that is not a Guid, for example empty or "abc", makes this return without calling
        /// the service, leaving the previous _logs shown. A parsed id replaces _logs with the scrub
        /// results, or with an empty list when the response is not valid.
        /// </summary>
        private async Task ScrubClaim()
        {
            if (Guid.TryParse(_claimIdStr, out var id))
            {
                var response = await Service.ScrubClaimAsync(id);
                _logs = response.Valid ? response.Response.ToList() : new List<ClaimScrubLogDto>();
            }
        }

        /// <summary>
        /// Fail maps to Danger, Warning to Warning, and any other value to Success.
        /// </summary>
        private static StatusTone GetResultTone(ClaimScrubResult result) => result switch
        {
            ClaimScrubResult.Fail => StatusTone.Danger,
            ClaimScrubResult.Warning => StatusTone.Warning,
            _ => StatusTone.Success
        };
    }
}
