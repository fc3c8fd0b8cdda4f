/*
 * Shows a bordered card that lists lab cases the lab case service reports as due on today's date.
 * Each row gives the patient, the localized case type and the lab name, plus a pill marking the
 * case overdue or due today. OnInitializedAsync fetches the data once into a private list, which
 * BuildRenderTree reads. Until the fetch completes, or when it yields nothing, the card renders no
 * markup. A "View all" button links to the lab-cases page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
namespace ValmeRex.Shared.UI.Components.Dental;
public class LabCasesDueCard : ComponentBase {
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    /// <summary>
    /// The service is resolved through the provider rather than injected directly, so the card
    /// still renders when no ILabCaseService is registered, because GetService returns null instead
    /// of throwing.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;
    private List<LabCaseDto> _due = new();
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        // An empty list renders nothing, so no empty section shows while loading or when nothing
        // is due.
        if (_due.Count == 0) return;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-4");
        builder.OpenComponent<Section>(2);
        builder.AddComponentParameter(3, "Title", (string)L["LabWorkDue"]);
        builder.AddComponentParameter(4, "Bordered", true);
        builder.AddAttribute(5, "Actions", (RenderFragment)(actions => {
            actions.OpenComponent<MudButton>(6);
            actions.AddComponentParameter(7, "Href", "lab-cases");
            actions.AddComponentParameter(8, "Variant", Variant.Text);
            actions.AddComponentParameter(9, "Size", Size.Small);
            actions.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, (string)L["ViewAll"])));
            actions.CloseComponent();
        }));
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(list => {
            // Only the first six cases are shown, in the order the service returned them.
            foreach (var labCase in _due.Take(6)) {
                list.OpenComponent<MudStack>(13);
                list.AddComponentParameter(14, "Row", true);
                list.AddComponentParameter(15, "Justify", (Justify?)Justify.SpaceBetween);
                list.AddComponentParameter(16, "AlignItems", (AlignItems?)AlignItems.Center);
                list.AddComponentParameter(17, "Class", "py-1");
                list.AddAttribute(18, "ChildContent", (RenderFragment)(row => {
                    row.OpenComponent<MudText>(19);
                    row.AddComponentParameter(20, "Typo", Typo.body2);
                    row.AddAttribute(21, "ChildContent", (RenderFragment)(line => {
                        line.OpenElement(22, "b");
                        line.AddContent(23, labCase.PatientName);
                        line.CloseElement();
                        line.AddMarkupContent(24, " · ");
                        // The localization key is built from the case type, so a CaseType of Crown
                        // looks up "LabCaseType_Crown".
                        line.AddContent(25, (string)L[$"LabCaseType_{labCase.CaseType}"]);
                        line.AddContent(26, " ");
                        line.AddContent(27, labCase.LabName);
                    }));
                    row.CloseComponent();
                    row.AddMarkupContent(28, "\r\n                    ");
                    row.OpenComponent<StatusPill>(29);
                    // Overdue cases get the danger tone and the "Overdue" label. All other cases
                    // are treated as due today and get the warning tone.
                    row.AddComponentParameter(30, "Tone", labCase.IsOverdue ? StatusTone.Danger : StatusTone.Warning);
                    row.AddComponentParameter(31, "Label", (string)(labCase.IsOverdue ? L["Overdue"] : L["DueToday"]));
                    row.CloseComponent();
                }));
                list.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
    protected override async Task OnInitializedAsync() {
        try {
            // A missing service leaves the list empty, so the card stays hidden.
            var svc = Services.GetService<ILabCaseService>(); if (svc is null) return;
            // A null Response becomes an empty list. Any exception in the call also empties the
            // list, so a failed load hides the card instead of surfacing an error.
            var r = await svc.GetDueAsync(DateTime.Today); _due = r.Response ?? new();
        } catch (Exception) { _due = new(); }
    }
}
