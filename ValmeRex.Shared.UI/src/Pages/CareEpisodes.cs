/*
 * Implements an authorized page for care episodes. The user finds a patient through a search box,
 * sees that patient's active care episodes in a table, and can create, edit, complete or cancel
 * them. Picking a patient in the autocomplete runs SearchPatients and then OnPatientSelected,
 * which calls LoadEpisodes to fill _episodes for the table. The toolbar and row buttons call
 * OpenForm, which fills _form and the two date fields and shows the form. SaveEpisode,
 * CompleteEpisode and CancelEpisode each call the episode service and then reload the list through
 * LoadEpisodes, which needs _selectedPatient to be set. All of this shares the private fields in
 * the State region, and the page redraws from those fields on each render.
 */
#nullable enable
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages
{
    /// <summary>
    /// Care episodes management page scoped per patient.
    /// </summary>
    [Authorize]
    [Route("/care-episodes")]
    public class CareEpisodes : ComponentBase
    {
        #region Injections

        /// <summary>
        /// Formats the GlobalFee and TotalBilled amounts of each table row, so every money column
        /// shares one formatter.
        /// </summary>
        [Inject] private CurrencyFormatter Money { get; set; } = default!;
        /// <summary>
        /// Gives every visible text on the page, including enum-based labels looked up by member
        /// name, such as the episode type and status.
        /// </summary>
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
        /// <summary>
        /// Only used to show the confirmation dialog before an episode is cancelled.
        /// </summary>
        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IPatientService PatientService { get; set; } = default!;
        /// <summary>
        /// Handles every episode operation on this page: loading active episodes, create, update,
        /// complete and cancel. Each returns a result whose Valid flag decides between reloading
        /// and showing an error.
        /// </summary>
        [Inject] private ICareEpisodeService CareEpisodeService { get; set; } = default!;

        #endregion

        #region State

        /// <summary>
        /// Episodes shown in the table for the selected patient. LoadEpisodes replaces it with a
        /// new list after a valid load, and OnPatientSelected clears it when the patient is
        /// removed. A failed load leaves the previous contents in place.
        /// </summary>
        private List<CareEpisodeDto> _episodes = new();
        /// <summary>
        /// Patient whose episodes are listed. While it is null, LoadEpisodes does nothing and the
        /// toolbar shows no add button, which is why OpenForm(null) can dereference it.
        /// </summary>
        private PatientDto? _selectedPatient;
        /// <summary>
        /// Working copy that the form fields bind to. OpenForm and CloseForm replace it with a new
        /// instance rather than editing it, so changes in the form never touch the CareEpisodeDto
        /// shown in the table until a save reloads the list.
        /// </summary>
        private CareEpisodeCreateUpdateDto _form = new();
        /// <summary>
        /// Bound to the start date picker as DateTime? and copied into _form only in SaveEpisode,
        /// where a null value becomes today.
        /// </summary>
        private DateTime? _startDate;
        /// <summary>
        /// Bound to the end date picker. Null means no end date and is passed to the service as is.
        /// </summary>
        private DateTime? _endDate;
        /// <summary>
        /// Null means the form creates a new episode. Otherwise it holds the id of the episode
        /// being edited. It chooses the form title, the service call in SaveEpisode and the success
        /// message.
        /// </summary>
        private Guid? _editingId;
        /// <summary>
        /// Controls whether the form panel is rendered above the table. Selecting another patient
        /// or saving successfully hides it.
        /// </summary>
        private bool _showForm;
        /// <summary>
        /// Passed to the table as its loading flag while LoadEpisodes waits for the service.
        /// </summary>
        private bool _loading;

        #endregion

        #region Render

        /// <summary>
        /// Builds the page in code. The integer passed with each frame is a Blazor sequence number
        /// that the diffing algorithm uses to match frames between renders, so each number must
        /// stay a fixed literal tied to its position. An edit that moves or adds frames needs new
        /// unique numbers rather than computed ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Wraps all content in ModuleGuard with the module name "Billing", so the header, form
            // and table sit inside it as its child content.
            __builder.OpenComponent<ModuleGuard>(0);
            __builder.AddAttribute(1, "Module", "Billing");
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__content =>
            {
                __content.OpenComponent<PageHeader>(3);
                __content.AddAttribute(4, "Title", (string)L["CareEpisodes"]);
                __content.CloseComponent();

                // The form panel exists in the render tree only while _showForm is true. Hiding it
                // removes its inputs entirely rather than keeping them hidden.
                if (_showForm)
                {
                    __content.OpenComponent<RevealOnChange>(5);
                    __content.AddAttribute(6, "WhenShown", true);
                    __content.CloseComponent();
                    __content.AddMarkupContent(7, "\n    ");
                    // The guard receives _form as its model. The two dates live outside _form
                    // until save, so they are handed over separately through the Watch function,
                    // which returns a fresh anonymous object of their current values on each call.
                    __content.OpenComponent<UnsavedChangesGuard>(8);
                    __content.AddAttribute(9, "Model", (object)_form);
                    __content.AddAttribute(10, "Watch",
                        (System.Func<object?>)(() => new { _startDate, _endDate }));
                    __content.CloseComponent();
                    __content.AddMarkupContent(11, "\n    ");
                    __content.OpenComponent<MudPaper>(12);
                    __content.AddAttribute(13, "Class", "pa-4 mb-4");
                    __content.AddAttribute(14, "Elevation", 2);
                    __content.AddAttribute(15, "ChildContent", (RenderFragment)(__content3 =>
                    {
                        __content3.OpenComponent<MudText>(16);
                        __content3.AddAttribute(17, "Typo", global::MudBlazor.Typo.h6);
                        __content3.AddAttribute(18, "Class", "mb-3");
                        __content3.AddAttribute(19, "ChildContent", (RenderFragment)(__content4 =>
                        {
                            // Chooses the heading from _editingId: null shows the add title, and
                            // an id shows the edit title. This keeps the heading in step with the
                            // save path SaveEpisode will take.
                            __content4.AddContent(20, _editingId == null ? (string)L["AddEpisode"] : (string)L["EditEpisode"]);
                        }
                        ));
                        __content3.CloseComponent();
                        __content3.AddMarkupContent(21, "\n        ");
                        __content3.OpenComponent<MudGrid>(22);
                        __content3.AddAttribute(23, "ChildContent", (RenderFragment)(__content4 =>
                        {
                            __content4.OpenComponent<MudItem>(24);
                            __content4.AddAttribute(25, "xs", 12);
                            __content4.AddAttribute(26, "sm", 4);
                            __content4.AddAttribute(27, "ChildContent", (RenderFragment)(__content5 =>
                            {
                                // Name input, marked required with a localized required message.
                                // It is two-way bound to _form.Name through an inferred callback
                                // that writes each new value back into the form copy.
                                __Blazor.ValmeRex.Shared.UI.Pages.CareEpisodes.TypeInference.CreateMudTextField_0(__content5, 28, 29, true, 30, global::MudBlazor.Variant.Outlined, 31, (string)L["EpisodeName"], 32, true, 33, (string)L["Required"], 34, _form.Name, 35, EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _form.Name = __value, _form.Name)));
                            }
                            ));
                            __content4.CloseComponent();
                            __content4.AddMarkupContent(36, "\n            ");
                            __content4.OpenComponent<MudItem>(37);
                            __content4.AddAttribute(38, "xs", 12);
                            __content4.AddAttribute(39, "sm", 4);
                            __content4.AddAttribute(40, "ChildContent", (RenderFragment)(__content5 =>
                            {
                                // Episode type select bound to _form.Type as an int, so every enum
                                // member is offered by its integer value and shown under a
                                // localized label.
                                __Blazor.ValmeRex.Shared.UI.Pages.CareEpisodes.TypeInference.CreateMudSelect_1(__content5, 41, 42, global::MudBlazor.Variant.Outlined, 43, (string)L["EpisodeType"], 44, _form.Type, 45, EventCallback.Factory.Create<int>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _form.Type = __value, _form.Type)), 46, (RenderFragment)(__content6 =>
                                {
                                    // Builds one option per CareEpisodeType member from
                                    // Enum.GetValues. Adding an enum member adds an option
                                    // automatically, but it also needs a matching localization
                                    // key, because the label is looked up by the member name.
                                    foreach (var et in Enum.GetValues<CareEpisodeType>())
                                    {
                                        __Blazor.ValmeRex.Shared.UI.Pages.CareEpisodes.TypeInference.CreateMudSelectItem_2(__content6, 47, 48, (int)et, 49, (RenderFragment)(__content7 =>
                                        {
                                            __content7.AddContent(50, (string)L[et.ToString()]);
                                        }
                                        ));
                                    }
                                }
                                ));
                            }
                            ));
                            __content4.CloseComponent();
                            __content4.AddMarkupContent(51, "\n            ");
                            __content4.OpenComponent<MudItem>(52);
                            __content4.AddAttribute(53, "xs", 12);
                            __content4.AddAttribute(54, "sm", 4);
                            __content4.AddAttribute(55, "ChildContent", (RenderFragment)(__content5 =>
                            {
                                // Global fee input bound to _form.GlobalFee as a decimal. The "N2"
                                // format shows the value with two decimal places.
                                __Blazor.ValmeRex.Shared.UI.Pages.CareEpisodes.TypeInference.CreateMudNumericField_3(__content5, 56, 57, global::MudBlazor.Variant.Outlined, 58, (string)L["GlobalFee"], 59, "N2", 60, 0m, 61, _form.GlobalFee, 62, EventCallback.Factory.Create<decimal>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _form.GlobalFee = __value, _form.GlobalFee)));
                            }
                            ));
                            __content4.CloseComponent();
                            __content4.AddMarkupContent(63, "\n            ");
                            __content4.OpenComponent<MudItem>(64);
                            __content4.AddAttribute(65, "xs", 12);
                            __content4.AddAttribute(66, "sm", 4);
                            __content4.AddAttribute(67, "ChildContent", (RenderFragment)(__content5 =>
                            {
                                __content5.OpenComponent<MudDatePicker>(68);
                                __content5.AddAttribute(69, "Variant", global::MudBlazor.Variant.Outlined);
                                __content5.AddAttribute(70, "Label", (string)L["StartDate"]);
                                __content5.AddAttribute(71, "Date", _startDate);
                                // Date pickers write to _startDate and _endDate instead of _form,
                                // because they bind DateTime? values that SaveEpisode only applies
                                // to the form when saving.
                                __content5.AddAttribute(72, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _startDate = __value, _startDate)));
                                __content5.CloseComponent();
                            }
                            ));
                            __content4.CloseComponent();
                            __content4.AddMarkupContent(73, "\n            ");
                            __content4.OpenComponent<MudItem>(74);
                            __content4.AddAttribute(75, "xs", 12);
                            __content4.AddAttribute(76, "sm", 4);
                            __content4.AddAttribute(77, "ChildContent", (RenderFragment)(__content5 =>
                            {
                                __content5.OpenComponent<MudDatePicker>(78);
                                __content5.AddAttribute(79, "Variant", global::MudBlazor.Variant.Outlined);
                                __content5.AddAttribute(80, "Label", (string)L["EndDate"]);
                                __content5.AddAttribute(81, "Date", _endDate);
                                __content5.AddAttribute(82, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _endDate = __value, _endDate)));
                                __content5.CloseComponent();
                            }
                            ));
                            __content4.CloseComponent();
                            __content4.AddMarkupContent(83, "\n            ");
                            __content4.OpenComponent<MudItem>(84);
                            __content4.AddAttribute(85, "xs", 12);
                            __content4.AddAttribute(86, "sm", 4);
                            __content4.AddAttribute(87, "ChildContent", (RenderFragment)(__content5 =>
                            {
                                __Blazor.ValmeRex.Shared.UI.Pages.CareEpisodes.TypeInference.CreateMudTextField_4(__content5, 88, 89, global::MudBlazor.Variant.Outlined, 90, (string)L["Notes"], 91, _form.Notes, 92, EventCallback.Factory.Create<string?>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _form.Notes = __value, _form.Notes)));
                            }
                            ));
                            __content4.CloseComponent();
                            __content4.AddMarkupContent(93, "\n            ");
                            __content4.OpenComponent<MudItem>(94);
                            __content4.AddAttribute(95, "xs", 12);
                            __content4.AddAttribute(96, "Class", "d-flex gap-2");
                            __content4.AddAttribute(97, "ChildContent", (RenderFragment)(__content5 =>
                            {
                                __content5.OpenComponent<MudButton>(98);
                                __content5.AddAttribute(99, "Variant", global::MudBlazor.Variant.Filled);
                                __content5.AddAttribute(100, "Color", global::MudBlazor.Color.Primary);
                                // Save runs SaveEpisode. The form stays open on failure, so the
                                // user can correct the input and try again.
                                __content5.AddAttribute(101, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEpisode));
                                __content5.AddAttribute(102, "ChildContent", (RenderFragment)(__content6 =>
                                {
                                    __content6.AddContent(103, (string)L["Save"]);
                                }
                                ));
                                __content5.CloseComponent();
                                __content5.AddMarkupContent(104, "\n                ");
                                __content5.OpenComponent<MudButton>(105);
                                __content5.AddAttribute(106, "Variant", global::MudBlazor.Variant.Text);
                                // Cancel runs CloseForm, which drops the working copy without
                                // calling any service.
                                __content5.AddAttribute(107, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseForm));
                                __content5.AddAttribute(108, "ChildContent", (RenderFragment)(__content6 =>
                                {
                                    __content6.AddContent(109, (string)L["Cancel"]);
                                }
                                ));
                                __content5.CloseComponent();
                            }
                            ));
                            __content4.CloseComponent();
                        }
                        ));
                        __content3.CloseComponent();
                    }
                    ));
                    __content.CloseComponent();
                }

                // The table always renders below the optional form. It receives _episodes and
                // _loading on every render, so reassigning the list in LoadEpisodes is enough to
                // refresh it.
                __content.OpenComponent<DataTable<CareEpisodeDto>>(110);
                __content.AddAttribute(111, "Items", _episodes);
                __content.AddAttribute(112, "Loading", _loading);
                // The table's own search is turned off. Rows are chosen only by the patient filter
                // in the Filters slot.
                __content.AddAttribute(113, "ShowSearch", false);
                __content.AddAttribute(114, "CountLabel", (string)L["CareEpisodes"]);
                __content.AddAttribute(115, "EmptyTitle", (string)L["NoEpisodesYet"]);
                __content.AddAttribute(116, "EmptyIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 3H5c-1.1 0-1.99.9-1.99 2L3 19c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V5h14v14zm-8.5-2h3v-3.5H17v-3h-3.5V7h-3v3.5H7v3h3.5z\"/>");
                __content.AddAttribute(117, "Filters", (RenderFragment)(__content3 =>
                {
                    // Patient picker. It queries the service through SearchPatients and reports
                    // the choice to OnPatientSelected. Because ResetValueOnEmptyText is set,
                    // clearing the text resets the value, which OnPatientSelected handles as no
                    // patient.
                    __content3.OpenComponent<MudAutocomplete<PatientDto>>(118);
                    __content3.AddAttribute(119, "Variant", global::MudBlazor.Variant.Outlined);
                    __content3.AddAttribute(120, "Label", (string)L["SearchPatient"]);
                    __content3.AddAttribute(121, "Value", _selectedPatient);
                    __content3.AddAttribute(122, "SearchFunc", (System.Func<string?, System.Threading.CancellationToken, System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<PatientDto>>>)SearchPatients);
                    // Displays a patient by Name, and falls back to an empty string so a null
                    // value never throws while rendering.
                    __content3.AddAttribute(123, "ToStringFunc", (System.Func<PatientDto, string?>)(p => p?.Name ?? ""));
                    __content3.AddAttribute(124, "Dense", true);
                    __content3.AddAttribute(125, "ResetValueOnEmptyText", true);
                    __content3.AddAttribute(126, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
                    __content3.AddAttribute(127, "Margin", global::MudBlazor.Margin.Dense);
                    __content3.AddAttribute(128, "Style", "min-width:220px;");
                    __content3.CloseComponent();
                }
                ));
                __content.AddAttribute(129, "ToolbarActions", (RenderFragment)(__content3 =>
                {
                    // The add button is rendered only after a patient is chosen, so OpenForm(null)
                    // always finds a patient id for the new episode.
                    if (_selectedPatient != null)
                    {
                        __content3.OpenComponent<MudButton>(130);
                        __content3.AddAttribute(131, "Variant", global::MudBlazor.Variant.Filled);
                        __content3.AddAttribute(132, "Color", global::MudBlazor.Color.Primary);
                        // Passing null to OpenForm puts the form into create mode.
                        __content3.AddAttribute(133, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenForm(null)));
                        __content3.AddAttribute(134, "ChildContent", (RenderFragment)(__content4 =>
                        {
                            __content4.OpenComponent<MudIcon>(135);
                            __content4.AddAttribute(136, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
                            __content4.AddAttribute(137, "Class", "me-1");
                            __content4.CloseComponent();
                            __content4.AddMarkupContent(138, "\n                ");
                            __content4.AddContent(139, (string)L["AddEpisode"]);
                        }
                        ));
                        __content3.CloseComponent();
                    }
                }
            ));
            // Column headers. Their order must match the cells in RowTemplate one for one, nine
            // columns in both.
            __content.AddAttribute(140, "HeaderContent", (RenderFragment)(__content3 =>
            {
                __content3.OpenComponent<MudTh>(141);
                __content3.AddAttribute(142, "ChildContent", (RenderFragment)(__content4 =>
                {
                    __content4.AddContent(143, (string)L["EpisodeName"]);
                }
                ));
                __content3.CloseComponent();
                __content3.AddMarkupContent(144, "\n        ");
                __content3.OpenComponent<MudTh>(145);
                __content3.AddAttribute(146, "ChildContent", (RenderFragment)(__content4 =>
                {
                    __content4.AddContent(147, (string)L["EpisodeType"]);
                }
                ));
                __content3.CloseComponent();
                __content3.AddMarkupContent(148, "\n        ");
                __content3.OpenComponent<MudTh>(149);
                __content3.AddAttribute(150, "ChildContent", (RenderFragment)(__content4 =>
                {
                    __content4.AddContent(151, (string)L["StartDate"]);
                }
                ));
                __content3.CloseComponent();
                __content3.AddMarkupContent(152, "\n        ");
                __content3.OpenComponent<MudTh>(153);
                __content3.AddAttribute(154, "ChildContent", (RenderFragment)(__content4 =>
                {
                    __content4.AddContent(155, (string)L["EndDate"]);
                }
                ));
                __content3.CloseComponent();
                __content3.AddMarkupContent(156, "\n        ");
                __content3.OpenComponent<MudTh>(157);
                __content3.AddAttribute(158, "ChildContent", (RenderFragment)(__content4 =>
                {
                    __content4.AddContent(159, (string)L["GlobalFee"]);
                }
                ));
                __content3.CloseComponent();
                __content3.AddMarkupContent(160, "\n        ");
                __content3.OpenComponent<MudTh>(161);
                __content3.AddAttribute(162, "ChildContent", (RenderFragment)(__content4 =>
                {
                    __content4.AddContent(163, (string)L["InvoiceCount"]);
                }
                ));
                __content3.CloseComponent();
                __content3.AddMarkupContent(164, "\n        ");
                __content3.OpenComponent<MudTh>(165);
                __content3.AddAttribute(166, "ChildContent", (RenderFragment)(__content4 =>
                {
                    __content4.AddContent(167, (string)L["TotalBilled"]);
                }
                ));
                __content3.CloseComponent();
                __content3.AddMarkupContent(168, "\n        ");
                __content3.OpenComponent<MudTh>(169);
                __content3.AddAttribute(170, "ChildContent", (RenderFragment)(__content4 =>
                {
                    __content4.AddContent(171, (string)L["Status"]);
                }
                ));
                __content3.CloseComponent();
                __content3.AddMarkupContent(172, "\n        ");
                __content3.OpenComponent<MudTh>(173);
                __content3.AddAttribute(174, "ChildContent", (RenderFragment)(__content4 =>
                {
                    __content4.AddContent(175, (string)L["Actions"]);
                }
                ));
                __content3.CloseComponent();
            }
            ));
            // Renders one row per CareEpisodeDto. Each cell's DataLabel repeats the header text
            // for layouts that show cells without the header row.
            __content.AddAttribute(176, "RowTemplate", (RenderFragment<CareEpisodeDto>)(context => __content3 =>
            {
                __content3.OpenComponent<MudTd>(177);
                __content3.AddAttribute(178, "DataLabel", (string)L["EpisodeName"]);
                __content3.AddAttribute(179, "ChildContent", (RenderFragment)(__content4 =>
                {
                    __content4.AddContent(180, context.Name);
                }
                ));
                __content3.CloseComponent();
                __content3.AddMarkupContent(181, "\n        ");
                __content3.OpenComponent<MudTd>(182);
                __content3.AddAttribute(183, "DataLabel", (string)L["EpisodeType"]);
                __content3.AddAttribute(184, "ChildContent", (RenderFragment)(__content4 =>
                {
                    // Type is stored as an int, so it is cast to CareEpisodeType and its member
                    // name is used as the localization key. For example, value 0 shows the
                    // localized text for the first declared member.
                    __content4.AddContent(185, (string)L[((CareEpisodeType)context.Type).ToString()]);
                }
                ));
                __content3.CloseComponent();
                __content3.AddMarkupContent(186, "\n        ");
                __content3.OpenComponent<MudTd>(187);
                __content3.AddAttribute(188, "DataLabel", (string)L["StartDate"]);
                __content3.AddAttribute(189, "ChildContent", (RenderFragment)(__content4 =>
                {
                    // Dates use the short date format "d" of the current culture.
                    __content4.AddContent(190, context.StartDate.ToString("d"));
                }
                ));
                __content3.CloseComponent();
                __content3.AddMarkupContent(191, "\n        ");
                __content3.OpenComponent<MudTd>(192);
                __content3.AddAttribute(193, "DataLabel", (string)L["EndDate"]);
                __content3.AddAttribute(194, "ChildContent", (RenderFragment)(__content4 =>
                {
                    // An episode without an end date shows a dash instead of an empty cell.
                    __content4.AddContent(195, context.EndDate?.ToString("d") ?? "—");
                }
                ));
                __content3.CloseComponent();
                __content3.AddMarkupContent(196, "\n        ");
                __content3.OpenComponent<MudTd>(197);
                __content3.AddAttribute(198, "DataLabel", (string)L["GlobalFee"]);
                __content3.AddAttribute(199, "ChildContent", (RenderFragment)(__content4 =>
                {
                    __content4.AddContent(200, Money.Format(context.GlobalFee));
                }
                ));
                __content3.CloseComponent();
                __content3.AddMarkupContent(201, "\n        ");
                __content3.OpenComponent<MudTd>(202);
                __content3.AddAttribute(203, "DataLabel", (string)L["InvoiceCount"]);
                __content3.AddAttribute(204, "ChildContent", (RenderFragment)(__content4 =>
                {
                    __content4.AddContent(205, context.InvoiceCount);
                }
                ));
                __content3.CloseComponent();
                __content3.AddMarkupContent(206, "\n        ");
                __content3.OpenComponent<MudTd>(207);
                __content3.AddAttribute(208, "DataLabel", (string)L["TotalBilled"]);
                __content3.AddAttribute(209, "ChildContent", (RenderFragment)(__content4 =>
                {
                    __content4.AddContent(210, Money.Format(context.TotalBilled));
                }
                ));
                __content3.CloseComponent();
                __content3.AddMarkupContent(211, "\n        ");
                __content3.OpenComponent<MudTd>(212);
                __content3.AddAttribute(213, "DataLabel", (string)L["Status"]);
                __content3.AddAttribute(214, "ChildContent", (RenderFragment)(__content4 =>
                {
                    __content4.OpenComponent<StatusPill>(215);
                    // The tone comes from GetStatusTone on the raw int status. The label comes
                    // from the CareEpisodeStatus member name of the same value, so both are driven
                    // by one number.
                    __content4.AddAttribute(216, "Tone", GetStatusTone(context.Status));
                    __content4.AddAttribute(217, "Label", (string)L[((CareEpisodeStatus)context.Status).ToString()]);
                    __content4.CloseComponent();
                }
                ));
                __content3.CloseComponent();
                __content3.AddMarkupContent(218, "\n        ");
                __content3.OpenComponent<MudTd>(219);
                __content3.AddAttribute(220, "DataLabel", (string)L["Actions"]);
                __content3.AddAttribute(221, "ChildContent", (RenderFragment)(__content4 =>
                {
                    // Edit, complete and cancel are offered only for rows whose status is 0. Rows
                    // with any other status show an empty actions cell.
                    if (context.Status == 0)
                    {
                        __content4.OpenComponent<MudIconButton>(222);
                        __content4.AddAttribute(223, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
                        __content4.AddAttribute(224, "Size", global::MudBlazor.Size.Small);
                        // Opens the form in edit mode with this row's values copied into a new
                        // working copy.
                        __content4.AddAttribute(225, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenForm(context)));
                        __content4.AddAttribute(226, "title", (string)L["Edit"]);
                        __content4.AddAttribute(227, "aria-label", (string)L["Edit"]);
                        __content4.CloseComponent();
                        __content4.AddMarkupContent(228, "\n                ");
                        __content4.OpenComponent<MudIconButton>(229);
                        __content4.AddAttribute(230, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>");
                        __content4.AddAttribute(231, "Size", global::MudBlazor.Size.Small);
                        __content4.AddAttribute(232, "Color", global::MudBlazor.Color.Success);
                        // Completes the episode immediately by id, with no confirmation step,
                        // unlike cancel.
                        __content4.AddAttribute(233, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CompleteEpisode(context.Id)));
                        __content4.AddAttribute(234, "title", (string)L["CompleteEpisode"]);
                        __content4.AddAttribute(235, "aria-label", (string)L["CompleteEpisode"]);
                        __content4.CloseComponent();
                        __content4.AddMarkupContent(236, "\n                ");
                        __content4.OpenComponent<MudIconButton>(237);
                        __content4.AddAttribute(238, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.47 2 2 6.47 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z\"/>");
                        __content4.AddAttribute(239, "Size", global::MudBlazor.Size.Small);
                        __content4.AddAttribute(240, "Color", global::MudBlazor.Color.Error);
                        // Passes the whole row so CancelEpisode can show the episode name in its
                        // confirmation.
                        __content4.AddAttribute(241, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CancelEpisode(context)));
                        __content4.AddAttribute(242, "title", (string)L["CancelEpisode"]);
                        __content4.AddAttribute(243, "aria-label", (string)L["CancelEpisode"]);
                        __content4.CloseComponent();
                    }
                }
                ));
                __content3.CloseComponent();
            }
            ));
                __content.CloseComponent();
            })
            );
            __builder.CloseComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Feeds the autocomplete. Empty or whitespace text returns no matches without calling the
        /// service. A failed result or a null Response also yields an empty sequence, so the picker
        /// never receives null.
        /// </summary>
        private async Task<IEnumerable<PatientDto>> SearchPatients(string? value, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return Enumerable.Empty<PatientDto>();
            }

            var res = await PatientService.SearchPatientsAsync(value, ct);
            return res.Valid ? (res.Response ?? Enumerable.Empty<PatientDto>()) : Enumerable.Empty<PatientDto>();
        }

        /// <summary>
        /// Handles any change of the picker value, including a reset to null. It hides the form
        /// first, so a form whose PatientId belongs to the previous patient cannot be saved after
        /// the switch. It then loads the new patient's episodes, or empties the list when no
        /// patient remains.
        /// </summary>
        private async Task OnPatientSelected(PatientDto patient)
        {
            _selectedPatient = patient;
            _showForm = false;
            if (patient != null)
            {
                await LoadEpisodes();
            }
            else
            {
                _episodes.Clear();
            }
        }

        /// <summary>
        /// Reloads the active episodes of _selectedPatient and replaces _episodes with a new list
        /// only when the result is valid. With no patient selected it returns before touching
        /// _loading. Every successful create, update, complete or cancel calls it to refresh the
        /// table.
        /// </summary>
        private async Task LoadEpisodes()
        {
            if (_selectedPatient == null) return;

            _loading = true;
            var res = await CareEpisodeService.GetActiveEpisodesByPatientAsync(_selectedPatient.Id);
            if (res.Valid)
            {
                _episodes = res.Response.ToList();
            }
            _loading = false;
        }

        /// <summary>
        /// Prepares the form for either mode. For an existing episode it copies the row into a new
        /// DTO and the date fields, so the table row stays unchanged while the user edits. For null
        /// it starts a blank DTO tied to the selected patient, with today as the start date and no
        /// end date.
        /// </summary>
        private void OpenForm(CareEpisodeDto? episode)
        {
            if (episode != null)
            {
                _editingId = episode.Id;
                _form = new CareEpisodeCreateUpdateDto
                {
                    Id = episode.Id,
                    PatientId = episode.PatientId,
                    Name = episode.Name,
                    Type = episode.Type,
                    GlobalFee = episode.GlobalFee,
                    Notes = episode.Notes
                };
                _startDate = episode.StartDate;
                _endDate = episode.EndDate;
            }
            else
            {
                _editingId = null;
                _form = new CareEpisodeCreateUpdateDto { PatientId = _selectedPatient!.Id };
                _startDate = DateTime.Today;
                _endDate = null;
            }

            _showForm = true;
        }

        /// <summary>
        /// Hides the form and returns to create mode with an empty DTO. The date fields keep their
        /// values, but OpenForm sets both again before the form is shown.
        /// </summary>
        private void CloseForm()
        {
            _showForm = false;
            _editingId = null;
            _form = new CareEpisodeCreateUpdateDto();
        }

        /// <summary>
        /// Copies the date pickers into the form, then calls update when _editingId is set and
        /// create otherwise. On success it shows a message, closes the form and reloads. On failure
        /// it shows the service's error and leaves the form open.
        /// </summary>
        private async Task SaveEpisode()
        {
            // A cleared start date is saved as today. For example, when the picker is emptied
            // while editing, the episode's start becomes the current date.
            _form.StartDate = _startDate ?? DateTime.Today;
            _form.EndDate = _endDate;

            OperationResult<CareEpisodeDto> res;

            if (_editingId != null)
            {
                // Writes the editing id back onto the form so the update always targets the
                // episode that was opened, whatever Id the form copy holds.
                _form.Id = _editingId.Value;
                res = await CareEpisodeService.UpdateEpisodeAsync(_form);
            }
            else
            {
                res = await CareEpisodeService.CreateEpisodeAsync(_form);
            }

            if (res.Valid)
            {
                // The message is chosen before CloseForm runs, because CloseForm resets _editingId
                // to null. Reversed, an update would report that an episode was created.
                Snackbar.Add((string)L[_editingId != null ? "EpisodeUpdated" : "EpisodeCreated"], Severity.Success);
                CloseForm();
                await LoadEpisodes();
            }
            else
            {
                Snackbar.Add(res.GetErrorMessage(), Severity.Error);
            }
        }

        /// <summary>
        /// Completes the episode through the service and reloads on success. Because the list holds
        /// active episodes only, the completed row may no longer appear after the reload.
        /// </summary>
        private async Task CompleteEpisode(Guid id)
        {
            var res = await CareEpisodeService.CompleteEpisodeAsync(id);
            if (res.Valid)
            {
                Snackbar.Add((string)L["EpisodeCompleted"], Severity.Success);
                await LoadEpisodes();
            }
            else
            {
                Snackbar.Add(res.GetErrorMessage(), Severity.Error);
            }
        }

        /// <summary>
        /// Asks for confirmation with the episode name first. If the user declines, nothing is sent
        /// to the service and the list stays as it is.
        /// </summary>
        private async Task CancelEpisode(CareEpisodeDto episode)
        {
            if (!await DialogConfirmations.ConfirmCancelAsync(DialogService, L, episode.Name))
            {
                return;
            }

            var res = await CareEpisodeService.CancelEpisodeAsync(episode.Id);
            if (res.Valid)
            {
                Snackbar.Add((string)L["EpisodeCancelled"], Severity.Success);
                await LoadEpisodes();
            }
            else
            {
                Snackbar.Add(res.GetErrorMessage(), Severity.Error);
            }
        }

        /// <summary>
        /// Maps the raw status number to a pill tone: 0 gives Success, 1 gives Info and 2 gives
        /// Danger. Any other value, including one added later to the enum, falls back to Neutral
        /// instead of throwing.
        /// </summary>
        private static StatusTone GetStatusTone(int status) => status switch
        {
            0 => StatusTone.Success,
            1 => StatusTone.Info,
            2 => StatusTone.Danger,
            _ => StatusTone.Neutral
        };

        #endregion
    }
}
