#pragma warning disable 1591

namespace ValmeRex.Shared.UI.Pages.Patient
{
    #line default
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Web.Virtualization;
#nullable restore
#line 2 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
using Microsoft.Extensions.Localization;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
using MudBlazor;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
using ValmeRex.Services.DTOs;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
using ValmeRex.Services.Interfaces;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
using ValmeRex.Data.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
using ValmeRex.Shared.UI.Components.Primitives;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Authorization.Authorize]
    [global::Microsoft.AspNetCore.Authorization.Authorize]
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/patient-merge")]
    public class PatientMerge : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::ValmeRex.Shared.UI.Components.Primitives.PageHeader>(0);
            __builder.AddComponentParameter(1, "Title", 
#nullable restore
#line 10 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
              L["PatientMergeDuplicates"].Value

#line default
#line hidden
#nullable disable
            );
            __builder.CloseComponent();
            __builder.AddMarkupContent(2, "\r\n\r\n");
            __builder.OpenComponent<global::MudBlazor.MudCard>(3);
            __builder.AddAttribute(4, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<global::MudBlazor.MudCardContent>(5);
                __builder2.AddAttribute(6, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<global::ValmeRex.Shared.UI.Components.Primitives.DataTable<DuplicatePatientCandidateDto>>(7);
                    __builder3.AddComponentParameter(8, "Items", 
#nullable restore
#line 13 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                          _duplicates

#line default
#line hidden
#nullable disable
                    );
                    __builder3.AddComponentParameter(9, "Loading", 
#nullable restore
#line 14 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                          _isLoading

#line default
#line hidden
#nullable disable
                    );
                    __builder3.AddComponentParameter(10, "ShowSearch", 
#nullable restore
#line 15 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                                 false

#line default
#line hidden
#nullable disable
                    );
                    __builder3.AddComponentParameter(11, "CountLabel", 
#nullable restore
#line 16 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                                L["SuspectedDuplicates"].Value

#line default
#line hidden
#nullable disable
                    );
                    __builder3.AddComponentParameter(12, "EmptyTitle", 
#nullable restore
#line 17 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                                L["NoDataAvailable"].Value

#line default
#line hidden
#nullable disable
                    );
                    __builder3.AddComponentParameter(13, "EmptyIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M17 20.41L18.41 19 15 15.59 13.59 17 17 20.41zM7.5 8H11v5.59L5.59 19 7 20.41l6-6V8h3.5L12 3.5 7.5 8z\"/>");
                    __builder3.AddComponentParameter(14, "PageSizeOptions", 
#nullable restore
#line 19 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                                         new[] { 10, 25, 50 }

#line default
#line hidden
#nullable disable
                    );
                    __builder3.AddAttribute(15, "HeaderContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<global::MudBlazor.MudTh>(16);
                        __builder4.AddAttribute(17, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
#nullable restore
#line 23 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                        __builder5.AddContent(18, L["Patient1"]);

#line default
#line hidden
#nullable disable
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(19, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudTh>(20);
                        __builder4.AddAttribute(21, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
#nullable restore
#line 24 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                        __builder5.AddContent(22, L["Patient2"]);

#line default
#line hidden
#nullable disable
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(23, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudTh>(24);
                        __builder4.AddAttribute(25, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
#nullable restore
#line 25 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                        __builder5.AddContent(26, L["Confidence"]);

#line default
#line hidden
#nullable disable
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(27, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudTh>(28);
                        __builder4.AddAttribute(29, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
#nullable restore
#line 26 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                        __builder5.AddContent(30, L["MatchFields"]);

#line default
#line hidden
#nullable disable
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(31, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudTh>(32);
                        __builder4.AddAttribute(33, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
#nullable restore
#line 27 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                        __builder5.AddContent(34, L["Status"]);

#line default
#line hidden
#nullable disable
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(35, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudTh>(36);
                        __builder4.AddAttribute(37, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
#nullable restore
#line 28 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                        __builder5.AddContent(38, L["Actions"]);

#line default
#line hidden
#nullable disable
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.AddAttribute(39, "RowTemplate", (global::Microsoft.AspNetCore.Components.RenderFragment<DuplicatePatientCandidateDto>)((context) => (__builder4) => {
                        __builder4.OpenComponent<global::MudBlazor.MudTd>(40);
                        __builder4.AddComponentParameter(41, "DataLabel", 
#nullable restore
#line 32 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                                             L["Patient1"].Value

#line default
#line hidden
#nullable disable
                        );
                        __builder4.AddAttribute(42, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
#nullable restore
#line 33 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                        __builder5.AddContent(43, context.PatientAId);

#line default
#line hidden
#nullable disable
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(44, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudTd>(45);
                        __builder4.AddComponentParameter(46, "DataLabel", 
#nullable restore
#line 34 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                                             L["Patient2"].Value

#line default
#line hidden
#nullable disable
                        );
                        __builder4.AddAttribute(47, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
#nullable restore
#line 35 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                        __builder5.AddContent(48, context.PatientBId);

#line default
#line hidden
#nullable disable
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(49, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudTd>(50);
                        __builder4.AddComponentParameter(51, "DataLabel", 
#nullable restore
#line 36 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                                             L["Confidence"].Value

#line default
#line hidden
#nullable disable
                        );
                        __builder4.AddAttribute(52, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<global::MudBlazor.MudProgressLinear>(53);
                            __builder5.AddComponentParameter(54, "Value", 
#nullable restore
#line 37 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                                               (double)context.ConfidenceScore * 100

#line default
#line hidden
#nullable disable
                            );
                            __builder5.AddComponentParameter(55, "Color", 
#nullable restore
#line 38 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                                   context.ConfidenceScore > 0.9 ? Color.Error : context.ConfidenceScore > 0.7 ? Color.Warning : Color.Info

#line default
#line hidden
#nullable disable
                            );
                            __builder5.CloseComponent();
                            __builder5.AddContent(56, " ");
#nullable restore
#line 40 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                         __builder5.AddContent(57, (context.ConfidenceScore * 100).ToString("F0"));

#line default
#line hidden
#nullable disable
                            __builder5.AddContent(58, "%");
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(59, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudTd>(60);
                        __builder4.AddComponentParameter(61, "DataLabel", 
#nullable restore
#line 42 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                                             L["MatchFields"].Value

#line default
#line hidden
#nullable disable
                        );
                        __builder4.AddAttribute(62, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
#nullable restore
#line 43 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                        __builder5.AddContent(63, context.MatchingFields);

#line default
#line hidden
#nullable disable
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(64, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudTd>(65);
                        __builder4.AddComponentParameter(66, "DataLabel", 
#nullable restore
#line 44 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                                             L["Status"].Value

#line default
#line hidden
#nullable disable
                        );
                        __builder4.AddAttribute(67, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<global::ValmeRex.Shared.UI.Components.Primitives.StatusPill>(68);
                            __builder5.AddComponentParameter(69, "Tone", 
#nullable restore
#line 45 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                                          GetDuplicateStatusTone(context.Status)

#line default
#line hidden
#nullable disable
                            );
                            __builder5.AddComponentParameter(70, "Label", 
#nullable restore
#line 45 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                                                                                        L[context.Status.ToString()].Value

#line default
#line hidden
#nullable disable
                            );
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(71, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudTd>(72);
                        __builder4.AddComponentParameter(73, "DataLabel", 
#nullable restore
#line 46 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                                             L["Actions"].Value

#line default
#line hidden
#nullable disable
                        );
                        __builder4.AddAttribute(74, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
#nullable restore
#line 47 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                             if (context.Status == DuplicateDetectionStatus.Pending)
                            {

#line default
#line hidden
#nullable disable
                                __builder5.OpenComponent<global::MudBlazor.MudButton>(75);
                                __builder5.AddComponentParameter(76, "Variant", global::MudBlazor.Variant.Filled);
                                __builder5.AddComponentParameter(77, "Color", global::MudBlazor.Color.Warning);
                                __builder5.AddComponentParameter(78, "Size", global::MudBlazor.Size.Small);
                                __builder5.AddComponentParameter(79, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 49 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                                                                            () => Merge(context)

#line default
#line hidden
#nullable disable
                                ));
                                __builder5.AddAttribute(80, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
#nullable restore
#line 49 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                                                                                                              __builder6.AddContent(81, L["Merge"]);

#line default
#line hidden
#nullable disable
                                                                                                          }
                                ));
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(82, "\r\n                        ");
                                __builder5.OpenComponent<global::MudBlazor.MudButton>(83);
                                __builder5.AddComponentParameter(84, "Variant", global::MudBlazor.Variant.Text);
                                __builder5.AddComponentParameter(85, "Size", global::MudBlazor.Size.Small);
                                __builder5.AddComponentParameter(86, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 50 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                                                                               () => Dismiss(context.Id)

#line default
#line hidden
#nullable disable
                                ));
                                __builder5.AddAttribute(87, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
#nullable restore
#line 50 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                                                                                                                 __builder6.AddContent(88, L["Dismiss"]);

#line default
#line hidden
#nullable disable
                                                                                                             }
                                ));
                                __builder5.CloseComponent();
#nullable restore
#line 51 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
                            }

#line default
#line hidden
#nullable disable
                        }
                        ));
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
#line 57 "C:\src\ValmeRex.Shared.UI\Pages\Patient\PatientMerge.razor"
 
    List<DuplicatePatientCandidateDto> _duplicates = new();
    bool _isLoading;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IPatientMergeService Service { get; set; } = default!;

    protected override async Task OnInitializedAsync() => await Load();

    private async Task Load()
    {
        _isLoading = true;
        var r = await Service.GetDuplicateCandidatesAsync();
        if (r.Valid && r.Response != null) _duplicates = r.Response.ToList();
        _isLoading = false;
    }

    private async Task Merge(DuplicatePatientCandidateDto dup)
    {
        // Merge retires PatientB into PatientA (survivor)
        var l = await Service.MergePatientsAsync(new PatientMergeLogDto
        {
            SurvivorPatientId = dup.PatientAId,
            RetiredPatientId = dup.PatientBId,
            MergedByEmployeeId = null, // no employee is known here; Guid.Empty would break the Employees foreign key
            Notes = "Merged from duplicate detection"
        });

        if (!l.Valid) { Snackbar.Add(l.GetErrorMessage(), Severity.Error); return; }

        // Then mark the duplicate candidate as Merged
        var resolveResult = await Service.ResolveDuplicateAsync(dup.Id, DuplicateDetectionStatus.Merged);
        if (resolveResult.Valid)
        {
            Snackbar.Add(L["MergeComplete"], Severity.Success); await Load();
        }
        else
        {
            Snackbar.Add(resolveResult.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task Dismiss(Guid id)
    {
        var r = await Service.ResolveDuplicateAsync(id, DuplicateDetectionStatus.NotDuplicate);
        if (r.Valid) { Snackbar.Add(L["Dismissed"], Severity.Success); await Load(); } else Snackbar.Add(r.GetErrorMessage(), Severity.Error);
    }

    private static ValmeRex.Shared.UI.Components.Primitives.StatusTone GetDuplicateStatusTone(DuplicateDetectionStatus status) => status switch
    {
        DuplicateDetectionStatus.Pending => StatusTone.Warning,
        DuplicateDetectionStatus.ConfirmedDuplicate => StatusTone.Danger,
        DuplicateDetectionStatus.Merged => StatusTone.Success,
        _ => StatusTone.Muted
    };
#line default
#line hidden
#nullable disable
    }
}
#pragma warning restore 1591
