/*
 * Builds an administration page with three tabs for integrations: outbound FHIR export records,
 * webhook subscriptions and a read-only event log. The render tree is written by hand in
 * BuildRenderTree, with small helpers that emit grid items, text fields, buttons and table cells
 * from a base sequence number. All three lists and the shared loading flag are filled by LoadData,
 * once on initialization and again after every successful export, retry, save or delete. Each
 * inline form is shown only while its visibility flag is set and its DTO is non-null; the text
 * fields write straight into that DTO, and the submit handler sends it to the service.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Administration;

/// <summary>
/// Only authenticated users can reach the page, which is mapped to the /integrations route.
/// </summary>
[Authorize]
[Authorize]
[Route("/integrations")]
public class Integrations : ComponentBase
{
    /// <summary>
    /// These constants are SVG markup strings that are passed as Icon, StartIcon or EmptyIcon
    /// parameters to the MudBlazor and DataTable components below.
    /// </summary>
    private const string CloudSyncIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M21.5,14.98c-0.02,0-0.03,0-0.05,0.01C21.2,13.3,19.76,12,18,12c-1.4,0-2.6,0.83-3.16,2.02C13.26,14.1,12,15.4,12,17 c0,1.66,1.34,3,3,3l6.5-0.02c1.38,0,2.5-1.12,2.5-2.5S22.88,14.98,21.5,14.98z M10,4.26v2.09C7.67,7.18,6,9.39,6,12 c0,1.77,0.78,3.34,2,4.44V14h2v6H4v-2h2.73C5.06,16.54,4,14.4,4,12C4,8.27,6.55,5.15,10,4.26z M20,6h-2.73 c1.43,1.26,2.41,3.01,2.66,5l-2.02,0C17.68,9.64,16.98,8.45,16,7.56V10h-2V4h6V6z\"/></g></g>";
    private const string CloudSyncEmptyIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M21.5,14.98c-0.02,0-0.03,0-0.05,0.01C21.2,13.3,19.76,12,18,12c-1.4,0-2.6,0.83-3.16,2.02C13.26,14.1,12,15.4,12,17 c0,1.66,1.34,3,3,3l6.5-0.02c1.38,0,2.5-1.12,2.5-2.5S22.88,14.98,21.5,14.98z M21.51,18L21.51,18L15,18c-0.55,0-1-0.45-1-1 s0.45-1,1-1h1.25v-0.25c0-0.97,0.78-1.75,1.75-1.75s1.75,0.78,1.75,1.75V17c0,0,1.75,0,1.76,0c0.28,0,0.5,0.22,0.5,0.5 C22,17.77,21.78,18,21.51,18z M10,4.26v2.09C7.67,7.18,6,9.39,6,12c0,1.77,0.78,3.34,2,4.44V14h2v6H4v-2h2.73 C5.06,16.54,4,14.4,4,12C4,8.27,6.55,5.15,10,4.26z M20,6h-2.73c1.43,1.26,2.41,3.01,2.66,5l-2.02,0 C17.68,9.64,16.98,8.45,16,7.56V10h-2V4h6V6z\"/></g></g>";
    private const string UploadIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M5,10h4v6h6v-6h4l-7-7L5,10z\"/></g>";
    private const string RefreshIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";
    private const string WebhookIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M10,15l5.88,0c0.27-0.31,0.67-0.5,1.12-0.5c0.83,0,1.5,0.67,1.5,1.5c0,0.83-0.67,1.5-1.5,1.5c-0.44,0-0.84-0.19-1.12-0.5 l-3.98,0c-0.46,2.28-2.48,4-4.9,4c-2.76,0-5-2.24-5-5c0-2.42,1.72-4.44,4-4.9l0,2.07C4.84,13.58,4,14.7,4,16c0,1.65,1.35,3,3,3 s3-1.35,3-3V15z M12.5,4c1.65,0,3,1.35,3,3h2c0-2.76-2.24-5-5-5l0,0c-2.76,0-5,2.24-5,5c0,1.43,0.6,2.71,1.55,3.62l-2.35,3.9 C6.02,14.66,5.5,15.27,5.5,16c0,0.83,0.67,1.5,1.5,1.5s1.5-0.67,1.5-1.5c0-0.16-0.02-0.31-0.07-0.45l3.38-5.63 C10.49,9.61,9.5,8.42,9.5,7C9.5,5.35,10.85,4,12.5,4z M17,13c-0.64,0-1.23,0.2-1.72,0.54l-3.05-5.07C11.53,8.35,11,7.74,11,7 c0-0.83,0.67-1.5,1.5-1.5S14,6.17,14,7c0,0.15-0.02,0.29-0.06,0.43l2.19,3.65C16.41,11.03,16.7,11,17,11l0,0c2.76,0,5,2.24,5,5 c0,2.76-2.24,5-5,5c-1.85,0-3.47-1.01-4.33-2.5l2.67,0C15.82,18.82,16.39,19,17,19c1.65,0,3-1.35,3-3S18.65,13,17,13z\"/></g>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string CheckCircleIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>";
    private const string CancelIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.47 2 2 6.47 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    private const string EventNoteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 10H7v2h10v-2zm2-7h-1V1h-2v2H8V1H6v2H5c-1.11 0-1.99.9-1.99 2L3 19c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V8h14v11zm-5-5H7v2h7v-2z\"/>";
    private const string EventNoteEmptyIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 3h-1V1h-2v2H8V1H6v2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V9h14v10zM5 7V5h14v2H5zm2 4h10v2H7zm0 4h7v2H7z\"/>";

    /// <summary>
    /// These services are supplied by dependency injection once the component is constructed, so
    /// they must not be read in a constructor or field initializer.
    /// </summary>
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IWebhookService WebhookService { get; set; } = default!;
    [Inject] private IFhirIntegrationService FhirService { get; set; } = default!;

    /// <summary>
    /// The three lists start empty rather than null, so the tables can bind to them before LoadData
    /// has finished; LoadData swaps in new lists instead of changing them in place.
    /// </summary>
    private List<FhirExportLogDto> _fhirLogs = new();
    private bool _showExportForm;
    /// <summary>
    /// This holds the FHIR export form's input; it is non-null only after ShowExportForm, and the
    /// form renders only while _showExportForm is also true.
    /// </summary>
    private FhirExportRequestDto? _exportDto;
    private List<WebhookSubscriptionDto> _subscriptions = new();
    private bool _showSubForm;
    /// <summary>
    /// This holds the webhook form's input; AddSubscription sets it to a fresh instance, and
    /// SaveSubscription sends it to the service.
    /// </summary>
    private WebhookSubscriptionCreateDto? _editSub;
    private List<EventLogDto> _eventLogs = new();
    /// <summary>
    /// The flag starts as true so the first render, which happens before OnInitializedAsync
    /// completes, shows all three tables in their loading state.
    /// </summary>
    private bool _isLoading = true;

    /// <summary>
    /// Sequence numbers let Blazor match frames between renders, so every call in the same builder
    /// needs a fixed number that is larger than the one before it; nested RenderFragments start
    /// their own numbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["Integrations"]);
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\r\n");
        builder.OpenComponent<MudCard>(3);
        // Each ChildContent lambda gets its own builder (card, content, tabs…), so the frames
        // written inside it belong to that child component's content.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(5);
            card.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudTabs>(7);
                content.AddComponentParameter(8, "Elevation", 2);
                content.AddComponentParameter(9, "Rounded", true);
                content.AddComponentParameter(10, "ApplyEffectsToContainer", true);
                content.AddComponentParameter(11, "TabPanelsClass", "pa-4");
                content.AddAttribute(12, "ChildContent", (RenderFragment)(tabs =>
                {
                    // The tab order here sets the visual order: FHIR first, then Webhooks, then
                    // Event Log.
                    RenderFhirTab(tabs);
                    // The FHIR tab uses sequences 13 to 148 in this builder, so this separator
                    // takes 149 and the webhook tab starts at 150, which keeps the numbers unique
                    // and ascending.
                    tabs.AddMarkupContent(149, "\r\n\r\n            ");
                    RenderWebhookTab(tabs);
                    tabs.AddMarkupContent(291, "\r\n\r\n            ");
                    RenderEventLogTab(tabs);
                }));
                content.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The FHIR tab has an optional export form above a paged table of export records, and a Retry
    /// action appears on every record whose status is not "Success".
    /// </summary>
    private void RenderFhirTab(RenderTreeBuilder tabs)
    {
        tabs.OpenComponent<MudTabPanel>(13);
        tabs.AddComponentParameter(14, "Text", (string)L["FHIR"]);
        tabs.AddComponentParameter(15, "Icon", CloudSyncIcon);
        tabs.AddAttribute(16, "ChildContent", (RenderFragment)(panel =>
        {
            // Both checks are needed: the flag alone could be true before a DTO exists, and the
            // null-forgiving accesses below rely on _exportDto being set.
            if (_showExportForm && _exportDto is not null)
            {
                // Unlike the webhook form, no Key is passed here, so RevealOnChange only receives
                // WhenShown.
                panel.OpenComponent<RevealOnChange>(17);
                panel.AddComponentParameter(18, "WhenShown", true);
                panel.CloseComponent();
                panel.AddMarkupContent(19, "\r\n                    ");
                panel.OpenComponent<MudPaper>(20);
                panel.AddComponentParameter(21, "Class", "pa-4 mb-4");
                panel.AddComponentParameter(22, "Elevation", 2);
                panel.AddAttribute(23, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudGrid>(24);
                    paper.AddAttribute(25, "ChildContent", (RenderFragment)(grid =>
                    {
                        // Each AddGridItem call covers four sequence slots, for example 26 to 29
                        // here, which is why the next markup uses 38; the text field inside has
                        // its own numbering starting at 0.
                        AddGridItem(grid, 26, item => AddTextField(item, L["ResourceType"], true, _exportDto!.ResourceType, value => _exportDto!.ResourceType = value));
                        grid.AddMarkupContent(38, "\r\n                            ");
                        AddGridItem(grid, 39, item => AddTextField(item, L["ResourceId"], true, _exportDto!.ResourceId, value => _exportDto!.ResourceId = value));
                        grid.AddMarkupContent(51, "\r\n                            ");
                        // The destination field is passed required=false, so it gets no Immediate,
                        // Required or RequiredError parameters and can be left blank.
                        AddGridItem(grid, 52, item => AddTextField(item, L["DestinationUrl"], false, _exportDto!.DestinationEndpoint, value => _exportDto!.DestinationEndpoint = value));
                    }));
                    paper.CloseComponent();
                    paper.AddMarkupContent(61, "\r\n                        ");
                    // Cancel only hides the form and leaves _exportDto in place; a later
                    // ShowExportForm replaces it with an empty DTO, so any earlier input is
                    // discarded.
                    AddFormButtons(paper, 62, () => { _showExportForm = false; }, Export, L["Export"]);
                }));
                panel.CloseComponent();
            }

            // The table starts at 77 because AddFormButtons at 62 uses sequences 62 to 76.
            panel.OpenComponent<DataTable<FhirExportLogDto>>(77);
            panel.AddComponentParameter(78, "Items", (IEnumerable<FhirExportLogDto>)_fhirLogs);
            panel.AddComponentParameter(79, "Loading", _isLoading);
            panel.AddComponentParameter(80, "ShowSearch", false);
            panel.AddComponentParameter(81, "CountLabel", (string)L["FHIR"]);
            panel.AddComponentParameter(82, "EmptyTitle", (string)L["NoRecordsFound"]);
            panel.AddComponentParameter(83, "EmptyIcon", CloudSyncEmptyIcon);
            // The page-size choices are a fresh array on each render.
            panel.AddComponentParameter(84, "PageSizeOptions", new[] { 10, 25, 50 });
            // AddActionButton uses sequences 86 to 92, so the next attribute is 93.
            panel.AddAttribute(85, "ToolbarActions", (RenderFragment)(toolbar =>
                AddActionButton(toolbar, 86, UploadIcon, ShowExportForm, L["Export"])));
            panel.AddAttribute(93, "HeaderContent", (RenderFragment)(header =>
            {
                AddHeaderCell(header, 94, L["ResourceType"]);
                header.AddMarkupContent(97, "\r\n                        ");
                AddHeaderCell(header, 98, L["ResourceId"]);
                header.AddMarkupContent(101, "\r\n                        ");
                AddHeaderCell(header, 102, L["Status"]);
                header.AddMarkupContent(105, "\r\n                        ");
                AddHeaderCell(header, 106, L["Date"]);
                header.AddMarkupContent(109, "\r\n                        ");
                AddHeaderCell(header, 110, L["Actions"]);
            }));
            // RowTemplate is a RenderFragment<T>: the table calls it once per record, and context
            // is that record.
            panel.AddAttribute(113, "RowTemplate", (RenderFragment<FhirExportLogDto>)(context => row =>
            {
                AddCell(row, 114, L["ResourceType"], cell => cell.AddContent(117, context.ResourceType));
                row.AddMarkupContent(118, "\r\n                        ");
                AddCell(row, 119, L["ResourceId"], cell => cell.AddContent(122, (object)context.ResourceId));
                row.AddMarkupContent(123, "\r\n                        ");
                AddCell(row, 124, L["Status"], cell =>
                {
                    // The check is an exact, case-sensitive string comparison, so every other
                    // status, including a null one, falls through to the Danger pill.
                    if (context.Status == "Success")
                    {
                        cell.OpenComponent<StatusPill>(127);
                        cell.AddComponentParameter(128, "Tone", StatusTone.Success);
                        // The label comes from LocalizerExtensions.Lookup with the raw status, so
                        // the stored status value is used as the lookup key.
                        cell.AddComponentParameter(129, "Label", LocalizerExtensions.Lookup(L, context.Status));
                        cell.CloseComponent();
                        // The early return keeps the Danger pill from also being rendered; the two
                        // branches use different sequence numbers (127 and 130) so the diff can
                        // tell them apart.
                        return;
                    }
                    cell.OpenComponent<StatusPill>(130);
                    cell.AddComponentParameter(131, "Tone", StatusTone.Danger);
                    cell.AddComponentParameter(132, "Label", LocalizerExtensions.Lookup(L, context.Status));
                    cell.CloseComponent();
                });
                row.AddMarkupContent(133, "\r\n                        ");
                // The timestamp is shown as day/month/four-digit year with 24-hour time, using the
                // current culture only for separators that the pattern does not fix.
                AddCell(row, 134, L["Date"], cell => cell.AddContent(137, context.ExportedAt.ToString("dd/MM/yyyy HH:mm")));
                row.AddMarkupContent(138, "\r\n                        ");
                AddCell(row, 139, L["Actions"], cell =>
                {
                    // This uses the same exact "Success" comparison as the status pill, so every
                    // record shown with a Danger pill also gets a Retry button.
                    if (context.Status != "Success")
                    {
                        cell.OpenComponent<MudIconButton>(142);
                        cell.AddComponentParameter(143, "Icon", RefreshIcon);
                        cell.AddComponentParameter(144, "Size", Size.Small);
                        cell.AddComponentParameter(145, "Color", Color.Primary);
                        // Passing this as the receiver makes the component re-render once the
                        // async RetryExport task has finished.
                        cell.AddComponentParameter(146, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RetryExport(context)));
                        cell.AddComponentParameter(147, "aria-label", L["Retry"]);
                        cell.AddComponentParameter(148, "title", L["Retry"]);
                        cell.CloseComponent();
                    }
                });
            }));
            panel.CloseComponent();
        }));
        tabs.CloseComponent();
    }

    /// <summary>
    /// The webhook tab has an optional create form above a table of subscriptions with a delete
    /// action on each row; the empty state also offers the Add button.
    /// </summary>
    private void RenderWebhookTab(RenderTreeBuilder tabs)
    {
        tabs.OpenComponent<MudTabPanel>(150);
        tabs.AddComponentParameter(151, "Text", (string)L["Webhooks"]);
        tabs.AddComponentParameter(152, "Icon", WebhookIcon);
        tabs.AddAttribute(153, "ChildContent", (RenderFragment)(panel =>
        {
            if (_showSubForm && _editSub is not null)
            {
                panel.OpenComponent<RevealOnChange>(154);
                // The current DTO is passed as Key, so every new instance created by
                // AddSubscription gives RevealOnChange a different key from the one before.
                panel.AddComponentParameter(155, "Key", (object)_editSub);
                panel.AddComponentParameter(156, "WhenShown", true);
                panel.CloseComponent();
                panel.AddMarkupContent(157, "\r\n                    ");
                panel.OpenComponent<MudPaper>(158);
                panel.AddComponentParameter(159, "Class", "pa-4 mb-4");
                panel.AddComponentParameter(160, "Elevation", 2);
                panel.AddAttribute(161, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudGrid>(162);
                    paper.AddAttribute(163, "ChildContent", (RenderFragment)(grid =>
                    {
                        // Name and URL are required fields that update on every keystroke;
                        // SaveSubscription itself checks only Name.
                        AddGridItem(grid, 164, item => AddTextField(item, L["Name"], true, _editSub!.Name, value => _editSub!.Name = value));
                        grid.AddMarkupContent(176, "\r\n                            ");
                        AddGridItem(grid, 177, item => AddTextField(item, L["URL"], true, _editSub!.Url, value => _editSub!.Url = value));
                        grid.AddMarkupContent(189, "\r\n                            ");
                        AddGridItem(grid, 190, item => AddTextField(item, L["Secret"], false, _editSub!.Secret, value => _editSub!.Secret = value));
                    }));
                    paper.CloseComponent();
                    paper.AddMarkupContent(199, "\r\n                        ");
                    // The buttons take sequences 200 to 214, which is why the table starts at 215.
                    AddFormButtons(paper, 200, () => { _showSubForm = false; }, SaveSubscription, L["Save"]);
                }));
                panel.CloseComponent();
            }

            panel.OpenComponent<DataTable<WebhookSubscriptionDto>>(215);
            panel.AddComponentParameter(216, "Items", (IEnumerable<WebhookSubscriptionDto>)_subscriptions);
            panel.AddComponentParameter(217, "Loading", _isLoading);
            panel.AddComponentParameter(218, "ShowSearch", false);
            panel.AddComponentParameter(219, "CountLabel", (string)L["Webhooks"]);
            panel.AddComponentParameter(220, "EmptyTitle", (string)L["NoRecordsFound"]);
            // The same webhook icon is used for the tab and the empty state, unlike the other
            // tabs, which have separate empty icons.
            panel.AddComponentParameter(221, "EmptyIcon", WebhookIcon);
            panel.AddAttribute(222, "ToolbarActions", (RenderFragment)(toolbar =>
                AddActionButton(toolbar, 223, AddIcon, AddSubscription, L["Add"])));
            panel.AddAttribute(230, "HeaderContent", (RenderFragment)(header =>
            {
                AddHeaderCell(header, 231, L["Name"]);
                header.AddMarkupContent(234, "\r\n                        ");
                AddHeaderCell(header, 235, L["URL"]);
                header.AddMarkupContent(238, "\r\n                        ");
                AddHeaderCell(header, 239, L["Events"]);
                header.AddMarkupContent(242, "\r\n                        ");
                AddHeaderCell(header, 243, L["Active"]);
                header.AddMarkupContent(246, "\r\n                        ");
                AddHeaderCell(header, 247, L["Actions"]);
            }));
            panel.AddAttribute(250, "RowTemplate", (RenderFragment<WebhookSubscriptionDto>)(context => row =>
            {
                AddCell(row, 251, L["Name"], cell => cell.AddContent(254, context.Name));
                row.AddMarkupContent(255, "\r\n                        ");
                AddCell(row, 256, L["URL"], cell => cell.AddContent(259, context.Url));
                row.AddMarkupContent(260, "\r\n                        ");
                // EventTypes is rendered directly with AddContent, so its text output is whatever
                // that property converts to.
                AddCell(row, 261, L["Events"], cell => cell.AddContent(264, context.EventTypes));
                row.AddMarkupContent(265, "\r\n                        ");
                AddCell(row, 266, L["Active"], cell =>
                {
                    cell.OpenComponent<MudIcon>(269);
                    // Active subscriptions show a check icon in the success color; inactive ones
                    // show a cancel icon in the default color.
                    cell.AddComponentParameter(270, "Icon", context.IsActive ? CheckCircleIcon : CancelIcon);
                    cell.AddComponentParameter(271, "Color", context.IsActive ? Color.Success : Color.Default);
                    cell.CloseComponent();
                });
                row.AddMarkupContent(272, "\r\n                        ");
                AddCell(row, 273, L["Actions"], cell =>
                {
                    cell.OpenComponent<MudIconButton>(276);
                    cell.AddComponentParameter(277, "Icon", DeleteIcon);
                    cell.AddComponentParameter(278, "Size", Size.Small);
                    cell.AddComponentParameter(279, "Color", Color.Error);
                    // Delete is not run right away: DeleteSubscription first asks for
                    // confirmation, and the row's DTO is captured per row through context.
                    cell.AddComponentParameter(280, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteSubscription(context)));
                    cell.AddComponentParameter(281, "aria-label", L["Delete"]);
                    cell.AddComponentParameter(282, "title", L["Delete"]);
                    cell.CloseComponent();
                });
            }));
            // This empty-state button calls the same AddSubscription handler as the toolbar
            // button.
            panel.AddAttribute(283, "EmptyAction", (RenderFragment)(empty =>
                AddActionButton(empty, 284, AddIcon, AddSubscription, L["Add"])));
            panel.CloseComponent();
        }));
        tabs.CloseComponent();
    }

    /// <summary>
    /// The event log tab is read-only: it has no form, no toolbar action and no per-row actions.
    /// </summary>
    private void RenderEventLogTab(RenderTreeBuilder tabs)
    {
        tabs.OpenComponent<MudTabPanel>(292);
        tabs.AddComponentParameter(293, "Text", (string)L["EventLog"]);
        tabs.AddComponentParameter(294, "Icon", EventNoteIcon);
        tabs.AddAttribute(295, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<DataTable<EventLogDto>>(296);
            panel.AddComponentParameter(297, "Items", (IEnumerable<EventLogDto>)_eventLogs);
            panel.AddComponentParameter(298, "Loading", _isLoading);
            panel.AddComponentParameter(299, "ShowSearch", false);
            panel.AddComponentParameter(300, "CountLabel", (string)L["EventLog"]);
            panel.AddComponentParameter(301, "EmptyTitle", (string)L["NoRecordsFound"]);
            panel.AddComponentParameter(302, "EmptyIcon", EventNoteEmptyIcon);
            panel.AddComponentParameter(303, "PageSizeOptions", new[] { 10, 25, 50 });
            panel.AddAttribute(304, "HeaderContent", (RenderFragment)(header =>
            {
                AddHeaderCell(header, 305, L["Type"]);
                header.AddMarkupContent(308, "\r\n                        ");
                AddHeaderCell(header, 309, L["Entity"]);
                header.AddMarkupContent(312, "\r\n                        ");
                AddHeaderCell(header, 313, L["Date"]);
            }));
            panel.AddAttribute(316, "RowTemplate", (RenderFragment<EventLogDto>)(context => row =>
            {
                AddCell(row, 317, L["Type"], cell => cell.AddContent(320, context.EventType));
                row.AddMarkupContent(321, "\r\n                        ");
                // The entity cell writes the type, a space and the id as three separate text
                // frames instead of building one string.
                AddCell(row, 322, L["Entity"], cell =>
                {
                    cell.AddContent(325, context.EntityType);
                    cell.AddContent(326, " ");
                    cell.AddContent(327, (object)context.EntityId);
                });
                row.AddMarkupContent(328, "\r\n                        ");
                AddCell(row, 329, L["Date"], cell => cell.AddContent(332, context.OccurredAt.ToString("dd/MM/yyyy HH:mm")));
            }));
            panel.CloseComponent();
        }));
        tabs.CloseComponent();
    }

    /// <summary>
    /// On a 12-column MudGrid this item fills the full width on extra-small screens and one third
    /// from small screens up, so three fields sit side by side; it uses sequence to sequence+3.
    /// </summary>
    private static void AddGridItem(RenderTreeBuilder grid, int sequence, RenderFragment content)
    {
        grid.OpenComponent<MudItem>(sequence);
        grid.AddComponentParameter(sequence + 1, "xs", 12);
        grid.AddComponentParameter(sequence + 2, "sm", 4);
        grid.AddAttribute(sequence + 3, "ChildContent", content);
        grid.CloseComponent();
    }

    /// <summary>
    /// Sequences restart at 0 because this always runs inside a grid item's own ChildContent
    /// fragment; skipped optional parameters leave gaps, which is allowed because the numbers still
    /// ascend.
    /// </summary>
    private void AddTextField<T>(RenderTreeBuilder builder, string label, bool required, T value, Action<T> setValue)
    {
        builder.OpenComponent<MudTextField<T>>(0);
        // Only required fields are made Immediate, so they update the DTO on every keystroke,
        // while optional fields update when the input loses focus.
        if (required)
            builder.AddComponentParameter(1, "Immediate", true);
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Label", label);
        if (required)
        {
            builder.AddComponentParameter(4, "Required", true);
            builder.AddComponentParameter(5, "RequiredError", (string)L["Required"]);
        }
        // Value and ValueChanged form a manual two-way binding: the field shows the DTO property,
        // and setValue writes the user's edits back into that same property.
        builder.AddComponentParameter(6, "Value", value);
        // Using this as the receiver re-renders the page after each value change.
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
        builder.CloseComponent();
    }

    /// <summary>
    /// This emits a right-aligned Cancel and submit pair and uses 15 sequence slots, from sequence
    /// to sequence+14, so callers leave that much room before their next frame.
    /// </summary>
    private void AddFormButtons(RenderTreeBuilder builder, int sequence, Action cancel, Func<Task> submit, string submitText)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "d-flex justify-end mt-4");
        builder.OpenComponent<MudButton>(sequence + 2);
        builder.AddComponentParameter(sequence + 3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(sequence + 4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, cancel));
        builder.AddComponentParameter(sequence + 5, "Class", "me-2");
        // The Cancel text is localized here, while the submit text is passed in by the caller.
        builder.AddAttribute(sequence + 6, "ChildContent", (RenderFragment)(button => button.AddContent(sequence + 7, (string)L["Cancel"])));
        builder.CloseComponent();
        builder.AddMarkupContent(sequence + 8, "\r\n                            ");
        builder.OpenComponent<MudButton>(sequence + 9);
        builder.AddComponentParameter(sequence + 10, "Variant", Variant.Filled);
        builder.AddComponentParameter(sequence + 11, "Color", Color.Primary);
        // Because submit returns a Task, the page re-renders after the whole async submit has
        // finished, including any LoadData it awaits.
        builder.AddComponentParameter(sequence + 12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, submit));
        builder.AddAttribute(sequence + 13, "ChildContent", (RenderFragment)(button => button.AddContent(sequence + 14, submitText)));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// This is a filled primary button with a leading icon and uses sequence to sequence+6; the
    /// toolbar and empty-state callers set aside seven slots.
    /// </summary>
    private void AddActionButton(RenderTreeBuilder builder, int sequence, string icon, Action onClick, string text)
    {
        builder.OpenComponent<MudButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "Variant", Variant.Filled);
        builder.AddComponentParameter(sequence + 2, "Color", Color.Primary);
        builder.AddComponentParameter(sequence + 3, "StartIcon", icon);
        builder.AddComponentParameter(sequence + 4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(sequence + 5, "ChildContent", (RenderFragment)(button => button.AddContent(sequence + 6, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// This writes a header cell with plain text and uses three sequence slots.
    /// </summary>
    private static void AddHeaderCell(RenderTreeBuilder header, int sequence, string text)
    {
        header.OpenComponent<MudTh>(sequence);
        header.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(cell => cell.AddContent(sequence + 2, text)));
        header.CloseComponent();
    }

    /// <summary>
    /// DataLabel gives each cell the column name that MudBlazor shows next to the value when the
    /// table is stacked on narrow screens.
    /// </summary>
    private static void AddCell(RenderTreeBuilder row, int sequence, string dataLabel, RenderFragment content)
    {
        row.OpenComponent<MudTd>(sequence);
        row.AddComponentParameter(sequence + 1, "DataLabel", dataLabel);
        row.AddAttribute(sequence + 2, "ChildContent", content);
        row.CloseComponent();
    }

    /// <summary>
    /// Render work between the first render and the end of LoadData shows the tables in their
    /// loading state.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    /// <summary>
    /// The three requests run one after another, not in parallel, and every successful mutation on
    /// the page calls this again to refresh all three lists.
    /// </summary>
    private async Task LoadData()
    {
        // This is set again because later calls come from handlers after the first load, so the
        // tables show loading during the refresh.
        _isLoading = true;
        try
        {
            var fhirResult = await FhirService.GetExportLogsAsync();
            // A failed or empty-response result keeps the previous list, so a failed refresh
            // leaves stale rows on screen instead of clearing them.
            if (fhirResult.Valid && fhirResult.Response is not null)
                _fhirLogs = fhirResult.Response.ToList();

            // Each result is checked on its own, so a failure in one call does not stop the later
            // calls.
            var subsResult = await WebhookService.GetSubscriptionsAsync();
            if (subsResult.Valid && subsResult.Response is not null)
                _subscriptions = subsResult.Response.ToList();

            var logsResult = await WebhookService.GetEventLogsAsync();
            if (logsResult.Valid && logsResult.Response is not null)
                _eventLogs = logsResult.Response.ToList();
        }
        finally
        {
            // Because this is in finally, an exception from any service call still clears the
            // loading flag before the exception propagates.
            _isLoading = false;
        }
    }

    // FHIR Export methods
    private void ShowExportForm()
    {
        // Every opening starts with a new, empty request, so the form never shows values from an
        // earlier export.
        _exportDto = new FhirExportRequestDto();
        _showExportForm = true;
    }

    private async Task Export()
    {
        // This guards against a click arriving when no export request exists.
        if (_exportDto is null) return;
        // The request object is sent exactly as the text fields left it; the required markers only
        // affect the fields' display.
        var result = await FhirService.ExportResourceAsync(_exportDto);
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            // The form closes only on success; on failure it stays open with the entered values so
            // they can be corrected and sent again.
            _showExportForm = false;
            await LoadData();
        }
        else
        {
            // The service's error message is shown as is, without localization.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task RetryExport(FhirExportLogDto log)
    {
        // Only the record's Id is sent; the rest of the record row plays no part in the retry.
        var result = await FhirService.RetryExportAsync(log.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            // After a successful retry, a full reload brings in the record's new status, which
            // decides whether the Retry button still appears.
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    // Webhook subscription methods
    private void AddSubscription()
    {
        // A fresh DTO also gives RevealOnChange a new Key, and it drops any values left from a
        // cancelled form.
        _editSub = new WebhookSubscriptionCreateDto();
        _showSubForm = true;
    }

    private async Task SaveSubscription()
    {
        // A missing or whitespace-only name makes the save return without a message; the URL is
        // not checked here.
        if (_editSub is null || string.IsNullOrWhiteSpace(_editSub.Name)) return;
        var result = await WebhookService.CreateSubscriptionAsync(_editSub);
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            // As with export, the form stays open with its values when the service reports a
            // failure.
            _showSubForm = false;
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task DeleteSubscription(WebhookSubscriptionDto item)
    {
        // The confirmation uses the subscription's name in its text; if it is declined or
        // dismissed, nothing is sent to the service.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, item.Name))
            return;

        // The subscription is deleted by Id, and after success the list is reloaded so the row
        // disappears instead of being removed locally.
        var result = await WebhookService.DeleteSubscriptionAsync(item.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
            await LoadData();
        }
        else
        {
            // Failure leaves the list unchanged, because LoadData is called only on success.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }
}
