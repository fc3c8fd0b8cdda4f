/*
 * Renders a page that lists treatment series and lets the user create, edit and delete them and
 * record completed sessions, all inside a ModuleGuard. The render tree is built by hand:
 * BuildRenderTree wraps RenderPage, which emits the title and header, the form card while it is
 * open, and a DataTable whose header, rows and buttons come from the other Render helpers. The
 * render methods and the event handlers share the form state held in private fields. The patient
 * and the two dates live outside _model until SaveSeries copies them in just before calling the
 * service. Each successful change reloads the list through LoadSeries, and CancelForm resets the
 * form both from the Cancel button and after a successful save.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using DataTableComponent = ValmeRex.Shared.UI.Components.Primitives.DataTable<ValmeRex.Services.DTOs.TreatmentSeriesDto>;
using DialogConfirmations = ValmeRex.Shared.UI.Services.DialogConfirmations;

namespace ValmeRex.Shared.UI.Pages;

/// <summary>
/// The second route adds a guid segment, and the :guid constraint means a path whose segment is not
/// a valid Guid does not match this route.
/// </summary>
[Authorize]
[Route("/treatment-series")]
[Route("/treatment-series/{SeriesId:guid}")]
public class TreatmentSeries : ComponentBase
{
	/// <summary>
	/// Bound from the guid segment of the second route and null on the plain route.
	/// </summary>
	[Parameter] public Guid? SeriesId { get; set; }

	[Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
	[Inject] private NavigationManager NavigationManager { get; set; } = default!;
	[Inject] private IDialogService DialogService { get; set; } = default!;
	[Inject] private ISnackbar Snackbar { get; set; } = default!;
	[Inject] private IPatientService PatientService { get; set; } = default!;
	[Inject] private ITreatmentSeriesService SeriesService { get; set; } = default!;

	/// <summary>
	/// Replaced as a whole by LoadSeries, and left as it was when a load returns an invalid result
	/// or no response.
	/// </summary>
	private List<TreatmentSeriesDto> _seriesList = [];
	/// <summary>
	/// Name, TotalSessions and Notes are bound straight to this model, but PatientId, StartDate and
	/// EndDate are written only in SaveSeries.
	/// </summary>
	private TreatmentSeriesCreateUpdateDto _model = new();
	/// <summary>
	/// While this is null the Save button is disabled and SaveSeries returns at once.
	/// </summary>
	private PatientDto? _selectedPatient;
	private MudForm? _form;
	/// <summary>
	/// Kept apart from the model as a nullable value for the date picker; CancelForm sets it back
	/// to today, and SaveSeries uses today if it was cleared.
	/// </summary>
	private DateTime? _startDate = DateTime.Today;
	private DateTime? _endDate;
	/// <summary>
	/// Starts true so the table shows its loading state until the first LoadSeries finishes.
	/// </summary>
	private bool _isLoading = true;
	/// <summary>
	/// Follows the MudForm's validity through the IsValidChanged callback and is one of the
	/// conditions that disable Save.
	/// </summary>
	private bool _isValid;
	private bool _isSaving;
	/// <summary>
	/// _showForm shows the form card and hides the toolbar button, while _isEditMode picks Update
	/// or Create and the card heading.
	/// </summary>
	private bool _showForm;
	private bool _isEditMode;

	/// <summary>
	/// The page content is passed as the ChildContent of ModuleGuard, with the module key
	/// "TherapySessions", instead of being rendered directly.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<ModuleGuard>(0);
		builder.AddComponentParameter(1, "Module", "TherapySessions");
		builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderPage);
		builder.CloseComponent();
	}

	private void RenderPage(RenderTreeBuilder builder)
	{
		// Sequence numbers are fixed literals, with 10 to 13 for the page chrome, 20 to 27 for the
		// form and 200 to 210 for the table, so the diff stays stable when the form is opened or
		// closed on the same builder.
		builder.OpenComponent<PageTitle>(10);
		builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(title => title.AddContent(0, L["TreatmentSeries"].Value)));
		builder.CloseComponent();

		builder.OpenComponent<PageHeader>(12);
		builder.AddComponentParameter(13, "Title", L["TreatmentSeries"].Value);
		builder.CloseComponent();

		// The form renders above the table, and only while it is open.
		if (_showForm)
		{
			RenderForm(builder);
		}

		builder.OpenComponent<DataTableComponent>(200);
		builder.AddComponentParameter(201, "Items", (IEnumerable<TreatmentSeriesDto>)_seriesList);
		builder.AddComponentParameter(202, "Loading", _isLoading);
		builder.AddComponentParameter(203, "ShowSearch", false);
		builder.AddComponentParameter(204, "CountLabel", L["TreatmentSeries"].Value);
		builder.AddComponentParameter(205, "EmptyTitle", L["NoTreatmentSeries"].Value);
		// The icon is passed to DataTable as raw SVG markup in a string.
		builder.AddComponentParameter(206, "EmptyIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M21,12V6c0-1.1-0.9-2-2-2h-1V2h-2v2H8V2H6v2H5C3.9,4,3,4.9,3,6v14c0,1.1,0.9,2,2,2h7v-2H5V10h14v2H21z M19,8H5V6h14V8z M15.64,20c0.43,1.45,1.77,2.5,3.36,2.5c1.930,0,3.5-1.57,3.5-3.5s-1.57-3.5-3.5-3.5c-0.95,0-1.82,0.38-2.45,1l1.45,0V18h-4v-4h1.5 l0,1.43C16.4,14.55,17.640,14,19,14c2.76,0,5,2.24,5,5s-2.24,5-5,5c-2.42,0-4.44-1.72-4.9-4L15.64,20z\"/></g>");
		builder.AddComponentParameter(207, "ToolbarActions", (RenderFragment)(toolbar =>
		{
			// The toolbar button is hidden while the form is open, but EmptyAction below renders
			// the same button without that check.
			if (!_showForm)
			{
				RenderNewSeriesButton(toolbar);
			}
		}));
		builder.AddComponentParameter(208, "HeaderContent", (RenderFragment)RenderHeader);
		builder.AddComponentParameter(209, "RowTemplate", (RenderFragment<TreatmentSeriesDto>)RenderRow);
		builder.AddComponentParameter(210, "EmptyAction", (RenderFragment)RenderNewSeriesButton);
		builder.CloseComponent();
	}

	private void RenderForm(RenderTreeBuilder builder)
	{
		builder.OpenComponent<RevealOnChange>(20);
		builder.AddComponentParameter(21, "WhenShown", true);
		builder.CloseComponent();

		builder.OpenComponent<UnsavedChangesGuard>(22);
		builder.AddComponentParameter(23, "Model", _model);
		// Each call builds a new anonymous object holding both dates, because they are not in the
		// model before saving; anonymous types compare by value, so two snapshots with the same
		// dates are Equal.
		builder.AddComponentParameter(24, "Watch", (Func<object>)(() => new { _startDate, _endDate }));
		builder.CloseComponent();

		builder.OpenComponent<MudCard>(25);
		builder.AddComponentParameter(26, "Class", "mb-4");
		builder.AddComponentParameter(27, "ChildContent", (RenderFragment)(card =>
		{
			card.OpenComponent<MudCardHeader>(0);
			card.AddComponentParameter(1, "CardHeaderContent", (RenderFragment)(header =>
			{
				header.OpenComponent<MudText>(0);
				header.AddComponentParameter(1, "Typo", Typo.h6);
				header.AddComponentParameter(2, "ChildContent", (RenderFragment)(text =>
					text.AddContent(0, _isEditMode ? L["EditSeries"].Value : L["NewSeries"].Value)));
				header.CloseComponent();
			}));
			card.CloseComponent();

			card.OpenComponent<MudCardContent>(2);
			card.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
			{
				content.OpenComponent<MudForm>(0);
				content.AddComponentParameter(1, "IsValid", _isValid);
				// An EventCallback created with this as receiver makes this component re-render
				// after it runs, so the Save button's Disabled state picks up the new validity.
				content.AddComponentParameter(2, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => _isValid = value));
				content.AddComponentParameter(3, "ChildContent", (RenderFragment)RenderFormFields);
				// Sets _form to the MudForm instance each time the form is rendered.
				content.AddComponentReferenceCapture(4, component => _form = (MudForm)component);
				content.CloseComponent();
			}));
			card.CloseComponent();

			card.OpenComponent<MudCardActions>(4);
			card.AddComponentParameter(5, "ChildContent", (RenderFragment)(actions =>
			{
				actions.OpenComponent<MudButton>(0);
				actions.AddComponentParameter(1, "Variant", Variant.Outlined);
				actions.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelForm));
				actions.AddComponentParameter(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Cancel"].Value)));
				actions.CloseComponent();

				actions.OpenComponent<MudSpacer>(4);
				actions.CloseComponent();

				actions.OpenComponent<MudButton>(5);
				actions.AddComponentParameter(6, "Variant", Variant.Filled);
				actions.AddComponentParameter(7, "Color", Color.Primary);
				actions.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSeries));
				// Save needs a valid form, no save in progress and a chosen patient; a form that
				// is valid but has no patient still leaves Save disabled.
				actions.AddComponentParameter(9, "Disabled", !_isValid || _isSaving || _selectedPatient == null);
				actions.AddComponentParameter(10, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Save"].Value)));
				actions.CloseComponent();
			}));
			card.CloseComponent();
		}));
		builder.CloseComponent();
	}

	private void RenderFormFields(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudGrid>(0);
		builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(grid =>
		{
			grid.OpenComponent<MudItem>(0);
			grid.AddComponentParameter(1, "xs", 12);
			grid.AddComponentParameter(2, "sm", 6);
			grid.AddComponentParameter(3, "ChildContent", (RenderFragment)(item =>
			{
				item.OpenComponent<MudAutocomplete<PatientDto>>(0);
				item.AddComponentParameter(1, "Variant", Variant.Outlined);
				item.AddComponentParameter(2, "Label", L["Patient"].Value);
				item.AddComponentParameter(3, "Value", _selectedPatient);
				// Sets the chosen patient, which is the value SaveSeries copies into PatientId.
				item.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, patient => _selectedPatient = patient));
				item.AddComponentParameter(5, "SearchFunc", (Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>)SearchPatients);
				// Guards against a null patient, because the autocomplete's Value can be null.
				item.AddComponentParameter(6, "ToStringFunc", (Func<PatientDto, string>)(p => p?.Name ?? ""));
				item.AddComponentParameter(7, "Required", true);
				item.CloseComponent();
			}));
			grid.CloseComponent();

			grid.OpenComponent<MudItem>(4);
			grid.AddComponentParameter(5, "xs", 12);
			grid.AddComponentParameter(6, "sm", 6);
			grid.AddComponentParameter(7, "ChildContent", (RenderFragment)(item =>
			{
				item.OpenComponent<MudTextField<string>>(0);
				item.AddComponentParameter(1, "Immediate", true);
				item.AddComponentParameter(2, "Variant", Variant.Outlined);
				item.AddComponentParameter(3, "Label", L["SeriesName"].Value);
				item.AddComponentParameter(4, "Required", true);
				item.AddComponentParameter(5, "RequiredError", L["Required"].Value);
				item.AddComponentParameter(6, "Value", _model.Name);
				item.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Name = value));
				item.CloseComponent();
			}));
			grid.CloseComponent();

			grid.OpenComponent<MudItem>(8);
			grid.AddComponentParameter(9, "xs", 12);
			grid.AddComponentParameter(10, "sm", 4);
			grid.AddComponentParameter(11, "ChildContent", (RenderFragment)(item =>
			{
				item.OpenComponent<MudNumericField<int>>(0);
				item.AddComponentParameter(1, "Immediate", true);
				item.AddComponentParameter(2, "Variant", Variant.Outlined);
				item.AddComponentParameter(3, "Label", L["TotalSessions"].Value);
				// The field holds the session count between 1 and 365.
				item.AddComponentParameter(4, "Min", 1);
				item.AddComponentParameter(5, "Max", 365);
				item.AddComponentParameter(6, "Required", true);
				item.AddComponentParameter(7, "RequiredError", L["Required"].Value);
				item.AddComponentParameter(8, "Value", _model.TotalSessions);
				item.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _model.TotalSessions = value));
				item.CloseComponent();
			}));
			grid.CloseComponent();

			grid.OpenComponent<MudItem>(12);
			grid.AddComponentParameter(13, "xs", 12);
			grid.AddComponentParameter(14, "sm", 4);
			grid.AddComponentParameter(15, "ChildContent", (RenderFragment)(item =>
			{
				item.OpenComponent<MudDatePicker>(0);
				item.AddComponentParameter(1, "Variant", Variant.Outlined);
				item.AddComponentParameter(2, "Label", L["StartDate"].Value);
				item.AddComponentParameter(3, "Required", true);
				item.AddComponentParameter(4, "RequiredError", L["Required"].Value);
				// Uses the same dd/MM/yyyy format as the StartDate column in the table.
				item.AddComponentParameter(5, "DateFormat", "dd/MM/yyyy");
				item.AddComponentParameter(6, "Date", _startDate);
				item.AddComponentParameter(7, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _startDate = value));
				item.CloseComponent();
			}));
			grid.CloseComponent();

			grid.OpenComponent<MudItem>(16);
			grid.AddComponentParameter(17, "xs", 12);
			grid.AddComponentParameter(18, "sm", 4);
			grid.AddComponentParameter(19, "ChildContent", (RenderFragment)(item =>
			{
				// The end date is optional, unlike the start date, and SaveSeries passes null
				// through unchanged.
				item.OpenComponent<MudDatePicker>(0);
				item.AddComponentParameter(1, "Variant", Variant.Outlined);
				item.AddComponentParameter(2, "Label", L["EndDate"].Value);
				item.AddComponentParameter(3, "DateFormat", "dd/MM/yyyy");
				item.AddComponentParameter(4, "Date", _endDate);
				item.AddComponentParameter(5, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _endDate = value));
				item.CloseComponent();
			}));
			grid.CloseComponent();

			grid.OpenComponent<MudItem>(20);
			grid.AddComponentParameter(21, "xs", 12);
			grid.AddComponentParameter(22, "ChildContent", (RenderFragment)(item =>
			{
				item.OpenComponent<MudTextField<string>>(0);
				item.AddComponentParameter(1, "Variant", Variant.Outlined);
				item.AddComponentParameter(2, "Label", L["Notes"].Value);
				item.AddComponentParameter(3, "Lines", 3);
				item.AddComponentParameter(4, "Value", _model.Notes);
				item.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Notes = value));
				item.CloseComponent();
			}));
			grid.CloseComponent();
		}));
		builder.CloseComponent();
	}

	private void RenderNewSeriesButton(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudButton>(0);
		builder.AddComponentParameter(1, "Variant", Variant.Filled);
		builder.AddComponentParameter(2, "Color", Color.Primary);
		builder.AddComponentParameter(3, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
		// Only opens the form; the fields already hold new-series defaults because every path that
		// closes the form goes through CancelForm.
		builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showForm = true));
		builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["NewSeries"].Value)));
		builder.CloseComponent();
	}

	private void RenderHeader(RenderTreeBuilder builder)
	{
		// Each key is both the localization key of a column heading and the label key that
		// RenderRow passes to RenderCell, so the order here must match the cell order in
		// RenderRow.
		foreach (var key in new[] { "Patient", "SeriesName", "Progress", "StartDate", "Status", "Actions" })
		{
			builder.OpenComponent<MudTh>(0);
			builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(th => th.AddContent(0, L[key].Value)));
			builder.CloseComponent();
		}
	}

	/// <summary>
	/// Builds the RenderFragment used as the table's RowTemplate for one series, and each handler
	/// lambda captures that row's series.
	/// </summary>
	private RenderFragment RenderRow(TreatmentSeriesDto series) => builder =>
	{
		RenderCell(builder, "Patient", cell => cell.AddContent(0, series.PatientName));
		RenderCell(builder, "SeriesName", cell => cell.AddContent(0, series.Name));
		RenderCell(builder, "Progress", cell =>
		{
			cell.OpenComponent<MudStack>(0);
			cell.AddComponentParameter(1, "Row", true);
			cell.AddComponentParameter(2, "Spacing", 1);
			cell.AddComponentParameter(3, "AlignItems", (AlignItems?)AlignItems.Center);
			cell.AddComponentParameter(4, "ChildContent", (RenderFragment)(stack =>
			{
				stack.OpenComponent<MudProgressLinear>(0);
				// Passes the completion percentage from GetProgress, so for example 3 of 10
				// sessions fills the bar to 30.
				stack.AddComponentParameter(1, "Value", GetProgress(series));
				stack.AddComponentParameter(2, "Color", Color.Primary);
				stack.AddComponentParameter(3, "Size", Size.Small);
				stack.AddComponentParameter(4, "Style", "width: 80px;");
				stack.CloseComponent();

				stack.OpenComponent<MudText>(5);
				stack.AddComponentParameter(6, "Typo", Typo.caption);
				stack.AddComponentParameter(7, "ChildContent", (RenderFragment)(text =>
				{
					// Shows the count as completed/total, for example "3/10".
					text.AddContent(0, series.CompletedSessions);
					text.AddContent(1, "/");
					text.AddContent(2, series.TotalSessions);
				}));
				stack.CloseComponent();
			}));
			cell.CloseComponent();
		});
		RenderCell(builder, "StartDate", cell => cell.AddContent(0, series.StartDate.ToString("dd/MM/yyyy")));
		RenderCell(builder, "Status", cell =>
		{
			cell.OpenComponent<StatusPill>(0);
			cell.AddComponentParameter(1, "Tone", GetStatusTone(series.Status));
			// StatusName is used as the localization key for the pill text.
			cell.AddComponentParameter(2, "Label", L[series.StatusName].Value);
			cell.CloseComponent();
		});
		RenderCell(builder, "Actions", cell =>
		{
			cell.OpenComponent<MudStack>(0);
			cell.AddComponentParameter(1, "Row", true);
			cell.AddComponentParameter(2, "Spacing", 1);
			cell.AddComponentParameter(3, "ChildContent", (RenderFragment)(stack =>
			{
				// The complete-session button appears only for rows whose Status is 0, while the
				// edit and delete buttons appear on every row.
				if (series.Status == 0)
				{
					stack.OpenComponent<MudIconButton>(0);
					stack.AddComponentParameter(1, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>");
					stack.AddComponentParameter(2, "Size", Size.Small);
					stack.AddComponentParameter(3, "Color", Color.Success);
					stack.AddComponentParameter(4, "title", L["CompleteSession"].Value);
					stack.AddComponentParameter(5, "aria-label", L["CompleteSession"].Value);
					stack.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CompleteSession(series)));
					stack.CloseComponent();
				}

				stack.OpenComponent<MudIconButton>(7);
				stack.AddComponentParameter(8, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
				stack.AddComponentParameter(9, "Size", Size.Small);
				stack.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditSeries(series)));
				stack.AddComponentParameter(11, "aria-label", L["Edit"].Value);
				stack.AddComponentParameter(12, "title", L["Edit"].Value);
				stack.CloseComponent();

				stack.OpenComponent<MudIconButton>(13);
				stack.AddComponentParameter(14, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
				stack.AddComponentParameter(15, "Size", Size.Small);
				stack.AddComponentParameter(16, "Color", Color.Error);
				stack.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteSeries(series)));
				stack.AddComponentParameter(18, "aria-label", L["Delete"].Value);
				stack.AddComponentParameter(19, "title", L["Delete"].Value);
				stack.CloseComponent();
			}));
			cell.CloseComponent();
		});
	};

	/// <summary>
	/// Sets the cell's DataLabel from the same key as the column heading, which MudTd uses to label
	/// the cell.
	/// </summary>
	private void RenderCell(RenderTreeBuilder builder, string labelKey, RenderFragment content)
	{
		builder.OpenComponent<MudTd>(0);
		builder.AddComponentParameter(1, "DataLabel", L[labelKey].Value);
		builder.AddComponentParameter(2, "ChildContent", content);
		builder.CloseComponent();
	}

	/// <summary>
	/// The list is loaded once when the component is first initialized.
	/// </summary>
	protected override async Task OnInitializedAsync()
	{
		await LoadSeries();
	}

	private async Task LoadSeries()
	{
		// The finally block clears the loading flag even when the service throws, and the
		// exception still propagates to the caller.
		_isLoading = true;
		try
		{
			var result = await SeriesService.GetActiveSeriesAsync();
			if (result.Valid && result.Response != null)
			{
				_seriesList = result.Response.ToList();
			}
		}
		finally
		{
			_isLoading = false;
		}
	}

	private async Task<IEnumerable<PatientDto>> SearchPatients(string searchTerm, CancellationToken token)
	{
		// An empty or whitespace term returns every patient, and any other term runs a server
		// search; a null Response becomes an empty array so the autocomplete never receives null.
		if (string.IsNullOrWhiteSpace(searchTerm))
		{
			var all = await PatientService.GetAllPatientsAsync(token);
			return all.Response ?? Array.Empty<PatientDto>();
		}

		var result = await PatientService.SearchPatientsAsync(searchTerm, token);
		return result.Response ?? Array.Empty<PatientDto>();
	}

	private async Task SaveSeries()
	{
		// Repeats the Save button's patient check in case the handler runs without a patient.
		if (_selectedPatient == null) return;

		_isSaving = true;
		try
		{
			// The patient and both dates are copied into the model only here, just before the
			// service call.
			_model.PatientId = _selectedPatient.Id;
			_model.StartDate = _startDate ?? DateTime.Today;
			_model.EndDate = _endDate;

			// _isEditMode decides between updating the series in _model and creating a new one.
			var result = _isEditMode
				? await SeriesService.UpdateSeriesAsync(_model)
				: await SeriesService.CreateSeriesAsync(_model);

			if (result.Valid)
			{
				Snackbar.Add(_isEditMode ? L["SeriesUpdated"] : L["SeriesCreated"], Severity.Success);
				// CancelForm runs before the reload so the form closes and resets even if
				// LoadSeries then fails; on an invalid result the form stays open with what was
				// entered.
				CancelForm();
				await LoadSeries();
			}
			else
			{
				Snackbar.Add(result.GetErrorMessage(), Severity.Error);
			}
		}
		finally
		{
			// Clears the saving flag even if the service call throws, so Save is enabled again.
			_isSaving = false;
		}
	}

	/// <summary>
	/// Copies the row into a new model so edits don't change the listed item until the reload;
	/// FrequencyJson and Status have no field on the form, so Update sends them back as they were.
	/// </summary>
	private async Task EditSeries(TreatmentSeriesDto series)
	{
		_isEditMode = true;
		_showForm = true;

		_model = new TreatmentSeriesCreateUpdateDto
		{
			Id = series.Id,
			PatientId = series.PatientId,
			Name = series.Name,
			TotalSessions = series.TotalSessions,
			StartDate = series.StartDate,
			EndDate = series.EndDate,
			FrequencyJson = series.FrequencyJson,
			Status = series.Status,
			Notes = series.Notes
		};
		_startDate = series.StartDate;
		_endDate = series.EndDate;
		// Cleared before the lookup so the previous patient is not shown while it runs, and Save
		// stays disabled until a patient is set.
		_selectedPatient = null;

		// Blazor re-renders at this first await, so the form appears filled in before the patient
		// lookup returns.
		var patientResult = await PatientService.GetPatientByIdAsync(series.PatientId);
		// If the lookup is not valid, _selectedPatient stays null.
		if (patientResult.Valid)
		{
			_selectedPatient = patientResult.Response;
		}
	}

	private async Task CompleteSession(TreatmentSeriesDto series)
	{
		// The count is incremented by the service, and the list is then reloaded so the row shows
		// the new progress.
		var result = await SeriesService.IncrementCompletedSessionAsync(series.Id);
		if (result.Valid)
		{
			Snackbar.Add(L["SessionCompleted"], Severity.Success);
			await LoadSeries();
		}
		else
		{
			Snackbar.Add(result.GetErrorMessage(), Severity.Error);
		}
	}

	private async Task DeleteSeries(TreatmentSeriesDto series)
	{
		// If the user does not confirm the dialog, the method returns without calling the delete
		// service.
		if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, series.Name)) return;

		var result = await SeriesService.DeleteSeriesAsync(series.Id);
		if (result.Valid)
		{
			Snackbar.Add(L["SeriesDeleted"], Severity.Success);
			await LoadSeries();
		}
		else
		{
			Snackbar.Add(result.GetErrorMessage(), Severity.Error);
		}
	}

	/// <summary>
	/// Sets every form field back to its new-series default, and is used by both the Cancel button
	/// and a successful save.
	/// </summary>
	private void CancelForm()
	{
		_showForm = false;
		_isEditMode = false;
		_model = new TreatmentSeriesCreateUpdateDto();
		_selectedPatient = null;
		_startDate = DateTime.Today;
		_endDate = null;
	}

	/// <summary>
	/// Casting to double avoids integer division, so 3 of 10 gives 30.0 rather than 0, and a
	/// TotalSessions of 0 returns 0 instead of dividing by zero.
	/// </summary>
	private static double GetProgress(TreatmentSeriesDto s) =>
		s.TotalSessions > 0 ? (double)s.CompletedSessions / s.TotalSessions * 100 : 0;

	/// <summary>
	/// Maps the Status codes 0 to 3 to pill tones, and any other code gives Neutral.
	/// </summary>
	private static StatusTone GetStatusTone(int status) => status switch
	{
		0 => StatusTone.Brand,
		1 => StatusTone.Success,
		2 => StatusTone.Danger,
		3 => StatusTone.Warning,
		_ => StatusTone.Neutral,
	};
}
