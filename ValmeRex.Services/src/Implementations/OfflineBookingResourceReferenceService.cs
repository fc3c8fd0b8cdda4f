/*
 * Exposes booking resources for reading only. Reads are forwarded to a BookingResourceService
 * built over the given repository. Create, update and delete each return a failed OperationResult
 * with a fixed message and never reach the repository.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public sealed class OfflineBookingResourceReferenceService : IBookingResourceService
{
    private const string ReadOnlyError =
        "Booking resources are server-authoritative and can only be edited online.";

    /// <summary>
    /// It is created from the same repository, so the three reads return exactly what
    /// BookingResourceService returns, including its failures.
    /// </summary>
    private readonly BookingResourceService _reader;

    public OfflineBookingResourceReferenceService(IBookingResourceRepository repository)
    {
        _reader = new BookingResourceService(repository);
    }

    public Task<OperationResult<IEnumerable<BookingResourceDto>>> GetAllResourcesAsync(
        CancellationToken cancellationToken = default) => _reader.GetAllResourcesAsync(cancellationToken);

    public Task<OperationResult<IEnumerable<BookingResourceDto>>> GetActiveResourcesAsync(
        CancellationToken cancellationToken = default) => _reader.GetActiveResourcesAsync(cancellationToken);

    public Task<OperationResult<BookingResourceDto>> GetResourceByIdAsync(
        Guid id,
        CancellationToken cancellationToken = default) => _reader.GetResourceByIdAsync(id, cancellationToken);

    /// <summary>
    /// Returns an already completed task without inspecting the DTO or the cancellation token, so
    /// even a malformed request gets the same read-only failure.
    /// </summary>
    public Task<OperationResult<BookingResourceDto>> CreateResourceAsync(
        BookingResourceCreateUpdateDto dto,
        CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult<BookingResourceDto>.Failure(ReadOnlyError));

    public Task<OperationResult<BookingResourceDto>> UpdateResourceAsync(
        BookingResourceCreateUpdateDto dto,
        CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult<BookingResourceDto>.Failure(ReadOnlyError));

    public Task<OperationResult> DeleteResourceAsync(Guid id, CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult.Failure(ReadOnlyError));
}
