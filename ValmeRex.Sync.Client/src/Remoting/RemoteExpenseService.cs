using ValmeRex.Services.DTOs;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Generated remote proxy for IExpenseService.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteExpenseService : IExpenseService
{
    private const string Service = "ExpenseService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteExpenseService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<System.Collections.Generic.IEnumerable<ExpenseCategoryDto>>> GetCategoriesAsync(System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ExpenseCategoryDto>>(
            Service, "GetCategoriesAsync",
            RemoteServiceInvoker.NoArguments,
            cancellationToken);

    public Task<OperationResult<ExpenseCategoryDto>> CreateCategoryAsync(ExpenseCategoryDto dto, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<ExpenseCategoryDto>(
            Service, "CreateCategoryAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto },
            cancellationToken);

    public Task<OperationResult<ExpenseCategoryDto>> UpdateCategoryAsync(ExpenseCategoryDto dto, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<ExpenseCategoryDto>(
            Service, "UpdateCategoryAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto },
            cancellationToken);

    public Task<OperationResult> DeleteCategoryAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync(
            Service, "DeleteCategoryAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id },
            cancellationToken);

    public Task<OperationResult<System.Collections.Generic.IEnumerable<ExpenseDto>>> GetExpensesAsync(System.Nullable<DateTime> from, System.Nullable<DateTime> to, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ExpenseDto>>(
            Service, "GetExpensesAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["from"] = from, ["to"] = to },
            cancellationToken);

    public Task<OperationResult<ExpenseDto>> GetExpenseByIdAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<ExpenseDto>(
            Service, "GetExpenseByIdAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id },
            cancellationToken);

    public Task<OperationResult<ExpenseDto>> CreateExpenseAsync(ExpenseCreateDto dto, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<ExpenseDto>(
            Service, "CreateExpenseAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto },
            cancellationToken);

    public Task<OperationResult<ExpenseDto>> UpdateExpenseAsync(System.Guid id, ExpenseCreateDto dto, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<ExpenseDto>(
            Service, "UpdateExpenseAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id, ["dto"] = dto },
            cancellationToken);

    public Task<OperationResult<ExpenseDto>> ApproveExpenseAsync(System.Guid id, System.Guid approvedByEmployeeId, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<ExpenseDto>(
            Service, "ApproveExpenseAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id, ["approvedByEmployeeId"] = approvedByEmployeeId },
            cancellationToken);

    public Task<OperationResult> DeleteExpenseAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync(
            Service, "DeleteExpenseAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id },
            cancellationToken);
}
