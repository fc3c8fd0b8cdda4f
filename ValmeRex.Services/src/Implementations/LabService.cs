/*
 * Manages laboratory orders, their per-test results, reporting statistics and the catalogue of
 * test templates, all through one ClinicDbContext. Creating an order copies the chosen templates
 * into pending results. Entering a value for a result flags it against its stored reference range
 * and moves the order to Processing. Verifying a result triggers a completion check, which marks
 * the order Completed once every non-deleted result is verified or cancelled, and the verify
 * methods then pass that outcome to VisitOrderResults. Soft-deleted results are filtered out of
 * the reads, and templates are deactivated instead of removed.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class LabService : ILabService
{
    private readonly ClinicDbContext _context;
    /// <summary>
    /// May be null, since the constructor makes the dispatcher optional, so each use checks it
    /// first.
    /// </summary>
    private readonly VisitOrderDispatcher _dispatcher;

    public LabService(ClinicDbContext context, VisitOrderDispatcher? dispatcher = null)
    {
        _context = context;
        _dispatcher = dispatcher!;
    }

    #region Lab Orders

    public async Task<LabOrderDto> CreateOrderAsync(CreateLabOrderDto dto)
    {
        // The order number is built before the order exists, so it counts only orders already
        // saved today.
        var orderNumber = await GenerateOrderNumberAsync();

        // Ids that match no template are dropped, and a repeated id still yields one template,
        // because the filter runs over templates and not over the id list.
        var tests = await _context.Set<LabTestTemplate>()
            .Where(t => dto.TestIds.Contains(t.Id))
            .ToListAsync();

        var order = new LabOrder
        {
            Id = Guid.NewGuid(),
            OrderNumber = orderNumber,
            PatientId = dto.PatientId,
            ExaminationId = dto.ExaminationId,
            OrderedById = dto.OrderedById,
            OrderDate = DateTime.Now,
            Priority = Enum.TryParse<LabOrderPriority>(dto.Priority, out var priority) 
                ? priority : LabOrderPriority.Routine,
            Status = LabOrderStatus.Pending,
            ClinicalNotes = dto.ClinicalNotes,
            TotalCost = tests.Sum(t => t.Cost)
        };

        // Create lab results for each test
        foreach (var test in tests)
        {
            // Name, category, unit and reference range are copied from the template, so later
            // edits to the template leave results already ordered unchanged.
            order.LabResults.Add(new LabResult
            {
                Id = Guid.NewGuid(),
                LabOrderId = order.Id,
                TestName = test.Name,
                Category = test.Category,
                Unit = test.Unit,
                ReferenceRange = test.ReferenceRange,
                Status = LabResultStatus.Pending
            });
        }

        _context.Set<LabOrder>().Add(order);
        await _context.SaveChangesAsync();

        // The order is read back so the returned DTO carries patient and orderer names and the
        // filtered results; the null-forgiving operator relies on the save just made.
        return (await GetOrderAsync(order.Id))!;
    }

    public async Task<LabOrderDto?> GetOrderAsync(Guid id)
    {
        var order = await _context.Set<LabOrder>()
            .Include(o => o.Patient)
            .Include(o => o.OrderedBy)
            .Include(o => o.LabResults.Where(r => !r.IsDeleted))
                .ThenInclude(r => r.ProcessedBy)
            .Include(o => o.LabResults.Where(r => !r.IsDeleted))
                .ThenInclude(r => r.VerifiedBy)
            .FirstOrDefaultAsync(o => o.Id == id);

        return order == null ? null : MapToDto(order);
    }

    public async Task<List<LabOrderDto>> GetOrdersAsync(LabOrderFilterDto filter)
    {
        // Any pending dispatch work runs before the list is queried.
        if (_dispatcher != null) await _dispatcher.DispatchAsync();
        // ProcessedBy and VerifiedBy are not loaded here, so results in this list map with null
        // processor and verifier names.
        var query = _context.Set<LabOrder>()
            .Include(o => o.Patient)
            .Include(o => o.OrderedBy)
            .Include(o => o.LabResults.Where(r => !r.IsDeleted))
            .AsQueryable();

        if (filter.PatientId.HasValue)
        {
            query = query.Where(o => o.PatientId == filter.PatientId);
        }

        // A status string that does not parse is ignored, not treated as a match for nothing.
        if (!string.IsNullOrEmpty(filter.Status) && 
            Enum.TryParse<LabOrderStatus>(filter.Status, out var status))
        {
            query = query.Where(o => o.Status == status);
        }

        if (!string.IsNullOrEmpty(filter.Priority) && 
            Enum.TryParse<LabOrderPriority>(filter.Priority, out var priority))
        {
            query = query.Where(o => o.Priority == priority);
        }

        if (filter.FromDate.HasValue)
        {
            // Both date bounds are inclusive; a ToDate at midnight excludes later orders on that
            // same day.
            query = query.Where(o => o.OrderDate >= filter.FromDate.Value);
        }

        if (filter.ToDate.HasValue)
        {
            query = query.Where(o => o.OrderDate <= filter.ToDate.Value);
        }

        // Only true applies a filter; false and null both return orders whatever their results.
        if (filter.HasAbnormalResults == true)
        {
            // This test runs in the database over the order's result rows, independently of the
            // include filter, which only shapes what is loaded.
            query = query.Where(o => o.LabResults.Any(r => r.IsAbnormal));
        }

        if (!string.IsNullOrEmpty(filter.SearchTerm))
        {
            // Both sides are lowercased so the match ignores case, and an order without a loaded
            // patient can still match on its order number.
            var term = filter.SearchTerm.ToLower();
            query = query.Where(o => 
                o.OrderNumber.ToLower().Contains(term) ||
                (o.Patient != null && o.Patient.Name.ToLower().Contains(term)));
        }

        return await query
            .OrderByDescending(o => o.OrderDate)
            .Skip((filter.Page - 1) * filter.PageSize)
            .Take(filter.PageSize)
            .Select(o => MapToDto(o))
            .ToListAsync();
    }

    public async Task UpdateOrderAsync(UpdateLabOrderDto dto)
    {
        var order = await _context.Set<LabOrder>().FindAsync(dto.Id);
        // An unknown id is ignored silently.
        if (order == null) return;

        // Priority and status change only when their strings parse, but the three fields below are
        // always overwritten, nulls included.
        if (Enum.TryParse<LabOrderPriority>(dto.Priority, out var priority))
        {
            order.Priority = priority;
        }

        if (Enum.TryParse<LabOrderStatus>(dto.Status, out var status))
        {
            order.Status = status;
        }

        order.ClinicalNotes = dto.ClinicalNotes;
        order.CollectionDate = dto.CollectionDate;
        order.ExternalLabReference = dto.ExternalLabReference;
        order.ModifiedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync();
    }

    public async Task<bool> CancelOrderAsync(Guid id)
    {
        var order = await _context.Set<LabOrder>().FindAsync(id);
        // A completed order cannot be cancelled; an already cancelled one is set again and still
        // reports true.
        if (order == null || order.Status is LabOrderStatus.Completed)
            return false;

        order.Status = LabOrderStatus.Cancelled;
        order.ModifiedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync();
        return true;
    }

    public async Task<string> GenerateOrderNumberAsync()
    {
        var today = DateTime.Today;
        // The count is of orders whose order date falls on today's calendar date.
        var count = await _context.Set<LabOrder>()
            .Where(o => o.OrderDate.Date == today)
            .CountAsync();

        // With three orders already dated today, count is 3 and the number ends in -0004; D4 pads
        // to four digits and longer counts simply print more digits.
        return $"LAB-{today:yyyyMMdd}-{count + 1:D4}";
    }

    #endregion

    #region Lab Results

    public async Task UpdateResultAsync(UpdateLabResultDto dto)
    {
        var result = await _context.Set<LabResult>().FindAsync(dto.Id);
        if (result == null) return;

        // A blank or whitespace value is stored as null, otherwise it is trimmed, so the reference
        // check and the Processing step below see the cleaned value.
        result.ResultValue = string.IsNullOrWhiteSpace(dto.ResultValue)
            ? null
            : dto.ResultValue.Trim();
        result.Interpretation = dto.Interpretation;

        // Derive the abnormal flag from the value and the stored reference
        // range when it can be checked; otherwise take the caller's flag.
        var computed = ReferenceRangeCheck.Flag(result.ResultValue, result.ReferenceRange);
        // Flag returns null when it cannot check the value, an empty string for a value in range,
        // and otherwise the flag text to store.
        if (computed is not null)
        {
            result.IsAbnormal = computed.Length > 0;
            result.AbnormalFlag = computed.Length > 0 ? computed : null;
        }
        else
        {
            result.IsAbnormal = dto.IsAbnormal;
            result.AbnormalFlag = dto.IsAbnormal ? dto.AbnormalFlag : null;
        }

        if (Enum.TryParse<LabResultStatus>(dto.Status, out var status))
        {
            result.Status = status;
        }

        result.ModifiedAt = DateTime.UtcNow;

        // Once a result is entered, a pending or collected order is in progress.
        var labOrder = await _context.Set<LabOrder>().FindAsync(result.LabOrderId);
        // Only a result that now has a value moves the order, and only out of Pending or
        // SampleCollected; later states are left alone.
        if (labOrder != null
            && result.ResultValue != null
            && labOrder.Status is LabOrderStatus.Pending or LabOrderStatus.SampleCollected)
        {
            labOrder.Status = LabOrderStatus.Processing;
            labOrder.ModifiedAt = DateTime.UtcNow;
        }

        // The result is saved before the completion check, which reloads the order with its
        // non-deleted results and saves any status change itself.
        await _context.SaveChangesAsync();
        await UpdateOrderStatusIfComplete(result.LabOrderId);
    }

    public async Task VerifyResultAsync(VerifyLabResultDto dto)
    {
        var result = await _context.Set<LabResult>().FindAsync(dto.Id);
        if (result == null) return;

        result.VerifiedById = dto.VerifiedById;
        result.VerifiedAt = DateTime.UtcNow;
        // A null interpretation keeps the existing one.
        result.Interpretation = dto.Interpretation ?? result.Interpretation;
        result.Status = LabResultStatus.Verified;
        result.ModifiedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync();
        // Reports whether this call completed the order, which is passed on so verification
        // handling can react to the order finishing.
        var completed = await UpdateOrderStatusIfComplete(result.LabOrderId);
        await VisitOrderResults.LabResultVerifiedAsync(_context, result, completed, default);
    }

    // Verify as the signed-in user, resolving their Employee record (a user
    // without one verifies with no employee attached).
    public async Task<OperationResult> VerifyResultAsUserAsync(Guid resultId, Guid userId, CancellationToken cancellationToken = default)
    {
        var result = await _context.Set<LabResult>().FirstOrDefaultAsync(r => r.Id == resultId, cancellationToken);
        if (result is null)
            return OperationResult.Failure("The lab result was not found.");

        // An empty result must not be marked verified.
        if (string.IsNullOrWhiteSpace(result.ResultValue))
            return OperationResult.Failure("Enter the result before verifying it.");

        // Takes the id of the first employee linked to the user, or null when there is none.
        result.VerifiedById = await _context.Set<Employee>()
            .Where(e => e.UserId == userId).Select(e => (Guid?)e.Id).FirstOrDefaultAsync(cancellationToken);
        result.VerifiedAt = DateTime.UtcNow;
        result.Status = LabResultStatus.Verified;
        result.ModifiedAt = DateTime.UtcNow;
        // The cancellation token flows to the save and the follow-up, but the completion check
        // itself runs without it.
        await _context.SaveChangesAsync(cancellationToken);

        var completed = await UpdateOrderStatusIfComplete(result.LabOrderId);
        await VisitOrderResults.LabResultVerifiedAsync(_context, result, completed, cancellationToken);
        return OperationResult.Success();
    }

    public async Task<List<LabResultDto>> GetPatientResultsAsync(Guid patientId, int count = 50)
    {
        // Newest orders come first and count caps the number of results; results within one order
        // come in no stated order.
        return await _context.Set<LabResult>()
            .Include(r => r.LabOrder)
            .Include(r => r.ProcessedBy)
            .Include(r => r.VerifiedBy)
            .Where(r => !r.IsDeleted && r.LabOrder.PatientId == patientId)
            .OrderByDescending(r => r.LabOrder.OrderDate)
            .Take(count)
            .Select(r => MapResultToDto(r))
            .ToListAsync();
    }

    /// <summary>
    /// Returns true only when this call changes the order to Completed, so callers learn the order
    /// finished now and not earlier.
    /// </summary>
    private async Task<bool> UpdateOrderStatusIfComplete(Guid labOrderId)
    {
        var order = await _context.Set<LabOrder>()
            .Include(o => o.LabResults.Where(r => !r.IsDeleted))
            .FirstOrDefaultAsync(o => o.Id == labOrderId);

        if (order == null) return false;

        // An order that is not cancelled completes once every result is verified or cancelled.
        if (order.LabResults.All(r => r.Status is LabResultStatus.Verified or LabResultStatus.Cancelled)
            && order.Status is not (LabOrderStatus.Completed or LabOrderStatus.Cancelled))
        {
            order.Status = LabOrderStatus.Completed;
            order.ResultDate = DateTime.Now;
            order.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync();
            return true;
        }
        return false;
    }

    #endregion

    #region Statistics

    public async Task<LabStatisticsDto> GetStatisticsAsync(DateTime? fromDate = null, DateTime? toDate = null)
    {
        // By default the window runs from one month before today up to the start of tomorrow,
        // exclusive, so orders placed today are included.
        var from = fromDate ?? DateTime.Today.AddMonths(-1);
        var to = toDate ?? DateTime.Today.AddDays(1);
        var today = DateTime.Today;

        var orders = await _context.Set<LabOrder>()
            .Include(o => o.LabResults.Where(r => !r.IsDeleted))
            .Where(o => o.OrderDate >= from && o.OrderDate < to)
            .ToListAsync();

        var allResults = orders.SelectMany(o => o.LabResults).ToList();

        return new LabStatisticsDto
        {
            TotalOrders = orders.Count,
            PendingOrders = orders.Count(o => o.Status == LabOrderStatus.Pending ||
                                              o.Status == LabOrderStatus.SampleCollected ||
                                              o.Status == LabOrderStatus.Processing),
            CompletedToday = orders.Count(o => o.ResultDate?.Date == today),
            PendingResults = allResults.Count(r => r.Status != LabResultStatus.Verified && 
                                                   r.Status != LabResultStatus.Cancelled),
            AbnormalResults = allResults.Count(r => r.IsAbnormal),
            TotalRevenue = orders.Sum(o => o.TotalCost),
            AverageOrderCost = orders.Any() ? orders.Average(o => o.TotalCost) : 0,
            OrdersByPriority = orders.GroupBy(o => o.Priority.ToString())
                .ToDictionary(g => g.Key, g => g.Count()),
            OrdersByStatus = orders.GroupBy(o => o.Status.ToString())
                .ToDictionary(g => g.Key, g => g.Count()),
            TopTests = allResults.GroupBy(r => r.TestName)
                .OrderByDescending(g => g.Count())
                .Take(10)
                .ToDictionary(g => g.Key, g => g.Count())
        };
    }

    #endregion

    #region Test Templates

    public async Task<List<LabTestTemplateDto>> GetTestTemplatesAsync(string? category = null, bool activeOnly = true)
    {
        var query = _context.Set<LabTestTemplate>().AsQueryable();

        // Deactivated templates are hidden by default; pass false to list them too.
        if (activeOnly)
        {
            query = query.Where(t => t.IsActive);
        }

        if (!string.IsNullOrEmpty(category))
        {
            // Category must match exactly.
            query = query.Where(t => t.Category == category);
        }

        return await query
            .OrderBy(t => t.DisplayOrder)
            .ThenBy(t => t.Name)
            .Select(t => new LabTestTemplateDto
            {
                Id = t.Id,
                Code = t.Code,
                Name = t.Name,
                Category = t.Category,
                SampleType = t.SampleType,
                Unit = t.Unit,
                ReferenceRange = t.ReferenceRange,
                MaleReferenceRange = t.MaleReferenceRange,
                FemaleReferenceRange = t.FemaleReferenceRange,
                Cost = t.Cost,
                TurnaroundTimeHours = t.TurnaroundTimeHours,
                PreparationInstructions = t.PreparationInstructions,
                IsActive = t.IsActive,
                DisplayOrder = t.DisplayOrder
            })
            .ToListAsync();
    }

    public async Task<LabTestTemplateDto> CreateTestTemplateAsync(CreateLabTestTemplateDto dto)
    {
        var template = new LabTestTemplate
        {
            Id = Guid.NewGuid(),
            Code = dto.Code,
            Name = dto.Name,
            Category = dto.Category,
            SampleType = dto.SampleType,
            Unit = dto.Unit,
            ReferenceRange = dto.ReferenceRange,
            MaleReferenceRange = dto.MaleReferenceRange,
            FemaleReferenceRange = dto.FemaleReferenceRange,
            Cost = dto.Cost,
            TurnaroundTimeHours = dto.TurnaroundTimeHours,
            PreparationInstructions = dto.PreparationInstructions,
            IsActive = true
        };

        _context.Set<LabTestTemplate>().Add(template);
        await _context.SaveChangesAsync();

        // Only part of the template is copied back into the DTO; the gender-specific ranges,
        // instructions and display order are left at their defaults.
        return new LabTestTemplateDto
        {
            Id = template.Id,
            Code = template.Code,
            Name = template.Name,
            Category = template.Category,
            SampleType = template.SampleType,
            Unit = template.Unit,
            ReferenceRange = template.ReferenceRange,
            Cost = template.Cost,
            TurnaroundTimeHours = template.TurnaroundTimeHours,
            IsActive = template.IsActive
        };
    }

    public async Task UpdateTestTemplateAsync(LabTestTemplateDto dto)
    {
        // Every field is overwritten from the DTO, nulls included, and results already created
        // from this template keep their copied values.
        var template = await _context.Set<LabTestTemplate>().FindAsync(dto.Id);
        if (template == null) return;

        template.Code = dto.Code;
        template.Name = dto.Name;
        template.Category = dto.Category;
        template.SampleType = dto.SampleType;
        template.Unit = dto.Unit;
        template.ReferenceRange = dto.ReferenceRange;
        template.MaleReferenceRange = dto.MaleReferenceRange;
        template.FemaleReferenceRange = dto.FemaleReferenceRange;
        template.Cost = dto.Cost;
        template.TurnaroundTimeHours = dto.TurnaroundTimeHours;
        template.PreparationInstructions = dto.PreparationInstructions;
        template.IsActive = dto.IsActive;
        template.DisplayOrder = dto.DisplayOrder;
        template.ModifiedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync();
    }

    public async Task DeleteTestTemplateAsync(Guid id)
    {
        var template = await _context.Set<LabTestTemplate>().FindAsync(id);
        if (template != null)
        {
            // Deleting only deactivates the template, so it stays in the table and can be listed
            // with activeOnly set to false.
            template.IsActive = false;
            template.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync();
        }
    }

    public async Task<List<string>> GetTestCategoriesAsync()
    {
        // Distinct non-empty categories of active templates, sorted, so a category used only by
        // deactivated templates disappears.
        return await _context.Set<LabTestTemplate>()
            .Where(t => t.IsActive && !string.IsNullOrEmpty(t.Category))
            .Select(t => t.Category!)
            .Distinct()
            .OrderBy(c => c)
            .ToListAsync();
    }

    #endregion

    #region Mapping

    /// <summary>
    /// Patient and orderer names come out null when those navigations were not loaded.
    /// </summary>
    private static LabOrderDto MapToDto(LabOrder order) => new()
    {
        Id = order.Id,
        OrderNumber = order.OrderNumber,
        PatientId = order.PatientId,
        PatientName = order.Patient?.Name,
        PatientCode = order.Patient?.Code,
        ExaminationId = order.ExaminationId,
        OrderedById = order.OrderedById,
        OrderedByName = order.OrderedBy?.Name,
        OrderDate = order.OrderDate,
        Priority = order.Priority.ToString(),
        Status = order.Status.ToString(),
        ClinicalNotes = order.ClinicalNotes,
        CollectionDate = order.CollectionDate,
        ResultDate = order.ResultDate,
        ExternalLabReference = order.ExternalLabReference,
        TotalCost = order.TotalCost,
        TotalTests = order.LabResults.Count,
        CompletedTests = order.LabResults.Count(r => r.Status == LabResultStatus.Verified ||
                                                     r.Status == LabResultStatus.Cancelled),
        Results = order.LabResults.Select(r => MapResultToDto(r)).ToList()
    };

    private static LabResultDto MapResultToDto(LabResult r) => new()
    {
        Id = r.Id,
        LabOrderId = r.LabOrderId,
        InvestigationId = r.InvestigationId,
        TestName = r.TestName,
        Category = r.Category,
        ResultValue = r.ResultValue,
        Unit = r.Unit,
        ReferenceRange = r.ReferenceRange,
        IsAbnormal = r.IsAbnormal,
        AbnormalFlag = r.AbnormalFlag,
        Interpretation = r.Interpretation,
        Status = r.Status.ToString(),
        ProcessedById = r.ProcessedById,
        ProcessedByName = r.ProcessedBy?.Name,
        VerifiedById = r.VerifiedById,
        VerifiedByName = r.VerifiedBy?.Name,
        VerifiedAt = r.VerifiedAt
    };

    #endregion
}
