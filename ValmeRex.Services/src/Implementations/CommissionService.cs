/*
 * Builds a per-doctor commission report for a date range and maintains the percentages it uses:
 * each employee's default rate and per-service rules keyed by employee and medical service. The
 * report takes payment shares from PaymentAllocation and groups the shares whose invoice item
 * names a provider by that doctor. Each line is priced at the doctor's live rule for the item's
 * service, or else at the default, and lab costs received in the period are then subtracted.
 * Deleting a rule only flags it, and every read here filters flagged rules out.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Computes doctor commission from payments against attributed work.
///
/// Payments are split across the invoice's items
/// (<see cref="PaymentAllocation.Split"/>). Each invoice line is credited to
/// the doctor set on the item and is paid at the percentage behind it: the
/// rule for that exact service when a clinic has one, the doctor's default
/// otherwise.
///
/// Items without a doctor are left unassigned rather than guessed. Lab fees
/// received in the period are deducted at the doctor's default rate.
/// </summary>
public class CommissionService : ICommissionService
{
    /// <summary>
    /// Read methods query this context with AsNoTracking, while SetDefaultPercentAsync,
    /// SaveRuleAsync and DeleteRuleAsync rely on its change tracking to persist edits.
    /// </summary>
    private readonly ClinicDbContext _context;

    public CommissionService(ClinicDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<CommissionReportDto>> GetReportAsync(DateTime from, DateTime to,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Only calendar dates are compared, so a period where to falls earlier on the same day
            // as from still passes.
            if (to.Date < from.Date)
                return OperationResult<CommissionReportDto>.Failure("The period ends before it starts.");

            var start = from.Date;
            // The end bound is exclusive and one day past to, so the whole last day counts: when
            // from and to fall on the same day, the window runs from that midnight to the next.
            var end = to.Date.AddDays(1);

            var payments = await PaymentAllocation.PaymentsAsync(_context, start, end, cancellationToken);
            // Each share carries its payment, its invoice, the item it was applied to (possibly
            // null) and the Amount credited, and every money total below is summed from these
            // amounts.
            var shares = PaymentAllocation.Split(payments);

            // Lab fees are money already handed to the lab — commission on
            // top of them is commission on the clinic's cost, not on work.
            var labFees = await _context.LabCases
                .AsNoTracking()
                .Where(c => !c.IsDeleted
                            && c.Status != LabCaseStatus.Cancelled
                            && c.DoctorEmployeeId != null
                            && c.LabCost > 0
                            && c.ReceivedDate >= start
                            && c.ReceivedDate < end)
                .GroupBy(c => c.DoctorEmployeeId!.Value)
                .Select(g => new { DoctorId = g.Key, Total = g.Sum(c => c.LabCost) })
                .ToDictionaryAsync(g => g.DoctorId, g => g.Total, cancellationToken);

            // Doctors come from both sources, so someone with lab fees but no credited payment
            // still gets a row with no lines and a commission of zero or less.
            var doctorIds = shares.Select(s => s.Item?.ProviderEmployeeId).OfType<Guid>()
                .Concat(labFees.Keys)
                .Distinct()
                .ToList();

            // Employees are matched by Id without an IsDeleted filter, so a deleted doctor still
            // resolves; an Id with no employee row is simply absent from the dictionary.
            var doctors = await _context.Employees
                .AsNoTracking()
                .Where(e => doctorIds.Contains(e.Id))
                .ToDictionaryAsync(e => e.Id, cancellationToken);

            // Only live rules for doctors in this report are loaded, once, then searched in memory
            // for each line.
            var rules = await _context.CommissionRules
                .AsNoTracking()
                .Where(r => !r.IsDeleted && doctorIds.Contains(r.EmployeeId))
                .ToListAsync(cancellationToken);

            // Money credited to a share without an item, or to an item with no provider, is
            // totalled as unassigned and enters no doctor's commission.
            var report = new CommissionReportDto
            {
                From = from.Date,
                To = to.Date,
                UnassignedCollected = shares.Where(s => s.Item == null || s.Item.ProviderEmployeeId == null)
                    .Sum(s => s.Amount)
            };

            // A lookup returns an empty sequence for a missing key, so doctors who have only lab
            // fees need no special case.
            var assigned = shares.Where(s => s.Item?.ProviderEmployeeId != null).ToLookup(s => s.Item!.ProviderEmployeeId!.Value);

            foreach (var doctorId in doctorIds)
            {
                // When the employee row is missing, doctor stays null, the row shows an empty
                // name, and every default percent falls back to 0.
                doctors.TryGetValue(doctorId, out var doctor);

                var lines = assigned[doctorId].Select(s =>
                {
                    // If two live rules exist for the same doctor and service, the first one found
                    // is used; SaveRuleAsync retires the other when it saves that pair.
                    var rule = rules.FirstOrDefault(r =>
                        r.EmployeeId == doctorId && r.MedicalServiceId == s.Item!.MedicalServiceId);
                    // A matching rule's percent is used even when it is 0; only a missing value
                    // falls through to the doctor's default and then to 0.
                    var percent = rule?.Percent ?? doctor?.CommissionPercent ?? 0;

                    // Each line is rounded to cents on its own, with midpoints away from zero:
                    // 0.05 collected at 10% gives 0.005, which becomes 0.01 rather than 0.00.
                    return new CommissionLineDto
                    {
                        PaymentDate = s.Payment.PaymentDate,
                        InvoiceNumber = s.Invoice.InvoiceNumber,
                        PatientName = s.Invoice.Patient?.Name,
                        Description = s.Item!.Description,
                        ToothNumber = s.Item.ToothNumber,
                        Collected = s.Amount,
                        Percent = percent,
                        Commission = Math.Round(s.Amount * percent / 100m, 2, MidpointRounding.AwayFromZero)
                    };
                }).ToList();

                // lab stays 0 when the doctor has no lab fees. The deduction uses only the default
                // rate, never a service rule, and is rounded apart from the line sum: lines of
                // 5.00 and 1.25 plus 200 of lab fees at a 30% default give 6.25 − 60.00 = −53.75.
                labFees.TryGetValue(doctorId, out var lab);
                // CommissionPercent is a percentage between 0 and 100.

                var commission = lines.Sum(l => l.Commission)
                                 - Math.Round(lab * (doctor?.CommissionPercent ?? 0) / 100m, 2, MidpointRounding.AwayFromZero);

                // Collected counts only credited lines, and LabFees is the raw lab cost, not the
                // amount deducted.
                report.Doctors.Add(new CommissionDoctorDto
                {
                    EmployeeId = doctorId,
                    Name = doctor?.Name ?? string.Empty,
                    DefaultPercent = doctor?.CommissionPercent,
                    Collected = lines.Sum(l => l.Collected),
                    LabFees = lab,
                    Commission = commission,
                    Lines = lines
                });
            }

            // Rows are otherwise in doctorIds order; this puts the highest collected amount first.
            report.Doctors = report.Doctors.OrderByDescending(d => d.Collected).ToList();
            return OperationResult<CommissionReportDto>.Success(report);
        }
        catch (Exception ex)
        {
            // Any exception, cancellation included, becomes a failed result that carries only its
            // message.
            return OperationResult<CommissionReportDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<List<CommissionClinicianDto>>> GetCliniciansAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // An active, undeleted employee is listed if flagged as a clinician or if they already
            // have a default percent, so a non-clinician with a rate still appears; the projection
            // runs in the database.
            var clinicians = await _context.Employees
                .AsNoTracking()
                .Where(e => !e.IsDeleted && e.IsActive && (e.IsClinician || e.CommissionPercent != null))
                .OrderBy(e => e.Name)
                .Select(e => new CommissionClinicianDto
                {
                    EmployeeId = e.Id,
                    Name = e.Name,
                    CommissionPercent = e.CommissionPercent
                })
                .ToListAsync(cancellationToken);

            return OperationResult<List<CommissionClinicianDto>>.Success(clinicians);
        }
        catch (Exception ex)
        {
            return OperationResult<List<CommissionClinicianDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> SetDefaultPercentAsync(Guid employeeId, decimal? percent,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // A null percent passes this check and clears the default, after which the report pays
            // 0 on this doctor's work unless a service rule applies.
            if (percent is < 0 or > 100)
                return OperationResult.Failure("A commission is a percentage between 0 and 100.");

            // The query is tracked, so assigning the properties below is enough for
            // SaveChangesAsync to write them; a deleted employee counts as not found.
            var employee = await _context.Employees.FirstOrDefaultAsync(e => e.Id == employeeId && !e.IsDeleted, cancellationToken);
            if (employee == null)
                return OperationResult.Failure("Employee not found.");

            employee.CommissionPercent = percent;
            employee.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken);

            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<List<CommissionRuleDto>>> GetRulesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var rules = await _context.CommissionRules
                .AsNoTracking()
                .Where(r => !r.IsDeleted)
                .ToListAsync(cancellationToken);

            // Names are fetched in two batch queries rather than one per rule; neither filters
            // IsDeleted, so a rule keeps showing a deleted employee's or service's name.
            var employeeIds = rules.Select(r => r.EmployeeId).Distinct().ToList();
            var serviceIds = rules.Select(r => r.MedicalServiceId).Distinct().ToList();

            var employees = await _context.Employees.AsNoTracking()
                .Where(e => employeeIds.Contains(e.Id)).ToDictionaryAsync(e => e.Id, e => e.Name, cancellationToken);
            var services = await _context.MedicalServices.AsNoTracking()
                .Where(s => serviceIds.Contains(s.Id)).ToDictionaryAsync(s => s.Id, s => s.Name, cancellationToken);

            // GetValueOrDefault yields a null name when the referenced row is missing, and such
            // rules sort first because null orders before any string.
            var result = rules
                .Select(r => new CommissionRuleDto
                {
                    Id = r.Id,
                    EmployeeId = r.EmployeeId,
                    EmployeeName = employees.GetValueOrDefault(r.EmployeeId),
                    MedicalServiceId = r.MedicalServiceId,
                    ServiceName = services.GetValueOrDefault(r.MedicalServiceId),
                    Percent = r.Percent
                })
                .OrderBy(r => r.EmployeeName).ThenBy(r => r.ServiceName)
                .ToList();

            return OperationResult<List<CommissionRuleDto>>.Success(result);
        }
        catch (Exception ex)
        {
            return OperationResult<List<CommissionRuleDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<CommissionRuleDto>> SaveRuleAsync(CommissionRuleDto dto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            if (dto.Percent is < 0 or > 100)
                return OperationResult<CommissionRuleDto>.Failure("A commission is a percentage between 0 and 100.");

            // Both the employee and the service must exist and be undeleted before a rule may
            // point at them.
            if (!await _context.Employees.AnyAsync(e => e.Id == dto.EmployeeId && !e.IsDeleted, cancellationToken))
                return OperationResult<CommissionRuleDto>.Failure("Employee not found.");

            if (!await _context.MedicalServices.AnyAsync(s => s.Id == dto.MedicalServiceId && !s.IsDeleted, cancellationToken))
                return OperationResult<CommissionRuleDto>.Failure("Service not found.");

            // rule is the live row named by dto.Id; pairRule is any other live row for the same
            // employee and service, kept distinct from rule by excluding dto.Id.
            var rule = await _context.CommissionRules.FirstOrDefaultAsync(r => !r.IsDeleted && r.Id == dto.Id, cancellationToken);
            var pairRule = await _context.CommissionRules.FirstOrDefaultAsync(r => !r.IsDeleted && r.Id != dto.Id
                    && r.EmployeeId == dto.EmployeeId && r.MedicalServiceId == dto.MedicalServiceId, cancellationToken);
            if (rule == null)
            {
                // With no live row for dto.Id, as for a new rule or one deleted meanwhile, an
                // existing rule for the pair is updated, so saving the same pair twice does not
                // add a second row.
                rule = pairRule;
            }
            else if (pairRule != null)
            {
                // The edited rule takes over the pair, so the other live rule for it is retired.
                pairRule.IsDeleted = true;
                pairRule.ModifiedAt = DateTime.UtcNow;
            }

            if (rule == null)
            {
                // A new row is added only when neither lookup found one.
                rule = new CommissionRule();
                _context.CommissionRules.Add(rule);
            }

            rule.EmployeeId = dto.EmployeeId;
            rule.MedicalServiceId = dto.MedicalServiceId;
            rule.Percent = dto.Percent;
            rule.ModifiedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync(cancellationToken);
            // The caller gets back the Id of the row actually written, which differs from the
            // request when a pair rule was reused.
            dto.Id = rule.Id;
            return OperationResult<CommissionRuleDto>.Success(dto);
        }
        catch (Exception ex)
        {
            return OperationResult<CommissionRuleDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteRuleAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // A rule already flagged as deleted counts as not found, so a second delete of the
            // same rule fails.
            var rule = await _context.CommissionRules.FirstOrDefaultAsync(r => r.Id == id && !r.IsDeleted, cancellationToken);
            if (rule == null)
                return OperationResult.Failure("Commission rule not found.");

            // Soft delete
            rule.IsDeleted = true;
            // The row stays in the table; the report, the rule list and SaveRuleAsync all skip
            // flagged rules.
            rule.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }
}
