/*
 * Shapes for a patient loyalty program: an account with point totals, a tier string and recent
 * transactions; a transaction record; a create shape that can link an invoice or booking; and a
 * tier configuration with thresholds and rates. Points are ints, while discount and multiplier are
 * decimals.
 */
namespace ValmeRex.Services.DTOs;

public class LoyaltyAccountDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public int TotalPoints { get; set; }
    /// <summary>
    /// TotalPoints and AvailablePoints are stored separately; nothing in this type derives one from
    /// the other.
    /// </summary>
    public int AvailablePoints { get; set; }
    public string Tier { get; set; } = string.Empty;
    public DateTime EnrolledDate { get; set; }
    public DateTime? LastActivityDate { get; set; }
    public bool IsActive { get; set; }
    public List<LoyaltyTransactionDto> RecentTransactions { get; set; } = new();
}

public class LoyaltyTransactionDto
{
    public Guid Id { get; set; }
    public Guid LoyaltyAccountId { get; set; }
    public string Type { get; set; } = string.Empty;
    public int Points { get; set; }
    public string? Description { get; set; }
    public DateTime TransactionDate { get; set; }
    public string? ReferenceCode { get; set; }
}

public class LoyaltyTransactionCreateDto
{
    public Guid LoyaltyAccountId { get; set; }
    /// <summary>
    /// Nullable here, unlike the non-null Type on the read shape.
    /// </summary>
    public string? Type { get; set; }
    public int Points { get; set; }
    public string? Description { get; set; }
    public Guid? InvoiceId { get; set; }
    public Guid? BookingId { get; set; }
}

public class LoyaltyTierConfigDto
{
    public Guid Id { get; set; }
    public string Tier { get; set; } = string.Empty;
    public int MinPoints { get; set; }
    public decimal DiscountPercentage { get; set; }
    public decimal PointsMultiplier { get; set; }
    public string? Benefits { get; set; }
    public string? Description { get; set; }
}
