/*
 * Manages medical equipment records and their maintenance logs directly through the EF Core
 * context. Deletion is soft: rows get IsDeleted set, and the list and single-item reads skip them,
 * though key lookups through FindAsync do not apply that filter. Each method catches any exception
 * and returns a Failure result carrying its message, while missing rows are reported through
 * AddNotFoundError on a fresh result. Adding a maintenance log can also move the equipment's
 * NextMaintenanceDate, with both changes saved in one SaveChangesAsync call.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class EquipmentManagementService : IEquipmentManagementService
{
    private readonly ServerDbContext _ctx;
    public EquipmentManagementService(ServerDbContext context) => _ctx = context;

    public async Task<OperationResult<IEnumerable<MedicalEquipmentDto>>> GetAllAsync(CancellationToken ct = default)
    {
        try
        {
            // Excludes soft-deleted rows and sorts alphabetically by name; MapEquip runs as the
            // final projection.
            var list = await _ctx.Set<MedicalEquipment>().Where(e => !e.IsDeleted).OrderBy(e => e.Name).Select(e => MapEquip(e)).ToListAsync(ct);
            return OperationResult<IEnumerable<MedicalEquipmentDto>>.Success(list);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<MedicalEquipmentDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<MedicalEquipmentDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var e = await _ctx.Set<MedicalEquipment>().FirstOrDefaultAsync(eq => eq.Id == id && !eq.IsDeleted, ct);
            if (e == null) { var r = new OperationResult<MedicalEquipmentDto>(); r.AddNotFoundError("MedicalEquipment"); return r; }
            return OperationResult<MedicalEquipmentDto>.Success(MapEquip(e));
        }
        catch (Exception ex) { return OperationResult<MedicalEquipmentDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<MedicalEquipmentDto>> CreateOrUpdateAsync(MedicalEquipmentCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            MedicalEquipment entity;
            // A null or Guid.Empty Id selects the create path; any other Id must match an existing
            // row.
            if (dto.Id.HasValue && dto.Id != Guid.Empty)
            {
                // FindAsync searches by key only, so a soft-deleted row can still be found and
                // updated; a miss yields a fresh object whose Id is tested next.
                entity = await _ctx.Set<MedicalEquipment>().FindAsync(new object[] { dto.Id.Value }, ct) ?? new MedicalEquipment();
                // When the entity's Id is Guid.Empty the lookup counts as not found and nothing is
                // saved.
                if (entity.Id == Guid.Empty) { var r = new OperationResult<MedicalEquipmentDto>(); r.AddNotFoundError("MedicalEquipment"); return r; }
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else { entity = new MedicalEquipment(); _ctx.Set<MedicalEquipment>().Add(entity); }

            // All fields are overwritten from the DTO, nulls included.
            entity.Name = dto.Name; entity.ManufacturerName = dto.ManufacturerName; entity.ModelNumber = dto.ModelNumber;
            entity.SerialNumber = dto.SerialNumber; entity.AssetTag = dto.AssetTag; entity.Condition = dto.Condition;
            entity.PurchaseDate = dto.PurchaseDate; entity.PurchasePrice = dto.PurchasePrice;
            entity.WarrantyExpiration = dto.WarrantyExpiration; entity.NextMaintenanceDate = dto.NextMaintenanceDate;
            // Notes is stored, but MapEquip does not copy it, so the returned DTO leaves it out.
            entity.Location = dto.Location; entity.IsActive = dto.IsActive; entity.Notes = dto.Notes;

            await _ctx.SaveChangesAsync(ct);
            return OperationResult<MedicalEquipmentDto>.Success(MapEquip(entity));
        }
        catch (Exception ex) { return OperationResult<MedicalEquipmentDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var e = await _ctx.Set<MedicalEquipment>().FindAsync(new object[] { id }, ct);
            if (e == null) { var r = new OperationResult(); r.AddNotFoundError("MedicalEquipment"); return r; }
            // Marks the row deleted instead of removing it; a row already marked deleted is still
            // found by FindAsync, marked again, and reported as success.
            e.IsDeleted = true; e.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<MaintenanceLogDto>>> GetMaintenanceLogsAsync(Guid equipmentId, CancellationToken ct = default)
    {
        try
        {
            // Include loads the equipment so MapMaint can fill EquipmentName, and logs come newest
            // first. An unknown equipment id yields an empty list, not a not-found error.
            var logs = await _ctx.Set<MaintenanceLog>().Include(m => m.MedicalEquipment)
                .Where(m => m.MedicalEquipmentId == equipmentId && !m.IsDeleted)
                .OrderByDescending(m => m.MaintenanceDate).Select(m => MapMaint(m)).ToListAsync(ct);
            return OperationResult<IEnumerable<MaintenanceLogDto>>.Success(logs);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<MaintenanceLogDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<MaintenanceLogDto>> AddMaintenanceLogAsync(MaintenanceLogCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // Confirms the equipment exists before adding a log; FindAsync does not exclude
            // soft-deleted equipment.
            var equip = await _ctx.Set<MedicalEquipment>().FindAsync(new object[] { dto.MedicalEquipmentId }, ct);
            if (equip == null) { var r = new OperationResult<MaintenanceLogDto>(); r.AddNotFoundError("MedicalEquipment"); return r; }

            var entity = new MaintenanceLog
            {
                MedicalEquipmentId = dto.MedicalEquipmentId, MaintenanceDate = dto.MaintenanceDate,
                MaintenanceType = dto.MaintenanceType, PerformedBy = dto.PerformedBy,
                Description = dto.Description, Cost = dto.Cost, NextDueDate = dto.NextDueDate
            };
            _ctx.Set<MaintenanceLog>().Add(entity);
            // The equipment's next maintenance date changes only when the log supplies a
            // NextDueDate; otherwise the existing date is kept.
            if (dto.NextDueDate.HasValue) { equip.NextMaintenanceDate = dto.NextDueDate; equip.ModifiedAt = DateTime.UtcNow; }

            await _ctx.SaveChangesAsync(ct);
            // Reads the saved log back with its equipment so the returned DTO carries the
            // equipment name.
            return OperationResult<MaintenanceLogDto>.Success(MapMaint(
                await _ctx.Set<MaintenanceLog>().Include(m => m.MedicalEquipment).FirstAsync(m => m.Id == entity.Id, ct)));
        }
        catch (Exception ex) { return OperationResult<MaintenanceLogDto>.Failure(ex.Message); }
    }

    private static MedicalEquipmentDto MapEquip(MedicalEquipment e) => new()
    {
        Id = e.Id, Name = e.Name, ManufacturerName = e.ManufacturerName, ModelNumber = e.ModelNumber,
        SerialNumber = e.SerialNumber, AssetTag = e.AssetTag, Condition = e.Condition,
        PurchaseDate = e.PurchaseDate, PurchasePrice = e.PurchasePrice,
        WarrantyExpiration = e.WarrantyExpiration, NextMaintenanceDate = e.NextMaintenanceDate,
        Location = e.Location, IsActive = e.IsActive
    };

    /// <summary>
    /// EquipmentName falls back to an empty string when the equipment navigation is not loaded.
    /// </summary>
    private static MaintenanceLogDto MapMaint(MaintenanceLog m) => new()
    {
        Id = m.Id, MedicalEquipmentId = m.MedicalEquipmentId, EquipmentName = m.MedicalEquipment?.Name ?? "",
        MaintenanceDate = m.MaintenanceDate, MaintenanceType = m.MaintenanceType,
        PerformedBy = m.PerformedBy, Description = m.Description, Cost = m.Cost, NextDueDate = m.NextDueDate
    };
}
