using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Shared.UI.Services;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Communication;

/// <summary>
/// A message template's fields, new (no Template given) or as loaded; closes with the edited
/// CommunicationTemplateDto for the page to create or update.
/// </summary>
public partial class CommunicationTemplateDialog
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private CultureState CultureState { get; set; } = null!;
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public CommunicationTemplateDto? Template { get; set; }

    private CommunicationTemplateDto _model = new();

    private bool CanSave => !string.IsNullOrWhiteSpace(_model.Name) && !string.IsNullOrWhiteSpace(_model.Body);

    protected override void OnInitialized()
    {
        _model = Template ?? new CommunicationTemplateDto
        {
            Type = nameof(CommunicationType.SMS),
            Category = nameof(TemplateCategory.General),
            // A new template starts in the language the user works in (English unless the UI is
            // Arabic), as the consent panel lists templates in the current language first.
            Language = CultureState.GetCurrentCulture().TwoLetterISOLanguageName == "ar" ? "ar" : "en",
            IsActive = true,
        };
    }

    private void Save()
    {
        if (!CanSave) return;
        _model.Name = _model.Name.Trim();
        MudDialog.Close(DialogResult.Ok(_model));
    }

    private void Cancel() => MudDialog.Cancel();
}
