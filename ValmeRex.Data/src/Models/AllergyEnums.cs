/*
 * Allergy types, severity grades and allergen categories.
 */
namespace ValmeRex.Data.Models;

public enum AllergyType
{
    Drug,
    Food,
    Environmental,
    Latex,
    Other,
}

public enum AllergySeverity
{
    Mild,
    Moderate,
    Severe,
    LifeThreatening,
    Unknown,
}

public enum AllergenCategory
{
    /// <summary>
    /// Drug through Latex match AllergyType's numbers 0 to 3, but Other is 99 here and 4 there.
    /// </summary>
    Drug   = 0,
    Food   = 1,
    Environmental = 2,
    Latex  = 3,
    Other  = 99,
}
