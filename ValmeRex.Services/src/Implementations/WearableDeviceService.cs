/*
 * Records patients' wearable devices and the readings taken from them, using one repository for
 * devices and one for readings. A device is registered as active and later switched off by flag,
 * so it is never deleted. Readings are listed per device within an optional time window, capped at
 * the 500 newest. Adding a reading also stamps the device's LastSyncDate with the current UTC
 * time. Every public method turns any exception into a failed OperationResult holding the
 * exception message.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class WearableDeviceService : IWearableDeviceService
{
    private readonly IRepository<WearableDevice> _deviceRepo;
    private readonly IRepository<WearableReading> _readingRepo;

    public WearableDeviceService(IRepository<WearableDevice> deviceRepo, IRepository<WearableReading> readingRepo)
    {
        _deviceRepo = deviceRepo;
        _readingRepo = readingRepo;
    }

    public async Task<OperationResult<IEnumerable<WearableDeviceDto>>> GetPatientDevicesAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            // There is no IsActive filter, so deactivated devices are listed too, sorted by name.
            var list = await _deviceRepo.Query()
                .Include(d => d.Patient)
                .Where(d => d.PatientId == patientId)
                .OrderBy(d => d.DeviceName)
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<WearableDeviceDto>>.Success(list.Select(MapDeviceToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<WearableDeviceDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<WearableDeviceDto>> RegisterDeviceAsync(WearableDeviceDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // Id, IsActive and LastSyncDate from the DTO are ignored. A new device always starts
            // active with no sync date.
            var entity = new WearableDevice
            {
                PatientId = dto.PatientId,
                DeviceName = dto.DeviceName,
                DeviceType = dto.DeviceType,
                Manufacturer = dto.Manufacturer,
                IsActive = true
            };
            // The result is built from the entity that AddAsync returns. Patient is not loaded on
            // it, so PatientName is null.
            var created = await _deviceRepo.AddAsync(entity, cancellationToken);
            return OperationResult<WearableDeviceDto>.Success(MapDeviceToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<WearableDeviceDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeactivateDeviceAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _deviceRepo.GetByIdAsync(id, cancellationToken);
            // A missing device is reported through AddNotFoundError on a new OperationResult
            // rather than through OperationResult.Failure.
            if (entity == null)
            {
                var result = new OperationResult();
                result.AddNotFoundError("WearableDevice");
                return result;
            }
            entity.IsActive = false;
            // ModifiedAt is set in UTC, unlike the local-time stamps in WaitingListService.
            entity.ModifiedAt = DateTime.UtcNow;
            await _deviceRepo.UpdateAsync(entity, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<WearableReadingDto>>> GetReadingsAsync(Guid deviceId, DateTime? from, DateTime? to, CancellationToken cancellationToken = default)
    {
        try
        {
            // from is an inclusive lower bound. to is passed through DateRanges.EndOfDay and then
            // compared inclusively. Either bound can be left null to leave that side open.
            var query = _readingRepo.Query().Include(r => r.WearableDevice).Where(r => r.WearableDeviceId == deviceId);
            if (from.HasValue)
                query = query.Where(r => r.RecordedAt >= from.Value);
            if (to.HasValue)
                query = query.Where(r => r.RecordedAt <= DateRanges.EndOfDay(to.Value));
            // Sorting newest first before Take(500) means that when more than 500 readings match,
            // the oldest ones are dropped.
            var list = await query.OrderByDescending(r => r.RecordedAt).Take(500).ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<WearableReadingDto>>.Success(list.Select(r => new WearableReadingDto
            {
                Id = r.Id,
                WearableDeviceId = r.WearableDeviceId,
                DeviceName = r.WearableDevice?.DeviceName,
                PatientId = r.PatientId,
                ReadingType = r.ReadingType,
                Value = r.Value,
                Unit = r.Unit,
                RecordedAt = r.RecordedAt,
                SyncedAt = r.SyncedAt
            }));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<WearableReadingDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<WearableReadingDto>> AddReadingAsync(WearableReadingDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // A RecordedAt left at default(DateTime) is replaced by the current UTC time. SyncedAt
            // is not set here, so the returned DTO shows whatever value the stored entity carries.
            var entity = new WearableReading
            {
                WearableDeviceId = dto.WearableDeviceId,
                PatientId = dto.PatientId,
                ReadingType = dto.ReadingType,
                Value = dto.Value,
                Unit = dto.Unit,
                RecordedAt = dto.RecordedAt == default ? DateTime.UtcNow : dto.RecordedAt
            };
            var created = await _readingRepo.AddAsync(entity, cancellationToken);
            // The device is looked up only after the reading is added. If no device has that id,
            // the reading stays added, the sync date is skipped and success is still returned.
            var device = await _deviceRepo.GetByIdAsync(dto.WearableDeviceId, cancellationToken);
            if (device != null)
            {
                device.LastSyncDate = DateTime.UtcNow;
                await _deviceRepo.UpdateAsync(device, cancellationToken);
            }
            // DeviceName is not filled in this DTO, unlike the ones GetReadingsAsync returns.
            return OperationResult<WearableReadingDto>.Success(new WearableReadingDto
            {
                Id = created.Id,
                WearableDeviceId = created.WearableDeviceId,
                PatientId = created.PatientId,
                ReadingType = created.ReadingType,
                Value = created.Value,
                Unit = created.Unit,
                RecordedAt = created.RecordedAt,
                SyncedAt = created.SyncedAt
            });
        }
        catch (Exception ex)
        {
            return OperationResult<WearableReadingDto>.Failure(ex.Message);
        }
    }

    private static WearableDeviceDto MapDeviceToDto(WearableDevice d) => new()
    {
        Id = d.Id,
        PatientId = d.PatientId,
        PatientName = d.Patient?.Name,
        DeviceName = d.DeviceName,
        DeviceType = d.DeviceType,
        Manufacturer = d.Manufacturer,
        IsActive = d.IsActive,
        LastSyncDate = d.LastSyncDate
    };
}
