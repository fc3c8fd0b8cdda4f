using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class TreatmentPlanDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? DoctorEmployeeId { get; set; }
    public string? DoctorName { get; set; }
    public string Title { get; set; } = string.Empty;
    public TreatmentPlanStatus Status { get; set; }
    public string? Notes { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? PresentedAt { get; set; }
    public DateTime? AcceptedAt { get; set; }
    public string? ChosenOption { get; set; }
    public List<TreatmentPlanItemDto> Items { get; set; } = new();

    /// <summary>The alternative option letters used by the items, in order; empty when the plan has no alternatives.</summary>
    public List<string> Options => Items.Select(i => i.Option).OfType<string>().Distinct().OrderBy(o => o).ToList();

    /// <summary>
    /// Net total (price less discount) of the items that apply under an option: the common items
    /// plus those of the option. Null gives the common items only, which is every item when the
    /// plan has no alternatives.
    /// </summary>
    public decimal TotalFor(string? option) =>
        Items.Where(i => i.Option is null || i.Option == option).Sum(i => i.Price - i.Discount);
}

public class TreatmentPlanItemDto
{
    public Guid? Id { get; set; }
    public int Phase { get; set; } = 1;
    /// <summary>Null for an item common to all options, else the option letter.</summary>
    public string? Option { get; set; }
    public string? ToothNumber { get; set; }
    public string? Surfaces { get; set; }
    public Guid? MedicalServiceId { get; set; }
    public string? Code { get; set; }
    public string Description { get; set; } = string.Empty;
    public decimal Price { get; set; }
    public decimal Discount { get; set; }
    public Guid? DentalProcedureId { get; set; }

    /// <summary>Price less discount.</summary>
    public decimal Total => Price - Discount;
}

public class TreatmentPlanSaveDto
{
    public Guid? Id { get; set; }
    public Guid PatientId { get; set; }
    public Guid? DoctorEmployeeId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public List<TreatmentPlanItemDto> Items { get; set; } = new();
}
