/*
 * Authorized, routed Blazor page for managing recall campaigns: it lists campaigns in a table,
 * shows the patient recalls of one chosen campaign, and creates or edits campaigns in a modal
 * dialog. The render tree is built by hand: BuildRenderTree hands RenderPage to ModuleGuard, and
 * RenderPage emits the title, header, campaign table, the recall table (only while a campaign is
 * selected) and the dialog. Event handlers change the private fields (_campaigns, _recalls,
 * _selectedCampaign, _form, _dialogVisible, _loading), and the next render reads them. Data comes
 * from IRecallCampaignService, and a list is replaced only when the returned result reports Valid.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

/// <summary>
/// Makes the page reachable at /recall-campaigns and requires an authorized user before it renders.
/// </summary>
[Authorize]
[Route("/recall-campaigns")]
public class RecallCampaigns : ComponentBase
{
    /// <summary>
    /// Injected properties start as null! and are assigned by the DI container before any lifecycle
    /// method or render uses them.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IRecallCampaignService RecallService { get; set; } = null!;

    /// <summary>
    /// Both lists are replaced, never mutated in place, so each successful load hands the tables a
    /// new list reference.
    /// </summary>
    private List<RecallCampaignDto> _campaigns = new();
    private List<PatientRecallDto> _recalls = new();
    /// <summary>
    /// Selects which campaign's recalls are shown; null hides the recall table. Set by ViewCampaign
    /// and cleared after a delete.
    /// </summary>
    private RecallCampaignDto? _selectedCampaign;
    private bool _loading;
    private bool _dialogVisible;

    /// <summary>
    /// Single edit buffer shared by the dialog inputs and Save; a non-null Id switches the dialog
    /// title to edit mode.
    /// </summary>
    private RecallCampaignCreateUpdateDto _form = new();

    /// <summary>
    /// Inner SVG markup handed to DataTable as the icon for the empty campaign list.
    /// </summary>
    private const string EmptyCampaignsIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><path d=\"M18,11c0,0.67,0,1.33,0,2c1.2,0,2.76,0,4,0c0-0.67,0-1.33,0-2C20.76,11,19.2,11,18,11z\"/><path d=\"M16,17.61c0.96,0.71,2.21,1.65,3.2,2.39c0.4-0.53,0.8-1.07,1.2-1.6c-0.99-0.74-2.24-1.68-3.2-2.4 C16.8,16.54,16.4,17.08,16,17.61z\"/><path d=\"M20.4,5.6C20,5.07,19.6,4.53,19.2,4c-0.99,0.74-2.24,1.68-3.2,2.4c0.4,0.53,0.8,1.07,1.2,1.6 C18.16,7.28,19.41,6.35,20.4,5.6z\"/><path d=\"M4,9c-1.1,0-2,0.9-2,2v2c0,1.1,0.9,2,2,2h1v4h2v-4h1l5,3V6L8,9H4z M9.03,10.71L11,9.53v4.94l-1.97-1.18L8.55,13H8H4v-2h4 h0.55L9.03,10.71z\"/><path d=\"M15.5,12c0-1.33-0.58-2.53-1.5-3.35v6.69C14.92,14.53,15.5,13.33,15.5,12z\"/>";

    /// <summary>
    /// Inner SVG markup handed to DataTable as the icon for the empty recall list.
    /// </summary>
    private const string EmptyRecallsIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 3h-1V1h-2v2H8V1H6v2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V9h14v10zM5 7V5h14v2H5zm2 4h10v2H7zm0 4h7v2H7z\"/>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are hard-coded and must stay unique within each builder or fragment,
        // because Blazor's diffing matches frames by them.
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "RecallCampaigns");
        // The whole page goes to ModuleGuard as ChildContent, with "RecallCampaigns" as its Module
        // parameter.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(b =>
        {
            // The browser title is the localized page name followed by a fixed " - ValmeRex"
            // suffix.
            b.AddContent(5, L["RecallCampaigns"].Value);
            b.AddContent(6, " - ValmeRex");
        }));
        builder.CloseComponent();

        builder.OpenComponent<PageHeader>(7);
        builder.AddComponentParameter(8, "Title", L["RecallCampaigns"].Value);
        builder.CloseComponent();

        RenderCampaignTable(builder);

        // The recall table exists only after a View click sets _selectedCampaign, and it
        // disappears again after a delete.
        if (_selectedCampaign is not null)
        {
            RenderRecallTable(builder);
        }

        // The dialog is always in the tree; its Visible parameter, bound to _dialogVisible,
        // decides whether it shows.
        RenderDialog(builder);
    }

    private void RenderCampaignTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<RecallCampaignDto>>(10);
        builder.AddComponentParameter(11, "Items", (IEnumerable<RecallCampaignDto>)_campaigns);
        // _loading is true only while LoadData awaits the service, so the table can show its
        // loading state in that window.
        builder.AddComponentParameter(12, "Loading", _loading);
        builder.AddComponentParameter(13, "ShowSearch", false);
        builder.AddComponentParameter(14, "CountLabel", L["Campaigns"].Value);
        builder.AddComponentParameter(15, "EmptyTitle", L["NoDataAvailable"].Value);
        builder.AddComponentParameter(16, "EmptyIcon", EmptyCampaignsIcon);
        builder.AddAttribute(17, "ToolbarActions", (RenderFragment)(b =>
        {
            b.OpenComponent<MudButton>(18);
            b.AddComponentParameter(19, "Variant", Variant.Filled);
            b.AddComponentParameter(20, "Color", Color.Primary);
            b.AddComponentParameter(21, "StartIcon", Icons.Material.Filled.Add);
            // Toolbar and empty-state buttons both call OpenNew, so the create path is the same
            // whether or not any campaigns exist.
            b.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNew));
            b.AddAttribute(23, "ChildContent", (RenderFragment)(c => c.AddContent(24, L["CreateCampaign"].Value)));
            b.CloseComponent();
        }));
        builder.AddAttribute(25, "HeaderContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudTh>(26);
            b.AddAttribute(27, "ChildContent", (RenderFragment)(c => c.AddContent(28, L["Name"].Value)));
            b.CloseComponent();
            b.OpenComponent<MudTh>(29);
            b.AddAttribute(30, "ChildContent", (RenderFragment)(c => c.AddContent(31, L["Type"].Value)));
            b.CloseComponent();
            b.OpenComponent<MudTh>(32);
            b.AddAttribute(33, "ChildContent", (RenderFragment)(c => c.AddContent(34, L["RecallIntervalDays"].Value)));
            b.CloseComponent();
            b.OpenComponent<MudTh>(35);
            b.AddAttribute(36, "ChildContent", (RenderFragment)(c => c.AddContent(37, L["Active"].Value)));
            b.CloseComponent();
            b.OpenComponent<MudTh>(38);
            b.AddAttribute(39, "ChildContent", (RenderFragment)(c => c.AddContent(40, L["Actions"].Value)));
            b.CloseComponent();
        }));
        // DataTable calls this template once per campaign; context is that row's DTO and is
        // captured by the row's cell and button lambdas.
        builder.AddAttribute(41, "RowTemplate", (RenderFragment<RecallCampaignDto>)(context => b =>
        {
            b.OpenComponent<MudTd>(42);
            b.AddComponentParameter(43, "DataLabel", L["Name"].Value);
            b.AddAttribute(44, "ChildContent", (RenderFragment)(c => c.AddContent(45, context.Name)));
            b.CloseComponent();

            b.OpenComponent<MudTd>(46);
            b.AddComponentParameter(47, "DataLabel", L["Type"].Value);
            // The campaign's TypeName is used as a localization key, the same way the dialog
            // localizes RecallType member names.
            b.AddAttribute(48, "ChildContent", (RenderFragment)(c => c.AddContent(49, L[context.TypeName].Value)));
            b.CloseComponent();

            b.OpenComponent<MudTd>(50);
            b.AddComponentParameter(51, "DataLabel", L["RecallIntervalDays"].Value);
            b.AddAttribute(52, "ChildContent", (RenderFragment)(c => c.AddContent(53, context.RecallIntervalDays)));
            b.CloseComponent();

            b.OpenComponent<MudTd>(54);
            b.AddComponentParameter(55, "DataLabel", L["Active"].Value);
            b.AddAttribute(56, "ChildContent", (RenderFragment)(c =>
            {
                // The checkbox is read-only and only displays IsActive; toggling a campaign
                // happens through the edit dialog.
                c.OpenComponent<MudCheckBox<bool>>(57);
                c.AddComponentParameter(58, "Value", context.IsActive);
                c.AddComponentParameter(59, "ReadOnly", true);
                c.CloseComponent();
            }));
            b.CloseComponent();

            b.OpenComponent<MudTd>(60);
            b.AddComponentParameter(61, "DataLabel", L["Actions"].Value);
            b.AddAttribute(62, "ChildContent", (RenderFragment)(c =>
            {
                c.OpenComponent<MudIconButton>(63);
                c.AddComponentParameter(64, "Icon", Icons.Material.Filled.Visibility);
                c.AddComponentParameter(65, "Size", Size.Small);
                // Each lambda captures its row's context, so View, Edit and Delete act on the
                // clicked campaign.
                c.AddComponentParameter(66, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewCampaign(context)));
                c.AddComponentParameter(67, "aria-label", L["View"]);
                c.CloseComponent();

                c.OpenComponent<MudIconButton>(68);
                c.AddComponentParameter(69, "Icon", Icons.Material.Filled.Edit);
                c.AddComponentParameter(70, "Size", Size.Small);
                c.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(context)));
                c.AddComponentParameter(72, "aria-label", L["Edit"]);
                c.CloseComponent();

                c.OpenComponent<MudIconButton>(73);
                c.AddComponentParameter(74, "Icon", Icons.Material.Filled.Delete);
                c.AddComponentParameter(75, "Size", Size.Small);
                c.AddComponentParameter(76, "Color", Color.Error);
                c.AddComponentParameter(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                c.AddComponentParameter(78, "aria-label", L["Delete"]);
                c.CloseComponent();
            }));
            b.CloseComponent();
        }));
        builder.AddAttribute(79, "EmptyAction", (RenderFragment)(b =>
        {
            b.OpenComponent<MudButton>(80);
            b.AddComponentParameter(81, "Variant", Variant.Filled);
            b.AddComponentParameter(82, "Color", Color.Primary);
            b.AddComponentParameter(83, "StartIcon", Icons.Material.Filled.Add);
            b.AddComponentParameter(84, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNew));
            b.AddAttribute(85, "ChildContent", (RenderFragment)(c => c.AddContent(86, L["CreateCampaign"].Value)));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderRecallTable(RenderTreeBuilder builder)
    {
        // The null-forgiving operator relies on RenderPage calling this only when
        // _selectedCampaign is not null.
        var campaign = _selectedCampaign!;

        builder.OpenComponent<MudText>(100);
        builder.AddComponentParameter(101, "Typo", Typo.h6);
        builder.AddComponentParameter(102, "Class", "mt-6 mb-3");
        builder.AddAttribute(103, "ChildContent", (RenderFragment)(b =>
        {
            b.AddContent(104, L["PatientRecalls"].Value);
            b.AddContent(105, " - ");
            // The heading shows the selected campaign's name, from the DTO that was clicked.
            b.AddContent(106, campaign.Name);
        }));
        builder.CloseComponent();

        builder.OpenComponent<DataTable<PatientRecallDto>>(107);
        // No Loading flag is passed here, so while ViewCampaign waits on the service this table
        // keeps whatever _recalls holds.
        builder.AddComponentParameter(108, "Items", (IEnumerable<PatientRecallDto>)_recalls);
        builder.AddComponentParameter(109, "ShowSearch", false);
        builder.AddComponentParameter(110, "CountLabel", L["PatientRecalls"].Value);
        builder.AddComponentParameter(111, "EmptyTitle", L["NoDataAvailable"].Value);
        builder.AddComponentParameter(112, "EmptyIcon", EmptyRecallsIcon);
        builder.AddAttribute(113, "HeaderContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudTh>(114);
            b.AddAttribute(115, "ChildContent", (RenderFragment)(c => c.AddContent(116, L["Patient"].Value)));
            b.CloseComponent();
            b.OpenComponent<MudTh>(117);
            b.AddAttribute(118, "ChildContent", (RenderFragment)(c => c.AddContent(119, L["DueDate"].Value)));
            b.CloseComponent();
            b.OpenComponent<MudTh>(120);
            b.AddAttribute(121, "ChildContent", (RenderFragment)(c => c.AddContent(122, L["Status"].Value)));
            b.CloseComponent();
            b.OpenComponent<MudTh>(123);
            b.AddAttribute(124, "ChildContent", (RenderFragment)(c => c.AddContent(125, L["SentDate"].Value)));
            b.CloseComponent();
        }));
        builder.AddAttribute(126, "RowTemplate", (RenderFragment<PatientRecallDto>)(context => b =>
        {
            b.OpenComponent<MudTd>(127);
            b.AddComponentParameter(128, "DataLabel", L["Patient"].Value);
            b.AddAttribute(129, "ChildContent", (RenderFragment)(c => c.AddContent(130, context.PatientName)));
            b.CloseComponent();

            b.OpenComponent<MudTd>(131);
            b.AddComponentParameter(132, "DataLabel", L["DueDate"].Value);
            // "d" is the short date pattern of the current culture, so the format depends on the
            // user's locale.
            b.AddAttribute(133, "ChildContent", (RenderFragment)(c => c.AddContent(134, context.DueDate.ToString("d"))));
            b.CloseComponent();

            b.OpenComponent<MudTd>(135);
            b.AddComponentParameter(136, "DataLabel", L["Status"].Value);
            b.AddAttribute(137, "ChildContent", (RenderFragment)(c => c.AddContent(138, context.StatusName)));
            b.CloseComponent();

            b.OpenComponent<MudTd>(139);
            b.AddComponentParameter(140, "DataLabel", L["SentDate"].Value);
            // SentDate is nullable; for an unsent recall the null-conditional call yields null and
            // the cell stays empty.
            b.AddAttribute(141, "ChildContent", (RenderFragment)(c => c.AddContent(142, context.SentDate?.ToString("d"))));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(150);
        // The dialog is limited to the Small max width and stretched to fill it.
        builder.AddComponentParameter(151, "Options", new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        builder.AddComponentParameter(152, "Visible", _dialogVisible);
        // Two-way binding: when the dialog closes itself, it reports false through VisibleChanged,
        // which keeps _dialogVisible in sync.
        builder.AddComponentParameter(153, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => _dialogVisible = v));
        builder.AddAttribute(154, "TitleContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudText>(155);
            b.AddComponentParameter(156, "Typo", Typo.h6);
            b.AddAttribute(157, "ChildContent", (RenderFragment)(c =>
                c.AddContent(158, _form.Id.HasValue ? L["Edit"].Value : L["CreateCampaign"].Value)));
            b.CloseComponent();
        }));
        builder.AddAttribute(159, "DialogContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudTextField<string>>(160);
            b.AddComponentParameter(161, "Variant", Variant.Outlined);
            b.AddComponentParameter(162, "Label", L["Name"].Value);
            b.AddComponentParameter(163, "Margin", Margin.Dense);
            b.AddComponentParameter(164, "Value", _form.Name);
            // Each input writes straight into _form through its ValueChanged callback; nothing is
            // sent until Save runs.
            b.AddComponentParameter(165, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _form.Name = v));
            b.CloseComponent();

            b.OpenComponent<MudSelect<RecallType>>(166);
            b.AddComponentParameter(167, "Variant", Variant.Outlined);
            b.AddComponentParameter(168, "Label", L["Type"].Value);
            b.AddComponentParameter(169, "Margin", Margin.Dense);
            b.AddComponentParameter(170, "Value", _form.Type);
            b.AddComponentParameter(171, "ValueChanged", EventCallback.Factory.Create<RecallType>(this, v => _form.Type = v));
            b.AddAttribute(172, "ChildContent", (RenderFragment)(c =>
            {
                // Offers every RecallType member in declaration order, and the member name is the
                // localization key for its label.
                foreach (var t in Enum.GetValues<RecallType>())
                {
                    // Items made in the loop reuse sequence 173 and carry no @key, so Blazor diffs
                    // them by position.
                    c.OpenComponent<MudSelectItem<RecallType>>(173);
                    c.AddComponentParameter(174, "Value", t);
                    c.AddAttribute(175, "ChildContent", (RenderFragment)(d => d.AddContent(176, L[t.ToString()].Value)));
                    c.CloseComponent();
                }
            }));
            b.CloseComponent();

            b.OpenComponent<MudTextField<string>>(177);
            b.AddComponentParameter(178, "Variant", Variant.Outlined);
            b.AddComponentParameter(179, "Label", L["Description"].Value);
            b.AddComponentParameter(180, "Margin", Margin.Dense);
            b.AddComponentParameter(181, "Lines", 2);
            b.AddComponentParameter(182, "Value", _form.Description);
            b.AddComponentParameter(183, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _form.Description = v));
            b.CloseComponent();

            b.OpenComponent<MudTextField<string>>(184);
            b.AddComponentParameter(185, "Variant", Variant.Outlined);
            b.AddComponentParameter(186, "Label", L["MessageTemplate"].Value);
            b.AddComponentParameter(187, "Margin", Margin.Dense);
            b.AddComponentParameter(188, "Lines", 3);
            b.AddComponentParameter(189, "Value", _form.MessageTemplate);
            b.AddComponentParameter(190, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _form.MessageTemplate = v));
            b.CloseComponent();

            b.OpenComponent<MudNumericField<int>>(191);
            b.AddComponentParameter(192, "Variant", Variant.Outlined);
            b.AddComponentParameter(193, "Label", L["RecallIntervalDays"].Value);
            b.AddComponentParameter(194, "Margin", Margin.Dense);
            b.AddComponentParameter(195, "Value", _form.RecallIntervalDays);
            // The interval field writes any int into _form; no range check is done on this page.
            b.AddComponentParameter(196, "ValueChanged", EventCallback.Factory.Create<int>(this, v => _form.RecallIntervalDays = v));
            b.CloseComponent();

            b.OpenComponent<MudCheckBox<bool>>(197);
            b.AddComponentParameter(198, "Label", L["Active"].Value);
            b.AddComponentParameter(199, "Value", _form.IsActive);
            b.AddComponentParameter(200, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => _form.IsActive = v));
            b.CloseComponent();
        }));
        builder.AddAttribute(201, "DialogActions", (RenderFragment)(b =>
        {
            b.OpenComponent<MudButton>(202);
            b.AddComponentParameter(203, "Variant", Variant.Text);
            // Cancel only hides the dialog; the discarded _form stays until OpenNew or OpenEdit
            // replaces it.
            b.AddComponentParameter(204, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _dialogVisible = false));
            b.AddAttribute(205, "ChildContent", (RenderFragment)(c => c.AddContent(206, L["Cancel"].Value)));
            b.CloseComponent();

            b.OpenComponent<MudButton>(207);
            b.AddComponentParameter(208, "Variant", Variant.Filled);
            b.AddComponentParameter(209, "Color", Color.Primary);
            b.AddComponentParameter(210, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            b.AddAttribute(211, "ChildContent", (RenderFragment)(c => c.AddContent(212, L["Save"].Value)));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // The first load runs during initialization; ComponentBase renders once when this await
        // yields, so the loading state can show.
        await LoadData();
    }

    private async Task LoadData()
    {
        // The flag is set before the await so the render made while the call is pending shows the
        // table as loading.
        _loading = true;
        var result = await RecallService.GetAllAsync();
        // On an invalid result the previous _campaigns is kept and no message is shown.
        if (result.Valid)
        {
            _campaigns = result.Response.ToList();
        }
        _loading = false;
    }

    private async Task ViewCampaign(RecallCampaignDto campaign)
    {
        // The selection is set before the request, so a render while it is pending already shows
        // the new heading with the earlier _recalls.
        _selectedCampaign = campaign;
        var result = await RecallService.GetPatientRecallsAsync(campaign.Id);
        // Recalls are replaced only on a valid result; otherwise the earlier list stays.
        if (result.Valid)
        {
            _recalls = result.Response.ToList();
        }
    }

    private void OpenNew()
    {
        // A fresh form has no Id, which marks create mode, and defaults IsActive to true so new
        // campaigns start active.
        _form = new RecallCampaignCreateUpdateDto { IsActive = true };
        _dialogVisible = true;
    }

    private void OpenEdit(RecallCampaignDto d)
    {
        // Copies the row into a new DTO, so typing in the dialog does not change the row shown in
        // the table; Cancel discards the copy.
        _form = new RecallCampaignCreateUpdateDto
        {
            Id = d.Id,
            Name = d.Name,
            Type = d.Type,
            Description = d.Description,
            MessageTemplate = d.MessageTemplate,
            RecallIntervalDays = d.RecallIntervalDays,
            IsActive = d.IsActive
        };
        _dialogVisible = true;
    }

    private async Task Save()
    {
        // The whole _form is sent to one create-or-update call; the same buffer serves both modes.
        var result = await RecallService.CreateOrUpdateAsync(_form);
        if (result.Valid)
        {
            // On success the dialog closes and the campaign list reloads, so the table shows the
            // stored values.
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _dialogVisible = false;
            await LoadData();
        }
        else
        {
            // On failure the dialog stays open with the entered values, so the user can correct
            // them and save again.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task Delete(RecallCampaignDto d)
    {
        // Asks for confirmation naming the campaign; if the user declines, nothing is deleted and
        // no message appears.
        if (!await ValmeRex.Shared.UI.Services.DialogConfirmations.ConfirmDeleteAsync(DialogService, L, d.Name))
            return;

        var result = await RecallService.DeleteAsync(d.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
            // Clears the selection whichever campaign was deleted, which hides the recall table
            // before the list reloads.
            _selectedCampaign = null;
            await LoadData();
        }
        else
        {
            // Failures show the service's error message, and the selection and list stay as they
            // were.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }
}
