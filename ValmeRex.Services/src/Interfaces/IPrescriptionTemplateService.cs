/*
 * Declares listing, saving and deleting prescription templates, each scoped by an optional user
 * id.
 */
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface IPrescriptionTemplateService
{
    Task<OperationResult<List<PrescriptionTemplateDto>>> GetTemplatesAsync(Guid? userId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Save and delete both take the user id and a caller-supplied canManageShared flag.
    /// </summary>
    Task<OperationResult<PrescriptionTemplateDto?>> SaveTemplateAsync(PrescriptionTemplateDto dto, Guid? userId, bool canManageShared, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteTemplateAsync(Guid id, Guid? userId, bool canManageShared, CancellationToken cancellationToken = default);
}
