/*
 * Manages the clinic's WhatsApp message templates, which are stored as CommunicationTemplate rows,
 * and keeps them in step with Meta through IWhatsAppClient. It can install Arabic and English
 * starter templates, validate and submit one local template, and sync statuses back from Meta's
 * list, importing approved templates that exist only remotely. The install, submit and sync paths
 * each ask _clinic for a blocking reason, change tracked entities, save once, and return either
 * the updated DTO or the reloaded list from LoadAsync. Each async operation catches exceptions and
 * returns the message as a failed OperationResult instead of throwing.
 */
using ValmeRex.Data;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.WhatsApp;
using Microsoft.EntityFrameworkCore;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using static ValmeRex.Services.WhatsApp.WhatsAppTemplateText;

namespace ValmeRex.Services.Implementations;

public partial class WhatsAppTemplateService : IWhatsAppTemplateService
{
    /// <summary>
    /// Used by ValidateBody, whose error text spells out 1024, so both must change together.
    /// </summary>
    private const int MaxBodyLength = 1024;

    private readonly ClinicDbContext _context;
    private readonly WhatsAppClinicContext _clinic;
    private readonly IWhatsAppClient _client;

    public WhatsAppTemplateService(
        ClinicDbContext context,
        WhatsAppClinicContext clinic,
        IWhatsAppClient client)
    {
        _context = context;
        _clinic = clinic;
        _client = client;
    }

    /// <summary>
    /// Matches a closing brace followed, after optional whitespace, by an opening brace, as in
    /// "{name} {date}".
    /// </summary>
    [GeneratedRegex(@"\}\s*\{")]
    private static partial Regex AdjacentPlaceholders();

    public async Task<OperationResult<IEnumerable<WhatsAppTemplateDto>>> GetTemplatesAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            return OperationResult<IEnumerable<WhatsAppTemplateDto>>.Success(await LoadAsync(cancellationToken));
        }
        catch (Exception exception)
        {
            return OperationResult<IEnumerable<WhatsAppTemplateDto>>.Failure(exception.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<WhatsAppTemplateDto>>> InstallStarterTemplatesAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Install passes false here, while submit and sync pass true; a non-null reason stops
            // the install before anything is added.
            var blocking = await _clinic.GetBlockingReasonAsync(false, cancellationToken);
            if (blocking is not null)
                return OperationResult<IEnumerable<WhatsAppTemplateDto>>.Failure(blocking);

            // Loaded as tracked entities and extended during the loop, so rows added earlier in
            // this call count in the duplicate and default checks.
            var existing = await _context.CommunicationTemplates
                .Where(t => !t.IsDeleted && t.Type == CommunicationType.WhatsApp)
                .ToListAsync(cancellationToken);

            foreach (var starter in WhatsAppStarterTemplate.All)
            {
                // Each starter yields two rows, Arabic and English; languageName only feeds the
                // display name, e.g. "X (English)".
                foreach (var (language, body, languageName) in new[]
                {
                    ("ar", starter.ArabicBody, "العربية"),
                    ("en", starter.EnglishBody, "English")
                })
                {
                    // A starter counts as installed when a row has the same provider name and
                    // normalized language, so running the install again adds nothing twice.
                    var exists = existing.Any(t =>
                        t.ProviderTemplateName == starter.ProviderName &&
                        WhatsAppMessageComposer.NormalizeLanguage(t.Language) == language);
                    if (exists) continue;

                    // IsDefault is true only when no default yet exists for the same category and
                    // normalized language, including rows added earlier in this loop.
                    var template = new CommunicationTemplate
                    {
                        Name = $"{starter.Name} ({languageName})",
                        Type = CommunicationType.WhatsApp,
                        Category = starter.Category,
                        Body = body,
                        Language = language,
                        IsActive = true,
                        IsDefault = !existing.Any(t =>
                            t.IsDefault &&
                            t.Category == starter.Category &&
                            WhatsAppMessageComposer.NormalizeLanguage(t.Language) == language),
                        ProviderTemplateName = starter.ProviderName,
                        ProviderCategory = MetaCategory(starter.Category)
                    };
                    _context.CommunicationTemplates.Add(template);
                    // Without this, two starters sharing a category could both become default for
                    // one language.
                    existing.Add(template);
                }
            }

            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult<IEnumerable<WhatsAppTemplateDto>>.Success(
                await LoadAsync(cancellationToken));
        }
        catch (Exception exception)
        {
            return OperationResult<IEnumerable<WhatsAppTemplateDto>>.Failure(exception.Message);
        }
    }

    public async Task<OperationResult<WhatsAppTemplateDto>> SubmitTemplateAsync(
        Guid templateId,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Not filtered by Type, so a non-WhatsApp template gets its own message below rather
            // than a not-found error.
            var template = await _context.CommunicationTemplates
                .FirstOrDefaultAsync(t => t.Id == templateId && !t.IsDeleted, cancellationToken);
            if (template is null)
            {
                var notFound = new OperationResult<WhatsAppTemplateDto>();
                notFound.AddNotFoundError("CommunicationTemplate");
                return notFound;
            }
            if (template.Type != CommunicationType.WhatsApp)
                return OperationResult<WhatsAppTemplateDto>.Failure(
                    "Only WhatsApp templates can be submitted to Meta.");

            // Body rules are checked before any account lookup, so text errors are reported even
            // when the connection is blocked.
            var validation = ValidateBody(template.Body);
            if (validation is not null)
                return OperationResult<WhatsAppTemplateDto>.Failure(validation);

            var blocking = await _clinic.GetBlockingReasonAsync(true, cancellationToken);
            if (blocking is not null)
                return OperationResult<WhatsAppTemplateDto>.Failure(blocking);

            var account = await _clinic.GetAccountAsync(cancellationToken);
            var access = _clinic.GetAccess(account);
            if (access is null)
                return OperationResult<WhatsAppTemplateDto>.Failure(
                    "The WhatsApp connection must be renewed. Connect the number again.");

            // An existing provider name is reused, so resubmitting targets the same Meta template;
            // otherwise one is derived from the display name.
            var name = template.ProviderTemplateName ?? ProviderNameFor(template);
            var language = ProviderLanguage(template.Language);
            // Each placeholder becomes a named parameter from ToParameterName, paired with the
            // language's sample value or "Example" when no sample exists.
            var samples = WhatsAppMessageComposer.SampleValues(language);
            var components = Placeholders(template.Body)
                .Select(placeholder => new KeyValuePair<string, string>(
                    ToParameterName(placeholder),
                    samples.TryGetValue(placeholder, out var sample) ? sample : "Example"))
                .ToList();

            // The body goes out in provider form via ToProviderBody, and quick replies are looked
            // up by provider name and language.
            var definition = WhatsAppPayloads.TemplateDefinition(
                name,
                language,
                MetaCategory(template.Category),
                ToProviderBody(template.Body),
                components,
                WhatsAppStarterTemplate.QuickRepliesFor(name, language));

            var result = await _client.CreateTemplateAsync(access, definition, cancellationToken);
            if (!result.Success)
                return OperationResult<WhatsAppTemplateDto>.Failure(
                    "Meta did not accept the template: " + result.ErrorMessage);

            // Provider fields change only after Meta accepts; result.Value is relied on to be set
            // whenever Success is true.
            template.ProviderTemplateName = name;
            template.ProviderTemplateId = result.Value!.Id;
            template.ProviderStatus = result.Value.Status.ToUpperInvariant();
            template.ProviderCategory = result.Value.Category.ToUpperInvariant();
            // Clears any rejection reason left from an earlier submission.
            template.ProviderStatusReason = null;
            template.ProviderSyncedAt = DateTime.UtcNow;
            // Stores the provider form of the language, so "en-us" is saved as "en_US".
            template.Language = language;
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult<WhatsAppTemplateDto>.Success(MapToDto(template));
        }
        catch (Exception exception)
        {
            return OperationResult<WhatsAppTemplateDto>.Failure(exception.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<WhatsAppTemplateDto>>> SyncTemplatesAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            var blocking = await _clinic.GetBlockingReasonAsync(true, cancellationToken);
            if (blocking is not null)
                return OperationResult<IEnumerable<WhatsAppTemplateDto>>.Failure(blocking);

            var account = await _clinic.GetAccountAsync(cancellationToken);
            var access = _clinic.GetAccess(account);
            if (access is null)
                return OperationResult<IEnumerable<WhatsAppTemplateDto>>.Failure(
                    "The WhatsApp connection must be renewed. Connect the number again.");

            // A failed list call stops the sync before any local row is read or changed.
            var remote = await _client.ListTemplatesAsync(access, cancellationToken);
            if (!remote.Success)
                return OperationResult<IEnumerable<WhatsAppTemplateDto>>.Failure(
                    remote.ErrorMessage ?? "WhatsApp could not be reached. Try again later.");

            var local = await _context.CommunicationTemplates
                .Where(t => !t.IsDeleted && t.Type == CommunicationType.WhatsApp)
                .ToListAsync(cancellationToken);
            var now = DateTime.UtcNow;

            // Rows without a provider name were never linked to Meta and are left untouched.
            foreach (var template in local.Where(t => t.ProviderTemplateName is not null))
            {
                // A match is looked up by provider name, exact language first, then normalized
                // language.
                var match = Match(remote.Value!, template.ProviderTemplateName!, template.Language);
                if (match is null)
                {
                    // A template no longer listed by Meta loses its provider status.
                    if (template.ProviderStatus is not null)
                    {
                        // Status, id and sync time are reset only when a status was set, so
                        // unlisted templates are not re-stamped on every sync.
                        template.ProviderStatus = null;
                        template.ProviderTemplateId = null;
                        template.ProviderSyncedAt = now;
                    }
                    continue;
                }

                template.ProviderTemplateId = match.Id;
                template.ProviderStatus = match.Status.ToUpperInvariant();
                template.ProviderCategory = match.Category.ToUpperInvariant();
                // Meta's "NONE" reason is stored as null, the same as no reason.
                template.ProviderStatusReason = match.RejectedReason is null or "NONE"
                    ? null : match.RejectedReason;
                template.ProviderSyncedAt = now;
            }

            // Approved templates that exist only at Meta are imported.
            foreach (var remoteTemplate in remote.Value!.Where(r =>
                string.Equals(r.Status, "APPROVED", StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrWhiteSpace(r.BodyText) &&
                !local.Any(l => l.ProviderTemplateName == r.Name &&
                    WhatsAppMessageComposer.NormalizeLanguage(l.Language)
                        == WhatsAppMessageComposer.NormalizeLanguage(r.Language))))
            {
                // Imported rows need status APPROVED, a non-blank body and no local row with the
                // same name and normalized language; the category is guessed from the name and the
                // body is converted back from provider form.
                var template = new CommunicationTemplate
                {
                    Name = remoteTemplate.Name,
                    Type = CommunicationType.WhatsApp,
                    Category = GuessCategory(remoteTemplate.Name),
                    Body = FromProviderBody(remoteTemplate.BodyText!),
                    Language = remoteTemplate.Language,
                    IsActive = true,
                    ProviderTemplateName = remoteTemplate.Name,
                    ProviderTemplateId = remoteTemplate.Id,
                    ProviderStatus = "APPROVED",
                    ProviderCategory = remoteTemplate.Category.ToUpperInvariant(),
                    ProviderSyncedAt = now
                };
                _context.CommunicationTemplates.Add(template);
                // The filter above is evaluated lazily against this list, so two remote entries
                // with the same name and language import only once.
                local.Add(template);
            }

            // One save covers both the status updates and the imported rows.
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult<IEnumerable<WhatsAppTemplateDto>>.Success(
                await LoadAsync(cancellationToken));
        }
        catch (Exception exception)
        {
            return OperationResult<IEnumerable<WhatsAppTemplateDto>>.Failure(exception.Message);
        }
    }

    /// <summary>
    /// Returns the reason the body cannot be submitted to WhatsApp,
    /// or null when it can.
    /// </summary>
    public static string? ValidateBody(string? body)
    {
        // Null or whitespace-only input trims to empty and is reported as missing text.
        var text = body?.Trim() ?? string.Empty;
        if (text.Length == 0) return "Enter the message text.";
        // Length is measured after trimming, so surrounding spaces do not count.
        if (text.Length > MaxBodyLength) return "WhatsApp templates can be at most 1024 characters long.";
        // For example "{name}, welcome" and "Hello {name}" are rejected.
        if (text.StartsWith('{') || text.EndsWith('}'))
            return "WhatsApp templates cannot start or end with a placeholder.";
        // "Hi {a} {b}." is rejected, while "Hi {a}, {b}." passes.
        if (AdjacentPlaceholders().IsMatch(text))
            return "Put some text between placeholders; WhatsApp does not allow them side by side.";
        return null;
    }

    /// <summary>
    /// Only the two marketing categories map to MARKETING; every other category, including
    /// Reminder, maps to UTILITY.
    /// </summary>
    public static string MetaCategory(TemplateCategory category)
        => category is TemplateCategory.MarketingPromotion or TemplateCategory.MarketingHealthEducation
            ? "MARKETING" : "UTILITY";

    /// <summary>
    /// Placeholders are recomputed from the body on each mapping, and approval is judged by
    /// WhatsAppMessageComposer.
    /// </summary>
    public static WhatsAppTemplateDto MapToDto(CommunicationTemplate template) => new()
    {
        Id = template.Id,
        Name = template.Name,
        Category = template.Category.ToString(),
        Language = template.Language,
        Body = template.Body,
        IsActive = template.IsActive,
        IsDefault = template.IsDefault,
        ProviderTemplateName = template.ProviderTemplateName,
        ProviderStatus = template.ProviderStatus,
        ProviderCategory = template.ProviderCategory,
        ProviderStatusReason = template.ProviderStatusReason,
        ProviderSyncedAt = template.ProviderSyncedAt,
        Placeholders = Placeholders(template.Body).ToList(),
        IsApproved = WhatsAppMessageComposer.IsApproved(template)
    };

    /// <summary>
    /// Read without tracking because the rows are only mapped to DTOs; ordered by category, then
    /// language, then name.
    /// </summary>
    private async Task<List<WhatsAppTemplateDto>> LoadAsync(CancellationToken cancellationToken)
    {
        var templates = await _context.CommunicationTemplates.AsNoTracking()
            .Where(t => !t.IsDeleted && t.Type == CommunicationType.WhatsApp)
            .OrderBy(t => t.Category).ThenBy(t => t.Language).ThenBy(t => t.Name)
            .ToListAsync(cancellationToken);
        return templates.Select(MapToDto).ToList();
    }

    /// <summary>
    /// An exact language match (ignoring case, so "en_US" equals "en_us") wins; otherwise any
    /// language that normalizes to the same value is taken. Returns null when no remote template
    /// has the name.
    /// </summary>
    private static WhatsAppRemoteTemplate? Match(
        IReadOnlyList<WhatsAppRemoteTemplate> remote, string name, string language)
        => remote.FirstOrDefault(r =>
               r.Name == name &&
               string.Equals(r.Language, language, StringComparison.OrdinalIgnoreCase)) ??
           remote.FirstOrDefault(r =>
               r.Name == name &&
               WhatsAppMessageComposer.NormalizeLanguage(r.Language)
                   == WhatsAppMessageComposer.NormalizeLanguage(language));

    /// <summary>Normalizes a language code to Meta's form, e.g. "en-us" becomes "en_US".</summary>
    private static string ProviderLanguage(string? language)
    {
        // A blank language falls back to "en".
        if (string.IsNullOrWhiteSpace(language)) return "en";
        // Splits at the first separator only: "pt-br" becomes "pt_BR", and "zh_hant_tw" becomes
        // "zh_HANT_TW" because the remainder is uppercased whole.
        var parts = language.Trim().Replace('-', '_').Split('_', 2);
        return parts.Length == 2
            ? parts[0].ToLowerInvariant() + "_" + parts[1].ToUpperInvariant()
            : parts[0].ToLowerInvariant();
    }

    private static string ProviderNameFor(CommunicationTemplate template)
    {
        // When the name yields only "template", the fallback is "clinic_", the category as a
        // parameter name, and the first six hex digits of the Id, e.g. "clinic_<category>_3f2a9c".
        var derived = ToProviderTemplateName(template.Name);
        return derived != "template"
            ? derived
            : "clinic_" + ToParameterName(template.Category.ToString()) + "_" +
              template.Id.ToString("N").Substring(0, 6);
    }

    /// <summary>
    /// Checks run in order, case-insensitively, and the first hit wins, so "cancel_reminder"
    /// becomes Reminder; a name with none of the words becomes Other.
    /// </summary>
    private static TemplateCategory GuessCategory(string name)
    {
        if (name.Contains("reminder", StringComparison.OrdinalIgnoreCase)) return TemplateCategory.Reminder;
        if (name.Contains("cancel", StringComparison.OrdinalIgnoreCase)) return TemplateCategory.Cancellation;
        if (name.Contains("confirm", StringComparison.OrdinalIgnoreCase)) return TemplateCategory.Confirmation;
        return name.Contains("result", StringComparison.OrdinalIgnoreCase)
            ? TemplateCategory.LabResults
            : TemplateCategory.Other;
    }
}
