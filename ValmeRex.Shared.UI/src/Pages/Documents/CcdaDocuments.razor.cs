/*
 * Code-behind for a page that lists CCDA document records and offers an inline form for adding or
 * editing one. Load fills _items from the document service. Save and Delete call the service, show
 * a snackbar with the outcome, and reload the list on success. _editing and _showForm hold the
 * form state from Add or Edit until Save or Cancel.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Text.Json;

namespace ValmeRex.Shared.UI.Pages.Documents;

[Route("/ccda-documents")]
[Authorize]
[Authorize]
public partial class CcdaDocuments
{
    [Inject] IDialogService DialogService { get; set; } = null!;
    [Inject] IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] ISnackbar Snackbar { get; set; } = null!;
    [Inject] ICcdaDocumentService Service { get; set; } = null!;

    private List<CcdaDocumentDto> _items = new();
    private CcdaDocumentDto? _editing;
    private bool _isLoading;
    private bool _showForm;

    protected override async Task OnInitializedAsync()
    {
        await Load();
    }

    private async Task Load()
    {
        _isLoading = true;
        var result = await Service.GetPatientDocumentsAsync(Guid.Empty);
        // If the result is invalid or Response is null, _items keeps its previous contents and no
        // error is shown.
        if (result.Valid && result.Response != null) _items = result.Response.ToList();
        _isLoading = false;
    }

    private void Add() { _editing = new CcdaDocumentDto(); _showForm = true; }
    /// <summary>
    /// A copy of the row object is edited, so the list keeps the stored values until a save reloads
    /// _items.
    /// </summary>
    private void Edit(CcdaDocumentDto item) { _editing = JsonSerializer.Deserialize<CcdaDocumentDto>(JsonSerializer.Serialize(item)); _showForm = true; }

    private void Cancel()
    {
        _showForm = false;
        // Clearing _editing discards the edited copy, and nothing is sent to the service.
        _editing = null;
    }

    private async Task Save()
    {
        if (_editing == null) return;
        var result = await Service.GenerateDocumentAsync(_editing);
        // On failure the form stays open with _editing intact, so the user can correct it and
        // retry.
        if (result.Valid) { Snackbar.Add(L["Saved"], Severity.Success); _showForm = false; await Load(); }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    private async Task Delete(Guid id)
    {
        // Returns before calling the service if the confirmation is declined.
        if (!await ValmeRex.Shared.UI.Services.DialogConfirmations.ConfirmDeleteAsync(DialogService, L, null)) return;
        var result = await Service.DeleteDocumentAsync(id);
        if (result.Valid) { Snackbar.Add(L["Deleted"], Severity.Success); await Load(); }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }
}
