/*
 * Lets an administrator of the request's current clinic read, rename or soft-delete that clinic.
 * Each public operation first resolves the clinic from the tenant accessor and checks the caller
 * with ClinicAdministrators. When that check fails, the operation returns a failure result rather
 * than throwing. An update trims the input, validates it with data annotations and then saves. A
 * deletion needs the clinic key as confirmation and cancels any live subscription with the billing
 * gateway before anything is changed locally. The subscription and tenant changes are then written
 * in a single SaveChangesAsync call.
 */
using System.ComponentModel.DataAnnotations;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class ClinicManagementService : ValmeRexManagementService
{
    /// <summary>
    /// One message covers a missing current tenant, an inactive clinic, a non-member and a
    /// non-administrator alike.
    /// </summary>
    private const string NotAdministrator = "Only clinic administrators can manage the clinic.";

    private readonly ServerDbContext _context;
    private readonly ITenantAccessor _tenantAccessor;
    private readonly IBillingGatewayService _billingGateway;

    public ClinicManagementService(
        ServerDbContext context,
        ITenantAccessor tenantAccessor,
        IBillingGatewayService billingGateway)
    {
        _context = context;
        _tenantAccessor = tenantAccessor;
        _billingGateway = billingGateway;
    }

    public async Task<OperationResult<TenantDto>> GetCurrentClinicAsync(
        Guid actorUserId,
        CancellationToken cancellationToken = default)
    {
        var tenant = await FindAdministeredClinicAsync(actorUserId, cancellationToken);

        return tenant is null
            ? OperationResult<TenantDto>.Failure(NotAdministrator)
            : OperationResult<TenantDto>.Success(MapToDto(tenant));
    }

    public async Task<OperationResult<TenantDto>> UpdateCurrentClinicAsync(
        TenantUpdateDto dto,
        Guid actorUserId,
        CancellationToken cancellationToken = default)
    {
        // A null dto throws instead of giving a failure result.
        ArgumentNullException.ThrowIfNull(dto);

        var tenant = await FindAdministeredClinicAsync(actorUserId, cancellationToken);
        if (tenant is null)
        {
            return OperationResult<TenantDto>.Failure(NotAdministrator);
        }

        // Trimming happens before validation and writes back into the caller's dto, so a
        // whitespace-only name becomes empty and is judged by the DTO's own attributes.
        dto.Name = dto.Name?.Trim() ?? string.Empty;
        dto.Description = string.IsNullOrWhiteSpace(dto.Description)
            ? null
            : dto.Description.Trim();

        var errors = new List<ValidationResult>();
        // Only the first error message is returned, with a generic fallback when that error has no
        // message.
        if (!Validator.TryValidateObject(dto, new ValidationContext(dto), errors, validateAllProperties: true))
        {
            return OperationResult<TenantDto>.Failure(errors[0].ErrorMessage ?? "The clinic details are not valid.");
        }

        tenant.Name = dto.Name;
        tenant.Description = dto.Description;
        tenant.ModifiedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync(cancellationToken);

        return OperationResult<TenantDto>.Success(MapToDto(tenant));
    }

    public async Task<OperationResult> DeleteCurrentClinicAsync(
        string? confirmationKey,
        Guid actorUserId,
        CancellationToken cancellationToken = default)
    {
        var tenant = await FindAdministeredClinicAsync(actorUserId, cancellationToken);
        if (tenant is null)
        {
            return OperationResult.Failure(NotAdministrator);
        }

        // The built-in clinic is refused even for its administrators, before the confirmation key
        // is checked.
        if (tenant.Id == TenantConstants.DefaultTenantId)
        {
            return OperationResult.Failure("The built-in clinic cannot be deleted.");
        }

        // The input is trimmed and compared without regard to case, so " ClinicA " matches the key
        // "clinica".
        if (!string.Equals(confirmationKey?.Trim(), tenant.Key, StringComparison.OrdinalIgnoreCase))
        {
            return OperationResult.Failure("Type the clinic key exactly to confirm the deletion.");
        }

        var subscription = await _context.TenantSubscriptions
            .IgnoreQueryFilters()
            .FirstOrDefaultAsync(s => s.ClinicTenantId == tenant.Id && !s.IsDeleted, cancellationToken);

        // A subscription already marked Canceled is left alone. One without a Stripe ID is marked
        // canceled locally without calling the gateway.
        if (subscription is not null && subscription.Status != SubscriptionStatus.Canceled)
        {
            if (!string.IsNullOrWhiteSpace(subscription.StripeSubscriptionId))
            {
                try
                {
                    await _billingGateway.CancelSubscriptionAsync(subscription.StripeSubscriptionId, cancellationToken);
                }
                catch (Exception ex)
                {
                    // Returning here leaves the subscription and the tenant unchanged in the
                    // database, and the exception message is added as a second error.
                    var result = OperationResult.Failure("The clinic's subscription could not be cancelled, so the clinic was not deleted.");
                    result.AddError(ex.Message);
                    return result;
                }
            }

            // These fields are set only after the gateway call succeeded or was not needed.
            subscription.Status = SubscriptionStatus.Canceled;
            subscription.CancelAtPeriodEnd = false;
            subscription.CanceledAt = DateTime.UtcNow;
            subscription.ModifiedAt = DateTime.UtcNow;
        }

        // This is a soft delete: the row stays, and the save below persists the subscription and
        // tenant changes together.
        tenant.IsActive = false;
        tenant.IsDeleted = true;
        tenant.ModifiedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync(cancellationToken);

        return OperationResult.Success();
    }

    private async Task<Tenant?> FindAdministeredClinicAsync(Guid userId, CancellationToken cancellationToken)
    {
        // With no current tenant this yields null, which callers report the same way as a
        // non-administrator.
        var tenant = _tenantAccessor.CurrentTenantId is { } tenantId
            ? await ClinicAdministrators.FindAdministeredClinicAsync(
                _context,
                tenantId,
                userId,
                cancellationToken)
            : null;

        return tenant;
    }

    private static TenantDto MapToDto(Tenant tenant) => new()
    {
        Id = tenant.Id,
        Key = tenant.Key,
        Name = tenant.Name,
        Description = tenant.Description,
        IsActive = tenant.IsActive
    };
}
