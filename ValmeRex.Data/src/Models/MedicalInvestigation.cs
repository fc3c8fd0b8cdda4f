/*
 * Catalogues an investigation with a kind, optional imaging modality and body part, sample type,
 * unit, reference range, turnaround in hours and an optional MedicalService id.
 */
namespace ValmeRex.Data.Models
{
    public class MedicalInvestigation : NamedEntity
    {
        public string? Description { get; set; }
        public string? Category { get; set; }
        public InvestigationKind Kind { get; set; }
        public ImagingModality? Modality { get; set; }
        public string? BodyPart { get; set; }
        public string? SampleType { get; set; }
        public string? Unit { get; set; }
        public string? ReferenceRange { get; set; }
        public int? TurnaroundHours { get; set; }
        public Guid? MedicalServiceId { get; set; }
        /// <summary>
        /// Starts false, as there is no initializer.
        /// </summary>
        public bool IsActive { get; set; }
    }
}
