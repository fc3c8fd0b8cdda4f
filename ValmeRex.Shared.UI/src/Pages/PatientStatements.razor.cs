/*
 * Blazor page logic for patient statements: a user searches for a patient, selecting one loads
 * that patient's statements, and a dialog can generate a new statement for a chosen period.
 * Selection and the loaded list are shared state. Generating, marking sent and deleting each end
 * by calling OnPatientSelected again with the current patient to reload the list.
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

namespace ValmeRex.Shared.UI.Pages;

[Authorize]
[Route("/patient-statements")]
public partial class PatientStatements
{
    private PatientDto? _selectedPatient;
    /// <summary>
    /// Default period runs from one month before today to today, fixed when the component is
    /// created.
    /// </summary>
    private DateTime? _periodStart = DateTime.Today.AddMonths(-1);
    private DateTime? _periodEnd = DateTime.Today;
    private List<PatientStatementDto>? _statements;
    private string? _notes;
    private bool _showDialog;

    [Inject] private CurrencyFormatter Money { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IPatientService PatientService { get; set; } = default!;
    [Inject] private IPatientStatementService Service { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        // Blank or whitespace text returns no matches without calling the service.
        if (string.IsNullOrWhiteSpace(value)) return Array.Empty<PatientDto>();
        var result = await PatientService.SearchPatientsAsync(value, ct);
        return result.Valid ? result.Response : Array.Empty<PatientDto>();
    }

    private async Task OnPatientSelected(PatientDto? p)
    {
        _selectedPatient = p;
        // Null statements means no patient is selected; an empty list means a patient is selected
        // but nothing loaded.
        if (p is null) { _statements = null; return; }
        var result = await Service.GetByPatientAsync(p.Id, CancellationToken.None);
        _statements = result.Valid ? result.Response.ToList() : new();
    }

    private async Task Generate()
    {
        // Does nothing unless a patient and both period dates are set.
        if (_selectedPatient is null || _periodStart is null || _periodEnd is null) return;
        // Statement number is "ST-", the current UTC date as yyyyMMdd, a dash, then the first six
        // hex characters of a new GUID in upper case.
        var result = await Service.GenerateStatementAsync(new PatientStatementCreateDto
        {
            PatientId = _selectedPatient.Id,
            StatementNumber = $"ST-{DateTime.UtcNow:yyyyMMdd}-{Guid.NewGuid().ToString("N")[..6].ToUpper()}",
            PeriodStart = _periodStart.Value,
            PeriodEnd = _periodEnd.Value,
            Notes = _notes
        });
        // On failure the dialog stays open and the list is not reloaded.
        if (result.Valid)
        {
            _showDialog = false;
            await OnPatientSelected(_selectedPatient);
        }
    }

    /// <summary>
    /// Passing false skips a forced full page load.
    /// </summary>
    private void Print(Guid id) => Navigation.NavigateTo($"/print/PatientStatement/{id}", false);

    private static StatusTone GetStatementTone(ValmeRex.Data.Models.StatementStatus status)
    {
        // Any status not listed maps to Neutral.
        return status switch
        {
            ValmeRex.Data.Models.StatementStatus.Paid => StatusTone.Success,
            ValmeRex.Data.Models.StatementStatus.Sent => StatusTone.Info,
            ValmeRex.Data.Models.StatementStatus.Overdue => StatusTone.Danger,
            _ => StatusTone.Neutral
        };
    }

    private async Task MarkSent(Guid id)
    {
        await Service.MarkSentAsync(id, "Email");
        await OnPatientSelected(_selectedPatient);
    }

    private async Task Delete(PatientStatementDto statement)
    {
        // Nothing is deleted unless the user confirms the prompt naming the statement number.
        var confirmed = await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, statement.StatementNumber);
        if (!confirmed) return;
        await Service.DeleteAsync(statement.Id);
        await OnPatientSelected(_selectedPatient);
    }
}
