/*
 * Categories of quality measure, with explicit values 0 to 4.
 */
namespace ValmeRex.Data.Models;

public enum QualityMeasureType
{
    Preventive = 0,
    ChronicDisease = 1,
    PatientSafety = 2,
    Efficiency = 3,
    PatientExperience = 4
}
