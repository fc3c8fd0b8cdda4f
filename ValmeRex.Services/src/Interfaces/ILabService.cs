/*
 * Declares the clinical contract for lab orders, their results, reusable test templates and
 * statistics. Most members return bare DTOs or plain Tasks and take no cancellation token.
 * VerifyResultAsUserAsync is the only member that uses OperationResult and a token, and its user
 * id parameter is tagged RemoteCaller.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Contract for laboratory order management operations.
/// </summary>
[RemoteService(RemoteAccess.Clinical)]
public interface ILabService
{
    #region Lab Orders

    Task<LabOrderDto> CreateOrderAsync(CreateLabOrderDto dto);
    Task<LabOrderDto> GetOrderAsync(Guid id);
    Task<List<LabOrderDto>> GetOrdersAsync(LabOrderFilterDto filter);
    /// <summary>
    /// A bare Task carries no result, so success is signalled only by completing without an
    /// exception.
    /// </summary>
    Task UpdateOrderAsync(UpdateLabOrderDto dto);
    /// <summary>
    /// Cancelling reports its outcome only as a bool.
    /// </summary>
    Task<bool> CancelOrderAsync(Guid id);
    Task<string> GenerateOrderNumberAsync();

    #endregion

    #region Lab Results

    Task UpdateResultAsync(UpdateLabResultDto dto);
    /// <summary>
    /// Verification details arrive in a DTO here, whereas the variant below takes just the result
    /// id and the caller's user id.
    /// </summary>
    Task VerifyResultAsync(VerifyLabResultDto dto);

    /// <summary>Records verification of a lab result by the calling staff user.</summary>
    Task<OperationResult> VerifyResultAsUserAsync(Guid resultId, [RemoteCaller] Guid userId, CancellationToken cancellationToken = default);

    Task<List<LabResultDto>> GetPatientResultsAsync(Guid patientId, int count = 50);

    #endregion

    #region Lab Test Templates

    /// <summary>
    /// activeOnly defaults to true, so callers must pass false explicitly to ask for inactive
    /// templates as well.
    /// </summary>
    Task<List<LabTestTemplateDto>> GetTestTemplatesAsync(string category = null, bool activeOnly = true);
    Task<LabTestTemplateDto> CreateTestTemplateAsync(CreateLabTestTemplateDto dto);
    Task UpdateTestTemplateAsync(LabTestTemplateDto dto);
    Task DeleteTestTemplateAsync(Guid id);
    Task<List<string>> GetTestCategoriesAsync();

    #endregion

    #region Statistics

    /// <summary>
    /// Both date bounds are nullable and optional, so a caller may give either, both or neither.
    /// </summary>
    Task<LabStatisticsDto> GetStatisticsAsync(DateTime? fromDate = null, DateTime? toDate = null);

    #endregion
}
