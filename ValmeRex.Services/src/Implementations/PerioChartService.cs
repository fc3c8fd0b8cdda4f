/*
 * Reads, saves and soft-deletes periodontal exams for a patient through the clinic database
 * context, and returns each outcome as an OperationResult instead of throwing. Each tooth's site
 * arrays are stored as compact strings: six comma-separated nullable numbers for depths and
 * recessions, and six '0'/'1' characters for bleeding and plaque. JoinNumbers and JoinFlags write
 * those strings, and SplitNumbers and SplitFlags read them back. Reads load exams with their
 * non-deleted teeth, resolve examiner names in one Employees query, then map the result to DTOs.
 * Saving validates every tooth before touching the database, replaces an existing exam's teeth by
 * soft-deleting the old rows and adding new ones, then reloads the exam through GetExamAsync.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.Dental;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Implementations
{
    public class PerioChartService : IPerioChartService
    {
        /// <summary>
        /// Every method uses this one context, and SaveExamAsync depends on the entities it loads
        /// being tracked by it.
        /// </summary>
        private ClinicDbContext _context;
        public PerioChartService(ClinicDbContext context) : base()
        {
            _context = context;
        }

        public async Task<OperationResult<List<PerioSummaryDto>>> GetExamsAsync(Guid patientId, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // The filtered Include keeps soft-deleted teeth out of the summaries. Exams come
                // newest first, and creation time orders exams that share an exam date.
                List<PerioExam> source = await _context.PerioExams
                    .AsNoTracking()
                    .Include(e => e.Teeth.Where(t => !t.IsDeleted))
                    .Where(e => e.PatientId == patientId && !e.IsDeleted)
                    .OrderByDescending(e => e.ExamDate)
                    .ThenByDescending(e => e.CreatedAt)
                    .ToListAsync(cancellationToken);
                // Examiner names for the whole list come from a single lookup, not one query per
                // exam.
                Dictionary<Guid, string> examiners = await ExaminerNamesAsync(source, cancellationToken);
                return OperationResult<List<PerioSummaryDto>>.Success(source
                    .Select(e => PerioSummaryDto.From(e.Id, e.ExamDate, Name(examiners, e.ExaminerEmployeeId), e.Teeth.Select(MapTooth).ToList()))
                    .ToList());
            }
            catch (Exception ex)
            {
                // Any exception, including one raised by cancellation, is returned as a failure
                // carrying its message.
                return OperationResult<List<PerioSummaryDto>>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<PerioExamDto>> GetExamAsync(Guid id, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                PerioExam exam = await _context.PerioExams
                    .AsNoTracking()
                    .Include(e => e.Teeth.Where(t => !t.IsDeleted))
                    .FirstOrDefaultAsync(e => e.Id == id && !e.IsDeleted, cancellationToken);
                if (exam == null)
                {
                    return OperationResult<PerioExamDto>.Failure("Perio exam not found.");
                }

                Dictionary<Guid, string> names = await ExaminerNamesAsync([exam], cancellationToken);
                return OperationResult<PerioExamDto>.Success(MapToDto(exam, names));
            }
            catch (Exception ex)
            {
                return OperationResult<PerioExamDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<PerioExamDto>> SaveExamAsync(PerioExamDto dto, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // Only the date parts are compared, so any time later today still passes;
                // DateTime.Today uses local time.
                if (dto.ExamDate.Date > DateTime.Today)
                {
                    return OperationResult<PerioExamDto>.Failure("The exam date can't be in the future.");
                }
                // Teeth without data are dropped before validation, so they are neither checked
                // nor stored.
                List<PerioToothDto> teeth = dto.Teeth.Where(t => t.HasData).ToList();
                foreach (PerioToothDto tooth in teeth)
                {
                    if (!DentalTeeth.IsValid(tooth.ToothNumber))
                    {
                        return OperationResult<PerioExamDto>.Failure(tooth.ToothNumber + " is not an FDI tooth number.");
                    }

                    // Every stored string format assumes exactly six sites, so the arrays must
                    // line up with those positions.
                    if (tooth.Depths.Length != 6 || tooth.Recessions.Length != 6 || tooth.Bleeding.Length != 6 || tooth.Plaque.Length != 6)
                    {
                        return OperationResult<PerioExamDto>.Failure("Every tooth has six sites.");
                    }

                    // Depths must be 0 to 20, while recessions may be negative, from -10 to 20;
                    // null sites are allowed.
                    if (tooth.Depths.Any(d => d.HasValue && (d.Value < 0 || d.Value > 20)) || tooth.Recessions.Any(r => r.HasValue && (r.Value < -10 || r.Value > 20)))
                    {
                        return OperationResult<PerioExamDto>.Failure("Check the measurements on tooth " + tooth.ToothNumber + ": pockets are 0 to 20 mm.");
                    }

                    bool badMobility = tooth.Mobility.HasValue && (tooth.Mobility.Value < 0 || tooth.Mobility.Value > 3);
                    bool badFurcation = tooth.Furcation.HasValue && (tooth.Furcation.Value < 0 || tooth.Furcation.Value > 3);
                    if (badMobility || badFurcation)
                    {
                        return OperationResult<PerioExamDto>.Failure("Mobility and furcation are graded 0 to 3.");
                    }
                }

                // Duplicates are only checked after each tooth passes on its own. For example, two
                // entries for tooth 16 that both have data fail here.
                if (teeth.GroupBy(t => t.ToothNumber).Any(g => g.Count() > 1))
                {
                    return OperationResult<PerioExamDto>.Failure("A tooth appears twice in the exam.");
                }

                PerioExam exam;
                if (dto.Id.HasValue)
                {
                    Guid id = dto.Id.Value;
                    // The exam is loaded tracked and without a filter on Include, so all its tooth
                    // rows come with it, including ones already deleted.
                    PerioExam perioExam = await _context.PerioExams
                        .Include(e => e.Teeth)
                        .FirstOrDefaultAsync(e => e.Id == id && !e.IsDeleted, cancellationToken);
                    if (perioExam == null)
                    {
                        return OperationResult<PerioExamDto>.Failure("Perio exam not found.");
                    }

                    exam = perioExam;
                    // Old measurements are soft-deleted rather than updated, and fresh rows are
                    // added below, so each save leaves the earlier rows behind as deleted.
                    foreach (PerioToothMeasurement item in exam.Teeth.Where(t => !t.IsDeleted))
                    {
                        item.IsDeleted = true;
                        item.ModifiedAt = DateTime.UtcNow;
                    }
                }
                else
                {
                    // The patient is only checked for new exams. On an update the exam keeps its
                    // stored PatientId, and dto.PatientId is not applied.
                    if (!await _context.Patients.AnyAsync(p => p.Id == dto.PatientId && !p.IsDeleted, cancellationToken))
                    {
                        return OperationResult<PerioExamDto>.Failure("Patient not found.");
                    }

                    exam = new PerioExam
                    {
                        PatientId = dto.PatientId
                    };
                    _context.PerioExams.Add(exam);
                }
                // The time portion is dropped, so the stored exam date is always midnight.
                exam.ExamDate = dto.ExamDate.Date;
                exam.ExaminerEmployeeId = dto.ExaminerEmployeeId;
                exam.Notes = (string.IsNullOrWhiteSpace(dto.Notes) ? null : dto.Notes.Trim());
                exam.ModifiedAt = DateTime.UtcNow;
                foreach (PerioToothDto item3 in teeth)
                {
                    // Each row is linked through the PerioExam navigation property, so a new
                    // exam's generated key is filled in when the changes are saved.
                    _context.PerioToothMeasurements.Add(new PerioToothMeasurement
                    {
                        PerioExam = exam,
                        ToothNumber = item3.ToothNumber,
                        PocketDepths = JoinNumbers(item3.Depths),
                        Recessions = JoinNumbers(item3.Recessions),
                        Bleeding = JoinFlags(item3.Bleeding),
                        Plaque = JoinFlags(item3.Plaque),
                        Mobility = item3.Mobility,
                        Furcation = item3.Furcation,
                        IsMissing = item3.IsMissing,
                        IsImplant = item3.IsImplant
                    });
                }

                // A single save commits the soft-deletes, the exam fields and the new tooth rows
                // together.
                await _context.SaveChangesAsync(cancellationToken);
                // Reloading from the database makes the returned DTO match what was stored, with
                // deleted teeth filtered out.
                return await GetExamAsync(exam.Id, cancellationToken);
            }
            catch (Exception ex)
            {
                return OperationResult<PerioExamDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult> DeleteExamAsync(Guid id, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // Only the exam is flagged. Its tooth rows stay as they are, but every read
                // filters on the exam first, so they can no longer be reached.
                PerioExam perioExam = await _context.PerioExams.FirstOrDefaultAsync(e => e.Id == id && !e.IsDeleted, cancellationToken);
                if (perioExam == null)
                {
                    return OperationResult.Failure("Perio exam not found.");
                }

                perioExam.IsDeleted = true;
                perioExam.ModifiedAt = DateTime.UtcNow;
                await _context.SaveChangesAsync(cancellationToken);
                return OperationResult.Success();
            }
            catch (Exception ex)
            {
                return OperationResult.Failure(ex.Message);
            }
        }

        private async Task<Dictionary<Guid, string>> ExaminerNamesAsync(IEnumerable<PerioExam> exams, CancellationToken cancellationToken)
        {
            // OfType<Guid> drops exams that have no examiner, and Distinct removes repeated ids.
            // If no ids are left, the database query is skipped.
            List<Guid> ids = exams.Select(e => e.ExaminerEmployeeId).OfType<Guid>().Distinct().ToList();
            if (ids.Count == 0)
            {
                return new Dictionary<Guid, string>();
            }

            // Ids with no matching employee are simply absent from the dictionary, so Name returns
            // null for them.
            return await _context.Employees
                .AsNoTracking()
                .Where(e => ids.Contains(e.Id))
                .ToDictionaryAsync(e => e.Id, e => e.Name, cancellationToken);
        }

        /// <summary>
        /// Returns null both when the exam has no examiner and when the id was not found.
        /// </summary>
        private static string Name(Dictionary<Guid, string> names, Guid? id)
        {
            if (!id.HasValue)
            {
                return null;
            }

            return names.GetValueOrDefault(id.Value);
        }

        private static PerioExamDto MapToDto(PerioExam exam, Dictionary<Guid, string> examiners)
        {
            // Deleted teeth are filtered here as well, so the mapping holds whatever Include the
            // caller used.
            List<PerioToothDto> teeth = exam.Teeth.Where(t => !t.IsDeleted).Select(MapTooth).ToList();
            string examiner = Name(examiners, exam.ExaminerEmployeeId);
            return new PerioExamDto
            {
                Id = exam.Id,
                PatientId = exam.PatientId,
                ExamDate = exam.ExamDate,
                ExaminerEmployeeId = exam.ExaminerEmployeeId,
                ExaminerName = examiner,
                Notes = exam.Notes,
                Teeth = teeth,
                Summary = PerioSummaryDto.From(exam.Id, exam.ExamDate, examiner, teeth)
            };
        }

        private static PerioToothDto MapTooth(PerioToothMeasurement tooth)
        {
            return new PerioToothDto
            {
                ToothNumber = tooth.ToothNumber,
                Depths = SplitNumbers(tooth.PocketDepths),
                Recessions = SplitNumbers(tooth.Recessions),
                Bleeding = SplitFlags(tooth.Bleeding),
                Plaque = SplitFlags(tooth.Plaque),
                Mobility = tooth.Mobility,
                Furcation = tooth.Furcation,
                IsMissing = tooth.IsMissing,
                IsImplant = tooth.IsImplant
            };
        }

        /// <summary>
        /// All-null input gives null, not an empty string. For example, {3, null, 4, 2, 3, 5}
        /// becomes "3,,4,2,3,5", keeping each empty site as a blank position.
        /// </summary>
        private static string JoinNumbers(int?[] values)
        {
            if (values.All(v => !v.HasValue))
            {
                return null;
            }

            return string.Join(',', values.Select(v => v?.ToString() ?? ""));
        }

        /// <summary>
        /// Always returns six values. Blank, unparsable or missing positions become null. For
        /// example, "3,,4" gives {3, null, 4, null, null, null}, and null input gives all nulls.
        /// </summary>
        private static int?[] SplitNumbers(string stored)
        {
            int?[] values = new int?[6];
            string[] array = (stored ?? "").Split(',');
            for (int i = 0; i < values.Length && i < array.Length; i++)
            {
                int result;
                values[i] = (int.TryParse(array[i], out result) ? new int?(result) : null);
            }

            return values;
        }

        /// <summary>
        /// Returns null unless at least one flag is set. For example, {true, false, false, true,
        /// false, false} becomes "100100".
        /// </summary>
        private static string JoinFlags(bool[] flags)
        {
            return flags.Any(f => f) ? new string(flags.Select(f => f ? '1' : '0').ToArray()) : null;
        }

        /// <summary>
        /// Position i is true only if that character is '1'. Null or shorter strings leave the
        /// remaining sites false.
        /// </summary>
        private static bool[] SplitFlags(string stored)
        {
            return Enumerable.Range(0, 6).Select(i => stored != null && i < stored.Length && stored[i] == '1').ToArray();
        }
    }
}
