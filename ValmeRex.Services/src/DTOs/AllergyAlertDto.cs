/*
 * Pairs a drug name with an allergen name, reaction and severity. Severity is plain text rather
 * than an enum, and only Reaction may be null.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class AllergyAlertDto
{
    public string DrugName { get; set; } = string.Empty;
    public string AllergenName { get; set; } = string.Empty;
    public string? Reaction { get; set; }
    public string Severity { get; set; } = string.Empty;
}
