/*
 * Declares queries on links between patients: all or only guardian links of a patient, one link
 * loaded with both patients, and a duplicate check.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;

public interface IPatientRelationshipRepository : IRepository<PatientRelationship>
{
    Task<IEnumerable<PatientRelationship>> GetRelationshipsByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<IEnumerable<PatientRelationship>> GetGuardianRelationshipsByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<PatientRelationship?> GetRelationshipWithPatientsAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// The duplicate check is keyed on patient, related patient and relationship type; the optional
    /// excludeId names one relationship to leave out of it.
    /// </summary>
    Task<bool> RelationshipExistsAsync(Guid patientId, Guid relatedPatientId, RelationshipType relationshipType, Guid? excludeId = null, CancellationToken cancellationToken = default);
}
