/*
 * Lets a clinic connect, check, test and disconnect its own WhatsApp Business number, and reports
 * on its message use. The manual path and the Embedded Signup path each check their input and call
 * WhatsApp through IWhatsAppClient. Both then end in SaveAccountAsync, which retires the tenant's
 * earlier accounts and stores the new one with its token protected by WhatsAppClinicContext. The
 * clinic context also supplies the tenant, options, settings and blocking reasons. The test
 * message uses the composer to find a template and the outbox to log and send it. Most public
 * methods turn exceptions, like validation failures, into a failed OperationResult instead of
 * throwing.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.WhatsApp;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Connects a clinic's own WhatsApp number to the platform, either with the details
/// entered by hand or through Embedded Signup.
/// </summary>
public class WhatsAppAccountService : IWhatsAppAccountService, IWhatsAppSignupService
{
    /// <summary>
    /// Shared by every method: account rows are marked deleted and saved through it, and the status
    /// and usage figures are read from it.
    /// </summary>
    private readonly ClinicDbContext _context;
    private readonly WhatsAppClinicContext _clinic;
    private readonly WhatsAppMessageComposer _composer;
    /// <summary>
    /// Logs an outbound message with Enqueue and sends it with TrySendAsync; SendTestMessageAsync
    /// saves the context between the two calls.
    /// </summary>
    private readonly WhatsAppOutbox _outbox;
    /// <summary>
    /// Calls WhatsApp for number details, app subscription, code exchange, number registration and
    /// data sync; each result is read through Success, Value, ErrorMessage and ErrorCode.
    /// </summary>
    private readonly IWhatsAppClient _client;

    public WhatsAppAccountService(
        ClinicDbContext context,
        WhatsAppClinicContext clinic,
        WhatsAppMessageComposer composer,
        WhatsAppOutbox outbox,
        IWhatsAppClient client)
    {
        _context = context;
        _clinic = clinic;
        _composer = composer;
        _outbox = outbox;
        _client = client;
    }

    // ------------------------------------------------------------------ status

    public async Task<OperationResult<WhatsAppStatusDto>> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Without an active tenant the method stops before reading anything.
            if (_clinic.TenantId is not { } tenantId)
                return OperationResult<WhatsAppStatusDto>.Failure("No active tenant.");

            // Either may be null; the DTO reads the clinic through ?. and maps the account only
            // when one exists.
            var clinic = await _clinic.GetClinicAsync(cancellationToken);
            var account = await _clinic.GetAccountAsync(cancellationToken);
            // Window for RecentFailureCount: failures sent in the last seven days, e.g. at noon
            // UTC on a Wednesday it counts failures since noon UTC the previous Wednesday.
            var since = DateTime.UtcNow.AddDays(-7);

            // Platform and Embedded Signup availability both need token encryption, because a
            // connected token is stored only in protected form. IsConnected treats Restricted as
            // connected as well as Active. The three counts skip soft-deleted rows.
            var status = new WhatsAppStatusDto
            {
                AddOnActive = await _clinic.IsAddOnActiveAsync(cancellationToken),
                CountryCode = clinic?.CountryCode,
                CountryAllowed = _clinic.Options.IsCountryAllowed(clinic?.CountryCode),
                PlatformConfigured = _clinic.Options.HasAppCredentials && _clinic.TokenEncryptionConfigured,
                EmbeddedSignupAvailable = _clinic.Options.SupportsEmbeddedSignup && _clinic.TokenEncryptionConfigured,
                Account = account == null ? null : MapToDto(account),
                IsConnected = account is { Status: WhatsAppAccountStatus.Active or WhatsAppAccountStatus.Restricted },
                PendingCount = await _context.CommunicationLogs.CountAsync(
                    l => !l.IsDeleted && l.Type == CommunicationType.WhatsApp && l.Status == DeliveryStatus.Pending,
                    cancellationToken),
                RecentFailureCount = await _context.CommunicationLogs.CountAsync(
                    l => !l.IsDeleted && l.Type == CommunicationType.WhatsApp
                        && l.Status == DeliveryStatus.Failed && l.SentAt >= since,
                    cancellationToken),
                OptedInPatientCount = await _context.PatientCommunicationPreferences.CountAsync(
                    p => !p.IsDeleted && p.OptInWhatsApp, cancellationToken),
                Settings = await _clinic.GetSettingsAsync(cancellationToken),
            };

            return OperationResult<WhatsAppStatusDto>.Success(status);
        }
        catch (Exception ex)
        {
            // Any exception, including one from the database, becomes a failed result that carries
            // only its message.
            return OperationResult<WhatsAppStatusDto>.Failure(ex.Message);
        }
    }

    // ------------------------------------------------------------------ connect

    public async Task<OperationResult<WhatsAppAccountDto>> ConnectManuallyAsync(
        WhatsAppManualConnectDto dto, Guid? userId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            // Stops before any WhatsApp call when the clinic may not connect or when tokens could
            // not be protected for storage.
            var blocked = await GetConnectBlockingReasonAsync(cancellationToken);
            if (blocked != null) return OperationResult<WhatsAppAccountDto>.Failure(blocked);

            // Missing fields become empty strings, so the checks below reject them instead of
            // failing on null.
            var businessAccountId = dto.BusinessAccountId?.Trim() ?? string.Empty;
            var phoneNumberId = dto.PhoneNumberId?.Trim() ?? string.Empty;
            var accessToken = dto.AccessToken?.Trim() ?? string.Empty;

            // Both IDs must be all ASCII digits and the token at least 20 characters after
            // trimming. For example, " 12345 " passes as 12345, but "12a45" or a 19-character
            // token fails with one message that names all three fields.
            if (!IsNumericId(businessAccountId) || !IsNumericId(phoneNumberId) || accessToken.Length < 20)
                return OperationResult<WhatsAppAccountDto>.Failure(
                    "Enter the WhatsApp Business account ID, the phone number ID and an access token.");

            var access = new WhatsAppAccess(accessToken, phoneNumberId, businessAccountId);

            // Confirm the details are real before storing them.
            var phone = await _client.GetPhoneNumberAsync(access, cancellationToken);
            if (!phone.Success)
                return OperationResult<WhatsAppAccountDto>.Failure(
                    $"WhatsApp did not accept these details: {phone.ErrorMessage}");

            // The subscription result is not checked yet. A failed webhook subscription does not
            // stop a manual connection; it is only recorded on the saved account below.
            var subscribed = await _client.SubscribeAppAsync(access, cancellationToken);

            // IsMigration only changes the recorded onboarding method; the steps are the same as
            // for a manual connection.
            var method = dto.IsMigration ? WhatsAppOnboardingMethod.Migration : WhatsAppOnboardingMethod.Manual;
            // A null result means another tenant already holds this phone number ID, and nothing
            // was written.
            var account = await SaveAccountAsync(access, phone.Value, method, isCoexistence: false, userId, cancellationToken);
            if (account == null)
                return OperationResult<WhatsAppAccountDto>.Failure("This WhatsApp number is already connected to another clinic.");

            // The account was already saved inside SaveAccountAsync, so this note needs its own
            // SaveChangesAsync. The connection still returns success.
            if (!subscribed.Success)
            {
                account.LastError = "Incoming messages and delivery reports need webhooks: " + subscribed.ErrorMessage;
                await _context.SaveChangesAsync(cancellationToken);
            }

            return OperationResult<WhatsAppAccountDto>.Success(MapToDto(account));
        }
        catch (Exception ex)
        {
            return OperationResult<WhatsAppAccountDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Does no asynchronous work, so it returns completed tasks. It hands back the app ID,
    /// configuration ID and Graph API version needed to start Embedded Signup.
    /// </summary>
    public Task<OperationResult<WhatsAppEmbeddedSignupConfigDto>> GetEmbeddedSignupConfigAsync(
        CancellationToken cancellationToken = default)
    {
        var options = _clinic.Options;
        if (!options.SupportsEmbeddedSignup)
            return Task.FromResult(OperationResult<WhatsAppEmbeddedSignupConfigDto>.Failure(
                "Embedded Signup is not configured on the server."));

        return Task.FromResult(OperationResult<WhatsAppEmbeddedSignupConfigDto>.Success(
            new WhatsAppEmbeddedSignupConfigDto
            {
                AppId = options.AppId!,
                ConfigurationId = options.EmbeddedSignupConfigId!,
                GraphApiVersion = options.GraphApiVersion,
            }));
    }

    /// <summary>
    /// Runs Embedded Signup in a fixed order: check the input, exchange the code for a token,
    /// subscribe the app, then either request data sync (coexistence) or register the number with
    /// the PIN. It then looks up the number and saves it. Every failure before SaveAccountAsync
    /// returns without writing to the database.
    /// </summary>
    public async Task<OperationResult<WhatsAppAccountDto>> CompleteEmbeddedSignupAsync(
        WhatsAppEmbeddedSignupDto dto, Guid? userId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            // Checked before the blocking reason, so an unconfigured server gets this message even
            // when the clinic is also blocked.
            if (!_clinic.Options.SupportsEmbeddedSignup)
                return OperationResult<WhatsAppAccountDto>.Failure(
                    "Embedded Signup is not configured on the server.");

            var blocked = await GetConnectBlockingReasonAsync(cancellationToken);
            if (blocked != null) return OperationResult<WhatsAppAccountDto>.Failure(blocked);

            // An empty code or a non-numeric business account ID means the signup flow did not
            // return its data.
            if (string.IsNullOrWhiteSpace(dto.Code) || !IsNumericId(dto.BusinessAccountId))
                return OperationResult<WhatsAppAccountDto>.Failure("Meta did not finish the signup. Try again.");

            // Meta sometimes creates the account but not the number. Storing an account
            // without a number leaves the clinic connected to nothing.
            if (!IsNumericId(dto.PhoneNumberId))
                return OperationResult<WhatsAppAccountDto>.Failure(
                    "Meta created the WhatsApp Business account without a phone number. "
                    + "Add a number in WhatsApp Manager, then connect again.");

            // Only a non-coexistence number gets registered, and registration needs a PIN of
            // exactly six ASCII digits. For example, "123456" passes, while "12345" or "12 456"
            // fails. A coexistence signup skips the PIN check.
            if (!dto.IsCoexistence && (dto.Pin is not { Length: 6 } || !dto.Pin.All(char.IsAsciiDigit)))
                return OperationResult<WhatsAppAccountDto>.Failure("Enter a six-digit PIN for two-step verification.");

            // The one-time code from the signup is traded here for the access token that is stored
            // later.
            var exchanged = await _client.ExchangeCodeAsync(dto.Code, cancellationToken);
            if (!exchanged.Success)
                return OperationResult<WhatsAppAccountDto>.Failure(
                    $"Meta did not complete the connection: {exchanged.ErrorMessage}");

            var access = new WhatsAppAccess(exchanged.Value!, dto.PhoneNumberId, dto.BusinessAccountId);

            // Unlike the manual path, a failed subscription here stops the connection.
            var subscribed = await _client.SubscribeAppAsync(access, cancellationToken);
            if (!subscribed.Success)
                return OperationResult<WhatsAppAccountDto>.Failure(
                    $"Meta did not complete the connection: {subscribed.ErrorMessage}");

            string? warning = null;
            if (dto.IsCoexistence)
            {
                // Both sync requests are made even if the first fails, and a failure of either
                // only produces a warning. The message shows the contacts error first, and the
                // history error only when contacts gave none.
                var contacts = await _client.RequestAppDataSyncAsync(access, "smb_app_state_sync", cancellationToken);
                var history = await _client.RequestAppDataSyncAsync(access, "history", cancellationToken);
                if (!contacts.Success || !history.Success)
                    warning = "The chat history could not be requested: "
                        + (contacts.ErrorMessage ?? history.ErrorMessage);
            }
            else
            {
                // Pin is non-null here because the PIN check above ran for every non-coexistence
                // signup.
                var registered = await _client.RegisterPhoneNumberAsync(access, dto.Pin!, cancellationToken);
                if (!registered.Success)
                    return OperationResult<WhatsAppAccountDto>.Failure(
                        $"The number could not be registered for the Cloud API: {registered.ErrorMessage}");
            }

            // This lookup's success is not checked. When it fails, an empty
            // WhatsAppPhoneNumberInfo is passed on, so Apply leaves the display fields at their
            // defaults.
            var phone = await _client.GetPhoneNumberAsync(access, cancellationToken);
            var method = dto.IsCoexistence
                ? WhatsAppOnboardingMethod.Coexistence
                : WhatsAppOnboardingMethod.EmbeddedSignup;

            var account = await SaveAccountAsync(access, phone.Value ?? new WhatsAppPhoneNumberInfo(),
                method, dto.IsCoexistence, userId, cancellationToken);
            if (account == null)
                return OperationResult<WhatsAppAccountDto>.Failure("This WhatsApp number is already connected to another clinic.");

            // The sync warning is stored as LastError after the account is saved, while the result
            // is still a success.
            if (warning != null)
            {
                account.LastError = warning;
                await _context.SaveChangesAsync(cancellationToken);
            }

            return OperationResult<WhatsAppAccountDto>.Success(MapToDto(account));
        }
        catch (Exception ex)
        {
            return OperationResult<WhatsAppAccountDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Soft-deletes every non-deleted account the context returns and marks it Disconnected;
    /// nothing is sent to WhatsApp. With no accounts it returns a not-found error instead of a
    /// plain failure.
    /// </summary>
    public async Task<OperationResult> DisconnectAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var accounts = await _context.WhatsAppAccounts.Where(a => !a.IsDeleted).ToListAsync(cancellationToken);
            if (accounts.Count == 0)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("WhatsAppAccount");
                return notFound;
            }

            foreach (var account in accounts)
            {
                account.Status = WhatsAppAccountStatus.Disconnected;
                account.IsDeleted = true;
            }

            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Re-reads the number from WhatsApp and updates the stored account. The check time and any
    /// error are saved whether the lookup succeeds or not.
    /// </summary>
    public async Task<OperationResult<WhatsAppAccountDto>> RefreshStatusAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var account = await _clinic.GetAccountAsync(cancellationToken);
            if (account == null)
                return OperationResult<WhatsAppAccountDto>.Failure("Connect a WhatsApp number first.");

            // A null access means the stored token can no longer be used, so the user must connect
            // again.
            var access = _clinic.GetAccess(account);
            if (access == null)
                return OperationResult<WhatsAppAccountDto>.Failure("The WhatsApp connection must be renewed. Connect the number again.");

            var phone = await _client.GetPhoneNumberAsync(access, cancellationToken);

            account.LastStatusCheckAt = DateTime.UtcNow;

            // A successful lookup turns an Error status back to Active and clears the stored
            // error. Restricted, Disconnected and other statuses stay as they were.
            if (phone.Success)
            {
                Apply(account, phone.Value!);
                if (account.Status == WhatsAppAccountStatus.Error)
                    account.Status = WhatsAppAccountStatus.Active;
                account.LastError = null;
                account.LastErrorCode = null;
            }
            else
            {
                // Any failure code other than 190 is recorded without changing the status, so an
                // Active account stays Active with LastError set.
                account.LastErrorCode = phone.ErrorCode;
                account.LastError = phone.ErrorMessage;

                // Code 190 is an expired or revoked access token.
                if (phone.ErrorCode == "190")
                    account.Status = WhatsAppAccountStatus.Error;
            }

            await _context.SaveChangesAsync(cancellationToken);

            // A failed lookup is still saved first, then returned as a failure; a generic message
            // is used when WhatsApp gave none.
            return phone.Success
                ? OperationResult<WhatsAppAccountDto>.Success(MapToDto(account))
                : OperationResult<WhatsAppAccountDto>.Failure(phone.ErrorMessage
                    ?? "WhatsApp could not be reached. Try again later.");
        }
        catch (Exception ex)
        {
            return OperationResult<WhatsAppAccountDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Sends one template message to the given number. It checks the clinic may send, normalises
    /// the number, picks a template, fills it with sample values, logs it in the outbox and tries
    /// to send it at once.
    /// </summary>
    public async Task<OperationResult> SendTestMessageAsync(string phoneNumber, Guid? userId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Unlike connecting, sending requires a connected account.
            var blocked = await _clinic.GetBlockingReasonAsync(requireAccount: true, cancellationToken);
            if (blocked != null) return OperationResult.Failure(blocked);

            var clinic = await _clinic.GetClinicAsync(cancellationToken);
            // Converts the entered number to international form with the clinic's country code;
            // null means it could not be read as a usable number.
            var recipient = WhatsAppPhoneNumbers.ToInternational(phoneNumber, clinic.CountryCode);
            if (recipient == null)
                return OperationResult.Failure("Enter a phone number WhatsApp can use, with its country code.");

            // A test uses an approved template, utility first, then marketing.
            CommunicationTemplate? template = null;
            // Because of ??=, the marketing lookup runs only when no approved utility template was
            // found.
            foreach (var category in new[] { TemplateCategory.Utility, TemplateCategory.Marketing })
                template ??= await _composer.FindTemplateAsync(category, CommunicationType.WhatsApp, null,
                    requireApproved: true, cancellationToken: cancellationToken);

            // Last resort: loads every active, non-deleted WhatsApp template and keeps the first
            // one that IsApproved accepts, filtering in memory after the query.
            template ??= (await _context.CommunicationTemplates
                    .Where(t => !t.IsDeleted && t.IsActive && t.Type == CommunicationType.WhatsApp)
                    .ToListAsync(cancellationToken))
                .FirstOrDefault(WhatsAppMessageComposer.IsApproved);

            if (template == null)
                return OperationResult.Failure(
                    "No approved WhatsApp template yet. Submit the starter templates and wait for Meta's approval.");

            // Uses sample values for the template's language, with ClinicName replaced by the real
            // clinic name.
            var values = WhatsAppMessageComposer.SampleValues(template.Language);
            values["ClinicName"] = clinic.Name;

            // No patient is involved, so the normalised number fills both the recipient and the
            // recipient name.
            var log = _outbox.Enqueue(new WhatsAppOutboundMessage
            {
                RecipientName = recipient,
                Recipient = recipient,
                Template = template,
                Body = WhatsAppTemplateText.Render(template.Body, values),
                Values = values,
                Category = template.Category,
                SentByUserId = userId,
            });

            // Saves the queued log before sending, so the attempt is recorded even if sending
            // fails. After a failed send, the error is read back from the log.
            await _context.SaveChangesAsync(cancellationToken);

            return await _outbox.TrySendAsync(log, cancellationToken)
                ? OperationResult.Success()
                : OperationResult.Failure(log.ErrorMessage ?? "WhatsApp did not accept the message.");
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    // ------------------------------------------------------------------ settings

    public async Task<OperationResult<WhatsAppSettingsDto>> SaveSettingsAsync(
        WhatsAppSettingsDto settings, CancellationToken cancellationToken = default)
    {
        try
        {
            // Both reminder offsets must lie between 0 and 168 hours inclusive. For example, 24
            // and 2 pass, but 200 or -1 fails.
            if (settings.ReminderHoursBefore is < 0 or > 168 || settings.SecondReminderHoursBefore is < 0 or > 168)
                return OperationResult<WhatsAppSettingsDto>.Failure(
                    "Reminders can be sent up to 168 hours (7 days) before the appointment.");

            // Rejects a ConsentMode value that matches no enum member, such as an out-of-range
            // number cast to the enum.
            if (!Enum.IsDefined(typeof(WhatsAppConsentMode), settings.ConsentMode))
                return OperationResult<WhatsAppSettingsDto>.Failure("Choose who may receive WhatsApp messages.");

            await _clinic.SaveSettingsAsync(settings, cancellationToken);
            // Returns the settings as received, not re-read after saving.
            return OperationResult<WhatsAppSettingsDto>.Success(settings);
        }
        catch (Exception ex)
        {
            return OperationResult<WhatsAppSettingsDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Summarises WhatsApp messages with timestamps in a half-open range, from inclusive and to
    /// exclusive. For example, the first of one month to the first of the next covers exactly that
    /// month.
    /// </summary>
    public async Task<OperationResult<WhatsAppUsageDto>> GetUsageAsync(
        DateTime from, DateTime to, CancellationToken cancellationToken = default)
    {
        try
        {
            // Equal dates pass but give an empty report, since no timestamp is both at or after
            // from and before to.
            if (to < from)
                return OperationResult<WhatsAppUsageDto>.Failure("The end date must be after the start date.");

            var clinic = await _clinic.GetClinicAsync(cancellationToken);

            // Only the five fields used below are fetched, without tracking. Coexistence echoes
            // are left out of every count.
            var logs = await _context.WhatsAppMessages.AsNoTracking()
                .Where(m => m.Timestamp >= from && m.Timestamp < to && m.Source != WhatsAppMessageSource.CoexistenceEcho)
                .Select(m => new { m.Direction, m.Source, m.Status, m.PricingCategory, m.IsBillable })
                .ToListAsync(cancellationToken);

            // Received counts incoming messages. SentFromApp counts messages sent from the
            // WhatsApp Business app, which get no priced row below.
            var dto = new WhatsAppUsageDto
            {
                From = from,
                To = to,
                Received = logs.Count(m => m.Direction == WhatsAppMessageDirection.Received),
                SentFromApp = logs.Count(m => m.Direction == WhatsAppMessageDirection.Sent
                    && m.Source == WhatsAppMessageSource.BusinessApp),
            };

            // Messages sent through the platform API are grouped by pricing category in lower
            // case, with a missing category grouped as "unknown". Rows are ordered by category, so
            // "Utility" and "utility" share one row.
            foreach (var group in logs.Where(m => m.Direction == WhatsAppMessageDirection.Sent
                    && m.Source == WhatsAppMessageSource.PlatformApi)
                .GroupBy(m => m.PricingCategory?.ToLowerInvariant() ?? "unknown")
                .OrderBy(g => g.Key))
            {
                // Only messages flagged billable are costed; a null IsBillable counts as not
                // billable.
                var billable = group.Count(m => m.IsBillable == true);
                // The rate per billable message for the clinic's country and this category, or
                // null when none is known. For example, a rate of 0.0085 times 120 billable
                // messages gives 1.02, rounded to four decimals.
                var rate = _clinic.Options.RateFor(clinic?.CountryCode, group.Key);

                // Delivered includes Read, so Read is always a subset of Delivered; Failed also
                // counts Undeliverable.
                dto.Rows.Add(new WhatsAppUsageRowDto
                {
                    Category = group.Key,
                    Sent = group.Count(),
                    Delivered = group.Count(m => m.Status is DeliveryStatus.Delivered or DeliveryStatus.Read),
                    Read = group.Count(m => m.Status == DeliveryStatus.Read),
                    Failed = group.Count(m => m.Status is DeliveryStatus.Failed or DeliveryStatus.Undeliverable),
                    Billable = billable,
                    EstimatedCost = rate.HasValue ? Math.Round(rate.Value * billable, 4) : null,
                });
            }

            // The total is null when any row has billable messages but no rate, so a partial sum
            // is never shown as a total. For example, rows of 1.02 and 0.5 give 1.52, but a third
            // row with 3 billable messages and no rate makes the total null.
            dto.EstimatedTotal = dto.Rows.Any(r => r.Billable > 0 && r.EstimatedCost == null)
                ? null
                : dto.Rows.Sum(r => r.EstimatedCost ?? 0);

            return OperationResult<WhatsAppUsageDto>.Success(dto);
        }
        catch (Exception ex)
        {
            return OperationResult<WhatsAppUsageDto>.Failure(ex.Message);
        }
    }

    // ------------------------------------------------------------------ helpers

    private async Task<string?> GetConnectBlockingReasonAsync(CancellationToken cancellationToken)
    {
        // Asks the clinic context without requiring an existing account, because connecting is
        // what creates one.
        var reason = await _clinic.GetBlockingReasonAsync(requireAccount: false, cancellationToken);
        if (reason != null) return reason;

        // A connection stores a protected token, so it is refused when encryption is not
        // configured, even if the clinic is otherwise allowed.
        return _clinic.TokenEncryptionConfigured
            ? null
            : "WhatsApp token encryption is not configured on the server.";
    }

    /// <summary>
    /// Stores the account, replacing any earlier account of this clinic — for
    /// example after a migration or a reconnect.
    /// </summary>
    private async Task<WhatsAppAccount?> SaveAccountAsync(
        WhatsAppAccess access,
        WhatsAppPhoneNumberInfo phone,
        WhatsAppOnboardingMethod method,
        bool isCoexistence,
        Guid? userId,
        CancellationToken cancellationToken)
    {
        // Precondition: WhatsApp has already accepted the access details, and this method only
        // writes to the database. It returns null, without changes, when another tenant holds the
        // number.
        var tenantId = _clinic.TenantId;

        // The number is unique across clinics. Another clinic holding it means
        // this sign-up must stop rather than steal it.
        var held = await _context.WhatsAppAccounts.IgnoreQueryFilters()
            .AnyAsync(a => !a.IsDeleted && a.PhoneNumberId == access.PhoneNumberId && a.TenantId != tenantId,
                cancellationToken);
        // The lookup ignores query filters, so other tenants' accounts are seen. It matches on
        // phone number ID alone, so this tenant reconnecting the same number passes.
        if (held) return null;

        // This query keeps the context's query filters. Every live account it returns is marked
        // Disconnected and deleted, so the new account replaces them.
        foreach (var old in await _context.WhatsAppAccounts.Where(a => !a.IsDeleted).ToListAsync(cancellationToken))
        {
            old.Status = WhatsAppAccountStatus.Disconnected;
            old.IsDeleted = true;
        }

        var now = DateTime.UtcNow;
        // The connected, status-check and creation times share one timestamp, and the token is
        // kept only in the form ProtectToken returns.
        var account = new WhatsAppAccount
        {
            BusinessAccountId = access.BusinessAccountId,
            PhoneNumberId = access.PhoneNumberId,
            AccessTokenProtected = _clinic.ProtectToken(access.AccessToken),
            OnboardingMethod = method,
            IsCoexistence = isCoexistence,
            Status = WhatsAppAccountStatus.Active,
            ConnectedAt = now,
            ConnectedByUserId = userId,
            LastStatusCheckAt = now,
            CreatedAt = now,
        };

        // Fills the display number, verified name, quality rating and messaging tier from the
        // phone lookup.
        Apply(account, phone);

        _context.WhatsAppAccounts.Add(account);
        // One save writes both the retired accounts and the new one.
        await _context.SaveChangesAsync(cancellationToken);

        return account;
    }

    /// <summary>
    /// Copies only the fields WhatsApp returned. A null field keeps the stored value, so a partial
    /// lookup never erases known details.
    /// </summary>
    private static void Apply(WhatsAppAccount account, WhatsAppPhoneNumberInfo phone)
    {
        account.DisplayPhoneNumber = phone.DisplayPhoneNumber ?? account.DisplayPhoneNumber;
        account.VerifiedName = phone.VerifiedName ?? account.VerifiedName;
        account.QualityRating = phone.QualityRating ?? account.QualityRating;
        account.MessagingLimitTier = phone.MessagingLimitTier ?? account.MessagingLimitTier;
    }

    /// <summary>
    /// A valid ID is made of ASCII digits only.
    /// </summary>
    private static bool IsNumericId(string value)
        => !string.IsNullOrWhiteSpace(value) && value.Trim().All(char.IsAsciiDigit);

    /// <summary>
    /// Turns the enums into their names and copies no token, so the DTO can be returned to callers
    /// as it is.
    /// </summary>
    public static WhatsAppAccountDto MapToDto(WhatsAppAccount account) => new()
    {
        Id = account.Id,
        BusinessAccountId = account.BusinessAccountId,
        PhoneNumberId = account.PhoneNumberId,
        DisplayPhoneNumber = account.DisplayPhoneNumber,
        VerifiedName = account.VerifiedName,
        OnboardingMethod = account.OnboardingMethod.ToString(),
        IsCoexistence = account.IsCoexistence,
        Status = account.Status.ToString(),
        QualityRating = account.QualityRating,
        MessagingLimitTier = account.MessagingLimitTier,
        ConnectedAt = account.ConnectedAt,
        LastStatusCheckAt = account.LastStatusCheckAt,
        LastAppActivityAt = account.LastAppActivityAt,
        PaymentIssueAt = account.PaymentIssueAt,
        LastErrorCode = account.LastErrorCode,
        LastError = account.LastError,
    };
}
