/*
 * Records a possible duplicate pair of patients A and B with a confidence score, the fields that
 * matched and a detection status; once resolved, it also records which patient id survived and
 * which was retired.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class DuplicatePatientCandidateDto
{
    public Guid Id { get; set; }
    public Guid PatientAId { get; set; }
    public string? PatientAName { get; set; }
    public Guid PatientBId { get; set; }
    public string? PatientBName { get; set; }
    public double ConfidenceScore { get; set; }
    public string? MatchingFields { get; set; }
    public DuplicateDetectionStatus Status { get; set; }
    public DateTime DetectedDate { get; set; }
    public DateTime? ResolvedDate { get; set; }
    public Guid? SurvivorPatientId { get; set; }
    public Guid? RetiredPatientId { get; set; }
}
