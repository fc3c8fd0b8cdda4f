/*
 * Renders a page for managing text snippets, each pairing a shortcut with the text it expands to
 * and optionally marked as personal. The form at the top edits the `_editing` buffer. Save sends
 * the buffer to the snippet service, then resets it and reloads. `LoadAsync` fills `_snippets` on
 * initialization and again after each successful save, delete or dental-starter import, so the
 * table is rebuilt from the service after every change. Each service call returns a result whose
 * `Valid` flag decides between showing its error message in a snackbar and carrying on. The dental
 * starter button and the dental empty-state hint depend on the session's clinic profile being
 * dental.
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

namespace ValmeRex.Shared.UI.Pages.Clinical;

/// <summary>
/// The page is routed at /snippets and requires an authorized user.
/// </summary>
[Route("/snippets"), Authorize]
public class Snippets : ComponentBase
{
    /// <summary>
    /// These constants hold inline SVG markup. They are passed as the icon parameters of the page
    /// header action, the empty state and the row buttons.
    /// </summary>
    private const string LibraryAddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M4 6H2v14c0 1.1.9 2 2 2h14v-2H4V6zm16-4H8c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zm-1 9h-4v4h-2v-4H9V9h4V5h2v4h4v2z\"/>";
    private const string ShortTextIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M4 9h16v2H4V9zm0 4h10v2H4v-2z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    [Inject]
    private ValmeRexalSnippetService SnippetService { get; set; } = default!;
    [Inject]
    private AppSessionState Session { get; set; } = default!;
    [Inject]
    private ISnackbar Snackbar { get; set; } = default!;
    [Inject]
    private IDialogService DialogService { get; set; } = default!;
    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = default!;

    /// <summary>
    /// The list starts empty, so the first render shows the empty state until `LoadAsync` finishes.
    /// Each load replaces the whole list.
    /// </summary>
    private List<ClinicalSnippetDto> _snippets = [];
    /// <summary>
    /// This is the form buffer. A null `Id` means a new snippet, so the button reads Add and there
    /// is no Cancel. A set `Id` means an existing snippet is being changed.
    /// </summary>
    private ClinicalSnippetDto _editing = new();

    /// <summary>
    /// When no clinic profile is loaded, the null-conditional yields null, which does not equal
    /// Dental, so this is false.
    /// </summary>
    private bool IsDentalClinic => Session.ClinicProfile?.ClinicType == ClinicType.Dental;

    /// <summary>
    /// The render tree is hand-built. Each call site's sequence number must stay fixed so Blazor's
    /// diff can match frames between renders. Inside the row loop the same numbers repeat for every
    /// row, which the diff expects.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, (string)L["QuickText"]);
            title.AddContent(3, " - ValmeRex");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\n");

        builder.OpenComponent<PageHeader>(5);
        builder.AddComponentParameter(6, "Title", (string)L["QuickText"]);
        // The example shortcut is wrapped in Unicode directional isolate characters. This keeps it
        // in left-to-right order once it is inserted into the localized subtitle.
        builder.AddComponentParameter(7, "Subtitle", string.Format(L["QuickTextSubtitle"], "\u2066.comp\u2069"));
        builder.AddComponentParameter(8, "Eyebrow", (string)L["Clinical"]);
        builder.AddAttribute(9, "Actions", (RenderFragment)(actions =>
        {
            // The header Actions fragment stays empty for non-dental clinics, so only dental
            // clinics see the starter import button.
            if (IsDentalClinic)
            {
                actions.OpenComponent<MudButton>(10);
                actions.AddComponentParameter(11, "Variant", Variant.Outlined);
                actions.AddComponentParameter(12, "StartIcon", LibraryAddIcon);
                actions.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddStarters));
                actions.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(15, (string)L["AddDentalSnippets"]);
                }));
                actions.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\n\n");

        builder.OpenComponent<MudPaper>(17);
        builder.AddComponentParameter(18, "Class", "pa-3 mb-3");
        builder.AddComponentParameter(19, "Outlined", true);
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudGrid>(21);
            paper.AddComponentParameter(22, "Spacing", 2);
            paper.AddAttribute(23, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(24);
                grid.AddComponentParameter(25, "xs", 12);
                grid.AddComponentParameter(26, "sm", 3);
                grid.AddAttribute(27, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(28);
                    item.AddComponentParameter(29, "Label", (string)L["Shortcut"]);
                    item.AddComponentParameter(30, "Placeholder", ".comp");
                    item.AddComponentParameter(31, "Variant", Variant.Outlined);
                    item.AddComponentParameter(32, "Margin", Margin.Dense);
                    item.AddComponentParameter(33, "Value", _editing.Trigger);
                    // Each Value/ValueChanged pair writes straight into `_editing` as the user
                    // types. No checks are made here, so whatever `SaveSnippetAsync` accepts or
                    // rejects decides validity.
                    item.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editing.Trigger = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(35, "\n        ");

                grid.OpenComponent<MudItem>(36);
                grid.AddComponentParameter(37, "xs", 12);
                grid.AddComponentParameter(38, "sm", 9);
                grid.AddAttribute(39, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(40);
                    item.AddComponentParameter(41, "Label", (string)L["ExpandsTo"]);
                    item.AddComponentParameter(42, "Lines", 2);
                    item.AddComponentParameter(43, "Variant", Variant.Outlined);
                    item.AddComponentParameter(44, "Margin", Margin.Dense);
                    item.AddComponentParameter(45, "Value", _editing.Body);
                    item.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editing.Body = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(47, "\n        ");

                grid.OpenComponent<MudItem>(48);
                grid.AddComponentParameter(49, "xs", 12);
                grid.AddAttribute(50, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudStack>(51);
                    item.AddComponentParameter(52, "Row", true);
                    item.AddComponentParameter(53, "Spacing", 2);
                    item.AddComponentParameter(54, "AlignItems", (AlignItems?)AlignItems.Center);
                    item.AddAttribute(55, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<MudSwitch<bool>>(56);
                        stack.AddComponentParameter(57, "Color", Color.Primary);
                        stack.AddComponentParameter(58, "Label", (string)L["OnlyForMe"]);
                        stack.AddComponentParameter(59, "Value", _editing.IsPersonal);
                        stack.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _editing.IsPersonal = value));
                        stack.CloseComponent();
                        stack.AddMarkupContent(61, "\n                ");

                        stack.OpenComponent<MudButton>(62);
                        stack.AddComponentParameter(63, "Variant", Variant.Filled);
                        stack.AddComponentParameter(64, "Color", Color.Primary);
                        stack.AddComponentParameter(65, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                        stack.AddAttribute(66, "ChildContent", (RenderFragment)(content =>
                        {
                            // The label is chosen by whether `_editing` carries an `Id`, which
                            // matches add mode versus edit mode.
                            content.AddContent(67, _editing.Id.HasValue ? (string)L["Save"] : (string)L["Add"]);
                        }));
                        stack.CloseComponent();

                        // Cancel is rendered only while editing an existing snippet. In add mode
                        // the form is simply cleared by a successful Add.
                        if (_editing.Id.HasValue)
                        {
                            stack.OpenComponent<MudButton>(68);
                            stack.AddComponentParameter(69, "Variant", Variant.Text);
                            // Replacing the buffer with a fresh DTO drops the `Id` along with the
                            // typed values, which returns the form to add mode.
                            stack.AddComponentParameter(70, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _editing = new ClinicalSnippetDto(); }));
                            stack.AddAttribute(71, "ChildContent", (RenderFragment)(content =>
                            {
                                content.AddContent(72, (string)L["Cancel"]);
                            }));
                            stack.CloseComponent();
                        }
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();

        // With no snippets, an empty state is shown and the method returns before the table, while
        // the form above remains. Dental clinics get one hint and other clinics get the other.
        if (_snippets.Count == 0)
        {
            builder.OpenComponent<EmptyState>(73);
            builder.AddComponentParameter(74, "Icon", ShortTextIcon);
            builder.AddComponentParameter(75, "Title", (string)L["NoSnippets"]);
            builder.AddComponentParameter(76, "Subtitle", IsDentalClinic ? (string)L["NoSnippetsHint"] : (string)L["NoSnippetsAddHint"]);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudSimpleTable>(77);
        builder.AddComponentParameter(78, "Dense", true);
        builder.AddAttribute(79, "ChildContent", (RenderFragment)(table =>
        {
            table.OpenElement(80, "tbody");
            // The foreach variable is a fresh variable on each iteration, so each row's Edit and
            // Delete lambdas capture their own snippet.
            foreach (var snippet in _snippets)
            {
                table.OpenElement(81, "tr");

                table.OpenElement(82, "td");
                table.AddAttribute(83, "style", "white-space: nowrap");
                table.OpenElement(84, "span");
                table.AddAttribute(85, "class", "ds-mono");
                table.OpenElement(86, "b");
                // `AddContent` renders text rather than markup. Triggers and bodies therefore
                // display literally, even if they contain angle brackets.
                table.AddContent(87, snippet.Trigger);
                table.CloseElement();
                table.CloseElement();
                // Personal snippets get an extra pill next to their shortcut in the same cell.
                if (snippet.IsPersonal)
                {
                    table.OpenComponent<StatusPill>(88);
                    table.AddComponentParameter(89, "Tone", StatusTone.Info);
                    table.AddComponentParameter(90, "Label", (string)L["OnlyForMe"]);
                    table.CloseComponent();
                }
                table.CloseElement();
                table.AddMarkupContent(91, "\n                    ");

                table.OpenElement(92, "td");
                table.AddContent(93, snippet.Body);
                table.CloseElement();
                table.AddMarkupContent(94, "\n                    ");

                table.OpenElement(95, "td");
                table.AddAttribute(96, "class", "text-end");
                table.AddAttribute(97, "style", "white-space: nowrap");

                table.OpenComponent<MudIconButton>(98);
                table.AddComponentParameter(99, "Size", Size.Small);
                table.AddComponentParameter(100, "Icon", EditIcon);
                table.AddComponentParameter(101, "aria-label", L["Edit"]);
                // Edit only loads a copy into the form. Nothing reaches the service until Save is
                // clicked.
                table.AddComponentParameter(102, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(snippet)));
                table.CloseComponent();
                table.AddMarkupContent(103, "\n                        ");

                table.OpenComponent<MudIconButton>(104);
                table.AddComponentParameter(105, "Size", Size.Small);
                table.AddComponentParameter(106, "Icon", DeleteIcon);
                table.AddComponentParameter(107, "Color", Color.Error);
                table.AddComponentParameter(108, "aria-label", L["Delete"]);
                table.AddComponentParameter(109, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(snippet)));
                table.CloseComponent();

                table.CloseElement();
                table.CloseElement();
            }
            table.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Blazor renders once before this awaited load completes and again afterwards.
    /// </summary>
    protected override Task OnInitializedAsync() => LoadAsync();

    /// <summary>
    /// The current user's `Id` is passed, or null when no user is set, and is handed to the service
    /// along with the request. On failure the error is shown, but the list is still assigned. A
    /// null `Response` becomes an empty list, so the table shows the empty state rather than old
    /// rows.
    /// </summary>
    private async Task LoadAsync()
    {
        var result = await SnippetService.GetSnippetsAsync(Session.CurrentUser?.Id);
        if (!result.Valid)
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        _snippets = result.Response ?? [];
    }

    /// <summary>
    /// The four fields are copied into a new DTO instead of holding the row itself. Typing in the
    /// form therefore leaves the displayed row unchanged until a successful save reloads the list.
    /// </summary>
    private void Edit(ClinicalSnippetDto snippet) => _editing = new ClinicalSnippetDto
    {
        Id = snippet.Id,
        Trigger = snippet.Trigger,
        Body = snippet.Body,
        IsPersonal = snippet.IsPersonal,
    };

    /// <summary>
    /// On failure, `_editing` is left as it is, so the user keeps the typed values and can correct
    /// them and retry. On success, the buffer is reset first and then the list is reloaded, so the
    /// new or updated snippet appears.
    /// </summary>
    private async Task Save()
    {
        var result = await SnippetService.SaveSnippetAsync(_editing, Session.CurrentUser?.Id);
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }

        // The reset comes before the reload so the form is already back in add mode when the
        // refreshed list renders.
        _editing = new ClinicalSnippetDto();
        await LoadAsync();
    }

    /// <summary>
    /// The confirmation dialog names the snippet by its trigger. If the user declines, nothing is
    /// sent. The `Id` is read with the null-forgiving operator because rows shown in the table come
    /// from the service's list.
    /// </summary>
    private async Task Delete(ClinicalSnippetDto snippet)
    {
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, snippet.Trigger))
            return;

        // Deleting a row that is also loaded in the form leaves `_editing` untouched. On failure
        // the list is not reloaded.
        var result = await SnippetService.DeleteSnippetAsync(snippet.Id!.Value, Session.CurrentUser?.Id);
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }

        await LoadAsync();
    }

    /// <summary>
    /// Unlike the other service calls, this one passes no user `Id`. After success, `Response`
    /// fills the placeholder of the localized SnippetsAdded message, and the list is reloaded so
    /// the imported starters show up.
    /// </summary>
    private async Task AddStarters()
    {
        var result = await SnippetService.AddDentalStartersAsync();
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }

        // For example, if SnippetsAdded is "{0} snippets added" and `Response` is 12, the snackbar
        // reads "12 snippets added".
        Snackbar.Add(string.Format(L["SnippetsAdded"], result.Response), Severity.Success);
        await LoadAsync();
    }
}
