/*
 * Reads and writes patient portal data through six generic repositories, one per entity type. Read
 * methods build EF Core queries from Query(), add Include for related rows, filter by patient or
 * account, load them with ToListAsync, and then project them to DTOs in memory. Write methods
 * build or load an entity, pass it to AddAsync or UpdateAsync, and map the result. Lookups that
 * find nothing return a result carrying a not-found error. Apart from the injected repositories,
 * no state is kept between calls.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Patient self-service reads (profile, bookings, history) plus staff handling of portal accounts
/// and messages. Every method returns a result object instead of throwing.
/// </summary>
public class PatientPortalService : IPatientPortalService
{
    /// <summary>
    /// The Include and ToListAsync calls below need each repository's Query() to return a query
    /// backed by EF Core.
    /// </summary>
    private readonly IRepository<Patient> _patientRepository;
    private readonly IRepository<Booking> _bookingRepository;
    private readonly IRepository<PatientTimelineEvent> _timelineRepository;
    private readonly IRepository<PatientAllergy> _allergyRepository;
    private readonly IRepository<PatientPortalAccount> _portalAccountRepository;
    private readonly IRepository<PortalMessage> _portalMessageRepository;

    /// <summary>
    /// The constructor does not check its arguments for null. A missing repository shows up only
    /// when a method first uses it, inside that method's try block, and is then returned as a
    /// Failure.
    /// </summary>
    public PatientPortalService(
        IRepository<Patient> patientRepository,
        IRepository<Booking> bookingRepository,
        IRepository<PatientTimelineEvent> timelineRepository,
        IRepository<PatientAllergy> allergyRepository,
        IRepository<PatientPortalAccount> portalAccountRepository,
        IRepository<PortalMessage> portalMessageRepository)
    {
        _patientRepository = patientRepository;
        _bookingRepository = bookingRepository;
        _timelineRepository = timelineRepository;
        _allergyRepository = allergyRepository;
        _portalAccountRepository = portalAccountRepository;
        _portalMessageRepository = portalMessageRepository;
    }

    #region Patient Portal

    /// <summary>
    /// Two queries run one after the other: first the patient with its lookups, then the active
    /// allergies. The allergy query runs only when the patient exists.
    /// </summary>
    public async Task<OperationResult<PatientPortalProfileDto>> GetProfileAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        // The catch also traps OperationCanceledException, so a cancelled request comes back as a
        // Failure carrying the exception message instead of propagating.
        try
        {
            // Gender and BloodType are included because the profile reads their Name. If either is
            // absent, the profile gets an empty string instead of null.
            var patient = await _patientRepository.Query().Include(p => p.Gender).Include(p => p.BloodType).FirstOrDefaultAsync(p => p.Id == patientId, cancellationToken);
            if (patient == null)
            {
                // A missing patient is reported as a not-found error, not a plain failure message,
                // so callers can tell the two apart.
                var notFound = new OperationResult<PatientPortalProfileDto>();
                notFound.AddNotFoundError("Patient");
                return notFound;
            }

            // Only active allergies are returned. Allergen is included so the catalog name can be
            // used.
            var allergies = await _allergyRepository.Query()
                .Include(a => a.Allergen)
                .Where(a => a.PatientId == patientId && a.IsActive)
                .ToListAsync(cancellationToken);

            // AllergenName prefers the catalog allergen's name and falls back to the name stored
            // on the allergy row. Severity is stored as text and parsed case-sensitively. Null
            // text, or text that matches no AllergySeverity member, becomes Unknown.
            var profile = new PatientPortalProfileDto
            {
                PatientId = patient.Id,
                Name = patient.Name,
                Phone = patient.Phone,
                Email = patient.Email,
                BirthDate = patient.BirthDate,
                Gender = patient.Gender?.Name ?? string.Empty,
                BloodType = patient.BloodType?.Name ?? string.Empty,
                Allergies = allergies.Select(a => new PatientAllergyDto
                {
                    Id = a.Id,
                    PatientId = a.PatientId,
                    AllergenId = a.AllergenId,
                    AllergenName = a.Allergen?.Name ?? a.AllergenName,
                    Type = a.Type,
                    Severity = Enum.TryParse<AllergySeverity>(a.Severity, out var sev) ? sev : AllergySeverity.Unknown,
                    IsActive = a.IsActive
                }).ToList()
            };

            return OperationResult<PatientPortalProfileDto>.Success(profile);
        }
        catch (Exception ex)
        {
            return OperationResult<PatientPortalProfileDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<PatientPortalBookingDto>>> GetUpcomingBookingsAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            // DateTime.Today is local midnight, so any booking dated today counts as upcoming even
            // if its time has passed. DoctorName falls back to the resource name, and Time is null
            // when StartDate is null.
            var bookings = await _bookingRepository.Query()
                .Include(b => b.Resource)
                .Include(b => b.Doctor)
                .Where(b => b.PatientId == patientId && b.Date >= DateTime.Today)
                .OrderBy(b => b.Date)
                .ToListAsync(cancellationToken);

            // Every booking is reported as Scheduled; no stored state is read. The Select is
            // deferred but runs over the loaded list, so enumerating it later does not query
            // again.
            var dtos = bookings.Select(b => new PatientPortalBookingDto
            {
                Id = b.Id,
                Date = b.Date,
                Time = b.StartDate?.TimeOfDay,
                DoctorName = b.Doctor?.Name ?? b.Resource?.Name,
                Status = "Scheduled"
            });

            return OperationResult<IEnumerable<PatientPortalBookingDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<PatientPortalBookingDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<PatientTimelineEntryDto>>> GetHistoryAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Ordering and Take run in the query, so only the 50 newest events come back, newest
            // first. Older events cannot be reached through this method.
            var events = await _timelineRepository.Query()
                .Where(e => e.PatientId == patientId)
                .OrderByDescending(e => e.EventDate)
                .Take(50)
                .ToListAsync(cancellationToken);

            // EventType is sent as its enum member name, not as a number.
            var dtos = events.Select(e => new PatientTimelineEntryDto
            {
                Date = e.EventDate,
                EventType = e.EventType.ToString(),
                Title = e.Title,
                Description = e.Description,
                EntityId = e.SourceEntityId,
                EntityType = e.SourceEntityType
            });

            return OperationResult<IEnumerable<PatientTimelineEntryDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<PatientTimelineEntryDto>>.Failure(ex.Message);
        }
    }

    #endregion

    #region Admin

    public async Task<OperationResult<IEnumerable<PatientPortalAccountDto>>> GetAccountsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Every account is returned with no filter or paging, newest first. Patient is
            // included so that names can be mapped.
            var accounts = await _portalAccountRepository.Query()
                .Include(a => a.Patient)
                .OrderByDescending(a => a.CreatedAt)
                .ToListAsync(cancellationToken);

            // MapAccountToDto gives an empty PatientName for any account whose Patient did not
            // load.
            var dtos = accounts.Select(MapAccountToDto);
            return OperationResult<IEnumerable<PatientPortalAccountDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<PatientPortalAccountDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<PatientPortalAccountDto>> CreateAccountAsync(PatientPortalCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // A new account starts active, with an unverified email and an empty PasswordHash.
            // Nothing here looks for an existing account with the same patient or email. If the
            // store rejects the insert, the exception becomes a Failure.
            var account = new PatientPortalAccount
            {
                PatientId = dto.PatientId,
                Email = dto.Email,
                PasswordHash = string.Empty,
                IsActive = true,
                EmailVerified = false
            };

            // The entity that AddAsync returns is the one mapped, so its Id and any values set by
            // the repository come from it.
            var created = await _portalAccountRepository.AddAsync(account, cancellationToken);
            // Patient is loaded separately so the DTO can carry a name. If the patient is missing,
            // the mapper yields an empty PatientName.
            created.Patient = await _patientRepository.GetByIdAsync(created.PatientId, cancellationToken);
            return OperationResult<PatientPortalAccountDto>.Success(MapAccountToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<PatientPortalAccountDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeactivateAccountAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // When no account has this id, the result carries a not-found error naming
            // PatientPortalAccount rather than a failure message.
            var account = await _portalAccountRepository.GetByIdAsync(id, cancellationToken);
            if (account == null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("PatientPortalAccount");
                return notFound;
            }

            // Deactivation keeps the record and only flips IsActive. ModifiedAt is set in UTC.
            account.IsActive = false;
            // An account that is already inactive is still updated and still reports Success, so
            // calling this twice has the same outcome as calling it once.
            account.ModifiedAt = DateTime.UtcNow;
            await _portalAccountRepository.UpdateAsync(account, cancellationToken);

            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Returns messages in both directions for one account. Reading them does not change IsRead.
    /// </summary>
    public async Task<OperationResult<IEnumerable<PortalMessageDto>>> GetMessagesAsync(Guid accountId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Messages are sorted oldest first by CreatedAt, so a thread reads in the order it was
            // written.
            var messages = await _portalMessageRepository.Query()
                .Where(m => m.PatientPortalAccountId == accountId)
                .OrderBy(m => m.CreatedAt)
                .ToListAsync(cancellationToken);

            var dtos = messages.Select(MapMessageToDto);
            return OperationResult<IEnumerable<PortalMessageDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<PortalMessageDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<PortalMessageDto>> SendMessageAsync(PortalMessageCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // IsRead starts as false whichever side sent the message.
            var message = new PortalMessage
            {
                PatientPortalAccountId = dto.PatientPortalAccountId,
                IsFromPatient = dto.IsFromPatient,
                Subject = dto.Subject,
                Body = dto.Body,
                IsRead = false
            };

            // CreatedAt is not set here. The DTO carries whatever the entity returned by AddAsync
            // holds.
            var created = await _portalMessageRepository.AddAsync(message, cancellationToken);
            return OperationResult<PortalMessageDto>.Success(MapMessageToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<PortalMessageDto>.Failure(ex.Message);
        }
    }

    #endregion

    #region Mapping

    /// <summary>
    /// PatientName is an empty string when Patient is not loaded, never null.
    /// </summary>
    private static PatientPortalAccountDto MapAccountToDto(PatientPortalAccount a) => new PatientPortalAccountDto
    {
        Id = a.Id,
        PatientId = a.PatientId,
        PatientName = a.Patient?.Name ?? string.Empty,
        Email = a.Email,
        IsActive = a.IsActive,
        EmailVerified = a.EmailVerified,
        LastLoginAt = a.LastLoginAt
    };

    /// <summary>
    /// Copies the stored fields one to one. CreatedAt is passed through as stored, without any time
    /// zone conversion.
    /// </summary>
    private static PortalMessageDto MapMessageToDto(PortalMessage m) => new PortalMessageDto
    {
        Id = m.Id,
        PatientPortalAccountId = m.PatientPortalAccountId,
        IsFromPatient = m.IsFromPatient,
        Subject = m.Subject,
        Body = m.Body,
        IsRead = m.IsRead,
        CreatedAt = m.CreatedAt
    };

    #endregion
}
