/*
 * Runs two-way synchronisation between client devices and the clinic database through Entity
 * Framework Core. ProcessSyncAsync first fixes the tenant for the request. It then writes the
 * device's pushed patients, bookings, examinations and prescriptions, using version checks and
 * timestamp-based conflict handling. Next it reads every entity and lookup row changed since the
 * device's last sync, and finally it records per-device sync counters. All methods share one
 * ClinicDbContext, so entities found, added or changed in one step stay tracked and visible to
 * later steps until SaveChangesAsync commits them. The tenant that EnsureTenantAsync sets on the
 * shared TenantAccessor is the one ResolveTenantId later stamps on, and checks against, every
 * written row.
 */
using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;

namespace ValmeRex.Services.Implementations;

public class SyncService : ISyncService
{
    /// <summary>
    /// Shared unit of work: change tracking across ApplyLocalChangesAsync,
    /// SyncExaminationRelationsAsync and UpdateDeviceSyncStateAsync relies on every step using this
    /// same context.
    /// </summary>
    private readonly ClinicDbContext _context;
    /// <summary>
    /// Carries the current tenant; EnsureTenantAsync may set it, and ResolveTenantId reads it for
    /// every row written.
    /// </summary>
    private readonly TenantAccessor _tenantAccessor;

    public SyncService(ClinicDbContext context, TenantAccessor tenantAccessor)
    {
        _context = context;
        _tenantAccessor = tenantAccessor;
    }

    public async Task<SyncResponse> ProcessSyncAsync(SyncRequest request)
    {
        // Runs outside the try block, so a tenant mismatch or an unverifiable tenant throws to the
        // caller instead of coming back as a response with Success false. It must also run first,
        // because every later write checks its TenantId against the tenant set here.
        await EnsureTenantAsync(request.TenantId, request.TenantKey);

        // SyncTime is captured before any local change is written, so rows saved during this call
        // get a ModifiedAt slightly later than it.
        var response = new SyncResponse
        {
            SyncTime = DateTime.UtcNow,
            Success = true
        };

        try
        {
            // Apply local changes to server
            var conflicts = await ApplyLocalChangesAsync(request.LocalChanges);
            // The list holds every version mismatch, including those the server side won and left
            // unapplied.
            response.Conflicts = conflicts;

            // Get server changes since last sync
            response.ServerChanges = await GetChangesSinceAsync(request.LastSyncTime);

            // Update device sync state
            await UpdateDeviceSyncStateAsync(request.DeviceId, response.SyncTime, conflicts.Count);
        }
        catch (Exception ex)
        {
            // ApplyLocalChangesAsync saves before the change query and the device update run, so
            // if a later step throws, the pushed changes stay committed while the response reports
            // failure and ServerChanges keeps its default.
            response.Success = false;
            response.ErrorMessage = ex.Message;
        }

        return response;
    }

    /// <summary>
    /// Builds the pull half of the sync: for each synced table, the rows created or modified
    /// strictly after since. The Where clauses here don't test IsDeleted; the DTOs carry that flag.
    /// Main entities are loaded first and mapped in memory, while lookup tables are projected to
    /// LookupSyncDto inside the query.
    /// </summary>
    public async Task<SyncPayload> GetChangesSinceAsync(DateTime? since)
    {
        // A null since becomes DateTime.MinValue, so a first sync gets every row whose CreatedAt
        // is later than that, in effect a full snapshot. The comparison is strict, so a row
        // changed exactly at since is not sent again.
        var sinceDate = since ?? DateTime.MinValue;
        var payload = new SyncPayload();

        // Get patients changed since
        var patients = await _context.Patients
            .Include(p => p.Conditions)
            .Where(p => p.CreatedAt > sinceDate || (p.ModifiedAt.HasValue && p.ModifiedAt > sinceDate))
            .ToListAsync();

        // ChronicIds keeps only conditions that have a ChronicId, read from the Conditions
        // collection loaded by the Include above; a null Code is sent as an empty string.
        payload.Patients = patients.Select(p => new PatientSyncDto
        {
            Id = p.Id,
            Code = p.Code ?? string.Empty,
            Name = p.Name,
            GenderId = p.GenderId,
            BirthDate = p.BirthDate,
            Phone01 = p.Phone01,
            Phone02 = p.Phone02,
            Phone03 = p.Phone03,
            Address = p.Address,
            BloodTypeId = p.BloodTypeId,
            ChronicIds = p.Conditions.Where(c => c.ChronicId != null).Select(c => c.ChronicId!.Value).ToList(),
            CreatedAt = p.CreatedAt,
            ModifiedAt = p.ModifiedAt,
            IsDeleted = p.IsDeleted,
            TenantId = p.TenantId,
            Version = p.Version
        }).ToList();

        // Get bookings changed since
        var bookings = await _context.Bookings
            .Where(b => b.CreatedAt > sinceDate || (b.ModifiedAt.HasValue && b.ModifiedAt > sinceDate))
            .ToListAsync();

        // Status folds the flags into one number. IsExamined gives 2 even if the absent flag is
        // also set, IsAbsent true gives 1, and anything else gives 0. Example: IsExamined false,
        // IsAbsent true → 1.
        payload.Bookings = bookings.Select(b => new BookingSyncDto
        {
            Id = b.Id,
            Date = b.Date,
            PatientId = b.PatientId,
            QueueNumber = b.Number,
            Status = b.IsExamined ? 2 : (b.IsAbsent == true ? 1 : 0),
            CreatedAt = b.CreatedAt,
            ModifiedAt = b.ModifiedAt,
            IsDeleted = b.IsDeleted,
            TenantId = b.TenantId,
            Version = b.Version
        }).ToList();

        // Get examinations changed since
        var examinations = await _context.Examinations
            .Include(e => e.Diagnoses)
            .Include(e => e.Prescriptions)
            .Where(e => e.CreatedAt > sinceDate || (e.ModifiedAt.HasValue && e.ModifiedAt > sinceDate))
            .ToListAsync();

        // Vitals are stored as double and narrowed here. The decimal casts keep the value, while
        // the int? casts truncate toward zero, so a stored blood pressure of 120.7 is sent as 120.
        // Nested prescriptions come from the Include and are mapped without IsDeleted or Version,
        // unlike the top-level Prescriptions list.
        payload.Examinations = examinations.Select(e => new ExaminationSyncDto
        {
            Id = e.Id,
            Date = e.Date,
            BookingId = e.BookingId,
            Weight = (decimal?)e.Weight,
            SystolicBP = (int?)e.BloodPressureHigh,
            DiastolicBP = (int?)e.BloodPressureLow,
            Temperature = (decimal?)e.Temperature,
            RespiratoryRate = (int?)e.RespiratoryRate,
            PositiveData = e.PositiveData,
            FollowUpData = e.FollowUpData,
            DiagnosisIds = e.Diagnoses.Select(d => d.DiagnosisId).ToList(),
            Prescriptions = e.Prescriptions.Select(p => new PrescriptionSyncDto
            {
                Id = p.Id,
                ExaminationId = p.ExaminationId,
                MedicationId = p.MedicationId,
                MedicationUsageId = p.MedicationUsageId,
                Duration = p.Duration,
                Notes = p.Notes,
                TenantId = p.TenantId,
                CreatedAt = p.CreatedAt,
                ModifiedAt = p.ModifiedAt
            }).ToList(),
            CreatedAt = e.CreatedAt,
            ModifiedAt = e.ModifiedAt,
            IsDeleted = e.IsDeleted,
            TenantId = e.TenantId,
            Version = e.Version
        }).ToList();

        // Prescriptions are also sent on their own, filtered by their own timestamps. A changed
        // prescription whose examination is unchanged therefore still reaches the device, and one
        // under a changed examination can appear both here and inside that examination.
        var prescriptions = await _context.Prescriptions
            .Where(p => p.CreatedAt > sinceDate || (p.ModifiedAt.HasValue && p.ModifiedAt > sinceDate))
            .ToListAsync();

        payload.Prescriptions = prescriptions.Select(p => new PrescriptionSyncDto
        {
            Id = p.Id,
            ExaminationId = p.ExaminationId,
            MedicationId = p.MedicationId,
            MedicationUsageId = p.MedicationUsageId,
            Duration = p.Duration,
            Notes = p.Notes,
            CreatedAt = p.CreatedAt,
            ModifiedAt = p.ModifiedAt,
            IsDeleted = p.IsDeleted,
            TenantId = p.TenantId,
            Version = p.Version
        }).ToList();

        // Get master data (medications, diagnoses) changed since
        var medications = await _context.Medications
            .Where(m => m.CreatedAt > sinceDate || (m.ModifiedAt.HasValue && m.ModifiedAt > sinceDate))
            .ToListAsync();

        // Medication and diagnosis master data use the same strict created-or-modified filter as
        // the clinical records.
        payload.Medications = medications.Select(m => new MedicationSyncDto
        {
            Id = m.Id,
            Name = m.Name,
            GenericName = m.GenericName,
            MedicationTypeId = m.MedicationTypeId,
            DosageForm = m.DosageForm,
            Strength = m.Strength,
            Manufacturer = m.Manufacturer,
            Notes = m.Notes,
            IsActive = m.IsActive,
            CreatedAt = m.CreatedAt,
            ModifiedAt = m.ModifiedAt,
            IsDeleted = m.IsDeleted,
            TenantId = m.TenantId,
            Version = m.Version
        }).ToList();

        var diagnoses = await _context.Diagnoses
            .Where(d => d.CreatedAt > sinceDate || (d.ModifiedAt.HasValue && d.ModifiedAt > sinceDate))
            .ToListAsync();

        payload.Diagnoses = diagnoses.Select(d => new DiagnosisSyncDto
        {
            Id = d.Id,
            Name = d.Name,
            Description = d.Description,
            IcdCode = d.IcdCode,
            CreatedAt = d.CreatedAt,
            ModifiedAt = d.ModifiedAt,
            IsDeleted = d.IsDeleted,
            TenantId = d.TenantId,
            Version = d.Version
        }).ToList();

        // Get lookup data (genders, blood types, chronics, medication types/usages) changed since
        payload.Genders = await _context.Genders
            .Where(g => g.CreatedAt > sinceDate || (g.ModifiedAt.HasValue && g.ModifiedAt > sinceDate))
            .Select(g => new LookupSyncDto { Id = g.Id, Name = g.Name })
            .ToListAsync();

        // Lookup rows carry only Id, Name and, for some tables, a description; no deletion flag or
        // version travels with them.
        payload.BloodTypes = await _context.BloodTypes
            .Where(b => b.CreatedAt > sinceDate || (b.ModifiedAt.HasValue && b.ModifiedAt > sinceDate))
            .Select(b => new LookupSyncDto { Id = b.Id, Name = b.Name })
            .ToListAsync();

        payload.Chronics = await _context.Chronics
            .Where(c => c.CreatedAt > sinceDate || (c.ModifiedAt.HasValue && c.ModifiedAt > sinceDate))
            .Select(c => new LookupSyncDto { Id = c.Id, Name = c.Name, Description = c.Description })
            .ToListAsync();

        payload.MedicationTypes = await _context.MedicationTypes
            .Where(m => m.CreatedAt > sinceDate || (m.ModifiedAt.HasValue && m.ModifiedAt > sinceDate))
            .Select(m => new LookupSyncDto { Id = m.Id, Name = m.Name, Description = m.Description })
            .ToListAsync();

        // For medication usages, the LookupSyncDto Description is filled from Instructions.
        payload.MedicationUsages = await _context.MedicationUsages
            .Where(m => m.CreatedAt > sinceDate || (m.ModifiedAt.HasValue && m.ModifiedAt > sinceDate))
            .Select(m => new LookupSyncDto { Id = m.Id, Name = m.Name, Description = m.Instructions })
            .ToListAsync();

        return payload;
    }

    /// <summary>
    /// Returns null when the device has never synced or was reset; otherwise it copies the stored
    /// counters into a new DeviceSyncState within the query.
    /// </summary>
    public Task<DeviceSyncState?> GetDeviceSyncStateAsync(string deviceId)
    {
        return _context.DeviceSyncStates
            .Where(state => state.DeviceId == deviceId)
            .Select(state => new DeviceSyncState
            {
                DeviceId = state.DeviceId,
                LastSyncTime = state.LastSyncTime,
                TotalSyncs = state.TotalSyncs,
                ConflictsResolved = state.ConflictsResolved
            })
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Deletes the device's counter record straight away with its own SaveChangesAsync, and does
    /// nothing if no record exists. The next ProcessSyncAsync for that device creates a new record,
    /// so its counters restart from that record's initial values.
    /// </summary>
    public async Task ResetDeviceSyncStateAsync(string deviceId)
    {
        var existing = await _context.DeviceSyncStates.FirstOrDefaultAsync(item => item.DeviceId == deviceId);
        if (existing is null)
        {
            return;
        }

        _context.DeviceSyncStates.Remove(existing);
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Applies each pushed entity type in a fixed order: patients, bookings, examinations with
    /// their diagnoses and prescriptions, then standalone prescriptions. Each record takes one of
    /// three paths. An unknown Id is inserted at version 1. A client version exactly one above the
    /// server's updates the row and adopts the client version. Anything else is a conflict settled
    /// by ResolveConflict. Nothing reaches the database until the single save at the end.
    /// </summary>
    private async Task<List<SyncConflict>> ApplyLocalChangesAsync(SyncPayload localChanges)
    {
        var conflicts = new List<SyncConflict>();

        // Apply patients
        foreach (var patientDto in localChanges.Patients)
        {
            // FindAsync checks tracked entities before querying, so a patient already loaded or
            // added earlier in this context is reused.
            var existing = await _context.Patients.FindAsync(patientDto.Id);
            
            // An insert ignores the client's Version and starts at 1. A missing BirthDate becomes
            // today's local date, while CreatedAt keeps the client value.
            if (existing == null)
            {
                // New record
                var patient = new Patient
                {
                    Id = patientDto.Id,
                    TenantId = ResolveTenantId(patientDto.TenantId),
                    Code = patientDto.Code,
                    Name = patientDto.Name,
                    GenderId = patientDto.GenderId,
                    BirthDate = patientDto.BirthDate ?? DateTime.Today,
                    Phone01 = patientDto.Phone01,
                    Phone02 = patientDto.Phone02,
                    Phone03 = patientDto.Phone03,
                    Address = patientDto.Address,
                    BloodTypeId = patientDto.BloodTypeId,
                    CreatedAt = patientDto.CreatedAt,
                    ModifiedAt = DateTime.UtcNow,
                    IsDeleted = patientDto.IsDeleted,
                    Version = 1
                };
                _context.Patients.Add(patient);
            }
            else if (existing.Version == patientDto.Version - 1)
            {
                // No conflict, update
                existing.Name = patientDto.Name;
                existing.GenderId = patientDto.GenderId;
                // A null BirthDate keeps the stored date rather than clearing it, and an update
                // never changes Code.
                existing.BirthDate = patientDto.BirthDate ?? existing.BirthDate;
                existing.Phone01 = patientDto.Phone01;
                existing.Phone02 = patientDto.Phone02;
                existing.Phone03 = patientDto.Phone03;
                existing.Address = patientDto.Address;
                existing.BloodTypeId = patientDto.BloodTypeId;
                existing.ModifiedAt = DateTime.UtcNow;
                // Throws if the record names a tenant other than the current one, and since
                // nothing is saved until the end, that aborts the whole batch.
                existing.TenantId = ResolveTenantId(patientDto.TenantId);
                // Example: with server version 3, a client sending 4 overwrites the fields and the
                // version becomes 4; a client sending 3 or 5 takes the conflict path instead.
                existing.Version = patientDto.Version;
                existing.IsDeleted = patientDto.IsDeleted;
            }
            else
            {
                // Conflict detected
                var conflict = ResolveConflict("Patient", patientDto.Id, patientDto, existing.ModifiedAt ?? existing.CreatedAt);
                conflicts.Add(conflict);
                
                // The client wins only when its timestamp is strictly later than the server's
                // ModifiedAt, or the server's CreatedAt if the row was never modified.
                if (conflict.Resolution == "ClientWins")
                {
                    existing.Name = patientDto.Name;
                    existing.GenderId = patientDto.GenderId;
                    existing.BirthDate = patientDto.BirthDate ?? existing.BirthDate;
                    existing.Phone01 = patientDto.Phone01;
                    existing.Phone02 = patientDto.Phone02;
                    existing.Phone03 = patientDto.Phone03;
                    existing.Address = patientDto.Address;
                    existing.BloodTypeId = patientDto.BloodTypeId;
                    existing.ModifiedAt = DateTime.UtcNow;
                    existing.TenantId = ResolveTenantId(patientDto.TenantId);
                    // Here the server version is bumped by one instead of copying the client's.
                    // Example: server at 5, client sends 3 with a later timestamp → the stored
                    // version becomes 6.
                    existing.Version += 1;
                    existing.IsDeleted = patientDto.IsDeleted;
                }
                // If ServerWins, do nothing - server data preserved
            }
        }

        // Apply bookings
        foreach (var bookingDto in localChanges.Bookings)
        {
            var existing = await _context.Bookings.FindAsync(bookingDto.Id);
            
            if (existing == null)
            {
                // Status maps back onto three flags: 2 sets IsExamined, 1 sets IsAbsent and 0 sets
                // Confirmed. Any other value leaves all three false.
                var booking = new Booking
                {
                    Id = bookingDto.Id,
                    TenantId = ResolveTenantId(bookingDto.TenantId),
                    Date = bookingDto.Date,
                    PatientId = bookingDto.PatientId,
                    Number = bookingDto.QueueNumber,
                    IsExamined = bookingDto.Status == 2,
                    IsAbsent = bookingDto.Status == 1,
                    Confirmed = bookingDto.Status == 0,
                    CreatedAt = bookingDto.CreatedAt,
                    ModifiedAt = DateTime.UtcNow,
                    IsDeleted = bookingDto.IsDeleted,
                    Version = 1
                };
                _context.Bookings.Add(booking);
            }
            else if (existing.Version == bookingDto.Version - 1)
            {
                existing.Date = bookingDto.Date;
                existing.PatientId = bookingDto.PatientId;
                existing.Number = bookingDto.QueueNumber;
                existing.IsExamined = bookingDto.Status == 2;
                existing.IsAbsent = bookingDto.Status == 1;
                existing.Confirmed = bookingDto.Status == 0;
                existing.ModifiedAt = DateTime.UtcNow;
                existing.TenantId = ResolveTenantId(bookingDto.TenantId);
                // Same version rule as patients: a change is applied directly only when the client
                // version equals the server version plus one.
                existing.Version = bookingDto.Version;
                existing.IsDeleted = bookingDto.IsDeleted;
            }
            else
            {
                var conflict = ResolveConflict("Booking", bookingDto.Id, bookingDto, existing.ModifiedAt ?? existing.CreatedAt);
                conflicts.Add(conflict);
                
                if (conflict.Resolution == "ClientWins")
                {
                    existing.Date = bookingDto.Date;
                    existing.PatientId = bookingDto.PatientId;
                    existing.Number = bookingDto.QueueNumber;
                    existing.IsExamined = bookingDto.Status == 2;
                    existing.IsAbsent = bookingDto.Status == 1;
                    existing.Confirmed = bookingDto.Status == 0;
                    existing.ModifiedAt = DateTime.UtcNow;
                    existing.TenantId = ResolveTenantId(bookingDto.TenantId);
                    existing.Version += 1;
                    existing.IsDeleted = bookingDto.IsDeleted;
                }
            }
        }

        // Apply examinations
        foreach (var examDto in localChanges.Examinations)
        {
            var existing = await _context.Examinations.FindAsync(examDto.Id);
            
            if (existing == null)
            {
                // A null vital becomes 0, and decimal and int values widen to double.
                var exam = new Examination
                {
                    Id = examDto.Id,
                    TenantId = ResolveTenantId(examDto.TenantId),
                    Date = examDto.Date,
                    BookingId = examDto.BookingId,
                    Weight = (double?)examDto.Weight ?? 0,
                    BloodPressureHigh = (double?)examDto.SystolicBP ?? 0,
                    BloodPressureLow = (double?)examDto.DiastolicBP ?? 0,
                    Temperature = (double?)examDto.Temperature ?? 0,
                    RespiratoryRate = (double?)examDto.RespiratoryRate ?? 0,
                    PositiveData = examDto.PositiveData,
                    FollowUpData = examDto.FollowUpData,
                    CreatedAt = examDto.CreatedAt,
                    ModifiedAt = DateTime.UtcNow,
                    IsDeleted = examDto.IsDeleted,
                    Version = 1
                };
                _context.Examinations.Add(exam);
                // Called after Add but before saving. The relation queries read the database,
                // where this examination has no diagnoses or prescriptions yet, so every incoming
                // diagnosis and prescription is added as new.
                await SyncExaminationRelationsAsync(exam.Id, examDto);
            }
            else if (existing.Version == examDto.Version - 1)
            {
                // Date and BookingId are set only on insert; updates leave them as stored.
                existing.Weight = (double?)examDto.Weight ?? 0;
                existing.BloodPressureHigh = (double?)examDto.SystolicBP ?? 0;
                existing.BloodPressureLow = (double?)examDto.DiastolicBP ?? 0;
                existing.Temperature = (double?)examDto.Temperature ?? 0;
                existing.RespiratoryRate = (double?)examDto.RespiratoryRate ?? 0;
                existing.PositiveData = examDto.PositiveData;
                existing.FollowUpData = examDto.FollowUpData;
                existing.ModifiedAt = DateTime.UtcNow;
                existing.TenantId = ResolveTenantId(examDto.TenantId);
                existing.Version = examDto.Version;
                existing.IsDeleted = examDto.IsDeleted;
                // Makes the examination's diagnosis links and prescriptions match the incoming
                // lists.
                await SyncExaminationRelationsAsync(existing.Id, examDto);
            }
            else
            {
                var conflict = ResolveConflict("Examination", examDto.Id, examDto, existing.ModifiedAt ?? existing.CreatedAt);
                conflicts.Add(conflict);
                
                if (conflict.Resolution == "ClientWins")
                {
                    existing.Weight = (double?)examDto.Weight ?? 0;
                    existing.BloodPressureHigh = (double?)examDto.SystolicBP ?? 0;
                    existing.BloodPressureLow = (double?)examDto.DiastolicBP ?? 0;
                    existing.Temperature = (double?)examDto.Temperature ?? 0;
                    existing.RespiratoryRate = (double?)examDto.RespiratoryRate ?? 0;
                    existing.PositiveData = examDto.PositiveData;
                    existing.FollowUpData = examDto.FollowUpData;
                    existing.ModifiedAt = DateTime.UtcNow;
                    existing.TenantId = ResolveTenantId(examDto.TenantId);
                    existing.Version += 1;
                    existing.IsDeleted = examDto.IsDeleted;
                    // Relations are rewritten only when the client wins; on ServerWins the stored
                    // diagnoses and prescriptions stay.
                    await SyncExaminationRelationsAsync(existing.Id, examDto);
                }
            }
        }

        // Runs after the examination loop, so prescriptions just added or updated through an
        // examination's list are already tracked. FindAsync returns them here and sends them
        // through the version check below.
        foreach (var prescriptionDto in localChanges.Prescriptions)
        {
            var existing = await _context.Prescriptions.FindAsync(prescriptionDto.Id);

            if (existing == null)
            {
                // A new prescription without an ExaminationId is skipped without a conflict entry.
                if (prescriptionDto.ExaminationId.HasValue)
                {
                    _context.Prescriptions.Add(new Prescription
                    {
                        Id = prescriptionDto.Id,
                        TenantId = ResolveTenantId(prescriptionDto.TenantId),
                        ExaminationId = prescriptionDto.ExaminationId.Value,
                        MedicationId = prescriptionDto.MedicationId,
                        MedicationUsageId = prescriptionDto.MedicationUsageId,
                        Duration = prescriptionDto.Duration,
                        Notes = prescriptionDto.Notes,
                        CreatedAt = prescriptionDto.CreatedAt,
                        ModifiedAt = DateTime.UtcNow,
                        IsDeleted = prescriptionDto.IsDeleted,
                        Version = 1
                    });
                }
            }
            else if (existing.Version == prescriptionDto.Version - 1)
            {
                // Updates never change ExaminationId.
                existing.MedicationId = prescriptionDto.MedicationId;
                existing.MedicationUsageId = prescriptionDto.MedicationUsageId;
                existing.Duration = prescriptionDto.Duration;
                existing.Notes = prescriptionDto.Notes;
                existing.ModifiedAt = DateTime.UtcNow;
                existing.TenantId = ResolveTenantId(prescriptionDto.TenantId);
                existing.Version = prescriptionDto.Version;
                existing.IsDeleted = prescriptionDto.IsDeleted;
            }
            else
            {
                var conflict = ResolveConflict("Prescription", prescriptionDto.Id, prescriptionDto, existing.ModifiedAt ?? existing.CreatedAt);
                conflicts.Add(conflict);

                if (conflict.Resolution == "ClientWins")
                {
                    existing.MedicationId = prescriptionDto.MedicationId;
                    existing.MedicationUsageId = prescriptionDto.MedicationUsageId;
                    existing.Duration = prescriptionDto.Duration;
                    existing.Notes = prescriptionDto.Notes;
                    existing.ModifiedAt = DateTime.UtcNow;
                    existing.TenantId = ResolveTenantId(prescriptionDto.TenantId);
                    existing.Version += 1;
                    existing.IsDeleted = prescriptionDto.IsDeleted;
                }
            }
        }

        // One save covers all four loops, so a database failure on any pushed row writes none of
        // them and skips the device update.
        await _context.SaveChangesAsync();
        return conflicts;
    }

    /// <summary>
    /// Only produces the label; callers apply it. Compares the client's ModifiedAt, or its
    /// CreatedAt if never modified, with the server timestamp, and ties go to the server. Example:
    /// client 10:05, server 10:04 → ClientWins; both 10:04 → ServerWins.
    /// </summary>
    private static SyncConflict ResolveConflict(string entityType, Guid entityId, SyncEntityBase dto, DateTime existingTimestamp)
    {
        // LWW: Last Write Wins - compare timestamps
        var dtoTimestamp = dto.ModifiedAt ?? dto.CreatedAt;

        return new SyncConflict
        {
            EntityType = entityType,
            EntityId = entityId,
            ConflictType = "Modified",
            Resolution = dtoTimestamp > existingTimestamp ? "ClientWins" : "ServerWins"
        };
    }

    /// <summary>
    /// Makes an examination's diagnosis links and prescriptions match the incoming DTO. Links and
    /// prescriptions missing from the DTO are removed, new ones are added, and matching
    /// prescriptions are overwritten. Changes are only tracked here; the caller's SaveChangesAsync
    /// writes them.
    /// </summary>
    private async Task SyncExaminationRelationsAsync(Guid examinationId, ExaminationSyncDto dto)
    {
        var existingDiagnosisIds = await _context.ExaminationDiagnoses
            .Where(item => item.ExaminationId == examinationId)
            .Select(item => item.DiagnosisId)
            .ToListAsync();

        // Contains on the incoming id list becomes an IN filter in SQL, so an empty list removes
        // every link for the examination.
        var diagnosesToRemove = await _context.ExaminationDiagnoses
            .Where(item => item.ExaminationId == examinationId && !dto.DiagnosisIds.Contains(item.DiagnosisId))
            .ToListAsync();

        if (diagnosesToRemove.Count > 0)
        {
            _context.ExaminationDiagnoses.RemoveRange(diagnosesToRemove);
        }

        // Compares against ids read before removal, so only diagnoses not already linked are
        // added. Example: stored {A,B}, incoming {B,C} → A removed, C added, B untouched.
        foreach (var diagnosisId in dto.DiagnosisIds.Where(id => !existingDiagnosisIds.Contains(id)))
        {
            _context.ExaminationDiagnoses.Add(new ExaminationDiagnosis
            {
                TenantId = ResolveTenantId(dto.TenantId),
                ExaminationId = examinationId,
                DiagnosisId = diagnosisId
            });
        }

        var existingPrescriptions = await _context.Prescriptions
            .Where(item => item.ExaminationId == examinationId)
            .ToListAsync();

        // A HashSet gives constant-time membership checks for the removal filter below.
        var incomingPrescriptionIds = dto.Prescriptions.Select(item => item.Id).ToHashSet();
        var prescriptionsToRemove = existingPrescriptions
            .Where(item => !incomingPrescriptionIds.Contains(item.Id))
            .ToList();

        if (prescriptionsToRemove.Count > 0)
        {
            // These rows are removed through the context rather than flagged with IsDeleted.
            _context.Prescriptions.RemoveRange(prescriptionsToRemove);
        }

        foreach (var prescriptionDto in dto.Prescriptions)
        {
            var existingPrescription = existingPrescriptions.FirstOrDefault(item => item.Id == prescriptionDto.Id);
            if (existingPrescription == null)
            {
                // Uses the prescription's own TenantId when present, otherwise the examination's.
                // Unlike ApplyLocalChangesAsync, this keeps the client's Version as given and does
                // not set IsDeleted.
                _context.Prescriptions.Add(new Prescription
                {
                    Id = prescriptionDto.Id,
                    TenantId = ResolveTenantId(prescriptionDto.TenantId ?? dto.TenantId),
                    ExaminationId = examinationId,
                    MedicationId = prescriptionDto.MedicationId,
                    MedicationUsageId = prescriptionDto.MedicationUsageId,
                    Duration = prescriptionDto.Duration,
                    Notes = prescriptionDto.Notes,
                    CreatedAt = prescriptionDto.CreatedAt,
                    ModifiedAt = DateTime.UtcNow,
                    Version = prescriptionDto.Version
                });
                continue;
            }

            // Matching prescriptions are overwritten without any version or timestamp check.
            existingPrescription.TenantId = ResolveTenantId(prescriptionDto.TenantId ?? dto.TenantId);
            existingPrescription.MedicationId = prescriptionDto.MedicationId;
            existingPrescription.MedicationUsageId = prescriptionDto.MedicationUsageId;
            existingPrescription.Duration = prescriptionDto.Duration;
            existingPrescription.Notes = prescriptionDto.Notes;
            existingPrescription.ModifiedAt = DateTime.UtcNow;
            existingPrescription.Version = prescriptionDto.Version;
        }
    }

    /// <summary>
    /// Upserts the device's counter row and saves it in a second SaveChangesAsync, after the pushed
    /// changes are committed. Example: a record at TotalSyncs 4 and ConflictsResolved 2, with 3
    /// conflicts this call → 5 and 5. Every conflict counts, including server wins.
    /// </summary>
    private async Task UpdateDeviceSyncStateAsync(string? deviceId, DateTime syncTime, int conflictCount)
    {
        var state = await _context.DeviceSyncStates
            .FirstOrDefaultAsync(item => item.DeviceId == deviceId);

        if (state == null)
        {
            // A new record takes the current tenant, or null when none was established.
            state = new DeviceSyncStateRecord
            {
                TenantId = ResolveTenantId(),
                DeviceId = deviceId
            };
            _context.DeviceSyncStates.Add(state);
        }

        state.LastSyncTime = syncTime;
        state.TotalSyncs++;
        state.ConflictsResolved += conflictCount;

        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Decides the TenantId stamped on written rows. With no current tenant, the requested id
    /// passes through unchanged and may be null. With one, a null or matching request returns the
    /// current tenant and any other request throws. Example: current T1, request null → T1; request
    /// T2 → exception.
    /// </summary>
    private Guid? ResolveTenantId(Guid? requestedTenantId = null)
    {
        var tenantId = _tenantAccessor.CurrentTenantId;
        if (tenantId == null)
        {
            return requestedTenantId;
        }

        if (requestedTenantId != null && requestedTenantId != tenantId)
        {
            throw new InvalidOperationException("Sync data cannot be written outside the authenticated tenant.");
        }

        return tenantId;
    }

    /// <summary>
    /// Establishes the tenant before any write, in three cases. An already authenticated tenant
    /// must match any requested id. With no authenticated tenant, a requested id needs a key
    /// matching the same Tenants row, or it throws. With only a key, a matching tenant is set if
    /// found; otherwise the request continues with no tenant.
    /// </summary>
    private async Task EnsureTenantAsync(Guid? tenantId, string? tenantKey)
    {
        if (_tenantAccessor.CurrentTenantId != null)
        {
            if (tenantId != null && tenantId != _tenantAccessor.CurrentTenantId)
            {
                throw new InvalidOperationException("The requested sync tenant does not match the authenticated tenant.");
            }

            return;
        }

        if (tenantId != null)
        {
            // A blank key skips the lookup and goes straight to the exception below.
            var requestedTenant = string.IsNullOrWhiteSpace(tenantKey)
                ? null
                : await _context.Tenants
                    .FirstOrDefaultAsync(item => item.Id == tenantId && item.Key == tenantKey);

            if (requestedTenant == null)
            {
                throw new InvalidOperationException("The requested sync tenant could not be verified.");
            }

            // Setting the tenant here makes ResolveTenantId stamp this id on every row written
            // later in the request.
            _tenantAccessor.SetTenant(requestedTenant.Id, requestedTenant.Key);
            return;
        }

        if (string.IsNullOrWhiteSpace(tenantKey) || _tenantAccessor.CurrentTenantId != null)
        {
            return;
        }

        var tenant = await _context.Tenants
            .FirstOrDefaultAsync(item => item.Key == tenantKey);

        // An unknown key is ignored without error, leaving written rows to take whatever TenantId
        // the client sent.
        if (tenant != null)
        {
            _tenantAccessor.SetTenant(tenant.Id, tenant.Key);
        }
    }
}
