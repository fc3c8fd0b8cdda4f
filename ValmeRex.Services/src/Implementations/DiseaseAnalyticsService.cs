/*
 * Summarizes which diagnoses were recorded on examinations in a date window. It loads examination
 * diagnoses together with their examination, booking and patient, groups them in memory by
 * diagnosis name, and returns the most frequent groups as pattern records. Each record carries a
 * case count, a share of all loaded cases, and the average-age band and most common gender of its
 * patients, worked out by two helpers. Any exception becomes a failed result carrying its message.
 */
using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class DiseaseAnalyticsService : IDiseaseAnalyticsService
{
    private readonly ClinicDbContext _context;
    public DiseaseAnalyticsService(ClinicDbContext context) { _context = context; }

    public async Task<OperationResult<IEnumerable<DiseasePatternDto>>> GetPatternAnalysisAsync(DiseasePatternFilterDto filter, CancellationToken cancellationToken = default)
    {
        try
        {
            // With no dates given, the window runs from six months before today up to today, both
            // ends inclusive.
            var from = filter.DateFrom ?? DateTime.Today.AddMonths(-6);
            var to = filter.DateTo ?? DateTime.Today;

            var examDiagnoses = await _context.ExaminationDiagnoses
                .Include(ed => ed.Diagnosis)
                .Include(ed => ed.Examination)
                .ThenInclude(e => e.Booking)
                .ThenInclude(b => b.Patient)
                .Where(ed => ed.Examination != null && ed.Examination.Date >= from && ed.Examination.Date <= to)
                .ToListAsync(cancellationToken);

            // Rows without a loaded Diagnosis are pooled under "Unknown", and the group's code is
            // taken from its first row.
            var grouped = examDiagnoses.GroupBy(ed => ed.Diagnosis?.Name ?? "Unknown").Select(g =>
            {
                var first = g.FirstOrDefault();
                var patients = g.Select(x => x.Examination?.Booking?.Patient).Where(p => p != null).ToList();
                return new DiseasePatternDto
                {
                    DiagnosisName = g.Key,
                    DiagnosisCode = first?.Diagnosis?.IcdCode ?? string.Empty,
                    CaseCount = g.Count(),
                    Prevalence = examDiagnoses.Count == 0 ? 0 : (decimal)g.Count() / examDiagnoses.Count * 100m,
                    Trend = "Stable",
                    AgeGroup = InferAgeGroup(patients),
                    Gender = InferGender(patients)
                };
            });

            // A TopN of zero or less yields an empty list.
            var result = grouped.OrderByDescending(x => x.CaseCount).Take(filter.TopN);

            return OperationResult<IEnumerable<DiseasePatternDto>>.Success(result.ToList());
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<DiseasePatternDto>>.Failure(ex.Message);
        }
    }

    private static string? InferAgeGroup(IEnumerable<ValmeRex.Data.Models.Patient> patients)
    {
        var ages = patients.Where(p => p != null).Select(p => p.Age).ToList();
        // A group with no reachable patients gets a null age band.
        if (ages.Count == 0) return null;
        var avg = ages.Average();
        // Bands go by mean age: a mean of 17.9 is Pediatric, 40 is MiddleAge and 65 is Senior.
        return avg < 18 ? "Pediatric" : avg < 40 ? "Adult" : avg < 65 ? "MiddleAge" : "Senior";
    }

    private static string? InferGender(IEnumerable<ValmeRex.Data.Models.Patient> patients)
    {
        // Ties between genders go to the one met first in the rows, since grouping keeps
        // first-seen order and the sort is stable; the result is null when no patient has a
        // gender.
        return patients.Where(p => p?.Gender is not null).GroupBy(p => p.Gender!.Name).OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault();
    }
}
