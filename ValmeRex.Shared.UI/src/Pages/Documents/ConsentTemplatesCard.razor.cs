/*
 * Manages the consent templates handed in by the parent: it opens one shared edit dialog for a new
 * or existing template, saves through the consent service, and deletes after a confirmation. Both
 * the new and edit paths fill _editTemplate and set _showTemplateDialog, which SaveTemplate then
 * reads. A successful save or delete shows a localized snackbar and invokes Changed so the parent
 * can refresh Templates. A failure shows the service's error message instead.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Documents;

[Authorize]
public partial class ConsentTemplatesCard : ComponentBase
{
    [Parameter, EditorRequired] public IReadOnlyList<ConsentTemplateDto> Templates { get; set; } = Array.Empty<ConsentTemplateDto>();
    [Parameter] public EventCallback Changed { get; set; }
    [Parameter] public string? Class { get; set; }

    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IConsentService ConsentService { get; set; } = null!;

    private bool _showTemplateDialog;
    /// <summary>
    /// Working copy bound to the dialog, which SaveTemplate sends to the service.
    /// </summary>
    private ConsentTemplateDto _editTemplate = new();

    private void ShowNewTemplate()
    {
        _editTemplate = new ConsentTemplateDto { IsActive = true, Type = "General" };
        _showTemplateDialog = true;
    }

    private void EditTemplate(ConsentTemplateDto template)
    {
        // Copies each field into a fresh object so that edits in the dialog do not touch the
        // instance held in Templates.
        _editTemplate = new ConsentTemplateDto
        {
            Id = template.Id,
            Name = template.Name,
            Type = template.Type,
            BodyTemplate = template.BodyTemplate,
            IsActive = template.IsActive,
            RequiresWitness = template.RequiresWitness,
            ValidForDays = template.ValidForDays
        };
        _showTemplateDialog = true;
    }

    private async Task SaveTemplate()
    {
        // An Id of Guid.Empty selects create, and any other Id selects update.
        var result = _editTemplate.Id != Guid.Empty
            ? await ConsentService.UpdateTemplateAsync(_editTemplate)
            : await ConsentService.CreateTemplateAsync(_editTemplate);

        // Returns before closing the dialog, so the user's input stays in place for correction.
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }

        Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
        _showTemplateDialog = false;
        await Changed.InvokeAsync();
    }

    private async Task DeleteTemplate(ConsentTemplateDto template)
    {
        // Stops without calling the service when the confirmation returns false.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, template.Name)) return;

        var result = await ConsentService.DeleteTemplateAsync(template.Id);
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }

        Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
        await Changed.InvokeAsync();
    }

    /// <summary>
    /// The two known stored values map to resource keys that differ from them, and any other value
    /// is passed to L.Lookup unchanged.
    /// </summary>
    private string TypeLabel(string type) => type switch
    {
        "General" => L["General"],
        "Data Sharing" => L["DataSharing"],
        _ => L.Lookup(type)
    };
}
