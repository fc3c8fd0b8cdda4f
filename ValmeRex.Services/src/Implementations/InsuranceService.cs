/*
 * Manages insurance providers, policies and claims for a clinic through Entity Framework Core,
 * with list, get-by-id, create, update and soft-delete operations for each, plus claim status
 * changes and summary statistics. Reads project entities straight into DTOs inside the query, so
 * related names such as the patient or provider come back in the same database round trip. Writes
 * copy DTO fields onto tracked entities and call SaveChangesAsync right away. Status values travel
 * as strings and are parsed into enums, with a default used when parsing fails. All methods share
 * one injected context.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class InsuranceService : IInsuranceService
{
    /// <summary>
    /// The one context used by every method; each write method flushes its own changes with
    /// SaveChangesAsync before returning.
    /// </summary>
    private readonly ClinicDbContext _context;

    public InsuranceService(ClinicDbContext context)
    {
        _context = context;
    }

    // Insurance Providers
    public async Task<List<InsuranceProviderDto>> GetProvidersAsync(string? search = null, bool? isActive = null)
    {
        var query = _context.Set<InsuranceProvider>().AsQueryable();

        if (!string.IsNullOrWhiteSpace(search))
        {
            // The term is lowercased here and the columns are lowercased in the query, so matching
            // ignores case; the lambda below captures this lowered value.
            search = search.ToLower();
            // Matches when the term is a substring of either Name or Code; any filter added after
            // this one is combined with it by AND.
            query = query.Where(p =>
                p.Name.ToLower().Contains(search) ||
                p.Code.ToLower().Contains(search));
        }

        // A null isActive adds no filter, so both active and inactive providers are returned.
        if (isActive.HasValue)
        {
            query = query.Where(p => p.IsActive == isActive.Value);
        }

        // ActiveClaimsCount counts claims whose status is neither Closed nor Paid, so Pending and
        // Denied claims are both included; the list is sorted by name after projection.
        return await query
            .Select(p => new InsuranceProviderDto
            {
                Id = p.Id,
                Code = p.Code,
                Name = p.Name,
                Phone = p.Phone,
                Email = p.Email,
                Address = p.Address,
                ContactPerson = p.ContactPerson,
                Website = p.Website,
                IsActive = p.IsActive,
                Notes = p.Notes,
                PoliciesCount = p.Policies.Count,
                ActiveClaimsCount = p.Claims.Count(c => c.Status != InsuranceClaimStatus.Closed && c.Status != InsuranceClaimStatus.Paid)
            })
            .OrderBy(p => p.Name)
            .ToListAsync();
    }

    /// <summary>
    /// Uses the same projection as the list and returns null when no provider has this id.
    /// </summary>
    public async Task<InsuranceProviderDto?> GetProviderByIdAsync(Guid id)
    {
        return await _context.Set<InsuranceProvider>()
            .Where(p => p.Id == id)
            .Select(p => new InsuranceProviderDto
            {
                Id = p.Id,
                Code = p.Code,
                Name = p.Name,
                Phone = p.Phone,
                Email = p.Email,
                Address = p.Address,
                ContactPerson = p.ContactPerson,
                Website = p.Website,
                IsActive = p.IsActive,
                Notes = p.Notes,
                PoliciesCount = p.Policies.Count,
                ActiveClaimsCount = p.Claims.Count(c => c.Status != InsuranceClaimStatus.Closed && c.Status != InsuranceClaimStatus.Paid)
            })
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Builds the entity with a fresh Guid, so any Id the caller sent is ignored; the count fields
    /// on the DTO are not stored.
    /// </summary>
    public async Task<InsuranceProviderDto> CreateProviderAsync(InsuranceProviderDto dto)
    {
        var provider = new InsuranceProvider
        {
            Id = Guid.NewGuid(),
            Code = dto.Code,
            Name = dto.Name,
            Phone = dto.Phone,
            Email = dto.Email,
            Address = dto.Address,
            ContactPerson = dto.ContactPerson,
            Website = dto.Website,
            IsActive = dto.IsActive,
            Notes = dto.Notes
        };

        _context.Set<InsuranceProvider>().Add(provider);
        await _context.SaveChangesAsync();

        // The caller's own DTO instance is returned with only its Id changed, so PoliciesCount and
        // ActiveClaimsCount keep whatever the caller sent.
        dto.Id = provider.Id;
        return dto;
    }

    public async Task<InsuranceProviderDto> UpdateProviderAsync(InsuranceProviderDto dto)
    {
        // FindAsync checks entities the context already tracks before querying; a missing row
        // throws here, whereas the delete methods return false instead.
        var provider = await _context.Set<InsuranceProvider>().FindAsync(dto.Id);
        if (provider == null) throw new InvalidOperationException("Provider not found");

        provider.Code = dto.Code;
        provider.Name = dto.Name;
        provider.Phone = dto.Phone;
        provider.Email = dto.Email;
        provider.Address = dto.Address;
        provider.ContactPerson = dto.ContactPerson;
        provider.Website = dto.Website;
        provider.IsActive = dto.IsActive;
        provider.Notes = dto.Notes;
        provider.ModifiedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync();
        // Returns the input DTO, not a fresh read, so derived fields such as the counts are not
        // recalculated.
        return dto;
    }

    /// <summary>
    /// Soft delete: the row stays in the table with IsDeleted set and ModifiedAt stamped; it
    /// returns false only when the id is not found by FindAsync.
    /// </summary>
    public async Task<bool> DeleteProviderAsync(Guid id)
    {
        var provider = await _context.Set<InsuranceProvider>().FindAsync(id);
        if (provider == null) return false;

        provider.IsDeleted = true;
        provider.ModifiedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();
        return true;
    }

    // Insurance Policies
    public async Task<List<InsurancePolicyDto>> GetPoliciesAsync(
        Guid? patientId = null, Guid? providerId = null, string? status = null)
    {
        // The patient and provider names are read through navigation properties in the projection
        // below, which EF Core turns into joins.
        var query = _context.Set<InsurancePolicy>()
            .Include(p => p.Patient)
            .Include(p => p.InsuranceProvider)
            .AsQueryable();

        if (patientId.HasValue)
        {
            query = query.Where(p => p.PatientId == patientId.Value);
        }

        if (providerId.HasValue)
        {
            query = query.Where(p => p.InsuranceProviderId == providerId.Value);
        }

        // A status string that does not parse adds no filter, so all statuses are returned rather
        // than none; Enum.TryParse is case-sensitive in this overload.
        if (!string.IsNullOrWhiteSpace(status) && Enum.TryParse<InsurancePolicyStatus>(status, out var statusEnum))
        {
            query = query.Where(p => p.Status == statusEnum);
        }

        // Missing related rows give null names instead of throwing, and Status is sent as the enum
        // member name; newest StartDate comes first.
        return await query
            .Select(p => new InsurancePolicyDto
            {
                Id = p.Id,
                PolicyNumber = p.PolicyNumber,
                PatientId = p.PatientId,
                PatientName = p.Patient != null ? p.Patient.Name : null,
                InsuranceProviderId = p.InsuranceProviderId,
                InsuranceProviderName = p.InsuranceProvider != null ? p.InsuranceProvider.Name : null,
                PolicyHolderName = p.PolicyHolderName,
                MemberId = p.MemberId,
                GroupNumber = p.GroupNumber,
                StartDate = p.StartDate,
                EndDate = p.EndDate,
                CoveragePercentage = p.CoveragePercentage,
                MaxAnnualCoverage = p.MaxAnnualCoverage,
                Deductible = p.Deductible,
                CoPay = p.CoPay,
                IsPrimary = p.IsPrimary,
                Status = p.Status.ToString(),
                Notes = p.Notes
            })
            .OrderByDescending(p => p.StartDate)
            .ToListAsync();
    }

    /// <summary>
    /// Same projection as GetPoliciesAsync, filtered to one id; returns null when nothing matches.
    /// </summary>
    public async Task<InsurancePolicyDto?> GetPolicyByIdAsync(Guid id)
    {
        return await _context.Set<InsurancePolicy>()
            .Include(p => p.Patient)
            .Include(p => p.InsuranceProvider)
            .Where(p => p.Id == id)
            .Select(p => new InsurancePolicyDto
            {
                Id = p.Id,
                PolicyNumber = p.PolicyNumber,
                PatientId = p.PatientId,
                PatientName = p.Patient != null ? p.Patient.Name : null,
                InsuranceProviderId = p.InsuranceProviderId,
                InsuranceProviderName = p.InsuranceProvider != null ? p.InsuranceProvider.Name : null,
                PolicyHolderName = p.PolicyHolderName,
                MemberId = p.MemberId,
                GroupNumber = p.GroupNumber,
                StartDate = p.StartDate,
                EndDate = p.EndDate,
                CoveragePercentage = p.CoveragePercentage,
                MaxAnnualCoverage = p.MaxAnnualCoverage,
                Deductible = p.Deductible,
                CoPay = p.CoPay,
                IsPrimary = p.IsPrimary,
                Status = p.Status.ToString(),
                Notes = p.Notes
            })
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Status falls back to Active when dto.Status is null or does not parse, for example "bogus"
    /// or a wrongly cased name.
    /// </summary>
    public async Task<InsurancePolicyDto> CreatePolicyAsync(InsurancePolicyDto dto)
    {
        var policy = new InsurancePolicy
        {
            Id = Guid.NewGuid(),
            PolicyNumber = dto.PolicyNumber,
            PatientId = dto.PatientId,
            InsuranceProviderId = dto.InsuranceProviderId,
            PolicyHolderName = dto.PolicyHolderName,
            MemberId = dto.MemberId,
            GroupNumber = dto.GroupNumber,
            StartDate = dto.StartDate,
            EndDate = dto.EndDate,
            CoveragePercentage = dto.CoveragePercentage,
            MaxAnnualCoverage = dto.MaxAnnualCoverage,
            Deductible = dto.Deductible,
            CoPay = dto.CoPay,
            IsPrimary = dto.IsPrimary,
            Status = Enum.TryParse<InsurancePolicyStatus>(dto.Status, out var status) ? status : InsurancePolicyStatus.Active,
            Notes = dto.Notes
        };

        _context.Set<InsurancePolicy>().Add(policy);
        await _context.SaveChangesAsync();

        dto.Id = policy.Id;
        return dto;
    }

    public async Task<InsurancePolicyDto> UpdatePolicyAsync(InsurancePolicyDto dto)
    {
        var policy = await _context.Set<InsurancePolicy>().FindAsync(dto.Id);
        if (policy == null) throw new InvalidOperationException("Policy not found");

        policy.PolicyNumber = dto.PolicyNumber;
        // PatientId is not copied, so this method cannot move a policy to a different patient.
        policy.InsuranceProviderId = dto.InsuranceProviderId;
        policy.PolicyHolderName = dto.PolicyHolderName;
        policy.MemberId = dto.MemberId;
        policy.GroupNumber = dto.GroupNumber;
        policy.StartDate = dto.StartDate;
        policy.EndDate = dto.EndDate;
        policy.CoveragePercentage = dto.CoveragePercentage;
        policy.MaxAnnualCoverage = dto.MaxAnnualCoverage;
        policy.Deductible = dto.Deductible;
        policy.CoPay = dto.CoPay;
        policy.IsPrimary = dto.IsPrimary;
        // An unparsable status resets the policy to Active rather than keeping its previous
        // status.
        policy.Status = Enum.TryParse<InsurancePolicyStatus>(dto.Status, out var status) ? status : InsurancePolicyStatus.Active;
        policy.Notes = dto.Notes;
        policy.ModifiedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync();
        return dto;
    }

    public async Task<bool> DeletePolicyAsync(Guid id)
    {
        var policy = await _context.Set<InsurancePolicy>().FindAsync(id);
        if (policy == null) return false;

        policy.IsDeleted = true;
        policy.ModifiedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Thin wrapper over GetPoliciesAsync with only the patient filter set, so results share its
    /// ordering and projection.
    /// </summary>
    public async Task<List<InsurancePolicyDto>> GetPatientPoliciesAsync(Guid patientId)
    {
        return await GetPoliciesAsync(patientId: patientId);
    }

    // Insurance Claims
    public async Task<List<InsuranceClaimDto>> GetClaimsAsync(
        Guid? patientId = null, Guid? providerId = null, string? status = null,
        DateTime? fromDate = null, DateTime? toDate = null)
    {
        // The four navigations feed the name and number fields in the projection below.
        var query = _context.Set<InsuranceClaim>()
            .Include(c => c.Patient)
            .Include(c => c.InsuranceProvider)
            .Include(c => c.InsurancePolicy)
            .Include(c => c.Invoice)
            .AsQueryable();

        if (patientId.HasValue)
        {
            query = query.Where(c => c.PatientId == patientId.Value);
        }

        if (providerId.HasValue)
        {
            query = query.Where(c => c.InsuranceProviderId == providerId.Value);
        }

        if (!string.IsNullOrWhiteSpace(status) && Enum.TryParse<InsuranceClaimStatus>(status, out var statusEnum))
        {
            query = query.Where(c => c.Status == statusEnum);
        }

        if (fromDate.HasValue)
        {
            // fromDate is an inclusive lower bound on ServiceDate.
            query = query.Where(c => c.ServiceDate >= fromDate.Value);
        }

        if (toDate.HasValue)
        {
            // The upper bound is toDate passed through DateRanges.EndOfDay and compared with <=.
            query = query.Where(c => c.ServiceDate <= DateRanges.EndOfDay(toDate.Value));
        }

        // Claims are projected with the same field mapping as GetClaimByIdAsync and ordered newest
        // SubmissionDate first.
        return await query
            .Select(c => new InsuranceClaimDto
            {
                Id = c.Id,
                ClaimNumber = c.ClaimNumber,
                InsurancePolicyId = c.InsurancePolicyId,
                PolicyNumber = c.InsurancePolicy != null ? c.InsurancePolicy.PolicyNumber : null,
                InsuranceProviderId = c.InsuranceProviderId,
                InsuranceProviderName = c.InsuranceProvider != null ? c.InsuranceProvider.Name : null,
                PatientId = c.PatientId,
                PatientName = c.Patient != null ? c.Patient.Name : null,
                InvoiceId = c.InvoiceId,
                InvoiceNumber = c.Invoice != null ? c.Invoice.InvoiceNumber : null,
                ExaminationId = c.ExaminationId,
                ServiceDate = c.ServiceDate,
                SubmissionDate = c.SubmissionDate,
                ClaimedAmount = c.ClaimedAmount,
                ApprovedAmount = c.ApprovedAmount,
                PaidAmount = c.PaidAmount,
                PatientResponsibility = c.PatientResponsibility,
                Status = c.Status.ToString(),
                DenialReason = c.DenialReason,
                ProcessedDate = c.ProcessedDate,
                PaymentDate = c.PaymentDate,
                ServiceDescription = c.ServiceDescription,
                DiagnosisCodes = c.DiagnosisCodes,
                ProcedureCodes = c.ProcedureCodes,
                Notes = c.Notes
            })
            .OrderByDescending(c => c.SubmissionDate)
            .ToListAsync();
    }

    /// <summary>
    /// Returns null when no claim has this id; UpdateClaimStatusAsync relies on this method for its
    /// result.
    /// </summary>
    public async Task<InsuranceClaimDto?> GetClaimByIdAsync(Guid id)
    {
        return await _context.Set<InsuranceClaim>()
            .Include(c => c.Patient)
            .Include(c => c.InsuranceProvider)
            .Include(c => c.InsurancePolicy)
            .Include(c => c.Invoice)
            .Where(c => c.Id == id)
            .Select(c => new InsuranceClaimDto
            {
                Id = c.Id,
                ClaimNumber = c.ClaimNumber,
                InsurancePolicyId = c.InsurancePolicyId,
                PolicyNumber = c.InsurancePolicy != null ? c.InsurancePolicy.PolicyNumber : null,
                InsuranceProviderId = c.InsuranceProviderId,
                InsuranceProviderName = c.InsuranceProvider != null ? c.InsuranceProvider.Name : null,
                PatientId = c.PatientId,
                PatientName = c.Patient != null ? c.Patient.Name : null,
                InvoiceId = c.InvoiceId,
                InvoiceNumber = c.Invoice != null ? c.Invoice.InvoiceNumber : null,
                ExaminationId = c.ExaminationId,
                ServiceDate = c.ServiceDate,
                SubmissionDate = c.SubmissionDate,
                ClaimedAmount = c.ClaimedAmount,
                ApprovedAmount = c.ApprovedAmount,
                PaidAmount = c.PaidAmount,
                PatientResponsibility = c.PatientResponsibility,
                Status = c.Status.ToString(),
                DenialReason = c.DenialReason,
                ProcessedDate = c.ProcessedDate,
                PaymentDate = c.PaymentDate,
                ServiceDescription = c.ServiceDescription,
                DiagnosisCodes = c.DiagnosisCodes,
                ProcedureCodes = c.ProcedureCodes,
                Notes = c.Notes
            })
            .FirstOrDefaultAsync();
    }

    public async Task<InsuranceClaimDto> CreateClaimAsync(InsuranceClaimDto dto)
    {
        // Takes the most recently created claim regardless of the day it was made, so its numeric
        // suffix drives the next number.
        var lastClaim = await _context.Set<InsuranceClaim>()
            .OrderByDescending(c => c.CreatedAt)
            .FirstOrDefaultAsync();

        // The suffix after the last dash is parsed and incremented, then padded to four digits; a
        // last claim ending in -0042 yields today's date with -0043, and with no claims at all the
        // suffix is 0001. Past 9999 the suffix simply grows to five digits.
        var claimNumber = $"CLM-{DateTime.Now:yyyyMMdd}-{(lastClaim != null ? int.Parse(lastClaim.ClaimNumber.Split('-').Last()) + 1 : 1):D4}";

        // New claims always start as Pending with SubmissionDate set to local time; any status,
        // approved, paid or patient-responsibility amounts sent on the DTO are not stored.
        var claim = new InsuranceClaim
        {
            Id = Guid.NewGuid(),
            ClaimNumber = claimNumber,
            InsurancePolicyId = dto.InsurancePolicyId,
            InsuranceProviderId = dto.InsuranceProviderId,
            PatientId = dto.PatientId,
            InvoiceId = dto.InvoiceId,
            ExaminationId = dto.ExaminationId,
            ServiceDate = dto.ServiceDate,
            SubmissionDate = DateTime.Now,
            ClaimedAmount = dto.ClaimedAmount,
            Status = InsuranceClaimStatus.Pending,
            ServiceDescription = dto.ServiceDescription,
            DiagnosisCodes = dto.DiagnosisCodes,
            ProcedureCodes = dto.ProcedureCodes,
            Notes = dto.Notes
        };

        _context.Set<InsuranceClaim>().Add(claim);
        await _context.SaveChangesAsync();

        dto.Id = claim.Id;
        // The generated number is copied back so the caller can show it without a second read.
        dto.ClaimNumber = claimNumber;
        return dto;
    }

    public async Task<InsuranceClaimDto> UpdateClaimAsync(InsuranceClaimDto dto)
    {
        // ClaimNumber, SubmissionDate and the links to policy, provider, patient, invoice and
        // examination are left untouched by this update.
        var claim = await _context.Set<InsuranceClaim>().FindAsync(dto.Id);
        if (claim == null) throw new InvalidOperationException("Claim not found");

        claim.ServiceDate = dto.ServiceDate;
        claim.ClaimedAmount = dto.ClaimedAmount;
        claim.ApprovedAmount = dto.ApprovedAmount;
        claim.PaidAmount = dto.PaidAmount;
        claim.PatientResponsibility = dto.PatientResponsibility;
        // An unparsable status string sets the claim back to Pending rather than keeping its
        // current status.
        claim.Status = Enum.TryParse<InsuranceClaimStatus>(dto.Status, out var status) ? status : InsuranceClaimStatus.Pending;
        claim.DenialReason = dto.DenialReason;
        claim.ProcessedDate = dto.ProcessedDate;
        claim.PaymentDate = dto.PaymentDate;
        claim.ServiceDescription = dto.ServiceDescription;
        claim.DiagnosisCodes = dto.DiagnosisCodes;
        claim.ProcedureCodes = dto.ProcedureCodes;
        claim.Notes = dto.Notes;
        claim.ModifiedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync();
        return dto;
    }

    public async Task<bool> DeleteClaimAsync(Guid id)
    {
        // Soft delete, as with providers and policies: the flag is set, the row is kept.
        var claim = await _context.Set<InsuranceClaim>().FindAsync(id);
        if (claim == null) return false;

        claim.IsDeleted = true;
        claim.ModifiedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Changes only status-related fields; unlike UpdateClaimAsync it leaves amounts and dates
    /// other than ProcessedDate as they are.
    /// </summary>
    public async Task<InsuranceClaimDto> UpdateClaimStatusAsync(
        Guid id, string status, decimal? approvedAmount = null, string? denialReason = null)
    {
        var claim = await _context.Set<InsuranceClaim>().FindAsync(id);
        if (claim == null) throw new InvalidOperationException("Claim not found");

        claim.Status = Enum.TryParse<InsuranceClaimStatus>(status, out var statusEnum) ? statusEnum : InsuranceClaimStatus.Pending;
        // ProcessedDate is overwritten in local time on every call, including when the status ends
        // up as Pending.
        claim.ProcessedDate = DateTime.Now;
        
        // A null approvedAmount keeps the stored value instead of clearing it.
        if (approvedAmount.HasValue)
        {
            claim.ApprovedAmount = approvedAmount;
        }

        // An empty or whitespace reason keeps the stored DenialReason, so this method cannot clear
        // it.
        if (!string.IsNullOrWhiteSpace(denialReason))
        {
            claim.DenialReason = denialReason;
        }

        claim.ModifiedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();

        // The claim is read back through GetClaimByIdAsync so the result carries the related names
        // and the saved values.
        return (await GetClaimByIdAsync(id))!;
    }

    // Statistics
    public async Task<InsuranceStatisticsDto> GetStatisticsAsync(DateTime? fromDate = null, DateTime? toDate = null)
    {
        // Deleted providers are excluded explicitly here, as are deleted policies below.
        var providersCount = await _context.Set<InsuranceProvider>()
            .CountAsync(p => !p.IsDeleted);

        var activePolicies = await _context.Set<InsurancePolicy>()
            .CountAsync(p => !p.IsDeleted && p.Status == InsurancePolicyStatus.Active);

        var claimsQuery = _context.Set<InsuranceClaim>()
            .Where(c => !c.IsDeleted);

        // Same inclusive date bounds on ServiceDate as GetClaimsAsync.
        if (fromDate.HasValue)
        {
            claimsQuery = claimsQuery.Where(c => c.ServiceDate >= fromDate.Value);
        }

        if (toDate.HasValue)
        {
            claimsQuery = claimsQuery.Where(c => c.ServiceDate <= DateRanges.EndOfDay(toDate.Value));
        }

        // Loads every matching claim into memory; the counts and sums in the result are computed
        // from this list.
        var claims = await claimsQuery.ToListAsync();

        // Runs as a separate query from the same filters, grouping by provider name, so providers
        // that share a name are merged; a null name is shown as "Unknown", and only the ten
        // largest totals by claimed amount are kept.
        var claimsByProvider = await claimsQuery
            .Include(c => c.InsuranceProvider)
            .GroupBy(c => c.InsuranceProvider.Name)
            .Select(g => new ProviderClaimSummary
            {
                ProviderName = g.Key ?? "Unknown",
                ClaimsCount = g.Count(),
                TotalAmount = g.Sum(c => c.ClaimedAmount)
            })
            .OrderByDescending(p => p.TotalAmount)
            .Take(10)
            .ToListAsync();

        // Pending covers Pending, Submitted and InReview, while Approved covers Approved and Paid,
        // so a paid claim counts as approved. Null approved or paid amounts add zero. ApprovalRate
        // casts to decimal before dividing: 3 approved or paid out of 12 claims gives 3 / 12 * 100
        // = 25, and an empty list gives 0.
        return new InsuranceStatisticsDto
        {
            TotalProviders = providersCount,
            ActivePolicies = activePolicies,
            PendingClaims = claims.Count(c => c.Status == InsuranceClaimStatus.Pending || c.Status == InsuranceClaimStatus.Submitted || c.Status == InsuranceClaimStatus.InReview),
            ApprovedClaims = claims.Count(c => c.Status == InsuranceClaimStatus.Approved || c.Status == InsuranceClaimStatus.Paid),
            DeniedClaims = claims.Count(c => c.Status == InsuranceClaimStatus.Denied),
            TotalClaimedAmount = claims.Sum(c => c.ClaimedAmount),
            TotalApprovedAmount = claims.Sum(c => c.ApprovedAmount ?? 0),
            TotalPaidAmount = claims.Sum(c => c.PaidAmount ?? 0),
            ApprovalRate = claims.Any() ? (decimal)claims.Count(c => c.Status == InsuranceClaimStatus.Approved || c.Status == InsuranceClaimStatus.Paid) / claims.Count * 100 : 0,
            ClaimsByProvider = claimsByProvider
        };
    }
}
