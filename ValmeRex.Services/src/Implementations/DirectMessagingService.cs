/*
 * Keeps Direct messages and address-book entries in the EF Core context and maps them to DTOs.
 * Every query starts from the Messages or Addresses property, which drop rows flagged IsDeleted,
 * so deleted rows never show up in listings, lookups or duplicate checks. Every public method
 * catches any exception and returns a failed OperationResult holding the exception message, so
 * callers never see a throw. SendMessageAsync saves and then rereads through GetMessageByIdAsync,
 * so the returned DTO carries the employee and patient names that the two MapToDto overloads read
 * from loaded navigations.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Direct secure messages between providers and the clinic's Direct address book. Sending
/// records the message as Sent from the sender's address; received messages are stored with
/// IsIncoming set. Deletions are soft.
/// </summary>
public class DirectMessagingService : IDirectMessagingService
{
    /// <summary>
    /// One context serves every call, so entities tracked by one method are the ones its
    /// SaveChangesAsync writes.
    /// </summary>
    private readonly ClinicDbContext _context;

    public DirectMessagingService(ClinicDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Because deletion only sets IsDeleted, deleting an already deleted message finds nothing and
    /// returns not found.
    /// </summary>
    private IQueryable<DirectMessage> Messages => _context.Set<DirectMessage>().Where(m => !m.IsDeleted);
    /// <summary>
    /// CreateAddressAsync checks duplicates against this filtered set, so an address whose row was
    /// soft-deleted can be added again.
    /// </summary>
    private IQueryable<DirectAddress> Addresses => _context.Set<DirectAddress>().Where(a => !a.IsDeleted);

    /// <summary>
    /// A null isIncoming returns both directions; true gives only received messages and false only
    /// sent ones.
    /// </summary>
    public async Task<OperationResult<IEnumerable<DirectMessageDto>>> GetMessagesAsync(bool? isIncoming = null, CancellationToken ct = default)
    {
        try
        {
            // The Includes load sender and patient so MapToDto can fill SenderName and
            // PatientName; no tracking is needed since nothing is saved.
            var query = Messages.AsNoTracking()
                .Include(m => m.SenderEmployee)
                .Include(m => m.Patient)
                .AsQueryable();
            // The property pattern unwraps the nullable flag and adds the filter only when a value
            // was passed.
            if (isIncoming is { } incoming) query = query.Where(m => m.IsIncoming == incoming);
            // Messages without a SentDate sort by CreatedAt instead, newest first.
            var messages = await query
                .OrderByDescending(m => m.SentDate ?? m.CreatedAt)
                .ToListAsync(ct);
            return OperationResult<IEnumerable<DirectMessageDto>>.Success(messages.Select(MapToDto).ToList());
        }
        catch (Exception ex) { return OperationResult<IEnumerable<DirectMessageDto>>.Failure(ex.Message); }
    }

    /// <summary>Opening a received message marks it read.</summary>
    public async Task<OperationResult<DirectMessageDto>> GetMessageByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Tracked on purpose: the read marking below changes this entity and saves it through
            // the shared context.
            var message = await Messages
                .Include(m => m.SenderEmployee)
                .Include(m => m.Patient)
                .FirstOrDefaultAsync(m => m.Id == id, ct);
            if (message == null) return NotFound<DirectMessageDto>("DirectMessage");

            // Only the first opening of a received message is recorded; later calls see ReadDate
            // set and skip the save, and outgoing messages are never marked.
            if (message.IsIncoming && message.ReadDate == null)
            {
                message.ReadDate = DateTime.UtcNow;
                message.Status = DirectMessageStatus.Read;
                // ModifiedAt reuses ReadDate so the two timestamps are identical.
                message.ModifiedAt = message.ReadDate;
                await _context.SaveChangesAsync(ct);
            }
            return OperationResult<DirectMessageDto>.Success(MapToDto(message));
        }
        catch (Exception ex) { return OperationResult<DirectMessageDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// The sender address defaults to the sending employee's own Direct address; the recipient
    /// name is taken from the address book when the address is listed there.
    /// </summary>
    public async Task<OperationResult<DirectMessageDto>> SendMessageAsync(DirectMessageDto dto, CancellationToken ct = default)
    {
        try
        {
            // Trimming before the empty check makes a whitespace-only address fail as missing.
            var recipient = dto.RecipientAddress?.Trim();
            if (string.IsNullOrEmpty(recipient)) return OperationResult<DirectMessageDto>.Failure("Recipient address is required.");
            // The subject is only checked here; it is trimmed when the entity is built.
            if (string.IsNullOrWhiteSpace(dto.Subject)) return OperationResult<DirectMessageDto>.Failure("Subject is required.");

            var sender = dto.SenderAddress?.Trim();
            // A sender address given in the DTO always wins; otherwise the first active,
            // non-deleted address of the sending employee is used, with no ordering among several.
            if (string.IsNullOrEmpty(sender) && dto.SenderEmployeeId is { } employeeId)
            {
                sender = await Addresses
                    .Where(a => a.EmployeeId == employeeId && a.IsActive)
                    .Select(a => a.DirectEmailAddress)
                    .FirstOrDefaultAsync(ct);
            }
            // If no address was given or found, the call fails before anything is written.
            if (string.IsNullOrEmpty(sender)) return OperationResult<DirectMessageDto>.Failure("Sender address is required.");

            var recipientName = dto.RecipientName;
            if (string.IsNullOrWhiteSpace(recipientName))
            {
                // The address book is matched on the exact trimmed recipient string; with no match
                // the name becomes null, even if a whitespace name was sent.
                recipientName = await Addresses
                    .Where(a => a.DirectEmailAddress == recipient)
                    .Select(a => a.DisplayName)
                    .FirstOrDefaultAsync(ct);
            }

            // One timestamp serves as both SentDate and CreatedAt.
            var now = DateTime.UtcNow;
            var message = new DirectMessage
            {
                SenderEmployeeId = dto.SenderEmployeeId,
                SenderAddress = sender,
                PatientId = dto.PatientId,
                RecipientAddress = recipient,
                RecipientName = recipientName,
                Status = DirectMessageStatus.Sent,
                SentDate = now,
                Subject = dto.Subject.Trim(),
                Body = dto.Body ?? string.Empty,
                IsIncoming = false,
                AttachmentPath = dto.AttachmentPath,
                Notes = dto.Notes,
                CreatedAt = now
            };
            _context.Set<DirectMessage>().Add(message);
            await _context.SaveChangesAsync(ct);
            // The reread loads sender and patient for the DTO; since the message is outgoing, no
            // read marking happens. If the reread fails, the caller gets that failure although the
            // message is already saved.
            return await GetMessageByIdAsync(message.Id, ct);
        }
        catch (Exception ex) { return OperationResult<DirectMessageDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteMessageAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Tracked so the IsDeleted flag is saved; the row stays in the table.
            var message = await Messages.FirstOrDefaultAsync(m => m.Id == id, ct);
            if (message == null) return NotFound("DirectMessage");
            message.IsDeleted = true;
            message.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<DirectAddressDto>>> GetAddressBookAsync(CancellationToken ct = default)
    {
        try
        {
            // Sorted by DisplayName, with Employee loaded for EmployeeName.
            var addresses = await Addresses.AsNoTracking()
                .Include(a => a.Employee)
                .OrderBy(a => a.DisplayName)
                .ToListAsync(ct);
            return OperationResult<IEnumerable<DirectAddressDto>>.Success(addresses.Select(MapToDto).ToList());
        }
        catch (Exception ex) { return OperationResult<IEnumerable<DirectAddressDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<DirectAddressDto>> CreateAddressAsync(DirectAddressDto dto, CancellationToken ct = default)
    {
        try
        {
            // The trimmed address is both checked for duplicates and stored, so "  a@x  " and
            // "a@x" count as the same entry.
            var email = dto.DirectEmailAddress?.Trim();
            if (string.IsNullOrEmpty(email)) return OperationResult<DirectAddressDto>.Failure("Direct address is required.");
            if (await Addresses.AnyAsync(a => a.DirectEmailAddress == email, ct))
            {
                // A duplicate gets an already-exists error on an empty result rather than a plain
                // failure message.
                var exists = new OperationResult<DirectAddressDto>();
                exists.AddAlreadyExistsError("DirectAddress");
                return exists;
            }

            var address = new DirectAddress
            {
                DirectEmailAddress = email,
                DisplayName = string.IsNullOrWhiteSpace(dto.DisplayName) ? email : dto.DisplayName.Trim(),
                EmployeeId = dto.EmployeeId,
                Organization = dto.Organization,
                Specialty = dto.Specialty,
                CertificateThumbprint = dto.CertificateThumbprint,
                IsActive = dto.IsActive,
                CreatedAt = DateTime.UtcNow
            };
            _context.Set<DirectAddress>().Add(address);
            await _context.SaveChangesAsync(ct);
            // Loading Employee after the save lets the returned DTO carry EmployeeName when
            // EmployeeId was set.
            await _context.Entry(address).Reference(a => a.Employee).LoadAsync(ct);
            return OperationResult<DirectAddressDto>.Success(MapToDto(address));
        }
        catch (Exception ex) { return OperationResult<DirectAddressDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAddressAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Only the address entry is flagged; messages keep their copied address strings.
            var address = await Addresses.FirstOrDefaultAsync(a => a.Id == id, ct);
            if (address == null) return NotFound("DirectAddress");
            address.IsDeleted = true;
            address.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Sender and patient names are null whenever those navigations were not loaded.
    /// </summary>
    private static DirectMessageDto MapToDto(DirectMessage m) => new()
    {
        Id = m.Id,
        SenderEmployeeId = m.SenderEmployeeId,
        SenderName = m.SenderEmployee?.Name,
        SenderAddress = m.SenderAddress,
        PatientId = m.PatientId,
        PatientName = m.Patient?.Name,
        RecipientAddress = m.RecipientAddress,
        RecipientName = m.RecipientName,
        Status = m.Status,
        SentDate = m.SentDate,
        ReadDate = m.ReadDate,
        Subject = m.Subject,
        Body = m.Body,
        IsIncoming = m.IsIncoming,
        AttachmentPath = m.AttachmentPath,
        Notes = m.Notes
    };

    private static DirectAddressDto MapToDto(DirectAddress a) => new()
    {
        Id = a.Id,
        DirectEmailAddress = a.DirectEmailAddress,
        DisplayName = a.DisplayName,
        EmployeeId = a.EmployeeId,
        EmployeeName = a.Employee?.Name,
        Organization = a.Organization,
        Specialty = a.Specialty,
        CertificateThumbprint = a.CertificateThumbprint,
        IsActive = a.IsActive
    };

    /// <summary>
    /// Both NotFound helpers return a result with a not-found error instead of a failure message,
    /// so callers can tell a missing row from an exception.
    /// </summary>
    private static OperationResult NotFound(string entity)
    {
        var result = new OperationResult();
        result.AddNotFoundError(entity);
        return result;
    }

    private static OperationResult<T> NotFound<T>(string entity)
    {
        var result = new OperationResult<T>();
        result.AddNotFoundError(entity);
        return result;
    }
}
