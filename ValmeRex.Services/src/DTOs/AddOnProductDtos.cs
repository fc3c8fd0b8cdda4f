/*
 * Two shapes of an add-on product: one for create and update input, and one for reading back with
 * its code and module list.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class AddOnProductCreateUpdateDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Prices are int here but decimal in AddOnProductDto. Currency and the price ids are nullable
    /// here, whereas the read shape defaults them to empty strings.
    /// </summary>
    public int MonthlyPrice { get; set; }
    public int AnnualPrice { get; set; }
    public string? Description { get; set; }
    public string? Currency { get; set; }
    public string? StripePriceIdMonthly { get; set; }
    public string? StripePriceIdAnnual { get; set; }
    /// <summary>
    /// IsActive has no initializer, so an object built without setting it is inactive.
    /// </summary>
    public bool IsActive { get; set; }
}

public class AddOnProductDto
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public decimal MonthlyPrice { get; set; }
    public decimal AnnualPrice { get; set; }
    public string Currency { get; set; } = string.Empty;
    public string StripePriceIdMonthly { get; set; } = string.Empty;
    public string StripePriceIdAnnual { get; set; } = string.Empty;
    public List<string> Modules { get; set; } = new();
    public bool IsActive { get; set; }
}
