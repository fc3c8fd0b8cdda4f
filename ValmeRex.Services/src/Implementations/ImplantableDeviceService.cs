/*
 * Provides create, read, update and delete operations for records of devices implanted in patients
 * over a single repository, and wraps every outcome in an OperationResult. Reads include the
 * patient and the implanting employee so MapToDto can fill their names. A missing record becomes a
 * not-found error, and any exception becomes a failure carrying its message. Creation defaults the
 * implant date to the current UTC time, and updates change only status, explant and expiration
 * dates, MRI safety status and notes.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;


public class ImplantableDeviceService : IImplantableDeviceService
{
    /// <summary>
    /// This one repository serves every read and write in the service.
    /// </summary>
    private readonly IRepository<ImplantableDevice> _repository;

    public ImplantableDeviceService(IRepository<ImplantableDevice> repository)
    {
        _repository = repository;
    }


    public async Task<OperationResult<IEnumerable<ImplantableDeviceDto>>> GetPatientDevicesAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Guid.Empty acts as a wildcard: with it the first condition is true for every row, so
            // devices of all patients are returned, while any other id keeps only that patient's
            // devices. The newest ImplantDate comes first.
            var list = await _repository.Query().Include(e => e.Patient).Include(e => e.ImplantedByEmployee)
                .Where(e => patientId == Guid.Empty || e.PatientId == patientId).OrderByDescending(e => e.ImplantDate).ToListAsync(ct);
            return OperationResult<IEnumerable<ImplantableDeviceDto>>.Success(list.Select(MapToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<ImplantableDeviceDto>>.Failure(ex.Message); }
    }


    public async Task<OperationResult<ImplantableDeviceDto>> GetDeviceByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _repository.Query().Include(x => x.Patient).Include(x => x.ImplantedByEmployee)
                .FirstOrDefaultAsync(x => x.Id == id, ct);
            // A missing id yields a not-found error for ImplantableDevice instead of a null
            // payload.
            if (entity == null) { var r = new OperationResult<ImplantableDeviceDto>(); r.AddNotFoundError(nameof(ImplantableDevice)); return r; }
            return OperationResult<ImplantableDeviceDto>.Success(MapToDto(entity));
        }
        catch (Exception ex) { return OperationResult<ImplantableDeviceDto>.Failure(ex.Message); }
    }


    public async Task<OperationResult<ImplantableDeviceDto>> CreateDeviceAsync(ImplantableDeviceDto dto, CancellationToken ct = default)
    {
        try
        {
            // ExplantDate is not set here, so a new record starts without one; when the DTO has no
            // ImplantDate, the current UTC time is used.
            var entity = new ImplantableDevice
            {
                PatientId = dto.PatientId, ImplantedByEmployeeId = dto.ImplantedByEmployeeId,
                DeviceName = dto.DeviceName, UniqueDeviceIdentifier = dto.UniqueDeviceIdentifier,
                DeviceType = dto.DeviceType, Manufacturer = dto.Manufacturer, ModelNumber = dto.ModelNumber,
                SerialNumber = dto.SerialNumber, LotNumber = dto.LotNumber, Status = dto.Status,
                ImplantDate = dto.ImplantDate ?? DateTime.UtcNow, ExpirationDate = dto.ExpirationDate,
                BodySite = dto.BodySite, MriSafetyStatus = dto.MriSafetyStatus, Notes = dto.Notes
            };
            return OperationResult<ImplantableDeviceDto>.Success(MapToDto(await _repository.AddAsync(entity, ct)));
        }
        catch (Exception ex) { return OperationResult<ImplantableDeviceDto>.Failure(ex.Message); }
    }


    public async Task<OperationResult<ImplantableDeviceDto>> UpdateDeviceAsync(Guid id, ImplantableDeviceDto dto, CancellationToken ct = default)
    {
        try
        {
            var entity = await _repository.GetByIdAsync(id, ct);
            if (entity == null) { var r = new OperationResult<ImplantableDeviceDto>(); r.AddNotFoundError(nameof(ImplantableDevice)); return r; }
            // Patient, implanting employee, identifiers, implant date and body site are not
            // copied, so they keep their creation values; ExplantDate is overwritten, even back to
            // null when the DTO's value is null.
            entity.Status = dto.Status; entity.ExplantDate = dto.ExplantDate; entity.ExpirationDate = dto.ExpirationDate;
            entity.MriSafetyStatus = dto.MriSafetyStatus; entity.Notes = dto.Notes;
            entity.ModifiedAt = DateTime.UtcNow;
            await _repository.UpdateAsync(entity, ct);
            // Names in the response depend on Patient and ImplantedByEmployee being loaded on the
            // fetched entity, and are null otherwise.
            return OperationResult<ImplantableDeviceDto>.Success(MapToDto(entity));
        }
        catch (Exception ex) { return OperationResult<ImplantableDeviceDto>.Failure(ex.Message); }
    }


    public async Task<OperationResult> DeleteDeviceAsync(Guid id, CancellationToken ct = default)
    {
        // Success is reported whenever DeleteAsync completes without an exception.
        try { await _repository.DeleteAsync(id, ct); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }


    /// <summary>
    /// Null-conditional access leaves PatientName and ImplantedByName null when a navigation is not
    /// loaded, instead of throwing.
    /// </summary>
    private static ImplantableDeviceDto MapToDto(ImplantableDevice e) => new()
    {
        Id = e.Id, PatientId = e.PatientId, PatientName = e.Patient?.Name, ImplantedByEmployeeId = e.ImplantedByEmployeeId,
        ImplantedByName = e.ImplantedByEmployee?.Name, DeviceName = e.DeviceName, UniqueDeviceIdentifier = e.UniqueDeviceIdentifier,
        DeviceType = e.DeviceType, Manufacturer = e.Manufacturer, ModelNumber = e.ModelNumber, SerialNumber = e.SerialNumber,
        LotNumber = e.LotNumber, Status = e.Status, ImplantDate = e.ImplantDate, ExplantDate = e.ExplantDate,
        ExpirationDate = e.ExpirationDate, BodySite = e.BodySite, MriSafetyStatus = e.MriSafetyStatus, Notes = e.Notes
    };
}
