/*
 * Runs the e-prescribing page: the user picks a patient in an autocomplete, works with that
 * patient's prescriptions in a table and a dialog, and keeps a list of pharmacies on a second tab.
 * BuildRenderTree lays out the tabs, tables, pharmacy form and prescription dialog from the
 * private fields, and each button leads to one of the handler methods below. OnInitializedAsync
 * loads the pharmacies once; choosing a patient stores it and calls RefreshPrescriptions, which
 * each successful save, send, cancel and delete of a prescription calls again. The dialog edits a
 * separate copy held in _editingRx, and SavePrescription chooses create or update from that copy's
 * Id. Service results report success through Valid, and a failed user action shows the result's
 * error message in a snackbar.
 */
#pragma warning disable 219, 649
#pragma warning disable 414
#pragma warning restore 219, 649
#pragma warning restore 414
namespace ValmeRex.Shared.UI.Pages.Medications
{
    #line default
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.JSInterop;
    using MudBlazor;
    using MudBlazor.Utilities;
    using ValmeRex.Data.Models;
    using ValmeRex.Shared.UI.Components.Patient;
    using ValmeRex.Shared.UI.Components.Primitives;
    using ValmeRex.Shared.UI.Services;
    using ValmeRex.Services;
    using ValmeRex.Services.DTOs;
    using ValmeRex.Services.Interfaces;
    using ValmeRex.Shared.UI;

    #line default

    /// <summary>
    /// The page is reachable at this route only for an authenticated user.
    /// </summary>
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/e-prescribing")]
    [global::Microsoft.AspNetCore.Authorization.AuthorizeAttribute]
    [global::Microsoft.AspNetCore.Authorization.AuthorizeAttribute]
    public class EPrescribing : ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Describes the whole page as a tree of nested components, each level given its own
        /// builder inside a RenderFragment lambda. The method runs again on every render and reads
        /// the fields as they are at that moment, so changing a field such as _showRxDialog or
        /// _selectedPatient takes effect only through the next render, which Blazor starts after an
        /// event handler on this component finishes. The first argument of each call is a sequence
        /// number the renderer's diff uses to match frames between renders, so each call site keeps
        /// a fixed number.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Everything on the page, the prescription dialog included, is passed to ModuleGuard
            // as its child content, so whatever ModuleGuard does with its children applies to the
            // whole page.
            __builder.OpenComponent<global::ValmeRex.Shared.UI.Components.Layout.ModuleGuard>(0);
            // The module name is handed to ModuleGuard as a literal string; it has to match
            // whatever name ModuleGuard checks against, because nothing on this page maps it.
            __builder.AddComponentParameter(1, "Module", (object)(
#nullable restore
#line (12,17)-(12,34) 31 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
"EPrescribing"

#line default
#line hidden
#nullable disable
            ));
            // Only this one child-content fragment goes to ModuleGuard; the header, the card with
            // both tabs and the dialog all sit inside it, in that order.
            __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                // The page title comes from the localizer like every visible text on this page, so
                // the key must exist in the AppStrings resources or the raw key is shown.
                __builder2.OpenComponent<global::ValmeRex.Shared.UI.Components.Primitives.PageHeader>(3);
                __builder2.AddComponentParameter(4, "Title", (object)(
#nullable restore
#line (14,36)-(14,64) 31 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
(string)L["EPrescribing"]

#line default
#line hidden
#nullable disable
                ));
                __builder2.CloseComponent();
                // Static whitespace between the header and the card is emitted as markup; it
                // carries its own sequence number like any other frame.
                __builder2.AddMarkupContent(5, "\r\n\r\n");
                // The card holds the tab set. The prescription dialog is declared outside the
                // card, so it is not tied to which tab is active.
                __builder2.OpenComponent<global::MudBlazor.MudCard>(6);
                __builder2.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<global::MudBlazor.MudCardContent>(8);
                    __builder3.AddAttribute(9, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        // Two tab panels follow, prescriptions first and pharmacies second. Both
                        // panels share the same component fields, so work on one tab can change
                        // what the other shows, for example the shared loading flag.
                        __builder4.OpenComponent<global::MudBlazor.MudTabs>(10);
                        __builder4.AddAttribute(11, "Elevation", 2);
                        __builder4.AddAttribute(12, "Rounded", true);
                        __builder4.AddAttribute(13, "ApplyEffectsToContainer", true);
                        __builder4.AddAttribute(14, "TabPanelsClass", "pa-4");
                        // The tab panels are declared in this fragment; their order here is the
                        // order in which the tabs appear.
                        __builder4.AddAttribute(15, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            // First tab, listing prescriptions of the selected patient only; with
                            // no patient picked its table stays empty.
                            __builder5.OpenComponent<global::MudBlazor.MudTabPanel>(16);
                            __builder5.AddAttribute(17, "Text", (object)(
#nullable restore
#line (44,41)-(44,67) 31 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
(string)L["Prescriptions"]

#line default
#line hidden
#nullable disable
                            ));
                            __builder5.AddAttribute(18, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M14 2H6c-1.1 0-1.99.9-1.99 2L4 20c0 1.1.89 2 1.99 2H18c1.1 0 2-.9 2-2V8l-6-6zm2 16H8v-2h8v2zm0-4H8v-2h8v2zm-3-5V3.5L18.5 9H13z\"/>");
                            // The panel body is the prescriptions table, with the patient picker
                            // in its filter slot and the Add button in its toolbar.
                            __builder5.AddAttribute(19, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                // DataTable is typed to EPrescriptionDto, so the RowTemplate below
                                // receives each prescription as its context object.
                                __builder6.OpenComponent<global::ValmeRex.Shared.UI.Components.Primitives.DataTable<ValmeRex.Services.DTOs.EPrescriptionDto>>(20);
                                // The table reads the _prescriptions field on each render.
                                // RefreshPrescriptions replaces the list object rather than
                                // clearing it, so the table receives a new reference after every
                                // reload.
                                __builder6.AddAttribute(21, "Items", (
#nullable restore
#line 48 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                               _prescriptions

#line default
#line hidden
#nullable disable
                                ));
                                // The shared _isLoading flag is also bound to the pharmacy table
                                // further down, so a prescription reload marks both tables as
                                // loading.
                                __builder6.AddAttribute(22, "Loading", 
#nullable restore
#line 49 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                               _isLoading

#line default
#line hidden
#nullable disable
                                );
                                // The table's own search box is turned off; rows are narrowed only
                                // by choosing a patient in the Filters slot.
                                __builder6.AddAttribute(23, "ShowSearch", false);
                                // The count shown by the table is labelled with the same localized
                                // word as the tab title.
                                __builder6.AddAttribute(24, "CountLabel", (object)(
#nullable restore
#line 51 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                   (string)L["Prescriptions"]

#line default
#line hidden
#nullable disable
                                ));
                                // Tells apart "no patient picked yet" from "this patient has no
                                // prescriptions", since both leave the table empty.
                                __builder6.AddAttribute(25, "EmptyTitle", (object)(
#nullable restore
#line 52 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                     (string)(_selectedPatient == null ? L["SelectPatient"] : L["NoDataAvailable"])

#line default
#line hidden
#nullable disable
                                ));
                                __builder6.AddAttribute(26, "EmptyIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M8 16h8v2H8zm0-4h8v2H8zm6-10H6c-1.1 0-2 .9-2 2v16c0 1.1.89 2 1.99 2H18c1.1 0 2-.9 2-2V8l-6-6zm4 18H6V4h7v5h5v11z\"/>");
                                // The Filters fragment puts the patient autocomplete inside the
                                // table's toolbar area, next to the Add button from
                                // ToolbarActions.
                                __builder6.AddAttribute(27, "Filters", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                    // The autocomplete is typed to PatientDto, so Value,
                                    // SearchFunc, ToStringFunc and ValueChanged all work with
                                    // whole patient objects rather than ids.
                                    __builder7.OpenComponent<global::MudBlazor.MudAutocomplete<ValmeRex.Services.DTOs.PatientDto>>(28);
                                    __builder7.AddAttribute(29, "Variant", global::MudBlazor.Variant.Outlined);
                                    __builder7.AddAttribute(30, "Label", (object)(
#nullable restore
#line 56 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                           (string)L["SearchPatients"]

#line default
#line hidden
#nullable disable
                                    ));
                                    // Value is bound one way from _selectedPatient. There is no
                                    // automatic write back, so the field changes only because the
                                    // ValueChanged handler sets it.
                                    __builder7.AddAttribute(31, "Value", 
#nullable restore
#line 57 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                    _selectedPatient

#line default
#line hidden
#nullable disable
                                    );
                                    // The search function receives the typed text and a
                                    // cancellation token from the autocomplete, and must return
                                    // the candidate patients. SearchPatients answers blank text
                                    // with no results, so the list stays empty until something is
                                    // typed.
                                    __builder7.AddAttribute(32, "SearchFunc", (Func<System.String, System.Threading.CancellationToken, System.Threading.Tasks.Task<IEnumerable<ValmeRex.Services.DTOs.PatientDto>>>)(SearchPatients));
                                    // A null patient shows as empty text instead of throwing.
                                    __builder7.AddAttribute(33, "ToStringFunc", (Func<ValmeRex.Services.DTOs.PatientDto, string>)((p) => p?.Name ?? ""));
                                    // Selecting a patient or clearing the box both go through
                                    // OnPatientSelected, which reloads the table for the new
                                    // value.
                                    __builder7.AddAttribute(34, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ValmeRex.Services.DTOs.PatientDto>(this, 
#nullable restore
#line 59 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                         OnPatientSelected

#line default
#line hidden
#nullable disable
                                    ));
                                    // Dense margin keeps the autocomplete at the height of the
                                    // other toolbar controls.
                                    __builder7.AddAttribute(35, "Margin", global::MudBlazor.Margin.Dense);
                                    // An inline minimum width keeps the patient box readable when
                                    // the toolbar is narrow.
                                    __builder7.AddAttribute(36, "Style", "min-width:260px;");
                                    // Closing the autocomplete ends the Filters fragment; nothing
                                    // else is placed in that slot.
                                    __builder7.CloseComponent();
                                }
                                ));
                                // ToolbarActions holds a single Add button for a new prescription.
                                __builder6.AddAttribute(37, "ToolbarActions", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                    // The Add button for prescriptions uses the filled primary
                                    // style, as does the Add button on the pharmacy tab.
                                    __builder7.OpenComponent<global::MudBlazor.MudButton>(38);
                                    __builder7.AddAttribute(39, "Variant", global::MudBlazor.Variant.Filled);
                                    __builder7.AddAttribute(40, "Color", global::MudBlazor.Color.Primary);
                                    __builder7.AddAttribute(41, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
                                    // Adding needs a patient, because the new prescription takes
                                    // its PatientId from the selection.
                                    __builder7.AddAttribute(42, "Disabled", 
#nullable restore
#line (67,67)-(67,101) 31 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
_selectedPatient == null

#line default
#line hidden
#nullable disable
                                    );
                                    // A click calls NewPrescription, which repeats the patient
                                    // check itself, since a disabled button is only a display
                                    // state.
                                    __builder7.AddAttribute(43, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 67 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                                                  NewPrescription

#line default
#line hidden
#nullable disable
                                    ));
                                    // The aria-label gives screen readers the localized word for
                                    // Add, matching the visible button text; it is passed through
                                    // a type check as a string.
                                    __builder7.AddAttribute(44, "aria-label", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((global::System.String)(
#nullable restore
#line 68 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                         L["Add"]

#line default
#line hidden
#nullable disable
                                    )));
                                    // The button text is the same localized "Add" as the
                                    // aria-label.
                                    __builder7.AddAttribute(45, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.AddContent(46, 
#nullable restore
#line 69 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                          L["Add"]

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                }
                                ));
                                // Eight header cells are declared here. Their order has to match
                                // the eight MudTd cells in RowTemplate, or headers and values no
                                // longer line up.
                                __builder6.AddAttribute(47, "HeaderContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                    // First header column: the prescription number.
                                    __builder7.OpenComponent<global::MudBlazor.MudTh>(48);
                                    __builder7.AddAttribute(49, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.AddContent(50, 
#nullable restore
#line 73 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                          L["Number"]

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(51, "\r\n                        ");
                                    // Second column: the medication, which shows either the item
                                    // count or a single name.
                                    __builder7.OpenComponent<global::MudBlazor.MudTh>(52);
                                    __builder7.AddAttribute(53, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.AddContent(54, 
#nullable restore
#line 74 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                          L["Medication"]

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(55, "\r\n                        ");
                                    // Third column: dosage.
                                    __builder7.OpenComponent<global::MudBlazor.MudTh>(56);
                                    __builder7.AddAttribute(57, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.AddContent(58, 
#nullable restore
#line 75 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                          L["Dosage"]

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(59, "\r\n                        ");
                                    // Fourth column: frequency.
                                    __builder7.OpenComponent<global::MudBlazor.MudTh>(60);
                                    __builder7.AddAttribute(61, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.AddContent(62, 
#nullable restore
#line 76 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                          L["Frequency"]

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(63, "\r\n                        ");
                                    // Fifth column: status, rendered in the rows as a colored
                                    // pill.
                                    __builder7.OpenComponent<global::MudBlazor.MudTh>(64);
                                    __builder7.AddAttribute(65, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.AddContent(66, 
#nullable restore
#line 77 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                          L["Status"]

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(67, "\r\n                        ");
                                    // Sixth column: pharmacy name as saved on the prescription.
                                    __builder7.OpenComponent<global::MudBlazor.MudTh>(68);
                                    __builder7.AddAttribute(69, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.AddContent(70, 
#nullable restore
#line 78 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                          L["Pharmacy"]

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(71, "\r\n                        ");
                                    // Seventh column: prescribed date.
                                    __builder7.OpenComponent<global::MudBlazor.MudTh>(72);
                                    __builder7.AddAttribute(73, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.AddContent(74, 
#nullable restore
#line 79 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                          L["Date"]

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(75, "\r\n                        ");
                                    // Last column holds the row action buttons.
                                    __builder7.OpenComponent<global::MudBlazor.MudTh>(76);
                                    __builder7.AddAttribute(77, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.AddContent(78, 
#nullable restore
#line 80 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                          L["Actions"]

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                }
                                ));
                                // RowTemplate is called once per item in _prescriptions, with that
                                // item as context. Each MudTd also gets a DataLabel, which
                                // MudBlazor shows beside the value when the table switches to its
                                // stacked small-screen layout.
                                __builder6.AddAttribute(79, "RowTemplate", (Microsoft.AspNetCore.Components.RenderFragment<ValmeRex.Services.DTOs.EPrescriptionDto>)((context) => (__builder7) => {
                                    __builder7.OpenComponent<global::MudBlazor.MudTd>(80);
                                    __builder7.AddAttribute(81, "DataLabel", (object)((string)
#nullable restore
#line 84 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                        L["Number"]

#line default
#line hidden
#nullable disable
                                    ));
                                    __builder7.AddAttribute(82, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        // Shows the number exactly as stored on the row; this page
                                        // never builds or changes it.
                                        __builder8.AddContent(83, 
#nullable restore
#line (84,92)-(84,120) 31 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
context.PrescriptionNumber

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(84, "\r\n                        ");
                                    __builder7.OpenComponent<global::MudBlazor.MudTd>(85);
                                    // The medication cell's label matches the Medication header so
                                    // the stacked layout reads the same as the wide one.
                                    __builder7.AddAttribute(86, "DataLabel", (object)((string)
#nullable restore
#line 85 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                        L["Medication"]

#line default
#line hidden
#nullable disable
                                    ));
                                    __builder7.AddAttribute(87, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        // With item lines, the cell shows their count plus the
                                        // localized word for items, such as "3 Items" for three
                                        // lines. With none, it shows the single medication name.
                                        __builder8.AddContent(88, 
#nullable restore
#line 86 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                           context.Items.Count > 0 ? $"{context.Items.Count} {L["Items"]}" : context.MedicationName

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(89, "\r\n                        ");
                                    __builder7.OpenComponent<global::MudBlazor.MudTd>(90);
                                    __builder7.AddAttribute(91, "DataLabel", (object)((string)
#nullable restore
#line 87 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                        L["Dosage"]

#line default
#line hidden
#nullable disable
                                    ));
                                    __builder7.AddAttribute(92, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        // Shows the row's Dosage text as loaded; it is not
                                        // formatted or localized here.
                                        __builder8.AddContent(93, 
#nullable restore
#line (87,90)-(87,109) 31 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
context.Dosage

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(94, "\r\n                        ");
                                    __builder7.OpenComponent<global::MudBlazor.MudTd>(95);
                                    __builder7.AddAttribute(96, "DataLabel", (object)((string)
#nullable restore
#line 88 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                        L["Frequency"]

#line default
#line hidden
#nullable disable
                                    ));
                                    __builder7.AddAttribute(97, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        // Shows the Frequency text as loaded, without localizing
                                        // it.
                                        __builder8.AddContent(98, 
#nullable restore
#line (88,93)-(88,115) 31 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
context.Frequency

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(99, "\r\n                        ");
                                    __builder7.OpenComponent<global::MudBlazor.MudTd>(100);
                                    __builder7.AddAttribute(101, "DataLabel", (object)((string)
#nullable restore
#line 89 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                        L["Status"]

#line default
#line hidden
#nullable disable
                                    ));
                                    // The status cell renders a StatusPill rather than plain text,
                                    // so the status gets both a tone and a localized label.
                                    __builder7.AddAttribute(102, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        // The tone is worked out from the raw status string. For
                                        // example, a row with Status "Sent" gets StatusTone.Info,
                                        // and an unknown value such as "OnHold" gets
                                        // StatusTone.Neutral.
                                        __builder8.OpenComponent<global::ValmeRex.Shared.UI.Components.Primitives.StatusPill>(103);
                                        __builder8.AddAttribute(104, "Tone", (object)(
#nullable restore
#line 91 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                    GetPrescriptionStatusTone(context.Status)

#line default
#line hidden
#nullable disable
                                        ));
                                        // The status string is used directly as a localization
                                        // key.
                                        __builder8.AddAttribute(105, "Label", (object)(
#nullable restore
#line 91 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                           (string)L[context.Status]

#line default
#line hidden
#nullable disable
                                        ));
                                        __builder8.CloseComponent();
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(106, "\r\n                        ");
                                    __builder7.OpenComponent<global::MudBlazor.MudTd>(107);
                                    __builder7.AddAttribute(108, "DataLabel", (object)((string)
#nullable restore
#line 92 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                        L["Pharmacy"]

#line default
#line hidden
#nullable disable
                                    ));
                                    __builder7.AddAttribute(109, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        // Shows PharmacyName as stored with the prescription, not
                                        // looked up in _pharmacies, so a renamed or deleted
                                        // pharmacy still shows its old name until the row is
                                        // reloaded from the service.
                                        __builder8.AddContent(110, 
#nullable restore
#line (92,97)-(92,119) 31 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
context.PharmacyName

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(111, "\r\n                        ");
                                    __builder7.OpenComponent<global::MudBlazor.MudTd>(112);
                                    __builder7.AddAttribute(113, "DataLabel", (object)((string)
#nullable restore
#line 93 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                        L["Date"]

#line default
#line hidden
#nullable disable
                                    ));
                                    __builder7.AddAttribute(114, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        // The date is formatted in the current culture's short
                                        // date pattern.
                                        __builder8.AddContent(115, 
#nullable restore
#line (93,92)-(93,127) 31 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
context.PrescribedDate.ToShortDateString()

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(116, "\r\n                        ");
                                    __builder7.OpenComponent<global::MudBlazor.MudTd>(117);
                                    __builder7.AddAttribute(118, "DataLabel", (object)((string)
#nullable restore
#line 94 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                        L["Actions"]

#line default
#line hidden
#nullable disable
                                    ));
                                    // All five action buttons are rendered on every row; nothing
                                    // here checks the row's status before showing or enabling
                                    // them.
                                    __builder7.AddAttribute(119, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        // Edit copies the row into _editingRx and opens the
                                        // prescription dialog.
                                        __builder8.OpenComponent<global::MudBlazor.MudIconButton>(120);
                                        __builder8.AddAttribute(121, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
                                        __builder8.AddAttribute(122, "Size", global::MudBlazor.Size.Small);
                                        __builder8.AddAttribute(123, "aria-label", (global::System.String)(
#nullable restore
#line 96 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                         L["Edit"]

#line default
#line hidden
#nullable disable
                                        ));
                                        // Edit gets the whole row to copy from. Print, Cancel and
                                        // Delete need only the id.
                                        __builder8.AddAttribute(124, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Action)(() => EditPrescription(context))));
                                        __builder8.CloseComponent();
                                        __builder8.AddMarkupContent(125, "\r\n                            ");
                                        // Print navigates away to the print route for this
                                        // prescription's id.
                                        __builder8.OpenComponent<global::MudBlazor.MudIconButton>(126);
                                        __builder8.AddAttribute(127, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 8H5c-1.66 0-3 1.34-3 3v6h4v4h12v-4h4v-6c0-1.66-1.34-3-3-3zm-3 11H8v-5h8v5zm3-7c-.55 0-1-.45-1-1s.45-1 1-1 1 .45 1 1-.45 1-1 1zm-1-9H6v4h12V3z\"/>");
                                        __builder8.AddAttribute(128, "Color", global::MudBlazor.Color.Primary);
                                        __builder8.AddAttribute(129, "Size", global::MudBlazor.Size.Small);
                                        __builder8.AddAttribute(130, "aria-label", (global::System.String)(
#nullable restore
#line 97 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                                                                  L["Print"]

#line default
#line hidden
#nullable disable
                                        ));
                                        // Only the id is passed, because the print route takes
                                        // nothing else.
                                        __builder8.AddAttribute(131, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Action)(() => PrintPrescription(context.Id))));
                                        __builder8.CloseComponent();
                                        __builder8.AddMarkupContent(132, "\r\n                            ");
                                        // Send forwards the prescription to its saved pharmacy
                                        // through the service.
                                        __builder8.OpenComponent<global::MudBlazor.MudIconButton>(133);
                                        __builder8.AddAttribute(134, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M2.01 21L23 12 2.01 3 2 10l15 2-15 2z\"/>");
                                        __builder8.AddAttribute(135, "Color", global::MudBlazor.Color.Info);
                                        __builder8.AddAttribute(136, "Size", global::MudBlazor.Size.Small);
                                        __builder8.AddAttribute(137, "aria-label", (global::System.String)(
#nullable restore
#line 98 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                                                         L["Send"]

#line default
#line hidden
#nullable disable
                                        ));
                                        // Send gets the row because it needs the saved pharmacy id
                                        // as well.
                                        __builder8.AddAttribute(138, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SendPrescription(context)));
                                        __builder8.CloseComponent();
                                        __builder8.AddMarkupContent(139, "\r\n                            ");
                                        // Cancel asks for confirmation and then asks the service
                                        // to cancel the prescription.
                                        __builder8.OpenComponent<global::MudBlazor.MudIconButton>(140);
                                        __builder8.AddAttribute(141, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.47 2 2 6.47 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z\"/>");
                                        __builder8.AddAttribute(142, "Color", global::MudBlazor.Color.Warning);
                                        __builder8.AddAttribute(143, "Size", global::MudBlazor.Size.Small);
                                        __builder8.AddAttribute(144, "aria-label", (global::System.String)(
#nullable restore
#line 99 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                                                          L["Cancel"]

#line default
#line hidden
#nullable disable
                                        ));
                                        // The lambda captures this row's context, so each button
                                        // acts on its own prescription's id.
                                        __builder8.AddAttribute(145, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => CancelPrescription(context.Id)));
                                        __builder8.CloseComponent();
                                        __builder8.AddMarkupContent(146, "\r\n                            ");
                                        // Delete asks for confirmation and then removes the
                                        // prescription through the service.
                                        __builder8.OpenComponent<global::MudBlazor.MudIconButton>(147);
                                        __builder8.AddAttribute(148, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
                                        __builder8.AddAttribute(149, "Color", global::MudBlazor.Color.Error);
                                        __builder8.AddAttribute(150, "Size", global::MudBlazor.Size.Small);
                                        __builder8.AddAttribute(151, "aria-label", (global::System.String)(
#nullable restore
#line 100 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                                                        L["Delete"]

#line default
#line hidden
#nullable disable
                                        ));
                                        // As with Cancel, only the id is passed;
                                        // DeletePrescription looks the row up again just for the
                                        // confirmation text.
                                        __builder8.AddAttribute(152, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DeletePrescription(context.Id)));
                                        __builder8.CloseComponent();
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                }
                                ));
                                __builder6.CloseComponent();
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(153, "\r\n            ");
                            // Second tab: the pharmacy list, an inline form for adding one, and
                            // delete buttons per row.
                            __builder5.OpenComponent<global::MudBlazor.MudTabPanel>(154);
                            __builder5.AddAttribute(155, "Text", (object)(
#nullable restore
#line 105 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                (string)L["Pharmacies"]

#line default
#line hidden
#nullable disable
                            ));
                            __builder5.AddAttribute(156, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M21 5h-2.64l1.14-3.14L17.15 1l-1.46 4H3v2l2 6-2 6v2h18v-2l-2-6 2-6V5zm-5 9h-3v3h-2v-3H8v-2h3V9h2v3h3v2z\"/>");
                            // The panel content is the optional add form followed by the pharmacy
                            // table, which is always rendered.
                            __builder5.AddAttribute(157, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                // Both conditions are needed: the flag alone would let the form
                                // bind to a null object.
                                if (_showPharmacyForm && _newPharmacy != null)
                                {
                                    // RevealOnChange is rendered only while the form is shown,
                                    // placed just before the form paper.
                                    __builder6.OpenComponent<global::ValmeRex.Shared.UI.Components.Primitives.RevealOnChange>(158);
                                    __builder6.AddAttribute(159, "WhenShown", true);
                                    __builder6.CloseComponent();
                                    __builder6.AddMarkupContent(160, "\r\n                    ");
                                    // The form sits in an elevated paper above the table, so the
                                    // list stays visible while a pharmacy is being added.
                                    __builder6.OpenComponent<global::MudBlazor.MudPaper>(161);
                                    __builder6.AddAttribute(162, "Class", "pa-4 mb-4");
                                    __builder6.AddAttribute(163, "Elevation", 2);
                                    __builder6.AddAttribute(164, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                        // A four-column grid: name, phone, email and the
                                        // electronic flag. On extra-small screens each item takes
                                        // the full 12 columns; from the small breakpoint up the
                                        // widths are 4, 3, 3 and 2, which add up to 12 and fit one
                                        // row.
                                        __builder7.OpenComponent<global::MudBlazor.MudGrid>(165);
                                        __builder7.AddAttribute(166, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                            __builder8.OpenComponent<global::MudBlazor.MudItem>(167);
                                            __builder8.AddAttribute(168, "xs", 12);
                                            __builder8.AddAttribute(169, "sm", 4);
                                            __builder8.AddAttribute(170, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder9) => {
                                                // AutoFocus puts the cursor in the name field when
                                                // the form appears, which is each time Add shows it.
                                                __builder9.OpenComponent<global::MudBlazor.MudTextField<System.String>>(171);
                                                __builder9.AddAttribute(172, "AutoFocus", true);
                                                __builder9.AddAttribute(173, "Variant", global::MudBlazor.Variant.Outlined);
                                                __builder9.AddAttribute(174, "Label", (object)(
#nullable restore
#line 109 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                               (string)L["Name"]

#line default
#line hidden
#nullable disable
                                                ));
                                                // No form component wraps these fields, so Required
                                                // and RequiredError only mark and message the field;
                                                // SavePharmacy does its own blank check and does not
                                                // rely on this flag.
                                                __builder9.AddAttribute(175, "Required", true);
                                                __builder9.AddAttribute(176, "RequiredError", (object)(
#nullable restore
#line 109 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                                       (string)L["Required"]

#line default
#line hidden
#nullable disable
                                                ));
                                                // Reads _newPharmacy.Name directly; the enclosing if
                                                // guarantees _newPharmacy is not null while this
                                                // field is rendered.
                                                __builder9.AddAttribute(177, "Value", 
#nullable restore
#line 109 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                                                                            _newPharmacy.Name

#line default
#line hidden
#nullable disable
                                                );
                                                // The setter lambda reads the _newPharmacy field
                                                // when it runs, so it writes into whichever object
                                                // is current, which after each Add is the fresh one.
                                                __builder9.AddAttribute(178, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _newPharmacy.Name = __value, _newPharmacy.Name)));
                                                __builder9.CloseComponent();
                                            }
                                            ));
                                            __builder8.CloseComponent();
                                            __builder8.AddMarkupContent(179, "\r\n                            ");
                                            __builder8.OpenComponent<global::MudBlazor.MudItem>(180);
                                            __builder8.AddAttribute(181, "xs", 12);
                                            __builder8.AddAttribute(182, "sm", 3);
                                            __builder8.AddAttribute(183, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder9) => {
                                                __builder9.OpenComponent<global::MudBlazor.MudTextField<System.String>>(184);
                                                __builder9.AddAttribute(185, "Variant", global::MudBlazor.Variant.Outlined);
                                                // Telephone input type only sets the browser input
                                                // kind; no format check is done on the phone text
                                                // here or in SavePharmacy.
                                                __builder9.AddAttribute(186, "InputType", global::MudBlazor.InputType.Telephone);
                                                __builder9.AddAttribute(187, "Label", (object)(
#nullable restore
#line 110 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                        (string)L["Phone"]

#line default
#line hidden
#nullable disable
                                                ));
                                                __builder9.AddAttribute(188, "Value", 
#nullable restore
#line 110 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                                                                   _newPharmacy.Phone

#line default
#line hidden
#nullable disable
                                                );
                                                // Writes the typed phone text into the current
                                                // _newPharmacy object.
                                                __builder9.AddAttribute(189, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _newPharmacy.Phone = __value, _newPharmacy.Phone)));
                                                __builder9.CloseComponent();
                                            }
                                            ));
                                            __builder8.CloseComponent();
                                            __builder8.AddMarkupContent(190, "\r\n                            ");
                                            __builder8.OpenComponent<global::MudBlazor.MudItem>(191);
                                            __builder8.AddAttribute(192, "xs", 12);
                                            __builder8.AddAttribute(193, "sm", 3);
                                            __builder8.AddAttribute(194, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder9) => {
                                                __builder9.OpenComponent<global::MudBlazor.MudTextField<System.String>>(195);
                                                __builder9.AddAttribute(196, "Variant", global::MudBlazor.Variant.Outlined);
                                                // The email type likewise only affects the browser
                                                // input; SavePharmacy does not check the email text.
                                                __builder9.AddAttribute(197, "InputType", global::MudBlazor.InputType.Email);
                                                __builder9.AddAttribute(198, "Label", (object)(
#nullable restore
#line 111 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                        (string)L["Email"]

#line default
#line hidden
#nullable disable
                                                ));
                                                __builder9.AddAttribute(199, "Value", 
#nullable restore
#line 111 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                                                                    _newPharmacy.Email

#line default
#line hidden
#nullable disable
                                                );
                                                // Writes the typed email text into the current
                                                // _newPharmacy object.
                                                __builder9.AddAttribute(200, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _newPharmacy.Email = __value, _newPharmacy.Email)));
                                                __builder9.CloseComponent();
                                            }
                                            ));
                                            __builder8.CloseComponent();
                                            __builder8.AddMarkupContent(201, "\r\n                            ");
                                            __builder8.OpenComponent<global::MudBlazor.MudItem>(202);
                                            __builder8.AddAttribute(203, "xs", 12);
                                            __builder8.AddAttribute(204, "sm", 2);
                                            __builder8.AddAttribute(205, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder9) => {
                                                // Boolean checkbox bound to SupportsElectronic of
                                                // the new pharmacy; a fresh object starts with the
                                                // bool default, false.
                                                __builder9.OpenComponent<global::MudBlazor.MudCheckBox<System.Boolean>>(206);
                                                __builder9.AddAttribute(207, "Label", (object)(
#nullable restore
#line 112 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                           (string)L["Electronic"]

#line default
#line hidden
#nullable disable
                                                ));
                                                __builder9.AddAttribute(208, "Value", 
#nullable restore
#line 112 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                                                 _newPharmacy.SupportsElectronic

#line default
#line hidden
#nullable disable
                                                );
                                                // Two-way binding writes the checkbox state back
                                                // into the current _newPharmacy object.
                                                __builder9.AddAttribute(209, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Boolean>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _newPharmacy.SupportsElectronic = __value, _newPharmacy.SupportsElectronic)));
                                                __builder9.CloseComponent();
                                            }
                                            ));
                                            __builder8.CloseComponent();
                                        }
                                        ));
                                        __builder7.CloseComponent();
                                        __builder7.AddMarkupContent(210, "\r\n                        ");
                                        // A plain div right-aligns the Cancel and Save buttons
                                        // under the grid.
                                        __builder7.OpenElement(211, "div");
                                        __builder7.AddAttribute(212, "class", "d-flex justify-end mt-4");
                                        // The outlined Cancel button sits left of Save, with a
                                        // small end margin between them.
                                        __builder7.OpenComponent<global::MudBlazor.MudButton>(213);
                                        __builder7.AddAttribute(214, "Variant", global::MudBlazor.Variant.Outlined);
                                        // Cancel only hides the form. The next Add replaces the
                                        // object, so its values are never saved.
                                        __builder7.AddAttribute(215, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Action)(() => _showPharmacyForm = false)));
                                        __builder7.AddAttribute(216, "Class", "me-2");
                                        __builder7.AddAttribute(217, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                            __builder8.AddContent(218, 
#nullable restore
#line 115 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                             L["Cancel"]

#line default
#line hidden
#nullable disable
                                            );
                                        }
                                        ));
                                        __builder7.CloseComponent();
                                        __builder7.AddMarkupContent(219, "\r\n                            ");
                                        // Save is the filled primary button, the main action of
                                        // the form.
                                        __builder7.OpenComponent<global::MudBlazor.MudButton>(220);
                                        __builder7.AddAttribute(221, "Variant", global::MudBlazor.Variant.Filled);
                                        __builder7.AddAttribute(222, "Color", global::MudBlazor.Color.Primary);
                                        // SavePharmacy is async; Blazor awaits it and re-renders
                                        // when it finishes, which hides the form on success.
                                        __builder7.AddAttribute(223, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SavePharmacy));
                                        __builder7.AddAttribute(224, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                            __builder8.AddContent(225, 
#nullable restore
#line 116 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                L["Save"]

#line default
#line hidden
#nullable disable
                                            );
                                        }
                                        ));
                                        __builder7.CloseComponent();
                                        __builder7.CloseElement();
                                    }
                                    ));
                                    __builder6.CloseComponent();
                                }
                                // The pharmacy table renders whether or not the form is open, so
                                // the list stays visible while a pharmacy is added.
                                __builder6.OpenComponent<global::ValmeRex.Shared.UI.Components.Primitives.DataTable<ValmeRex.Services.DTOs.PharmacyDto>>(226);
                                // Items reads the _pharmacies field, the same list object the
                                // prescription dialog's pharmacy select loops over.
                                __builder6.AddAttribute(227, "Items", (
#nullable restore
#line 120 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                        _pharmacies

#line default
#line hidden
#nullable disable
                                ));
                                // Shares _isLoading with the prescription table, so this table
                                // also shows loading during the first load and during each
                                // prescription reload.
                                __builder6.AddAttribute(228, "Loading", 
#nullable restore
#line 120 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                            _isLoading

#line default
#line hidden
#nullable disable
                                );
                                // No search box here either; the table shows the whole pharmacy
                                // list.
                                __builder6.AddAttribute(229, "ShowSearch", false);
                                __builder6.AddAttribute(230, "CountLabel", (object)(
#nullable restore
#line 120 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                (string)L["Pharmacies"]

#line default
#line hidden
#nullable disable
                                ));
                                // Unlike the prescription table, the empty title here is fixed,
                                // since the pharmacy list does not depend on a patient.
                                __builder6.AddAttribute(231, "EmptyTitle", (object)(
#nullable restore
#line 120 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                                                    (string)L["NoDataAvailable"]

#line default
#line hidden
#nullable disable
                                ));
                                __builder6.AddAttribute(232, "EmptyIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M21 5h-2.64l1.14-3.14L17.15 1l-1.46 4H3v2l2 6-2 6v2h18v-2l-2-6 2-6V5zm-3.9 8.63L18.89 19H5.11l1.79-5.37.21-.63-.21-.63L5.11 7h13.78l-1.79 5.37-.21.63.21.63zM13 9h-2v3H8v2h3v3h2v-3h3v-2h-3z\"/>");
                                // The toolbar Add opens the inline form above the table, not a
                                // dialog.
                                __builder6.AddAttribute(233, "ToolbarActions", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                    __builder7.OpenComponent<global::MudBlazor.MudButton>(234);
                                    __builder7.AddAttribute(235, "Variant", global::MudBlazor.Variant.Filled);
                                    __builder7.AddAttribute(236, "Color", global::MudBlazor.Color.Primary);
                                    __builder7.AddAttribute(237, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
                                    // A new PharmacyDto for every Add discards anything typed into
                                    // a form that was cancelled before.
                                    __builder7.AddAttribute(238, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Action)(() => { _newPharmacy = new(); _showPharmacyForm = true; })));
                                    __builder7.AddAttribute(239, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.AddContent(240, 
#nullable restore
#line 122 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                L["Add"]

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                }
                                ));
                                // Five header cells, matching the five MudTd cells of the pharmacy
                                // RowTemplate in the same order.
                                __builder6.AddAttribute(241, "HeaderContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                    __builder7.OpenComponent<global::MudBlazor.MudTh>(242);
                                    __builder7.AddAttribute(243, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.AddContent(244, 
#nullable restore
#line 126 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                          L["Name"]

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(245, "\r\n                        ");
                                    __builder7.OpenComponent<global::MudBlazor.MudTh>(246);
                                    __builder7.AddAttribute(247, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.AddContent(248, 
#nullable restore
#line 127 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                          L["Phone"]

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(249, "\r\n                        ");
                                    __builder7.OpenComponent<global::MudBlazor.MudTh>(250);
                                    __builder7.AddAttribute(251, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.AddContent(252, 
#nullable restore
#line 128 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                          L["Email"]

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(253, "\r\n                        ");
                                    __builder7.OpenComponent<global::MudBlazor.MudTh>(254);
                                    __builder7.AddAttribute(255, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.AddContent(256, 
#nullable restore
#line 129 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                          L["Electronic"]

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(257, "\r\n                        ");
                                    __builder7.OpenComponent<global::MudBlazor.MudTh>(258);
                                    __builder7.AddAttribute(259, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.AddContent(260, 
#nullable restore
#line 130 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                          L["Actions"]

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                }
                                ));
                                // Called once per pharmacy in _pharmacies, with that pharmacy as
                                // context.
                                __builder6.AddAttribute(261, "RowTemplate", (Microsoft.AspNetCore.Components.RenderFragment<ValmeRex.Services.DTOs.PharmacyDto>)((context) => (__builder7) => {
                                    __builder7.OpenComponent<global::MudBlazor.MudTd>(262);
                                    __builder7.AddAttribute(263, "DataLabel", (object)((string)
#nullable restore
#line 134 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                        L["Name"]

#line default
#line hidden
#nullable disable
                                    ));
                                    __builder7.AddAttribute(264, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        // Shows the pharmacy name as loaded.
                                        __builder8.AddContent(265, 
#nullable restore
#line (134,93)-(134,106) 31 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
context.Name

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(266, "\r\n                        ");
                                    __builder7.OpenComponent<global::MudBlazor.MudTd>(267);
                                    __builder7.AddAttribute(268, "DataLabel", (object)((string)
#nullable restore
#line 135 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                        L["Phone"]

#line default
#line hidden
#nullable disable
                                    ));
                                    __builder7.AddAttribute(269, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        // The bdi element with dir="ltr" keeps phone digits,
                                        // spaces and symbols in left-to-right order when the page
                                        // layout runs right to left.
                                        __builder8.OpenElement(270, "bdi");
                                        // The direction attribute is what keeps the phone text
                                        // left to right; bdi on its own would take its direction
                                        // from the content.
                                        __builder8.AddAttribute(271, "dir", "ltr");
                                        __builder8.AddContent(272, 
#nullable restore
#line 135 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                       context.Phone

#line default
#line hidden
#nullable disable
                                        );
                                        __builder8.CloseElement();
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(273, "\r\n                        ");
                                    __builder7.OpenComponent<global::MudBlazor.MudTd>(274);
                                    __builder7.AddAttribute(275, "DataLabel", (object)((string)
#nullable restore
#line 136 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                        L["Email"]

#line default
#line hidden
#nullable disable
                                    ));
                                    __builder7.AddAttribute(276, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        // Shows the email text as loaded.
                                        __builder8.AddContent(277, 
#nullable restore
#line (136,92)-(136,106) 31 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
context.Email

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(278, "\r\n                        ");
                                    __builder7.OpenComponent<global::MudBlazor.MudTd>(279);
                                    __builder7.AddAttribute(280, "DataLabel", (object)((string)
#nullable restore
#line 137 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                        L["Electronic"]

#line default
#line hidden
#nullable disable
                                    ));
                                    __builder7.AddAttribute(281, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        // The checkbox reflects the stored SupportsElectronic flag
                                        // of each row.
                                        __builder8.OpenComponent<global::MudBlazor.MudCheckBox<System.Boolean>>(282);
                                        __builder8.AddAttribute(283, "Value", 
#nullable restore
#line 138 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                              context.SupportsElectronic

#line default
#line hidden
#nullable disable
                                        );
                                        // Shows the stored flag only; it cannot be changed from
                                        // the table.
                                        __builder8.AddAttribute(284, "ReadOnly", true);
                                        __builder8.CloseComponent();
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(285, "\r\n                        ");
                                    __builder7.OpenComponent<global::MudBlazor.MudTd>(286);
                                    __builder7.AddAttribute(287, "DataLabel", (object)((string)
#nullable restore
#line 139 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                        L["Actions"]

#line default
#line hidden
#nullable disable
                                    ));
                                    // The actions cell of a pharmacy holds only a delete button;
                                    // there is no edit for pharmacies on this page.
                                    __builder7.AddAttribute(288, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.OpenComponent<global::MudBlazor.MudIconButton>(289);
                                        __builder8.AddAttribute(290, "aria-label", (global::System.String)(
#nullable restore
#line 141 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                       L["Delete"]

#line default
#line hidden
#nullable disable
                                        ));
                                        // The title attribute gives a hover tooltip with the same
                                        // localized "Delete" as the aria-label.
                                        __builder8.AddAttribute(291, "title", (global::System.String)(
#nullable restore
#line 141 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                 L["Delete"]

#line default
#line hidden
#nullable disable
                                        ));
                                        __builder8.AddAttribute(292, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
                                        __builder8.AddAttribute(293, "Size", global::MudBlazor.Size.Small);
                                        __builder8.AddAttribute(294, "Color", global::MudBlazor.Color.Error);
                                        // The lambda captures this row's pharmacy, so the click
                                        // deletes by that pharmacy's id.
                                        __builder8.AddAttribute(295, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DeletePharmacy(context.Id)));
                                        __builder8.CloseComponent();
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                }
                                ));
                                // EmptyAction is the fragment the table shows in place of rows
                                // when its list is empty, offering Add directly.
                                __builder6.AddAttribute(296, "EmptyAction", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                    __builder7.OpenComponent<global::MudBlazor.MudButton>(297);
                                    __builder7.AddAttribute(298, "Variant", global::MudBlazor.Variant.Filled);
                                    __builder7.AddAttribute(299, "Color", global::MudBlazor.Color.Primary);
                                    __builder7.AddAttribute(300, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
                                    // Same action as the toolbar Add, shown when the pharmacy list
                                    // is empty.
                                    __builder7.AddAttribute(301, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Action)(() => { _newPharmacy = new(); _showPharmacyForm = true; })));
                                    __builder7.AddAttribute(302, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.AddContent(303, 
#nullable restore
#line 147 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                (L["Add"])

#line default
#line hidden
#nullable disable
                                        );
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                }
                                ));
                                __builder6.CloseComponent();
                            }
                            ));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(304, "\r\n\r\n");
                // The prescription dialog is declared inline, as part of the page, and is shown or
                // hidden through its Visible parameter rather than opened through the dialog
                // service.
                __builder2.OpenComponent<global::MudBlazor.MudDialog>(305);
                // A new DialogOptions object is built on each render; medium max width with full
                // width makes the dialog stretch up to that limit.
                __builder2.AddAttribute(306, "Options", (object)(
#nullable restore
#line (155,5)-(155,75) 31 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true }

#line default
#line hidden
#nullable disable
                ));
                // Visible mirrors _showRxDialog; NewPrescription and EditPrescription set it to
                // true, and Cancel or a successful SavePrescription set it to false.
                __builder2.AddAttribute(307, "Visible", 
#nullable restore
#line (156,14)-(156,30) 31 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
_showRxDialog

#line default
#line hidden
#nullable disable
                );
                // Two-way binding lets the dialog write false back when it closes by itself,
                // keeping _showRxDialog in step.
                __builder2.AddAttribute(308, "VisibleChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Boolean>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _showRxDialog = __value, _showRxDialog)));
                // The title fragment is one h6 text line.
                __builder2.AddAttribute(309, "TitleContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<global::MudBlazor.MudText>(310);
                    __builder3.AddAttribute(311, "Typo", global::MudBlazor.Typo.h6);
                    __builder3.AddAttribute(312, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        // Uses the same Guid.Empty test as SavePrescription, so the title says
                        // "new" exactly when Save will create.
                        __builder4.AddContent(313, 
#nullable restore
#line 158 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                          _editingRx.Id == Guid.Empty ? L["NewPrescription"] : $"{L["Edit"]} {L["Prescription"]}"

#line default
#line hidden
#nullable disable
                        );
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                // Each field below binds to a property of _editingRx. Fields the dialog does not
                // show, such as Strength, DosageForm, Quantity, Notes and ExaminationId, are still
                // carried in the copy EditPrescription makes, so an update sends them back as
                // loaded.
                __builder2.AddAttribute(314, "DialogContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    // Medication name is the only field SavePrescription requires; with it blank,
                    // Save does nothing.
                    __builder3.OpenComponent<global::MudBlazor.MudTextField<System.String>>(315);
                    __builder3.AddAttribute(316, "Variant", global::MudBlazor.Variant.Outlined);
                    __builder3.AddAttribute(317, "Label", (object)(
#nullable restore
#line 177 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                               (string)L["MedicationName"]

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.AddAttribute(318, "Margin", global::MudBlazor.Margin.Dense);
                    __builder3.AddAttribute(319, "Value", 
#nullable restore
#line 178 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                      _editingRx.MedicationName

#line default
#line hidden
#nullable disable
                    );
                    // Two-way binding into the current _editingRx, which is a copy, so the table
                    // row does not change as the user types.
                    __builder3.AddAttribute(320, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _editingRx.MedicationName = __value, _editingRx.MedicationName)));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(321, "\r\n        ");
                    // Generic name is optional; nothing on this page checks it.
                    __builder3.OpenComponent<global::MudBlazor.MudTextField<System.String>>(322);
                    __builder3.AddAttribute(323, "Variant", global::MudBlazor.Variant.Outlined);
                    __builder3.AddAttribute(324, "Label", (object)(
#nullable restore
#line 179 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                               (string)L["GenericName"]

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.AddAttribute(325, "Margin", global::MudBlazor.Margin.Dense);
                    __builder3.AddAttribute(326, "Value", 
#nullable restore
#line 180 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                      _editingRx.GenericName

#line default
#line hidden
#nullable disable
                    );
                    __builder3.AddAttribute(327, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _editingRx.GenericName = __value, _editingRx.GenericName)));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(328, "\r\n        ");
                    // Dosage is free text; the same text is shown in the table's Dosage column
                    // after a save and reload.
                    __builder3.OpenComponent<global::MudBlazor.MudTextField<System.String>>(329);
                    __builder3.AddAttribute(330, "Variant", global::MudBlazor.Variant.Outlined);
                    __builder3.AddAttribute(331, "Label", (object)(
#nullable restore
#line 181 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                               (string)L["Dosage"]

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.AddAttribute(332, "Margin", global::MudBlazor.Margin.Dense);
                    __builder3.AddAttribute(333, "Value", 
#nullable restore
#line 182 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                      _editingRx.Dosage

#line default
#line hidden
#nullable disable
                    );
                    __builder3.AddAttribute(334, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _editingRx.Dosage = __value, _editingRx.Dosage)));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(335, "\r\n        ");
                    // Frequency is free text, shown as entered in the table's Frequency column.
                    __builder3.OpenComponent<global::MudBlazor.MudTextField<System.String>>(336);
                    __builder3.AddAttribute(337, "Variant", global::MudBlazor.Variant.Outlined);
                    __builder3.AddAttribute(338, "Label", (object)(
#nullable restore
#line 183 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                               (string)L["Frequency"]

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.AddAttribute(339, "Margin", global::MudBlazor.Margin.Dense);
                    __builder3.AddAttribute(340, "Value", 
#nullable restore
#line 184 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                      _editingRx.Frequency

#line default
#line hidden
#nullable disable
                    );
                    __builder3.AddAttribute(341, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _editingRx.Frequency = __value, _editingRx.Frequency)));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(342, "\r\n        ");
                    // Duration and DurationUnit are nullable, so both may be left empty. Refills
                    // below is a plain int and always holds a number.
                    __builder3.OpenComponent<global::MudBlazor.MudNumericField<System.Nullable<System.Int32>>>(343);
                    __builder3.AddAttribute(344, "Variant", global::MudBlazor.Variant.Outlined);
                    __builder3.AddAttribute(345, "Label", (object)(
#nullable restore
#line 185 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                               (string)L["Duration"]

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.AddAttribute(346, "Margin", global::MudBlazor.Margin.Dense);
                    __builder3.AddAttribute(347, "Value", 
#nullable restore
#line 185 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                            _editingRx.Duration

#line default
#line hidden
#nullable disable
                    );
                    // An empty numeric field writes null into Duration; a typed number writes that
                    // number.
                    __builder3.AddAttribute(348, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _editingRx.Duration = __value, _editingRx.Duration)));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(349, "\r\n        ");
                    // The select is typed to a nullable DurationUnit so that no choice maps to
                    // null; without Clearable, once a unit is chosen it cannot be set back to none
                    // here.
                    __builder3.OpenComponent<global::MudBlazor.MudSelect<System.Nullable<DurationUnit>>>(350);
                    __builder3.AddAttribute(351, "Variant", global::MudBlazor.Variant.Outlined);
                    __builder3.AddAttribute(352, "Label", (object)(
#nullable restore
#line 186 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                               (string)L["DurationUnit"]

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.AddAttribute(353, "Margin", global::MudBlazor.Margin.Dense);
                    __builder3.AddAttribute(354, "Value", 
#nullable restore
#line 186 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                                         _editingRx.DurationUnit

#line default
#line hidden
#nullable disable
                    );
                    __builder3.AddAttribute(355, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _editingRx.DurationUnit = __value, _editingRx.DurationUnit)));
                    // The options are built from the enum at render time, so their order follows
                    // the enum's declared values.
                    __builder3.AddAttribute(356, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        
#nullable restore
#line 187 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
         // Every member of DurationUnit becomes an option, and its name is the localization key. A
         // new member needs a resource entry, or the raw key shows.
         foreach (var u in Enum.GetValues<DurationUnit>())
        {

#line default
#line hidden
#nullable disable
                        __builder4.OpenComponent<global::MudBlazor.MudSelectItem<System.Nullable<DurationUnit>>>(357);
                        // The cast to DurationUnit? makes the item's value type match the select's
                        // nullable type, so the select can match the current value against each
                        // option.
                        __builder4.AddAttribute(358, "Value", 
#nullable restore
#line 188 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                               (DurationUnit?)u

#line default
#line hidden
#nullable disable
                        );
                        __builder4.AddAttribute(359, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            // The option text is the enum member's name run through the localizer;
                            // the stored value is the enum itself, not this text.
                            __builder5.AddContent(360, 
#nullable restore
#line 188 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                           L[u.ToString()]

#line default
#line hidden
#nullable disable
                            );
                        }
                        ));
                        __builder4.CloseComponent();
#nullable restore
#line 189 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
        }

#line default
#line hidden
#nullable disable
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(361, "\r\n        ");
                    // Refills is a plain int field, so clearing the box cannot store null; the
                    // numeric field keeps a number.
                    __builder3.OpenComponent<global::MudBlazor.MudNumericField<System.Int32>>(362);
                    __builder3.AddAttribute(363, "Variant", global::MudBlazor.Variant.Outlined);
                    __builder3.AddAttribute(364, "Label", (object)(
#nullable restore
#line 191 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                               (string)L["Refills"]

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.AddAttribute(365, "Margin", global::MudBlazor.Margin.Dense);
                    __builder3.AddAttribute(366, "Value", 
#nullable restore
#line 191 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                     _editingRx.Refills

#line default
#line hidden
#nullable disable
                    );
                    // Writes the entered refill count into the current _editingRx.
                    __builder3.AddAttribute(367, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _editingRx.Refills = __value, _editingRx.Refills)));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(368, "\r\n        ");
                    // The pharmacy select works with nullable Guid ids, so no pharmacy is stored
                    // as null rather than as Guid.Empty.
                    __builder3.OpenComponent<global::MudBlazor.MudSelect<System.Nullable<System.Guid>>>(369);
                    __builder3.AddAttribute(370, "Variant", global::MudBlazor.Variant.Outlined);
                    __builder3.AddAttribute(371, "Label", (object)(
#nullable restore
#line 192 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                               (string)L["Pharmacy"]

#line default
#line hidden
#nullable disable
                    ));
                    // Shows the saved or last chosen PharmacyId. If that id is not among the
                    // options built below, no option matches it.
                    __builder3.AddAttribute(372, "Value", 
#nullable restore
#line 192 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                          _editingRx.PharmacyId

#line default
#line hidden
#nullable disable
                    );
                    // Goes through OnPharmacyPicked instead of plain two-way binding, so the
                    // pharmacy name is updated along with the id.
                    __builder3.AddAttribute(373, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Nullable<System.Guid>>(this, OnPharmacyPicked));
                    __builder3.AddAttribute(374, "Margin", global::MudBlazor.Margin.Dense);
                    // Clearing sends null, which OnPharmacyPicked turns into no pharmacy and no
                    // name.
                    __builder3.AddAttribute(375, "Clearable", true);
                    __builder3.AddAttribute(376, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        
#nullable restore
#line 194 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
         // Options come from the loaded pharmacy list, so a pharmacy added or deleted on the other
         // tab shows up here the next time the dialog renders.
         foreach (var ph in _pharmacies)
        {

#line default
#line hidden
#nullable disable
                        __builder4.OpenComponent<global::MudBlazor.MudSelectItem<System.Nullable<System.Guid>>>(377);
                        // The cast to Guid? makes each option's value the same nullable type as
                        // the select's value.
                        __builder4.AddAttribute(378, "Value", 
#nullable restore
#line 195 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                               (Guid?)ph.Id

#line default
#line hidden
#nullable disable
                        );
                        __builder4.AddAttribute(379, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            // The option shows the pharmacy name, while the value stored on pick
                            // is the id, and OnPharmacyPicked then looks the name up again from
                            // the same list.
                            __builder5.AddContent(380, 
#nullable restore
#line 195 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                    ph.Name

#line default
#line hidden
#nullable disable
                            );
                        }
                        ));
                        __builder4.CloseComponent();
#nullable restore
#line 196 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
        }

#line default
#line hidden
#nullable disable
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(381, "\r\n        ");
                    // Controlled substance is a plain bool; a new prescription starts with the
                    // bool default, false.
                    __builder3.OpenComponent<global::MudBlazor.MudCheckBox<System.Boolean>>(382);
                    __builder3.AddAttribute(383, "Label", (object)(
#nullable restore
#line 198 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                     (string)L["ControlledSubstance"]

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.AddAttribute(384, "Value", 
#nullable restore
#line 199 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                 _editingRx.IsControlledSubstance

#line default
#line hidden
#nullable disable
                    );
                    __builder3.AddAttribute(385, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Boolean>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _editingRx.IsControlledSubstance = __value, _editingRx.IsControlledSubstance)));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(386, "\r\n        ");
                    // Instructions is a three-line text field bound to _editingRx.Instructions.
                    __builder3.OpenComponent<global::MudBlazor.MudTextField<System.String>>(387);
                    __builder3.AddAttribute(388, "Variant", global::MudBlazor.Variant.Outlined);
                    __builder3.AddAttribute(389, "Label", (object)(
#nullable restore
#line 200 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                               (string)L["Instructions"]

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.AddAttribute(390, "Lines", 3);
                    __builder3.AddAttribute(391, "Margin", global::MudBlazor.Margin.Dense);
                    __builder3.AddAttribute(392, "Value", 
#nullable restore
#line 200 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                   _editingRx.Instructions

#line default
#line hidden
#nullable disable
                    );
                    __builder3.AddAttribute(393, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _editingRx.Instructions = __value, _editingRx.Instructions)));
                    __builder3.CloseComponent();
                }
                ));
                // The dialog actions are Cancel, which only hides the dialog, and Save, which runs
                // SavePrescription.
                __builder2.AddAttribute(394, "DialogActions", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<global::MudBlazor.MudButton>(395);
                    __builder3.AddAttribute(396, "Variant", global::MudBlazor.Variant.Text);
                    // Only hides the dialog. _editingRx keeps its values until the next New or
                    // Edit replaces it.
                    __builder3.AddAttribute(397, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Action)(() => _showRxDialog = false)));
                    __builder3.AddAttribute(398, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddContent(399, 
#nullable restore
#line 204 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
              L["Cancel"]

#line default
#line hidden
#nullable disable
                        );
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(400, "\r\n        ");
                    // Save is the filled primary button of the dialog.
                    __builder3.OpenComponent<global::MudBlazor.MudButton>(401);
                    __builder3.AddAttribute(402, "Variant", global::MudBlazor.Variant.Filled);
                    __builder3.AddAttribute(403, "Color", global::MudBlazor.Color.Primary);
                    // SavePrescription is awaited by the event callback, so the dialog hides and
                    // the list reloads within the same click once the save succeeds.
                    __builder3.AddAttribute(404, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 205 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                                                                            SavePrescription

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.AddAttribute(405, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddContent(406, 
#nullable restore
#line 206 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
                          L["Save"]

#line default
#line hidden
#nullable disable
                        );
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
        #pragma warning restore 1998
#nullable restore
#line 210 "F:\Projects\ValmeRex\src\Shared\ValmeRex.Shared.UI\Pages\Medications\EPrescribing.razor"
       
    // --- Selected patient + prescription list ---
    private List<EPrescriptionDto> _prescriptions = new();
    /// <summary>
    /// Shared by the pharmacy tab and the pharmacy select in the prescription dialog.
    /// </summary>
    private List<PharmacyDto> _pharmacies = new();
    /// <summary>
    /// Null means no patient is chosen. This one field decides the empty-table title, whether Add
    /// is enabled, and whether NewPrescription, RefreshPrescriptions and SavePrescription proceed.
    /// </summary>
    private PatientDto? _selectedPatient;

    /// <summary>
    /// One flag drives the loading state of both tables.
    /// </summary>
    private bool _isLoading;
    /// <summary>
    /// True while the inline pharmacy form is shown; Add sets it, and Cancel or a successful
    /// SavePharmacy clears it.
    /// </summary>
    private bool _showPharmacyForm;

    /// <summary>
    /// Stays null until the first Add. The form only renders when it is set.
    /// </summary>
    private PharmacyDto? _newPharmacy;
    /// <summary>
    /// Bound two ways to the dialog's Visible parameter, so it follows both the handlers here and
    /// the dialog closing itself.
    /// </summary>
    private bool _showRxDialog;
    /// <summary>
    /// Starts as an empty object so the dialog bindings never read null, even before the first New
    /// or Edit.
    /// </summary>
    private EPrescriptionDto _editingRx = new();

    /// <summary>
    /// Only pharmacies are loaded at start. Prescriptions wait until a patient is picked. The list
    /// feeds both the pharmacy tab and the pharmacy select in the prescription dialog.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // The loading flag goes up before the first await; Blazor renders once when
        // OnInitializedAsync first yields, so the tables show their loading state while the
        // pharmacies load.
        _isLoading = true;

        // Asks the service for the pharmacy list once per page initialization; the list is loaded
        // again only after a successful SavePharmacy.
        var phResult = await PrescribingService.GetPharmaciesAsync();
        // A failed load leaves the empty list in place and shows no message.
        if (phResult.Valid)
            _pharmacies = phResult.Response?.ToList() ?? [];

        // Cleared after the load whatever its outcome, so a failed load still ends the loading
        // state.
        _isLoading = false;
    }

    /// <summary>
    /// Blank or whitespace-only input returns an empty list without calling the service. A failed
    /// search also returns an empty list and shows no message. The cancellation token from the
    /// autocomplete is passed on to the service.
    /// </summary>
    private async Task<IEnumerable<PatientDto>> SearchPatients(string? value, CancellationToken ct)
    {
        // Null, empty and whitespace-only input all take this branch, so typing "   " shows no
        // results rather than searching.
        if (string.IsNullOrWhiteSpace(value))
            return Array.Empty<PatientDto>();

        // The typed value goes to the service unchanged; any trimming or matching rule belongs to
        // the service.
        var result = await PatientService.SearchPatientsAsync(value, ct);
        // The valid branch returns the service's response as it is; the invalid branch returns an
        // empty array.
        return result.Valid ? result.Response : Array.Empty<PatientDto>();
    }

    /// <summary>
    /// The patient is stored before the refresh because RefreshPrescriptions reads it. A null
    /// patient empties the list.
    /// </summary>
    private async Task OnPatientSelected(PatientDto patient)
    {
        // The field is set first, because RefreshPrescriptions reads _selectedPatient rather than
        // taking a parameter; a null value from clearing the autocomplete empties the table.
        _selectedPatient = patient;
        // Awaited so the table shows the new patient's prescriptions, or none, before the event
        // finishes.
        await RefreshPrescriptions();
    }

    /// <summary>
    /// The one place the prescription table is filled. With no patient it empties the list and
    /// returns without touching _isLoading or calling the service. On failure it also empties the
    /// list, so rows of an earlier patient or earlier load never stay on screen beside an error.
    /// </summary>
    private async Task RefreshPrescriptions()
    {
        if (_selectedPatient is null)
        {
            // A new empty list replaces the old one, so rows of the previous patient disappear at
            // once when the autocomplete is cleared.
            _prescriptions = new();
            // Returns early, before _isLoading is set, so clearing the patient never shows the
            // loading state.
            return;
        }

        // Set before the await so the table shows its loading state while the call runs. The same
        // flag drives the pharmacy table, so both tables show loading during a prescription
        // refresh.
        _isLoading = true;
        // Uses only the selected patient's Id; the service returns the prescriptions for that
        // patient.
        var result = await PrescribingService.GetPatientPrescriptionsAsync(_selectedPatient.Id);
        if (result.Valid)
            _prescriptions = result.Response?.ToList() ?? new();
        else
        {
            _prescriptions = new();
            // The list has already been emptied by the line above, so the error shows beside an
            // empty table.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
        // Loading is cleared after either outcome of the service call.
        _isLoading = false;
    }

    /// <summary>
    /// The guard repeats the Add button's Disabled rule, so a click cannot open the dialog without
    /// a patient.
    /// </summary>
    private void NewPrescription()
    {
        // With no patient there would be no PatientId for the new prescription, so the dialog does
        // not open.
        if (_selectedPatient is null) return;
        // A fresh object per click drops anything left from an earlier cancelled dialog. PatientId
        // ties the new prescription to the selected patient; the signed-in user's staff record
        // prescribes it, as on the encounter's Rx tab.
        _editingRx = new EPrescriptionDto { PatientId = _selectedPatient.Id, PrescribedByEmployeeId = Session.CurrentUser?.EmployeeId };
        // Opening the dialog happens after _editingRx is replaced, so the next render shows empty
        // fields and the title for a new prescription.
        _showRxDialog = true;
    }

    /// <summary>
    /// Builds a separate copy rather than editing the row object, so typing in the dialog does not
    /// change the table row. If the dialog is cancelled, the row keeps its saved values, and the
    /// table only shows edits after SavePrescription reloads the list. PatientId comes from the
    /// currently selected patient, so the non-null assertion relies on the Edit button only
    /// appearing in rows of a loaded patient.
    /// </summary>
    private void EditPrescription(EPrescriptionDto rx)
    {
        // The copy's Id is the row's Id, which is not Guid.Empty, so SavePrescription takes the
        // update path and the dialog title reads Edit Prescription.
        _editingRx = new EPrescriptionDto
        {
            Id = rx.Id, PatientId = _selectedPatient!.Id, ExaminationId = rx.ExaminationId, PrescribedByEmployeeId = rx.PrescribedByEmployeeId,
            MedicationName = rx.MedicationName, GenericName = rx.GenericName, Strength = rx.Strength,
            DosageForm = rx.DosageForm, Dosage = rx.Dosage, Frequency = rx.Frequency,
            Duration = rx.Duration, DurationUnit = rx.DurationUnit, Quantity = rx.Quantity,
            Refills = rx.Refills, Instructions = rx.Instructions, PharmacyId = rx.PharmacyId,
            PharmacyName = rx.PharmacyName, Notes = rx.Notes, IsControlledSubstance = rx.IsControlledSubstance
        };
        // The dialog opens on the copy; nothing is sent to the service until Save.
        _showRxDialog = true;
    }

    /// <summary>
    /// PharmacyId and PharmacyName are set together so the name shown in the table stays in step
    /// with the chosen id. A cleared select passes null and blanks both. An id that is no longer in
    /// _pharmacies leaves the name null.
    /// </summary>
    private void OnPharmacyPicked(Guid? id)
    {
        // The id is stored as given, including null from the clear button.
        _editingRx.PharmacyId = id;
        // The Guid is compared with the nullable id through lifted equality. For example, picking
        // an id that belongs to a pharmacy named "Central" sets PharmacyName to "Central"; an id
        // with no match in _pharmacies sets it to null.
        _editingRx.PharmacyName = id is null ? null : _pharmacies.FirstOrDefault(p => p.Id == id)?.Name;
    }

    /// <summary>
    /// A missing patient or a blank medication name makes Save do nothing. No message is shown, and
    /// the dialog stays open with its input.
    /// </summary>
    private async Task SavePrescription()
    {
        // Both checks happen before any service call; a whitespace-only name such as "  " counts
        // as blank.
        if (_selectedPatient is null || string.IsNullOrWhiteSpace(_editingRx.MedicationName))
            return;

        // Declared without a value; each branch below assigns it, and both create and update
        // return the same result type.
        OperationResult<EPrescriptionDto> result;
        // An Id of Guid.Empty marks a prescription not yet stored. NewPrescription leaves Id
        // unset, while EditPrescription copies the stored Id, which decides between create and
        // update.
        if (_editingRx.Id == Guid.Empty)
            result = await PrescribingService.CreatePrescriptionAsync(_editingRx);
        else
            result = await PrescribingService.UpdatePrescriptionAsync(_editingRx);

        if (result.Valid)
        {
            // The dialog is hidden before the reload is awaited, so it closes as soon as the save
            // succeeds, even if the refresh is slow.
            _showRxDialog = false;
            // The success message is shown before the list reloads, so it appears even if the
            // reload then fails and shows its own error.
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            // The reload reads the still-selected patient, so the saved prescription appears in
            // the table with whatever values the service now stores.
            await RefreshPrescriptions();
        }
        else
        {
            // On failure the dialog stays open with the entered values, so the user can correct
            // them and save again.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Leaves this page for the print route, so the patient selection and loaded lists are not
    /// kept.
    /// </summary>
    private void PrintPrescription(Guid id)
    {
        // The id is formatted with Guid's default string form, the 36-character hyphenated form,
        // and placed as the last path segment of the print route.
        Navigation.NavigateTo($"/print/EPrescription/{id}");
    }

    /// <summary>
    /// Takes the whole row because it needs the pharmacy saved on the prescription. A pharmacy
    /// picked in an open, unsaved dialog is not used here.
    /// </summary>
    private async Task SendPrescription(EPrescriptionDto rx)
    {
        // Without a saved pharmacy there is nothing to send to. This is reported as a warning and
        // the service is never called.
        if (rx.PharmacyId is null)
        {
            // Uses the warning severity rather than error, since no service call was made.
            Snackbar.Add(L["NoPharmacySelected"], Severity.Warning);
            return;
        }

        // The .Value is safe here because the null case returned above; the prescription's own id
        // and its saved pharmacy id are both sent.
        var result = await PrescribingService.SendToPharmacyAsync(rx.Id, rx.PharmacyId.Value);
        if (result.Valid)
        {
            // Success message first, then the reload, the same order as in SavePrescription.
            Snackbar.Add(L["EncSentToPharmacy"], Severity.Success);
            // Reloads after sending so the status pill shows the status the service now holds.
            await RefreshPrescriptions();
        }
        else
        {
            // On failure the table is left as it was, without a reload.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Nothing is sent to the service unless the user confirms. The prescription number for the
    /// confirmation text is null when the id is not in the loaded list.
    /// </summary>
    private async Task CancelPrescription(Guid id)
    {
        // The confirmation returns false on refusal, and then nothing else happens.
        if (!await DialogService.ConfirmCancelAsync(L, _prescriptions.FirstOrDefault(p => p.Id == id)?.PrescriptionNumber))
            return;

        // Runs only after confirmation; the id comes from the row's button even if the row is no
        // longer in _prescriptions.
        var result = await PrescribingService.CancelPrescriptionAsync(id);
        if (result.Valid)
        {
            // A successful cancel shows the localized "Cancelled" message and then reloads the
            // rows.
            Snackbar.Add(L["Cancelled"], Severity.Success);
            // The reload brings in the status the service now holds for the cancelled
            // prescription, which the status pill then shows.
            await RefreshPrescriptions();
        }
        else
        {
            // A failed cancel leaves the table unchanged and shows the service's error.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// The row is looked up only for the text of the confirmation. The service call uses the id
    /// whether or not the row was found.
    /// </summary>
    private async Task DeletePrescription(Guid id)
    {
        // Found from the loaded list only for its PrescriptionNumber; rx is null when the id is
        // not in the list.
        var rx = _prescriptions.FirstOrDefault(p => p.Id == id);
        // A refused confirmation returns before any service call, leaving the row in place.
        if (!await DialogService.ConfirmDeleteAsync(L, rx?.PrescriptionNumber)) return;

        // Deletes by id through the service.
        var result = await PrescribingService.DeletePrescriptionAsync(id);
        if (result.Valid)
        {
            // Success message, then a full reload, so the deleted row disappears because the
            // service no longer returns it.
            Snackbar.Add(L["Deleted"], Severity.Success);
            await RefreshPrescriptions();
        }
        else
        {
            // On failure the row stays in the table and the service's error is shown.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// After a successful delete the row is removed from the local list instead of reloading, so
    /// there is no second round trip. Prescriptions already in the table keep the PharmacyName they
    /// were loaded with until they are refreshed.
    /// </summary>
    private async Task DeletePharmacy(Guid id)
    {
        // The confirmation text gets the pharmacy's name, or null when the id is not in the loaded
        // list.
        if (!await DialogService.ConfirmDeleteAsync(L, _pharmacies.FirstOrDefault(p => p.Id == id)?.Name)) return;

        // Runs only after the user confirms.
        var result = await PrescribingService.DeletePharmacyAsync(id);
        if (result.Valid)
        {
            // Removes by id in place on the same list the table and the prescription dialog's
            // select read from.
            _pharmacies.RemoveAll(p => p.Id == id);
            // The table and the dialog's select both drop the pharmacy on the next render, since
            // they read the same list.
            Snackbar.Add(L["Deleted"], Severity.Success);
        }
        else
        {
            // On failure the pharmacy stays in the list and the service's error is shown.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// A missing form object or a blank name makes Save do nothing and leaves the form open. This
    /// matches the Required flag on the name field.
    /// </summary>
    private async Task SavePharmacy()
    {
        // The null check covers a Save reached before any Add created the form object; a
        // whitespace-only name also stops here.
        if (_newPharmacy is null || string.IsNullOrWhiteSpace(_newPharmacy.Name))
            return;

        // Sends the current form object; the same object stays referenced by _newPharmacy until
        // the next Add replaces it.
        var result = await PrescribingService.CreatePharmacyAsync(_newPharmacy);
        if (result.Valid)
        {
            // The form is hidden only after the service accepts the pharmacy. On failure it stays
            // open with the input.
            _showPharmacyForm = false;
            // Shown before the list reload, so the user sees success as soon as the create is
            // accepted.
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);

            // Refresh list
            var phResult = await PrescribingService.GetPharmaciesAsync();
            // If this reload fails, the earlier list stays in place and no message is shown, even
            // though the create succeeded.
            if (phResult.Valid)
                _pharmacies = phResult.Response?.ToList() ?? [];
        }
        else
        {
            // On failure the form remains open with what was typed, and the service's error is
            // shown.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Matches exact, case-sensitive status strings. Any other value, including null, falls to
    /// Neutral. The same string is also used as the localization key for the pill label, so a new
    /// status needs both a case here and a resource entry, or it shows with a neutral tone and the
    /// raw key.
    /// </summary>
    private static StatusTone GetPrescriptionStatusTone(string status) => status switch
    {
        "Dispensed" => StatusTone.Success,
        "PartiallyDispensed" => StatusTone.Warning,
        "Sent" => StatusTone.Info,
        "Received" => StatusTone.Brand,
        "Denied" => StatusTone.Danger,
        "Cancelled" => StatusTone.Muted,
        _ => StatusTone.Neutral
    };

#line default
#line hidden
#nullable disable
        /// <summary>
        /// Used only by PrintPrescription to move to the print route.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute]
        private global::Microsoft.AspNetCore.Components.NavigationManager Navigation { get; set; }
        /// <summary>
        /// Localizer for every visible text. It is also passed to the confirmation helpers on
        /// DialogService, so they can build localized confirmation text.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute]
        private global::Microsoft.Extensions.Localization.IStringLocalizer<AppStrings> L { get; set; }
        /// <summary>
        /// Used only through ConfirmCancelAsync and ConfirmDeleteAsync, which return whether the
        /// user agreed.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute]
        private global::MudBlazor.IDialogService DialogService { get; set; }
        /// <summary>
        /// Shows success, warning and error messages after actions; the page shows no other
        /// feedback for failures.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute]
        private global::MudBlazor.ISnackbar Snackbar { get; set; }
        /// <summary>
        /// Used only by SearchPatients for the autocomplete.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute]
        private global::ValmeRex.Services.Interfaces.IPatientService PatientService { get; set; }
        /// <summary>
        /// Handles every prescription and pharmacy call: loading, creating, updating, sending,
        /// cancelling and deleting.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute]
        private global::ValmeRex.Services.Interfaces.IEPrescribingService PrescribingService { get; set; }
        /// <summary>
        /// Read only in NewPrescription, where CurrentUser and its EmployeeId are taken with
        /// null-conditional access, so a missing user leaves PrescribedByEmployeeId null.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute]
        private global::ValmeRex.Shared.UI.Services.AppSessionState Session { get; set; }
    }
}
#pragma warning restore 1591
