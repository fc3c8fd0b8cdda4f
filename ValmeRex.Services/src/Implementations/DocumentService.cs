/*
 * Stores and reads patient documents whose file bytes live in the same row as their metadata.
 * Listing, lookup by id and search all pass through the Metadata projection, which copies every
 * column except FileData into a new PatientDocument, so those results never pull the bytes. Upload
 * normalises the file name, content type and category before saving, update changes only
 * description and tags, and delete removes the row outright. Missing rows give null or false
 * rather than an error.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Files kept in a patient's record. The bytes are stored with the document row and are read
/// only through GetDocumentDataAsync; the listings carry the metadata alone.
/// </summary>
public class DocumentService : IDocumentService
{
    private readonly ClinicDbContext _context;

    public DocumentService(ClinicDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Newest uploads first; a patient with no documents gives an empty list, and PatientName stays
    /// null.
    /// </summary>
    public async Task<List<PatientDocumentDto>> GetPatientDocumentsAsync(Guid patientId)
    {
        var documents = await Metadata(_context.PatientDocuments.AsNoTracking().Where(d => d.PatientId == patientId))
            .OrderByDescending(d => d.UploadedAt)
            .ToListAsync();
        return documents.Select(d => MapToDto(d)).ToList();
    }

    public async Task<PatientDocumentDto?> GetDocumentByIdAsync(Guid id)
    {
        // Returns null when no document has this id.
        var document = await Metadata(_context.PatientDocuments.AsNoTracking().Where(d => d.Id == id))
            .FirstOrDefaultAsync();
        return document == null ? null : MapToDto(document);
    }

    public async Task<byte[]?> GetDocumentDataAsync(Guid id)
    {
        // Only the FileData column is selected; an unknown id gives null.
        return await _context.PatientDocuments.AsNoTracking()
            .Where(d => d.Id == id)
            .Select(d => d.FileData)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Stores the file under a unique name (a 32-hex-digit prefix before the uploaded name, as
    /// for clinical photos). An unknown category name is filed as Other.
    /// </summary>
    public async Task<PatientDocumentDto> UploadDocumentAsync(DocumentUploadDto dto)
    {
        ArgumentNullException.ThrowIfNull(dto);
        // A missing payload is stored as an empty array, so FileSize is 0.
        var data = dto.FileData ?? Array.Empty<byte>();
        // Directory parts are stripped, so "scans/xray.png" becomes "xray.png"; a blank name
        // becomes "document".
        var fileName = string.IsNullOrWhiteSpace(dto.FileName) ? "document" : Path.GetFileName(dto.FileName);
        var document = new PatientDocument
        {
            PatientId = dto.PatientId,
            ExaminationId = dto.ExaminationId,
            FileName = $"{Guid.NewGuid():N}_{fileName}",
            OriginalFileName = fileName,
            ContentType = string.IsNullOrWhiteSpace(dto.ContentType) ? "application/octet-stream" : dto.ContentType,
            FileSize = data.Length,
            FileData = data,
            Category = ParseCategory(dto.Category),
            Description = dto.Description,
            Tags = dto.Tags,
            UploadedAt = DateTime.Now
        };
        _context.PatientDocuments.Add(document);
        await _context.SaveChangesAsync();
        // The saved entity still holds FileData, but the DTO copies only metadata.
        return MapToDto(document);
    }

    public async Task<PatientDocumentDto?> UpdateDocumentAsync(Guid id, string? description, string? tags)
    {
        // Tracked so the edits save; null arguments clear the description and tags rather than
        // keeping them.
        var document = await _context.PatientDocuments.FirstOrDefaultAsync(d => d.Id == id);
        if (document == null) return null;

        document.Description = description;
        document.Tags = tags;
        document.ModifiedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();
        return MapToDto(document);
    }

    public async Task<bool> DeleteDocumentAsync(Guid id)
    {
        // A hard delete: the row and its bytes are removed together.
        var document = await _context.PatientDocuments.FirstOrDefaultAsync(d => d.Id == id);
        if (document == null) return false;

        _context.PatientDocuments.Remove(document);
        await _context.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Matches the term against the file name, description and tags, ignoring case; a category
    /// name narrows the result.
    /// </summary>
    public async Task<List<PatientDocumentDto>> SearchDocumentsAsync(string searchTerm, string? category = null)
    {
        var query = _context.PatientDocuments.AsNoTracking();
        // A blank term skips the text filter, so only the category, if any, narrows the result.
        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            // Lowercasing both sides makes the match case-insensitive; null description and tags
            // columns are skipped, not matched.
            var term = searchTerm.Trim().ToLower();
            query = query.Where(d => d.OriginalFileName.ToLower().Contains(term)
                || (d.Description != null && d.Description.ToLower().Contains(term))
                || (d.Tags != null && d.Tags.ToLower().Contains(term)));
        }
        // An unparseable category is ignored here, leaving the search unnarrowed, whereas upload
        // files it as Other.
        if (!string.IsNullOrWhiteSpace(category) && Enum.TryParse<DocumentCategory>(category, true, out var parsed))
            query = query.Where(d => d.Category == parsed);

        var documents = await Metadata(query)
            .OrderByDescending(d => d.UploadedAt)
            .ToListAsync();
        // Patient names come from one extra query over the distinct patient ids; a missing patient
        // maps to a null name.
        var patientIds = documents.Select(d => d.PatientId).Distinct().ToList();
        var patientNames = await _context.Set<Patient>().Where(p => patientIds.Contains(p.Id)).ToDictionaryAsync(p => p.Id, p => p.Name);
        return documents.Select(d => MapToDto(d, patientNames.GetValueOrDefault(d.PatientId))).ToList();
    }

    /// <summary>
    /// Returns enum member names without touching the database; ParseCategory accepts these names
    /// in any case.
    /// </summary>
    public Task<List<string>> GetDocumentCategoriesAsync() =>
        Task.FromResult(Enum.GetNames<DocumentCategory>().ToList());

    /// <summary>
    /// IsDefined rejects numeric text that parses to no named member, so "999" is filed as Other,
    /// as is a blank or unknown name.
    /// </summary>
    private static DocumentCategory ParseCategory(string? category) =>
        !string.IsNullOrWhiteSpace(category)
        && Enum.TryParse<DocumentCategory>(category.Trim(), true, out var parsed)
        && Enum.IsDefined(parsed)
            ? parsed
            : DocumentCategory.Other;

    /// <summary>The listing projection, which leaves the file bytes in the database.</summary>
    private static IQueryable<PatientDocument> Metadata(IQueryable<PatientDocument> query) =>
        query.Select(d => new PatientDocument
        {
            Id = d.Id,
            PatientId = d.PatientId,
            ExaminationId = d.ExaminationId,
            FileName = d.FileName,
            OriginalFileName = d.OriginalFileName,
            ContentType = d.ContentType,
            FileSize = d.FileSize,
            Category = d.Category,
            Description = d.Description,
            Tags = d.Tags,
            UploadedAt = d.UploadedAt
        });

    /// <summary>
    /// Category is sent as its enum name; only SearchDocumentsAsync supplies patientName.
    /// </summary>
    private static PatientDocumentDto MapToDto(PatientDocument d, string? patientName = null) => new()
    {
        Id = d.Id,
        PatientId = d.PatientId,
        PatientName = patientName,
        ExaminationId = d.ExaminationId,
        FileName = d.FileName,
        OriginalFileName = d.OriginalFileName,
        ContentType = d.ContentType,
        FileSize = d.FileSize,
        Category = d.Category.ToString(),
        Description = d.Description,
        Tags = d.Tags,
        UploadedAt = d.UploadedAt
    };
}
