/*
 * Defines the input and output shapes for care episodes. The create/update form carries only
 * editable fields, and the read shape adds derived display data. Type and Status are stored as
 * integers here, so their names are separate strings that the mapping code must fill.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CareEpisodeCreateUpdateDto
{
    public Guid PatientId { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Type { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public decimal GlobalFee { get; set; }
    public string? Notes { get; set; }
    public Guid? Id { get; set; }
}

public class CareEpisodeDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Type { get; set; }
    public string TypeName { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public decimal GlobalFee { get; set; }
    public int Status { get; set; }
    public string StatusName { get; set; } = string.Empty;
    public string? Notes { get; set; }
    /// <summary>
    /// InvoiceCount and TotalBilled are plain figures that the mapper supplies; nothing here
    /// computes them.
    /// </summary>
    public int InvoiceCount { get; set; }
    public decimal TotalBilled { get; set; }
}
