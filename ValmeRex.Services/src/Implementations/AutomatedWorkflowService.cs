/*
 * Manages automated workflow definitions and reads their execution history through two generic
 * repositories, one for workflows and one for execution logs. Every public method catches any
 * exception and returns it as a failed OperationResult carrying only the exception message, so
 * callers check the result instead of catching. Create and update copy the same seven fields from
 * the DTO, and every workflow returned is built by one shared mapper.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class AutomatedWorkflowService : IAutomatedWorkflowService
{
    /// <summary>
    /// Source of workflow definitions; all reads, inserts, updates and deletes of workflows go
    /// through it.
    /// </summary>
    private readonly IRepository<AutomatedWorkflow> _workflowRepo;
    /// <summary>
    /// Only read here, and only by GetExecutionLogsAsync.
    /// </summary>
    private readonly IRepository<WorkflowExecutionLog> _logRepo;

    public AutomatedWorkflowService(
        IRepository<AutomatedWorkflow> workflowRepo,
        IRepository<WorkflowExecutionLog> logRepo)
    {
        _workflowRepo = workflowRepo;
        _logRepo = logRepo;
    }

    public async Task<OperationResult<IEnumerable<AutomatedWorkflowDto>>> GetWorkflowsAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            // The query is ordered by Name and materialized with ToListAsync, so the Select that
            // follows maps an in-memory list and none of the mapping is translated to SQL.
            var workflows = await _workflowRepo
                .Query()
                .OrderBy(w => w.Name)
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<AutomatedWorkflowDto>>.Success(
                workflows.Select(MapWorkflowToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<AutomatedWorkflowDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<AutomatedWorkflowDto>> CreateWorkflowAsync(
        AutomatedWorkflowDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // Id and ModifiedAt are not set from the DTO, so any Id the caller sends is ignored;
            // the returned DTO is built from the object that AddAsync hands back.
            var entity = new AutomatedWorkflow
            {
                Name = dto.Name,
                Description = dto.Description,
                TriggerEvent = dto.TriggerEvent,
                ActionsJson = dto.ActionsJson,
                ConditionsJson = dto.ConditionsJson,
                DelayMinutes = dto.DelayMinutes,
                IsActive = dto.IsActive
            };
            var saved = await _workflowRepo.AddAsync(entity, cancellationToken);
            return OperationResult<AutomatedWorkflowDto>.Success(MapWorkflowToDto(saved));
        }
        catch (Exception ex)
        {
            return OperationResult<AutomatedWorkflowDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<AutomatedWorkflowDto>> UpdateWorkflowAsync(
        Guid id, AutomatedWorkflowDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _workflowRepo.GetByIdAsync(id, cancellationToken);
            // A missing id is reported through AddNotFoundError on an otherwise empty result, not
            // through Failure, so callers can tell it apart from an exception.
            if (entity is null)
            {
                var notFound = new OperationResult<AutomatedWorkflowDto>();
                notFound.AddNotFoundError("AutomatedWorkflow");
                return notFound;
            }

            // Every field is overwritten, so a DTO that leaves a field null or zero clears it on
            // the stored workflow; the DTO's own Id is ignored in favour of the id argument.
            entity.Name = dto.Name;
            entity.Description = dto.Description;
            entity.TriggerEvent = dto.TriggerEvent;
            entity.ActionsJson = dto.ActionsJson;
            entity.ConditionsJson = dto.ConditionsJson;
            entity.DelayMinutes = dto.DelayMinutes;
            entity.IsActive = dto.IsActive;
            // Only updates stamp ModifiedAt, and in UTC.
            entity.ModifiedAt = DateTime.UtcNow;

            // The returned DTO is mapped from the local entity after UpdateAsync, not reloaded
            // from storage.
            await _workflowRepo.UpdateAsync(entity, cancellationToken);
            return OperationResult<AutomatedWorkflowDto>.Success(MapWorkflowToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<AutomatedWorkflowDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteWorkflowAsync(
        Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // No existence check is made; what happens for an unknown id rests on the repository's
            // DeleteAsync, and any exception it throws becomes a Failure.
            await _workflowRepo.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<WorkflowExecutionLogDto>>> GetExecutionLogsAsync(
        Guid workflowId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Include loads the workflow so each row can carry its name; rows come newest first by
            // ExecutedAt and are capped at 100, so older runs are never returned.
            var logs = await _logRepo
                .Query()
                .Include(l => l.Workflow)
                .Where(l => l.WorkflowId == workflowId)
                .OrderByDescending(l => l.ExecutedAt)
                .Take(100)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<WorkflowExecutionLogDto>>.Success(
                logs.Select(l => new WorkflowExecutionLogDto
                {
                    Id = l.Id,
                    WorkflowId = l.WorkflowId,
                    WorkflowName = l.Workflow?.Name,
                    PatientId = l.PatientId,
                    ExecutedAt = l.ExecutedAt,
                    Success = l.Success,
                    ResultMessage = l.ResultMessage
                }));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<WorkflowExecutionLogDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Copies eight fields into the DTO; the entity's ModifiedAt is not carried over.
    /// </summary>
    private static AutomatedWorkflowDto MapWorkflowToDto(AutomatedWorkflow w) => new()
    {
        Id = w.Id,
        Name = w.Name,
        Description = w.Description,
        TriggerEvent = w.TriggerEvent,
        ActionsJson = w.ActionsJson,
        ConditionsJson = w.ConditionsJson,
        IsActive = w.IsActive,
        DelayMinutes = w.DelayMinutes
    };
}
