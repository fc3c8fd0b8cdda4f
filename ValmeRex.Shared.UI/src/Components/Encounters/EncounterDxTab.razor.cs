/*
 * Edits an examination DTO's diagnoses. Selections are seeded once from the given ICD codes, codes
 * are searched as the user types, and codes can be added or removed. After each seed, add or
 * remove, SyncIds rewrites Dto.SelectedIcdCodeIds so the DTO matches _selected. Non-empty search
 * results also refresh the short suggestion list.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Components.Encounters;

public partial class DxTab : ComponentBase
{
    [Parameter] public ExaminationCreateUpdateDto Dto { get; set; } = new();
    [Parameter] public List<IcdCodeDto> InitialIcdCodes { get; set; } = new();
    [Parameter] public Guid PatientId { get; set; }

    [Inject] private IIcdCodingService IcdService { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    private string _icdSearch = string.Empty;
    private List<IcdCodeDto> _icdResults = new();
    private List<IcdCodeDto> _selected = new();
    private List<IcdCodeDto> _suggestions = new();
    private bool _icdOpen;
    private Guid _lastLoadedExamId = Guid.Empty;
    private bool _seeded;

    protected override void OnParametersSet()
    {
        // Seeds only once, so later parameter updates do not overwrite the
        // user's picks; entries with an empty Id are dropped.
        if (InitialIcdCodes.Count > 0 && !_seeded)
        {
            _seeded = true;
            _selected = InitialIcdCodes.Where(c => c.Id != Guid.Empty).ToList();
            SyncIds();
        }
        if (_suggestions.Count == 0 && InitialIcdCodes.Count > 0)
            _suggestions = InitialIcdCodes.Take(5).ToList();
    }

    private async Task OnIcdSearchChanged(ChangeEventArgs e)
    {
        _icdSearch = e.Value?.ToString() ?? "";
        // Below two characters the service is not called and the dropdown closes; for example, "a"
        // clears the results and "ab" runs a search.
        if (_icdSearch.Length < 2) { _icdResults.Clear(); _icdOpen = false; return; }

        var result = await IcdService.SearchCodesAsync(_icdSearch);
        // An invalid result or a null response gives an empty list. Otherwise at most ten codes
        // are kept, and the first five of them become the suggestions.
        _icdResults = result.Valid ? (result.Response?.Take(10).ToList() ?? new()) : new();
        _icdOpen = _icdResults.Count > 0;
        if (_icdResults.Count > 0)
            _suggestions = _icdResults.Take(5).ToList();
        StateHasChanged();
    }

    private void AddDiagnosis(IcdCodeDto icd)
    {
        // Duplicates are matched by Code, not Id, so picking an already selected code changes
        // nothing.
        if (_selected.Any(c => c.Code == icd.Code)) return;
        _selected.Add(icd);
        _icdSearch = string.Empty;
        _icdResults.Clear();
        _icdOpen = false;
        SyncIds();
    }

    private void RemoveDiagnosis(IcdCodeDto icd)
    {
        _selected.RemoveAll(c => c.Code == icd.Code);
        SyncIds();
    }

    private void SyncIds()
    {
        Dto.SelectedIcdCodeIds = _selected.Select(c => c.Id).ToList();
    }

    private void CloseIcdDropdown()
    {
        // Closes the dropdown 150 ms later without awaiting the delay. The continuation can run
        // off the renderer's context, so the re-render is requested through InvokeAsync.
        Task.Delay(150).ContinueWith(_ => { _icdOpen = false; InvokeAsync(StateHasChanged); });
    }
}
