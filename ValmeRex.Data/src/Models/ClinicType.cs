/*
 * Lists clinic specialties as an enum with implicit values.
 */
namespace ValmeRex.Data.Models;

public enum ClinicType
{
    GeneralPractice,
    Dental,
    Ophthalmology,
    Dermatology,
    Orthopedic,
    Pediatric,
    ObGyn,
    Cardiology,
    Psychiatry,
    ENT,
    Radiology,
    Urology,
    Neurology,
    Pulmonology,
    Gastroenterology,
    Endocrinology,
    Rheumatology,
    Oncology,
    /// <summary>
    /// Custom is 99; Oncology is 17, leaving 18–98 unused.
    /// </summary>
    Custom = 99,
    /// <summary>
    /// Pharmacy follows Custom, so it is 100 and HomeCare is 101, and adding a member after Custom
    /// shifts both.
    /// </summary>
    Pharmacy,
    HomeCare
}
