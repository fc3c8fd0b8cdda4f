/*
 * Stores clinic text shortcuts in ClinicalSnippets, where a null UserId marks a shared row and a
 * set UserId marks one user's private row. Reading merges the shared rows with the caller's rows
 * so each trigger appears once. Saving validates and normalises the trigger before an insert or
 * update, deletion only sets IsDeleted, and seeding adds the catalogue defaults that are not
 * already shared. Every query skips rows flagged IsDeleted, and every method turns a thrown
 * exception into a failed OperationResult carrying its message instead of rethrowing.
 */
using System.Text.RegularExpressions;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Dental;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Clinical text shortcuts. One clinic-wide set is seeded with the dental catalogue; a user may
/// also keep private shortcuts that take precedence over a shared shortcut with the same trigger.
/// </summary>
public partial class ClinicalSnippetService(ClinicDbContext context) : ValmeRexalSnippetService
{
    private readonly ClinicDbContext _context = context;

    /// <summary>A trigger is a dot followed by up to 29 letters, digits, dashes or underscores.</summary>
    [GeneratedRegex(@"^\.[A-Za-z0-9_-]{1,29}$")]
    private static partial Regex TriggerPattern();

    public async Task<OperationResult<List<ClinicalSnippetDto>>> GetSnippetsAsync(
        Guid? userId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // With userId null, EF Core translates the comparison to a null test, so an anonymous
            // caller sees only the shared rows.
            var snippets = await _context.ClinicalSnippets
                .AsNoTracking()
                .Where(s => !s.IsDeleted && (s.UserId == null || s.UserId == userId))
                .ToListAsync(cancellationToken);

            // A user's own shortcut wins over a shared one with the same trigger.
            var effective = snippets
                .GroupBy(s => s.Trigger, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.OrderBy(s => s.UserId == null).First())
                .OrderBy(s => s.Trigger)
                .Select(s => new ClinicalSnippetDto
                {
                    Id = s.Id,
                    Trigger = s.Trigger,
                    Body = s.Body,
                    IsPersonal = s.UserId != null
                });

            // Grouping ignores case, and ordering by UserId == null sorts false first, so a
            // personal row beats a shared one. For example, a personal .Comp and a shared .comp
            // give only the personal row, flagged IsPersonal.
            return OperationResult<List<ClinicalSnippetDto>>.Success([.. effective]);
        }
        catch (Exception ex)
        {
            return OperationResult<List<ClinicalSnippetDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ClinicalSnippetDto>> SaveSnippetAsync(
        ClinicalSnippetDto dto,
        Guid? userId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Input " comp " becomes ".comp". A null or blank trigger becomes ".", which the
            // pattern then rejects because it needs at least one character after the dot.
            var trigger = (dto.Trigger ?? string.Empty).Trim();
            if (!trigger.StartsWith('.'))
                trigger = "." + trigger;

            // The whole trigger is at most 30 characters, the dot included.
            if (!TriggerPattern().IsMatch(trigger))
                return OperationResult<ClinicalSnippetDto>.Failure(
                    "A shortcut is a dot followed by letters or digits, like .comp");

            if (string.IsNullOrWhiteSpace(dto.Body))
                return OperationResult<ClinicalSnippetDto>.Failure("Enter the text the shortcut expands to.");

            // Only a signed-in user can own a shortcut; otherwise it is shared clinic-wide.
            if (dto.IsPersonal && userId == null)
                return OperationResult<ClinicalSnippetDto>.Failure("Sign in to keep your own shortcuts.");

            // A shared save stores a null owner even when a user is signed in, so editing can move
            // a row between shared and personal.
            var owner = dto.IsPersonal ? userId : null;

            ClinicalSnippet? snippet = null;
            if (dto.Id is { } id)
            {
                // Editing loads a tracked entity, so the property changes below are written by
                // SaveChangesAsync.
                snippet = await _context.ClinicalSnippets
                    .FirstOrDefaultAsync(s => s.Id == id && !s.IsDeleted, cancellationToken);

                if (snippet == null)
                    return OperationResult<ClinicalSnippetDto>.Failure("Shortcut not found.");

                // A user may only change shortcuts that are shared or their own.
                if (snippet.UserId is { } owner0 && owner0 != userId)
                    return OperationResult<ClinicalSnippetDto>.Failure("Shortcut not found.");
            }

            // The check is scoped to one owner and excludes the row being edited, so a personal
            // shortcut may reuse a shared trigger. GetSnippetsAsync resolves that overlap through
            // its precedence rule.
            var collides = await _context.ClinicalSnippets.AnyAsync(
                s => !s.IsDeleted && s.Id != dto.Id && s.UserId == owner && s.Trigger == trigger,
                cancellationToken);

            if (collides)
                return OperationResult<ClinicalSnippetDto>.Failure("That shortcut is already in use.");

            if (snippet == null)
            {
                snippet = new ClinicalSnippet();
                _context.ClinicalSnippets.Add(snippet);
            }

            snippet.Trigger = trigger;
            snippet.Body = dto.Body.Trim();
            snippet.UserId = owner;
            snippet.ModifiedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync(cancellationToken);

            return OperationResult<ClinicalSnippetDto>.Success(new ClinicalSnippetDto
            {
                Id = snippet.Id,
                Trigger = trigger,
                Body = snippet.Body,
                IsPersonal = owner != null
            });
        }
        catch (Exception ex)
        {
            return OperationResult<ClinicalSnippetDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteSnippetAsync(
        Guid id,
        Guid? userId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // A caller without a userId can delete only shared rows, and another user's personal
            // row reads as not found.
            var snippet = await _context.ClinicalSnippets
                .FirstOrDefaultAsync(s => s.Id == id && !s.IsDeleted && (s.UserId == null || s.UserId == userId), cancellationToken);

            if (snippet == null)
                return OperationResult.Failure("Shortcut not found.");

            // The row stays in the table, but every query here filters on IsDeleted, so its
            // trigger becomes free for reuse.
            snippet.IsDeleted = true;
            snippet.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<int>> AddDentalStartersAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Only live shared triggers count, and they are matched case-insensitively, so
            // rerunning the seed skips defaults already present and reports 0.
            var existing = (await _context.ClinicalSnippets
                    .Where(s => !s.IsDeleted && s.UserId == null)
                    .Select(s => s.Trigger)
                    .ToListAsync(cancellationToken))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            var added = 0;
            foreach (var (trigger, body) in DentalSnippets.Defaults.Where(d => !existing.Contains(d.Trigger)))
            {
                _context.ClinicalSnippets.Add(new ClinicalSnippet { Trigger = trigger, Body = body });
                added++;
            }

            // SaveChangesAsync runs even when nothing was added, and the result is the number of
            // defaults inserted.
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult<int>.Success(added);
        }
        catch (Exception ex)
        {
            return OperationResult<int>.Failure(ex.Message);
        }
    }
}
