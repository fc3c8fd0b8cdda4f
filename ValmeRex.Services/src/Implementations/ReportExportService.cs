/*
 * Renders four kinds of clinic report as standalone HTML pages: a prescription, a patient visit
 * summary, a daily booking list and monthly statistics. Each export builds its page in one
 * StringBuilder. HtmlHeader opens the document and sets its styles and text direction from the
 * current UI culture. Report sections follow, and most appear only when their data is present.
 * HtmlFooter then closes the document. Labels come from localized resources through T, report text
 * fields are HTML-encoded with Encode, and the result is returned as UTF-8 bytes in an
 * ExportResultDto with a file name, content type and record count.
 */
using System.Globalization;
using System.Net;
using System.Resources;
using System.Text;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class ReportExportService : IReportExportService
{
    /// <summary>
    /// Loaded once per process and shared by every call; lookups read the culture at call time, so
    /// changing CurrentUICulture between exports changes the labels without rebuilding anything.
    /// </summary>
    private static readonly ResourceManager Strings =
        new("ValmeRex.Services.Resources.ExportStrings", typeof(ReportExportService).Assembly);

    /// <summary>
    /// When the lookup returns null, the key itself is shown, so a label with no resource entry
    /// appears as its raw key, for example "DentalStatus_Planned".
    /// </summary>
    private static string T(string key) =>
        Strings.GetString(key, CultureInfo.CurrentUICulture) ?? key;

    /// <summary>
    /// The template is looked up in the UI culture, but its placeholders are filled using
    /// CurrentCulture; for example, a "Tel" template of "Tel: {0}" with "555-0100" yields "Tel:
    /// 555-0100".
    /// </summary>
    private static string T(string key, params object?[] arguments) =>
        string.Format(CultureInfo.CurrentCulture, T(key), arguments);

    // Right-to-left cultures use the Arabic comma as list separator.
    private static string ListSeparator =>
        CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? "، " : ", ";

    /// <summary>
    /// Sections are appended in a fixed order: header, patient info, optional vitals, diagnoses,
    /// dental work, prescriptions, follow-up, then signature. RecordCount counts only prescription
    /// rows.
    /// </summary>
    public ExportResultDto ExportPrescriptionReport(PrescriptionReportDto report)
    {
        var sb = new StringBuilder();
        // The title is passed raw because HtmlHeader encodes it for the title element.
        sb.Append(HtmlHeader(T("Prescription") + " - " + report.PatientName));

        sb.Append("<div class='header'>");
        sb.Append($"<h1>{Encode(report.ClinicName)}</h1>");
        if (!string.IsNullOrEmpty(report.ClinicAddress))
            sb.Append($"<p>{Encode(report.ClinicAddress)}</p>");
        if (!string.IsNullOrEmpty(report.ClinicPhone))
            sb.Append($"<p>{Encode(T("Tel", report.ClinicPhone))}</p>");
        sb.Append($"<p class='date'>{Encode(T("DateLine",
            report.ExaminationDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)))}</p>");
        sb.Append("</div>");

        sb.Append("<div class='section'>");
        sb.Append($"<h2>{T("PatientInformation")}</h2>");
        sb.Append("<table class='info-table'>");
        sb.Append($"<tr><td><strong>{T("PatientLabel")}</strong></td><td>{Encode(report.PatientName)}</td>");
        sb.Append($"<td><strong>{T("AgeLabel")}</strong></td><td>{Encode(T("AgeYears", report.PatientAge))}</td></tr>");
        sb.Append($"<tr><td><strong>{T("CodeLabel")}</strong></td><td>{Encode(report.PatientCode)}</td>");
        // A non-null gender string is used as a resource key, so stored values such as "Male" are
        // localized; if a value has no entry, it appears as stored.
        sb.Append($"<td><strong>{T("GenderLabel")}</strong></td><td>{Encode(report.PatientGender == null ? T("NotAvailable") : T(report.PatientGender))}</td></tr>");
        sb.Append("</table>");
        sb.Append("</div>");

        // The vitals block appears only if at least one of temperature, weight or systolic
        // pressure is positive; zero is treated as not recorded. Diastolic pressure alone never
        // triggers it.
        if (report.Temperature > 0 || report.Weight > 0 || report.BloodPressureHigh > 0)
        {
            sb.Append("<div class='section'>");
            sb.Append($"<h2>{T("VitalSigns")}</h2>");
            sb.Append("<div class='chips'>");
            if (report.Temperature > 0)
                sb.Append($"<span class='chip'>{Encode(T("Temperature", report.Temperature.ToString("F1", CultureInfo.CurrentCulture)))}</span>");
            if (report.Weight > 0)
                sb.Append($"<span class='chip'>{Encode(T("Weight", report.Weight))}</span>");
            if (report.BloodPressureHigh > 0)
                sb.Append($"<span class='chip'><bdi>{Encode(T("BloodPressure", report.BloodPressureHigh, report.BloodPressureLow))}</bdi></span>");
            sb.Append("</div></div>");
        }

        if (report.Diagnoses.Count > 0)
        {
            sb.Append("<div class='section'>");
            sb.Append($"<h2>{T("Diagnosis")}</h2>");
            sb.Append($"<p>{Encode(string.Join(ListSeparator, report.Diagnoses))}</p>");
            sb.Append("</div>");
        }

        if (report.DentalProcedures.Count > 0)
        {
            sb.Append("<div class='section'>");
            sb.Append($"<h2>{T("DentalWork")}</h2>");
            sb.Append("<table class='data-table'>");
            sb.Append($"<thead><tr><th>{T("Tooth")}</th><th>{T("Procedure")}</th><th>{T("Status")}</th></tr></thead>");
            sb.Append("<tbody>");
            foreach (var procedure in report.DentalProcedures)
            {
                // The tooth label is forced left-to-right so tooth codes keep their character
                // order on RTL pages.
                sb.Append($"<tr><td dir='ltr'>{Encode(procedure.ToothLabel)}</td><td>{Encode(procedure.ProcedureName)}</td>");
                // The status is turned into a composite resource key, so every status value needs
                // a matching "DentalStatus_" entry or the raw key is shown.
                sb.Append($"<td>{Encode(T($"DentalStatus_{procedure.Status}"))}</td></tr>");
            }
            sb.Append("</tbody></table></div>");
        }

        if (report.Prescriptions.Count > 0)
        {
            sb.Append("<div class='section'>");
            sb.Append($"<h2>{T("Prescriptions")}</h2>");
            sb.Append("<table class='data-table'>");
            sb.Append($"<thead><tr><th>#</th><th>{T("Medication")}</th><th>{T("Dosage")}</th><th>{T("Duration")}</th><th>{T("Notes")}</th></tr></thead>");
            sb.Append("<tbody>");
            // An index loop is used so the first column shows 1-based numbering: the first
            // prescription is row 1.
            for (int i = 0; i < report.Prescriptions.Count; i++)
            {
                var rx = report.Prescriptions[i];
                sb.Append($"<tr><td>{i + 1}</td><td>{Encode(rx.MedicationName)}</td>");
                // A missing dosage or note is shown as "-" so that the cell is never empty.
                sb.Append($"<td>{Encode(rx.Dosage ?? "-")}</td><td>{Encode(T("DurationDays", rx.Duration))}</td>");
                sb.Append($"<td>{Encode(rx.Notes ?? "-")}</td></tr>");
            }
            sb.Append("</tbody></table></div>");
        }

        // A follow-up date is shown only alongside a positive day count; a date with FollowUpDays
        // of zero is not rendered.
        if (report.FollowUpDays > 0)
        {
            sb.Append("<div class='follow-up'>");
            sb.Append($"<p>{Encode(T("FollowUpAfter", report.FollowUpDays))}");
            if (report.FollowUpDate.HasValue)
                sb.Append($" ({report.FollowUpDate.Value:dd/MM/yyyy})");
            sb.Append("</p></div>");
        }

        sb.Append("<div class='signature'>");
        sb.Append("<p>_______________________</p>");
        sb.Append($"<p>{Encode(T("DoctorSignature"))}</p>");
        sb.Append("</div>");

        sb.Append(HtmlFooter());

        // The sanitized name goes into the file name; for example, "Ann Lee" examined on
        // 2024-03-05 gives "Prescription_AnnLee_20240305.html".
        var fileName = SanitizeFileName(report.PatientName);
        return new ExportResultDto
        {
            Data = Encoding.UTF8.GetBytes(sb.ToString()),
            FileName = $"Prescription_{fileName}_{report.ExaminationDate:yyyyMMdd}.html",
            ContentType = "text/html",
            RecordCount = report.Prescriptions.Count
        };
    }

    /// <summary>
    /// RecordCount is the number of visits. The file name carries the export day, taken from the
    /// local clock, rather than a visit date.
    /// </summary>
    public ExportResultDto ExportPatientVisitSummary(PatientVisitSummaryDto report)
    {
        var sb = new StringBuilder();
        sb.Append(HtmlHeader(T("VisitSummary") + " - " + report.PatientName));

        sb.Append("<div class='header'>");
        sb.Append($"<h1>{T("PatientVisitSummary")}</h1>");
        sb.Append("</div>");

        sb.Append("<div class='section'>");
        sb.Append($"<h2>{T("PatientInformation")}</h2>");
        sb.Append("<table class='info-table'>");
        sb.Append($"<tr><td><strong>{T("NameLabel")}</strong></td><td>{Encode(report.PatientName)}</td>");
        sb.Append($"<td><strong>{T("AgeLabel")}</strong></td><td>{Encode(T("AgeYears", report.PatientAge))}</td></tr>");
        sb.Append($"<tr><td><strong>{T("CodeLabel")}</strong></td><td>{Encode(report.PatientCode)}</td>");
        sb.Append($"<td><strong>{T("GenderLabel")}</strong></td><td>{Encode(report.PatientGender == null ? T("NotAvailable") : T(report.PatientGender))}</td></tr>");
        sb.Append("</table>");
        sb.Append("</div>");

        if (report.ChronicConditions.Count > 0)
        {
            sb.Append("<div class='section'>");
            sb.Append($"<h2>{T("ChronicConditions")}</h2>");
            sb.Append($"<p>{Encode(string.Join(ListSeparator, report.ChronicConditions))}</p>");
            sb.Append("</div>");
        }

        sb.Append("<div class='section'>");
        // The heading template receives the visit count, so an empty history still shows its
        // heading with 0 before the "NoVisits" message.
        sb.Append($"<h2>{Encode(T("VisitHistory", report.Visits.Count))}</h2>");

        if (report.Visits.Count > 0)
        {
            sb.Append("<table class='data-table'>");
            sb.Append($"<thead><tr><th>{T("Date")}</th><th>{T("Diagnoses")}</th><th>{T("Medications")}</th><th>{T("Notes")}</th></tr></thead>");
            sb.Append("<tbody>");
            foreach (var visit in report.Visits)
            {
                // No culture is passed here, so the date uses the current culture's separator and
                // calendar.
                sb.Append($"<tr><td>{visit.Date:dd/MM/yyyy}</td>");
                // Each visit's diagnosis and medication lists are joined with the
                // culture-dependent separator; an empty list gives an empty cell.
                sb.Append($"<td>{Encode(string.Join(ListSeparator, visit.Diagnoses))}</td>");
                sb.Append($"<td>{Encode(string.Join(ListSeparator, visit.Medications))}</td>");
                sb.Append($"<td>{Encode(visit.Notes ?? "-")}</td></tr>");
            }
            sb.Append("</tbody></table>");
        }
        else
        {
            sb.Append($"<p class='empty'>{T("NoVisits")}</p>");
        }
        sb.Append("</div>");

        sb.Append(HtmlFooter());

        var fileName = SanitizeFileName(report.PatientName);
        return new ExportResultDto
        {
            Data = Encoding.UTF8.GetBytes(sb.ToString()),
            FileName = $"VisitSummary_{fileName}_{DateTime.Now:yyyyMMdd}.html",
            ContentType = "text/html",
            RecordCount = report.Visits.Count
        };
    }

    /// <summary>
    /// The four stat cards come straight from the DTO's counts and are not recomputed from
    /// Bookings, so they can differ from the number of table rows.
    /// </summary>
    public ExportResultDto ExportDailyBookingReport(DailyBookingReportDto report)
    {
        var sb = new StringBuilder();
        sb.Append(HtmlHeader($"{T("DailyBookingReport")} - {report.ReportDate:dd/MM/yyyy}"));

        sb.Append("<div class='header'>");
        sb.Append($"<h1>{Encode(report.ClinicName)} - {T("DailyReport")}</h1>");
        // "D" is the current culture's long date pattern, so the weekday and month names follow
        // CurrentCulture.
        sb.Append($"<p class='date'>{report.ReportDate:D}</p>");
        sb.Append("</div>");

        sb.Append("<div class='stats-grid'>");
        sb.Append(StatCard(T("Total"), report.TotalBookings.ToString(), "#1976d2"));
        sb.Append(StatCard(T("Completed"), report.CompletedCount.ToString(), "#2e7d32"));
        sb.Append(StatCard(T("Pending"), report.PendingCount.ToString(), "#ed6c02"));
        sb.Append(StatCard(T("Absent"), report.AbsentCount.ToString(), "#d32f2f"));
        sb.Append("</div>");

        if (report.Bookings.Count > 0)
        {
            sb.Append("<div class='section'>");
            sb.Append($"<h2>{T("BookingDetails")}</h2>");
            sb.Append("<table class='data-table'>");
            sb.Append($"<thead><tr><th>{T("QueueNumber")}</th><th>{T("PatientCode")}</th><th>{T("PatientName")}</th><th>{T("Phone")}</th><th>{T("Status")}</th></tr></thead>");
            sb.Append("<tbody>");
            foreach (var booking in report.Bookings)
            {
                // Only the exact, case-sensitive values "Completed" and "Absent" get success and
                // error styling; every other status, including unexpected ones, falls back to the
                // warning style.
                var statusClass = booking.Status == "Completed" ? "status-success"
                    : booking.Status == "Absent" ? "status-error" : "status-warning";
                sb.Append($"<tr><td>{booking.QueueNumber}</td><td>{Encode(booking.PatientCode)}</td>");
                // bdi with ltr keeps phone numbers and their "+" or "-" characters in reading
                // order on RTL pages.
                sb.Append($"<td>{Encode(booking.PatientName)}</td><td><bdi dir='ltr'>{Encode(booking.PatientPhone ?? "-")}</bdi></td>");
                // The status string is used as a resource key for display, while the unlocalized
                // value drives the CSS class.
                sb.Append($"<td><span class='{statusClass}'>{Encode(T(booking.Status))}</span></td></tr>");
            }
            sb.Append("</tbody></table></div>");
        }

        sb.Append(HtmlFooter());

        return new ExportResultDto
        {
            Data = Encoding.UTF8.GetBytes(sb.ToString()),
            FileName = $"DailyBookings_{report.ReportDate:yyyyMMdd}.html",
            ContentType = "text/html",
            RecordCount = report.Bookings.Count
        };
    }

    /// <summary>
    /// RecordCount here is TotalBookings rather than the number of rows in any table.
    /// </summary>
    public ExportResultDto ExportMonthlyStatsReport(MonthlyStatsReportDto report)
    {
        var sb = new StringBuilder();
        sb.Append(HtmlHeader($"{T("MonthlyReport")} - {report.MonthName} {report.Year}"));

        sb.Append("<div class='header'>");
        sb.Append($"<h1>{Encode(report.ClinicName)} - {T("MonthlyReport")}</h1>");
        sb.Append($"<p class='date'>{Encode(report.MonthName)} {report.Year}</p>");
        sb.Append("</div>");

        // The rate is examinations as a percentage of bookings, with one decimal place; for
        // example, 45 of 60 gives "75.0". Zero bookings is short-circuited to "0.0" instead of
        // dividing.
        var completionRate = report.TotalBookings > 0
            ? (report.TotalExaminations * 100.0 / report.TotalBookings).ToString("F1")
            : "0.0";

        sb.Append("<div class='stats-grid'>");
        sb.Append(StatCard(T("TotalPatients"), report.TotalPatients.ToString(), "#1976d2"));
        sb.Append(StatCard(T("NewThisMonth"), report.NewPatients.ToString(), "#2e7d32"));
        sb.Append(StatCard(T("TotalBookings"), report.TotalBookings.ToString(), "#9c27b0"));
        sb.Append("</div>");
        sb.Append("<div class='stats-grid'>");
        sb.Append(StatCard(T("Examinations"), report.TotalExaminations.ToString(), "#0288d1"));
        sb.Append(StatCard(T("Absent"), report.AbsentCount.ToString(), "#d32f2f"));
        sb.Append(StatCard(T("CompletionRate"), completionRate + "%", "#ed6c02"));
        sb.Append("</div>");

        if (report.TopDiagnoses.Count > 0)
        {
            sb.Append("<div class='section'>");
            sb.Append($"<h2>{T("TopDiagnoses")}</h2>");
            sb.Append("<table class='data-table'>");
            sb.Append($"<thead><tr><th>{T("Diagnosis")}</th><th>{T("Count")}</th></tr></thead>");
            sb.Append("<tbody>");
            // Only the first ten entries in the collection's own enumeration order are listed; no
            // sorting happens here.
            foreach (var diag in report.TopDiagnoses.Take(10))
                sb.Append($"<tr><td>{Encode(diag.Key)}</td><td>{diag.Value}</td></tr>");
            sb.Append("</tbody></table></div>");
        }

        if (report.TopMedications.Count > 0)
        {
            sb.Append("<div class='section'>");
            sb.Append($"<h2>{T("TopMedications")}</h2>");
            sb.Append("<table class='data-table'>");
            sb.Append($"<thead><tr><th>{T("Medication")}</th><th>{T("Count")}</th></tr></thead>");
            sb.Append("<tbody>");
            foreach (var med in report.TopMedications.Take(10))
                sb.Append($"<tr><td>{Encode(med.Key)}</td><td>{med.Value}</td></tr>");
            sb.Append("</tbody></table></div>");
        }

        if (report.DailyStats.Count > 0)
        {
            sb.Append("<div class='section'>");
            sb.Append($"<h2>{T("DailyBreakdown")}</h2>");
            sb.Append("<table class='data-table'>");
            sb.Append($"<thead><tr><th>{T("Date")}</th><th>{T("Bookings")}</th><th>{T("Examinations")}</th><th>{T("NewPatients")}</th></tr></thead>");
            sb.Append("<tbody>");
            foreach (var stat in report.DailyStats)
            {
                sb.Append($"<tr><td>{stat.Date:dd/MM/yyyy}</td><td>{stat.Bookings}</td><td>{stat.Examinations}</td><td>{stat.NewPatients}</td></tr>");
            }
            sb.Append("</tbody></table></div>");
        }

        sb.Append(HtmlFooter());

        return new ExportResultDto
        {
            Data = Encoding.UTF8.GetBytes(sb.ToString()),
            FileName = $"MonthlyStats_{report.Year}_{report.Month:D2}.html",
            ContentType = "text/html",
            RecordCount = report.TotalBookings
        };
    }

    /// <summary>
    /// The label is encoded, but value and color are inserted as given; callers pass formatted
    /// numbers and fixed hex colors.
    /// </summary>
    private static string StatCard(string label, string value, string color) =>
        $"<div class='stat-card'><div class='stat-value' style='color:{color}'>{value}</div><div class='stat-label'>{Encode(label)}</div></div>";

    /// <summary>
    /// Escapes &lt;, &gt;, &amp;, quotes and apostrophes, so values can be placed both in element
    /// text and in the single-quoted attributes used here.
    /// </summary>
    private static string Encode(string value) => WebUtility.HtmlEncode(value);

    /// <summary>
    /// Removes the platform's invalid file-name characters and spaces; for example, "Ann Lee/Jr"
    /// becomes "AnnLeeJr" on systems where "/" is invalid. If nothing is left, as with an all-space
    /// name, the fallback is "report".
    /// </summary>
    private static string SanitizeFileName(string name)
    {
        var invalid = System.IO.Path.GetInvalidFileNameChars();
        var sb = new StringBuilder(name.Length);
        foreach (var ch in name)
        {
            if (Array.IndexOf(invalid, ch) < 0 && ch != ' ')
                sb.Append(ch);
        }
        // The fallback keeps file names such as "Prescription__20240305.html" from having an empty
        // name segment.
        return sb.Length > 0 ? sb.ToString() : "report";
    }

    // lang and dir follow the app's current UI culture so exported
    // HTML renders with the correct text direction.
    private static string HtmlHeader(string title) => $@"<!DOCTYPE html>
<html lang=""{CultureInfo.CurrentUICulture.TwoLetterISOLanguageName}"" dir=""{(CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? "rtl" : "ltr")}"">
<head>
<meta charset=""utf-8"" />
<title>{Encode(title)}</title>
<style>
* {{ margin: 0; padding: 0; box-sizing: border-box; }}
body {{ font-family: 'Segoe UI', Roboto, Arial, sans-serif; color: #333; padding: 24px; background: #fff; max-width: 900px; margin: 0 auto; }}
.header {{ text-align: center; margin-bottom: 24px; padding-bottom: 16px; border-bottom: 2px solid #1976d2; }}
.header h1 {{ color: #1976d2; font-size: 22px; margin-bottom: 4px; }}
.header .date {{ color: #666; font-size: 14px; }}
.section {{ margin-bottom: 20px; }}
.section h2 {{ color: #1976d2; font-size: 16px; margin-bottom: 10px; padding-bottom: 4px; border-bottom: 1px solid #e0e0e0; }}
.info-table {{ width: 100%; border-collapse: collapse; }}
.info-table td {{ padding: 6px 12px; font-size: 14px; }}
.data-table {{ width: 100%; border-collapse: collapse; font-size: 13px; }}
.data-table th {{ background: #f5f5f5; color: #333; padding: 8px 12px; text-align: start; border: 1px solid #e0e0e0; }}
.data-table td {{ padding: 6px 12px; border: 1px solid #e0e0e0; }}
.data-table tbody tr:nth-child(even) {{ background: #fafafa; }}
.chips {{ display: flex; gap: 8px; flex-wrap: wrap; }}
.chip {{ background: #e3f2fd; color: #1565c0; padding: 4px 12px; border-radius: 12px; font-size: 13px; }}
.stats-grid {{ display: grid; grid-template-columns: repeat(auto-fit, minmax(140px, 1fr)); gap: 12px; margin-bottom: 20px; }}
.stat-card {{ text-align: center; padding: 16px; border: 1px solid #e0e0e0; border-radius: 8px; background: #fafafa; }}
.stat-value {{ font-size: 28px; font-weight: 700; }}
.stat-label {{ font-size: 12px; color: #666; margin-top: 4px; }}
.status-success {{ color: #2e7d32; font-weight: 600; }}
.status-warning {{ color: #ed6c02; font-weight: 600; }}
.status-error {{ color: #d32f2f; font-weight: 600; }}
.follow-up {{ background: #e3f2fd; padding: 12px 16px; border-radius: 4px; margin: 16px 0; border-inline-start: 4px solid #1976d2; }}
.signature {{ text-align: end; margin-top: 40px; color: #666; }}
.empty {{ color: #999; font-style: italic; }}
.footer {{ text-align: center; margin-top: 30px; padding-top: 12px; border-top: 1px solid #e0e0e0; color: #999; font-size: 11px; }}
@media print {{ body {{ padding: 12px; }} .stats-grid {{ break-inside: avoid; }} }}
</style>
</head>
<body>
";

    /// <summary>
    /// Closes the body and html elements that HtmlHeader opened, so it must be appended last. The
    /// timestamp uses the local clock and the invariant format, for example "05/03/2024 14:30".
    /// </summary>
    private static string HtmlFooter() => "<div class='footer'>" +
        Encode(T("GeneratedOn", DateTime.Now.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture))) +
        "</div></body></html>";
}
