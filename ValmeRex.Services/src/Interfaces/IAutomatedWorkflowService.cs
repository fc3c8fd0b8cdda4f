/*
 * Declares Administration-level create, read, update and delete for automated workflows, plus
 * reading their execution logs. Every member wraps its result in OperationResult and takes an
 * optional CancellationToken.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces
{
    [RemoteService(RemoteAccess.Administration)]
    public interface IAutomatedWorkflowService
    {
        Task<OperationResult<IEnumerable<AutomatedWorkflowDto>>> GetWorkflowsAsync(CancellationToken cancellationToken = default);
        Task<OperationResult<AutomatedWorkflowDto>> CreateWorkflowAsync(AutomatedWorkflowDto dto, CancellationToken cancellationToken = default);
        Task<OperationResult<AutomatedWorkflowDto>> UpdateWorkflowAsync(Guid id, AutomatedWorkflowDto dto, CancellationToken cancellationToken = default);
        Task<OperationResult> DeleteWorkflowAsync(Guid id, CancellationToken cancellationToken = default);
        /// <summary>
        /// Logs are requested per workflow Guid, the same kind of id that UpdateWorkflowAsync and
        /// DeleteWorkflowAsync take.
        /// </summary>
        Task<OperationResult<IEnumerable<WorkflowExecutionLogDto>>> GetExecutionLogsAsync(Guid workflowId, CancellationToken cancellationToken = default);
    }
}
