using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Resolves who a given WhatsApp user is, and whether they are allowed to be
/// messaged. A sender can show up two ways at once over the Meta API - a phone
/// number in WhatsApp, and one or more usernames - and they are the
/// same person, so both resolve to one WhatsAppContact row.
///
/// That one row is the reconciliation point. It is what an inbound message binds
/// to, what an approved lead becomes the patient of, and where the "this person
/// asked to stop" flag lives.
/// </summary>
public sealed class WhatsAppContactDirectory
{
    private readonly ClinicDbContext _context;
    private readonly ICallerIdService _callerId;

    public WhatsAppContactDirectory(ClinicDbContext context, ICallerIdService callerId)
    {
        _context = context;
        _callerId = callerId;
    }

    public async Task<WhatsAppContact?> FindAsync(string phoneNumber, string? businessScopedUserId, CancellationToken cancellationToken = default)
    {
        if (!string.IsNullOrWhiteSpace(businessScopedUserId))
        {
            // The user ID is tried before the phone number, and unsaved entities before the
            // database, so adds not yet saved are reused.
            var byUser = Local(c => c.BusinessScopedUserId == businessScopedUserId)
                ?? await _context.WhatsAppContacts.FirstOrDefaultAsync(c => c.BusinessScopedUserId == businessScopedUserId, cancellationToken);
            if (byUser is not null)
            {
                return byUser;
            }
        }

        // If a user ID matched nothing, the phone number is tried. A row found this way gets the
        // user ID filled in by GetOrCreateAsync.
        if (!string.IsNullOrWhiteSpace(phoneNumber))
        {
            return Local(c => c.PhoneNumber == phoneNumber)
                ?? await _context.WhatsAppContacts.FirstOrDefaultAsync(c => c.PhoneNumber == phoneNumber, cancellationToken);
        }

        // When both keys are blank, GetOrCreateAsync creates a contact with neither key set.
        return null;
    }

    /// <summary>
    /// Finds the sender's contact, creating and reconciling one if none exists.
    ///
    /// Reconciliation means: a user seen by phone number later turns up keyed by
    /// username, and they are the same person - so the row found by either key
    /// gets both filled in. Without this the same human accrues a number-shaped
    /// contact and a username-shaped one, with the opt-out state split between
    /// them.
    /// </summary>
    public async Task<WhatsAppContact> GetOrCreateAsync(
        string phoneNumber,
        string? businessScopedUserId,
        string? profileName,
        string? username,
        Guid? patientId = null,
        CancellationToken cancellationToken = default)
    {
        var contact = await FindAsync(phoneNumber, businessScopedUserId, cancellationToken);

        if (contact is null)
        {
            contact = new WhatsAppContact { CreatedAt = DateTime.UtcNow };
            // Only tracked here; the caller must save changes.
            _context.WhatsAppContacts.Add(contact);
        }

        // Blank inputs never clear stored values; they only leave them unchanged.
        if (!string.IsNullOrWhiteSpace(phoneNumber))
        {
            contact.PhoneNumber = phoneNumber;
        }

        if (!string.IsNullOrWhiteSpace(businessScopedUserId))
        {
            contact.BusinessScopedUserId = businessScopedUserId;
        }

        if (!string.IsNullOrWhiteSpace(profileName))
        {
            // Longer values are cut, for example a 250-character name keeps its first 200.
            contact.ProfileName = Truncate(profileName, 200);
        }

        if (!string.IsNullOrWhiteSpace(username))
        {
            contact.Username = Truncate(username, 100);
        }

        // A supplied patientId replaces any existing link. Automatic matching runs only while the
        // contact is unlinked, so it never overwrites a link.
        if (patientId is not null)
        {
            contact.PatientId = patientId;
        }
        else if (contact.PatientId is null && !string.IsNullOrWhiteSpace(contact.PhoneNumber))
        {
            contact.PatientId = await MatchPatientAsync(contact.PhoneNumber, cancellationToken);
        }

        return contact;
    }

    /// <summary>
    /// A WhatsApp contact is a patient when their number matches exactly one
    /// Patient. Exactly one, because phone numbers in this system are not unique
    /// - two patients can register the same line - and binding a contact to the
    /// wrong one of them would put one patient's history with another.
    /// </summary>
    public async Task<Guid?> MatchPatientAsync(string phoneNumber, CancellationToken cancellationToken = default)
    {
        // Any leading plus signs are stripped and exactly one is added back, so "123" and "+123"
        // both become "+123".
        var result = await _callerId.IdentifyCallerAsync("+" + phoneNumber.TrimStart('+'), cancellationToken);

        // Zero matches, more than one match, or an invalid result all leave the contact unlinked.
        return result.Valid && result.Response?.Matches is { Count: 1 }
            ? result.Response.Matches[0].PatientId
            : null;
    }

    /// <summary>
    /// May this sender be sent WhatsApp?
    ///
    /// Two stores answer that question and they are not the same shape: the
    /// contact records it as a pair of timestamps, the patient's preferences as a
    /// boolean. This reads both because the caller has one identifier and no
    /// reliable way to know which row holds the answer.
    ///
    /// Under ImpliedUnlessOptedOut a sender with no recorded answer is permitted.
    /// Only an explicit refusal blocks. Under ExplicitOptInRequired they must have said yes.
    /// </summary>
    public async Task<bool> HasConsentAsync(
        Guid? patientId,
        WhatsAppContact? contact,
        WhatsAppConsentMode mode,
        CancellationToken cancellationToken = default)
    {
        // Refusal is checked first because opting out keeps the earlier OptedInAt, so a contact
        // can hold both timestamps.
        if (contact?.OptedOutAt is not null)
        {
            return false;
        }

        if (contact?.OptedInAt is not null)
        {
            return true;
        }

        // Timestamps on the contact take precedence; the patient preference is read only when the
        // contact has neither.
        if (patientId is not null)
        {
            var preference = await _context.PatientCommunicationPreferences
                .Where(p => p.PatientId == patientId && !p.IsDeleted)
                .Select(p => new { p.OptInWhatsApp })
                .FirstOrDefaultAsync(cancellationToken);

            if (preference is not null)
            {
                return preference.OptInWhatsApp;
            }
        }

        // With no answer on either record, the mode alone decides.
        return mode == WhatsAppConsentMode.ImpliedUnlessOptedOut;
    }

    /// <summary>
    /// Records a sender's answer to "may we message you?" on every record that
    /// holds one.
    ///
    /// Writes both the contact and the patient preference. Which of them is
    /// consulted at send time depends on the sender, so recording to one and not
    /// the other leaves the answer half there.
    /// </summary>
    public async Task RecordConsentAsync(
        WhatsAppContact? contact,
        Guid? patientId,
        bool optedIn,
        string? source,
        CancellationToken cancellationToken = default)
    {
        // One timestamp is shared, so the contact and preference record the same instant.
        var now = DateTime.UtcNow;

        if (contact is not null)
        {
            // Opting out keeps the earlier OptedInAt and OptInSource. Opting in clears OptedOutAt,
            // so the latest answer wins in HasConsentAsync.
            contact.OptedInAt = optedIn ? now : contact.OptedInAt;
            contact.OptInSource = optedIn ? source : contact.OptInSource;
            contact.OptedOutAt = optedIn ? null : now;
        }

        if (patientId is null)
        {
            return;
        }

        var preference = await _context.PatientCommunicationPreferences
            .FirstOrDefaultAsync(p => p.PatientId == patientId && !p.IsDeleted, cancellationToken);

        if (preference is null)
        {
            preference = new PatientCommunicationPreference
            {
                PatientId = patientId.Value,
                CreatedAt = now
            };
            _context.PatientCommunicationPreferences.Add(preference);
        }

        preference.OptInWhatsApp = optedIn;

        // Opting out leaves ConsentGiven and ConsentDate as they were.
        if (optedIn)
        {
            preference.ConsentGiven = true;
            preference.ConsentDate = now;
        }
    }

    /// <summary>
    /// The context's own un-saved work counts. A webhook burst can create two
    /// contacts for one number without either having reached the database, and
    /// the lookup has to find the second one rather than making a third.
    /// </summary>
    private WhatsAppContact? Local(Func<WhatsAppContact, bool> predicate)
        => _context.WhatsAppContacts.Local.FirstOrDefault(c => !c.IsDeleted && predicate(c));

    private static string Truncate(string value, int length)
        => value.Length <= length ? value : value[..length];
}
