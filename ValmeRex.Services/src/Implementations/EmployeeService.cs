/*
 * Manages employee records and job positions on the server database context, returning DTOs
 * wrapped in OperationResult. Reads project employees into EmployeeDto with the job's name and the
 * branch list unpacked from BranchIdsJson. Create and update write the entity, save, then read it
 * back through GetEmployeeByIdAsync, so the caller gets the same shape as a lookup. Branch ids
 * from the caller first pass through ClinicBranchIdsAsync, which uses the current tenant to keep
 * only existing, non-deleted branches, and are then packed into JSON. Failures are caught and
 * returned with an operation-specific prefix, except in GetJobsAsync.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class EmployeeService : IEmployeeService
{
    private readonly ServerDbContext _context;
    /// <summary>
    /// Supplies the tenant whose branches are valid assignment targets; it is read only in
    /// ClinicBranchIdsAsync.
    /// </summary>
    private readonly ITenantAccessor _tenantAccessor;

    public EmployeeService(ServerDbContext context, ITenantAccessor tenantAccessor)
    {
        _context = context;
        _tenantAccessor = tenantAccessor;
    }

    public async Task<OperationResult<IEnumerable<EmployeeDto>>> GetAllEmployeesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Lists every employee, active or not, sorted by name. EmployeeBranches.Parse cannot
            // be translated to SQL; EF Core accepts it because it sits in the final Select
            // projection and runs on the client for each row. JobName is null when the employee
            // has no job.
            var employees = await _context.Employees
                .Include(e => e.Job)
                .OrderBy(e => e.Name)
                .Select(e => new EmployeeDto
                {
                    Id = e.Id,
                    Code = e.Code ?? string.Empty,
                    Name = e.Name,
                    JobId = e.JobId,
                    JobName = e.Job != null ? e.Job.Name : null,
                    Phone = e.Phone,
                    Email = e.Email,
                    HireDate = e.HireDate,
                    IsActive = e.IsActive,
                    IsClinician = e.IsClinician,
                    CommissionPercent = e.CommissionPercent,
                    UserId = e.UserId,
                    BranchIds = EmployeeBranches.Parse(e.BranchIdsJson)
                })
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<EmployeeDto>>.Success(employees);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<EmployeeDto>>.Failure("Failed to get employees: " + ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<EmployeeDto>>> GetActiveEmployeesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Same projection as GetAllEmployeesAsync, limited to rows with IsActive set. This
            // mapping appears in three list methods plus the single lookup, so a new EmployeeDto
            // field has to be added to all of them.
            var employees = await _context.Employees
                .Include(e => e.Job)
                .Where(e => e.IsActive)
                .OrderBy(e => e.Name)
                .Select(e => new EmployeeDto
                {
                    Id = e.Id,
                    Code = e.Code ?? string.Empty,
                    Name = e.Name,
                    JobId = e.JobId,
                    JobName = e.Job != null ? e.Job.Name : null,
                    Phone = e.Phone,
                    Email = e.Email,
                    HireDate = e.HireDate,
                    IsActive = e.IsActive,
                    IsClinician = e.IsClinician,
                    CommissionPercent = e.CommissionPercent,
                    UserId = e.UserId,
                    BranchIds = EmployeeBranches.Parse(e.BranchIdsJson)
                })
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<EmployeeDto>>.Success(employees);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<EmployeeDto>>.Failure("Failed to get active employees: " + ex.Message);
        }
    }

    public async Task<OperationResult<EmployeeDto>> GetEmployeeByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // Loads the entity together with its Job so JobName can be read after materialisation.
            // A null Code is turned into an empty string, as in the list projections.
            var employee = await _context.Employees
                .Include(e => e.Job)
                .FirstOrDefaultAsync(e => e.Id == id, cancellationToken);

            if (employee == null)
            {
                return OperationResult<EmployeeDto>.Failure("Employee not found");
            }

            return OperationResult<EmployeeDto>.Success(new EmployeeDto
            {
                Id = employee.Id,
                Code = employee.Code ?? string.Empty,
                Name = employee.Name,
                JobId = employee.JobId,
                JobName = employee.Job?.Name,
                Phone = employee.Phone,
                Email = employee.Email,
                HireDate = employee.HireDate,
                IsActive = employee.IsActive,
                IsClinician = employee.IsClinician,
                CommissionPercent = employee.CommissionPercent,
                UserId = employee.UserId,
                BranchIds = EmployeeBranches.Parse(employee.BranchIdsJson)
            });
        }
        catch (Exception ex)
        {
            return OperationResult<EmployeeDto>.Failure("Failed to get employee: " + ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<EmployeeDto>>> SearchEmployeesAsync(string searchTerm, CancellationToken cancellationToken = default)
    {
        try
        {
            var query = _context.Employees.Include(e => e.Job).AsQueryable();

            // A null, empty or whitespace term applies no filter and returns every employee.
            if (!string.IsNullOrWhiteSpace(searchTerm))
            {
                // Matching is a case-insensitive substring test: the term is lowercased once and
                // compared with the lowercased name, code and email, so "DR" matches code "Dr-01".
                // Phone is compared as stored, and a null code, email or phone simply doesn't
                // match.
                searchTerm = searchTerm.ToLower();
                query = query.Where(e => 
                    e.Name.ToLower().Contains(searchTerm) ||
                    (e.Code != null && e.Code.ToLower().Contains(searchTerm)) ||
                    (e.Email != null && e.Email.ToLower().Contains(searchTerm)) ||
                    (e.Phone != null && e.Phone.Contains(searchTerm)));
            }

            // The projection is applied after the optional filter and has the same shape as the
            // other list methods.
            var employees = await query
                .OrderBy(e => e.Name)
                .Select(e => new EmployeeDto
                {
                    Id = e.Id,
                    Code = e.Code ?? string.Empty,
                    Name = e.Name,
                    JobId = e.JobId,
                    JobName = e.Job != null ? e.Job.Name : null,
                    Phone = e.Phone,
                    Email = e.Email,
                    HireDate = e.HireDate,
                    IsActive = e.IsActive,
                    IsClinician = e.IsClinician,
                    CommissionPercent = e.CommissionPercent,
                    UserId = e.UserId,
                    BranchIds = EmployeeBranches.Parse(e.BranchIdsJson)
                })
                .ToListAsync(cancellationToken);
            
            return OperationResult<IEnumerable<EmployeeDto>>.Success(employees);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<EmployeeDto>>.Failure("Failed to search employees: " + ex.Message);
        }
    }

    public async Task<OperationResult<EmployeeDto>> CreateEmployeeAsync(EmployeeCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // The Id is generated here rather than by the database. Code is stored exactly as
            // given, while reads show a null Code as an empty string.
            var employee = new Employee
            {
                Id = Guid.NewGuid(),
                Code = dto.Code,
                Name = dto.Name,
                JobId = dto.JobId,
                Phone = dto.Phone,
                Email = dto.Email,
                HireDate = dto.HireDate,
                IsActive = dto.IsActive,
                IsClinician = dto.IsClinician,
                CommissionPercent = dto.CommissionPercent,
                // Assignment for the clinics the employee may work in. Stored as a JSON list of
                // ClinicBranch Ids; ids that don't match an existing branch of the current tenant
                // are dropped.
                BranchIdsJson = EmployeeBranches.Format(await ClinicBranchIdsAsync(dto.BranchIds, cancellationToken))
            };

            _context.Employees.Add(employee);
            await _context.SaveChangesAsync(cancellationToken);
            // Reading back through GetEmployeeByIdAsync gives the caller JobName and the filtered
            // branch list; if that read fails, its own message is returned unchanged.
            return await GetEmployeeByIdAsync(employee.Id, cancellationToken);
        }
        catch (Exception ex)
        {
            return OperationResult<EmployeeDto>.Failure("Failed to create employee: " + ex.Message);
        }
    }

    public async Task<OperationResult<EmployeeDto>> UpdateEmployeeAsync(EmployeeCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // A missing Id is rejected before any database access.
            if (!dto.Id.HasValue)
            {
                return OperationResult<EmployeeDto>.Failure("Employee ID is required for update");
            }

            // FindAsync returns an instance the context already tracks, or otherwise queries for
            // it; the entity stays tracked, so SaveChangesAsync writes the assignments below.
            var employee = await _context.Employees.FindAsync([dto.Id.Value], cancellationToken);
            if (employee == null)
            {
                return OperationResult<EmployeeDto>.Failure("Employee not found");
            }

            // Every field is overwritten from the DTO, so omitted optional values become null, and
            // a null or empty BranchIds clears all branch assignments.
            employee.Code = dto.Code;
            employee.Name = dto.Name;
            employee.JobId = dto.JobId;
            employee.Phone = dto.Phone;
            employee.Email = dto.Email;
            employee.HireDate = dto.HireDate;
            employee.IsActive = dto.IsActive;
            employee.IsClinician = dto.IsClinician;
            employee.CommissionPercent = dto.CommissionPercent;
            employee.BranchIdsJson = EmployeeBranches.Format(await ClinicBranchIdsAsync(dto.BranchIds, cancellationToken));

            await _context.SaveChangesAsync(cancellationToken);
            return await GetEmployeeByIdAsync(employee.Id, cancellationToken);
        }
        catch (Exception ex)
        {
            return OperationResult<EmployeeDto>.Failure("Failed to update employee: " + ex.Message);
        }
    }

    public async Task<OperationResult> DeleteEmployeeAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // The row is removed rather than flagged inactive; an error raised by SaveChangesAsync
            // is caught and returned as a failure.
            var employee = await _context.Employees.FindAsync([id], cancellationToken);
            if (employee == null)
            {
                return OperationResult.Failure("Employee not found");
            }

            _context.Employees.Remove(employee);
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure("Failed to delete employee: " + ex.Message);
        }
    }

    public async Task<IEnumerable<JobDto>> GetJobsAsync(CancellationToken cancellationToken = default)
    {
        // Unlike the other methods, this one has no try/catch and returns a bare list, so database
        // errors reach the caller as exceptions.
        return await _context.Jobs
            .OrderBy(j => j.Name)
            .Select(j => new JobDto
            {
                Id = j.Id,
                Name = j.Name,
                Description = j.Description
            })
            .ToListAsync(cancellationToken);
    }

    public async Task<OperationResult<JobDto>> CreateJobAsync(JobCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var job = new Job
            {
                Id = Guid.NewGuid(),
                Name = dto.Name,
                Description = dto.Description
            };

            _context.Jobs.Add(job);
            await _context.SaveChangesAsync(cancellationToken);
            // The DTO is built from the in-memory entity after saving, without reading it back.
            return OperationResult<JobDto>.Success(new JobDto
            {
                Id = job.Id,
                Name = job.Name,
                Description = job.Description
            });
        }
        catch (Exception ex)
        {
            return OperationResult<JobDto>.Failure("Failed to create job: " + ex.Message);
        }
    }

    public async Task<OperationResult> DeleteJobAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var job = await _context.Jobs.FindAsync([id], cancellationToken);
            if (job == null)
            {
                return OperationResult.Failure("Job not found");
            }

            // Check if job has employees
            var hasEmployees = await _context.Employees.AnyAsync(e => e.JobId == id, cancellationToken);
            // Any employee that references the job blocks deletion, whether active or not, so
            // staff must be moved to another job or deleted first.
            if (hasEmployees)
            {
                return OperationResult.Failure("Cannot delete job - employees are assigned to this position");
            }

            _context.Jobs.Remove(job);
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure("Failed to delete job: " + ex.Message);
        }
    }

    // The branch assignment chosen in the UI is constrained to the clinics that actually exist
    // for the current tenant, so a stray or forged id cannot grant access to another clinic.
    private async Task<List<Guid>> ClinicBranchIdsAsync(
        IEnumerable<Guid>? branchIds,
        CancellationToken cancellationToken)
    {
        // Duplicates are removed first, so [A, A, B] becomes [A, B]. A null or empty request
        // returns an empty list without touching the tenant or the database.
        var requested = (branchIds?.Distinct().ToList()) ?? [];
        if (requested.Count == 0)
        {
            return requested;
        }

        // Without a current tenant no id can be checked, so every requested id is dropped and the
        // employee ends up with no branches.
        if (_tenantAccessor.CurrentTenantId is not { } tenantId)
        {
            return [];
        }

        // requested.Contains becomes an SQL IN over the distinct ids, and the result follows
        // database order rather than request order. For example, [A, B, X], where X belongs to
        // another tenant or is soft-deleted, gives [A, B].
        return await _context.ClinicBranches
            .Where(b => b.TenantId == tenantId && !b.IsDeleted && requested.Contains(b.Id))
            .Select(b => b.Id)
            .ToListAsync(cancellationToken);
    }
}
