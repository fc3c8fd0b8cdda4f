/*
 * Queries links between patients in the context's set and loads the linked patients each caller
 * needs. Three reads return the links on one patient's side, only that patient's guardian and
 * parent links, or a single link by id. A fourth method reports whether a matching link already
 * exists.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;
using DbContext = Microsoft.EntityFrameworkCore.DbContext;

public class PatientRelationshipRepository : Repository<PatientRelationship>, IPatientRelationshipRepository
{
    public PatientRelationshipRepository(DbContext context) : base(context) { }

    /// <summary>
    /// Only links where this patient is on the PatientId side are returned. Links pointing at the
    /// patient from others are not included.
    /// </summary>
    public async Task<IEnumerable<PatientRelationship>> GetRelationshipsByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        // Both ends of each link are loaded. Results are grouped by relationship type, then sorted
        // by the related patient's name within each type.
        return await _dbSet
            .Include(r => r.Patient)
            .Include(r => r.RelatedPatient)
            .Where(r => r.PatientId == patientId)
            .OrderBy(r => r.RelationshipType)
            .ThenBy(r => r.RelatedPatient.Name)
            .ToListAsync(cancellationToken);
    }

    public async Task<IEnumerable<PatientRelationship>> GetGuardianRelationshipsByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        // Parent links count as guardian links here. Sorting IsPrimaryGuardian in descending order
        // puts true before false, so primary guardians come first. Only RelatedPatient is
        // included.
        return await _dbSet
            .Include(r => r.RelatedPatient)
            .Where(r => r.PatientId == patientId && (r.RelationshipType == RelationshipType.Guardian || r.RelationshipType == RelationshipType.Parent))
            .OrderByDescending(r => r.IsPrimaryGuardian)
            .ThenBy(r => r.RelatedPatient.Name)
            .ToListAsync(cancellationToken);
    }

    public async Task<PatientRelationship?> GetRelationshipWithPatientsAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Returns null when no link has this id.
        return await _dbSet
            .Include(r => r.Patient)
            .Include(r => r.RelatedPatient)
            .FirstOrDefaultAsync(r => r.Id == id, cancellationToken);
    }

    /// <summary>
    /// The duplicate check is directional and per relationship type. excludeId skips the record
    /// being edited.
    /// </summary>
    public async Task<bool> RelationshipExistsAsync(Guid patientId, Guid relatedPatientId, RelationshipType relationshipType, Guid? excludeId = null, CancellationToken cancellationToken = default)
    {
        // For example, a link from A to B as Parent does not match a check for B to A, or for A to
        // B as Guardian.
        var query = _dbSet.Where(r => r.PatientId == patientId && r.RelatedPatientId == relatedPatientId && r.RelationshipType == relationshipType);
        if (excludeId.HasValue)
        {
            query = query.Where(r => r.Id != excludeId.Value);
        }
        return await query.AnyAsync(cancellationToken);
    }
}
