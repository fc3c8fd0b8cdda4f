/*
 * Shows a searchable table of code records loaded through ICptCodeService and lets the user add,
 * edit and delete them in an inline form. At start and on every search change,
 * OnCptCodeSearchChanged fetches matches for _searchTerm into _items, which the table renders. Add
 * and Edit set _editing, which the form's fields write into directly. Edit first stores the
 * record's original values in _snapshot, and RestoreSnapshot writes them back on Cancel or when
 * another record is opened. Save creates or updates depending on the Id and then reloads the list,
 * while Delete asks for confirmation and then removes the row locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Pages.Billing
{
    /// <summary>
    /// The page answers the /cpt-codes route and is rendered only for requests that pass the
    /// authorization check.
    /// </summary>
    [global::Microsoft.AspNetCore.Authorization.Authorize]
    [global::Microsoft.AspNetCore.Authorization.Authorize]
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/cpt-codes")]
    public class CptCodes : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// Renders a page header and then a card holding the optional edit form above the data
        /// table. The integers passed to each builder call are Blazor sequence numbers, and the
        /// renderer diffs the output by them, so each position keeps its fixed number.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<PageHeader>(0);
            __builder.AddComponentParameter(1, "Title", (object)(string)L["CptCodes"]);
            __builder.CloseComponent();
            __builder.AddMarkupContent(2, "\r\n\r\n");
            __builder.OpenComponent<global::MudBlazor.MudCard>(3);
            __builder.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<global::MudBlazor.MudCardContent>(5);
                __builder2.AddAttribute(6, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    // Both flags are needed. Save clears only _showForm and leaves _editing set,
                    // so checking the flag is what hides the form after a successful save.
                    if (_showForm && _editing is not null)
                    {
                        // The record being edited is passed as Key, so opening a different record
                        // hands this component a different key value.
                        __builder3.OpenComponent<RevealOnChange>(7);
                        __builder3.AddComponentParameter(8, "Key", (object)_editing);
                        __builder3.AddComponentParameter(9, "WhenShown", (object)true);
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(10, "\r\n            ");
                        __builder3.OpenComponent<global::MudBlazor.MudPaper>(11);
                        __builder3.AddComponentParameter(12, "Class", (object)"pa-4 mb-4");
                        __builder3.AddComponentParameter(13, "Elevation", (object)2);
                        __builder3.AddAttribute(14, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.OpenComponent<global::MudBlazor.MudGrid>(15);
                            __builder4.AddAttribute(16, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                __builder5.OpenComponent<global::MudBlazor.MudItem>(17);
                                __builder5.AddComponentParameter(18, "xs", (object)12);
                                __builder5.AddComponentParameter(19, "sm", (object)4);
                                __builder5.AddAttribute(20, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                    // Each field's ValueChanged callback assigns straight into the
                                    // matching property of _editing. Nothing is copied back on
                                    // Save, because the object already holds what was typed.
                                    __builder6.OpenComponent<global::MudBlazor.MudTextField<string>>(21);
                                    __builder6.AddComponentParameter(22, "FullWidth", (object)true);
                                    __builder6.AddComponentParameter(23, "Variant", (object)Variant.Outlined);
                                    __builder6.AddComponentParameter(24, "Label", (object)(string)L["Code"]);
                                    __builder6.AddComponentParameter(25, "Required", (object)true);
                                    __builder6.AddComponentParameter(26, "RequiredError", (object)(string)L["Required"]);
                                    __builder6.AddComponentParameter(27, "Value", (object)_editing.Code);
                                    __builder6.AddComponentParameter(28, "ValueChanged", (object)EventCallback.Factory.Create<string>(this, (string __value) => _editing.Code = __value));
                                    __builder6.CloseComponent();
                                }));
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(29, "\r\n                    ");
                                __builder5.OpenComponent<global::MudBlazor.MudItem>(30);
                                __builder5.AddComponentParameter(31, "xs", (object)12);
                                __builder5.AddComponentParameter(32, "sm", (object)4);
                                __builder5.AddAttribute(33, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                    __builder6.OpenComponent<global::MudBlazor.MudTextField<string>>(34);
                                    __builder6.AddComponentParameter(35, "Variant", (object)Variant.Outlined);
                                    __builder6.AddComponentParameter(36, "Label", (object)(string)L["Category"]);
                                    __builder6.AddComponentParameter(37, "Value", (object)_editing.Category);
                                    __builder6.AddComponentParameter(38, "ValueChanged", (object)EventCallback.Factory.Create<string>(this, (string __value) => _editing.Category = __value));
                                    __builder6.CloseComponent();
                                }));
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(39, "\r\n                    ");
                                __builder5.OpenComponent<global::MudBlazor.MudItem>(40);
                                __builder5.AddComponentParameter(41, "xs", (object)12);
                                __builder5.AddComponentParameter(42, "sm", (object)4);
                                __builder5.AddAttribute(43, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                    // The fee is a nullable decimal, so the field can be left
                                    // empty. The standard N2 format shows two decimals, so 125.5
                                    // is displayed as 125.50.
                                    __builder6.OpenComponent<global::MudBlazor.MudNumericField<decimal?>>(44);
                                    __builder6.AddComponentParameter(45, "Variant", (object)Variant.Outlined);
                                    __builder6.AddComponentParameter(46, "Label", (object)(string)L["StandardFee"]);
                                    __builder6.AddComponentParameter(47, "Format", (object)"N2");
                                    __builder6.AddComponentParameter(48, "Value", (object)_editing.StandardFee);
                                    __builder6.AddComponentParameter(49, "ValueChanged", (object)EventCallback.Factory.Create<decimal?>(this, (decimal? __value) => _editing.StandardFee = __value));
                                    __builder6.CloseComponent();
                                }));
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(50, "\r\n                    ");
                                __builder5.OpenComponent<global::MudBlazor.MudItem>(51);
                                __builder5.AddComponentParameter(52, "xs", (object)12);
                                __builder5.AddComponentParameter(53, "sm", (object)6);
                                __builder5.AddAttribute(54, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                    __builder6.OpenComponent<global::MudBlazor.MudTextField<string>>(55);
                                    __builder6.AddComponentParameter(56, "Variant", (object)Variant.Outlined);
                                    __builder6.AddComponentParameter(57, "Label", (object)(string)L["Description"]);
                                    __builder6.AddComponentParameter(58, "Value", (object)_editing.Description);
                                    __builder6.AddComponentParameter(59, "ValueChanged", (object)EventCallback.Factory.Create<string>(this, (string __value) => _editing.Description = __value));
                                    __builder6.CloseComponent();
                                }));
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(60, "\r\n                    ");
                                __builder5.OpenComponent<global::MudBlazor.MudItem>(61);
                                __builder5.AddComponentParameter(62, "xs", (object)12);
                                __builder5.AddAttribute(63, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                    __builder6.OpenComponent<global::MudBlazor.MudButton>(64);
                                    __builder6.AddComponentParameter(65, "Variant", (object)Variant.Filled);
                                    __builder6.AddComponentParameter(66, "Color", (object)Color.Primary);
                                    // The Save button is bound through EventCallback, so the
                                    // component re-renders after the awaited Save task completes,
                                    // picking up the reloaded list and the hidden form.
                                    __builder6.AddComponentParameter(67, "OnClick", (object)EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                                    __builder6.AddComponentParameter(68, "Class", (object)"me-2");
                                    __builder6.AddAttribute(69, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                        __builder7.AddContent(70, (string)L["Save"]);
                                    }));
                                    __builder6.CloseComponent();
                                    __builder6.AddMarkupContent(71, "\r\n                        ");
                                    __builder6.OpenComponent<global::MudBlazor.MudButton>(72);
                                    __builder6.AddComponentParameter(73, "Variant", (object)Variant.Text);
                                    // Cancel puts back the stored original values before hiding
                                    // the form, so edits typed into an existing row disappear from
                                    // the table too.
                                    __builder6.AddComponentParameter(74, "OnClick", (object)EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                                    __builder6.AddAttribute(75, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                        __builder7.AddContent(76, (string)L["Cancel"]);
                                    }));
                                    __builder6.CloseComponent();
                                }));
                                __builder5.CloseComponent();
                            }));
                            __builder4.CloseComponent();
                        }));
                        __builder3.CloseComponent();
                    }
                    // The table receives the current list, the loading flag and the search term.
                    // Any term it reports back goes through OnCptCodeSearchChanged, which queries
                    // the service again rather than filtering _items in place.
                    __builder3.OpenComponent<DataTable<CptCodeDto>>(77);
                    __builder3.AddComponentParameter(78, "Items", (object)(IEnumerable<CptCodeDto>)_items);
                    __builder3.AddComponentParameter(79, "Loading", (object)_isLoading);
                    __builder3.AddComponentParameter(80, "SearchTerm", (object)_searchTerm);
                    __builder3.AddComponentParameter(81, "SearchTermChanged", (object)EventCallback.Factory.Create<string>(this, OnCptCodeSearchChanged));
                    __builder3.AddComponentParameter(82, "SearchPlaceholder", (object)(string)L["Search"]);
                    __builder3.AddComponentParameter(83, "CountLabel", (object)(string)L["CptCodes"]);
                    __builder3.AddComponentParameter(84, "EmptyTitle", (object)(string)L["NoCptCodesFound"]);
                    __builder3.AddComponentParameter(85, "EmptyIcon", (object)"<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M20.5,10L21,8h-4l1-4h-2l-1,4h-4l1-4h-2L9,8H5l-0.5,2h4l-1,4h-4L3,16h4l-1,4h2l1-4h4l-1,4h2l1-4h4l0.5-2h-4l1-4H20.5z M13.5,14h-4l1-4h4L13.5,14z\"/></g>");
                    __builder3.AddAttribute(86, "ToolbarActions", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<global::MudBlazor.MudButton>(87);
                        __builder4.AddComponentParameter(88, "Variant", (object)Variant.Filled);
                        __builder4.AddComponentParameter(89, "Color", (object)Color.Primary);
                        __builder4.AddComponentParameter(90, "OnClick", (object)EventCallback.Factory.Create<MouseEventArgs>(this, Add));
                        __builder4.AddComponentParameter(91, "StartIcon", (object)"<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
                        __builder4.AddAttribute(92, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddContent(93, (string)L["Add"]);
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.AddAttribute(94, "HeaderContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<global::MudBlazor.MudTh>(95);
                        __builder4.AddAttribute(96, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddContent(97, (string)L["Code"]);
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(98, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudTh>(99);
                        __builder4.AddAttribute(100, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddContent(101, (string)L["Description"]);
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(102, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudTh>(103);
                        __builder4.AddAttribute(104, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddContent(105, (string)L["Category"]);
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(106, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudTh>(107);
                        __builder4.AddAttribute(108, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddContent(109, (string)L["StandardFee"]);
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(110, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudTh>(111);
                        __builder4.AddAttribute(112, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddContent(113, (string)L["Actions"]);
                        }));
                        __builder4.CloseComponent();
                    }));
                    // The row template is called once per record, with that record as context. The
                    // fee column goes through the injected CurrencyFormatter instead of printing
                    // the raw decimal.
                    __builder3.AddAttribute(114, "RowTemplate", (Microsoft.AspNetCore.Components.RenderFragment<CptCodeDto>)((context) => (__builder4) => {
                        __builder4.OpenComponent<global::MudBlazor.MudTd>(115);
                        __builder4.AddComponentParameter(116, "DataLabel", (object)(string)L["Code"]);
                        __builder4.AddAttribute(117, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddContent(118, context.Code);
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(119, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudTd>(120);
                        __builder4.AddComponentParameter(121, "DataLabel", (object)(string)L["Description"]);
                        __builder4.AddAttribute(122, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddContent(123, context.Description);
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(124, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudTd>(125);
                        __builder4.AddComponentParameter(126, "DataLabel", (object)(string)L["Category"]);
                        __builder4.AddAttribute(127, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddContent(128, context.Category);
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(129, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudTd>(130);
                        __builder4.AddComponentParameter(131, "DataLabel", (object)(string)L["StandardFee"]);
                        __builder4.AddAttribute(132, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddContent(133, Money.Format(context.StandardFee));
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(134, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudTd>(135);
                        __builder4.AddComponentParameter(136, "DataLabel", (object)(string)L["Actions"]);
                        __builder4.AddAttribute(137, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<global::MudBlazor.MudIconButton>(138);
                            __builder5.AddComponentParameter(139, "aria-label", (object)L["Edit"]);
                            __builder5.AddComponentParameter(140, "title", (object)L["Edit"]);
                            __builder5.AddComponentParameter(141, "Icon", (object)"<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
                            __builder5.AddComponentParameter(142, "Size", (object)Size.Small);
                            // The lambda captures this row's context, so each Edit button opens
                            // its own record instance from _items rather than a copy.
                            __builder5.AddComponentParameter(143, "OnClick", (object)EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(144, "\r\n                    ");
                            __builder5.OpenComponent<global::MudBlazor.MudIconButton>(145);
                            __builder5.AddComponentParameter(146, "aria-label", (object)L["Delete"]);
                            __builder5.AddComponentParameter(147, "title", (object)L["Delete"]);
                            __builder5.AddComponentParameter(148, "Icon", (object)"<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
                            __builder5.AddComponentParameter(149, "Size", (object)Size.Small);
                            __builder5.AddComponentParameter(150, "Color", (object)Color.Error);
                            // Only the Id is passed here. Delete looks the record up again in
                            // _items to get the code shown in the confirmation prompt.
                            __builder5.AddComponentParameter(151, "OnClick", (object)EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)));
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                    }));
                    // When the table has nothing to show, the same Add action is offered in its
                    // empty state as in the toolbar.
                    __builder3.AddAttribute(152, "EmptyAction", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<global::MudBlazor.MudButton>(153);
                        __builder4.AddComponentParameter(154, "Variant", (object)Variant.Filled);
                        __builder4.AddComponentParameter(155, "Color", (object)Color.Primary);
                        __builder4.AddComponentParameter(156, "OnClick", (object)EventCallback.Factory.Create<MouseEventArgs>(this, Add));
                        __builder4.AddComponentParameter(157, "StartIcon", (object)"<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
                        __builder4.AddAttribute(158, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddContent(159, (string)L["Add"]);
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

    /// <summary>
    /// These are set by dependency injection before OnInitializedAsync runs, so the null-forgiving
    /// initializers only quiet the compiler.
    /// </summary>
    [Inject] private CurrencyFormatter Money { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private ICptCodeService CptService { get; set; } = null!;

    /// <summary>
    /// Holds the rows the table shows. It is replaced on each successful search and trimmed in
    /// place after a delete.
    /// </summary>
    private List<CptCodeDto> _items = new();
    /// <summary>
    /// For Add this is a fresh object. For Edit it is the very instance stored in _items.
    /// </summary>
    private CptCodeDto? _editing;
    /// <summary>
    /// Stores the edited record together with its Code, Category, StandardFee and Description as
    /// they were before editing. It is null when there is nothing to put back, such as for a new
    /// record or after a successful Save.
    /// </summary>
    private (CptCodeDto Item, string Code, string Category, decimal? StandardFee, string Description)? _snapshot;
    /// <summary>
    /// Set around each service search and passed to the table as Loading.
    /// </summary>
    private bool _isLoading;
    private bool _showForm;
    private string _searchTerm = "";

    /// <summary>
    /// Loads the first page of results with the empty starting term, using the same path as a typed
    /// search.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await OnCptCodeSearchChanged(_searchTerm);
    }

    /// <summary>
    /// Stores the term before awaiting so the table and later reloads from Save use the same value.
    /// </summary>
    private async Task OnCptCodeSearchChanged(string term)
    {
        _searchTerm = term;
        _isLoading = true;
        var result = await CptService.SearchCodesAsync(_searchTerm);
        if (result.Valid)
            _items = result.Response?.ToList() ?? new();
        else
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        _isLoading = false;
    }

    /// <summary>
    /// Any record already open for editing is reverted first, so switching from Edit to Add does
    /// not keep that record's unsaved changes. No snapshot is taken for the new object, so Cancel
    /// simply drops it.
    /// </summary>
    private void Add()
    {
        RestoreSnapshot();
        // Save chooses create over update only when the Id equals Guid.Empty, so the new object's
        // Id must start at that value.
        _editing = new CptCodeDto();
        _showForm = true;
    }

    /// <summary>
    /// The form binds to this same object, not a copy. Changes typed into the form reach the
    /// instance held in _items and shown in its row. Its original values are kept so Cancel can put
    /// them back.
    /// </summary>
    private void Edit(CptCodeDto item)
    {
        // Calling Edit while another record is open switches the form to this record and puts back
        // the other record's unsaved values.
        if (!ReferenceEquals(_snapshot?.Item, item))
        {
            // Restoring before overwriting _snapshot matters, because otherwise the earlier record
            // would keep its unsaved values with no way to undo them.
            RestoreSnapshot();
            _snapshot = (item, item.Code, item.Category, item.StandardFee, item.Description);
        }
        _editing = item;
        _showForm = true;
    }

    /// <summary>
    /// Cancel clears both flags, unlike Save, and after restoring nothing about the edit session
    /// remains.
    /// </summary>
    private void Cancel()
    {
        RestoreSnapshot();
        _editing = null;
        _showForm = false;
    }

    /// <summary>
    /// Copies the four stored values back onto the same object, so any row showing that instance
    /// reverts at the next render. It clears _snapshot in every case, so a second call does
    /// nothing.
    /// </summary>
    private void RestoreSnapshot()
    {
        if (_snapshot is { } s)
        {
            s.Item.Code = s.Code;
            s.Item.Category = s.Category;
            s.Item.StandardFee = s.StandardFee;
            s.Item.Description = s.Description;
        }
        _snapshot = null;
    }

    /// <summary>
    /// Returns at once when no record is open. Otherwise it sends _editing to the service and
    /// handles the result.
    /// </summary>
    private async Task Save()
    {
        if (_editing is null) return;
        OperationResult<CptCodeDto> result;
        // An empty Id marks an object built by Add, which goes to CreateCodeAsync. Any other Id is
        // treated as an existing record and updated under that Id.
        if (_editing.Id == Guid.Empty)
            result = await CptService.CreateCodeAsync(_editing);
        else
            result = await CptService.UpdateCodeAsync(_editing.Id, _editing);

        if (result.Valid)
        {
            // Clearing _snapshot here keeps the saved values on the object, so a later Add or Edit
            // cannot revert them.
            Snackbar.Add(L["Saved"], Severity.Success);
            // Only the form flag and the kept original values are cleared here. Rendering needs
            // both flags, so hiding it is enough.
            _snapshot = null;
            _showForm = false;
            // Reloading with the current term replaces _items with fresh instances from the
            // service, so the table shows the stored values, including any Id assigned on create.
            await OnCptCodeSearchChanged(_searchTerm);
        }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    /// <summary>
    /// Asks for confirmation, calls the service and, on success, updates the list without a reload.
    /// </summary>
    private async Task Delete(Guid id)
    {
        // The record is found only to label the prompt. If it is not in the list, a null code is
        // passed to the confirmation.
        var item = _items.FirstOrDefault(x => x.Id == id);
        // Declining the dialog returns before the service is called, so nothing changes.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, item?.Code)) return;
        var result = await CptService.DeleteCodeAsync(id);
        if (result.Valid)
        {
            // Removes the row locally instead of querying the service again, so the table updates
            // without a new search round trip.
            _items.RemoveAll(x => x.Id == id);
            Snackbar.Add(L["Deleted"], Severity.Success);
        }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }
    }
}
