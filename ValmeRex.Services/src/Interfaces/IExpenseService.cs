/*
 * Declares the billing contract for expense categories and expenses. Categories are listed,
 * created, updated and deleted. Expenses are listed over an optional date window, fetched,
 * created, updated, approved with an employee id, and deleted.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Marked for remote access at the Billing level.
/// </summary>
[RemoteService(RemoteAccess.Billing)]
public interface IExpenseService
{
    Task<OperationResult<IEnumerable<ExpenseCategoryDto>>> GetCategoriesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<ExpenseCategoryDto>> CreateCategoryAsync(ExpenseCategoryDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<ExpenseCategoryDto>> UpdateCategoryAsync(ExpenseCategoryDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteCategoryAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Both bounds are nullable and default to null, so callers may omit either one.
    /// </summary>
    Task<OperationResult<IEnumerable<ExpenseDto>>> GetExpensesAsync(DateTime? from = null, DateTime? to = null, CancellationToken cancellationToken = default);
    Task<OperationResult<ExpenseDto>> GetExpenseByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<ExpenseDto>> CreateExpenseAsync(ExpenseCreateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Expense update reuses ExpenseCreateDto and takes the expense id separately, unlike category
    /// update, which takes only the DTO.
    /// </summary>
    Task<OperationResult<ExpenseDto>> UpdateExpenseAsync(Guid id, ExpenseCreateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Approval takes the approving employee's id alongside the expense id and returns an expense
    /// DTO.
    /// </summary>
    Task<OperationResult<ExpenseDto>> ApproveExpenseAsync(Guid id, Guid approvedByEmployeeId, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteExpenseAsync(Guid id, CancellationToken cancellationToken = default);
}
