using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Loads the dental procedures recorded during a set of examinations, keyed by examination, in
/// the form the dental chart shows them. Performer names come from the server's employee list.
/// </summary>
internal static class DentalProcedureValues
{
    public static async Task<ILookup<Guid, DentalProcedureDto>> LoadAsync(
        DbContext db, ServerDbContext serverContext, Guid tenantId,
        IReadOnlyCollection<Guid> examinationIds, CancellationToken cancellationToken)
    {
        var procedures = await db.Set<DentalProcedure>().AsNoTracking()
            .Include(p => p.ToothRecord)
            .Where(p => p.TenantId == tenantId && !p.IsDeleted
                && p.ExaminationId != null && examinationIds.Contains(p.ExaminationId.Value))
            .OrderBy(p => p.ProcedureDate)
            .ToListAsync(cancellationToken);

        var doctorIds = procedures
            .Where(p => p.PerformedByEmployeeId != null)
            .Select(p => p.PerformedByEmployeeId!.Value)
            .Distinct()
            .ToList();
        var doctors = doctorIds.Count == 0
            ? new Dictionary<Guid, string>()
            : await serverContext.Employees.AsNoTracking()
                .Where(e => doctorIds.Contains(e.Id))
                .ToDictionaryAsync(e => e.Id, e => e.Name, cancellationToken);

        return procedures.ToLookup(
            p => p.ExaminationId!.Value,
            p => DentalChartService.MapProcedure(p, p.ToothRecord?.ToothNumber ?? string.Empty, doctors));
    }
}
