/*
 * Renders a diagnosis picker: a search box that offers diagnoses from the lookup service, plus a
 * row of removable chips for the diagnoses already chosen, or a hint text when none are. Picking a
 * hit in the autocomplete only stores it in _selectedDiagnosis; pressing Enter, handled by
 * HandleKeyDown, moves it into SelectedDiagnoses through AddDiagnosis. Adding and removing both
 * change the bound SelectedDiagnoses list in place and then raise SelectedDiagnosesChanged with
 * that same list, so a parent can use two-way binding. Search results leave out any diagnosis
 * whose Id is already selected.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Examination
{
    /// <summary>
    /// Builds its markup in C# through BuildRenderTree instead of a Razor template, and the
    /// injected localizer supplies every visible label.
    /// </summary>
    public class DiagnosisSelector : ComponentBase
    {
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
        [Inject] private ILookupService LookupService { get; set; } = null!;
        
        /// <summary>
        /// The component adds to and removes from this instance directly, so the parent's list has
        /// already changed before the callback runs; entries are kept unique by Id, not by
        /// reference.
        /// </summary>
        [Parameter]
        public List<DiagnosisDto> SelectedDiagnoses { get; set; } = new();
        
        [Parameter] 
        public EventCallback<List<DiagnosisDto>> SelectedDiagnosesChanged { get; set; }
        
        /// <summary>
        /// Holds the current autocomplete pick and is fed back as the autocomplete's Value, so
        /// clearing it in AddDiagnosis also empties the box after an add.
        /// </summary>
        private DiagnosisDto? _selectedDiagnosis;

        /// <summary>
        /// Sequence numbers are fixed literals per call site, which lets Blazor diff the tree
        /// correctly when conditional parts such as the IcdCode span or the description line appear
        /// or vanish.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "Class", "pa-4");
            builder.AddComponentParameter(2, "Elevation", 2);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudText>(4);
                paper.AddComponentParameter(5, "Typo", Typo.subtitle1);
                paper.AddComponentParameter(6, "Class", "mb-2");
                paper.AddComponentParameter(7, "ChildContent", (RenderFragment)(title =>
                {
                    title.AddContent(8, L["Diagnoses"].Value);
                }));
                paper.CloseComponent();

                paper.OpenComponent<MudAutocomplete<DiagnosisDto>>(10);
                paper.AddComponentParameter(11, "Variant", Variant.Outlined);
                paper.AddComponentParameter(12, "Label", L["SearchAndAddDiagnosis"].Value);
                // SearchDiagnoses receives the typed text and the autocomplete's cancellation
                // token, which it passes on to the lookup service.
                paper.AddComponentParameter(13, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<DiagnosisDto>>>(SearchDiagnoses));
                // Shows a diagnosis by Name alone, and an empty string for null, so a cleared pick
                // leaves the box blank.
                paper.AddComponentParameter(14, "ToStringFunc", new Func<DiagnosisDto?, string>(d => d?.Name ?? ""));
                // Clearing the text resets Value to null, which clears _selectedDiagnosis, so
                // Enter on an empty box adds nothing.
                paper.AddComponentParameter(15, "ResetValueOnEmptyText", true);
                paper.AddComponentParameter(16, "CoerceText", false);
                paper.AddComponentParameter(17, "Dense", true);
                paper.AddComponentParameter(18, "Margin", Margin.Dense);
                // Key presses go to HandleKeyDown, which is the only path that adds a diagnosis.
                paper.AddComponentParameter(19, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
                paper.AddComponentParameter(20, "Class", "mb-3");
                paper.AddComponentParameter(21, "Value", _selectedDiagnosis);
                // Only stores the pick; it is not added to the list until Enter is pressed.
                paper.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<DiagnosisDto>(this, value => _selectedDiagnosis = value));
                // Each hit shows the name in bold, the ICD code in parentheses only when it is
                // non-empty, and a caption line for the description only when that is non-empty;
                // for example, Name A with IcdCode B renders as bold A followed by (B).
                paper.AddComponentParameter(23, "ItemTemplate", (RenderFragment<DiagnosisDto>)(diagnosis => item =>
                {
                    item.OpenComponent<MudText>(24);
                    item.AddComponentParameter(25, "Typo", Typo.body2);
                    item.AddComponentParameter(26, "ChildContent", (RenderFragment)(line =>
                    {
                        line.OpenElement(27, "b");
                        line.AddContent(28, diagnosis.Name);
                        line.CloseElement();
                        if (!string.IsNullOrEmpty(diagnosis.IcdCode))
                        {
                            line.OpenElement(29, "span");
                            line.AddAttribute(30, "class", "ms-2 mud-text-secondary");
                            line.AddContent(31, "(");
                            line.AddContent(32, diagnosis.IcdCode);
                            line.AddContent(33, ")");
                            line.CloseElement();
                        }
                    }));
                    item.CloseComponent();

                    if (!string.IsNullOrEmpty(diagnosis.Description))
                    {
                        item.OpenComponent<MudText>(34);
                        item.AddComponentParameter(35, "Typo", Typo.caption);
                        item.AddComponentParameter(36, "Class", "mud-text-secondary");
                        item.AddComponentParameter(37, "ChildContent", (RenderFragment)(description =>
                        {
                            description.AddContent(38, diagnosis.Description);
                        }));
                        item.CloseComponent();
                    }
                }));
                paper.CloseComponent();

                // Shows chips for the current selection, or the localized placeholder text when
                // the list is empty.
                if (SelectedDiagnoses.Any())
                {
                    paper.OpenComponent<MudStack>(39);
                    paper.AddComponentParameter(40, "Row", true);
                    paper.AddComponentParameter(41, "Wrap", Wrap.Wrap);
                    paper.AddComponentParameter(42, "Spacing", 1);
                    paper.AddComponentParameter(43, "ChildContent", (RenderFragment)(stack =>
                    {
                        foreach (var diagnosis in SelectedDiagnoses)
                        {
                            stack.OpenComponent<MudChip<string>>(44);
                            stack.AddComponentParameter(45, "Color", Color.Primary);
                            stack.AddComponentParameter(46, "Size", Size.Small);
                            // Each chip's close handler captures that iteration's diagnosis, so
                            // closing a chip removes exactly the diagnosis it shows.
                            stack.AddComponentParameter(47, "OnClose", EventCallback.Factory.Create<MudChip<string>>(this, () => RemoveDiagnosis(diagnosis)));
                            stack.AddComponentParameter(48, "ChildContent", (RenderFragment)(chip =>
                            {
                                chip.AddContent(49, diagnosis.Name);
                                if (!string.IsNullOrEmpty(diagnosis.IcdCode))
                                {
                                    chip.OpenElement(50, "span");
                                    chip.AddAttribute(51, "class", "ms-1");
                                    chip.AddContent(52, "(");
                                    chip.AddContent(53, diagnosis.IcdCode);
                                    chip.AddContent(54, ")");
                                    chip.CloseElement();
                                }
                            }));
                            stack.CloseComponent();
                        }
                    }));
                    paper.CloseComponent();
                }
                else
                {
                    paper.OpenComponent<MudText>(55);
                    paper.AddComponentParameter(56, "Typo", Typo.caption);
                    paper.AddComponentParameter(57, "Class", "mud-text-secondary");
                    paper.AddComponentParameter(58, "ChildContent", (RenderFragment)(empty =>
                    {
                        empty.AddContent(59, L["NoDiagnosesSelected"].Value);
                    }));
                    paper.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Empty or whitespace text lists all diagnoses, minus the selected ones, capped at the
        /// first 20 left after filtering; any other text is filtered the same way but not capped.
        /// Example: with 25 diagnoses of which the first 3 are selected, an empty search returns
        /// items 4 through 23.
        /// </summary>
        private async Task<IEnumerable<DiagnosisDto>> SearchDiagnoses(string searchTerm, CancellationToken token)
        {
            if (string.IsNullOrWhiteSpace(searchTerm))
                return (await LookupService.GetDiagnosesAsync(token))
                    .Where(d => !SelectedDiagnoses.Any(sd => sd.Id == d.Id))
                    .Take(20);
            
            var results = await LookupService.SearchDiagnosesAsync(searchTerm, token);
            return results.Where(d => !SelectedDiagnoses.Any(sd => sd.Id == d.Id));
        }

        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
            // Enter with nothing picked does nothing.
            if (e.Key == "Enter" && _selectedDiagnosis != null)
            {
                await AddDiagnosis(_selectedDiagnosis);
            }
        }
        /// <summary>
        /// A diagnosis whose Id is already in the list is not added again and raises no callback,
        /// but the pick is cleared in both cases.
        /// </summary>
        private async Task AddDiagnosis(DiagnosisDto diagnosis)
        {
            if (!SelectedDiagnoses.Any(d => d.Id == diagnosis.Id))
            {
                SelectedDiagnoses.Add(diagnosis);
                await SelectedDiagnosesChanged.InvokeAsync(SelectedDiagnoses);
            }
            _selectedDiagnosis = null;
        }
        
        private async Task RemoveDiagnosis(DiagnosisDto diagnosis)
        {
            // Removes the first list item equal to the given diagnosis, which the chip took from
            // this list; the callback below is raised even if nothing was removed.
            SelectedDiagnoses.Remove(diagnosis);
            await SelectedDiagnosesChanged.InvokeAsync(SelectedDiagnoses);
        }
    }
}
