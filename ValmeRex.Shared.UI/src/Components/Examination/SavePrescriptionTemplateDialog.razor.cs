/*
 * Dialog that collects a template name and a personal-or-shared choice, then closes with a new
 * PrescriptionTemplateDto carrying them, or cancels.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using ValmeRex.Services.DTOs;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Examination;

public partial class SavePrescriptionTemplateDialog
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public bool CanManageShared { get; set; }

    private string _name = string.Empty;
    private bool _personal = true;

    private void SaveOnEnter(KeyboardEventArgs args)
    {
        if (args.Key == "Enter") Save();
    }

    private void Save()
    {
        // Blank names are ignored and the dialog stays open.
        if (string.IsNullOrWhiteSpace(_name)) return;
        // Users who cannot manage shared templates always get a personal template, whatever the
        // toggle says.
        MudDialog.Close(DialogResult.Ok(new PrescriptionTemplateDto { Name = _name.Trim(), IsPersonal = _personal || !CanManageShared }));
    }

    private void Cancel() => MudDialog.Cancel();
}
