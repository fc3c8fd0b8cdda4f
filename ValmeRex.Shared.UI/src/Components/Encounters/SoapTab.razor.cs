/*
 * Blazor component code exposing the examination DTO's follow-up period as an optional day count,
 * where zero or less reads as empty.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

using ValmeRex.Services.DTOs;

namespace ValmeRex.Shared.UI.Components.Encounters;

public partial class SoapTab : ComponentBase
{
    [Inject] private IStringLocalizer<ValmeRex.Shared.UI.AppStrings> L { get; set; } = default!;
    [Parameter] public ExaminationCreateUpdateDto Dto { get; set; } = new();

    private int? FollowUpDays
    {
        get => Dto.FollowUpPeriod > 0 ? Dto.FollowUpPeriod : null;
        // Null or non-positive input stores 0; for example, -3 is saved as 0 and reads back as
        // null.
        set => Dto.FollowUpPeriod = value is > 0 ? value.Value : 0;
    }
}
