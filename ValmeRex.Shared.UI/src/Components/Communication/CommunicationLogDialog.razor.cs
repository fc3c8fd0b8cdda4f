/*
 * Backs a MudBlazor dialog that shows one CommunicationLogDto. Its only action closes the cascaded
 * dialog instance without returning data.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using ValmeRex.Services.DTOs;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Communication;

/// <summary>Shows one sent message of the communication log.</summary>
public partial class CommunicationLogDialog
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// Defaults to an empty DTO, so the view has a non-null object when the caller passes no
    /// parameter.
    /// </summary>
    [Parameter] public CommunicationLogDto Log { get; set; } = new();

    private void Close() => MudDialog.Close();
}
