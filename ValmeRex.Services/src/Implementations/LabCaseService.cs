using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Dental;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>The lab-case tracker, <see cref="ILabCaseService"/>.</summary>
/// <remarks>
/// A manual tracker: everything here is entered by hand, and a case moves through its statuses by hand
/// as well. The doctor on a case is an <see cref="Employee"/>, which is why <c>DoctorEmployeeId</c> is
/// nullable: a case may have no doctor on it.
/// </remarks>
public class LabCaseService : ILabCaseService
{
    private readonly ClinicDbContext dbContext;

    public LabCaseService(ClinicDbContext context)
    {
        dbContext = context;
    }

    /// <remarks>
    /// Open cases, most urgent first, or every case, closed included.
    ///
    /// Finished and closed cases fall after the rest; then cases with a due date come first, soonest due
    /// first, and ties go to the case sent most recently.
    /// </remarks>
    public async Task<OperationResult<List<LabCaseDto>>> GetCasesAsync(
        bool openOnly = true, Guid? patientId = null, CancellationToken cancellationToken = default)
    {
        // With openOnly false this filter passes every case that isn't deleted, finished and
        // closed included.
        var cases = Cases().Where(c => !openOnly || !Closed.Contains(c.Status));
        if (patientId != null)
        {
            cases = cases.Where(c => c.PatientId == patientId);
        }

        // Booleans sort false before true. So open cases come first, then cases that have a due
        // date. For example, open due Mon, open due Wed, open with no due date, then finished.
        var sent = await cases
            .OrderBy(c => c.Status == LabCaseStatus.Cancelled
                || c.Status == LabCaseStatus.Fitted)
            .ThenBy(c => c.DueDate == null)
            .ThenBy(c => c.DueDate)
            .ThenByDescending(c => c.SentDate)
            .ToListAsync(cancellationToken);

        return OperationResult<List<LabCaseDto>>.Success(await MapAsync(sent, cancellationToken));
    }

    /// <remarks>For tracking on the dashboard.</remarks>
    public async Task<OperationResult<List<LabCaseDto>>> GetDueAsync(
        DateTime by, CancellationToken cancellationToken = default)
    {
        try
        {
            // "Before" the next day at midnight, so everything due that day is due.
            var end = by.Date.AddDays(1);
            // Only work that is out at the lab counts as due. Planned, received, finished and
            // closed cases never appear. There is no lower bound, so overdue cases are included,
            // earliest first.
            var page = await Cases()
                .Where(c => (c.Status == LabCaseStatus.Sent
                        || c.Status == LabCaseStatus.InLab
                        || c.Status == LabCaseStatus.Remake)
                    && c.DueDate != null && c.DueDate < end)
                .OrderBy(c => c.DueDate)
                .ToListAsync(cancellationToken);
            return OperationResult<List<LabCaseDto>>.Success(await MapAsync(page, cancellationToken));
        }
        catch (Exception ex)
        {
            return OperationResult<List<LabCaseDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<LabCaseDto>> SaveCaseAsync(
        LabCaseDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // Validation runs up front, before any row is touched, so a bad tooth list can never leave
            // a case sitting in the table.
            var teeth = (dto.Teeth ?? "")
                .Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // Teeth may be separated by commas, spaces or semicolons. For example, " 11; 12 21"
            // splits to 11, 12, 21 and is stored as "11,12,21". A blank or empty list stores null.
            var badTooth = teeth.FirstOrDefault(t => !DentalTeeth.IsValid(t));
            if (badTooth != null)
            {
                return OperationResult<LabCaseDto>.Failure($"{badTooth} is not an FDI tooth number.");
            }

            // Zero is allowed, and a null cost passes this check.
            if (dto.LabCost < 0)
            {
                return OperationResult<LabCaseDto>.Failure("Prices and discounts can't be negative.");
            }

            // Only the calendar dates are compared, so work sent and due on the same day passes.
            if (dto.SentDate != null && dto.DueDate != null && dto.DueDate.Value.Date < dto.SentDate.Value.Date)
            {
                return OperationResult<LabCaseDto>.Failure("The work can't be due back before it was sent.");
            }

            LabCase labCase;
            if (dto.Id != null)
            {
                Guid caseId = dto.Id.Value;
                LabCase? existing = await dbContext.LabCases
                    .FirstOrDefaultAsync(c => c.Id == caseId && !c.IsDeleted, cancellationToken);
                if (existing == null)
                {
                    return OperationResult<LabCaseDto>.Failure("Lab case not found.");
                }

                labCase = existing;
            }
            else
            {
                // The patient is checked only on create, because PatientId is never reassigned on
                // an existing case.
                if (!await dbContext.Patients.AnyAsync(p => p.Id == dto.PatientId && !p.IsDeleted, cancellationToken))
                {
                    return OperationResult<LabCaseDto>.Failure("Patient not found.");
                }

                // Status is taken from the dto only when a case is created. For an existing case
                // the dto's Status is ignored, and status changes go through SetStatusAsync so
                // that its date stamping applies.
                labCase = new LabCase { PatientId = dto.PatientId, Status = dto.Status };
                dbContext.LabCases.Add(labCase);
            }

            labCase.DoctorEmployeeId = dto.DoctorEmployeeId;
            labCase.DentalLabId = dto.DentalLabId;
            labCase.Teeth = teeth.Length == 0 ? null : string.Join(',', teeth);
            labCase.CaseType = dto.CaseType;
            labCase.Material = Clean(dto.Material);
            labCase.Shade = Clean(dto.Shade);
            // Time of day is dropped from every date, which keeps the whole-day comparison in
            // GetDueAsync exact.
            labCase.SentDate = dto.SentDate?.Date;
            labCase.DueDate = dto.DueDate?.Date;
            labCase.ReceivedDate = dto.ReceivedDate?.Date;
            labCase.FittedDate = dto.FittedDate?.Date;
            labCase.LabCost = dto.LabCost;
            labCase.Notes = Clean(dto.Notes);
            labCase.ModifiedAt = DateTime.UtcNow;

            // A case that is only planned moves on to being sent once the work has actually gone out.
            if (labCase.Status == LabCaseStatus.Draft && labCase.SentDate != null)
            {
                labCase.Status = LabCaseStatus.Sent;
            }

            await dbContext.SaveChangesAsync(cancellationToken);

            // This re-reads the saved case through Cases(), so patient, lab and doctor names come
            // back filled in. FirstAsync throws if the row is missing, and the catch below turns
            // that into a failure.
            return await GetAsync(labCase.Id, cancellationToken);
        }
        catch (Exception ex)
        {
            return OperationResult<LabCaseDto>.Failure(ex.Message);
        }
    }

    /// <remarks>
    /// Stamps the right date as the work moves on: a case marked <see cref="LabCaseStatus.Sent"/> without a
    /// sent date gets today's, one marked <see cref="LabCaseStatus.Received"/> without a received date gets
    /// today's, a finished case gets both its received and fitted dates if missing, and a remade case loses them.
    /// </remarks>
    public async Task<OperationResult<LabCaseDto>> SetStatusAsync(
        Guid id, LabCaseStatus status, CancellationToken cancellationToken = default)
    {
        try
        {
            LabCase? labCase = await dbContext.LabCases
                .FirstOrDefaultAsync(c => c.Id == id && !c.IsDeleted, cancellationToken);
            if (labCase == null)
            {
                return OperationResult<LabCaseDto>.Failure("Lab case not found.");
            }

            labCase.Status = status;
            // Planned, InProgress and Closed stamp or clear no dates.
            switch (status)
            {
                case LabCaseStatus.Sent:
                    // "??=" keeps a date already entered and only fills a missing one. These
                    // stamps use local DateTime.Today, while ModifiedAt uses UTC.
                    labCase.SentDate ??= DateTime.Today;
                    break;
                case LabCaseStatus.Received:
                    labCase.ReceivedDate ??= DateTime.Today;
                    break;
                case LabCaseStatus.Fitted:
                    labCase.ReceivedDate ??= DateTime.Today;
                    labCase.FittedDate ??= DateTime.Today;
                    break;
                case LabCaseStatus.Remake:
                    // A remade case keeps its sent and due dates, so it stays in GetDueAsync under
                    // its old due date until those are edited.
                    labCase.ReceivedDate = null;
                    labCase.FittedDate = null;
                    break;
            }

            labCase.ModifiedAt = DateTime.UtcNow;
            await dbContext.SaveChangesAsync(cancellationToken);

            return await GetAsync(id, cancellationToken);
        }
        catch (Exception ex)
        {
            return OperationResult<LabCaseDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteCaseAsync(
        Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            LabCase? labCase = await dbContext.LabCases
                .FirstOrDefaultAsync(c => c.Id == id && !c.IsDeleted, cancellationToken);
            if (labCase == null)
            {
                return OperationResult.Failure("Lab case not found.");
            }

            // This is a soft delete. The row stays, and every lookup here skips IsDeleted rows.
            labCase.IsDeleted = true;
            labCase.ModifiedAt = DateTime.UtcNow;
            await dbContext.SaveChangesAsync(cancellationToken);

            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<List<DentalLabDto>>> GetLabsAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            List<DentalLabDto> labs = await dbContext.DentalLabs.AsNoTracking()
                .Where(l => !l.IsDeleted)
                .OrderBy(l => l.Name)
                .Select(l => new DentalLabDto
                {
                    Id = l.Id,
                    Name = l.Name,
                    ContactName = l.ContactName,
                    Phone = l.Phone,
                    Notes = l.Notes,
                    IsActive = l.IsActive,
                })
                .ToListAsync(cancellationToken);
            return OperationResult<List<DentalLabDto>>.Success(labs);
        }
        catch (Exception ex)
        {
            return OperationResult<List<DentalLabDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<DentalLabDto>> SaveLabAsync(
        DentalLabDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // A whitespace-only name counts as no name.
            if (string.IsNullOrWhiteSpace(dto.Name))
            {
                return OperationResult<DentalLabDto>.Failure("Enter the lab's name.");
            }

            DentalLab lab;
            if (dto.Id != null)
            {
                Guid labId = dto.Id.Value;
                DentalLab? existing = await dbContext.DentalLabs
                    .FirstOrDefaultAsync(l => l.Id == labId && !l.IsDeleted, cancellationToken);
                if (existing == null)
                {
                    return OperationResult<DentalLabDto>.Failure("Lab not found.");
                }

                lab = existing;
            }
            else
            {
                lab = new DentalLab();
                dbContext.DentalLabs.Add(lab);
            }

            lab.Name = dto.Name.Trim();
            lab.ContactName = Clean(dto.ContactName);
            lab.Phone = Clean(dto.Phone);
            lab.Notes = Clean(dto.Notes);
            lab.IsActive = dto.IsActive;
            lab.ModifiedAt = DateTime.UtcNow;

            await dbContext.SaveChangesAsync(cancellationToken);

            // The caller's own dto comes back with the id set. The trimmed and blanked values
            // stored above are not copied back into it.
            dto.Id = lab.Id;
            return OperationResult<DentalLabDto>.Success(dto);
        }
        catch (Exception ex)
        {
            return OperationResult<DentalLabDto>.Failure(ex.Message);
        }
    }

    #region Helpers

    /// <summary>The statuses of a case that is done with.</summary>
    private static readonly LabCaseStatus[] Closed = [LabCaseStatus.Fitted, LabCaseStatus.Cancelled];

    /// <summary>Cases that aren't deleted, with their patient and lab, which is all <see cref="MapAsync"/> needs.</summary>
    private IQueryable<LabCase> Cases() => dbContext.LabCases.AsNoTracking()
        .Include(c => c.Patient)
        .Include(c => c.DentalLab)
        .Where(c => !c.IsDeleted);

    /// <summary>Blank counts as no answer.</summary>
    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private async Task<OperationResult<LabCaseDto>> GetAsync(Guid id, CancellationToken cancellationToken)
    {
        // Callers only pass an id that was just saved.
        LabCase labCase = await Cases().FirstAsync(c => c.Id == id, cancellationToken);
        return OperationResult<LabCaseDto>.Success((await MapAsync([labCase], cancellationToken))[0]);
    }

    /// <summary>
    /// The doctor's name, for cases whose doctor is still on file: a soft-deleted employee keeps their
    /// row, so the name stays, and a case without a doctor on it simply doesn't get one.
    /// </summary>
    private async Task<List<LabCaseDto>> MapAsync(List<LabCase> cases, CancellationToken cancellationToken)
    {
        // OfType drops the null ids of cases with no doctor, so only real ids reach the query.
        List<Guid> doctorIds = cases.Select(c => c.DoctorEmployeeId).OfType<Guid>().Distinct().ToList();
        // The database is skipped entirely when no case has a doctor.
        Dictionary<Guid, string?> doctors = doctorIds.Count == 0
            ? []
            : await dbContext.Employees.AsNoTracking()
                .Where(e => doctorIds.Contains(e.Id))
                .ToDictionaryAsync(e => e.Id, e => e.Name, cancellationToken);

        return cases.Select(c => new LabCaseDto
        {
            Id = c.Id,
            PatientId = c.PatientId,
            PatientName = c.Patient?.Name,
            PatientPhone = c.Patient?.Phone01,
            DoctorEmployeeId = c.DoctorEmployeeId,
            DoctorName = c.DoctorEmployeeId is { } doctorId
                ? doctors.GetValueOrDefault(doctorId)
                : null,
            DentalLabId = c.DentalLabId,
            LabName = c.DentalLab?.Name,
            Teeth = c.Teeth,
            CaseType = c.CaseType,
            Material = c.Material,
            Shade = c.Shade,
            SentDate = c.SentDate,
            DueDate = c.DueDate,
            ReceivedDate = c.ReceivedDate,
            FittedDate = c.FittedDate,
            Status = c.Status,
            LabCost = c.LabCost,
            Notes = c.Notes,
        }).ToList();
    }

    #endregion
}
