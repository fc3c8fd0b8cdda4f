/*
 * Blazor page that lists resource utilization logs, lets the user add one through an inline form,
 * and deletes entries after confirmation. Load fetches the list on first render and again after
 * each successful save or delete. Add and Cancel switch the form through _editing and _showForm,
 * and Save derives the period and percentage before sending.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using RevealOnChange = ValmeRex.Shared.UI.Components.Primitives.RevealOnChange;

namespace ValmeRex.Shared.UI.Pages.Inventory;

[Authorize]
[Route("/resource-utilization")]
public partial class ResourceUtilization : ComponentBase
{
	[Inject]
	private IStringLocalizer<AppStrings> L { get; set; } = default!;

	[Inject]
	private IDialogService DialogService { get; set; } = default!;

	[Inject]
	private ISnackbar Snackbar { get; set; } = default!;

	[Inject]
	private IResourceUtilizationLogService Service { get; set; } = default!;

	/// <summary>
	/// Replaced only when the service returns a valid, non-null response, so a failed load keeps
	/// the previous list.
	/// </summary>
	private List<ResourceUtilizationLogDto> _items = new();
	private ResourceUtilizationLogDto? _editing;
	private DateTime? _recordDate;
	private bool _isLoading;
	private bool _showForm;

	protected override async Task OnInitializedAsync()
	{
		await Load();
	}

	private async Task Load()
	{
		_isLoading = true;
		var result = await Service.GetUtilizationLogsAsync();
		if (result.Valid && result.Response != null)
		{
			_items = result.Response.ToList();
		}
		_isLoading = false;
	}

	private void Add()
	{
		_editing = new ResourceUtilizationLogDto();
		_recordDate = DateTime.Today;
		_showForm = true;
	}

	private void Cancel()
	{
		_showForm = false;
		_editing = null;
	}

	private async Task Save()
	{
		if (_editing == null)
		{
			return;
		}

		// The picked date becomes a one-day period, for example today at midnight to tomorrow at
		// midnight.
		if (_recordDate.HasValue)
		{
			_editing.PeriodStart = _recordDate.Value;
			_editing.PeriodEnd = _recordDate.Value.AddDays(1);
		}

		// Booked over available slots as a percentage, rounded to two places: 3 of 8 gives 37.5.
		// Zero or negative available slots give 0, which avoids dividing by zero.
		_editing.UtilizationPercent = _editing.AvailableSlots > 0
			? Math.Round((decimal)_editing.BookedSlots / _editing.AvailableSlots * 100, 2)
			: 0;

		var result = await Service.LogUtilizationAsync(_editing);
		if (result.Valid)
		{
			Snackbar.Add(L["Saved"], Severity.Success);
			_showForm = false;
			await Load();
		}
		else
		{
			// On failure the form stays open, so the user can correct the entry and retry.
			Snackbar.Add(result.GetErrorMessage(), Severity.Error);
		}
	}

	private async Task Delete(Guid id)
	{
		// The name passed to the dialog is null when no listed item has this id.
		if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L,
			_items.FirstOrDefault(x => x.Id == id)?.ResourceName))
		{
			return;
		}

		var result = await Service.DeleteLogAsync(id);
		if (result.Valid)
		{
			Snackbar.Add(L["Deleted"], Severity.Success);
			await Load();
		}
		else
		{
			Snackbar.Add(result.GetErrorMessage(), Severity.Error);
		}
	}
}
