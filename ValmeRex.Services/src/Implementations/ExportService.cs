/*
 * Builds CSV files from ServerDbContext for five kinds of record. Each kind has a static column
 * catalog that pairs a column name with a function reading the value from an entity. Each Export
 * method loads rows with the navigations its catalog reads, applies the optional date range to
 * that kind's date, orders the rows and passes them to ToCsv with the catalog. ToCsv picks the
 * columns, formats each value with Format, quotes it with Escape, and returns the bytes with a
 * byte order mark, a timestamped file name and the row count. GetAvailableColumnsAsync lists each
 * catalog's column names under the keys that ToCsv uses in file names.
 */
using System.Globalization;
using System.Text;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Exports the clinic's patients, bookings, examinations, invoices and inventory as CSV. Each
/// entity type has a fixed set of named columns; a request picks among them, in the catalog's
/// order, and unknown names are ignored. The date range filters on each type's own date.
/// </summary>
public class ExportService : IExportService
{
    private const string CsvContentType = "text/csv";

    /// <summary>
    /// Catalog order is the CSV column order. Navigation values such as Gender need a matching
    /// Include in the query, or the cell is empty.
    /// </summary>
    private static readonly IReadOnlyList<(string Name, Func<Patient, object?> Value)> PatientColumns =
    [
        ("Code", p => p.Code),
        ("Name", p => p.Name),
        ("Gender", p => p.Gender?.Name),
        ("BirthDate", p => p.BirthDate),
        ("Age", p => p.Age),
        ("Phone", p => p.Phone01),
        ("Phone2", p => p.Phone02),
        ("Phone3", p => p.Phone03),
        ("Email", p => p.Email),
        ("Address", p => p.Address),
        ("CreateDate", p => p.CreateDate)
    ];

    /// <summary>
    /// IsExamined is tested first, so a booking flagged both examined and absent is exported as
    /// "Completed".
    /// </summary>
    private static readonly IReadOnlyList<(string Name, Func<Booking, object?> Value)> BookingColumns =
    [
        ("Date", b => b.Date),
        ("Number", b => b.Number),
        ("PatientCode", b => b.Patient?.Code),
        ("PatientName", b => b.Patient?.Name),
        ("PatientPhone", b => b.Patient?.Phone01),
        ("BookingType", b => b.BookingType),
        ("StartTime", b => b.StartDate),
        ("EndTime", b => b.EndDate),
        ("Status", b => b.IsExamined ? "Completed" : b.IsAbsent ? "Absent" : "Pending"),
        ("Doctor", b => b.Doctor?.Name),
        ("Resource", b => b.Resource?.Name)
    ];

    /// <summary>
    /// Diagnoses and medications are joined with "; " and entries with a null navigation are
    /// skipped; blood pressure is written only when the high value is above 0, so 120 and 80 give
    /// "120/80", while 0 gives an empty cell.
    /// </summary>
    private static readonly IReadOnlyList<(string Name, Func<Examination, object?> Value)> ExaminationColumns =
    [
        ("Date", e => e.Date),
        ("PatientCode", e => e.Booking?.Patient?.Code),
        ("PatientName", e => e.Booking?.Patient?.Name),
        ("Diagnoses", e => string.Join("; ", e.Diagnoses.Where(d => d.Diagnosis != null).Select(d => d.Diagnosis!.Name))),
        ("Medications", e => string.Join("; ", e.Prescriptions.Where(p => p.Medication != null).Select(p => p.Medication!.Name))),
        ("Temperature", e => e.Temperature),
        ("Weight", e => e.Weight),
        ("BloodPressure", e => e.BloodPressureHigh > 0 ? $"{e.BloodPressureHigh}/{e.BloodPressureLow}" : null),
        ("HeartRate", e => e.HeartRate),
        ("SpO2", e => e.SpO2),
        ("Subjective", e => e.SubjectiveData),
        ("Objective", e => e.ObjectiveData),
        ("FollowUpDays", e => e.FollowUpPeriod)
    ];

    /// <summary>
    /// Balance is computed and not stored; for example, total 500 and paid 200 give 300.
    /// </summary>
    private static readonly IReadOnlyList<(string Name, Func<Invoice, object?> Value)> InvoiceColumns =
    [
        ("InvoiceNumber", i => i.InvoiceNumber),
        ("InvoiceDate", i => i.InvoiceDate),
        ("DueDate", i => i.DueDate),
        ("PatientCode", i => i.Patient?.Code),
        ("PatientName", i => i.Patient?.Name),
        ("Subtotal", i => i.Subtotal),
        ("Discount", i => i.DiscountAmount),
        ("Tax", i => i.TaxAmount),
        ("Total", i => i.TotalAmount),
        ("Paid", i => i.PaidAmount),
        ("Balance", i => i.TotalAmount - i.PaidAmount),
        ("Status", i => i.Status),
        ("Notes", i => i.Notes)
    ];

    private static readonly IReadOnlyList<(string Name, Func<InventoryItem, object?> Value)> InventoryColumns =
    [
        ("Code", i => i.Code),
        ("Name", i => i.Name),
        ("Category", i => i.Category),
        ("Unit", i => i.Unit),
        ("CurrentQuantity", i => i.CurrentQuantity),
        ("MinimumQuantity", i => i.MinimumQuantity),
        ("UnitCost", i => i.UnitCost),
        ("SellingPrice", i => i.SellingPrice),
        ("Supplier", i => i.Supplier),
        ("Location", i => i.Location),
        ("BatchNumber", i => i.BatchNumber),
        ("ExpiryDate", i => i.ExpiryDate),
        ("IsActive", i => i.IsActive)
    ];

    private readonly ServerDbContext _context;

    public ExportService(ServerDbContext context)
    {
        _context = context;
    }

    public async Task<ExportResultDto> ExportPatientsAsync(ExportRequestDto request)
    {
        // Each bound of the date range is applied only when it is set, so a request without dates
        // exports every patient.
        var query = _context.Patients.AsNoTracking().Include(p => p.Gender).AsQueryable();
        // Taking .Date drops the time, so the lower bound starts at midnight of the from day.
        if (request.FromDate is { } from) query = query.Where(p => p.CreateDate >= from.Date);
        if (request.ToDate is { } to) query = query.Where(p => p.CreateDate <= DateRanges.EndOfDay(to));
        // A fixed order makes repeated exports list rows in the same order.
        var rows = await query.OrderBy(p => p.Code).ToListAsync();
        return ToCsv("Patients", rows, PatientColumns, request);
    }

    public async Task<ExportResultDto> ExportBookingsAsync(ExportRequestDto request)
    {
        // These includes match the navigation values the booking columns read.
        var query = _context.Bookings.AsNoTracking()
            .Include(b => b.Patient)
            .Include(b => b.Doctor)
            .Include(b => b.Resource)
            .AsQueryable();
        if (request.FromDate is { } from) query = query.Where(b => b.Date >= from.Date);
        if (request.ToDate is { } to) query = query.Where(b => b.Date <= DateRanges.EndOfDay(to));
        var rows = await query.OrderBy(b => b.Date).ThenBy(b => b.Number).ToListAsync();
        return ToCsv("Bookings", rows, BookingColumns, request);
    }

    public async Task<ExportResultDto> ExportExaminationsAsync(ExportRequestDto request)
    {
        // Split queries keep the diagnoses and prescriptions collections from being joined into
        // one result, which would repeat each examination's data once for every diagnosis and
        // prescription pair.
        var query = _context.Examinations.AsNoTracking()
            .Include(e => e.Booking).ThenInclude(b => b!.Patient)
            .Include(e => e.Diagnoses).ThenInclude(d => d.Diagnosis)
            .Include(e => e.Prescriptions).ThenInclude(p => p.Medication)
            .AsSplitQuery()
            .AsQueryable();
        if (request.FromDate is { } from) query = query.Where(e => e.Date >= from.Date);
        if (request.ToDate is { } to) query = query.Where(e => e.Date <= DateRanges.EndOfDay(to));
        var rows = await query.OrderBy(e => e.Date).ToListAsync();
        return ToCsv("Examinations", rows, ExaminationColumns, request);
    }

    public async Task<ExportResultDto> ExportBillingAsync(ExportRequestDto request)
    {
        var query = _context.Invoices.AsNoTracking().Include(i => i.Patient).AsQueryable();
        if (request.FromDate is { } from) query = query.Where(i => i.InvoiceDate >= from.Date);
        if (request.ToDate is { } to) query = query.Where(i => i.InvoiceDate <= DateRanges.EndOfDay(to));
        // The invoice number breaks ties between invoices dated the same.
        var rows = await query.OrderBy(i => i.InvoiceDate).ThenBy(i => i.InvoiceNumber).ToListAsync();
        return ToCsv("Billing", rows, InvoiceColumns, request);
    }

    /// <summary>Inventory has no date of its own, so the range is not applied.</summary>
    public async Task<ExportResultDto> ExportInventoryAsync(ExportRequestDto request)
    {
        // Every inventory item is exported, but column selection still applies.
        var rows = await _context.InventoryItems.AsNoTracking().OrderBy(i => i.Name).ToListAsync();
        return ToCsv("Inventory", rows, InventoryColumns, request);
    }

    public Task<List<string>> GetAvailableColumnsAsync(string entityType)
    {
        // The keys are matched case-sensitively, and an unknown key yields an empty list instead
        // of an error.
        IEnumerable<string> names = entityType switch
        {
            "Patients" => PatientColumns.Select(c => c.Name),
            "Bookings" => BookingColumns.Select(c => c.Name),
            "Examinations" => ExaminationColumns.Select(c => c.Name),
            "Billing" => InvoiceColumns.Select(c => c.Name),
            "Inventory" => InventoryColumns.Select(c => c.Name),
            _ => []
        };
        return Task.FromResult(names.ToList());
    }

    /// <summary>
    /// A header row, then one row per record. Values are written in the invariant culture
    /// (dates as yyyy-MM-dd HH:mm) and quoted when they hold a comma, quote or line break. The
    /// UTF-8 byte order mark lets spreadsheet programs read Arabic names correctly.
    /// </summary>
    private static ExportResultDto ToCsv<T>(
        string name, IReadOnlyCollection<T> rows,
        IReadOnlyList<(string Name, Func<T, object?> Value)> catalog, ExportRequestDto request)
    {
        // Requested names only filter the catalog, so catalog order is kept; for example, a
        // request for "total" and "InvoiceNumber" gives the columns InvoiceNumber, then Total.
        var wanted = request.Columns is { Count: > 0 } requested
            ? catalog.Where(c => requested.Contains(c.Name, StringComparer.OrdinalIgnoreCase)).ToList()
            : catalog.ToList();
        // When no requested name matches, every column is exported, so the file never has an empty
        // header.
        if (wanted.Count == 0) wanted = catalog.ToList();

        var csv = new StringBuilder();
        // Header names pass through Escape too, like the values.
        csv.AppendLine(string.Join(",", wanted.Select(c => Escape(c.Name))));
        foreach (var row in rows)
            csv.AppendLine(string.Join(",", wanted.Select(c => Escape(Format(c.Value(row))))));

        // The preamble is the UTF-8 byte order mark, written ahead of the text.
        var preamble = Encoding.UTF8.GetPreamble();
        var body = Encoding.UTF8.GetBytes(csv.ToString());
        return new ExportResultDto
        {
            FileName = $"{name}_{DateTime.Now:yyyyMMdd_HHmmss}.csv",
            ContentType = CsvContentType,
            Data = [.. preamble, .. body],
            RecordCount = rows.Count
        };
    }

    /// <summary>
    /// DateTime is tested before IFormattable, which it also implements, so dates get the fixed
    /// patterns; a midnight value prints as date only. Numbers use the invariant culture, so 12.5
    /// is always written with a dot.
    /// </summary>
    private static string Format(object? value) => value switch
    {
        null => string.Empty,
        DateTime date => date.TimeOfDay == TimeSpan.Zero
            ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            : date.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
        bool flag => flag ? "Yes" : "No",
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? string.Empty
    };

    /// <summary>
    /// A value holding a comma, quote or line break is wrapped in quotes with each inner quote
    /// doubled, so He said "hi" becomes "He said ""hi""".
    /// </summary>
    private static string Escape(string value) =>
        value.IndexOfAny([',', '"', '\r', '\n']) >= 0
            ? "\"" + value.Replace("\"", "\"\"") + "\""
            : value;
}
