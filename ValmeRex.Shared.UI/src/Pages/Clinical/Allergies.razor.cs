/*
 * Renders an authorized page at /allergies as three tabs, built by hand with RenderTreeBuilder
 * calls rather than Razor markup. The tabs are a patient lookup that shows the chosen patient's
 * allergies, an allergen catalogue and a drug-interaction catalogue, and the whole page is the
 * ChildContent of ModuleGuard. OnInitializedAsync runs LoadData, which fills the two lists that
 * the tables read on every render, together with the shared _isLoading flag. An Add button creates
 * a blank DTO and raises a form flag, and the inline form writes straight into that DTO through
 * ValueChanged callbacks. Save sends the DTO to the allergy service and reloads both lists on
 * success, while Delete asks for confirmation before calling the service and reloading.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Patient;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Pages.Clinical;

/// <summary>
/// Authorization requires an authenticated user before the component renders, and Route makes this
/// class reachable at /allergies even though it has no .razor markup.
/// </summary>
[Authorize]
[Route("/allergies")]
[Authorize]
public class Allergies : ComponentBase
{
    /// <summary>
    /// Each icon constant is raw inner SVG markup handed to a MudBlazor Icon or StartIcon
    /// parameter. The Empty variants go to the tables as EmptyIcon, which is used when a table has
    /// no rows.
    /// </summary>
    private const string PatientAllergiesIcon = "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M10.5,13H8v-3h2.5V7.5h3V10H16v3h-2.5v2.5h-3V13z M12,2L4,5v6.09c0,5.05,3.41,9.76,8,10.91c4.59-1.15,8-5.86,8-10.91V5L12,2 z\"/>";
    private const string AllergensIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M1 21h22L12 2 1 21zm12-3h-2v-2h2v2zm0-4h-2v-4h2v4z\"/>";
    private const string AllergensEmptyIcon = "<path d=\"M1 21h22L12 2 1 21zm12-3h-2v-2h2v2zm0-4h-2v-4h2v4z\"/>";
    private const string InteractionsIcon = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><rect height=\"2\" width=\"12\" x=\"6\" y=\"3\"/><path d=\"M17,6H7C5.9,6,5,6.9,5,8v11c0,1.1,0.9,2,2,2h10c1.1,0,2-0.9,2-2V8C19,6.9,18.1,6,17,6z M16,15h-2.5v2.5h-3V15H8v-3h2.5 V9.5h3V12H16V15z\"/></g></g>";
    private const string InteractionsEmptyIcon = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><path d=\"M10.5,15H8v-3h2.5V9.5h3V12H16v3h-2.5v2.5h-3V15z M19,8v11c0,1.1-0.9,2-2,2H7c-1.1,0-2-0.9-2-2V8c0-1.1,0.9-2,2-2h10 C18.1,6,19,6.9,19,8z M17,8H7v11h10V8z M18,3H6v2h12V3z\"/></g></g>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    /// <summary>
    /// The framework sets these injected services before OnInitializedAsync runs. The default!
    /// initializer only silences nullable warnings.
    /// </summary>
    [Inject] private IDialogService DialogService { get; set; } = default!;
    /// <summary>
    /// Indexing L returns a LocalizedString. It converts implicitly where a helper parameter is
    /// typed string, but it needs an explicit (string) cast where it goes through the object-typed
    /// AddComponentParameter.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IPatientService PatientService { get; set; } = default!;
    [Inject] private IAllergyService AllergyService { get; set; } = default!;

    /// <summary>
    /// LoadData replaces these lists wholesale. They start empty, so the tables can render with no
    /// rows before the first load completes.
    /// </summary>
    private List<AllergenDto> _allergens = [];
    private List<DrugInteractionDto> _interactions = [];
    /// <summary>
    /// Starts true because the first render happens while OnInitializedAsync is still awaiting, so
    /// both tables open in their loading state.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// Only the autocomplete's ValueChanged sets this field. A non-null value switches the patient
    /// tab from the prompt text to PatientAllergiesCard.
    /// </summary>
    private PatientDto? _selectedPatient;
    /// <summary>
    /// An editor form is drawn only while its flag is true and its editing DTO is non-null;
    /// checking the flag alone is not enough.
    /// </summary>
    private bool _showAllergenForm;
    private bool _showInteractionForm;
    /// <summary>
    /// Form inputs write directly into these DTO instances, and the same instance is later passed
    /// to the service on Save.
    /// </summary>
    private AllergenDto? _editingAllergen;
    private DrugInteractionDto? _editingInteraction;

    /// <summary>
    /// Blazor's diffing uses sequence numbers to match render frames between renders, so each
    /// number here is a fixed literal tied to its source position. The helper methods take a base
    /// sequence and add small offsets to it, which means callers must space their base values far
    /// enough apart.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "AllergyManagement");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(page =>
        {
            page.OpenComponent<PageHeader>(3);
            // The cast is needed because AddComponentParameter takes object, so without it the
            // LocalizedString instance itself would be handed to a string-typed Title parameter.
            page.AddComponentParameter(4, "Title", (string)L["Allergies"]);
            page.CloseComponent();

            page.OpenComponent<MudCard>(6);
            page.AddAttribute(7, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(8);
                // The method group BuildTabs converts to a RenderFragment, so it runs with the
                // builder that belongs to the card content.
                card.AddAttribute(9, "ChildContent", (RenderFragment)BuildTabs);
                card.CloseComponent();
            }));
            page.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildTabs(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTabs>(10);
        builder.AddComponentParameter(11, "Elevation", 2);
        builder.AddComponentParameter(12, "Rounded", true);
        builder.AddComponentParameter(13, "ApplyEffectsToContainer", true);
        builder.AddComponentParameter(14, "TabPanelsClass", "pa-4");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(tabs =>
        {
            // AddTabPanel uses base through base+3, so 16, 38 and 190 leave plenty of room. Each
            // content method runs in its own fragment builder, which is why its sequence numbers
            // are independent of these.
            AddTabPanel(tabs, 16, L["PatientAllergies"], PatientAllergiesIcon, BuildPatientAllergiesTab);
            AddTabPanel(tabs, 38, L["Allergens"], AllergensIcon, BuildAllergensTab);
            AddTabPanel(tabs, 190, L["DrugInteractions"], InteractionsIcon, BuildInteractionsTab);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Writes a MudTabPanel at sequence through sequence+3; for example, base 16 produces 16, 17,
    /// 18 and 19 for the panel, Text, Icon and ChildContent.
    /// </summary>
    private static void AddTabPanel(RenderTreeBuilder builder, int sequence, string text, string icon, RenderFragment content)
    {
        builder.OpenComponent<MudTabPanel>(sequence);
        builder.AddComponentParameter(sequence + 1, "Text", text);
        builder.AddComponentParameter(sequence + 2, "Icon", icon);
        builder.AddAttribute(sequence + 3, "ChildContent", content);
        builder.CloseComponent();
    }

    private void BuildPatientAllergiesTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudAutocomplete<PatientDto>>(20);
        builder.AddComponentParameter(21, "Variant", Variant.Outlined);
        builder.AddComponentParameter(22, "Label", (string)L["SearchPatient"]);
        builder.AddComponentParameter(23, "Value", _selectedPatient);
        // MudAutocomplete calls SearchPatients as the user types and passes a CancellationToken
        // that goes on to the patient service.
        builder.AddComponentParameter(24, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
        // A null patient maps to an empty string, so the input box shows nothing rather than
        // failing.
        builder.AddComponentParameter(25, "ToStringFunc", new Func<PatientDto, string>(p => p?.Name ?? string.Empty));
        builder.AddComponentParameter(26, "Dense", true);
        // Clearing the text resets the value to null, which flows through ValueChanged into
        // _selectedPatient and brings back the SelectPatient prompt.
        builder.AddComponentParameter(27, "ResetValueOnEmptyText", true);
        // Because the factory's receiver is this component, it re-renders after the handler runs
        // and the branch below picks up the new patient.
        builder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, p => { _selectedPatient = p; }));
        builder.AddComponentParameter(29, "Class", "mb-4");
        builder.CloseComponent();

        if (_selectedPatient != null)
        {
            builder.OpenComponent<PatientAllergiesCard>(30);
            // Only the Id is handed over, and the card renders that patient's allergies from it.
            builder.AddComponentParameter(31, "PatientId", _selectedPatient.Id);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudText>(32);
            builder.AddComponentParameter(33, "Typo", Typo.body2);
            builder.AddComponentParameter(34, "Color", Color.Secondary);
            builder.AddAttribute(35, "ChildContent", (RenderFragment)(text => text.AddContent(36, (string)L["SelectPatient"])));
            builder.CloseComponent();
        }
    }

    private void BuildAllergensTab(RenderTreeBuilder builder)
    {
        // The form sits above the table in the same tab and appears only while an allergen is
        // being added.
        if (_showAllergenForm && _editingAllergen != null)
        {
            // The Key is the DTO object itself. Each AddAllergen creates a new instance, so every
            // Add presents a different key.
            builder.OpenComponent<RevealOnChange>(42);
            builder.AddComponentParameter(43, "Key", (object)_editingAllergen);
            builder.AddComponentParameter(44, "WhenShown", true);
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(46);
            builder.AddComponentParameter(47, "Class", "pa-4 mb-4");
            builder.AddComponentParameter(48, "Elevation", 2);
            builder.AddAttribute(49, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudGrid>(50);
                paper.AddAttribute(51, "ChildContent", (RenderFragment)(grid =>
                {
                    // All three fields use sm 4, so at the sm breakpoint they share one row of 12
                    // columns; at xs each field takes the full width.
                    AddGridItem(grid, 52, 4, item =>
                        AddTextField(item, 56, L["Name"], _editingAllergen!.Name, value => _editingAllergen!.Name = value, required: true));

                    AddGridItem(grid, 65, 4, item =>
                    {
                        // The stored values are the fixed keys Drug, Food, Environmental and
                        // Other, while the text the user sees is localized.
                        item.OpenComponent<MudSelect<string>>(69);
                        item.AddComponentParameter(70, "Variant", Variant.Outlined);
                        item.AddComponentParameter(71, "Label", (string)L["Category"]);
                        item.AddComponentParameter(72, "Value", _editingAllergen!.Category);
                        item.AddComponentParameter(73, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _editingAllergen!.Category = value; }));
                        item.AddAttribute(74, "ChildContent", (RenderFragment)(select =>
                        {
                            // AddSelectItem uses base through base+3, so spacing the base values
                            // by 5 (75, 80, 85, 90) keeps them from overlapping.
                            AddSelectItem(select, 75, "Drug", L["Drug"]);
                            AddSelectItem(select, 80, "Food", L["Food"]);
                            AddSelectItem(select, 85, "Environmental", L["Environmental"]);
                            AddSelectItem(select, 90, "Other", L["Other"]);
                        }));
                        item.CloseComponent();
                    });

                    AddGridItem(grid, 95, 4, item =>
                        AddTextField(item, 99, L["Description"], _editingAllergen!.Description, value => _editingAllergen!.Description = value));
                }));
                paper.CloseComponent();

                // AddFormButtons uses 105 through 118, which leaves the table's 120 free in the
                // outer builder.
                AddFormButtons(paper, 105,
                    EventCallback.Factory.Create<MouseEventArgs>(this, CancelAllergen),
                    EventCallback.Factory.Create<MouseEventArgs>(this, SaveAllergen));
            }));
            builder.CloseComponent();
        }

        // The table is always rendered, below the form whenever the form is open.
        builder.OpenComponent<DataTable<AllergenDto>>(120);
        builder.AddComponentParameter(121, "Items", (IEnumerable<AllergenDto>)_allergens);
        builder.AddComponentParameter(122, "Loading", _isLoading);
        builder.AddComponentParameter(123, "ShowSearch", false);
        builder.AddComponentParameter(124, "CountLabel", (string)L["Allergens"]);
        builder.AddComponentParameter(125, "EmptyTitle", (string)L["NoDataAvailable"]);
        builder.AddComponentParameter(126, "EmptyIcon", AllergensEmptyIcon);
        builder.AddComponentParameter(127, "PageSizeOptions", new[] { 10, 25, 50 });
        // ToolbarActions and EmptyAction both call AddAllergen, so a user can start an add from
        // the toolbar or from the empty state. AddAddButton uses 129 through 135, which leaves 136
        // free.
        builder.AddAttribute(128, "ToolbarActions", (RenderFragment)(toolbar => AddAddButton(toolbar, 129, AddAllergen)));
        builder.AddAttribute(136, "HeaderContent", (RenderFragment)(header =>
        {
            AddHeaderCell(header, 137, L["Name"]);
            AddHeaderCell(header, 141, L["Category"]);
            AddHeaderCell(header, 145, L["Description"]);
            AddHeaderCell(header, 149, L["Actions"]);
        }));
        // RowTemplate is a RenderFragment<AllergenDto>, so context is the row's item and the
        // delete lambda captures that specific row.
        builder.AddAttribute(152, "RowTemplate", (RenderFragment<AllergenDto>)(context => row =>
        {
            AddCell(row, 153, L["Name"], cell => cell.AddContent(156, context.Name));
            AddCell(row, 158, L["Category"], cell =>
            {
                cell.OpenComponent<MudChip<string>>(161);
                cell.AddComponentParameter(162, "Size", (Size?)Size.Small);
                // The stored category key goes through LocalizerExtensions.Lookup rather than the
                // indexer before it is shown in the chip.
                cell.AddAttribute(163, "ChildContent", (RenderFragment)(chip => chip.AddContent(164, LocalizerExtensions.Lookup(L, context.Category))));
                cell.CloseComponent();
            });
            AddCell(row, 166, L["Description"], cell => cell.AddContent(169, context.Description));
            // The lambda returns DeleteAllergen's Task, so the EventCallback awaits the whole
            // delete before the component re-renders.
            AddCell(row, 171, L["Actions"], cell => AddDeleteButton(cell, 174, () => DeleteAllergen(context)));
        }));
        builder.AddAttribute(181, "EmptyAction", (RenderFragment)(empty => AddAddButton(empty, 182, AddAllergen)));
        builder.CloseComponent();
    }

    private void BuildInteractionsTab(RenderTreeBuilder builder)
    {
        // Works the same way as the allergen form: the form is drawn only while an interaction is
        // being added and its DTO exists.
        if (_showInteractionForm && _editingInteraction != null)
        {
            builder.OpenComponent<RevealOnChange>(194);
            builder.AddComponentParameter(195, "Key", (object)_editingInteraction);
            builder.AddComponentParameter(196, "WhenShown", true);
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(198);
            builder.AddComponentParameter(199, "Class", "pa-4 mb-4");
            builder.AddComponentParameter(200, "Elevation", 2);
            builder.AddAttribute(201, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudGrid>(202);
                paper.AddAttribute(203, "ChildContent", (RenderFragment)(grid =>
                {
                    // The two medication fields use sm 6 and fill the first row. Severity,
                    // description and recommendation use sm 4 each and fill the next row of 12.
                    AddGridItem(grid, 204, 6, item =>
                        AddTextField(item, 208, $"{L["Medication"]} 1", _editingInteraction!.MedicationName1, value => _editingInteraction!.MedicationName1 = value, required: true));

                    AddGridItem(grid, 217, 6, item =>
                        AddTextField(item, 221, $"{L["Medication"]} 2", _editingInteraction!.MedicationName2, value => _editingInteraction!.MedicationName2 = value, required: true));

                    AddGridItem(grid, 230, 4, item =>
                    {
                        // The select is typed to the InteractionSeverity enum, so the chosen value
                        // is stored on the DTO without any string conversion.
                        item.OpenComponent<MudSelect<InteractionSeverity>>(234);
                        item.AddComponentParameter(235, "Variant", Variant.Outlined);
                        item.AddComponentParameter(236, "Label", (string)L["Severity"]);
                        item.AddComponentParameter(237, "Value", _editingInteraction!.Severity);
                        item.AddComponentParameter(238, "ValueChanged", EventCallback.Factory.Create<InteractionSeverity>(this, value => { _editingInteraction!.Severity = value; }));
                        item.AddAttribute(239, "ChildContent", (RenderFragment)(select =>
                        {
                            // Every enum member becomes an option, and its text is the localized
                            // resource keyed by the member's name. All options reuse base 240,
                            // which Blazor accepts for loop output and diffs in order.
                            foreach (var severity in Enum.GetValues<InteractionSeverity>())
                            {
                                AddSelectItem(select, 240, severity, L[severity.ToString()]);
                            }
                        }));
                        item.CloseComponent();
                    });

                    AddGridItem(grid, 245, 4, item =>
                        AddTextField(item, 249, L["Description"], _editingInteraction!.Description, value => _editingInteraction!.Description = value));

                    AddGridItem(grid, 255, 4, item =>
                        AddTextField(item, 259, L["Recommendation"], _editingInteraction!.Recommendation, value => _editingInteraction!.Recommendation = value));
                }));
                paper.CloseComponent();

                // Cancel only clears the flag, which hides the form and leaves the DTO in place;
                // the next AddInteraction replaces that DTO with a fresh instance.
                AddFormButtons(paper, 265,
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showInteractionForm = false; }),
                    EventCallback.Factory.Create<MouseEventArgs>(this, SaveInteraction));
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<DataTable<DrugInteractionDto>>(280);
        builder.AddComponentParameter(281, "Items", (IEnumerable<DrugInteractionDto>)_interactions);
        builder.AddComponentParameter(282, "Loading", _isLoading);
        builder.AddComponentParameter(283, "ShowSearch", false);
        builder.AddComponentParameter(284, "CountLabel", (string)L["DrugInteractions"]);
        builder.AddComponentParameter(285, "EmptyTitle", (string)L["NoDataAvailable"]);
        builder.AddComponentParameter(286, "EmptyIcon", InteractionsEmptyIcon);
        builder.AddComponentParameter(287, "PageSizeOptions", new[] { 10, 25, 50 });
        // Both the toolbar and the empty state call AddInteraction. Sequences 289 through 295 are
        // used by the button, so the header starts at 296.
        builder.AddAttribute(288, "ToolbarActions", (RenderFragment)(toolbar => AddAddButton(toolbar, 289, AddInteraction)));
        builder.AddAttribute(296, "HeaderContent", (RenderFragment)(header =>
        {
            AddHeaderCell(header, 297, $"{L["Medication"]} 1");
            AddHeaderCell(header, 302, $"{L["Medication"]} 2");
            AddHeaderCell(header, 307, L["Severity"]);
            AddHeaderCell(header, 311, L["Description"]);
            AddHeaderCell(header, 315, L["Actions"]);
        }));
        builder.AddAttribute(318, "RowTemplate", (RenderFragment<DrugInteractionDto>)(context => row =>
        {
            AddCell(row, 319, L["Medication"], cell => cell.AddContent(322, context.MedicationName1));
            AddCell(row, 324, L["Medication"], cell => cell.AddContent(327, context.MedicationName2));
            AddCell(row, 329, L["Severity"], cell =>
            {
                cell.OpenComponent<StatusPill>(332);
                // The severity enum is turned into its name, which picks the pill tone through
                // GetInteractionTone and the label through the localizer.
                cell.AddComponentParameter(333, "Tone", GetInteractionTone(context.Severity.ToString()));
                cell.AddComponentParameter(334, "Label", (string)L[context.Severity.ToString()]);
                cell.CloseComponent();
            });
            AddCell(row, 336, L["Description"], cell => cell.AddContent(339, context.Description));
            AddCell(row, 341, L["Actions"], cell => AddDeleteButton(cell, 344, () => DeleteInteraction(context)));
        }));
        builder.AddAttribute(351, "EmptyAction", (RenderFragment)(empty => AddAddButton(empty, 352, AddInteraction)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Every item is full width at xs (12 columns) and takes small columns at sm, using sequence
    /// through sequence+3.
    /// </summary>
    private static void AddGridItem(RenderTreeBuilder builder, int sequence, int small, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", 12);
        builder.AddComponentParameter(sequence + 2, "sm", small);
        builder.AddAttribute(sequence + 3, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Always uses offsets 0, 2, 3, 6 and 7, and adds offsets 1, 4 and 5 only when required is set.
    /// Sequence numbers therefore stay fixed whether or not the optional frames appear. For
    /// example, base 56 uses 56 through 63, and the next grid item starts at 65.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string? value, Action<string> valueChanged, bool required = false)
    {
        builder.OpenComponent<MudTextField<string>>(sequence);
        if (required)
        {
            // On required fields, Immediate pushes the value on every keystroke rather than on
            // blur.
            builder.AddComponentParameter(sequence + 1, "Immediate", true);
        }
        builder.AddComponentParameter(sequence + 2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(sequence + 3, "Label", label);
        if (required)
        {
            builder.AddComponentParameter(sequence + 4, "Required", true);
            builder.AddComponentParameter(sequence + 5, "RequiredError", (string)L["Required"]);
        }
        builder.AddComponentParameter(sequence + 6, "Value", value);
        // Wrapping the Action with this as receiver makes the component re-render after each value
        // update.
        builder.AddComponentParameter(sequence + 7, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
        builder.CloseComponent();
    }

    /// <summary>
    /// The generic form lets one helper serve both the string select and the enum select. T must
    /// match the owning MudSelect's type parameter. It uses sequence through sequence+3.
    /// </summary>
    private static void AddSelectItem<T>(RenderTreeBuilder builder, int sequence, T value, string text)
    {
        builder.OpenComponent<MudSelectItem<T>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", value);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(item => item.AddContent(sequence + 3, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws a right-aligned div holding Cancel then Save, using offsets 0 through 13. For example,
    /// base 265 uses 265 through 278, which leaves the table's 280 free.
    /// </summary>
    private void AddFormButtons(RenderTreeBuilder builder, int sequence, EventCallback<MouseEventArgs> onCancel, EventCallback<MouseEventArgs> onSave)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "d-flex justify-end mt-4");

        builder.OpenComponent<MudButton>(sequence + 2);
        builder.AddComponentParameter(sequence + 3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(sequence + 4, "OnClick", onCancel);
        builder.AddComponentParameter(sequence + 5, "Class", "me-2");
        builder.AddAttribute(sequence + 6, "ChildContent", (RenderFragment)(button => button.AddContent(sequence + 7, (string)L["Cancel"])));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(sequence + 8);
        builder.AddComponentParameter(sequence + 9, "Variant", Variant.Filled);
        builder.AddComponentParameter(sequence + 10, "Color", Color.Primary);
        builder.AddComponentParameter(sequence + 11, "OnClick", onSave);
        builder.AddAttribute(sequence + 12, "ChildContent", (RenderFragment)(button => button.AddContent(sequence + 13, (string)L["Save"])));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Uses offsets 0 through 6. The Action is wrapped in an EventCallback on this component, so
    /// the re-render that follows the click shows the newly opened form.
    /// </summary>
    private void AddAddButton(RenderTreeBuilder builder, int sequence, Action onClick)
    {
        builder.OpenComponent<MudButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "Variant", Variant.Filled);
        builder.AddComponentParameter(sequence + 2, "Color", Color.Primary);
        builder.AddComponentParameter(sequence + 3, "StartIcon", AddIcon);
        builder.AddComponentParameter(sequence + 4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(sequence + 5, "ChildContent", (RenderFragment)(button => button.AddContent(sequence + 6, (string)L["Add"])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Writes a MudTh at sequence through sequence+2.
    /// </summary>
    private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(cell => cell.AddContent(sequence + 2, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// DataLabel gives the cell its label in MudBlazor's stacked small-screen layout. Uses sequence
    /// through sequence+2.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, string label, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddComponentParameter(sequence + 1, "DataLabel", label);
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses offsets 0 through 6. onClick is a Func&lt;Task&gt;, so the callback awaits the confirm,
    /// delete and reload before the component re-renders.
    /// </summary>
    private void AddDeleteButton(RenderTreeBuilder builder, int sequence, Func<Task> onClick)
    {
        builder.OpenComponent<MudIconButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "Icon", DeleteIcon);
        builder.AddComponentParameter(sequence + 2, "Size", Size.Small);
        builder.AddComponentParameter(sequence + 3, "Color", Color.Error);
        builder.AddComponentParameter(sequence + 4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddComponentParameter(sequence + 5, "aria-label", (string)L["Delete"]);
        builder.AddComponentParameter(sequence + 6, "title", (string)L["Delete"]);
        builder.CloseComponent();
    }

    /// <summary>
    /// The first render happens while this await is pending, and Blazor renders again once LoadData
    /// completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    /// <summary>
    /// Loads allergens and then interactions, one after the other. A list is replaced only when its
    /// result is Valid and has a non-null Response; otherwise the previous contents stay. The
    /// finally block clears _isLoading even if a call throws, and the exception still propagates to
    /// the caller.
    /// </summary>
    private async Task LoadData()
    {
        _isLoading = true;
        try
        {
            var allergensResult = await AllergyService.GetAllAllergensAsync();
            if (allergensResult.Valid && allergensResult.Response != null)
            {
                _allergens = allergensResult.Response.ToList();
            }

            var interactionsResult = await AllergyService.GetAllInteractionsAsync();
            if (interactionsResult.Valid && interactionsResult.Response != null)
            {
                _interactions = interactionsResult.Response.ToList();
            }
        }
        finally
        {
            _isLoading = false;
        }
    }

    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        // A null search text becomes an empty string before the call. An invalid result yields an
        // empty array, so the autocomplete shows no options.
        var result = await PatientService.SearchPatientsAsync(value ?? "", ct);
        return result.Valid ? result.Response! : Array.Empty<PatientDto>();
    }

    private void AddAllergen()
    {
        // A new instance gives the form empty fields and a new RevealOnChange key.
        _editingAllergen = new AllergenDto();
        _showAllergenForm = true;
    }

    private void CancelAllergen()
    {
        // Clearing both fields hides the form and drops whatever the user had entered.
        _editingAllergen = null;
        _showAllergenForm = false;
    }

    private async Task SaveAllergen()
    {
        // Returns without any message when the name is null, empty or only whitespace, such as "
        // ", so the form stays open as it is.
        if (_editingAllergen == null || string.IsNullOrWhiteSpace(_editingAllergen.Name))
            return;

        var result = await AllergyService.CreateAllergenAsync(_editingAllergen);
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            // On success the form closes and both lists reload, so the new allergen appears in the
            // table.
            _showAllergenForm = false;
            await LoadData();
        }
        else
        {
            // On failure the form stays open with the user's input and the service's error message
            // is shown.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task DeleteAllergen(AllergenDto item)
    {
        // The confirmation shows the allergen's name. Declining returns before any service call is
        // made.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, item.Name)) return;

        var result = await AllergyService.DeleteAllergenAsync(item.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
            // The table reloads only after a successful delete; a failure leaves the list as it
            // was and shows the error.
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private void AddInteraction()
    {
        // A fresh instance gives the interaction form empty fields and a new RevealOnChange key.
        _editingInteraction = new DrugInteractionDto();
        _showInteractionForm = true;
    }

    private async Task SaveInteraction()
    {
        // Only a missing DTO stops the save here, so empty medication names are sent to the
        // service unchanged.
        if (_editingInteraction == null)
            return;

        var result = await AllergyService.CreateInteractionAsync(_editingInteraction);
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _showInteractionForm = false;
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task DeleteInteraction(DrugInteractionDto item)
    {
        // The confirmation text joins both medication names, for example "A + B".
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, item.MedicationName1 + " + " + item.MedicationName2)) return;

        var result = await AllergyService.DeleteInteractionAsync(item.Id.Value);
        if (result.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
            // Both lists reload after a successful delete, which refreshes the interaction table.
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Matches on the enum member's name: Contraindicated and Major map to Danger, Moderate maps to
    /// Warning, and any other name maps to Info. Renaming an enum member would therefore move it to
    /// Info.
    /// </summary>
    private StatusTone GetInteractionTone(string severity) => severity switch
    {
        "Contraindicated" => StatusTone.Danger,
        "Major" => StatusTone.Danger,
        "Moderate" => StatusTone.Warning,
        _ => StatusTone.Info
    };
}
