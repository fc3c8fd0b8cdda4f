using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Maintains the clinic's catalog of medical investigations (labs / imaging /
/// vitals) that clinicians order and record against patient examinations.
/// </summary>
[RemoteService(RemoteAccess.Clinical)]
public interface IInvestigationCatalogService
{
    /// <summary>
    /// Returns the active investigations, ordered by Name.
    ///
    /// Examples:
    ///   // List what clinicians see when ordering an investigation:
    ///   var result = await svc.GetCatalogAsync();
    ///   var names = result.Data.Select(i => i.Name);
    /// </summary>
    Task<OperationResult<List<MedicalInvestigationDto>>> GetCatalogAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates or saves an investigation.
    /// </summary>
    Task<OperationResult<MedicalInvestigationDto>> SaveAsync(MedicalInvestigationDto dto, CancellationToken cancellationToken = default);

    /// <summary>
    /// Marks an investigation active or inactive (inactive ones are hidden from
    /// ordering but kept for history). NotFound when the id is unknown.
    /// </summary>
    Task<OperationResult> SetActiveAsync(Guid id, bool active, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds the standard starter list for a given language and returns the
    /// number of entries added.
    ///
    /// Examples:
    ///   var added = await svc.AddStarterListAsync("ar");
    /// </summary>
    Task<OperationResult<int>> AddStarterListAsync(string language, CancellationToken cancellationToken = default);
}
