/*
 * A routed page that shows active low-stock alerts in a table and lets the signed-in user run a
 * stock check or acknowledge single alerts. When the component initializes, it calls LoadAlerts,
 * which asks the injected ILowStockAlertService for active alerts and stores them in _alerts.
 * BuildRenderTree binds _alerts to a DataTable inside one tab, all wrapped in a ModuleGuard. Both
 * the toolbar button and the per-row acknowledge button first call the service and then reload, so
 * _alerts is replaced as a whole rather than edited in place. All visible text comes from the
 * injected localizer L.
 */
#pragma warning disable 219, 1591, 1573
#nullable disable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Pages;
namespace ValmeRex.Shared.UI.Pages
{
    /// <summary>
    /// Requires authorization through the app's ASP.NET Core authorization setup before the page at
    /// /low-stock-alerts is shown.
    /// </summary>
    [global::Microsoft.AspNetCore.Authorization.Authorize]
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/low-stock-alerts")]
    public class LowStockAlerts : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Describes the whole component tree for one render. The integer passed to each builder
        /// call is a sequence number Blazor uses to match frames between renders, so every number
        /// must stay a fixed literal, unique within this method. Reusing a number or computing it
        /// at run time would break diffing. Each nested ChildContent lambda gets its own builder,
        /// __builder2 through __builder7, matching the nesting depth.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The entire page body below is handed to ModuleGuard as ChildContent, with the module
            // key "LowStockAlerts". Whether and how that content appears is decided by
            // ModuleGuard, not by this page.
            __builder.OpenComponent<global::ValmeRex.Shared.UI.Components.Layout.ModuleGuard>(0);
            __builder.AddComponentParameter(1, "Module", (object)(
#nullable restore
#line 2 "Pages/LowStockAlerts.razor"
            "LowStockAlerts"

#line default
#line hidden
#nullable disable
            ));
            // Everything the page shows lives inside this fragment, so it is built only when
            // ModuleGuard renders its ChildContent.
            __builder.AddAttribute(2, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                // The header title passes L["LowStockAlerts"].Value, the plain string, rather than
                // the LocalizedString wrapper, because component parameters are assigned as
                // objects.
                __builder2.OpenComponent<ValmeRex.Shared.UI.Components.Primitives.PageHeader>(3);
                __builder2.AddComponentParameter(4, "Title", (object)(
#nullable restore
#line 4 "Pages/LowStockAlerts.razor"
            L["LowStockAlerts"].Value

#line default
#line hidden
#nullable disable
                ));
                // Every OpenComponent here is paired with a CloseComponent at the same nesting
                // level. Dropping one would misattribute every later parameter and child to the
                // wrong component.
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(5, "\r\n");
                // A single MudTabs with one panel holds the table. Elevation 2, rounded corners
                // applied to the container, and the "pa-4" padding class are layout settings for
                // MudBlazor.
                __builder2.OpenComponent<global::MudBlazor.MudTabs>(6);
                __builder2.AddComponentParameter(7, "Elevation", (object)(
#nullable restore
#line 6 "Pages/LowStockAlerts.razor"
     2

#line default
#line hidden
#nullable disable
                ));
                __builder2.AddComponentParameter(8, "Rounded", (object)(
#nullable restore
#line 6 "Pages/LowStockAlerts.razor"
               true

#line default
#line hidden
#nullable disable
                ));
                __builder2.AddComponentParameter(9, "ApplyEffectsToContainer", (object)(
#nullable restore
#line 6 "Pages/LowStockAlerts.razor"
                                                      true

#line default
#line hidden
#nullable disable
                ));
                __builder2.AddComponentParameter(10, "TabPanelsClass", (object)(
#nullable restore
#line 6 "Pages/LowStockAlerts.razor"
                                                                                               "pa-4"

#line default
#line hidden
#nullable disable
                ));
                // The tab panels go in as ChildContent, and this page defines exactly one panel.
                __builder2.AddAttribute(11, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<global::MudBlazor.MudTabPanel>(12);
                    __builder3.AddComponentParameter(13, "Text", (object)(
#nullable restore
#line 7 "Pages/LowStockAlerts.razor"
         L["LowStockAlerts"].Value

#line default
#line hidden
#nullable disable
                    ));
                    // The tab icon is passed as raw SVG markup, which MudBlazor renders directly.
                    __builder3.AddComponentParameter(14, "Icon", (object)(
#nullable restore
#line 7 "Pages/LowStockAlerts.razor"
                               "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 2H4c-1 0-2 .9-2 2v3.01c0 .72.43 1.34 1 1.69V20c0 1.1 1.1 2 2 2h14c.9 0 2-.9 2-2V8.7c.57-.35 1-.97 1-1.69V4c0-1.1-1-2-2-2zm-5 12H9v-2h6v2zm5-7H4V4l16-.02V7z\"/>"

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.AddAttribute(15, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        // The table is generic over LowStockAlertDto, so RowTemplate below
                        // receives each alert as a typed context. On the first render, which can
                        // happen while OnInitializedAsync is still awaiting the service, Items is
                        // still null. After LoadAlerts finishes, it is always a list, possibly
                        // empty.
                        __builder4.OpenComponent<ValmeRex.Shared.UI.Components.Primitives.DataTable<LowStockAlertDto>>(16);
                        __builder4.AddComponentParameter(17, "Items", (object)(
#nullable restore
#line 9 "Pages/LowStockAlerts.razor"
                     _alerts

#line default
#line hidden
#nullable disable
                        ));
                        // Search is turned off, so the table shows every alert the service
                        // returned.
                        __builder4.AddComponentParameter(18, "ShowSearch", (object)(
#nullable restore
#line 10 "Pages/LowStockAlerts.razor"
                         false

#line default
#line hidden
#nullable disable
                        ));
                        __builder4.AddComponentParameter(19, "CountLabel", (object)(
#nullable restore
#line 11 "Pages/LowStockAlerts.razor"
                         L["LowStockAlerts"].Value

#line default
#line hidden
#nullable disable
                        ));
                        // EmptyTitle and EmptyIcon supply the empty-state display, which is what
                        // the user sees when LoadAlerts falls back to an empty list.
                        __builder4.AddComponentParameter(20, "EmptyTitle", (object)(
#nullable restore
#line 12 "Pages/LowStockAlerts.razor"
                          L["NoDataAvailable"].Value

#line default
#line hidden
#nullable disable
                        ));
                        __builder4.AddComponentParameter(21, "EmptyIcon", (object)(
#nullable restore
#line 13 "Pages/LowStockAlerts.razor"
                         "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M5,5h2v3h10V5h2v5h2V5c0-1.1-0.9-2-2-2h-4.18C14.4,1.84,13.3,1,12,1S9.6,1.84,9.18,3H5C3.9,3,3,3.9,3,5v14 c0,1.1,0.9,2,2,2h6v-2H5V5z M12,3c0.55,0,1,0.45,1,1s-0.45,1-1,1s-1-0.45-1-1S11.45,3,12,3z\"/><polygon points=\"21,11.5 15.51,17 12.5,14 11,15.5 15.51,20 22.5,13\"/></g></g>"

#line default
#line hidden
#nullable disable
                        ));
                        // The toolbar holds one filled primary button.
                        // EventCallback.Factory.Create with this as the receiver makes Blazor
                        // re-render this component after the CheckStock task completes, which is
                        // how the reloaded _alerts reach the screen without an explicit
                        // StateHasChanged.
                        __builder4.AddAttribute(22, "ToolbarActions", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<global::MudBlazor.MudButton>(23);
                            __builder5.AddComponentParameter(24, "Variant", (object)global::MudBlazor.Variant.Filled);
                            __builder5.AddComponentParameter(25, "Color", (object)global::MudBlazor.Color.Primary);
                            __builder5.AddComponentParameter(26, "OnClick", (object)global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 16 "Pages/LowStockAlerts.razor"
                                                                                      CheckStock

#line default
#line hidden
#nullable disable
                            ));
                            __builder5.AddAttribute(27, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                // AddContent takes the LocalizedString object itself and renders
                                // it through ToString, which returns the localized value. That is
                                // why no .Value is needed here, unlike in the parameters above.
                                __builder6.AddContent(28, 
#nullable restore
#line 16 "Pages/LowStockAlerts.razor"
                                                    L["CheckStock"]

#line default
#line hidden
#nullable disable
                                );
                            }
                            ));
                            __builder5.CloseComponent();
                        }
                        ));
                        // Defines seven header cells. Their order must match the seven MudTd cells
                        // in RowTemplate, or the columns will be labelled wrongly.
                        __builder4.AddAttribute(29, "HeaderContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<global::MudBlazor.MudTh>(30);
                            __builder5.AddAttribute(31, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                __builder6.AddContent(32, 
#nullable restore
#line 18 "Pages/LowStockAlerts.razor"
                         L["ItemName"]

#line default
#line hidden
#nullable disable
                                );
                            }
                            ));
                            __builder5.CloseComponent();
                            // Only whitespace markup between header cells; it does not affect
                            // layout logic.
                            __builder5.AddMarkupContent(33, "\r\n                ");
                            __builder5.OpenComponent<global::MudBlazor.MudTh>(34);
                            __builder5.AddAttribute(35, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                __builder6.AddContent(36, 
#nullable restore
#line 19 "Pages/LowStockAlerts.razor"
                         L["CurrentQuantity"]

#line default
#line hidden
#nullable disable
                                );
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(37, "\r\n                ");
                            __builder5.OpenComponent<global::MudBlazor.MudTh>(38);
                            __builder5.AddAttribute(39, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                __builder6.AddContent(40, 
#nullable restore
#line 20 "Pages/LowStockAlerts.razor"
                         L["ReorderThreshold"]

#line default
#line hidden
#nullable disable
                                );
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(41, "\r\n                ");
                            __builder5.OpenComponent<global::MudBlazor.MudTh>(42);
                            __builder5.AddAttribute(43, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                __builder6.AddContent(44, 
#nullable restore
#line 21 "Pages/LowStockAlerts.razor"
                         L["Deficit"]

#line default
#line hidden
#nullable disable
                                );
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(45, "\r\n                ");
                            __builder5.OpenComponent<global::MudBlazor.MudTh>(46);
                            __builder5.AddAttribute(47, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                __builder6.AddContent(48, 
#nullable restore
#line 22 "Pages/LowStockAlerts.razor"
                         L["AlertDate"]

#line default
#line hidden
#nullable disable
                                );
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(49, "\r\n                ");
                            __builder5.OpenComponent<global::MudBlazor.MudTh>(50);
                            __builder5.AddAttribute(51, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                __builder6.AddContent(52, 
#nullable restore
#line 23 "Pages/LowStockAlerts.razor"
                         L["Acknowledged"]

#line default
#line hidden
#nullable disable
                                );
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(53, "\r\n                ");
                            __builder5.OpenComponent<global::MudBlazor.MudTh>(54);
                            __builder5.AddAttribute(55, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                __builder6.AddContent(56, 
#nullable restore
#line 24 "Pages/LowStockAlerts.razor"
                         L["Actions"]

#line default
#line hidden
#nullable disable
                                );
                            }
                            ));
                            __builder5.CloseComponent();
                        }
                        ));
                        // The DataTable invokes this template once per item in Items, passing that
                        // LowStockAlertDto as context. Every cell below reads only from that one
                        // row's object.
                        __builder4.AddAttribute(57, "RowTemplate", (global::Microsoft.AspNetCore.Components.RenderFragment<LowStockAlertDto>)((context) => (__builder5) => {
                            __builder5.OpenComponent<global::MudBlazor.MudTd>(58);
                            // Each cell's DataLabel reuses the localized key of its column header,
                            // so the label shown in MudBlazor's stacked small-screen layout
                            // matches the header text.
                            __builder5.AddComponentParameter(59, "DataLabel", (object)(
#nullable restore
#line 29 "Pages/LowStockAlerts.razor"
                          L["ItemName"].Value

#line default
#line hidden
#nullable disable
                            ));
                            __builder5.AddAttribute(60, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                __builder6.AddContent(61, 
#nullable restore
#line 29 "Pages/LowStockAlerts.razor"
                                                  context.ItemName

#line default
#line hidden
#nullable disable
                                );
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(62, "\r\n                ");
                            __builder5.OpenComponent<global::MudBlazor.MudTd>(63);
                            __builder5.AddComponentParameter(64, "DataLabel", (object)(
#nullable restore
#line 30 "Pages/LowStockAlerts.razor"
                          L["CurrentQuantity"].Value

#line default
#line hidden
#nullable disable
                            ));
                            __builder5.AddAttribute(65, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                // CurrentQuantity and ReorderThreshold are rendered as they arrive
                                // from the service, with no formatting applied here.
                                __builder6.AddContent(66, 
#nullable restore
#line 30 "Pages/LowStockAlerts.razor"
                                                  context.CurrentQuantity

#line default
#line hidden
#nullable disable
                                );
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(67, "\r\n                ");
                            __builder5.OpenComponent<global::MudBlazor.MudTd>(68);
                            __builder5.AddComponentParameter(69, "DataLabel", (object)(
#nullable restore
#line 31 "Pages/LowStockAlerts.razor"
                          L["ReorderThreshold"].Value

#line default
#line hidden
#nullable disable
                            ));
                            __builder5.AddAttribute(70, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                __builder6.AddContent(71, 
#nullable restore
#line 31 "Pages/LowStockAlerts.razor"
                                                   context.ReorderThreshold

#line default
#line hidden
#nullable disable
                                );
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(72, "\r\n                ");
                            __builder5.OpenComponent<global::MudBlazor.MudTd>(73);
                            __builder5.AddComponentParameter(74, "DataLabel", (object)(
#nullable restore
#line 32 "Pages/LowStockAlerts.razor"
                          L["Deficit"].Value

#line default
#line hidden
#nullable disable
                            ));
                            __builder5.AddAttribute(75, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                // Deficit is shown inside a small chip coloured Error to make it
                                // stand out. The chip's string type argument is the chip's value
                                // type, not the type of the content shown in it.
                                __builder6.OpenComponent<global::MudBlazor.MudChip<string>>(76);
                                __builder6.AddComponentParameter(77, "Color", (object)global::MudBlazor.Color.Error);
                                __builder6.AddComponentParameter(78, "Size", (object)global::MudBlazor.Size.Small);
                                __builder6.AddAttribute(79, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                    __builder7.AddContent(80, 
#nullable restore
#line 35 "Pages/LowStockAlerts.razor"
                 context.Deficit

#line default
#line hidden
#nullable disable
                                    );
                                }
                                ));
                                __builder6.CloseComponent();
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(81, "\r\n                ");
                            __builder5.OpenComponent<global::MudBlazor.MudTd>(82);
                            __builder5.AddComponentParameter(83, "DataLabel", (object)(
#nullable restore
#line 36 "Pages/LowStockAlerts.razor"
                          L["AlertDate"].Value

#line default
#line hidden
#nullable disable
                            ));
                            __builder5.AddAttribute(84, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                // The "g" format gives the short date followed by the short time,
                                // in the current culture. As a result, the same alert reads
                                // differently for users with different culture settings.
                                __builder6.AddContent(85, 
#nullable restore
#line 36 "Pages/LowStockAlerts.razor"
                                                  context.AlertDate.ToString("g")

#line default
#line hidden
#nullable disable
                                );
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(86, "\r\n                ");
                            __builder5.OpenComponent<global::MudBlazor.MudTd>(87);
                            __builder5.AddComponentParameter(88, "DataLabel", (object)(
#nullable restore
#line 37 "Pages/LowStockAlerts.razor"
                          L["Acknowledged"].Value

#line default
#line hidden
#nullable disable
                            ));
                            __builder5.AddAttribute(89, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                // A read-only checkbox only reflects IsAcknowledged. The user
                                // cannot change it here; acknowledging happens only through the
                                // button in the Actions cell.
                                __builder6.OpenComponent<global::MudBlazor.MudCheckBox<bool>>(90);
                                __builder6.AddComponentParameter(91, "Value", (object)(
#nullable restore
#line 37 "Pages/LowStockAlerts.razor"
                                                                                               context.IsAcknowledged

#line default
#line hidden
#nullable disable
                                ));
                                __builder6.AddComponentParameter(92, "ReadOnly", (object)(
#nullable restore
#line 37 "Pages/LowStockAlerts.razor"
                                                                                                                            true

#line default
#line hidden
#nullable disable
                                ));
                                __builder6.CloseComponent();
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(93, "\r\n                ");
                            __builder5.OpenComponent<global::MudBlazor.MudTd>(94);
                            __builder5.AddComponentParameter(95, "DataLabel", (object)(
#nullable restore
#line 38 "Pages/LowStockAlerts.razor"
                          L["Actions"].Value

#line default
#line hidden
#nullable disable
                            ));
                            __builder5.AddAttribute(96, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
#nullable restore
#line 39 "Pages/LowStockAlerts.razor"
                    // Only unacknowledged alerts get an acknowledge button. For alerts already
                    // acknowledged, the Actions cell renders empty.
                    if (!context.IsAcknowledged)
                    {

#line default
#line hidden
#nullable disable
                        __builder6.OpenComponent<global::MudBlazor.MudIconButton>(97);
                        // The button carries only an icon, so the aria-label below is its only
                        // accessible name.
                        __builder6.AddComponentParameter(98, "Icon", (object)(
#nullable restore
#line 41 "Pages/LowStockAlerts.razor"
                                        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16.17L4.83 12l-1.42 1.41L9 19 21 7l-1.41-1.41z\"/>"

#line default
#line hidden
#nullable disable
                        ));
                        __builder6.AddComponentParameter(99, "Color", (object)global::MudBlazor.Color.Success);
                        __builder6.AddComponentParameter(100, "Size", (object)global::MudBlazor.Size.Small);
                        __builder6.AddComponentParameter(101, "aria-label", (object)
#nullable restore
#line 43 "Pages/LowStockAlerts.razor"
                                                                           L["Acknowledge"]

#line default
#line hidden
#nullable disable
                        );
                        // The lambda captures this row's context, so each button acknowledges its
                        // own alert's Id. Returning the Task lets the EventCallback await the
                        // acknowledge-and-reload before it re-renders.
                        __builder6.AddComponentParameter(102, "OnClick", (object)global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => {
                            #pragma warning disable CS0618
                            // Warning CS0618 is suppressed around this call only.
                            return Acknowledge(context.Id);
                            #pragma warning restore CS0618
                        }
                        ));
                        __builder6.CloseComponent();
#nullable restore
#line 44 "Pages/LowStockAlerts.razor"
                    }

#line default
#line hidden
#nullable disable
                }
                ));
                // Closes the Actions cell. Its content comes from the conditional above, so it is
                // the one cell whose output depends on row data beyond plain display.
                __builder5.CloseComponent();
#nullable restore
#line 46 "Pages/LowStockAlerts.razor"
    }

#line default
#line hidden
#nullable disable
                        ));
                        // Closes the DataTable, then the tab panel, the tabs and ModuleGuard, in
                        // reverse order of opening.
                        __builder4.CloseComponent();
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
#line 49 "Pages/LowStockAlerts.razor"
       
    /// <summary>
    /// The page's only mutable state. It is null until the first LoadAlerts completes, and
    /// afterwards it is replaced with a new list on every load rather than modified.
    /// </summary>
    private List<LowStockAlertDto> _alerts;

    /// <summary>
    /// Runs once per component instance, after the injected properties are set. The first render
    /// can show the table before this await finishes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadAlerts();
    }

    /// <summary>
    /// Fetches the active alerts and rebuilds _alerts. If result.Valid is true, Response is copied
    /// with ToList into a fresh list, so later renders see a stable list even if Response is a lazy
    /// sequence. If Valid is false, _alerts becomes an empty list, so the table shows its empty
    /// state and no error message is displayed. For example, a service reply with Valid false
    /// always leaves zero rows.
    /// </summary>
    private async Task LoadAlerts()
    {
        // This is the only place that reads from the service, so CheckStock and Acknowledge both
        // go through it to update the table.
        var result = await Service.GetActiveAlertsAsync();
        _alerts = result.Valid ? result.Response.ToList() : new List<LowStockAlertDto>();
    }

    /// <summary>
    /// The service is asked to check stock and generate alerts before reloading. This order
    /// matters: reloading first would show the list from before the check. The reload runs whatever
    /// the check call returns.
    /// </summary>
    private async Task CheckStock()
    {
        await Service.CheckAndGenerateAlertsAsync();
        await LoadAlerts();
    }

    /// <summary>
    /// Acknowledges one alert by its Id and then reloads. The row's acknowledged state and whether
    /// the row still appears come from the fresh list the service returns, not from any local
    /// change to the DTO.
    /// </summary>
    private async Task Acknowledge(Guid id)
    {
        await Service.AcknowledgeAlertAsync(id);
        await LoadAlerts();
    }

#line default
#line hidden
#nullable disable

        /// <summary>
        /// The alert service is injected through Blazor's [Inject]. It is set before
        /// OnInitializedAsync runs, and every method in this page uses it.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private ILowStockAlertService Service { get; set; }
        /// <summary>
        /// The localizer is keyed to AppStrings resources and supplies every visible label, title
        /// and button caption on the page.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private IStringLocalizer<ValmeRex.Shared.UI.AppStrings> L { get; set; }
    }
}
#pragma warning restore 1591
