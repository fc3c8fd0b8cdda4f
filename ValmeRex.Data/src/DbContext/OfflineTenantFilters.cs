/*
 * Builds a query-filter lambda for each offline entity type. The lambda admits a row only when it
 * is not soft-deleted and its TenantId equals the context's CurrentTenantId. For types flagged
 * AllowGlobal, rows with a null TenantId are admitted as well. The PropertyInfo lookups are
 * resolved once in static fields and reused by every Build call.
 */
namespace ValmeRex.Data.DbContext;

using System.Linq.Expressions;
using System.Reflection;
using Models;

/// <summary>
/// Expression trees must be constructed once. Building them on every query can dominate
/// compiled-query execution time for medium repositories.
/// </summary>
internal static class OfflineTenantFilters
{
    private static readonly PropertyInfo IsDeleted = typeof(BaseEntity).GetProperty(nameof(BaseEntity.IsDeleted))!;
    private static readonly PropertyInfo TenantId = typeof(BaseEntity).GetProperty(nameof(BaseEntity.TenantId))!;
    private static readonly PropertyInfo CurrentTenantId =
        typeof(ServerDbContext).GetProperty(nameof(ServerDbContext.CurrentTenantId))!;

    /// <summary>
    /// AllowGlobal true marks shared reference data such as Gender or Diagnosis, where null-tenant
    /// rows must stay visible to every tenant.
    /// </summary>
    public static readonly IReadOnlyList<(Type Entity, bool AllowGlobal)> Entities =
    [
        (typeof(Patient), false), (typeof(PatientCondition), false), (typeof(Booking), false),
        (typeof(Examination), false), (typeof(ExaminationDiagnosis), false), (typeof(Prescription), false),
        (typeof(PrescriptionTemplate), false), (typeof(PrescriptionTemplateItem), false),
        (typeof(ChatConversation), false), (typeof(ChatParticipant), false), (typeof(ChatMessage), false),
        (typeof(Gender), true), (typeof(BloodType), true), (typeof(Chronic), true),
        (typeof(Diagnosis), true), (typeof(Medication), true), (typeof(MedicationType), true),
        (typeof(MedicationUsage), true), (typeof(Job), true), (typeof(ReportTemplate), true),
        (typeof(Employee), false), (typeof(BookingResource), false), (typeof(TreatmentSeries), false)
    ];

    /// <summary>
    /// CurrentTenantId is read through the context expression rather than copied as a value, so the
    /// tenant is taken from the context when the query runs. For example, with current tenant A, a
    /// row with tenant A passes and a row with tenant B is rejected.
    /// </summary>
    public static LambdaExpression Build(Type entityType, bool allowGlobalData, ConstantExpression context)
    {
        var parameter = Expression.Parameter(entityType, "entity");
        var entityTenant = Expression.Property(parameter, TenantId);
        Expression tenantMatches = Expression.Equal(entityTenant, Expression.Property(context, CurrentTenantId));
        if (allowGlobalData)
        {
            // The null constant is typed Guid? so that both sides of Equal have the same type. The
            // entity's TenantId has to be that nullable type too, or Expression.Equal throws.
            tenantMatches = Expression.OrElse(tenantMatches, Expression.Equal(
                entityTenant, Expression.Constant(null, typeof(Guid?))));
        }

        // The deleted check comes first in AndAlso, so a deleted row is rejected before the tenant
        // comparison is evaluated.
        var notDeleted = Expression.Not(Expression.Property(parameter, IsDeleted));
        return Expression.Lambda(Expression.AndAlso(notDeleted, tenantMatches), parameter);
    }
}
