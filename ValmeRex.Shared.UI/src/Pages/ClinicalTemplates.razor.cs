/*
 * Backs a page that lists clinical templates, with text search, a create/edit dialog and confirmed
 * deletion. Rows come from the template service into _items at startup and again after each
 * successful save or delete. The dialog edits a separate _form object, and service errors are
 * shown as snackbar messages.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

[Authorize]
[Route("/clinical-templates")]
public partial class ClinicalTemplates : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private ValmeRexalTemplateService TemplateService { get; set; } = null!;
    
    private List<ClinicalTemplateDto> _items = new();
    private ClinicalTemplateCreateUpdateDto _form = new();
    private string _searchString = "";
    private bool _loading = false;
    private bool _dialogVisible = false;

    protected override async Task OnInitializedAsync() => await LoadData();

    private async Task LoadData()
    {
        _loading = true;
        var result = await TemplateService.GetAllAsync();
        // A failed call keeps the previous _items, so a refresh that fails shows stale rows rather
        // than an empty list.
        if (result.Valid) _items = result.Response.ToList();
        _loading = false;
    }

    /// <summary>
    /// A blank or whitespace-only search matches every row; otherwise a row matches on a
    /// case-insensitive substring of its name or category, so "card" matches a category of
    /// "Cardiology".
    /// </summary>
    private bool FilterFunc(ClinicalTemplateDto d) =>
        string.IsNullOrWhiteSpace(_searchString) ||
        d.Name.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ||
        d.Category.Contains(_searchString, StringComparison.OrdinalIgnoreCase);

    private Task OnTemplateSearchChanged(string term)
    {
        _searchString = term;
        return Task.CompletedTask;
    }

    private void OpenNew() { _form = new ClinicalTemplateCreateUpdateDto(); _dialogVisible = true; }
    private void OpenEdit(ClinicalTemplateDto d)
    {
        // Copies the row's fields into a fresh form object, so edits made in the dialog don't
        // change the listed row unless a save succeeds and the list reloads.
        _form = new ClinicalTemplateCreateUpdateDto
        {
            Id = d.Id,
            Name = d.Name,
            Category = d.Category,
            TemplateType = d.TemplateType,
            ContentJson = d.ContentJson,
            IsActive = d.IsActive,
            Description = d.Description
        };
        _dialogVisible = true;
    }

    private async Task Save()
    {
        var result = await TemplateService.CreateOrUpdateAsync(_form);
        // On failure the dialog stays open with the form as entered, so the user can correct it
        // and retry.
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _dialogVisible = false;
            await LoadData();
        }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    private async Task Delete(ClinicalTemplateDto d)
    {
        // If the user declines the confirmation, the method returns before any delete call.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, d.Name))
            return;
        var result = await TemplateService.DeleteAsync(d.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
            await LoadData();
        }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }
}
