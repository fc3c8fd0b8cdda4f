using ValmeRex.Services.DTOs;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Services;

public static class CallerMatchSummary
{
    /// <summary>
    /// One short line summarising a caller match — the patient's next appointment when
    /// they have one, otherwise when they were last here.
    /// </summary>
    public static string Describe(CallerMatchDto match, IStringLocalizer<AppStrings> localizer, System.Globalization.CultureInfo culture)
    {
        // A start time of exactly midnight is treated as no time set, so a positive booking number
        // is shown after the date instead.
        if (match.UpcomingBookingDate is { } date)
        {
            var parts = date.ToString("ddd d MMM", culture);
            if (match.UpcomingBookingStart is { } start && start.TimeOfDay != TimeSpan.Zero)
            {
                parts += " · " + start.ToString("t", culture);
            }
            else if (match.UpcomingBookingNumber is > 0)
            {
                parts += $" · #{match.UpcomingBookingNumber}";
            }

            return localizer["NextAppointment", parts];
        }

        // Without an upcoming booking, the last visit date is added when known; otherwise only the
        // no-upcoming text is returned.
        return match.LastVisitDate is { } lastVisit
            ? $"{localizer["NoUpcomingAppointment"]} · {localizer["LastVisitOn", lastVisit.ToString("d MMM yyyy", culture)]}"
            : localizer["NoUpcomingAppointment"];
    }
}
