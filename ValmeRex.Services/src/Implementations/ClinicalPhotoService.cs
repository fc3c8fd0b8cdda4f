/*
 * Validates, stores, reads, annotates and soft-deletes clinical photos for patients. An upload
 * writes the image bytes into a new PatientDocument row and a ClinicalPhoto row that points at it
 * through DocumentId, and both are saved in one SaveChangesAsync call; reading the image follows
 * that link back to the document. Every photo lookup skips rows flagged IsDeleted, and deleting
 * sets that flag on the photo and on its document instead of removing rows. Each method catches
 * exceptions and returns their message as a failed OperationResult.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Dental;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class ClinicalPhotoService : ValmeRexalPhotoService
{
    private readonly ValmeRex.Data.DbContext.ClinicDbContext _context;

    // Images beyond this are rejected — photos are stored as row data, and an
    // unbounded image is what makes a record database unusable.
    public const int MaxImageBytes = 20 * 1024 * 1024;

    /// <summary>
    /// Matched exactly against the lowercased content type, so a variant such as "image/jpg" is
    /// rejected.
    /// </summary>
    private static readonly string[] AllowedTypes =
    {
        "image/jpeg", "image/png", "image/webp", "image/bmp", "image/gif", "image/tiff",
        "application/dicom"
    };

    public ClinicalPhotoService(ClinicDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<ClinicalPhotoDto>>> GetPatientPhotosAsync(
        Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            // AsNoTracking because the list is only read; the employee is included so
            // MapPhotoToDto can fill CapturedByName. Newest capture comes first.
            var photos = await _context.ClinicalPhotos
                .AsNoTracking()
                .Include(p => p.CapturedByEmployee)
                .Where(p => p.PatientId == patientId && !p.IsDeleted)
                .OrderByDescending(p => p.CapturedDate)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<ClinicalPhotoDto>>.Success(
                photos.Select(MapPhotoToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ClinicalPhotoDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ClinicalPhotoDto>> UploadPhotoAsync(
        ClinicalPhotoDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var data = dto.FileData;
            // Size and type are checked in memory before any database query is made for the
            // patient.
            if (data == null || data.Length == 0)
            {
                return OperationResult<ClinicalPhotoDto>.Failure("Choose an image to upload.");
            }

            // The limit is 20 * 1024 * 1024 = 20,971,520 bytes; a file of exactly that size is
            // accepted.
            if (data.Length > MaxImageBytes)
            {
                return OperationResult<ClinicalPhotoDto>.Failure(
                    "The image is larger than 20 MB.");
            }

            // A blank content type falls back to image/jpeg, and lowercasing lets "IMAGE/PNG" pass
            // the list check and be stored as "image/png".
            var contentType = (string.IsNullOrWhiteSpace(dto.ContentType)
                ? "image/jpeg" : dto.ContentType!).ToLowerInvariant();
            if (!AllowedTypes.Contains(contentType))
            {
                return OperationResult<ClinicalPhotoDto>.Failure(
                    "Only images (JPEG, PNG, WebP, BMP, TIFF) and DICOM files can be added here.");
            }

            // The tooth number is optional; it is validated only when a non-empty value is
            // supplied.
            if (!string.IsNullOrEmpty(dto.ToothNumber) && !DentalTeeth.IsValid(dto.ToothNumber))
            {
                return OperationResult<ClinicalPhotoDto>.Failure(
                    $"{dto.ToothNumber} is not an FDI tooth number.");
            }

            // A soft-deleted patient counts as missing.
            if (!await _context.Patients.AnyAsync(
                p => p.Id == dto.PatientId && !p.IsDeleted, cancellationToken))
            {
                return OperationResult<ClinicalPhotoDto>.Failure("Patient not found.");
            }

            // Path.GetFileName drops any directory part, so "scans/left.png" becomes "left.png"; a
            // blank name becomes "image".
            var fileName = string.IsNullOrWhiteSpace(dto.FileName)
                ? "image" : Path.GetFileName(dto.FileName);

            // Keep the image in the patient's Documents too — the photo record
            // is a guided-capture view onto the same stored file, so there is one
            // copy of every image, not two to keep in sync.
            var document = new PatientDocument
            {
                PatientId = dto.PatientId,
                FileName = $"{Guid.NewGuid():N}_{fileName}",
                OriginalFileName = fileName,
                ContentType = contentType,
                FileSize = data.Length,
                FileData = data,
                Category = DocumentCategory.Photo,
                Description = dto.Description,
                Tags = string.Join(',', new[] { dto.PhotoType, dto.ToothNumber }
                    .Where(t => !string.IsNullOrEmpty(t))),
                ExaminationId = dto.ExaminationId,
                UploadedAt = DateTime.Now
            };
            // The stored file name gets a 32-hex-digit GUID prefix so names stay unique while
            // OriginalFileName keeps the given name; Tags joins the non-empty raw PhotoType and
            // ToothNumber, e.g. "Intraoral,11", and is empty when both are blank.
            _context.PatientDocuments.Add(document);

            // The photo row keeps metadata only, with the bytes on the document it references
            // through DocumentId. A blank PhotoType becomes "Clinical", a blank ToothNumber
            // becomes null, and an unset CapturedDate becomes the current local time.
            var photo = new ClinicalPhoto
            {
                PatientId = dto.PatientId,
                ExaminationId = dto.ExaminationId,
                DocumentId = document.Id,
                FileName = fileName,
                ContentType = contentType,
                FileSize = data.Length,
                BodyRegion = dto.BodyRegion,
                ToothNumber = string.IsNullOrWhiteSpace(dto.ToothNumber) ? null : dto.ToothNumber,
                Description = dto.Description,
                PhotoType = string.IsNullOrWhiteSpace(dto.PhotoType) ? "Clinical" : dto.PhotoType,
                LinkedPhotoId = dto.LinkedPhotoId,
                CapturedDate = dto.CapturedDate == default ? DateTime.Now : dto.CapturedDate,
                CapturedByEmployeeId = dto.CapturedByEmployeeId
            };
            _context.ClinicalPhotos.Add(photo);

            // One save writes the document and the photo, so both rows are committed in the same
            // call.
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult<ClinicalPhotoDto>.Success(MapPhotoToDto(photo));
        }
        catch (Exception ex)
        {
            return OperationResult<ClinicalPhotoDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<byte[]>> GetPhotoDataAsync(
        Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // Projecting to DocumentId yields null both when no live photo has this id and when
            // the photo has no linked document, and both cases answer "Image not found".
            var documentId = await _context.ClinicalPhotos.AsNoTracking()
                .Where(p => p.Id == id && !p.IsDeleted)
                .Select(p => p.DocumentId)
                .FirstOrDefaultAsync(cancellationToken);
            if (documentId is null)
            {
                return OperationResult<byte[]>.Failure("Image not found.");
            }

            // Only the FileData column is selected, so no other document fields are loaded; a null
            // or zero-length result is reported as a missing file.
            var bytes = await _context.PatientDocuments.AsNoTracking()
                .Where(d => d.Id == documentId)
                .Select(d => d.FileData)
                .FirstOrDefaultAsync(cancellationToken);
            return bytes is { Length: > 0 }
                ? OperationResult<byte[]>.Success(bytes)
                : OperationResult<byte[]>.Failure("This image has no stored file.");
        }
        catch (Exception ex)
        {
            return OperationResult<byte[]>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> SaveAnnotationsAsync(
        Guid id, string? annotations, CancellationToken cancellationToken = default)
    {
        try
        {
            // Loaded with tracking so the change below is written back by SaveChangesAsync.
            var photo = await _context.ClinicalPhotos.FirstOrDefaultAsync(
                p => p.Id == id && !p.IsDeleted, cancellationToken);
            if (photo is null)
            {
                return OperationResult.Failure("Image not found.");
            }

            // Whitespace and the literal "[]" both clear the annotations to null, so a photo with
            // every mark removed looks the same as one never annotated.
            photo.Annotations = string.IsNullOrWhiteSpace(annotations) || annotations == "[]"
                ? null
                : annotations;
            photo.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeletePhotoAsync(
        Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var photo = await _context.ClinicalPhotos.FirstOrDefaultAsync(
                p => p.Id == id && !p.IsDeleted, cancellationToken);
            if (photo is null)
            {
                return OperationResult.Failure("Image not found.");
            }

            // Soft delete: the row stays, but every photo query in this class then skips it.
            photo.IsDeleted = true;
            photo.ModifiedAt = DateTime.UtcNow;

            // The file lives in the patient's Documents as well, so removing this
            // copy has to remove that one too.
            if (photo.DocumentId is { } documentId)
            {
                // If the linked document cannot be found, the photo is still deleted and the call
                // succeeds.
                var document = await _context.PatientDocuments.FirstOrDefaultAsync(
                    d => d.Id == documentId, cancellationToken);
                if (document is not null)
                {
                    document.IsDeleted = true;
                    document.ModifiedAt = DateTime.UtcNow;
                }
            }

            // A single save commits both soft deletes together.
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// HasImage only reflects whether a document link exists, not whether that document still holds
    /// bytes; CapturedByName is null when the employee navigation was not loaded.
    /// </summary>
    private static ClinicalPhotoDto MapPhotoToDto(ClinicalPhoto p) => new()
    {
        Id = p.Id,
        PatientId = p.PatientId,
        ExaminationId = p.ExaminationId,
        FileName = p.FileName,
        ContentType = p.ContentType,
        FileSize = p.FileSize,
        BodyRegion = p.BodyRegion,
        ToothNumber = p.ToothNumber,
        Description = p.Description,
        PhotoType = p.PhotoType,
        LinkedPhotoId = p.LinkedPhotoId,
        CapturedDate = p.CapturedDate,
        CapturedByName = p.CapturedByEmployee?.Name,
        CapturedByEmployeeId = p.CapturedByEmployeeId,
        Annotations = p.Annotations,
        HasImage = p.DocumentId.HasValue
    };
}
