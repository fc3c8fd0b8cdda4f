/*
 * Reads and writes one geolocation record per patient through a generic repository and returns the
 * results as DTOs wrapped in OperationResult. Every public method catches any exception and turns
 * it into a failure result carrying the exception message, so callers check the result instead of
 * catching. The upsert finds an existing row by PatientId and updates it, and inserts only when
 * none is found. The radius search loads every row and filters in memory with the private
 * haversine helper, and all reads use MapToDto to shape their output.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

using Microsoft.EntityFrameworkCore;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Implementations
{
  public class PatientGeolocationService : IPatientGeolocationService
  {
    private readonly IRepository<PatientGeolocation> _repo;

    public PatientGeolocationService(IRepository<PatientGeolocation> repo)
    {
      _repo = repo;
    }

    public async Task<OperationResult<IEnumerable<PatientGeolocationDto>>> GetGeolocationsAsync(
        CancellationToken ct = default)
    {
      try
      {
        // Patient is included so MapToDto can fill PatientName, and the sort by patient name runs
        // in the query.
        var q = _repo.Query().Include(e => e.Patient).OrderBy(e => e.Patient.Name);
        // The list is materialized here, inside the try, so the deferred Select below only maps
        // objects already in memory.
        var items = await q.ToListAsync(ct);
        return OperationResult<IEnumerable<PatientGeolocationDto>>.Success(
            items.Select(MapToDto));
      }
      catch (Exception ex)
      {
        return OperationResult<IEnumerable<PatientGeolocationDto>>.Failure(ex.Message);
      }
    }

    public async Task<OperationResult<PatientGeolocationDto>> GetByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
      try
      {
        var entity = await _repo.Query()
            .Include(x => x.Patient)
            .FirstOrDefaultAsync(x => x.PatientId == patientId, ct);
        // A patient with no geolocation row yields a not-found error, not an exception-based
        // failure.
        if (entity == null) { var r = new OperationResult<PatientGeolocationDto>(); r.AddNotFoundError(nameof(PatientGeolocation)); return r; }
        return OperationResult<PatientGeolocationDto>.Success(MapToDto(entity));
      }
      catch (Exception ex) { return OperationResult<PatientGeolocationDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PatientGeolocationDto>> UpsertGeolocationAsync(
        PatientGeolocationDto dto, CancellationToken ct = default)
    {
      try
      {
        // The match is on PatientId rather than dto.Id, and Patient is not included, so the
        // returned PatientName stays null unless that navigation was already loaded.
        var existing = await _repo.Query()
            .FirstOrDefaultAsync(e => e.PatientId == dto.PatientId, ct);

        if (existing != null)
        {
          existing.Latitude = dto.Latitude;
          existing.Longitude = dto.Longitude;
          existing.FormattedAddress = dto.FormattedAddress;
          existing.City = dto.City;
          existing.Region = dto.Region;
          existing.Country = dto.Country;
          existing.PostalCode = dto.PostalCode;
          // GeocodedDate is always stamped with the current UTC time, and any value on the DTO is
          // ignored.
          existing.GeocodedDate = DateTime.UtcNow;
          existing.DistanceToClinicKm = dto.DistanceToClinicKm;
          // ModifiedAt is set only on this update path; the insert below does not set it.
          existing.ModifiedAt = DateTime.UtcNow;

          await _repo.UpdateAsync(existing, ct);
          return OperationResult<PatientGeolocationDto>.Success(MapToDto(existing));
        }

        var entity = new PatientGeolocation
        {
          PatientId = dto.PatientId,
          Latitude = dto.Latitude,
          Longitude = dto.Longitude,
          FormattedAddress = dto.FormattedAddress,
          City = dto.City,
          Region = dto.Region,
          Country = dto.Country,
          PostalCode = dto.PostalCode,
          GeocodedDate = DateTime.UtcNow,
          DistanceToClinicKm = dto.DistanceToClinicKm
        };

        var created = await _repo.AddAsync(entity, ct);
        return OperationResult<PatientGeolocationDto>.Success(MapToDto(created));
      }
      catch (Exception ex)
      {
        return OperationResult<PatientGeolocationDto>.Failure(ex.Message);
      }
    }

    public async Task<OperationResult> DeleteGeolocationAsync(Guid id, CancellationToken ct = default)
    {
      try
      {
        // The id is the geolocation row's own id, not a patient id.
        await _repo.DeleteAsync(id, ct);
        return OperationResult.Success();
      }
      catch (Exception ex)
      {
        return OperationResult.Failure(ex.Message);
      }
    }

    public async Task<OperationResult<IEnumerable<PatientGeolocationDto>>> GetPatientsWithinRadiusAsync(
        double latitude,
        double longitude,
        double radiusKm,
        CancellationToken ct = default)
    {
      try
      {
        // All rows are pulled into memory because the distance filter calls HaversineKm, which the
        // query provider cannot turn into SQL.
        var entities = await _repo.Query()
            .Include(e => e.Patient)
            .ToListAsync(ct);

        // Rows missing either coordinate are skipped. The bound is inclusive, so a row exactly
        // radiusKm away is kept. The Where/Select chain is lazy and runs when the caller
        // enumerates the result, outside this try block.
        var nearby = entities
            .Where(e => e.Latitude.HasValue && e.Longitude.HasValue)
            .Where(e => HaversineKm(latitude, longitude,
                e.Latitude!.Value, e.Longitude!.Value) <= radiusKm)
            .Select(MapToDto);

        return OperationResult<IEnumerable<PatientGeolocationDto>>.Success(nearby);
      }
      catch (Exception ex)
      {
        return OperationResult<IEnumerable<PatientGeolocationDto>>.Failure(ex.Message);
      }
    }

    /// <summary>
    /// Gives the great-circle distance in kilometres between two points in decimal degrees. For
    /// (0,0) to (1,0), dLat ≈ 0.017453 rad, a ≈ 7.615e-5, atan2 gives ≈ 0.0087266, and 12742 × that
    /// ≈ 111.2 km.
    /// </summary>
    private static double HaversineKm(double lat1, double lon1, double lat2, double lon2)
    {
      var dLat = (lat2 - lat1) * Math.PI / 180d;
      var dLon = (lon2 - lon1) * Math.PI / 180d;
      var a = Math.Sin(dLat / 2d) * Math.Sin(dLat / 2d)
          + Math.Cos(lat1 * Math.PI / 180d) * Math.Cos(lat2 * Math.PI / 180d)
          * Math.Sin(dLon / 2d) * Math.Sin(dLon / 2d);
      // 12742 is twice the 6371 km mean Earth radius, which folds the usual 2 × R × atan2 into one
      // constant.
      return 12742d * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1d - a));
    }

    /// <summary>
    /// PatientName is null when the query did not load Patient.
    /// </summary>
    private static PatientGeolocationDto MapToDto(PatientGeolocation e) =>
        new PatientGeolocationDto
        {
          Id = e.Id,
          PatientId = e.PatientId,
          PatientName = e.Patient?.Name,
          Latitude = e.Latitude,
          Longitude = e.Longitude,
          FormattedAddress = e.FormattedAddress,
          City = e.City,
          Region = e.Region,
          Country = e.Country,
          PostalCode = e.PostalCode,
          GeocodedDate = e.GeocodedDate,
          DistanceToClinicKm = e.DistanceToClinicKm
        };
  }
}
