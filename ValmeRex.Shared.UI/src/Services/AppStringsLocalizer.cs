/*
 * Looks up UI strings in compiled .NET resources, taking invariant text from the main assembly and
 * culture text from satellite assemblies. Each lookup reads the culture from CultureState and
 * walks that culture's chain from most specific to invariant. Each culture's table is loaded once
 * into a cache keyed by culture name. A missing key comes back as the key itself, flagged as not
 * found, and any arguments are formatted with the current culture.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Shared UI localizer backed by compiled .NET resources rather than browser-fetched
/// JSON, so strings are available on first render while preserving string.Format
/// and IStringLocalizer component usage.
/// </summary>
public sealed class AppStringsLocalizer : IStringLocalizer<AppStrings>
{
    private const string ResourceName = "ValmeRex.Shared.UI.AppStrings.resources";
    private static readonly Assembly MainAssembly = typeof(AppStrings).Assembly;
    private static readonly IReadOnlyDictionary<string, string> EmptyResources =
        new Dictionary<string, string>(StringComparer.Ordinal);

    private readonly CultureState _cultureState;
    /// <summary>
    /// One table per culture name, with invariant stored under a placeholder key; a table is built
    /// on first use and reused for the localizer's lifetime.
    /// </summary>
    private readonly ConcurrentDictionary<string, IReadOnlyDictionary<string, string>> _resources =
        new(StringComparer.Ordinal);

    public AppStringsLocalizer(CultureState cultureState)
    {
        _cultureState = cultureState;
    }

    public LocalizedString this[string name] => Create(name);
    public LocalizedString this[string name, params object[] arguments] => Create(name, arguments);

    public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
    {
        var culture = _cultureState.GetCurrentCulture();
        // With parents, "fr-CA" gives fr-CA, fr, invariant; without them only the current culture
        // is read.
        var chain = includeParentCultures ? GetCultureChain(culture) : [culture];
        var resolved = new Dictionary<string, string>(StringComparer.Ordinal);

        // Start from invariant and let the most specific culture win on conflicts.
        foreach (var candidate in chain.Reverse())
        {
            foreach (var entry in GetResources(candidate))
            {
                resolved[entry.Key] = entry.Value;
            }
        }

        return resolved.Select(entry => new LocalizedString(entry.Key, entry.Value, resourceNotFound: false));
    }

    public IStringLocalizer WithCulture(CultureInfo culture)
    {
        // The culture goes into the shared CultureState rather than a new localizer, so every
        // later lookup that reads that state sees it.
        _cultureState.SetCulture(culture.Name);
        return this;
    }

    private LocalizedString Create(string name, params object?[]? arguments)
    {
        var culture = _cultureState.GetCurrentCulture();
        string? value = ResolveString(name, culture);
        bool notFound = value is null;
        // When no culture in the chain has the key, the key stands in as the text, so "Save"
        // renders as "Save" with ResourceNotFound set.
        value ??= name;

        if (arguments is { Length: > 0 })
        {
            // Formatting uses the current culture and also runs on the fallback key when the
            // lookup failed.
            value = string.Format(culture, value, arguments);
        }

        return new LocalizedString(name, value, resourceNotFound: notFound);
    }

    private string? ResolveString(string name, CultureInfo culture)
    {
        // The first hit wins, and the chain runs most specific first, so a regional string
        // overrides its parent and invariant.
        foreach (var candidate in GetCultureChain(culture))
        {
            if (GetResources(candidate).TryGetValue(name, out var value))
            {
                return value;
            }
        }

        return null;
    }

    private IReadOnlyDictionary<string, string> GetResources(CultureInfo culture)
    {
        // The invariant culture has an empty Name, hence the placeholder key.
        var key = string.IsNullOrWhiteSpace(culture.Name) ? "<invariant>" : culture.Name;
        return _resources.GetOrAdd(key, _ => LoadResources(culture));
    }

    private static IReadOnlyDictionary<string, string> LoadResources(CultureInfo culture)
    {
        var assembly = ResolveAssembly(culture);
        // Without this check the main assembly's invariant strings would be cached again as this
        // culture's table.
        if (!string.IsNullOrWhiteSpace(culture.Name) && ReferenceEquals(assembly, MainAssembly))
        {
            // No satellite for this culture; parent cultures supply the strings.
            return EmptyResources;
        }

        using var stream = assembly.GetManifestResourceStream(ResourceName);
        if (stream is null)
        {
            return EmptyResources;
        }

        using var reader = new ResourceReader(stream);
        var resources = new Dictionary<string, string>(StringComparer.Ordinal);
        // Entries whose key or value is not a string are skipped.
        foreach (DictionaryEntry entry in reader)
        {
            if (entry.Key is string name && entry.Value is string value)
            {
                resources[name] = value;
            }
        }

        return resources;
    }

    private static Assembly ResolveAssembly(CultureInfo culture)
    {
        if (!string.IsNullOrWhiteSpace(culture.Name))
        {
            try
            {
                // A culture with no satellite assembly falls back to the main assembly here, and
                // the caller treats that as having no strings of its own.
                return MainAssembly.GetSatelliteAssembly(culture);
            }
            catch (FileNotFoundException)
            {
                // Missing language assemblies are normal while a culture has no strings.
            }
            catch (CultureNotFoundException)
            {
            }
        }

        return MainAssembly;
    }

    private static IEnumerable<CultureInfo> GetCultureChain(CultureInfo culture)
    {
        // The loop stops when it reaches a culture with an empty name, and invariant is then
        // yielded once at the end.
        for (var current = culture; !string.IsNullOrWhiteSpace(current.Name); current = current.Parent)
        {
            yield return current;
        }

        yield return CultureInfo.InvariantCulture;
    }
}
