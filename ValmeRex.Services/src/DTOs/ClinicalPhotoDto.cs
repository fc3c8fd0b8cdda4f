/*
 * One clinical photo with its metadata, optional links to an examination or another photo, and
 * optionally its raw bytes in FileData. HasImage and FileSize are separate fields, so they are not
 * derived from FileData here.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ClinicalPhotoDto
{
    public string? FileName { get; set; }
    public Guid PatientId { get; set; }
    public string? Description { get; set; }
    public string? PhotoType { get; set; }
    public string? ToothNumber { get; set; }
    public Guid? ExaminationId { get; set; }
    public string? BodyRegion { get; set; }
    public Guid? LinkedPhotoId { get; set; }
    public DateTime CapturedDate { get; set; }
    public Guid? CapturedByEmployeeId { get; set; }
    public Guid Id { get; set; }
    public string? ContentType { get; set; }
    public int FileSize { get; set; }
    public string? CapturedByName { get; set; }
    public string Annotations { get; set; } = string.Empty;
    public bool HasImage { get; set; }
    public byte[]? FileData { get; set; }
}
