/*
 * Reads and writes staff credential records through a generic repository and turns each entity
 * into a StaffCredentialDto with MapCredentialToDto. The two read methods query with the employee
 * loaded and sort by expiry date, while create, update and delete go through the repository's add,
 * get, update and delete calls. Every public method catches any exception, including cancellation,
 * and returns it as a failed OperationResult carrying the exception's message instead of throwing.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class StaffCredentialService : IStaffCredentialService
{
    private readonly IRepository<StaffCredential> _repository;

    public StaffCredentialService(IRepository<StaffCredential> repository)
    {
        _repository = repository;
    }

    public async Task<OperationResult<IEnumerable<StaffCredentialDto>>> GetEmployeeCredentialsAsync(Guid employeeId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Employee is included so the mapper can fill EmployeeName, and the soonest expiry
            // comes first. An unknown employeeId gives an empty successful list, not a failure.
            var credentials = await _repository.Query()
                .Include(c => c.Employee)
                .Where(c => c.EmployeeId == employeeId)
                .OrderBy(c => c.ExpiryDate)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<StaffCredentialDto>>.Success(credentials.Select(MapCredentialToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<StaffCredentialDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<StaffCredentialDto>>> GetExpiringCredentialsAsync(int daysThreshold, CancellationToken cancellationToken = default)
    {
        try
        {
            // The cutoff is an exact UTC moment, not a day boundary. With daysThreshold 30 at noon
            // UTC, anything expiring up to noon thirty days later matches. There is no lower
            // bound, so dates already past are included unless their status is Expired, and a
            // negative threshold moves the cutoff into the past.
            var threshold = DateTime.UtcNow.AddDays(daysThreshold);
            var credentials = await _repository.Query()
                .Include(c => c.Employee)
                .Where(c => c.ExpiryDate <= threshold && c.Status != CredentialStatus.Expired)
                .OrderBy(c => c.ExpiryDate)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<StaffCredentialDto>>.Success(credentials.Select(MapCredentialToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<StaffCredentialDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<StaffCredentialDto>> CreateCredentialAsync(StaffCredentialDto dto, CancellationToken cancellationToken = default)
    {
        // This check sits before the try block, so an empty id fails with a fixed message and
        // never reaches the repository.
        if (dto.EmployeeId == Guid.Empty)
            return OperationResult<StaffCredentialDto>.Failure("Choose an employee");

        try
        {
            // Id and ModifiedAt are not set here. A Status string that Enum.TryParse cannot read,
            // including null, falls back to Active. The match is case-sensitive, so "expired"
            // would not parse while "Expired" would.
            var entity = new StaffCredential
            {
                EmployeeId = dto.EmployeeId,
                CredentialType = dto.CredentialType,
                CredentialNumber = dto.CredentialNumber,
                IssuingAuthority = dto.IssuingAuthority,
                IssueDate = dto.IssueDate,
                ExpiryDate = dto.ExpiryDate,
                CmeCredits = dto.CmeCredits,
                Notes = dto.Notes,
                Status = Enum.TryParse<CredentialStatus>(dto.Status, out var st) ? st : CredentialStatus.Active
            };

            // The DTO is built from the instance AddAsync returns, and EmployeeName is null unless
            // that instance has Employee loaded.
            var created = await _repository.AddAsync(entity, cancellationToken);
            return OperationResult<StaffCredentialDto>.Success(MapCredentialToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<StaffCredentialDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<StaffCredentialDto>> UpdateCredentialAsync(Guid id, StaffCredentialDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _repository.GetByIdAsync(id, cancellationToken);
            if (entity == null)
            {
                var notFound = new OperationResult<StaffCredentialDto>();
                notFound.AddNotFoundError("StaffCredential");
                return notFound;
            }

            // EmployeeId is left unchanged, so this method cannot move a credential to another
            // employee. Every other listed field is overwritten with the DTO's value.
            entity.CredentialType = dto.CredentialType;
            entity.CredentialNumber = dto.CredentialNumber;
            entity.IssuingAuthority = dto.IssuingAuthority;
            entity.IssueDate = dto.IssueDate;
            entity.ExpiryDate = dto.ExpiryDate;
            entity.CmeCredits = dto.CmeCredits;
            entity.Notes = dto.Notes;
            // Unlike create, an unreadable Status keeps the stored value instead of resetting to
            // Active.
            entity.Status = Enum.TryParse<CredentialStatus>(dto.Status, out var st) ? st : entity.Status;
            entity.ModifiedAt = DateTime.UtcNow;

            await _repository.UpdateAsync(entity, cancellationToken);
            return OperationResult<StaffCredentialDto>.Success(MapCredentialToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<StaffCredentialDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteCredentialAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // Any outcome of DeleteAsync that does not throw is reported as success.
            await _repository.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Status goes out as the enum name, the same form the create and update methods parse back.
    /// </summary>
    private static StaffCredentialDto MapCredentialToDto(StaffCredential c) => new()
    {
        Id = c.Id,
        EmployeeId = c.EmployeeId,
        EmployeeName = c.Employee?.Name,
        CredentialType = c.CredentialType,
        CredentialNumber = c.CredentialNumber,
        IssuingAuthority = c.IssuingAuthority,
        IssueDate = c.IssueDate,
        ExpiryDate = c.ExpiryDate,
        Status = c.Status.ToString(),
        Notes = c.Notes,
        CmeCredits = c.CmeCredits
    };
}
