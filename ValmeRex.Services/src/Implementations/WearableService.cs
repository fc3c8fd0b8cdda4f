/*
 * Stores wearable devices for patients and the metric readings they report. Devices and readings
 * are soft-deleted through IsDeleted and filtered out on every query. RecordReadingAsync
 * classifies each reading against its own optional bounds and stamps the device's LastSyncAt in
 * the same save. Device reads attach the patient and a capped set of the newest readings, five per
 * device in patient listings and ten for a single device, and MapDevice turns them into DTOs.
 * CreateOrUpdateDeviceAsync returns its result by re-reading through GetDeviceByIdAsync. Every
 * method turns a thrown exception into a Failure result carrying the exception message.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class WearableService : IWearableService
{
    private readonly ClinicDbContext _context;

    public WearableService(ClinicDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<WearableDeviceDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // The filtered Include keeps only the five newest non-deleted readings per device,
            // which become RecentReadings in MapDevice.
            var items = await _context.Set<WearableDevice>()
                .Include(d => d.Patient)
                .Include(d => d.Readings.Where(r => !r.IsDeleted).OrderByDescending(r => r.ReadingDate).Take(5))
                .Where(d => d.PatientId == patientId && !d.IsDeleted)
                .Select(d => MapDevice(d))
                .ToListAsync(ct);

            return OperationResult<IEnumerable<WearableDeviceDto>>.Success(items);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<WearableDeviceDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<WearableDeviceDto>> GetDeviceByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var d = await _context.Set<WearableDevice>()
                .Include(x => x.Patient)
                .Include(x => x.Readings.Where(r => !r.IsDeleted).OrderByDescending(r => r.ReadingDate).Take(10))
                .FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted, ct);
            // A missing or soft-deleted device gets a not-found error, not a Failure.
            if (d == null)
            {
                var nf = new OperationResult<WearableDeviceDto>();
                nf.AddNotFoundError("Device");
                return nf;
            }
            return OperationResult<WearableDeviceDto>.Success(MapDevice(d));
        }
        catch (Exception ex)
        {
            return OperationResult<WearableDeviceDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<WearableDeviceDto>> CreateOrUpdateDeviceAsync(WearableDeviceCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            WearableDevice entity;
            if (dto.Id.HasValue)
            {
                // An Id that matches no device throws here. The catch below turns that into
                // Failure("Not found") rather than a not-found error.
                entity = await _context.Set<WearableDevice>().FindAsync(new object[] { dto.Id.Value }, ct) ?? throw new InvalidOperationException("Not found");
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                // IsActive is set only on creation. Updates never change it.
                entity = new WearableDevice { IsActive = true };
                _context.Set<WearableDevice>().Add(entity);
            }

            // Every descriptive field, PatientId included, is overwritten from the DTO. A null in
            // the DTO replaces the stored value.
            entity.PatientId = dto.PatientId;
            entity.DeviceType = dto.DeviceType;
            entity.DeviceName = dto.DeviceName;
            entity.Manufacturer = dto.Manufacturer;
            entity.SerialNumber = dto.SerialNumber;

            await _context.SaveChangesAsync(ct);
            // Re-reading loads the patient and recent readings for the response. Updating a
            // soft-deleted device still saves, but the call then returns not-found, because
            // GetDeviceByIdAsync skips deleted rows.
            return await GetDeviceByIdAsync(entity.Id, ct);
        }
        catch (Exception ex)
        {
            return OperationResult<WearableDeviceDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteDeviceAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // FindAsync is not filtered by IsDeleted, so deleting an already-deleted device
            // succeeds again and refreshes ModifiedAt. Its readings keep their own IsDeleted
            // flags.
            var entity = await _context.Set<WearableDevice>().FindAsync(new object[] { id }, ct);
            if (entity == null)
            {
                var nf = new OperationResult();
                nf.AddNotFoundError("Device");
                return nf;
            }
            entity.IsDeleted = true;
            entity.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<WearableReadingDto>> RecordReadingAsync(WearableReadingCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // The bounds are inclusive. With LowerBound 60 and UpperBound 100, a value of 100 is
            // Normal and 101 is Abnormal. With no bounds, every value is Normal.
            var status = WearableReadingStatus.Normal;
            if ((dto.LowerBound.HasValue && dto.Value < dto.LowerBound.Value) || (dto.UpperBound.HasValue && dto.Value > dto.UpperBound.Value))
                status = WearableReadingStatus.Abnormal;

            var entity = new WearableReading
            {
                WearableDeviceId = dto.WearableDeviceId,
                ReadingDate = DateTime.UtcNow,
                MetricName = dto.MetricName,
                Value = dto.Value,
                Unit = dto.Unit,
                Status = status,
                LowerBound = dto.LowerBound,
                UpperBound = dto.UpperBound
            };
            _context.Set<WearableReading>().Add(entity);
            // If the device id is unknown, the reading is still added and only the LastSyncAt
            // stamp is skipped. Both changes go through a single SaveChangesAsync.
            var device = await _context.Set<WearableDevice>().FindAsync(new object[] { dto.WearableDeviceId }, ct);
            if (device != null)
                device.LastSyncAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult<WearableReadingDto>.Success(MapReading(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<WearableReadingDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<WearableReadingDto>>> GetReadingsAsync(Guid deviceId, DateTime? from = null, DateTime? to = null, CancellationToken ct = default)
    {
        try
        {
            var query = _context.Set<WearableReading>().Where(r => r.WearableDeviceId == deviceId && !r.IsDeleted);
            // The from bound is inclusive. The to bound passes through DateRanges.EndOfDay before
            // the inclusive comparison.
            if (from.HasValue) query = query.Where(r => r.ReadingDate >= from.Value);
            if (to.HasValue) query = query.Where(r => r.ReadingDate <= DateRanges.EndOfDay(to.Value));
            // Ordering comes before Take, so at most the 500 newest readings in range are
            // returned, newest first.
            var items = await query.OrderByDescending(r => r.ReadingDate).Take(500).Select(r => MapReading(r)).ToListAsync(ct);
            return OperationResult<IEnumerable<WearableReadingDto>>.Success(items);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<WearableReadingDto>>.Failure(ex.Message);
        }
    }

    private static WearableDeviceDto MapDevice(WearableDevice d) => new()
    {
        Id = d.Id,
        PatientId = d.PatientId,
        PatientName = d.Patient?.Name ?? "",
        DeviceType = d.DeviceType,
        DeviceName = d.DeviceName,
        Manufacturer = d.Manufacturer,
        SerialNumber = d.SerialNumber,
        IsActive = d.IsActive,
        LastSyncAt = d.LastSyncAt,
        RecentReadings = d.Readings.Select(r => MapReading(r)).ToList()
    };

    private static WearableReadingDto MapReading(WearableReading r) => new()
    {
        Id = r.Id,
        WearableDeviceId = r.WearableDeviceId,
        ReadingDate = r.ReadingDate,
        MetricName = r.MetricName,
        Value = r.Value,
        Unit = r.Unit,
        Status = r.Status,
        LowerBound = r.LowerBound,
        UpperBound = r.UpperBound
    };
}
