/*
 * Manages data-retention policies and runs them against a fixed set of log tables. Policy create,
 * read, update and delete go through the policy repository, while running a policy uses the
 * DbContext directly to soft-delete old rows in bulk. Each run then writes a purge log through the
 * log repository and stamps the policy's run dates. Every public method catches exceptions and
 * returns them as a failed OperationResult carrying the exception message instead of throwing. Two
 * static mappers turn entities into DTOs, exposing Action as the enum name string that the create
 * and update paths parse back.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations
{
    public class DataRetentionService : IDataRetentionService
    {
        private readonly IRepository<RetentionPolicy> _policyRepo;
        private readonly IRepository<PurgeLog> _logRepo;
        /// <summary>
        /// Used for the bulk soft-delete queries on the EventLogs, WebhookDeliveries, PurgeLogs and
        /// FhirExportLogs sets, which have no repository in this class.
        /// </summary>
        private readonly ClinicDbContext _context;

        public DataRetentionService(
            IRepository<RetentionPolicy> policyRepo,
            IRepository<PurgeLog> logRepo,
            ClinicDbContext context)
        {
            _policyRepo = policyRepo;
            _logRepo = logRepo;
            _context = context;
        }

        /// <summary>
        /// Returns every policy sorted by Name; an empty table yields a successful empty sequence.
        /// </summary>
        public async Task<OperationResult<IEnumerable<RetentionPolicyDto>>> GetPoliciesAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                var data = await _policyRepo.Query()
                    .OrderBy(p => p.Name)
                    .ToListAsync(cancellationToken);

                // The list is materialised above, but the Select is lazy, so MapPolicyToDto runs
                // when the caller enumerates the result.
                return OperationResult<IEnumerable<RetentionPolicyDto>>.Success(
                    data.Select(MapPolicyToDto));
            }
            catch (Exception ex)
            {
                return OperationResult<IEnumerable<RetentionPolicyDto>>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<RetentionPolicyDto>> CreatePolicyAsync(RetentionPolicyDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                // A null, unknown or differently cased Action string falls back to SoftDelete,
                // since this TryParse overload is case-sensitive. A null Name or EntityType throws
                // on Trim, which the catch below turns into a Failure.
                var entity = new RetentionPolicy
                {
                    Name = dto.Name.Trim(),
                    EntityType = dto.EntityType.Trim(),
                    RetentionDays = dto.RetentionDays,
                    Action = Enum.TryParse<RetentionAction>(dto.Action, out var action) ? action : RetentionAction.SoftDelete,
                    IsActive = dto.IsActive,
                    Description = dto.Description?.Trim(),
                    FilterCriteria = dto.FilterCriteria?.Trim()
                };

                await _policyRepo.AddAsync(entity, cancellationToken);
                // Re-reads the policy by the Id the entity holds after AddAsync, and returns that
                // row as a DTO.
                return OperationResult<RetentionPolicyDto>.Success(
                    MapPolicyToDto(await _policyRepo.Query().FirstOrDefaultAsync(p => p.Id == entity.Id, cancellationToken)!));
            }
            catch (Exception ex)
            {
                return OperationResult<RetentionPolicyDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<RetentionPolicyDto>> UpdatePolicyAsync(RetentionPolicyDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                // An unknown id returns a "Policy not found" failure rather than throwing.
                var entity = await _policyRepo.Query().FirstOrDefaultAsync(p => p.Id == dto.Id, cancellationToken);
                if (entity == null) return OperationResult<RetentionPolicyDto>.Failure("Policy not found");

                entity.Name = dto.Name.Trim();
                entity.EntityType = dto.EntityType.Trim();
                entity.RetentionDays = dto.RetentionDays;
                entity.IsActive = dto.IsActive;
                entity.Description = dto.Description?.Trim();
                entity.FilterCriteria = dto.FilterCriteria?.Trim();
                // Unlike create, an unparseable Action here keeps the stored action instead of
                // resetting it to SoftDelete.
                if (Enum.TryParse<RetentionAction>(dto.Action, out var action))
                    entity.Action = action;

                await _policyRepo.UpdateAsync(entity, cancellationToken);
                return OperationResult<RetentionPolicyDto>.Success(MapPolicyToDto(entity));
            }
            catch (Exception ex)
            {
                return OperationResult<RetentionPolicyDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult> DeletePolicyAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                // Whatever the repository throws, for example on an unknown id, comes back as a
                // failure result.
                await _policyRepo.DeleteAsync(id, cancellationToken);
                return OperationResult.Success();
            }
            catch (Exception ex)
            {
                return OperationResult.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<PurgeLogDto>> ExecutePolicyAsync(Guid policyId, Guid? executedByUserId = null, CancellationToken cancellationToken = default)
        {
            try
            {
                var policy = await _policyRepo.Query().FirstOrDefaultAsync(p => p.Id == policyId, cancellationToken);
                if (policy == null) return OperationResult<PurgeLogDto>.Failure("Policy not found");

                // Worked example: with RetentionDays = 30, the cutoff is 30 days before the
                // current UTC time, and only rows strictly older than it match.
                var cutoffDate = DateTime.UtcNow.AddDays(-policy.RetentionDays);
                int affected = 0;

                // Lower-casing makes the match case-insensitive, so "EventLog" and "EVENTLOG" both
                // pick EventLogs. Any other type falls to default with affected = 0, and the run
                // is still logged as successful.
                switch (policy.EntityType.ToLower())
                {
                    case "eventlog":
                        // ExecuteUpdateAsync issues one UPDATE in the database without loading
                        // entities and returns the row count. The !IsDeleted filter keeps flagged
                        // rows from being counted twice, so an immediate rerun reports 0. Every
                        // branch sets IsDeleted, whatever policy.Action holds.
                        affected = await _context.EventLogs
                            .Where(e => e.OccurredAt < cutoffDate && !e.IsDeleted)
                            .ExecuteUpdateAsync(s => s.SetProperty(e => e.IsDeleted, true), cancellationToken);
                        break;
                    case "webhookdelivery":
                        affected = await _context.WebhookDeliveries
                            .Where(w => w.AttemptedAt < cutoffDate && !w.IsDeleted)
                            .ExecuteUpdateAsync(s => s.SetProperty(w => w.IsDeleted, true), cancellationToken);
                        break;
                    // A policy of this type flags older purge logs, including entries written by
                    // earlier runs of this method.
                    case "purgelog":
                        affected = await _context.PurgeLogs
                            .Where(l => l.ExecutedAt < cutoffDate && !l.IsDeleted)
                            .ExecuteUpdateAsync(s => s.SetProperty(l => l.IsDeleted, true), cancellationToken);
                        break;
                    case "fhirexportlog":
                        affected = await _context.FhirExportLogs
                            .Where(f => f.ExportedAt < cutoffDate && !f.IsDeleted)
                            .ExecuteUpdateAsync(s => s.SetProperty(f => f.IsDeleted, true), cancellationToken);
                        break;
                    default:
                        break;
                }

                // Details formats the cutoff as yyyy-MM-dd. For example, 12 rows matched gives
                // "Purged 12 records older than" followed by that date.
                var log = new PurgeLog
                {
                    PolicyId = policyId,
                    EntityType = policy.EntityType,
                    RecordsAffected = affected,
                    Action = policy.Action,
                    ExecutedAt = DateTime.Now,
                    ExecutedByUserId = executedByUserId,
                    IsSuccessful = true,
                    Details = $"Purged {affected} records older than {cutoffDate:yyyy-MM-dd}"
                };

                await _logRepo.AddAsync(log, cancellationToken);

                // The next run is scheduled exactly one day after this run.
                policy.LastRunDate = DateTime.Now;
                policy.NextRunDate = DateTime.Now.AddDays(1);
                await _policyRepo.UpdateAsync(policy, cancellationToken);

                return OperationResult<PurgeLogDto>.Success(MapLogToDto(log));
            }
            catch (Exception ex)
            {
                // The policy may not have loaded when the exception occurred, so the failure log
                // uses placeholder values for EntityType and Action. If this AddAsync itself
                // throws, that exception leaves the method uncaught.
                var log = new PurgeLog
                {
                    PolicyId = policyId,
                    EntityType = "Unknown",
                    RecordsAffected = 0,
                    Action = RetentionAction.SoftDelete,
                    ExecutedAt = DateTime.Now,
                    ExecutedByUserId = executedByUserId,
                    IsSuccessful = false,
                    ErrorMessage = ex.Message
                };
                await _logRepo.AddAsync(log, cancellationToken);
                return OperationResult<PurgeLogDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<IEnumerable<PurgeLogDto>>> GetPurgeLogsAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Returns at most the 100 newest logs. Policy is included so that MapLogToDto can
                // fill PolicyName.
                var data = await _logRepo.Query()
                    .Include(l => l.Policy)
                    .OrderByDescending(l => l.ExecutedAt)
                    .Take(100)
                    .ToListAsync(cancellationToken);

                return OperationResult<IEnumerable<PurgeLogDto>>.Success(
                    data.Select(MapLogToDto));
            }
            catch (Exception ex)
            {
                return OperationResult<IEnumerable<PurgeLogDto>>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Action becomes the enum's name string, which is the form the create and update paths
        /// accept when parsing.
        /// </summary>
        private static RetentionPolicyDto MapPolicyToDto(RetentionPolicy p) => new()
        {
            Id = p.Id,
            Name = p.Name,
            EntityType = p.EntityType,
            RetentionDays = p.RetentionDays,
            Action = p.Action.ToString(),
            IsActive = p.IsActive,
            Description = p.Description,
            FilterCriteria = p.FilterCriteria,
            LastRunDate = p.LastRunDate,
            NextRunDate = p.NextRunDate
        };

        /// <summary>
        /// PolicyName is null whenever the Policy navigation is not loaded on the entity.
        /// </summary>
        private static PurgeLogDto MapLogToDto(PurgeLog l) => new()
        {
            Id = l.Id,
            PolicyName = l.Policy?.Name,
            EntityType = l.EntityType,
            RecordsAffected = l.RecordsAffected,
            Action = l.Action.ToString(),
            ExecutedAt = l.ExecutedAt,
            IsSuccessful = l.IsSuccessful,
            ErrorMessage = l.ErrorMessage
        };
    }
}
