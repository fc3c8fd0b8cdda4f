using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// ICD diagnosis coding: a searchable catalog of codes plus their usage on
/// individual examinations.
/// </summary>
[RemoteService(RemoteAccess.Clinical)]
public interface IIcdCodingService
{
    /// <summary>
    /// Searches codes by free text + optional version filter, ordered by Code.
    ///
    /// Examples:
    ///   svc.SearchCodesAsync();                 // all codes
    ///   svc.SearchCodesAsync(searchTerm: "diabetes");
    ///   svc.SearchCodesAsync(searchTerm: "E11", version: "ICD-10");
    /// </summary>
    Task<OperationResult<IEnumerable<IcdCodeDto>>> SearchCodesAsync(string searchTerm = null, string version = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds a code to the catalog (duplicate Code returns "Exists").
    ///
    /// Examples:
    ///   dto.Code        = "E11.9";
    ///   dto.Description = "Type 2 diabetes mellitus without complications";
    ///   dto.Version     = "ICD-10";
    /// </summary>
    Task<OperationResult<IcdCodeDto>> CreateCodeAsync(IcdCodeDto dto, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a catalog code.
    /// </summary>
    Task<OperationResult> DeleteCodeAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists codes attached to one examination (CreatedAt descending).
    /// </summary>
    Task<OperationResult<IEnumerable<ExaminationIcdCodeDto>>> GetExaminationCodesAsync(Guid examinationId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Attaches a catalog code to an examination (returns NotFound when the
    /// code does not exist in the catalog).
    ///
    /// Examples:
    ///   dto.ExaminationId = examination.Id;
    ///   dto.IcdCodeId     = code.Id;
    ///   dto.Notes         = "Confirmed on second visit.";
    /// </summary>
    Task<OperationResult<ExaminationIcdCodeDto>> AddExaminationCodeAsync(ExaminationIcdCodeDto dto, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes a code usage link from an examination.
    /// </summary>
    Task<OperationResult> RemoveExaminationCodeAsync(Guid id, CancellationToken cancellationToken = default);
}
