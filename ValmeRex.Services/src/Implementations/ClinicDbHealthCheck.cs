/*
 * Reports the clinic database as unhealthy when it cannot be reached or when querying it throws,
 * and as healthy with the tenant count otherwise.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Liveness check backed by <see cref="ClinicDbContext"/>: it checks that the
/// database can be reached and reports the number of tenants.
/// </summary>
public class ClinicDbHealthCheck : IHealthCheck
{
    private readonly ClinicDbContext _context;

    public ClinicDbHealthCheck(ClinicDbContext context)
    {
        _context = context;
    }

    public async Task<HealthCheckResult> CheckHealthAsync(
        HealthCheckContext context,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // The connection probe runs first so an unreachable database yields a plain message
            // without trying the count query.
            var canConnect = await _context.Database.CanConnectAsync(cancellationToken);
            if (!canConnect)
            {
                return HealthCheckResult.Unhealthy("Cannot connect to database");
            }

            var tenantCount = await _context.Tenants.CountAsync(cancellationToken);
            return HealthCheckResult.Healthy($"Database OK. Tenants: {tenantCount}");
        }
        catch (Exception ex)
        {
            // The exception is attached to the result so the health report can show why the check
            // failed.
            return HealthCheckResult.Unhealthy("Database health check failed", ex);
        }
    }
}
