/*
 * Reads, upserts and removes the one communication-preference record looked up per patient, and
 * returns each outcome as a DTO inside an OperationResult. Each public method finds the record by
 * PatientId rather than by the record's own Id, so callers only ever pass the patient key. Every
 * method catches any exception and returns its message through Failure instead of throwing, so
 * callers must inspect the result. Only the read path asks for the Patient navigation through
 * Include, and that navigation is what fills PatientName in the mapped DTO.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class PatientCommunicationPreferenceService : IPatientCommunicationPreferenceService
{
    private readonly IRepository<PatientCommunicationPreference> _repository;

    public PatientCommunicationPreferenceService(IRepository<PatientCommunicationPreference> repository)
    {
        _repository = repository;
    }

    public async Task<OperationResult<PatientCommunicationPreferenceDto>> GetPatientPreferencesAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // The lookup filters on PatientId, not the record's Id. Include loads the patient so
            // that MapToDto can fill PatientName.
            var entity = await _repository.Query().Include(x => x.Patient).FirstOrDefaultAsync(x => x.PatientId == patientId, ct);
            // A missing record is reported by calling AddNotFoundError on an empty result rather
            // than through Failure, which keeps the not-found case apart from the exception path
            // below.
            if (entity == null)
            {
                var notFound = new OperationResult<PatientCommunicationPreferenceDto>();
                notFound.AddNotFoundError("PatientCommunicationPreference");
                return notFound;
            }
            return OperationResult<PatientCommunicationPreferenceDto>.Success(MapToDto(entity));
        }
        catch (Exception ex) { return OperationResult<PatientCommunicationPreferenceDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PatientCommunicationPreferenceDto>> SavePreferencesAsync(PatientCommunicationPreferenceDto dto, CancellationToken ct = default)
    {
        try
        {
            // UPSERT pattern
            var existing = await _repository.Query().FirstOrDefaultAsync(x => x.PatientId == dto.PatientId, ct);
            // When a record exists, every editable field is overwritten from the DTO, so a null or
            // false value in the DTO replaces what was stored. Id and PatientId are left as they
            // are.
            if (existing != null)
            {
                existing.PreferredChannel = dto.PreferredChannel;
                existing.PreferredLanguage = dto.PreferredLanguage;
                existing.AllowAppointmentReminders = dto.AllowAppointmentReminders;
                existing.AllowLabResultNotifications = dto.AllowLabResultNotifications;
                existing.AllowHealthTips = dto.AllowHealthTips;
                existing.AllowBillingNotifications = dto.AllowBillingNotifications;
                existing.AllowSurveyInvitations = dto.AllowSurveyInvitations;
                existing.QuietHoursStart = dto.QuietHoursStart;
                existing.QuietHoursEnd = dto.QuietHoursEnd;
                existing.Notes = dto.Notes;
                // ModifiedAt is stamped in UTC only on this update branch. The insert branch below
                // does not set it.
                existing.ModifiedAt = DateTime.UtcNow;
                await _repository.UpdateAsync(existing, ct);
                // This entity was queried without Include(Patient), so the returned PatientName
                // may be null.
                return OperationResult<PatientCommunicationPreferenceDto>.Success(MapToDto(existing));
            }
            var entity = new PatientCommunicationPreference
            {
                PatientId = dto.PatientId,
                PreferredChannel = dto.PreferredChannel,
                PreferredLanguage = dto.PreferredLanguage,
                AllowAppointmentReminders = dto.AllowAppointmentReminders,
                AllowLabResultNotifications = dto.AllowLabResultNotifications,
                AllowHealthTips = dto.AllowHealthTips,
                AllowBillingNotifications = dto.AllowBillingNotifications,
                AllowSurveyInvitations = dto.AllowSurveyInvitations,
                QuietHoursStart = dto.QuietHoursStart,
                QuietHoursEnd = dto.QuietHoursEnd,
                Notes = dto.Notes
            };
            // The DTO is mapped from the entity that AddAsync returns rather than from the local
            // object, so its Id is whatever that returned entity carries.
            var result = await _repository.AddAsync(entity, ct);
            return OperationResult<PatientCommunicationPreferenceDto>.Success(MapToDto(result));
        }
        catch (Exception ex) { return OperationResult<PatientCommunicationPreferenceDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// When no record exists for the patient, nothing is deleted and the method still returns
    /// Success, so calling it twice gives the same result.
    /// </summary>
    public async Task<OperationResult> DeletePreferencesAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            var existing = await _repository.Query().FirstOrDefaultAsync(x => x.PatientId == patientId, ct);
            // The record is first found by PatientId, and then its own Id is passed on, because
            // DeleteAsync takes the entity key.
            if (existing != null) await _repository.DeleteAsync(existing.Id, ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Null-conditional access on Patient leaves PatientName null whenever the navigation was not
    /// loaded, as in both SavePreferencesAsync branches.
    /// </summary>
    private static PatientCommunicationPreferenceDto MapToDto(PatientCommunicationPreference e) => new()
    {
        Id = e.Id, PatientId = e.PatientId, PatientName = e.Patient?.Name,
        PreferredChannel = e.PreferredChannel, PreferredLanguage = e.PreferredLanguage,
        AllowAppointmentReminders = e.AllowAppointmentReminders,
        AllowLabResultNotifications = e.AllowLabResultNotifications,
        AllowHealthTips = e.AllowHealthTips, AllowBillingNotifications = e.AllowBillingNotifications,
        AllowSurveyInvitations = e.AllowSurveyInvitations,
        QuietHoursStart = e.QuietHoursStart, QuietHoursEnd = e.QuietHoursEnd, Notes = e.Notes
    };
}
