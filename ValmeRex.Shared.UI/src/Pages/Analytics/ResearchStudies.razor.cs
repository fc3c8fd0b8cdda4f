/*
 * Lists research studies from the research service and lets the user add, edit and delete them
 * through a form. Load fills the table on start and again after each successful save or delete.
 * Add and Edit put a study into _editing and open the form; Save sends it to the service, and
 * Cancel drops it.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Text.Json;

namespace ValmeRex.Shared.UI.Pages.Analytics;

[Authorize]
[Route("/research-studies")]
public partial class ResearchStudies : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IResearchService Service { get; set; } = default!;

    private List<ResearchStudyDto> _items = new();
    private ResearchStudyDto? _editing;
    private bool _isLoading;
    private bool _showForm;

    protected override async Task OnInitializedAsync() => await Load();

    private async Task Load()
    {
        _isLoading = true;
        var res = await Service.GetStudiesAsync();
        // On an invalid or empty reply the previous rows stay shown.
        if (res.Valid && res.Response != null) _items = res.Response.ToList();
        _isLoading = false;
    }

    /// <summary>
    /// A new study starts as Draft with an empty Id, which Save treats as a create.
    /// </summary>
    private void Add() { _editing = new ResearchStudyDto { Status = ResearchStudyStatus.Draft }; _showForm = true; }
    /// <summary>
    /// The form edits a copy of the row object, so the table keeps the stored values until a save.
    /// </summary>
    private void Edit(ResearchStudyDto item) { _editing = JsonSerializer.Deserialize<ResearchStudyDto>(JsonSerializer.Serialize(item)); _showForm = true; }
    private void Cancel() { _showForm = false; _editing = null; }

    private async Task Save()
    {
        if (_editing == null) return;
        // An empty Guid Id means the study is not stored yet, so it is created; any other Id
        // updates that study.
        var res = _editing.Id == Guid.Empty ? await Service.CreateStudyAsync(_editing) : await Service.UpdateStudyAsync(_editing.Id, _editing);
        // On failure the form stays open with the edited values, so the user can retry.
        if (res.Valid) { Snackbar.Add(L["Saved"], Severity.Success); _showForm = false; await Load(); }
        else Snackbar.Add(res.GetErrorMessage(), Severity.Error);
    }

    private async Task Delete(Guid id)
    {
        // The name in the confirmation is null when no loaded row has this id.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, _items.FirstOrDefault(x => x.Id == id)?.Name)) return;
        var res = await Service.DeleteStudyAsync(id);
        if (res.Valid) { Snackbar.Add(L["Deleted"], Severity.Success); await Load(); }
        else Snackbar.Add(res.GetErrorMessage(), Severity.Error);
    }
}
