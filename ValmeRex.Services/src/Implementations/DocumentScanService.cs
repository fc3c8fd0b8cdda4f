/*
 * Stores and reads scanned-document records for patients through the shared ServerDbContext,
 * turning each row into a ScannedDocumentDto. Reads skip rows marked IsDeleted, and deletion only
 * sets that flag, so rows are never physically removed. CreateAsync saves a new row and then calls
 * GetByIdAsync, so creation returns the same shape, with the patient name, as a plain read. Every
 * public method catches any exception, including cancellation, and returns a failed
 * OperationResult carrying the message instead of throwing.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class DocumentScanService : IDocumentScanService
{
    private readonly ServerDbContext _context;

    public DocumentScanService(ServerDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<ScannedDocumentDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Patient is included so that MapScannedDocument can fill PatientName; documents come
            // back newest scan first.
            var docs = await _context.Set<ScannedDocument>()
                .Include(d => d.Patient)
                .Where(d => d.PatientId == patientId && !d.IsDeleted)
                .OrderByDescending(d => d.ScannedDate)
                .Select(d => MapScannedDocument(d))
                .ToListAsync(ct);

            return OperationResult<IEnumerable<ScannedDocumentDto>>.Success(docs);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<ScannedDocumentDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ScannedDocumentDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var doc = await _context.Set<ScannedDocument>()
                .Include(x => x.Patient)
                .FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted, ct);

            // A missing id and a soft-deleted document give the same not-found result.
            if (doc == null)
            {
                var notFound = new OperationResult<ScannedDocumentDto>();
                notFound.AddNotFoundError("Document");
                return notFound;
            }
            return OperationResult<ScannedDocumentDto>.Success(MapScannedDocument(doc));
        }
        catch (Exception ex) { return OperationResult<ScannedDocumentDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ScannedDocumentDto>> CreateAsync(ScannedDocumentCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // ScannedDate and Status are set by the server, not taken from the dto, so every new
            // document starts as Uploaded with the current UTC time.
            var entity = new ScannedDocument
            {
                PatientId = dto.PatientId,
                FileName = dto.FileName,
                OriginalFileName = dto.OriginalFileName,
                ContentType = dto.ContentType,
                FileSizeBytes = dto.FileSizeBytes,
                Category = dto.Category,
                Description = dto.Description,
                ScannedDate = DateTime.UtcNow,
                Status = DocumentScanStatus.Uploaded
            };
            _context.Set<ScannedDocument>().Add(entity);
            await _context.SaveChangesAsync(ct);

            // entity.Id is populated once SaveChangesAsync returns, and re-reading through
            // GetByIdAsync loads Patient so that the returned dto has PatientName filled.
            return await GetByIdAsync(entity.Id, ct);
        }
        catch (Exception ex) { return OperationResult<ScannedDocumentDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // FindAsync looks up only by key; this method does no IsDeleted check, so deleting an
            // already deleted document succeeds again and refreshes ModifiedAt.
            var entity = await _context.Set<ScannedDocument>().FindAsync(new object[] { id }, ct);
            if (entity == null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("Document");
                return notFound;
            }

            entity.IsDeleted = true;
            entity.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// A document without a loaded Patient gets an empty PatientName rather than null.
    /// </summary>
    private static ScannedDocumentDto MapScannedDocument(ScannedDocument d) => new()
    {
        Id = d.Id,
        PatientId = d.PatientId,
        PatientName = d.Patient?.Name ?? "",
        FileName = d.FileName,
        OriginalFileName = d.OriginalFileName,
        ContentType = d.ContentType,
        FileSizeBytes = d.FileSizeBytes,
        Status = d.Status,
        Category = d.Category,
        Description = d.Description,
        ScannedDate = d.ScannedDate
    };
}
