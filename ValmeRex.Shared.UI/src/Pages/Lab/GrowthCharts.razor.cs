/*
 * Runs a patient growth-measurement page: the user picks a patient in an autocomplete, that
 * patient's measurements load into a list, and the page renders summary cards for the newest
 * measurement plus a paged table. Users can also add a measurement through an inline form, delete
 * one after a confirmation, or navigate to a print route. Every render reads the shared fields
 * _measurements, _selectedPatient, _createDto, _showForm and _isLoading; the event handlers change
 * them and then reload from GrowthChartService. Add and Print need a selected patient first; the
 * form appears only after AddMeasurement has created a DTO and set _showForm.
 */
#pragma warning disable CS0141 // The 'file' modifier can be used instead of internal
#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // The literal 0 is never used
#pragma warning disable CS0414 // The field is assigned but its value is never used
#pragma warning disable CS0436 // Type conflicts with imported type
#pragma warning disable CS1570 // XML comment has badly formed XML
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
#pragma warning disable CS1762 // Argument 1: cannot convert from method group to non-delegate type 'object'
#pragma warning disable CS8073 // The result of the expression is always 'false' since a value of type 'Nullable<double>' is never equal to 'null' of type 'Nullable<double>'
#pragma warning disable CS8113 // Element is declared as nullable but is never assigned a non-null value.
#pragma warning disable CS8601 // Possible null reference assignment.
#pragma warning disable CS8602 // Dereference of a possibly null reference.
#pragma warning disable CS8604 // Possible null reference argument for parameter 'items' in 'void PageHistoryState.SetItems(IEnumerable<object?> items)'.
#pragma warning disable CS8618 // Non-nullable field '_measurements' must contain a value when exiting constructor. Consider declaring it as nullable.
#pragma warning disable CS8629 // Nullable value type may be null.
#pragma warning disable CS8631 // The type cannot be used as type parameter 'TItem' in the generic type or method 'MudAutocomplete<T>'. Nullability of type argument doesn't match 'notnull' constraint.
#pragma warning disable CS8633 // Nullability in constraints for type parameter '' of method '' doesn't match the constraints for type parameter '' of interface method ''. Consider using an explicit interface implementation instead.
#pragma warning disable CS8767 // Nullability of reference types in type of parameter doesn't match implicitly implemented member (possibly because of nullability attributes).
#pragma warning disable CS9113 // Parameter is unread.
#pragma warning disable BL0005
namespace ValmeRex.Shared.UI.Pages.Lab
{
    using ValmeRex.Shared.UI;
    using ValmeRex.Shared.UI.Components;
    using ValmeRex.Shared.UI.Components.Primitives;
    using ValmeRex.Shared.UI.Services;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Web.Virtualization;
    using Microsoft.Extensions.Localization;
    using MudBlazor;
    using ValmeRex.Services;
    using ValmeRex.Services.Interfaces;
    using ValmeRex.Services.DTOs;
    /// <summary>
    /// No policy or roles are given, so access uses the default authorization policy; the route
    /// maps the page to /growth-charts.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Route("/growth-charts")]
    public class GrowthCharts : ComponentBase
    {
        /// <summary>
        /// Every visible caption except the literal "BMI" card label and the unit suffixes is
        /// looked up through this localizer.
        /// </summary>
        [Inject] IStringLocalizer<AppStrings> L { get; set; } = null!;
        [Inject] NavigationManager Navigation { get; set; } = null!;
        [Inject] IDialogService DialogService { get; set; } = null!;
        [Inject] ISnackbar Snackbar { get; set; } = null!;
        [Inject] IPatientService PatientService { get; set; } = null!;
        [Inject] IGrowthChartService GrowthChartService { get; set; } = null!;

        /// <summary>
        /// Holds the selected patient's measurements and starts empty. It is replaced as a whole on
        /// load or deselection, never edited in place, and its emptiness hides the summary and
        /// disables Print.
        /// </summary>
        private List<GrowthMeasurementDto> _measurements = new();
        /// <summary>
        /// Set only for the duration of LoadMeasurements and passed to the table's Loading
        /// parameter.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// The form renders only when this is true and _createDto is non-null. Cancel clears just
        /// this flag, leaving the old DTO in place until the next AddMeasurement replaces it.
        /// </summary>
        private bool _showForm;
        private GrowthMeasurementCreateDto? _createDto;
        /// <summary>
        /// While null, Add and Print are disabled. Handlers that dereference it with "!" depend on
        /// that.
        /// </summary>
        private PatientDto? _selectedPatient;

        /// <summary>
        /// The literal sequence numbers let Blazor's diff match frames between renders, so each
        /// must stay fixed for its code position rather than be computed. The page body is a header
        /// followed by a card whose content comes from BuildContent.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddComponentParameter(1, "Title", L["GrowthCharts"].Value);
            builder.CloseComponent();

            builder.OpenComponent<MudCard>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(5);
                card.AddAttribute(6, "ChildContent", (RenderFragment)BuildContent);
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Stacks the optional form, then the optional summary grid, then the table, in that order
        /// on every render.
        /// </summary>
        private void BuildContent(RenderTreeBuilder builder)
        {
            if (_showForm && _createDto is not null)
                BuildMeasurementForm(builder);

            // This guard is required because BuildSummary calls First(), which throws on an empty
            // sequence.
            if (_measurements.Any())
            {
                builder.OpenComponent<MudGrid>(95);
                builder.AddComponentParameter(96, "Class", "mb-4");
                builder.AddAttribute(97, "ChildContent", (RenderFragment)BuildSummary);
                builder.CloseComponent();
            }

            BuildMeasurementTable(builder);
        }

        /// <summary>
        /// Runs only when BuildContent has checked that _createDto is non-null. The setter lambdas
        /// capture the field rather than a local, so they write into whichever DTO is current when
        /// the user types.
        /// </summary>
        private void BuildMeasurementForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RevealOnChange>(7);
            builder.AddComponentParameter(8, "WhenShown", true);
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(10);
            builder.AddComponentParameter(11, "Class", "pa-4 mb-4");
            builder.AddComponentParameter(12, "Elevation", 2);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudText>(14);
                paper.AddComponentParameter(15, "Typo", Typo.subtitle1);
                paper.AddComponentParameter(16, "Class", "mb-4");
                paper.AddAttribute(17, "ChildContent", (RenderFragment)(text => text.AddContent(18, L["NewMeasurement"].Value)));
                paper.CloseComponent();

                paper.OpenComponent<MudGrid>(20);
                paper.AddAttribute(21, "ChildContent", (RenderFragment)(grid =>
                {
                    // Each field caps input at its max, for example 500 for weight in kg. The
                    // setter writes back into the DTO, and the next render passes the stored value
                    // in again, keeping field and DTO in step.
                    BuildNumericField(grid, L["WeightKgLabel"].Value, 500, "kg", _createDto.WeightKg, v => _createDto.WeightKg = v);
                    BuildNumericField(grid, L["HeightCm"].Value, 250, "cm", _createDto.HeightCm, v => _createDto.HeightCm = v);
                    BuildNumericField(grid, L["HeadCircumference"].Value, 100, "cm", _createDto.HeadCircumferenceCm, v => _createDto.HeadCircumferenceCm = v);

                    grid.OpenComponent<MudItem>(70);
                    grid.AddComponentParameter(71, "xs", 12);
                    grid.AddComponentParameter(72, "sm", 3);
                    grid.AddAttribute(73, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(74);
                        item.AddComponentParameter(75, "Variant", Variant.Outlined);
                        item.AddComponentParameter(76, "Label", L["Notes"].Value);
                        item.AddComponentParameter(77, "Value", _createDto.Notes);
                        // The component is passed as the callback receiver, so Blazor re-renders
                        // this page after each change.
                        item.AddComponentParameter(78, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _createDto.Notes = v));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                paper.CloseComponent();

                paper.OpenElement(80, "div");
                paper.AddAttribute(81, "class", "d-flex justify-end mt-4");

                paper.OpenComponent<MudButton>(82);
                paper.AddComponentParameter(83, "Variant", Variant.Outlined);
                // Hides the form without clearing _createDto. Typed values only disappear because
                // AddMeasurement builds a fresh DTO next time.
                paper.AddComponentParameter(84, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showForm = false));
                paper.AddComponentParameter(85, "Class", "me-2");
                paper.AddAttribute(86, "ChildContent", (RenderFragment)(text => text.AddContent(87, L["Cancel"].Value)));
                paper.CloseComponent();

                paper.OpenComponent<MudButton>(89);
                paper.AddComponentParameter(90, "Variant", Variant.Filled);
                paper.AddComponentParameter(91, "Color", Color.Primary);
                // SaveMeasurement closes the form itself, and only on success.
                paper.AddComponentParameter(92, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveMeasurement));
                paper.AddAttribute(93, "ChildContent", (RenderFragment)(text => text.AddContent(94, L["Save"].Value)));
                paper.CloseComponent();

                paper.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds a nullable numeric input limited to the range 0 to max, stepping by 0.1 and shown
        /// with one decimal. For example, 12.34 displays as "12.3". An emptied field yields null
        /// through setValue. The value argument is read once per render, while setValue is called
        /// on each edit.
        /// </summary>
        private void BuildNumericField(RenderTreeBuilder builder, string label, double max, string unit, double? value, Action<double?> setValue)
        {
            builder.OpenComponent<MudItem>(22);
            builder.AddComponentParameter(23, "xs", 12);
            builder.AddComponentParameter(24, "sm", 3);
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudNumericField<double?>>(26);
                item.AddComponentParameter(27, "Variant", Variant.Outlined);
                item.AddComponentParameter(28, "Label", label);
                item.AddComponentParameter(29, "Min", (double?)0d);
                item.AddComponentParameter(30, "Max", (double?)max);
                item.AddComponentParameter(31, "Step", (double?)0.1);
                item.AddComponentParameter(32, "Format", "F1");
                item.AddComponentParameter(33, "Adornment", Adornment.End);
                item.AddComponentParameter(34, "AdornmentText", unit);
                item.AddComponentParameter(35, "Value", value);
                item.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<double?>(this, setValue));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Picks the newest measurement by MeasurementDate. For measurements on days 1, 30 and 12,
        /// the cards show the day-30 values. LINQ ordering is stable, so among equal dates the one
        /// earliest in the list wins.
        /// </summary>
        private void BuildSummary(RenderTreeBuilder builder)
        {
            var latest = _measurements.OrderByDescending(m => m.MeasurementDate).First();

            // A null weight or height produces a null value, yet the unit suffix is still
            // appended. BMI passes a null unit, so nothing follows its number.
            BuildSummaryCard(builder, Icons.Material.Filled.MonitorWeight, Color.Primary, latest.WeightKg?.ToString("F1"), " kg", L["Weight"].Value);
            BuildSummaryCard(builder, Icons.Material.Filled.Height, Color.Secondary, latest.HeightCm?.ToString("F1"), " cm", L["Height"].Value);
            BuildSummaryCard(builder, Icons.Material.Filled.FitnessCenter, Color.Info, latest.Bmi?.ToString("F1"), null, "BMI");
            // AgeMonths is not nullable here, so this card always shows a number followed by "
            // mo".
            BuildSummaryCard(builder, Icons.Material.Filled.Cake, Color.Warning, latest.AgeMonths.ToString(), " mo", L["Age"].Value);
        }

        /// <summary>
        /// Each card takes 6 of the grid's 12 columns on extra-small screens and 3 from small up,
        /// so the four cards sit two per row or all in one row.
        /// </summary>
        private static void BuildSummaryCard(RenderTreeBuilder builder, string icon, Color color, string? value, string? unit, string label)
        {
            builder.OpenComponent<MudItem>(98);
            builder.AddComponentParameter(99, "xs", 6);
            builder.AddComponentParameter(100, "sm", 3);
            builder.AddAttribute(101, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudPaper>(102);
                item.AddComponentParameter(103, "Class", "pa-3 text-center");
                item.AddComponentParameter(104, "Elevation", 2);
                item.AddAttribute(105, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudIcon>(106);
                    paper.AddComponentParameter(107, "Icon", icon);
                    paper.AddComponentParameter(108, "Size", Size.Large);
                    paper.AddComponentParameter(109, "Color", color);
                    paper.CloseComponent();

                    paper.OpenComponent<MudText>(110);
                    paper.AddComponentParameter(111, "Typo", Typo.h6);
                    paper.AddAttribute(112, "ChildContent", (RenderFragment)(text =>
                    {
                        // A null value adds no text, and the unit is added only when one was
                        // passed.
                        text.AddContent(113, value);
                        if (unit is not null)
                            text.AddContent(114, unit);
                    }));
                    paper.CloseComponent();

                    paper.OpenComponent<MudText>(115);
                    paper.AddComponentParameter(116, "Typo", Typo.caption);
                    paper.AddAttribute(117, "ChildContent", (RenderFragment)(text => text.AddContent(118, label)));
                    paper.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Feeds the current list and loading flag into DataTable, turns off its built-in search,
        /// and fills its slots. The patient picker goes into Filters, the Add and Print buttons
        /// into the toolbar, and a seven-column layout into header and rows.
        /// </summary>
        private void BuildMeasurementTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataTable<GrowthMeasurementDto>>(192);
            builder.AddComponentParameter(193, "Items", (IEnumerable<GrowthMeasurementDto>)_measurements);
            builder.AddComponentParameter(194, "Loading", _isLoading);
            builder.AddComponentParameter(195, "ShowSearch", false);
            builder.AddComponentParameter(196, "CountLabel", L["GrowthCharts"].Value);
            builder.AddComponentParameter(197, "EmptyTitle", L["NoDataAvailable"].Value);
            builder.AddComponentParameter(198, "EmptyIcon", Icons.Material.Filled.ShowChart);
            builder.AddComponentParameter(199, "PageSizeOptions", new[] { 10, 25, 50 });

            builder.AddAttribute(200, "Filters", (RenderFragment)(filters =>
            {
                filters.OpenComponent<MudAutocomplete<PatientDto>>(201);
                filters.AddComponentParameter(202, "Variant", Variant.Outlined);
                filters.AddComponentParameter(203, "Label", L["SearchByPatient"].Value);
                filters.AddComponentParameter(204, "Value", _selectedPatient);
                // Lookups go through SearchPatients. ToStringFunc tolerates a null patient by
                // returning an empty string.
                filters.AddComponentParameter(205, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
                filters.AddComponentParameter(206, "ToStringFunc", new Func<PatientDto, string>(p => p?.Name ?? ""));
                // With this on, clearing the text resets the selection. OnPatientSelected handles
                // the resulting null by emptying the list and hiding the form.
                filters.AddComponentParameter(207, "ResetValueOnEmptyText", true);
                filters.AddComponentParameter(208, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
                filters.AddComponentParameter(209, "Margin", Margin.Dense);
                filters.AddComponentParameter(210, "Style", "min-width:220px;");
                filters.CloseComponent();
            }));

            builder.AddAttribute(211, "ToolbarActions", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudButton>(212);
                toolbar.AddComponentParameter(213, "Variant", Variant.Filled);
                toolbar.AddComponentParameter(214, "Color", Color.Primary);
                toolbar.AddComponentParameter(215, "StartIcon", Icons.Material.Filled.Add);
                toolbar.AddComponentParameter(216, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddMeasurement));
                // This disabling is what lets AddMeasurement dereference _selectedPatient with
                // "!".
                toolbar.AddComponentParameter(217, "Disabled", _selectedPatient is null);
                toolbar.AddAttribute(218, "ChildContent", (RenderFragment)(text => text.AddContent(219, L["AddMeasurement"].Value)));
                toolbar.CloseComponent();

                toolbar.OpenComponent<MudButton>(221);
                toolbar.AddComponentParameter(222, "Variant", Variant.Outlined);
                toolbar.AddComponentParameter(223, "Color", Color.Primary);
                toolbar.AddComponentParameter(224, "StartIcon", Icons.Material.Filled.Print);
                toolbar.AddComponentParameter(225, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintGrowthChart));
                // Print needs both a patient and at least one loaded measurement.
                toolbar.AddComponentParameter(226, "Disabled", _selectedPatient is null || !_measurements.Any());
                toolbar.AddAttribute(227, "ChildContent", (RenderFragment)(text => text.AddContent(228, L["Print"].Value)));
                toolbar.CloseComponent();
            }));

            builder.AddAttribute(229, "HeaderContent", (RenderFragment)(header =>
            {
                // These seven headers must stay in the same order as the seven cells built in
                // RowTemplate, or the columns will misalign.
                BuildHeaderCell(header, L["Date"].Value, null);
                BuildHeaderCell(header, L["Age"].Value, " (mo)");
                BuildHeaderCell(header, L["Weight"].Value, " (kg)");
                BuildHeaderCell(header, L["Height"].Value, " (cm)");
                BuildHeaderCell(header, L["HeadCircumference"].Value, " (cm)");
                BuildHeaderCell(header, L["BMI"].Value, null);
                BuildHeaderCell(header, L["Actions"].Value, null);
            }));

            // Called once per measurement with that row as context. The date is formatted as
            // day/month/year, and null numeric values render as empty cells because the ?. yields
            // null content.
            builder.AddAttribute(261, "RowTemplate", (RenderFragment<GrowthMeasurementDto>)(context => row =>
            {
                BuildCell(row, L["Date"].Value, context.MeasurementDate.ToString("dd/MM/yyyy"));
                BuildCell(row, L["Age"].Value, context.AgeMonths.ToString());
                BuildCell(row, L["Weight"].Value, context.WeightKg?.ToString("F1"));
                BuildCell(row, L["Height"].Value, context.HeightCm?.ToString("F1"));
                BuildCell(row, L["HeadCircumference"].Value, context.HeadCircumferenceCm?.ToString("F1"));
                BuildCell(row, L["BMI"].Value, context.Bmi?.ToString("F1"));

                row.OpenComponent<MudTd>(292);
                row.AddComponentParameter(293, "DataLabel", L["Actions"].Value);
                row.AddAttribute(294, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudIconButton>(295);
                    cell.AddComponentParameter(296, "aria-label", L["Delete"].Value);
                    cell.AddComponentParameter(297, "title", L["Delete"].Value);
                    cell.AddComponentParameter(298, "Icon", Icons.Material.Filled.Delete);
                    cell.AddComponentParameter(299, "Size", Size.Small);
                    cell.AddComponentParameter(300, "Color", Color.Error);
                    // The lambda captures this row's context, so each button deletes its own
                    // measurement.
                    cell.AddComponentParameter(301, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteMeasurement(context)));
                    cell.CloseComponent();
                }));
                row.CloseComponent();
            }));

            builder.CloseComponent();
        }

        /// <summary>
        /// Appends the optional unit suffix to the title, for example "Weight" plus " (kg)" becomes
        /// "Weight (kg)".
        /// </summary>
        private static void BuildHeaderCell(RenderTreeBuilder builder, string title, string? suffix)
        {
            builder.OpenComponent<MudTh>(230);
            builder.AddAttribute(231, "ChildContent", (RenderFragment)(cell =>
            {
                cell.AddContent(232, title);
                if (suffix is not null)
                    cell.AddContent(233, suffix);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// DataLabel is passed so the table can label each value when rows collapse on small
        /// screens. A null content renders an empty cell.
        /// </summary>
        private static void BuildCell(RenderTreeBuilder builder, string label, string? content)
        {
            builder.OpenComponent<MudTd>(262);
            builder.AddComponentParameter(263, "DataLabel", label);
            builder.AddAttribute(264, "ChildContent", (RenderFragment)(cell => cell.AddContent(265, content)));
            builder.CloseComponent();
        }

        /// <summary>
        /// A blank or whitespace term returns an empty result without calling the service. An
        /// invalid result or a null Response also yields an empty array, so the autocomplete never
        /// receives null. The token is passed on so a superseded search can be cancelled.
        /// </summary>
        private async Task<IEnumerable<PatientDto>> SearchPatients(string term, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(term))
                return Array.Empty<PatientDto>();
            var result = await PatientService.SearchPatientsAsync(term, ct);
            if (!result.Valid)
                return Array.Empty<PatientDto>();
            return result.Response ?? Array.Empty<PatientDto>();
        }

        /// <summary>
        /// Stores the selection first, so the toolbar buttons reflect it on the next render. A
        /// patient triggers a reload, while null clears the list and hides the form.
        /// </summary>
        private async Task OnPatientSelected(PatientDto? patient)
        {
            _selectedPatient = patient;
            if (patient is not null)
            {
                await LoadMeasurements(patient.Id);
            }
            else
            {
                _measurements = new();
                _showForm = false;
            }
        }

        /// <summary>
        /// Because this runs inside an event callback, the page can re-render while the service
        /// call is pending and show the table's loading state. The finally block clears the flag
        /// even if the call throws. An invalid result or a null Response leaves the previous list
        /// untouched, and ToList gives the page its own list.
        /// </summary>
        private async Task LoadMeasurements(Guid patientId)
        {
            _isLoading = true;
            try
            {
                var result = await GrowthChartService.GetPatientMeasurementsAsync(patientId);
                if (result.Valid && result.Response is not null)
                    _measurements = result.Response.ToList();
            }
            finally { _isLoading = false; }
        }

        /// <summary>
        /// Discards any earlier form input by creating a new DTO bound to the selected patient's
        /// Id. The "!" relies on the Add button being disabled while no patient is selected.
        /// </summary>
        private void AddMeasurement()
        {
            _createDto = new GrowthMeasurementCreateDto { PatientId = _selectedPatient!.Id };
            _showForm = true;
        }

        /// <summary>
        /// The button's disabled state already covers a missing patient, and this check guards
        /// direct calls too. It navigates to the print route keyed by the patient Id.
        /// </summary>
        private void PrintGrowthChart()
        {
            if (_selectedPatient is null) return;
            Navigation.NavigateTo($"/print/GrowthChart/{_selectedPatient.Id}");
        }

        /// <summary>
        /// On success it reports, hides the form and reloads, so the table and summary show the new
        /// row. On failure the form stays open with the entered values and the service's error
        /// message is shown.
        /// </summary>
        private async Task SaveMeasurement()
        {
            if (_createDto is null) return;
            var result = await GrowthChartService.AddMeasurementAsync(_createDto);
            if (result.Valid)
            {
                Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
                _showForm = false;
                await LoadMeasurements(_selectedPatient!.Id);
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }

        private async Task DeleteMeasurement(GrowthMeasurementDto m)
        {
            // Stops silently if the user declines the confirmation dialog. Otherwise it deletes by
            // Id and reloads the list on success, so the summary recalculates its newest
            // measurement.
            if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, null)) return;

            var result = await GrowthChartService.DeleteMeasurementAsync(m.Id);
            if (result.Valid)
            {
                Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
                await LoadMeasurements(_selectedPatient!.Id);
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
    }
}
#pragma warning restore BL0005
#pragma warning restore CS9113
#pragma warning restore CS8767
#pragma warning restore CS8633
#pragma warning restore CS8631
#pragma warning restore CS8629
#pragma warning restore CS8618
#pragma warning restore CS8604
#pragma warning restore CS8602
#pragma warning restore CS8601
#pragma warning restore CS8113
#pragma warning restore CS8073
#pragma warning restore CS1762
#pragma warning restore CS1591
#pragma warning restore CS1570
#pragma warning restore CS0436
#pragma warning restore CS0414
#pragma warning restore CS0219
#pragma warning restore CS0162
#pragma warning restore CS0141
