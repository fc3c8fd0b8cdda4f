/*
 * Service packages sold as bundles of medical services, and each patient's purchase of one.
 * PatientPackageDto exposes paired alias properties over shared storage, and derives used and
 * remaining session counts from one another.
 */
namespace ValmeRex.Services.DTOs;

public class ServicePackageDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public decimal Price { get; set; }
    /// <summary>
    /// Nullable, so a package can have no earlier price to show.
    /// </summary>
    public decimal? OriginalPrice { get; set; }
    public int TotalSessions { get; set; }
    public int ValidityDays { get; set; } = 365;
    public bool IsActive { get; set; } = true;
    public string? Category { get; set; }
    public List<ServicePackageItemDto> Items { get; set; } = new();
}

public class ServicePackageItemDto
{
    public Guid Id { get; set; }
    public Guid MedicalServiceId { get; set; }
    public string? MedicalServiceName { get; set; }
    public int Quantity { get; set; } = 1;
}

public class PatientPackageDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid ServicePackageId { get; set; }
    /// <summary>
    /// PackageId reads and writes ServicePackageId, so either name fills the same value.
    /// </summary>
    public Guid PackageId { get => ServicePackageId; set => ServicePackageId = value; }
    public string? PackageName { get; set; }
    public DateTime PurchaseDate { get; set; }
    public DateTime? ExpiryDate { get; set; }
    /// <summary>
    /// Null until SessionsUsed or UsedSessions is assigned.
    /// </summary>
    private int? _sessionsUsed;
    /// <summary>
    /// Sessions used: the value a mapping sets, otherwise TotalSessions less RemainingSessions.
    /// </summary>
    public int SessionsUsed { get => _sessionsUsed ?? TotalSessions - RemainingSessions; set => _sessionsUsed = value; }
    /// <summary>
    /// UsedSessions is an alias of SessionsUsed and shares its backing field.
    /// </summary>
    public int UsedSessions { get => SessionsUsed; set => SessionsUsed = value; }
    public int TotalSessions { get; set; }
    public int RemainingSessions { get; set; }
    /// <summary>
    /// A positive RemainingSessions is returned as is. Otherwise the result is TotalSessions less
    /// SessionsUsed. With Total 10, Remaining 3, the result is 3. With Remaining 0 and SessionsUsed
    /// set to 4, the result is 10 - 4 = 6. With Remaining 0 and SessionsUsed never set,
    /// SessionsUsed itself is 10 - 0 = 10, so the result is 0.
    /// </summary>
    public int SessionsRemaining => RemainingSessions > 0 ? RemainingSessions : TotalSessions - SessionsUsed;
    /// <summary>
    /// Status is a plain int with a separately stored StatusName, unlike the enum-backed status
    /// names elsewhere.
    /// </summary>
    public int Status { get; set; }
    public string? StatusName { get; set; }
    public string? Notes { get; set; }
}

public class PatientPackageCreateDto
{
    public Guid PatientId { get; set; }
    public Guid ServicePackageId { get; set; }
    /// <summary>
    /// Alias of ServicePackageId, as on PatientPackageDto.
    /// </summary>
    public Guid PackageId { get => ServicePackageId; set => ServicePackageId = value; }
    public string? Notes { get; set; }
}
