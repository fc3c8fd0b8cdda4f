/*
 * Declares examination queries beyond the generic repository: one examination with its details,
 * those of a patient or a date range, and a visit list whose date bounds, patient, employee and
 * search term are all optional.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;

public interface IExaminationRepository : IRepository<Examination>
{
    Task<Examination?> GetExaminationWithDetailsAsync(Guid id, CancellationToken cancellationToken = default);
    Task<IEnumerable<Examination>> GetExaminationsByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<IEnumerable<Examination>> GetExaminationsByDateRangeAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default);
    Task<IEnumerable<Examination>> GetVisitsAsync(DateTime? fromDate, DateTime? toDate, Guid? patientId, Guid? employeeId, string? searchTerm, CancellationToken cancellationToken = default);
}
