/*
 * Reads and writes lab integration orders and external lab configurations through the EF Core
 * context, mapping entities to DTOs and returning every outcome as an OperationResult. Each public
 * method catches any exception and returns its message as a failure instead of throwing. Sending
 * an order only records a Pending row stamped with the current UTC time, and retrying increments
 * its retry count and sets it back to Pending. Lab API keys are encrypted with the protector built
 * in the constructor before they are stored, and the DTOs returned here never carry them.
 */
using System.ComponentModel.DataAnnotations;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class LabIntegrationService : ILabIntegrationService
{
    private readonly ServerDbContext _ctx;
    private readonly IDataProtector _apiKeys;

    public LabIntegrationService(ServerDbContext context, IDataProtectionProvider dataProtection)
    {
        _ctx = context;
        // The purpose string scopes the ciphertext, so stored keys can only be unprotected by a
        // protector created with this same string, and changing it leaves existing encrypted keys
        // unreadable.
        _apiKeys = dataProtection.CreateProtector("ValmeRex.LabIntegration.ApiKey");
    }

    public async Task<OperationResult<IEnumerable<LabIntegrationOrderDto>>> GetAllOrdersAsync(CancellationToken ct = default)
    {
        try
        {
            // Soft-deleted orders are skipped and the newest SentDate comes first; because the
            // projection runs inside the query, only the mapped columns are loaded.
            IEnumerable<LabIntegrationOrderDto> result = await _ctx.Set<LabIntegrationOrder>()
                .Where(o => !o.IsDeleted)
                .OrderByDescending(o => o.SentDate)
                .Select(o => new LabIntegrationOrderDto
                {
                    Id = o.Id,
                    LabOrderId = o.LabOrderId,
                    ExternalLabCode = o.ExternalLabCode,
                    ExternalOrderId = o.ExternalOrderId,
                    Status = o.Status,
                    SentDate = o.SentDate,
                    ResultReceivedDate = o.ResultReceivedDate,
                    ErrorMessage = o.ErrorMessage,
                    RetryCount = o.RetryCount,
                })
                .ToListAsync(ct);

            return OperationResult<IEnumerable<LabIntegrationOrderDto>>.Success(result);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<LabIntegrationOrderDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<LabIntegrationOrderDto>>> GetByLabOrderAsync(Guid labOrderId, CancellationToken ct = default)
    {
        try
        {
            // An unknown labOrderId gives a successful empty list, not a not-found error.
            IEnumerable<LabIntegrationOrderDto> result = await _ctx.Set<LabIntegrationOrder>()
                .Where(o => o.LabOrderId == labOrderId && !o.IsDeleted)
                .OrderByDescending(o => o.SentDate)
                .Select(o => new LabIntegrationOrderDto
                {
                    Id = o.Id,
                    LabOrderId = o.LabOrderId,
                    ExternalLabCode = o.ExternalLabCode,
                    ExternalOrderId = o.ExternalOrderId,
                    Status = o.Status,
                    SentDate = o.SentDate,
                    ResultReceivedDate = o.ResultReceivedDate,
                    ErrorMessage = o.ErrorMessage,
                    RetryCount = o.RetryCount,
                })
                .ToListAsync(ct);

            return OperationResult<IEnumerable<LabIntegrationOrderDto>>.Success(result);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<LabIntegrationOrderDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<LabIntegrationOrderDto>> SendToExternalLabAsync(LabIntegrationOrderCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // Id and RetryCount are not set here, so the DTO below reads them after the save and
            // picks up any value produced during it.
            var entity = new LabIntegrationOrder
            {
                LabOrderId = dto.LabOrderId,
                ExternalLabCode = dto.ExternalLabCode,
                Status = LabIntegrationStatus.Pending,
                SentDate = DateTime.UtcNow,
            };
            _ctx.Set<LabIntegrationOrder>().Add(entity);
            await _ctx.SaveChangesAsync(ct);

            // ExternalOrderId, ResultReceivedDate and ErrorMessage are not mapped and keep their
            // DTO defaults.
            return OperationResult<LabIntegrationOrderDto>.Success(new LabIntegrationOrderDto
            {
                Id = entity.Id,
                LabOrderId = entity.LabOrderId,
                ExternalLabCode = entity.ExternalLabCode,
                Status = entity.Status,
                SentDate = entity.SentDate,
                RetryCount = entity.RetryCount,
            });
        }
        catch (Exception ex)
        {
            return OperationResult<LabIntegrationOrderDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> RetryAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // The lookup is by primary key alone and does not check IsDeleted.
            LabIntegrationOrder? entity = await _ctx.Set<LabIntegrationOrder>().FindAsync([id], ct);
            if (entity is null)
            {
                // A missing order is reported through a not-found error on the result rather than
                // through the exception path.
                var r = new OperationResult();
                r.AddNotFoundError("LabIntegrationOrder");
                return r;
            }

            // For example, an order with RetryCount 2 becomes RetryCount 3 and Pending whatever
            // its previous status, while its ErrorMessage is left as it was.
            entity.RetryCount++;
            entity.Status = LabIntegrationStatus.Pending;
            entity.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<ExternalLabConfigDto>>> GetLabConfigsAsync(CancellationToken ct = default)
    {
        try
        {
            // Soft-deleted configs are skipped and results are sorted by LabName ascending; the
            // encrypted key is not part of the projection.
            IEnumerable<ExternalLabConfigDto> result = await _ctx.Set<ExternalLabConfig>()
                .Where(c => !c.IsDeleted)
                .OrderBy(c => c.LabName)
                .Select(c => new ExternalLabConfigDto
                {
                    Id = c.Id,
                    LabName = c.LabName,
                    LabCode = c.LabCode,
                    EndpointUrl = c.EndpointUrl,
                    Protocol = c.Protocol,
                    IsActive = c.IsActive,
                })
                .ToListAsync(ct);

            return OperationResult<IEnumerable<ExternalLabConfigDto>>.Success(result);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ExternalLabConfigDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ExternalLabConfigDto>> CreateOrUpdateLabConfigAsync(ExternalLabConfigCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            ExternalLabConfig entity;
            // With an Id this updates the existing row, and a missing row throws, which the catch
            // below turns into a "Not found" failure; without an Id a new entity is added to the
            // set so the save inserts it.
            if (dto.Id.HasValue)
            {
                entity = await _ctx.Set<ExternalLabConfig>().FindAsync([dto.Id.Value], ct)
                    ?? throw new InvalidOperationException("Not found");
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                entity = new ExternalLabConfig();
                _ctx.Set<ExternalLabConfig>().Add(entity);
            }

            entity.LabName = dto.LabName;
            entity.LabCode = dto.LabCode;
            entity.EndpointUrl = dto.EndpointUrl;
            // A null or empty ApiKey leaves the stored encrypted key unchanged on update, so other
            // fields can be edited without resending the key; on create the encrypted key then
            // stays at its default.
            if (!string.IsNullOrEmpty(dto.ApiKey))
            {
                entity.ApiKeyEncrypted = _apiKeys.Protect(dto.ApiKey);
            }
            entity.Protocol = dto.Protocol;
            entity.IsActive = dto.IsActive;

            // One save commits either the insert or the update together with all field changes.
            await _ctx.SaveChangesAsync(ct);

            return OperationResult<ExternalLabConfigDto>.Success(new ExternalLabConfigDto
            {
                Id = entity.Id,
                LabName = entity.LabName,
                LabCode = entity.LabCode,
                EndpointUrl = entity.EndpointUrl,
                Protocol = entity.Protocol,
                IsActive = entity.IsActive,
            });
        }
        catch (Exception ex)
        {
            // This also catches the not-found exception from the lookup above, so callers always
            // get a result rather than an exception.
            return OperationResult<ExternalLabConfigDto>.Failure(ex.Message);
        }
    }
}
