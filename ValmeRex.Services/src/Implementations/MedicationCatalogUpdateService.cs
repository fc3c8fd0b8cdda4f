/*
 * Fetches a medication catalog CSV over HTTP, parses it with ParseCsv, and locates its columns by
 * a set of accepted header names. Rows are merged under the stable id that
 * EgyptianDrugCatalogMapper derives from each name, so a repeated name keeps only its last row.
 * Inside a global reference write scope it adds any missing medication types, inserts new
 * medications, updates changed ones, and saves everything at once. The result reports counts of
 * additions, updates and distinct source names; any exception, HTTP failure or unusable file
 * becomes a failure result.
 */
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.Medications;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Downloads the Egyptian drug catalog CSV and merges it into the shared medication list: each
/// row maps to a medication with a stable id (EgyptianDrugCatalogMapper), so a rerun updates the
/// rows it added before instead of duplicating them. Medications and their types are global
/// reference rows, written without a tenant.
/// </summary>
public class MedicationCatalogUpdateService : IMedicationCatalogUpdateService
{
    /// <summary>Configuration key of the CSV address; EgyptianDrugCatalogMapper.DefaultCsvUrl when unset.</summary>
    public const string CsvUrlKey = "MedicationCatalog:CsvUrl";

    /// <summary>
    /// Sent back in every result as the source mode.
    /// </summary>
    private const string SourceMode = "Download";

    private readonly HttpClient _http;
    private readonly ServerDbContext _context;
    private readonly string _csvUrl;

    /// <summary>
    /// Configuration is optional; a missing or blank value falls back to the mapper's default
    /// address, and a configured one is trimmed.
    /// </summary>
    public MedicationCatalogUpdateService(HttpClient http, ServerDbContext context, IConfiguration? configuration = null)
    {
        _http = http;
        _context = context;
        var configured = configuration?[CsvUrlKey];
        _csvUrl = string.IsNullOrWhiteSpace(configured) ? EgyptianDrugCatalogMapper.DefaultCsvUrl : configured.Trim();
    }

    public async Task<OperationResult<MedicationCatalogUpdateResultDto>> UpdateCatalogAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // The response is disposed when the method returns.
            using var response = await _http.GetAsync(_csvUrl, cancellationToken);
            // The numeric status code is put in the failure message.
            if (!response.IsSuccessStatusCode)
                return OperationResult<MedicationCatalogUpdateResultDto>.Failure(
                    $"The medication catalog could not be downloaded (HTTP {(int)response.StatusCode}).");
            var text = await response.Content.ReadAsStringAsync(cancellationToken);

            var rows = ParseCsv(text);
            // Fewer than two rows means there is at most a header, so there is nothing to import.
            if (rows.Count < 2)
                return OperationResult<MedicationCatalogUpdateResultDto>.Failure("The medication catalog is empty.");

            var header = rows[0].Select(h => h.Trim()).ToList();
            // Returns the first header position that matches any of the given names, ignoring
            // case, or -1; because the search runs in header order, the leftmost matching column
            // wins.
            int Column(params string[] names) =>
                header.FindIndex(h => names.Any(n => string.Equals(h, n, StringComparison.OrdinalIgnoreCase)));
            var nameColumn = Column("CommercialNameEn", "commercial_name_en", "name_en", "name");
            // Only the name column is required; any other column that is missing stays at -1 and
            // reads as null.
            if (nameColumn < 0)
                return OperationResult<MedicationCatalogUpdateResultDto>.Failure("The medication catalog has no CommercialNameEn column.");
            var genericColumn = Column("ScientificName", "scientific_name", "ActiveIngredient", "active_ingredient", "generic_name");
            var companyColumn = Column("Company", "company", "Manufacturer", "manufacturer");
            var routeColumn = Column("Route", "route");
            var arabicColumn = Column("CommercialNameAr", "commercial_name_ar", "name_ar");

            // The latest row wins when the source repeats a name.
            var entries = new Dictionary<Guid, (string Name, string? Generic, string? Company, string? Route, string? Arabic)>();
            foreach (var row in rows.Skip(1))
            {
                // Bounds-checked, so a short row or a missing column gives null instead of an
                // exception.
                string? Cell(int index) => index >= 0 && index < row.Count ? row[index] : null;
                // A row is skipped when Clip gives null for its name.
                var name = EgyptianDrugCatalogMapper.Clip(Cell(nameColumn), 200);
                if (name is null) continue;
                // Rows whose names give the same stable id collapse into one entry, and the later
                // row overwrites the earlier.
                entries[EgyptianDrugCatalogMapper.CreateStableId(name)] =
                    (name, Cell(genericColumn), Cell(companyColumn), Cell(routeColumn), Cell(arabicColumn));
            }

            // The scope lasts until the method returns, which includes the SaveChangesAsync below.
            using var globalWrite = _context.BeginGlobalSyncReferenceWrite();

            // The catalog's medication types, created once under their fixed ids.
            var typeIds = EgyptianDrugCatalogMapper.MedicationTypeIds.Values.ToList();
            // Query filters are ignored so that types hidden by them still count as existing and
            // are not inserted a second time under the same id.
            var existingTypes = await _context.MedicationTypes.IgnoreQueryFilters()
                .Where(t => typeIds.Contains(t.Id))
                .Select(t => t.Id)
                .ToListAsync(cancellationToken);
            // Adding a type here as it is created means each type is inserted at most once per
            // run.
            var knownTypes = existingTypes.ToHashSet();

            var ids = entries.Keys.ToList();
            // Medications are also loaded without query filters and with tracking, so a
            // soft-deleted row is found, and the changes made below are saved.
            var existing = await _context.Medications.IgnoreQueryFilters()
                .Where(m => ids.Contains(m.Id))
                .ToDictionaryAsync(m => m.Id, cancellationToken);

            var added = 0;
            var updated = 0;
            var now = DateTime.UtcNow;
            foreach (var (id, entry) in entries)
            {
                var (typeKey, typeLabel) = EgyptianDrugCatalogMapper.InferType(entry.Name, entry.Route);
                var typeId = EgyptianDrugCatalogMapper.ResolveTypeId(typeKey);
                // When ResolveTypeId gives null, no type is created and the medication is stored
                // without a type; Add returns false for known ids, so existing types are skipped.
                if (typeId is { } newTypeId && knownTypes.Add(newTypeId))
                {
                    _context.MedicationTypes.Add(new MedicationType
                    {
                        Id = newTypeId,
                        Name = typeKey == "Other" ? "Other" : typeLabel,
                        CreatedAt = EgyptianDrugCatalogMapper.CatalogCreatedAt
                    });
                }

                var generic = EgyptianDrugCatalogMapper.Clip(entry.Generic, 200);
                var company = EgyptianDrugCatalogMapper.Clip(entry.Company, 200);
                var strength = EgyptianDrugCatalogMapper.ParseStrength(entry.Name);
                var notes = EgyptianDrugCatalogMapper.Clip(entry.Arabic, 500);

                // A medication that is not yet stored is inserted with the fixed catalog creation
                // time and counted as added.
                if (!existing.TryGetValue(id, out var medication))
                {
                    _context.Medications.Add(new Medication
                    {
                        Id = id,
                        Name = entry.Name,
                        GenericName = generic,
                        DosageForm = typeLabel,
                        Strength = strength,
                        Manufacturer = company,
                        Notes = notes,
                        MedicationTypeId = typeId,
                        IsActive = true,
                        CreatedAt = EgyptianDrugCatalogMapper.CatalogCreatedAt
                    });
                    added++;
                    continue;
                }

                // Only rows whose catalog fields changed are touched, so a rerun on the same
                // file reports no updates.
                if (medication.Name != entry.Name || medication.GenericName != generic || medication.DosageForm != typeLabel
                    || medication.Strength != strength || medication.Manufacturer != company
                    || medication.MedicationTypeId != typeId || medication.IsDeleted)
                {
                    medication.Name = entry.Name;
                    medication.GenericName = generic;
                    medication.DosageForm = typeLabel;
                    medication.Strength = strength;
                    medication.Manufacturer = company;
                    medication.MedicationTypeId = typeId;
                    medication.IsDeleted = false;
                    medication.ModifiedAt = now;
                    updated++;
                }
            }

            // One save writes the new types, the new medications and the updated ones together.
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult<MedicationCatalogUpdateResultDto>.Success(new MedicationCatalogUpdateResultDto
            {
                Added = added,
                Updated = updated,
                TotalSource = entries.Count,
                SourceMode = SourceMode
            });
        }
        catch (Exception ex) { return OperationResult<MedicationCatalogUpdateResultDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// RFC 4180 CSV: comma-separated fields, double quotes around fields holding commas, quotes or
    /// line breaks, and "" for a quote inside one. A leading byte order mark is dropped.
    /// </summary>
    internal static List<List<string>> ParseCsv(string text)
    {
        // Walks the text one character at a time in a quoted or unquoted state; for example,
        // a,"b,""c""" gives the fields a and b,"c".
        var rows = new List<List<string>>();
        var row = new List<string>();
        var field = new StringBuilder();
        var quoted = false;
        // A leading byte order mark is skipped, so it never becomes part of the first header name.
        var start = text.Length > 0 && text[0] == '\uFEFF' ? 1 : 0;
        for (var i = start; i < text.Length; i++)
        {
            var c = text[i];
            if (quoted)
            {
                // Inside quotes, a doubled quote adds one quote and skips its partner, a single
                // quote closes the field, and anything else, line breaks included, is kept.
                if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                else if (c == '"') quoted = false;
                else field.Append(c);
                continue;
            }
            switch (c)
            {
                // A quote outside quotes opens quoting even in mid-field, and the text continues
                // in the same field.
                case '"': quoted = true; break;
                case ',': row.Add(field.ToString()); field.Clear(); break;
                // A carriage return outside quotes is dropped, so files with CRLF and with LF line
                // endings parse the same.
                case '\r': break;
                case '\n':
                    row.Add(field.ToString()); field.Clear();
                    // A line with a single empty field is a blank line and is not added.
                    if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
                    row = new List<string>();
                    break;
                default: field.Append(c); break;
            }
        }
        // Adds the last row when the text does not end with a line break.
        if (field.Length > 0 || row.Count > 0)
        {
            row.Add(field.ToString());
            if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
        }
        return rows;
    }
}
