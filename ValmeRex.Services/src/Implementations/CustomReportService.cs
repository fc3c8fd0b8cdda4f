/*
 * Keeps saved report definitions and runs them against the context's record sets. A definition
 * holds a source name, JSON lists of columns, filters and sorts, and an optional group field.
 * Reads skip definitions flagged IsDeleted, and delete only sets that flag. A run finds a DbSet
 * property by reflection and resolves every named field before reading data. It then loads the
 * current tenant's live rows and does all filtering, sorting, projection and grouping in memory.
 * Each public method catches exceptions and returns them as a failed OperationResult.
 */
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class CustomReportService : ICustomReportService
{
    private readonly ServerDbContext _ctx;
    public CustomReportService(ServerDbContext context) { _ctx = context; }

    public async Task<OperationResult<IEnumerable<CustomReportDto>>> GetAllAsync(CancellationToken ct = default)
    {
        try
        {
            // Lists only live definitions, ordered by Name, each mapped to its DTO.
            var items = await _ctx.Set<CustomReport>()
                .Where(r => !r.IsDeleted)
                .OrderBy(r => r.Name)
                .Select(r => MapReport(r))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<CustomReportDto>>.Success(items);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<CustomReportDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<CustomReportDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var r = await _ctx.Set<CustomReport>().FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted, ct);
            // A definition that exists but is flagged deleted also yields the not-found error.
            if (r is null) { var fail = new OperationResult<CustomReportDto>(); fail.AddNotFoundError("CustomReport"); return fail; }
            return OperationResult<CustomReportDto>.Success(MapReport(r));
        }
        catch (Exception ex) { return OperationResult<CustomReportDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<CustomReportDto>> CreateOrUpdateAsync(CustomReportCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            CustomReport entity;
            if (dto.Id.HasValue)
            {
                // A missing Id throws here, and the catch turns it into a failure whose message is
                // "Not found", not a not-found error.
                entity = await _ctx.Set<CustomReport>().FindAsync(new object[] { dto.Id.Value }, ct)
                    ?? throw new InvalidOperationException("Not found");
                // ModifiedAt is stamped only on update; a new entity is added to the set before
                // its fields are filled.
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                entity = new CustomReport();
                _ctx.Set<CustomReport>().Add(entity);
            }
            // Every editable field is overwritten from the DTO, so a null in the DTO clears the
            // stored value.
            entity.Name = dto.Name;
            entity.Description = dto.Description;
            entity.EntityType = dto.EntityType;
            entity.ColumnsJson = dto.ColumnsJson;
            entity.FiltersJson = dto.FiltersJson;
            entity.SortJson = dto.SortJson;
            entity.GroupByField = dto.GroupByField;
            entity.IsPublic = dto.IsPublic;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult<CustomReportDto>.Success(MapReport(entity));
        }
        catch (Exception ex) { return OperationResult<CustomReportDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<CustomReportResultDto>> RunReportAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var report = await _ctx.Set<CustomReport>().FirstOrDefaultAsync(r => r.Id == id && !r.IsDeleted, ct);
            if (report is null) { var fail = new OperationResult<CustomReportResultDto>(); fail.AddNotFoundError("CustomReport"); return fail; }
            // The data source is one of the clinic's record sets by its set or entity name
            // (Patients or Patient); only the current clinic's live rows are read.
            var set = _ctx.GetType().GetProperties().FirstOrDefault(p => p.PropertyType.IsGenericType
                && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>)
                && typeof(BaseEntity).IsAssignableFrom(p.PropertyType.GenericTypeArguments[0])
                && (string.Equals(p.Name, report.EntityType?.Trim(), StringComparison.OrdinalIgnoreCase)
                    || string.Equals(p.PropertyType.GenericTypeArguments[0].Name, report.EntityType?.Trim(), StringComparison.OrdinalIgnoreCase)));
            // No set name or entity type name matched, ignoring case and surrounding spaces.
            if (set is null) return OperationResult<CustomReportResultDto>.Failure($"Unknown data source: {report.EntityType}");
            var type = set.PropertyType.GenericTypeArguments[0];
            // Case-insensitive options let clause keys such as "field" or "Field" bind to the
            // record; column lists are plain strings and need none.
            var json = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            string? unknown = null;
            // Resolves a name to a public instance property, ignoring case; the first name that is
            // missing or not scalar is kept in unknown.
            PropertyInfo? Field(string? name)
            {
                var field = type.GetProperty(name?.Trim() ?? "", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (field is null || !IsScalar(field.PropertyType)) unknown ??= name;
                return field;
            }

            // Fields: ["Name","Phone"] (every plain field when empty); filters: [{"field":"Name",
            // "op":"contains","value":"Sal"}] with op = != > >= < <= contains (= by default);
            // sort: [{"field":"BirthDate","descending":true}]; GroupByField counts rows per value.
            var columns = string.IsNullOrWhiteSpace(report.ColumnsJson)
                ? type.GetProperties().Where(p => IsScalar(p.PropertyType)).ToList()
                : JsonSerializer.Deserialize<List<string>>(report.ColumnsJson)!.Select(Field).ToList();
            // Empty filter or sort text means no clauses. A clause without a value keeps a default
            // JsonElement, whose kind is Undefined.
            var filters = string.IsNullOrWhiteSpace(report.FiltersJson) ? [] : JsonSerializer.Deserialize<List<ReportClause>>(report.FiltersJson, json)!;
            var sorts = string.IsNullOrWhiteSpace(report.SortJson) ? [] : JsonSerializer.Deserialize<List<ReportClause>>(report.SortJson, json)!;
            var filterFields = filters.Select(f => Field(f.Field)).ToList();
            var sortFields = sorts.Select(f => Field(f.Field)).ToList();
            var group = string.IsNullOrWhiteSpace(report.GroupByField) ? null : Field(report.GroupByField);
            // All names are resolved before any rows are read, so one bad column, filter, sort or
            // group name fails the run without touching data.
            if (unknown is not null) return OperationResult<CustomReportResultDto>.Failure($"Unknown field: {unknown}");

            var tenantId = _ctx.CurrentTenantId;
            // The set is treated as IQueryable<BaseEntity> so tenant and deletion can be checked
            // in the query. The rows are not tracked, so the save below persists only the report's
            // own stamps.
            IEnumerable<object> rows = await ((IQueryable<BaseEntity>)set.GetValue(_ctx)!)
                .Where(e => e.TenantId == tenantId && !e.IsDeleted).AsNoTracking().ToListAsync(ct);
            for (var i = 0; i < filters.Count; i++)
            {
                // Each filter is applied in turn, so all filters must hold for a row to stay. An
                // absent op means equality.
                var (field, op) = (filterFields[i]!, filters[i].Op?.Trim() ?? "=");
                // A null or missing value becomes null; any other JSON value is turned into its
                // text for parsing in Matches.
                var wanted = filters[i].Value.ValueKind is JsonValueKind.Null or JsonValueKind.Undefined ? null : filters[i].Value.ToString();
                // Materializing after each filter means every row is tested once per filter, and
                // any parse or operator error is raised inside the try.
                rows = rows.Where(r => Matches(field.GetValue(r), wanted, field.PropertyType, op)).ToList();
            }
            IOrderedEnumerable<object>? ordered = null;
            for (var i = 0; i < sorts.Count; i++)
            {
                var field = sortFields[i]!;
                // The first sort clause starts the ordering and later clauses only break its ties.
                ordered = ordered is null
                    ? (sorts[i].Descending ? rows.OrderByDescending(field.GetValue) : rows.OrderBy(field.GetValue))
                    : (sorts[i].Descending ? ordered.ThenByDescending(field.GetValue) : ordered.ThenBy(field.GetValue));
            }
            rows = ordered ?? rows;

            var result = new CustomReportResultDto { ReportName = report.Name };
            // Grouping ignores the column list and returns one row per distinct shown value with
            // its count. For example, Gender values Female, Male, Female give two rows: Female
            // with Count 2 and Male with Count 1, in order of first appearance.
            if (group is not null)
            {
                result.Columns = [group.Name, "Count"];
                result.Rows = rows.GroupBy(r => Show(group.GetValue(r)))
                    .Select(g => new Dictionary<string, object?> { [group.Name] = g.Key, ["Count"] = g.Count() }).ToList();
            }
            else
            {
                result.Columns = columns.Select(c => c!.Name).ToList();
                // Keys use the property's declared name, not the spelling in the column JSON, and
                // enums appear as their names.
                result.Rows = rows.Select(r => columns.ToDictionary(c => c!.Name, c => Show(c!.GetValue(r)))).ToList();
            }
            // In grouped mode this counts groups, not source rows.
            result.TotalRows = result.Rows.Count;
            // The report was loaded with tracking, so these stamps are written by the save that
            // follows.
            report.LastRunDate = DateTime.UtcNow;
            report.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult<CustomReportResultDto>.Success(result);
        }
        catch (Exception ex) { return OperationResult<CustomReportResultDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var r = await _ctx.Set<CustomReport>().FindAsync(new object[] { id }, ct);
            if (r is null) { var fail = new OperationResult(); fail.AddNotFoundError("CustomReport"); return fail; }
            // Only a flag is set, so the row stays in storage; deleting an already deleted report
            // just stamps it again.
            r.IsDeleted = true; r.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// One shape serves both lists: filters use Field, Op and Value, and sorts use Field and
    /// Descending.
    /// </summary>
    private sealed record ReportClause(string? Field, string? Op, JsonElement Value, bool Descending);

    private static bool IsScalar(Type t)
    {
        // Nullable fields count by their underlying type, so int? is scalar like int; types
        // outside this list, such as DateTimeOffset or navigation properties, are reported as
        // unknown fields.
        t = Nullable.GetUnderlyingType(t) ?? t;
        return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid);
    }

    /// <summary>Enums read as their names; other values stay as they are.</summary>
    private static object? Show(object? value) => value is Enum ? value.ToString() : value;

    /// <summary>Text compares without case; other values are compared after converting the typed
    /// value to the field's type (invariant culture, enums by name).</summary>
    private static bool Matches(object? value, string? wanted, Type fieldType, string op)
    {
        var t = Nullable.GetUnderlyingType(fieldType) ?? fieldType;
        // "contains" works on the shown text with invariant formatting and ignores case: "Salma"
        // contains "sal". A null wanted value matches every row.
        if (op.Equals("contains", StringComparison.OrdinalIgnoreCase))
            return Convert.ToString(Show(value), CultureInfo.InvariantCulture)?.Contains(wanted ?? "", StringComparison.OrdinalIgnoreCase) == true;
        // The text is parsed into the field's type. For example, "2000-01-01" becomes a DateTime
        // for a BirthDate filter, and text that cannot be parsed throws and fails the whole run.
        var target = wanted is null ? null
            : t == typeof(string) ? wanted
            : t.IsEnum ? Enum.Parse(t, wanted, true)
            : t == typeof(Guid) ? Guid.Parse(wanted)
            : Convert.ChangeType(wanted, t, CultureInfo.InvariantCulture);
        // Comparer.Default ranks null below any value, so "!=" with a null wanted value keeps only
        // rows whose field is set.
        var order = t == typeof(string) ? string.Compare((string?)value, (string?)target, StringComparison.OrdinalIgnoreCase) : Comparer.Default.Compare(value, target);
        // Operators are matched exactly. An unknown operator throws only when a row is tested, so
        // on an empty row set it goes unnoticed.
        return op switch
        {
            "=" or "==" => order == 0, "!=" => order != 0, ">" => order > 0, ">=" => order >= 0, "<" => order < 0, "<=" => order <= 0,
            _ => throw new InvalidOperationException($"Unknown filter operator: {op}")
        };
    }

    /// <summary>
    /// Copies the definition's stored fields; ModifiedAt and IsDeleted are not exposed.
    /// </summary>
    private static CustomReportDto MapReport(CustomReport r) => new()
    {
        Id = r.Id, Name = r.Name, Description = r.Description, EntityType = r.EntityType,
        ColumnsJson = r.ColumnsJson, FiltersJson = r.FiltersJson, SortJson = r.SortJson,
        GroupByField = r.GroupByField, IsPublic = r.IsPublic, LastRunDate = r.LastRunDate
    };
}
