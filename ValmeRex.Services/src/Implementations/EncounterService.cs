/*
 * Reads and writes clinical encounters and the episodes of care that group them, converting
 * between EF Core entities and DTOs. Encounter calls go through _encounterRepo and episode calls
 * go through _episodeRepo. Reads build Query() chains with Include so the two private mappers can
 * fill in patient, practitioner and employee names, or count encounters. Writes build or change
 * entities from DTO fields, save them and then map the saved entity. Each public method returns an
 * OperationResult, and lookups by id report a missing row as a not-found error. Times set by the
 * service are in UTC, and some fields are written only on create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations
{
    /// <summary>
    /// FHIR-aligned service for Episodes of Care and Encounters.
    /// </summary>
    public class EncounterService : IEncounterService
    {
        /// <summary>
        /// Used for every encounter read, create, update and delete in this class.
        /// </summary>
        private readonly IRepository<Encounter> _encounterRepo;
        /// <summary>
        /// Used for every episode-of-care operation, in the same way _encounterRepo is used for
        /// encounters.
        /// </summary>
        private readonly IRepository<EpisodeOfCare> _episodeRepo;
        private readonly ClinicDbContext _context;

        /// <summary>
        /// Every public method catches all exceptions and returns them as a failed OperationResult
        /// carrying only the message, so callers never see a thrown exception.
        /// </summary>
        public EncounterService(
            IRepository<Encounter> encounterRepo,
            IRepository<EpisodeOfCare> episodeRepo,
            ClinicDbContext context)
        {
            // The constructor only stores the injected dependencies and does no work of its own.
            _encounterRepo = encounterRepo;
            _episodeRepo = episodeRepo;
            _context = context;
        }

        /// <summary>
        /// Patient, practitioner and participant employees are included so the mapper can fill the
        /// name fields. Results are ordered newest StartTime first.
        /// </summary>
        public async Task<OperationResult<IEnumerable<EncounterDto>>> GetPatientEncountersAsync(Guid patientId, CancellationToken ct = default)
        {
            try
            {
                // A patientId with no encounters gives a successful empty list, not a not-found
                // error. For example, encounters that started at 09:00 and at 14:00 come back with
                // the 14:00 one first.
                var results = await _encounterRepo.Query()
                    .Include(e => e.Patient)
                    .Include(e => e.PrimaryPractitioner)
                    .Include(e => e.Participants)
                    .ThenInclude(p => p.Employee)
                    .Where(e => e.PatientId == patientId)
                    .OrderByDescending(e => e.StartTime)
                    .ToListAsync(ct);

                // Select is lazy, so the mapping runs each time the caller enumerates the result
                // rather than here.
                return OperationResult<IEnumerable<EncounterDto>>.Success(results.Select(MapEncounterToDto));
            }
            catch (Exception ex)
            {
                return OperationResult<IEnumerable<EncounterDto>>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Uses the same Include chain as GetPatientEncountersAsync, so a single encounter gets the
        /// same name and participant fields as one taken from the list.
        /// </summary>
        public async Task<OperationResult<EncounterDto>> GetEncounterByIdAsync(Guid id, CancellationToken ct = default)
        {
            try
            {
                // FirstOrDefaultAsync returns null when no row matches, and the check below relies
                // on that.
                var encounter = await _encounterRepo.Query()
                    .Include(x => x.Patient)
                    .Include(x => x.PrimaryPractitioner)
                    .Include(x => x.Participants)
                    .ThenInclude(p => p.Employee)
                    .FirstOrDefaultAsync(x => x.Id == id, ct);

                // A missing id yields a result with a not-found error rather than a Failure with a
                // message.
                if (encounter == null)
                {
                    var notFound = new OperationResult<EncounterDto>();
                    notFound.AddNotFoundError("Encounter");
                    return notFound;
                }

                // Participants become an empty list if the navigation is null, so callers can
                // enumerate them without a null check.
                return OperationResult<EncounterDto>.Success(MapEncounterToDto(encounter));
            }
            catch (Exception ex)
            {
                return OperationResult<EncounterDto>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Copies every settable DTO field except Id onto a new entity, saves it, and returns the
        /// mapped result of the save.
        /// </summary>
        public async Task<OperationResult<EncounterDto>> CreateEncounterAsync(EncounterDto dto, CancellationToken ct = default)
        {
            try
            {
                // The entity Id is not taken from the DTO. A missing StartTime becomes the current
                // UTC time.
                var entity = new Encounter
                {
                    PatientId = dto.PatientId,
                    BookingId = dto.BookingId,
                    PrimaryPractitionerId = dto.PrimaryPractitionerId,
                    EpisodeOfCareId = dto.EpisodeOfCareId,
                    Status = dto.Status,
                    EncounterClass = dto.EncounterClass,
                    EncounterType = dto.EncounterType,
                    ReasonForVisit = dto.ReasonForVisit,
                    StartTime = dto.StartTime ?? DateTime.UtcNow,
                    EndTime = dto.EndTime,
                    DischargeDisposition = dto.DischargeDisposition,
                    TotalCharge = dto.TotalCharge,
                    Notes = dto.Notes
                };

                // The entity returned by AddAsync is the one mapped below, so any values it fills
                // in, such as the Id, reach the caller.
                var created = await _encounterRepo.AddAsync(entity, ct);
                // No related data is queried here, so name fields in the returned DTO are filled
                // only if those navigations are already set on the entity.
                return OperationResult<EncounterDto>.Success(MapEncounterToDto(created));
            }
            catch (Exception ex)
            {
                return OperationResult<EncounterDto>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Loads the tracked entity, overwrites the editable fields, saves it, and maps the same
        /// instance back.
        /// </summary>
        public async Task<OperationResult<EncounterDto>> UpdateEncounterAsync(Guid id, EncounterDto dto, CancellationToken ct = default)
        {
            try
            {
                // This is loaded without includes, so the returned DTO has the same limits on name
                // fields as on create.
                var entity = await _encounterRepo.GetByIdAsync(id, ct);
                // GetByIdAsync is expected to return null for an unknown id. That case gives the
                // same not-found result as GetEncounterByIdAsync.
                if (entity == null)
                {
                    var notFound = new OperationResult<EncounterDto>();
                    notFound.AddNotFoundError("Encounter");
                    return notFound;
                }

                // PatientId, BookingId and StartTime are never changed after creation. Every field
                // below is overwritten as given, including null values from the DTO.
                entity.PrimaryPractitionerId = dto.PrimaryPractitionerId;
                // Setting a different EpisodeOfCareId moves the encounter to another episode, and
                // a null value detaches it from any episode.
                entity.EpisodeOfCareId = dto.EpisodeOfCareId;
                entity.Status = dto.Status;
                entity.EncounterClass = dto.EncounterClass;
                entity.EncounterType = dto.EncounterType;
                entity.ReasonForVisit = dto.ReasonForVisit;
                // A null EndTime in the DTO clears an end time that was recorded before.
                entity.EndTime = dto.EndTime;
                entity.DischargeDisposition = dto.DischargeDisposition;
                // TotalCharge is replaced by the DTO value, not added to it.
                entity.TotalCharge = dto.TotalCharge;
                entity.Notes = dto.Notes;
                // The modification time is recorded in UTC.
                entity.ModifiedAt = DateTime.UtcNow;

                // The field changes above exist only in memory until this call. If it throws, the
                // catch returns a Failure and the caller gets no DTO.
                await _encounterRepo.UpdateAsync(entity, ct);
                return OperationResult<EncounterDto>.Success(MapEncounterToDto(entity));
            }
            catch (Exception ex)
            {
                return OperationResult<EncounterDto>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// The result is Success whenever DeleteAsync returns without throwing.
        /// </summary>
        public async Task<OperationResult> DeleteEncounterAsync(Guid id, CancellationToken ct = default)
        {
            try
            {
                // There is no existence check here. Any exception from the repository becomes a
                // Failure.
                await _encounterRepo.DeleteAsync(id, ct);
                return OperationResult.Success();
            }
            catch (Exception ex)
            {
                return OperationResult.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Episodes are ordered newest PeriodStart first. A patient with no episodes gives a
        /// successful empty list.
        /// </summary>
        public async Task<OperationResult<IEnumerable<EpisodeOfCareDto>>> GetPatientEpisodesAsync(Guid patientId, CancellationToken ct = default)
        {
            try
            {
                // Encounters are included only so the mapper can count them.
                var results = await _episodeRepo.Query()
                    .Include(e => e.Patient)
                    .Include(e => e.ManagingPractitioner)
                    .Include(e => e.Encounters)
                    .Where(e => e.PatientId == patientId)
                    .OrderByDescending(e => e.PeriodStart)
                    .ToListAsync(ct);

                // EncounterCount is computed from the Encounters collection loaded by the Include
                // above, not by a separate count query.
                return OperationResult<IEnumerable<EpisodeOfCareDto>>.Success(results.Select(MapEpisodeToDto));
            }
            catch (Exception ex)
            {
                return OperationResult<IEnumerable<EpisodeOfCareDto>>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Copies the DTO onto a new episode without its Id and saves it. The returned
        /// EncounterCount is the size of the Encounters collection on the saved entity, or 0 if
        /// that collection is null.
        /// </summary>
        public async Task<OperationResult<EpisodeOfCareDto>> CreateEpisodeAsync(EpisodeOfCareDto dto, CancellationToken ct = default)
        {
            try
            {
                // A PeriodStart left at default(DateTime) becomes the current UTC time.
                var entity = new EpisodeOfCare
                {
                    PatientId = dto.PatientId,
                    ManagingPractitionerId = dto.ManagingPractitionerId,
                    Status = dto.Status,
                    Type = dto.Type,
                    Diagnosis = dto.Diagnosis,
                    PeriodStart = dto.PeriodStart == default ? DateTime.UtcNow : dto.PeriodStart,
                    PeriodEnd = dto.PeriodEnd,
                    Notes = dto.Notes
                };

                // As with encounters, the entity returned by AddAsync is the one mapped.
                var created = await _episodeRepo.AddAsync(entity, ct);
                return OperationResult<EpisodeOfCareDto>.Success(MapEpisodeToDto(created));
            }
            catch (Exception ex)
            {
                return OperationResult<EpisodeOfCareDto>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Follows the same load, overwrite, save and map order as UpdateEncounterAsync, applied to
        /// episodes.
        /// </summary>
        public async Task<OperationResult<EpisodeOfCareDto>> UpdateEpisodeAsync(Guid id, EpisodeOfCareDto dto, CancellationToken ct = default)
        {
            try
            {
                var entity = await _episodeRepo.GetByIdAsync(id, ct);
                // An unknown id returns a not-found error for "EpisodeOfCare" and saves nothing.
                if (entity == null)
                {
                    var notFound = new OperationResult<EpisodeOfCareDto>();
                    notFound.AddNotFoundError("EpisodeOfCare");
                    return notFound;
                }

                // PatientId and PeriodStart are never changed after creation.
                entity.ManagingPractitionerId = dto.ManagingPractitionerId;
                // Like the encounter update, each of these assignments takes the DTO value as
                // given, so null values clear the stored ones.
                entity.Status = dto.Status;
                entity.Type = dto.Type;
                entity.Diagnosis = dto.Diagnosis;
                // A null PeriodEnd clears an end date that was recorded before.
                entity.PeriodEnd = dto.PeriodEnd;
                entity.Notes = dto.Notes;
                // Recorded in UTC on every successful update.
                entity.ModifiedAt = DateTime.UtcNow;

                // Nothing is saved until this call. The mapping after it uses the in-memory
                // entity, which was loaded without includes, so the name fields depend on what
                // GetByIdAsync loaded.
                await _episodeRepo.UpdateAsync(entity, ct);
                // The returned EncounterCount is the size of the Encounters collection on this
                // entity, or 0 when it is null.
                return OperationResult<EpisodeOfCareDto>.Success(MapEpisodeToDto(entity));
            }
            catch (Exception ex)
            {
                return OperationResult<EpisodeOfCareDto>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Mirrors DeleteEncounterAsync: there is no existence check, and any exception from the
        /// repository becomes a Failure.
        /// </summary>
        public async Task<OperationResult> DeleteEpisodeAsync(Guid id, CancellationToken ct = default)
        {
            try
            {
                // The effect on encounters that point at this episode depends on the repository
                // and the database, which this method does not inspect.
                await _episodeRepo.DeleteAsync(id, ct);
                return OperationResult.Success();
            }
            catch (Exception ex)
            {
                return OperationResult.Failure(ex.Message);
            }
        }

        // --- HELPER MAPPERS ---

        private static EncounterDto MapEncounterToDto(Encounter e) => new()
        {
            Id = e.Id,
            PatientId = e.PatientId,
            PatientName = e.Patient?.Name,
            BookingId = e.BookingId,
            PrimaryPractitionerId = e.PrimaryPractitionerId,
            PrimaryPractitionerName = e.PrimaryPractitioner?.Name,
            EpisodeOfCareId = e.EpisodeOfCareId,
            Status = e.Status,
            EncounterClass = e.EncounterClass,
            EncounterType = e.EncounterType,
            ReasonForVisit = e.ReasonForVisit,
            StartTime = e.StartTime,
            EndTime = e.EndTime,
            DischargeDisposition = e.DischargeDisposition,
            TotalCharge = e.TotalCharge,
            Notes = e.Notes,
            Participants = e.Participants?.Select(p => new EncounterParticipantDto
            {
                Id = p.Id,
                EncounterId = p.EncounterId,
                EmployeeId = p.EmployeeId,
                EmployeeName = p.Employee?.Name,
                Role = p.Role,
                PeriodStart = p.PeriodStart,
                PeriodEnd = p.PeriodEnd
            }).ToList() ?? new List<EncounterParticipantDto>()
        };

        /// <summary>
        /// EncounterCount is 0 when Encounters is null.
        /// </summary>
        private static EpisodeOfCareDto MapEpisodeToDto(EpisodeOfCare e) => new()
        {
            Id = e.Id,
            PatientId = e.PatientId,
            PatientName = e.Patient?.Name,
            ManagingPractitionerId = e.ManagingPractitionerId,
            ManagingPractitionerName = e.ManagingPractitioner?.Name,
            Status = e.Status,
            Type = e.Type,
            Diagnosis = e.Diagnosis,
            PeriodStart = e.PeriodStart,
            PeriodEnd = e.PeriodEnd,
            Notes = e.Notes,
            EncounterCount = e.Encounters?.Count ?? 0
        };
    }
}
