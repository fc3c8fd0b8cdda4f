/*
 * A vaccine definition with a dose count, the spacing between doses in days, an allowed age range
 * in months, and its schedules. Two read-only aliases expose the dose fields under other names.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ValmeRex.Data.Models;

public class Vaccine : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string? Code { get; set; }
    public string? Description { get; set; }
    public string? Manufacturer { get; set; }
    /// <summary>
    /// StandardDoses starts at 1, so a new vaccine has a single dose unless set otherwise.
    /// </summary>
    public int StandardDoses { get; set; } = 1;
    public int? DaysBetweenDoses { get; set; }
    public int? MinAgeMonths { get; set; }
    public int? MaxAgeMonths { get; set; }
    public string? TargetDisease { get; set; }
    public bool IsActive { get; set; } = true;

    public virtual ICollection<VaccinationSchedule> Schedules { get; set; } = new List<VaccinationSchedule>();

    /// <summary>Read-side name of StandardDoses.</summary>
    [NotMapped]
    public int DoseCount => StandardDoses;

    /// <summary>Read-side name of DaysBetweenDoses.</summary>
    [NotMapped]
    public int? IntervalDays => DaysBetweenDoses;
}
