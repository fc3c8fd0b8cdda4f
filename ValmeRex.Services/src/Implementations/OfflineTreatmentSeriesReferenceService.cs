/*
 * Gives read access to treatment series through a TreatmentSeriesService built internally, and
 * rejects every change with a fixed read-only failure. The rejected changes include
 * IncrementCompletedSessionAsync, so session counts also cannot be advanced through this class.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public sealed class OfflineTreatmentSeriesReferenceService : ITreatmentSeriesService
{
    private const string ReadOnlyError =
        "Treatment series are server-authoritative and can only be edited online.";

    /// <summary>
    /// Both repositories passed in are needed because TreatmentSeriesService also takes the patient
    /// repository. The three reads, including the per-patient listing, return its results
    /// unchanged.
    /// </summary>
    private readonly TreatmentSeriesService _reader;

    public OfflineTreatmentSeriesReferenceService(
        ITreatmentSeriesRepository repository,
        IPatientRepository patientRepository)
    {
        _reader = new TreatmentSeriesService(repository, patientRepository);
    }

    public Task<OperationResult<IEnumerable<TreatmentSeriesDto>>> GetActiveSeriesAsync(
        CancellationToken cancellationToken = default) => _reader.GetActiveSeriesAsync(cancellationToken);

    public Task<OperationResult<IEnumerable<TreatmentSeriesDto>>> GetSeriesByPatientAsync(
        Guid patientId,
        CancellationToken cancellationToken = default) => _reader.GetSeriesByPatientAsync(patientId, cancellationToken);

    public Task<OperationResult<TreatmentSeriesDto>> GetSeriesByIdAsync(
        Guid id,
        CancellationToken cancellationToken = default) => _reader.GetSeriesByIdAsync(id, cancellationToken);

    public Task<OperationResult<TreatmentSeriesDto>> CreateSeriesAsync(
        TreatmentSeriesCreateUpdateDto dto,
        CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult<TreatmentSeriesDto>.Failure(ReadOnlyError));

    public Task<OperationResult<TreatmentSeriesDto>> UpdateSeriesAsync(
        TreatmentSeriesCreateUpdateDto dto,
        CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult<TreatmentSeriesDto>.Failure(ReadOnlyError));

    public Task<OperationResult> DeleteSeriesAsync(Guid id, CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult.Failure(ReadOnlyError));

    /// <summary>
    /// Returns a completed failed task without looking up the series, so an unknown id gets the
    /// read-only message rather than a not-found error.
    /// </summary>
    public Task<OperationResult<TreatmentSeriesDto>> IncrementCompletedSessionAsync(
        Guid id,
        CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult<TreatmentSeriesDto>.Failure(ReadOnlyError));
}
