/*
 * Manages expense categories and expenses through two repositories, catching every exception
 * inside each public method and returning it as a failed OperationResult with the exception
 * message instead of letting it propagate. Reads go through the repositories' Query() with Include
 * calls, so the private mappers can fill in the parent category name, the category name and the
 * approver name. Writes go through AddAsync, UpdateAsync and DeleteAsync. After an expense is
 * created, updated or approved, it is read back with those includes so the returned DTO has the
 * names as well as the IDs.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace ValmeRex.Services.Implementations;

public class ExpenseService : IExpenseService
{
    private readonly IRepository<ExpenseCategory> _categoryRepo;
    private readonly IRepository<Expense> _expenseRepo;
    private readonly ClinicDbContext _context;

    public ExpenseService(IRepository<ExpenseCategory> categoryRepo, IRepository<Expense> expenseRepo, ClinicDbContext context)
    {
        _categoryRepo = categoryRepo;
        _expenseRepo = expenseRepo;
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<ExpenseCategoryDto>>> GetCategoriesAsync(CancellationToken cancellationToken = default)
    {
        try {
            // ParentCategory is included so MapCategoryToDto can set ParentCategoryName. Without
            // it, that name would be null for every row. The results are sorted by name.
            var items = await _categoryRepo.Query().Include(c => c.ParentCategory).OrderBy(c => c.Name).ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<ExpenseCategoryDto>>.Success(items.Select(MapCategoryToDto));
        } catch (Exception ex) { return OperationResult<IEnumerable<ExpenseCategoryDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ExpenseCategoryDto>> CreateCategoryAsync(ExpenseCategoryDto dto, CancellationToken cancellationToken = default)
    {
        try {
            // Name is required: if it is null, Trim throws, and the catch turns that into a
            // failure. The optional text fields use ?.Trim(), so a null stays null instead of
            // becoming an error. The DTO's Id is not copied to the new entity.
            var entity = new ExpenseCategory { Name = dto.Name.Trim(), Code = dto.Code?.Trim(), ParentCategoryId = dto.ParentCategoryId, IsActive = dto.IsActive, Description = dto.Description?.Trim() };
            var added = await _categoryRepo.AddAsync(entity, cancellationToken);
            return OperationResult<ExpenseCategoryDto>.Success(MapCategoryToDto(added));
        } catch (Exception ex) { return OperationResult<ExpenseCategoryDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ExpenseCategoryDto>> UpdateCategoryAsync(ExpenseCategoryDto dto, CancellationToken cancellationToken = default)
    {
        try {
            // The category is loaded without includes because only scalar columns are overwritten.
            // The lookup uses dto.Id, so the caller must fill it in.
            var entity = await _categoryRepo.Query().FirstOrDefaultAsync(c => c.Id == dto.Id, cancellationToken);
            if (entity is null) return OperationResult<ExpenseCategoryDto>.Failure("Category not found");
            // Every editable field is overwritten, so a null Code or Description in the DTO clears
            // the stored value rather than keeping it.
            entity.Name = dto.Name.Trim(); entity.Code = dto.Code?.Trim(); entity.ParentCategoryId = dto.ParentCategoryId; entity.IsActive = dto.IsActive; entity.Description = dto.Description?.Trim();
            await _categoryRepo.UpdateAsync(entity, cancellationToken);
            return OperationResult<ExpenseCategoryDto>.Success(MapCategoryToDto(entity));
        } catch (Exception ex) { return OperationResult<ExpenseCategoryDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteCategoryAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Whatever DeleteAsync throws, for example on a constraint, reaches the caller only as the
        // failure message.
        try { await _categoryRepo.DeleteAsync(id, cancellationToken); return OperationResult.Success(); } catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<ExpenseDto>>> GetExpensesAsync(DateTime? from = null, DateTime? to = null, CancellationToken cancellationToken = default)
    {
        try {
            var query = _expenseRepo.Query().Include(e => e.Category).Include(e => e.ApprovedByEmployee).AsQueryable();
            // The lower bound is inclusive and compared exactly as given. The upper bound is also
            // inclusive but uses DateRanges.EndOfDay(to) instead of to itself. Either bound can be
            // omitted to leave that side open.
            if (from.HasValue) query = query.Where(e => e.ExpenseDate >= from.Value);
            if (to.HasValue) query = query.Where(e => e.ExpenseDate <= DateRanges.EndOfDay(to.Value));
            // Results are ordered newest first by ExpenseDate.
            var items = await query.OrderByDescending(e => e.ExpenseDate).ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<ExpenseDto>>.Success(items.Select(MapExpenseToDto));
        } catch (Exception ex) { return OperationResult<IEnumerable<ExpenseDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ExpenseDto>> GetExpenseByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try {
            var entity = await _expenseRepo.Query().Include(e => e.Category).Include(e => e.ApprovedByEmployee).FirstOrDefaultAsync(e => e.Id == id, cancellationToken);
            if (entity is null) return OperationResult<ExpenseDto>.Failure("Expense not found");
            return OperationResult<ExpenseDto>.Success(MapExpenseToDto(entity));
        } catch (Exception ex) { return OperationResult<ExpenseDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ExpenseDto>> CreateExpenseAsync(ExpenseCreateDto dto, CancellationToken cancellationToken = default)
    {
        try {
            // Status is always forced to Pending, whatever the caller sends. ApprovedByEmployeeId
            // is not set, so a new expense has no approver until ApproveExpenseAsync runs.
            var entity = new Expense {
                CategoryId = dto.CategoryId, Title = dto.Title.Trim(), Description = dto.Description?.Trim(), Amount = dto.Amount,
                ExpenseDate = dto.ExpenseDate, Vendor = dto.Vendor?.Trim(), ReferenceNumber = dto.ReferenceNumber?.Trim(), ReceiptUrl = dto.ReceiptUrl,
                Status = ExpenseStatus.Pending, PaymentMethod = dto.PaymentMethod, IsRecurring = dto.IsRecurring,
                Notes = dto.Notes?.Trim()
            };
            // The pattern is parsed only when one is supplied. An unrecognised name gives a null
            // pattern instead of a failure. Enum.TryParse also accepts numeric strings, so "1" is
            // stored as the enum value 1.
            if (dto.RecurrencePattern != null) entity.RecurrencePattern = Enum.TryParse<RecurrencePattern>(dto.RecurrencePattern, out var rp) ? rp : null;
            await _expenseRepo.AddAsync(entity, cancellationToken);
            // The new row is read back with Category and ApprovedByEmployee so the DTO can carry
            // CategoryName and ApprovedByName.
            var loaded = await _expenseRepo.Query().Include(e => e.Category).Include(e => e.ApprovedByEmployee).FirstOrDefaultAsync(e => e.Id == entity.Id, cancellationToken);
            return OperationResult<ExpenseDto>.Success(MapExpenseToDto(loaded!));
        } catch (Exception ex) { return OperationResult<ExpenseDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ExpenseDto>> UpdateExpenseAsync(Guid id, ExpenseCreateDto dto, CancellationToken cancellationToken = default)
    {
        try {
            // No includes are needed here because only scalar fields change. The navigation
            // properties are loaded by the re-read after the update.
            var entity = await _expenseRepo.Query().FirstOrDefaultAsync(e => e.Id == id, cancellationToken);
            if (entity is null) return OperationResult<ExpenseDto>.Failure("Expense not found");
            // Status and ApprovedByEmployeeId are left untouched, so editing an approved expense
            // keeps it approved with the same approver.
            entity.CategoryId = dto.CategoryId; entity.Title = dto.Title.Trim(); entity.Description = dto.Description?.Trim();
            entity.Amount = dto.Amount; entity.ExpenseDate = dto.ExpenseDate; entity.Vendor = dto.Vendor?.Trim();
            entity.ReferenceNumber = dto.ReferenceNumber?.Trim(); entity.ReceiptUrl = dto.ReceiptUrl; entity.PaymentMethod = dto.PaymentMethod;
            entity.IsRecurring = dto.IsRecurring; entity.Notes = dto.Notes?.Trim();
            // Unlike in create, this line runs even when RecurrencePattern is null. TryParse
            // returns false for null, so a missing pattern clears any stored one.
            entity.RecurrencePattern = Enum.TryParse<RecurrencePattern>(dto.RecurrencePattern, out var rp) ? rp : null;
            await _expenseRepo.UpdateAsync(entity, cancellationToken);
            var loaded = await _expenseRepo.Query().Include(e => e.Category).Include(e => e.ApprovedByEmployee).FirstOrDefaultAsync(e => e.Id == id, cancellationToken);
            return OperationResult<ExpenseDto>.Success(MapExpenseToDto(loaded!));
        } catch (Exception ex) { return OperationResult<ExpenseDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ExpenseDto>> ApproveExpenseAsync(Guid id, Guid approvedByEmployeeId, CancellationToken cancellationToken = default)
    {
        try {
            // The current status is not checked, so approving again simply overwrites the approver
            // and leaves Status as Approved.
            var entity = await _expenseRepo.Query().FirstOrDefaultAsync(e => e.Id == id, cancellationToken);
            if (entity is null) return OperationResult<ExpenseDto>.Failure("Expense not found");
            entity.Status = ExpenseStatus.Approved; entity.ApprovedByEmployeeId = approvedByEmployeeId;
            await _expenseRepo.UpdateAsync(entity, cancellationToken);
            // The expense is re-read so ApprovedByName reflects the employee just assigned.
            var loaded = await _expenseRepo.Query().Include(e => e.Category).Include(e => e.ApprovedByEmployee).FirstOrDefaultAsync(e => e.Id == id, cancellationToken);
            return OperationResult<ExpenseDto>.Success(MapExpenseToDto(loaded!));
        } catch (Exception ex) { return OperationResult<ExpenseDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteExpenseAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // This mirrors DeleteCategoryAsync: any exception from the repository becomes a failed
        // result carrying its message.
        try { await _expenseRepo.DeleteAsync(id, cancellationToken); return OperationResult.Success(); } catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// ParentCategoryName is null both when the category has no parent and when ParentCategory was
    /// not loaded by the query.
    /// </summary>
    private static ExpenseCategoryDto MapCategoryToDto(ExpenseCategory c) => new()
    {
        Id = c.Id, Name = c.Name, Code = c.Code, ParentCategoryId = c.ParentCategoryId, ParentCategoryName = c.ParentCategory?.Name,
        IsActive = c.IsActive, Description = c.Description
    };

    /// <summary>
    /// Status is returned as the enum member's name. RecurrencePattern is null when none is stored.
    /// The two names are null unless their navigation properties were included.
    /// </summary>
    private static ExpenseDto MapExpenseToDto(Expense e) => new()
    {
        Id = e.Id, CategoryId = e.CategoryId, CategoryName = e.Category?.Name, ApprovedByEmployeeId = e.ApprovedByEmployeeId,
        ApprovedByName = e.ApprovedByEmployee?.Name, Title = e.Title, Description = e.Description, Amount = e.Amount,
        ExpenseDate = e.ExpenseDate, Vendor = e.Vendor, ReferenceNumber = e.ReferenceNumber, ReceiptUrl = e.ReceiptUrl,
        Status = e.Status.ToString(), PaymentMethod = e.PaymentMethod, IsRecurring = e.IsRecurring,
        RecurrencePattern = e.RecurrencePattern?.ToString(), Notes = e.Notes
    };
}
