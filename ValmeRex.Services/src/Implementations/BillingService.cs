/*
 * Manages clinic invoices and their payments on an EF Core ClinicDbContext: reading and searching
 * invoices, creating and editing draft invoices, moving them through Draft, Issued, PartiallyPaid,
 * Paid and Cancelled, recording and voiding payments, and producing billing statistics. Invoice
 * totals are always derived from the item lines (quantity times unit price less line discount,
 * then invoice discount, then tax) by BuildInvoiceAsync, UpdateInvoiceAsync or
 * RecalculateInvoiceTotals. Visit billing turns an examination into an issued invoice holding a
 * consultation line, optional extra services and the visit's unbilled lab orders, and later tops
 * it up with orders filed since. Write methods change tracked entities on the shared context and
 * commit them with one SaveChangesAsync at the end.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace ValmeRex.Services.Implementations;

public partial class BillingService : IBillingService
{
    /// <summary>
    /// The one context every method reads and writes through; helpers such as
    /// ReleaseVisitOrdersAsync and RecalculateInvoiceTotals only change tracked entities and rely
    /// on the calling method to save.
    /// </summary>
    private readonly ClinicDbContext _context;
    /// <summary>
    /// Supplies the next value of the named "InvoiceNumber" and "PaymentReference" sequences.
    /// </summary>
    private readonly IEnumerationFactoryRepository _enumerationRepository;
    /// <summary>
    /// Optional; when it is null, CreateInvoiceFromExaminationAsync cannot find the consultation
    /// service and refuses to bill a fresh visit.
    /// </summary>
    private readonly ValmeRexProfileService? _profiles;

    /// <summary>
    /// The profile service defaults to null, so the service can be constructed with only the
    /// context and the sequence repository for plain invoice and payment work.
    /// </summary>
    public BillingService(
        ClinicDbContext context,
        IEnumerationFactoryRepository enumerationRepository,
        ValmeRexProfileService? profiles = null)
    {
        _context = context;
        _enumerationRepository = enumerationRepository;
        _profiles = profiles;
    }

    #region Invoice Read Operations

    /// <summary>
    /// Loads every navigation MapToInvoiceDto reads, including each line's service, each payment's
    /// receiving user and the package behind a patient package, so the mapping finds that related
    /// data loaded. A soft-deleted invoice is treated as absent and yields null.
    /// </summary>
    public async Task<InvoiceDto?> GetInvoiceByIdAsync(Guid invoiceId)
    {
        var invoice = await _context.Invoices
            .Include(i => i.Patient)
            .Include(i => i.Items)
                .ThenInclude(item => item.MedicalService)
            .Include(i => i.Payments)
                .ThenInclude(p => p.ReceivedByUser)
            .Include(i => i.CareEpisode)
            .Include(i => i.PatientPackage)
                .ThenInclude(pp => pp!.Package)
            .FirstOrDefaultAsync(i => i.Id == invoiceId && !i.IsDeleted);

        // Soft-deleted items and payments are filtered out inside the mapping, not in the query.
        return invoice == null ? null : MapToInvoiceDto(invoice);
    }

    /// <summary>
    /// Same shape as GetInvoiceByIdAsync but matched on the exact invoice number; if several live
    /// invoices shared a number, FirstOrDefault would return just one of them.
    /// </summary>
    public async Task<InvoiceDto?> GetInvoiceByNumberAsync(string invoiceNumber)
    {
        var invoice = await _context.Invoices
            .Include(i => i.Patient)
            .Include(i => i.Items)
                .ThenInclude(item => item.MedicalService)
            .Include(i => i.Payments)
                .ThenInclude(p => p.ReceivedByUser)
            .Include(i => i.CareEpisode)
            .Include(i => i.PatientPackage)
                .ThenInclude(pp => pp!.Package)
            .FirstOrDefaultAsync(i => i.InvoiceNumber == invoiceNumber && !i.IsDeleted);

        return invoice == null ? null : MapToInvoiceDto(invoice);
    }

    /// <summary>
    /// Summary lists include only Patient, because MapToSummaryDto reads nothing else; results come
    /// newest invoice first.
    /// </summary>
    public async Task<List<InvoiceSummaryDto>> GetPatientInvoicesAsync(Guid patientId)
    {
        var invoices = await _context.Invoices
            .Include(i => i.Patient)
            .Where(i => i.PatientId == patientId && !i.IsDeleted)
            .OrderByDescending(i => i.InvoiceDate)
            .ToListAsync();

        return invoices.Select(MapToSummaryDto).ToList();
    }

    public async Task<List<InvoiceSummaryDto>> GetInvoicesByDateRangeAsync(DateTime startDate, DateTime endDate)
    {
        // The lower bound is startDate exactly as passed, while the upper bound goes through
        // EndOfDay, so the time of day on startDate still matters.
        var invoices = await _context.Invoices
            .Include(i => i.Patient)
            .Where(i => i.InvoiceDate >= startDate && i.InvoiceDate <= endDate.EndOfDay() && !i.IsDeleted)
            .OrderByDescending(i => i.InvoiceDate)
            .ToListAsync();

        return invoices.Select(MapToSummaryDto).ToList();
    }

    public async Task<List<InvoiceSummaryDto>> GetInvoicesByStatusAsync(InvoiceStatus status)
    {
        var invoices = await _context.Invoices
            .Include(i => i.Patient)
            .Where(i => i.Status == status && !i.IsDeleted)
            .OrderByDescending(i => i.InvoiceDate)
            .ToListAsync();

        return invoices.Select(MapToSummaryDto).ToList();
    }

    /// <summary>
    /// Each supplied criterion narrows the query further, so criteria combine with AND; null or
    /// blank criteria are skipped, and with none given every live invoice is returned, newest
    /// first.
    /// </summary>
    public async Task<List<InvoiceSummaryDto>> SearchInvoicesAsync(
        string? searchTerm, DateTime? startDate, DateTime? endDate, InvoiceStatus? status)
    {
        var query = _context.Invoices
            .Include(i => i.Patient)
            .Where(i => !i.IsDeleted);

        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            // Both sides are lowercased so the match ignores case; the term can hit the invoice
            // number, the patient's name or the patient's code, and the null checks keep invoices
            // without a patient or a code from breaking the OR.
            searchTerm = searchTerm.ToLower();
            query = query.Where(i =>
                i.InvoiceNumber.ToLower().Contains(searchTerm) ||
                (i.Patient != null && i.Patient.Name.ToLower().Contains(searchTerm)) ||
                (i.Patient != null && i.Patient.Code != null && i.Patient.Code.ToLower().Contains(searchTerm)));
        }

        if (startDate.HasValue)
        {
            query = query.Where(i => i.InvoiceDate >= startDate.Value);
        }

        if (endDate.HasValue)
        {
            // As in GetInvoicesByDateRangeAsync, only the end bound passes through EndOfDay.
            query = query.Where(i => i.InvoiceDate <= endDate.Value.EndOfDay());
        }

        if (status.HasValue)
        {
            query = query.Where(i => i.Status == status.Value);
        }

        var invoices = await query
            .OrderByDescending(i => i.InvoiceDate)
            .ToListAsync();

        return invoices.Select(MapToSummaryDto).ToList();
    }

    #endregion

    #region Invoice Write Operations

    /// <summary>
    /// Saves the built invoice, which starts as a Draft, then reloads it through
    /// GetInvoiceByIdAsync so the caller gets the related data (patient, services) the bare entity
    /// lacks.
    /// </summary>
    public async Task<InvoiceDto?> CreateInvoiceAsync(InvoiceCreateDto dto)
    {
        var invoice = await BuildInvoiceAsync(dto);

        _context.Invoices.Add(invoice);
        await _context.SaveChangesAsync();

        return await GetInvoiceByIdAsync(invoice.Id);
    }

    /// <summary>
    /// Constructs a fresh invoice from <paramref name="dto"/> without
    /// persisting it. Shared by the direct and visit-bound create
    /// paths.
    /// </summary>
    private async Task<Invoice> BuildInvoiceAsync(InvoiceCreateDto dto)
    {
        // InvoiceNumber draws the next sequence value at build time, and InvoiceDate is local time
        // while the ModifiedAt stamps elsewhere use UTC.
        var invoice = new Invoice
        {
            InvoiceNumber = await GenerateInvoiceNumberAsync(),
            PatientId = dto.PatientId,
            ExaminationId = dto.ExaminationId,
            InvoiceDate = DateTime.Now,
            DueDate = dto.DueDate,
            DiscountPercentage = dto.DiscountPercentage,
            DiscountAmount = dto.DiscountAmount,
            TaxPercentage = dto.TaxPercentage,
            Notes = dto.Notes,
            CareEpisodeId = dto.CareEpisodeId,
            PatientPackageId = dto.PatientPackageId,
            BranchId = dto.BranchId,
            Status = InvoiceStatus.Draft,
        };

        decimal subtotal = 0;

        foreach (var itemDto in dto.Items)
        {
            var item = new InvoiceItem
            {
                // Preserve the client-minted identifier so an invoice
                // filed while the clinic server was unreachable can be
                // re-sent and recognised as the same invoice rather
                // than creating a duplicate.
                Id = itemDto.Id ?? Guid.NewGuid(),
                InvoiceId = invoice.Id,
                MedicalServiceId = itemDto.MedicalServiceId,
                Description = itemDto.Description,
                Quantity = itemDto.Quantity,
                UnitPrice = itemDto.UnitPrice,
                DiscountAmount = itemDto.DiscountAmount,
                ToothNumber = itemDto.ToothNumber,
                ToothSurface = itemDto.ToothSurface,
                ItemCodingSystem = itemDto.ItemCodingSystem.HasValue
                    ? (CodingSystem)itemDto.ItemCodingSystem.Value
                    : null,
                ProcedureCode = itemDto.ProcedureCode,
                ProviderEmployeeId = itemDto.ProviderEmployeeId,
                VisitOrderId = itemDto.VisitOrderId
            };

            // Lines are attached through the invoice's Items collection, so adding the invoice to
            // the context also adds them.
            invoice.Items.Add(item);
            subtotal += item.Quantity * item.UnitPrice - item.DiscountAmount;
        }

        invoice.Subtotal = subtotal;

        // A positive percentage overrides any fixed DiscountAmount the dto carried; with no
        // percentage, the fixed amount copied in the initializer is what gets subtracted.
        if (dto.DiscountPercentage is > 0)
        {
            invoice.DiscountAmount = subtotal * (dto.DiscountPercentage.Value / 100);
        }

        var afterDiscount = subtotal - invoice.DiscountAmount;

        // With no positive tax percentage, TaxAmount keeps whatever value the new Invoice starts
        // with.
        if (dto.TaxPercentage is > 0)
        {
            invoice.TaxAmount = afterDiscount * (dto.TaxPercentage.Value / 100);
        }

        invoice.TotalAmount = afterDiscount + invoice.TaxAmount;
        // A new invoice carries no payments; money arrives through RecordPaymentAsync.
        invoice.PaidAmount = 0;

        return invoice;
    }

    /// <summary>
    /// Replaces the header fields and the whole set of lines of a draft and recomputes its totals;
    /// the invoice number, date, branch and paid amount stay as they were. Returns false for a
    /// missing, deleted or non-draft invoice.
    /// </summary>
    public async Task<bool> UpdateInvoiceAsync(Guid invoiceId, InvoiceCreateDto dto)
    {
        var invoice = await _context.Invoices
            .Include(i => i.Items)
            .FirstOrDefaultAsync(i => i.Id == invoiceId && !i.IsDeleted);

        if (invoice == null) return false;

        // Draft invoices are still editable; an issued invoice must
        // never change its figures once the patient has the invoice.
        if (invoice.Status != InvoiceStatus.Draft) return false;

        invoice.PatientId = dto.PatientId;
        invoice.ExaminationId = dto.ExaminationId;
        invoice.DueDate = dto.DueDate;
        invoice.DiscountPercentage = dto.DiscountPercentage;
        invoice.TaxPercentage = dto.TaxPercentage;
        invoice.Notes = dto.Notes;
        invoice.CareEpisodeId = dto.CareEpisodeId;
        invoice.PatientPackageId = dto.PatientPackageId;
        invoice.ModifiedAt = DateTime.UtcNow;

        // The old lines are marked for removal rather than edited in place, and replacements are
        // built from the dto; unlike BuildInvoiceAsync, the replacement lines take no Id from the
        // dto.
        _context.InvoiceItems.RemoveRange(invoice.Items);

        decimal subtotal = 0;
        foreach (var itemDto in dto.Items)
        {
            var item = new InvoiceItem
            {
                InvoiceId = invoice.Id,
                MedicalServiceId = itemDto.MedicalServiceId,
                Description = itemDto.Description,
                Quantity = itemDto.Quantity,
                UnitPrice = itemDto.UnitPrice,
                DiscountAmount = itemDto.DiscountAmount,
                ToothNumber = itemDto.ToothNumber,
                ToothSurface = itemDto.ToothSurface,
                ItemCodingSystem = itemDto.ItemCodingSystem.HasValue
                    ? (CodingSystem)itemDto.ItemCodingSystem.Value
                    : null,
                ProcedureCode = itemDto.ProcedureCode,
                ProviderEmployeeId = itemDto.ProviderEmployeeId,
                VisitOrderId = itemDto.VisitOrderId
            };
            // Lines go straight to the InvoiceItems set here instead of invoice.Items, so the
            // subtotal is summed in this loop rather than by RecalculateInvoiceTotals.
            _context.InvoiceItems.Add(item);

            subtotal += item.Quantity * item.UnitPrice - item.DiscountAmount;
        }

        invoice.Subtotal = subtotal;

        // Unlike BuildInvoiceAsync, both branches assign, so a dto without percentages resets the
        // discount to its fixed amount and the tax to zero instead of keeping earlier values.
        if (dto.DiscountPercentage is > 0)
            invoice.DiscountAmount = subtotal * (dto.DiscountPercentage.Value / 100);
        else
            invoice.DiscountAmount = dto.DiscountAmount;

        var afterDiscount = subtotal - invoice.DiscountAmount;

        if (dto.TaxPercentage is > 0)
            invoice.TaxAmount = afterDiscount * (dto.TaxPercentage.Value / 100);
        else
            invoice.TaxAmount = 0;

        invoice.TotalAmount = afterDiscount + invoice.TaxAmount;

        await _context.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// FindAsync without includes is enough because only header fields change; the lines stay in
    /// place under the soft-deleted header.
    /// </summary>
    public async Task<bool> DeleteInvoiceAsync(Guid invoiceId)
    {
        var invoice = await _context.Invoices.FindAsync(invoiceId);
        if (invoice == null || invoice.IsDeleted) return false;

        // Only a draft can be discarded. Once an invoice is issued it
        // is an immutable financial record; it can be corrected or
        // cancelled, never silently deleted.
        if (invoice.Status != InvoiceStatus.Draft) return false;

        invoice.IsDeleted = true;
        invoice.ModifiedAt = DateTime.UtcNow;

        // Unbill the orders it carried before the assignment vanishes
        // with a soft-deleted row.
        await ReleaseVisitOrdersAsync(invoiceId);
        // The invoice flag and the released lines are committed together by this single save.
        await _context.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// After this transition the invoice can take payments but can no longer be edited or deleted
    /// by the draft-only methods.
    /// </summary>
    public async Task<bool> IssueInvoiceAsync(Guid invoiceId)
    {
        var invoice = await _context.Invoices.FindAsync(invoiceId);
        if (invoice == null || invoice.IsDeleted) return false;

        // Only a draft can be issued.
        if (invoice.Status != InvoiceStatus.Draft) return false;

        invoice.Status = InvoiceStatus.Issued;
        invoice.ModifiedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Any live invoice not already cancelled can be cancelled, a draft included, provided no money
    /// is recorded against it.
    /// </summary>
    public async Task<bool> CancelInvoiceAsync(Guid invoiceId)
    {
        var invoice = await _context.Invoices.FindAsync(invoiceId);
        if (invoice == null || invoice.IsDeleted) return false;
        if (invoice.Status == InvoiceStatus.Cancelled) return false;

        // An invoice with money against it cannot simply be cancelled;
        // the payments must be voided (or refunded) first, otherwise
        // reporting would still count a bill that no longer exists.
        var hasPayments = invoice.PaidAmount > 0 ||
            await _context.Payments.AnyAsync(p => p.InvoiceId == invoiceId && !p.IsDeleted);
        // PaidAmount is checked first, so the database query runs only when the stored figure is
        // not positive; a single live payment row also blocks cancellation even if PaidAmount
        // reads zero.
        if (hasPayments) return false;

        // RecordPaymentAsync refuses cancelled invoices, and this method rejects them on a second
        // call.
        invoice.Status = InvoiceStatus.Cancelled;
        invoice.ModifiedAt = DateTime.UtcNow;

        // A cancelled bill no longer carries its visit orders, so the
        // doctor can re-bill them.
        await ReleaseVisitOrdersAsync(invoiceId);
        await _context.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Unbills the visit orders assigned to an invoice. Soft-deleting
    /// an invoice leaves its item rows in place, so the assignment has
    /// to be cleared explicitly, otherwise the orders could never be
    /// billed again.
    /// </summary>
    private async Task ReleaseVisitOrdersAsync(Guid invoiceId)
    {
        // Only lines with an assigned order are loaded, and soft-deleted lines are not excluded,
        // so every order reference on the invoice is cleared. Nothing is saved here; the caller's
        // SaveChangesAsync commits it.
        var items = await _context.InvoiceItems
            .Where(i => i.InvoiceId == invoiceId && i.VisitOrderId != null)
            .ToListAsync();

        foreach (var item in items)
        {
            item.VisitOrderId = null;
            item.ModifiedAt = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Adds one line to a draft and recomputes totals; returns null for a missing, deleted or
    /// non-draft invoice. Only the descriptive, pricing, tooth and coding fields are taken from the
    /// dto.
    /// </summary>
    public async Task<InvoiceItemDto?> AddInvoiceItemAsync(Guid invoiceId, InvoiceItemCreateDto dto)
    {
        var invoice = await _context.Invoices
            .Include(i => i.Items)
            .FirstOrDefaultAsync(i => i.Id == invoiceId && !i.IsDeleted);

        if (invoice == null) return null;

        // An issued invoice is immutable; items may only be added to a
        // draft.
        if (invoice.Status != InvoiceStatus.Draft) return null;

        var item = new InvoiceItem
        {
            InvoiceId = invoiceId,
            MedicalServiceId = dto.MedicalServiceId,
            Description = dto.Description,
            Quantity = dto.Quantity,
            UnitPrice = dto.UnitPrice,
            DiscountAmount = dto.DiscountAmount,
            ToothNumber = dto.ToothNumber,
            ToothSurface = dto.ToothSurface,
            ItemCodingSystem = dto.ItemCodingSystem.HasValue
                ? (CodingSystem)dto.ItemCodingSystem.Value
                : null,
            ProcedureCode = dto.ProcedureCode
        };

        _context.InvoiceItems.Add(item);
        // Totals are recomputed from invoice.Items, which the Include loaded together with the
        // invoice.
        RecalculateInvoiceTotals(invoice);
        await _context.SaveChangesAsync();

        // The service name is looked up after saving with a separate FindAsync, because the new
        // entity's MedicalService navigation is not loaded.
        return new InvoiceItemDto
        {
            Id = item.Id,
            MedicalServiceId = item.MedicalServiceId,
            ServiceName = dto.MedicalServiceId.HasValue
                ? (await _context.MedicalServices.FindAsync(dto.MedicalServiceId.Value))?.Name
                : null,
            Description = item.Description,
            Quantity = item.Quantity,
            UnitPrice = item.UnitPrice,
            DiscountAmount = item.DiscountAmount,
            ToothNumber = item.ToothNumber,
            ToothSurface = item.ToothSurface,
            ItemCodingSystem = item.ItemCodingSystem.HasValue
                ? (int)item.ItemCodingSystem.Value
                : null,
            ProcedureCode = item.ProcedureCode,
            ProviderEmployeeId = item.ProviderEmployeeId,
        };
    }

    /// <summary>
    /// Edits one line in place and recomputes its invoice's totals; only a line on a draft invoice
    /// can change.
    /// </summary>
    public async Task<bool> UpdateInvoiceItemAsync(Guid itemId, InvoiceItemCreateDto dto)
    {
        var item = await _context.InvoiceItems
            .Include(i => i.Invoice)
            .FirstOrDefaultAsync(i => i.Id == itemId && !i.IsDeleted);

        // item.Invoice is loaded by the Include; should it be null, the status check that follows
        // compares null with Draft, finds them unequal and refuses the edit.
        if (item == null) return false;

        // An issued invoice's items are immutable; only a draft may be
        // edited.
        if (item.Invoice?.Status != InvoiceStatus.Draft) return false;

        item.MedicalServiceId = dto.MedicalServiceId;
        item.Description = dto.Description;
        item.Quantity = dto.Quantity;
        item.UnitPrice = dto.UnitPrice;
        item.DiscountAmount = dto.DiscountAmount;
        item.ToothNumber = dto.ToothNumber;
        item.ToothSurface = dto.ToothSurface;
        item.ItemCodingSystem = dto.ItemCodingSystem.HasValue
            ? (CodingSystem)dto.ItemCodingSystem.Value
            : null;
        item.ProcedureCode = dto.ProcedureCode;
        item.ModifiedAt = DateTime.UtcNow;

        // The invoice is reloaded with its lines; as this is a tracking query, the line edited
        // above comes back as the same tracked instance with its new values, so the recalculation
        // sees them.
        var invoice = await _context.Invoices
            .Include(i => i.Items)
            .FirstOrDefaultAsync(i => i.Id == item.InvoiceId);

        if (invoice != null)
        {
            RecalculateInvoiceTotals(invoice);
        }

        await _context.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Soft-deletes a line of a draft invoice and recomputes the totals without it.
    /// </summary>
    public async Task<bool> DeleteInvoiceItemAsync(Guid itemId)
    {
        var item = await _context.InvoiceItems
            .Include(i => i.Invoice)
            .FirstOrDefaultAsync(i => i.Id == itemId && !i.IsDeleted);

        if (item == null) return false;

        // An issued invoice's items are immutable; only a draft may be
        // edited.
        if (item.Invoice?.Status != InvoiceStatus.Draft) return false;

        item.IsDeleted = true;
        item.ModifiedAt = DateTime.UtcNow;

        // The filtered Include loads live lines, and RecalculateInvoiceTotals also skips IsDeleted
        // rows, so the line just flagged is left out of the totals either way.
        var invoice = await _context.Invoices
            .Include(i => i.Items.Where(it => !it.IsDeleted))
            .FirstOrDefaultAsync(i => i.Id == item.InvoiceId);

        if (invoice != null)
        {
            RecalculateInvoiceTotals(invoice);
        }

        await _context.SaveChangesAsync();
        return true;
    }

    #endregion

    #region Payment Operations

    /// <summary>
    /// Records a payment on an issued or partly paid invoice and advances its status; returns null
    /// for a missing, deleted, draft or cancelled invoice, or when today's cash day for the
    /// invoice's branch is closed.
    /// </summary>
    public async Task<PaymentDto?> RecordPaymentAsync(PaymentCreateDto dto, Guid? receivedByUserId = null)
    {
        var invoice = await _context.Invoices.FindAsync(dto.InvoiceId);
        if (invoice == null || invoice.IsDeleted) return null;
        if (invoice.Status == InvoiceStatus.Draft ||
            invoice.Status == InvoiceStatus.Cancelled)
            return null;

        // Anything banked today is banked on a locked day once the day
        // is closed; a correction then goes through the refund path.
        if (await CashClosingService.IsClosedAsync(
                _context, DateTime.Today, invoice.BranchId))
            return null;

        // PaymentDate is local time, matching the DateTime.Today used for the closed-day check
        // above.
        var payment = new Payment
        {
            PaymentReference = await GeneratePaymentReferenceAsync(),
            InvoiceId = dto.InvoiceId,
            PaymentDate = DateTime.Now,
            Amount = dto.Amount,
            Method = dto.Method,
            TransactionReference = dto.TransactionReference,
            Notes = dto.Notes,
            ReceivedByUserId = receivedByUserId
        };

        _context.Payments.Add(payment);

        // Update invoice paid amount and status
        invoice.PaidAmount += dto.Amount;
        invoice.ModifiedAt = DateTime.UtcNow;

        // Worked example: on a total of 200, a first payment of 150 gives PartiallyPaid, and a
        // second of 50 reaches 200 and gives Paid. An overpayment also counts as Paid, and a
        // zero-total invoice becomes Paid on a payment of zero or more.
        if (invoice.PaidAmount >= invoice.TotalAmount)
        {
            invoice.Status = InvoiceStatus.Paid;
        }
        else if (invoice.PaidAmount > 0)
        {
            invoice.Status = InvoiceStatus.PartiallyPaid;
        }

        await _context.SaveChangesAsync();

        // InvoiceNumber comes from the invoice loaded above; ReceivedByUserName is not filled,
        // since the receiving user was not loaded.
        return new PaymentDto
        {
            Id = payment.Id,
            PaymentReference = payment.PaymentReference,
            InvoiceId = payment.InvoiceId,
            InvoiceNumber = invoice.InvoiceNumber,
            PaymentDate = payment.PaymentDate,
            Amount = payment.Amount,
            Method = payment.Method,
            TransactionReference = payment.TransactionReference,
            Notes = payment.Notes
        };
    }

    /// <summary>
    /// Like the other payment readers, treats a soft-deleted (voided) payment as absent.
    /// </summary>
    public async Task<PaymentDto?> GetPaymentByIdAsync(Guid paymentId)
    {
        var payment = await _context.Payments
            .Include(p => p.Invoice)
            .Include(p => p.ReceivedByUser)
            .FirstOrDefaultAsync(p => p.Id == paymentId && !p.IsDeleted);

        if (payment == null) return null;

        return new PaymentDto
        {
            Id = payment.Id,
            PaymentReference = payment.PaymentReference,
            InvoiceId = payment.InvoiceId,
            InvoiceNumber = payment.Invoice?.InvoiceNumber,
            PaymentDate = payment.PaymentDate,
            Amount = payment.Amount,
            Method = payment.Method,
            TransactionReference = payment.TransactionReference,
            Notes = payment.Notes,
            ReceivedByUserName = payment.ReceivedByUser?.DisplayName
        };
    }

    /// <summary>
    /// Lists an invoice's live payments newest first, with the receiving user's display name.
    /// </summary>
    public async Task<List<PaymentDto>> GetInvoicePaymentsAsync(Guid invoiceId)
    {
        var payments = await _context.Payments
            .Include(p => p.Invoice)
            .Include(p => p.ReceivedByUser)
            .Where(p => p.InvoiceId == invoiceId && !p.IsDeleted)
            .OrderByDescending(p => p.PaymentDate)
            .ToListAsync();

        return payments.Select(p => new PaymentDto
        {
            Id = p.Id,
            PaymentReference = p.PaymentReference,
            InvoiceId = p.InvoiceId,
            InvoiceNumber = p.Invoice?.InvoiceNumber,
            PaymentDate = p.PaymentDate,
            Amount = p.Amount,
            Method = p.Method,
            TransactionReference = p.TransactionReference,
            Notes = p.Notes,
            ReceivedByUserName = p.ReceivedByUser?.DisplayName
        }).ToList();
    }

    /// <summary>
    /// Payments in the range across all invoices; the lower bound is used as passed and the upper
    /// bound goes through EndOfDay.
    /// </summary>
    public async Task<List<PaymentDto>> GetPaymentsByDateRangeAsync(DateTime startDate, DateTime endDate)
    {
        var payments = await _context.Payments
            .Include(p => p.Invoice)
            .Include(p => p.ReceivedByUser)
            .Where(p => p.PaymentDate >= startDate && p.PaymentDate <= endDate.EndOfDay() && !p.IsDeleted)
            .OrderByDescending(p => p.PaymentDate)
            .ToListAsync();

        return payments.Select(p => new PaymentDto
        {
            Id = p.Id,
            PaymentReference = p.PaymentReference,
            InvoiceId = p.InvoiceId,
            InvoiceNumber = p.Invoice?.InvoiceNumber,
            PaymentDate = p.PaymentDate,
            Amount = p.Amount,
            Method = p.Method,
            TransactionReference = p.TransactionReference,
            Notes = p.Notes,
            ReceivedByUserName = p.ReceivedByUser?.DisplayName
        }).ToList();
    }

    /// <summary>
    /// Soft-deletes a payment and takes its amount back off the invoice; refused when the payment
    /// does not exist, is already voided, or its cash day for the invoice's branch is closed.
    /// </summary>
    public async Task<bool> VoidPaymentAsync(Guid paymentId)
    {
        var payment = await _context.Payments
            .Include(p => p.Invoice)
            .FirstOrDefaultAsync(p => p.Id == paymentId && !p.IsDeleted);

        if (payment == null) return false;
        // The day's books are closed: no payment banked on it can be
        // undone. A correction then goes through the refund path.
        if (await CashClosingService.IsClosedAsync(
                _context, payment.PaymentDate, payment.Invoice?.BranchId))
            return false;

        payment.IsDeleted = true;
        payment.ModifiedAt = DateTime.UtcNow;

        // Update invoice paid amount
        if (payment.Invoice != null)
        {
            // Worked example: a total of 200 paid by 150 and 50; voiding the 50 leaves 150, below
            // 200, so PartiallyPaid; voiding the 150 as well leaves 0 and the invoice returns to
            // Issued. If the remainder still covers the total, the status is left as it was.
            payment.Invoice.PaidAmount -= payment.Amount;
            // Clamping keeps PaidAmount from going below zero.
            if (payment.Invoice.PaidAmount < 0) payment.Invoice.PaidAmount = 0;

            // Update status
            if (payment.Invoice.PaidAmount == 0)
            {
                payment.Invoice.Status = InvoiceStatus.Issued;
            }
            else if (payment.Invoice.PaidAmount < payment.Invoice.TotalAmount)
            {
                payment.Invoice.Status = InvoiceStatus.PartiallyPaid;
            }
            payment.Invoice.ModifiedAt = DateTime.UtcNow;
        }

        await _context.SaveChangesAsync();
        return true;
    }

    #endregion

    #region Statistics & Reports

    /// <summary>
    /// With no range given it covers the twelve months up to today. Every figure comes from the
    /// invoices and live payments loaded for that range, so TodayRevenue, MonthRevenue and
    /// DailyRevenue count only payments that also fall inside it.
    /// </summary>
    public async Task<BillingStatisticsDto> GetBillingStatisticsAsync(DateTime? startDate = null, DateTime? endDate = null)
    {
        startDate ??= DateTime.Today.AddMonths(-12);
        endDate ??= DateTime.Today;

        // Both sets are loaded into memory, and every total below is computed with LINQ over those
        // lists.
        var invoices = await _context.Invoices
            .Where(i => !i.IsDeleted && i.InvoiceDate >= startDate && i.InvoiceDate <= endDate.EndOfDay())
            .ToListAsync();

        var payments = await _context.Payments
            .Where(p => !p.IsDeleted && p.PaymentDate >= startDate && p.PaymentDate <= endDate.EndOfDay())
            .ToListAsync();

        // today is local midnight, compared against local-time payment dates and due dates.
        var today = DateTime.Today;
        var firstDayOfMonth = new DateTime(today.Year, today.Month, 1);

        // UnpaidInvoices and OverdueInvoices count only Issued and PartiallyPaid invoices; an
        // overdue one is among them and has a due date before today.
        var stats = new BillingStatisticsDto
        {
            TotalRevenue = payments.Sum(p => p.Amount),
            // Outstanding vs the billed scope everywhere else: a
            // draft was never issued, so it owes nothing, and including
            // them here would overstate the debt.
            TotalOutstanding = invoices
                .Where(i => InvoiceRevenue.BilledStatuses.Contains(i.Status) &&
                            i.Status != InvoiceStatus.Paid)
                .Sum(i => i.TotalAmount - i.PaidAmount),
            TotalInvoices = invoices.Count,
            PaidInvoices = invoices.Count(i => i.Status == InvoiceStatus.Paid),
            UnpaidInvoices = invoices.Count(i => i.Status == InvoiceStatus.Issued || i.Status == InvoiceStatus.PartiallyPaid),
            OverdueInvoices = invoices.Count(i =>
                (i.Status == InvoiceStatus.Issued || i.Status == InvoiceStatus.PartiallyPaid) &&
                i.DueDate.HasValue && i.DueDate.Value < today),
            TodayRevenue = payments.Where(p => p.PaymentDate.Date == today).Sum(p => p.Amount),
            MonthRevenue = payments.Where(p => p.PaymentDate >= firstDayOfMonth).Sum(p => p.Amount)
        };

        // Daily revenue for the last 30 days
        var last30Days = DateTime.Today.AddDays(-30);
        // Groups by calendar day over about the last thirty days, summing amounts and counting
        // distinct invoices paid that day, so two payments on one invoice count it once; days with
        // no payments produce no entry.
        stats.DailyRevenue = payments
            .Where(p => p.PaymentDate >= last30Days)
            .GroupBy(p => p.PaymentDate.Date)
            .Select(g => new DailyRevenueDto
            {
                Date = g.Key,
                Amount = g.Sum(p => p.Amount),
                InvoiceCount = g.Select(p => p.InvoiceId).Distinct().Count()
            })
            .OrderBy(d => d.Date)
            .ToList();

        // Payment method breakdown
        stats.PaymentMethodBreakdown = payments
            .GroupBy(p => p.Method)
            .Select(g => new PaymentMethodBreakdownDto
            {
                Method = g.Key,
                Amount = g.Sum(p => p.Amount),
                Count = g.Count()
            })
            .OrderByDescending(p => p.Amount)
            .ToList();

        return stats;
    }

    #endregion

    #region Invoice From Examination

    /// <summary>
    /// Bills an examination. If it already has a live visit charge, only orders filed since are
    /// billed, as a separate issued invoice; otherwise a new charge is raised from the configured
    /// consultation service, any requested extra services and the unbilled orders. Returns a
    /// failure result when the visit, its patient or the consultation service cannot be found.
    /// </summary>
    public async Task<OperationResult<InvoiceDto>> CreateInvoiceFromExaminationAsync(
        Guid examinationId, List<Guid>? serviceIds = null)
    {
        // Visit data may only exist as bundle content mirrored in the
        // cache — an online visit ships to the clinic as its bundle
        // over the sync channel and is never saved to the clinic's
        // own database.
        var examination = await _context.Examinations
            .AsNoTracking()
            .Include(e => e.Booking)
            .FirstOrDefaultAsync(e => e.Id == examinationId && !e.IsDeleted);

        // An examination that is missing, deleted, without a booking, or whose booking has no
        // patient fails here; the pattern also binds the patient id for later use.
        if (examination?.Booking?.PatientId is not { } patientId)
            return OperationResult<InvoiceDto>.Failure(
                "This visit was not found. A visit saved in the app can be " +
                "billed once it has synced.");

        // The unbilled orders are the charge the visit has generated
        // so far. They are fetched on every path: the saved charge is
        // then topped up with orders filed since it was raised, which
        // is how a lab result or a logged dose reaches the patient's
        // bill without anyone re-raising anything.
        var orders = await UnbilledVisitOrdersAsync(examinationId);

        // Already charged: add the unbilled orders to the existing
        // draft rather than raising a second invoice for the same
        // encounter; billing twice is a clinical and financial defect.
        var existingCharge = await FindVisitChargeAsync(examinationId);
        if (existingCharge != null)
        {
            // With nothing new to bill, the existing charge is returned unchanged and no invoice
            // is created.
            if (orders.Count == 0)
                return OperationResult<InvoiceDto>.Success(existingCharge);

            // Each resumed bill gets its own document. Reusing the
            // charge raised at the morning's payment would put 18:05
            // on a receipt the patient hands over at 07:05.
            return await SaveVisitInvoiceAsync(new InvoiceCreateDto
            {
                PatientId = patientId,
                ExaminationId = examinationId,
                BranchId = examination!.Booking!.BranchId,
                Items = orders
            }, isVisitCharge: false, examinationId);
        }

        // With _profiles null, the consultation id stays null and billing fails below just as if
        // the profile had none set.
        var consultationId = _profiles == null
            ? (Guid?)null
            : (await _profiles.GetCurrentProfileAsync())?.ConsultationServiceId;
        if (consultationId == null)
            return OperationResult<InvoiceDto>.Failure(
                "Choose the consultation service in Clinic settings before " +
                "billing visits.");

        // The configured service must also exist, be active and not be deleted; otherwise the same
        // failure is returned.
        var consultation = await _context.MedicalServices
            .AsNoTracking()
            .FirstOrDefaultAsync(s =>
                s.Id == consultationId && s.IsActive && !s.IsDeleted);
        if (consultation == null)
            return OperationResult<InvoiceDto>.Failure(
                "Choose the consultation service in Clinic settings before " +
                "billing visits.");

        // The visit's materialised doctor first: a late creator could
        // be the secretary, but the encounter belongs to the doctor
        // the booking was with.
        var doctorId = examination.EmployeeId ?? examination.Booking!.DoctorEmployeeId;

        // The consultation line comes first, at quantity 1 and the service's current price, with
        // the visit's doctor as provider.
        var dto = new InvoiceCreateDto
        {
            PatientId = patientId,
            ExaminationId = examinationId,
            // The visit carries the branch for multi-branch roll-ups; the
            // invoice bills the same place the patient was seen.
            BranchId = examination.Booking.BranchId,
            Items =
            [
                new InvoiceItemCreateDto
                {
                    MedicalServiceId = consultation.Id,
                    Description = consultation.Name,
                    Quantity = 1,
                    UnitPrice = consultation.Price,
                    ProcedureCode = consultation.Code,
                    ProviderEmployeeId = doctorId
                }
            ]
        };

        // Extra services are fetched by id; the consultation is excluded so it cannot be billed
        // twice, inactive or deleted services are dropped, and an id repeated in serviceIds still
        // yields one line because the query returns each service once.
        if (serviceIds is { Count: > 0 })
        {
            var services = await _context.MedicalServices
                .AsNoTracking()
                .Where(s =>
                    serviceIds.Contains(s.Id) && s.Id != consultation.Id &&
                        s.IsActive && !s.IsDeleted)
                .ToListAsync();

            dto.Items.AddRange(services.Select(service => new InvoiceItemCreateDto
            {
                MedicalServiceId = service.Id,
                Description = service.Name,
                Quantity = 1,
                UnitPrice = service.Price,
                ProcedureCode = service.Code,
                ProviderEmployeeId = doctorId
            }));
        }

        // The visit's unbilled orders join the charge as linked items:
        // each carries its order id, so a bill that is never paid
        // unbills them and another add remains possible.
        dto.Items.AddRange(orders);

        // isVisitCharge marks this invoice as the encounter's charge, which FindVisitChargeAsync
        // later finds and the race handling relies on.
        return await SaveVisitInvoiceAsync(dto, isVisitCharge: true, examinationId);
    }

    /// <summary>
    /// Persists a visit charge with assurance against the only race
    /// two devices can produce. The visit-charge index is unique per
    /// encounter, but the check-then-save above is a snapshot: two
    /// clinics creating the same encounter together could otherwise
    /// both succeed and double-bill. The loser's save is caught, every
    /// tracked entity is detached (a thrown save leaves the context
    /// tracking throwaway state a retry must not be poisoned by) and
    /// the winning charge is returned in its place — the two devices
    /// end up merging one charge.
    /// </summary>
    private async Task<OperationResult<InvoiceDto>> SaveVisitInvoiceAsync(
        InvoiceCreateDto dto, bool isVisitCharge, Guid examinationId)
    {
        // BuildInvoiceAsync creates a Draft; it is switched to Issued before saving, so a visit
        // invoice cannot be edited or deleted through the draft-only methods and can take payments
        // at once.
        var invoice = await BuildInvoiceAsync(dto);
        if (isVisitCharge)
            invoice.VisitChargeExaminationId = examinationId;
        invoice.Status = InvoiceStatus.Issued;
        _context.Invoices.Add(invoice);

        try
        {
            await _context.SaveChangesAsync();
        }
        catch (DbUpdateException)
        {
            // Detaching the lines and then the header lets this context go on being used without
            // retrying the failed inserts on its next save.
            foreach (var item in invoice.Items)
                _context.Entry(item).State = EntityState.Detached;
            _context.Entry(invoice).State = EntityState.Detached;

            // The contended signal depends on what was just saved. A
            // resume contends on the unbilled-order index; the
            // original save contends on the visit-charge index.
            var orderIds = dto.Items
                .Where(i => i.VisitOrderId != null)
                .Select(i => i.VisitOrderId!.Value)
                .ToList();
            // For the encounter's first charge the winner is the visit charge now on record; for a
            // top-up it is the invoice of any live line already holding one of these orders. With
            // no order ids the lookup finds nothing.
            var winnerId = isVisitCharge
                ? (await FindVisitChargeAsync(examinationId))?.Id
                : await _context.InvoiceItems
                    .AsNoTracking()
                    .Where(i => orderIds.Contains(i.VisitOrderId!.Value) &&
                                !i.IsDeleted)
                    .Select(i => (Guid?)i.InvoiceId)
                    .FirstOrDefaultAsync();

            // If no winner can be found, the original exception is rethrown to the caller.
            if (winnerId is { } won && await GetInvoiceByIdAsync(won) is { } winner)
                return OperationResult<InvoiceDto>.Success(winner);

            throw;
        }

        // Reloading gives the caller the full DTO with related data.
        var created = await GetInvoiceByIdAsync(invoice.Id);
        return created == null
            ? OperationResult<InvoiceDto>.Failure("The invoice could not be created.")
            : OperationResult<InvoiceDto>.Success(created);
    }

    /// <summary>
    /// Visit orders for laboratory tests billed through a clinic service and that no live, non-cancelled
    /// invoice line (VisitOrderId) charges yet, with the test and the service.
    /// </summary>
    private IQueryable<UnbilledOrder> UnbilledOrdersQuery() =>
        from order in _context.VisitMedicalInvestigations
        where !order.IsDeleted
        join test in _context.MedicalInvestigations on order.InvestigationId equals test.Id
        join service in _context.MedicalServices on test.MedicalServiceId equals (Guid?)service.Id
        where test.Kind == InvestigationKind.Lab && !service.IsDeleted
              && !_context.InvoiceItems.Any(item => item.VisitOrderId == order.Id && !item.IsDeleted
                  && item.Invoice != null && !item.Invoice.IsDeleted && item.Invoice.Status != InvoiceStatus.Cancelled)
        select new UnbilledOrder { Order = order, Test = test, Service = service };

    /// <summary>
    /// The visit's in-clinic orders that have no live charge
    /// assigned, as invoice line items tying each order to itself.
    /// </summary>
    private async Task<List<InvoiceItemCreateDto>> UnbilledVisitOrdersAsync(
        Guid examinationId)
    {
        // Orders come oldest first, ties broken by test name, so lines appear in the order they
        // were filed.
        var orders = await UnbilledOrdersQuery()
            .Where(o => o.Order.ExaminationId == examinationId)
            .OrderBy(o => o.Order.CreatedAt)
            .ThenBy(o => o.Test.Name)
            .Select(o => new
            {
                OrderId = o.Order.Id,
                o.Test.Name,
                ServiceId = o.Service.Id,
                Price = o.Service.Price,
                Code = o.Service.Code
            })
            .ToListAsync();

        // Each order becomes one line at quantity 1, priced from its service's current price, with
        // VisitOrderId tying the line to the order; no provider is set on these lines.
        return orders.Select(o => new InvoiceItemCreateDto
        {
            MedicalServiceId = o.ServiceId,
            Description = o.Name,
            Quantity = 1,
            UnitPrice = o.Price,
            ProcedureCode = o.Code,
            VisitOrderId = o.OrderId
        }).ToList();
    }

    /// <summary>
    /// The visit's live charge, if one has been raised — the row the
    /// unique visit-charge index anchors to its encounter.
    /// </summary>
    private async Task<InvoiceDto?> FindVisitChargeAsync(Guid examinationId)
    {
        // Cancelled and deleted invoices are ignored, so after a cancellation the encounter can be
        // charged again.
        var id = await _context.Invoices
            .AsNoTracking()
            .Where(i => i.VisitChargeExaminationId == examinationId &&
                        !i.IsDeleted &&
                        i.Status != InvoiceStatus.Cancelled)
            .Select(i => (Guid?)i.Id)
            .FirstOrDefaultAsync();

        // A hit is reloaded through GetInvoiceByIdAsync for the full DTO.
        return id is { } chargeId ? await GetInvoiceByIdAsync(chargeId) : null;
    }

    /// <summary>
    /// One visit order joined to its laboratory test and the chargeable
    /// service that prices it.
    /// </summary>
    private sealed class UnbilledOrder
    {
        /// <summary>
        /// Required init-only members, so each instance is fully built in the query's select.
        /// </summary>
        public required VisitMedicalInvestigation Order { get; init; }
        public required MedicalInvestigation Test { get; init; }
        public required MedicalService Service { get; init; }
    }

    /// <summary>
    /// Lists visits in the date range that have no live invoice or still have unbilled lab orders,
    /// newest visit first, with the doctor's name filled in where found.
    /// </summary>
    public async Task<OperationResult<List<UnbilledVisitDto>>> GetUnbilledVisitsAsync(
        DateTime startDate, DateTime endDate)
    {
        // Whole days: from is the start day's midnight and to the midnight after the end day, used
        // exclusively, so every visit on the end day is included whatever its time.
        var from = startDate.Date;
        var to = endDate.Date.AddDays(1);

        // An order with no live charge assigned is unbilled work.
        var unbilledOrders = UnbilledOrdersQuery();

        // Visits without a booking or a patient, or whose booking is deleted, are left out.
        // IsBilled counts any live, non-cancelled invoice on the examination, not only the visit
        // charge, and the order count reuses the unbilled query as a subquery, so all of this runs
        // as one database query.
        var rows = await _context.Examinations
            .AsNoTracking()
            .Where(e => !e.IsDeleted && e.Date >= from && e.Date < to &&
                        e.Booking != null &&
                        e.Booking.PatientId != null &&
                        !e.Booking.IsDeleted)
            .Select(e => new UnbilledVisitDto
            {
                ExaminationId = e.Id,
                PatientId = e.Booking!.PatientId!.Value,
                PatientName = e.Booking.Patient == null ? null : e.Booking.Patient.Name,
                PatientCode = e.Booking.Patient == null ? null : e.Booking.Patient.Code,
                VisitDate = e.Date,
                BookingNumber = e.Booking.Number,
                DoctorEmployeeId = e.EmployeeId ?? e.Booking.DoctorEmployeeId,
                IsBilled = _context.Invoices.Any(i =>
                    i.ExaminationId == e.Id && !i.IsDeleted &&
                    i.Status != InvoiceStatus.Cancelled),
                UnbilledOrderCount = unbilledOrders.Count(o => o.Order.ExaminationId == e.Id)
            })
            .Where(v => !v.IsBilled || v.UnbilledOrderCount > 0)
            .OrderByDescending(v => v.VisitDate)
            .ToListAsync();

        // Doctor names are resolved in one further query over the distinct ids rather than per
        // row.
        var doctorIds = rows
            .Where(v => v.DoctorEmployeeId.HasValue)
            .Select(v => v.DoctorEmployeeId!.Value)
            .Distinct()
            .ToList();

        if (doctorIds.Count > 0)
        {
            var doctorNames = await _context.Employees
                .AsNoTracking()
                .Where(e => doctorIds.Contains(e.Id))
                .ToDictionaryAsync(e => e.Id, e => e.Name);

            foreach (var row in rows)
            {
                // A doctor id with no matching employee leaves DoctorName unset.
                if (row.DoctorEmployeeId is { } id &&
                    doctorNames.TryGetValue(id, out var name))
                {
                    row.DoctorName = name;
                }
            }
        }

        return OperationResult<List<UnbilledVisitDto>>.Success(rows);
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Each call draws the next value of the "InvoiceNumber" sequence from the repository.
    /// </summary>
    public async Task<string> GenerateInvoiceNumberAsync()
    {
        return await _enumerationRepository.GetNextValueAsync("InvoiceNumber");
    }

    /// <summary>
    /// Each call draws the next value of the "PaymentReference" sequence.
    /// </summary>
    public async Task<string> GeneratePaymentReferenceAsync()
    {
        return await _enumerationRepository.GetNextValueAsync("PaymentReference");
    }

    /// <summary>
    /// Recomputes header totals from the invoice's live lines after an item-level edit. A positive
    /// DiscountPercentage recomputes the discount from the new subtotal; otherwise the stored
    /// DiscountAmount is kept as a fixed sum. Tax is recomputed from the discounted amount or reset
    /// to zero.
    /// </summary>
    private void RecalculateInvoiceTotals(Invoice invoice)
    {
        // Worked example: lines summing to 200 with a 10% discount give a discount of 20; deleting
        // a 50 line makes the subtotal 150 and the discount 15, whereas a fixed discount of 20
        // would stay 20.
        var subtotal = invoice.Items.Where(i => !i.IsDeleted)
            .Sum(i => i.Quantity * i.UnitPrice - i.DiscountAmount);

        invoice.Subtotal = subtotal;

        if (invoice.DiscountPercentage is > 0)
        {
            invoice.DiscountAmount = subtotal * (invoice.DiscountPercentage.Value / 100);
        }

        var afterDiscount = subtotal - invoice.DiscountAmount;

        if (invoice.TaxPercentage is > 0)
        {
            invoice.TaxAmount = afterDiscount * (invoice.TaxPercentage.Value / 100);
        }
        else
        {
            invoice.TaxAmount = 0;
        }

        invoice.TotalAmount = afterDiscount + invoice.TaxAmount;
        // The invoice is stamped as modified, since a line change alters its figures.
        invoice.ModifiedAt = DateTime.UtcNow;
    }

    /// <summary>
    /// Maps an invoice; navigations that are not loaded map to null names, and the item and payment
    /// lists take only rows not soft-deleted. Nested payments carry no InvoiceNumber.
    /// </summary>
    private static InvoiceDto MapToInvoiceDto(Invoice invoice)
    {
        return new InvoiceDto
        {
            Id = invoice.Id,
            InvoiceNumber = invoice.InvoiceNumber,
            PatientId = invoice.PatientId,
            BranchId = invoice.BranchId,
            PatientName = invoice.Patient?.Name,
            PatientCode = invoice.Patient?.Code,
            ExaminationId = invoice.ExaminationId,
            InvoiceDate = invoice.InvoiceDate,
            DueDate = invoice.DueDate,
            Subtotal = invoice.Subtotal,
            DiscountAmount = invoice.DiscountAmount,
            DiscountPercentage = invoice.DiscountPercentage,
            TaxAmount = invoice.TaxAmount,
            TaxPercentage = invoice.TaxPercentage,
            TotalAmount = invoice.TotalAmount,
            PaidAmount = invoice.PaidAmount,
            Status = invoice.Status,
            Notes = invoice.Notes,
            CareEpisodeId = invoice.CareEpisodeId,
            CareEpisodeName = invoice.CareEpisode?.Name,
            PatientPackageId = invoice.PatientPackageId,
            PatientPackageName = invoice.PatientPackage?.Package?.Name,
            Items = invoice.Items.Where(i => !i.IsDeleted).Select(i => new InvoiceItemDto
            {
                Id = i.Id,
                MedicalServiceId = i.MedicalServiceId,
                ServiceName = i.MedicalService?.Name,
                Description = i.Description,
                Quantity = i.Quantity,
                UnitPrice = i.UnitPrice,
                DiscountAmount = i.DiscountAmount,
                ToothNumber = i.ToothNumber,
                ToothSurface = i.ToothSurface,
                ItemCodingSystem = i.ItemCodingSystem.HasValue
                    ? (int)i.ItemCodingSystem.Value
                    : null,
                ProcedureCode = i.ProcedureCode,
                ProviderEmployeeId = i.ProviderEmployeeId,
                VisitOrderId = i.VisitOrderId
            }).ToList(),
            Payments = invoice.Payments.Where(p => !p.IsDeleted).Select(p => new PaymentDto
            {
                Id = p.Id,
                PaymentReference = p.PaymentReference,
                InvoiceId = p.InvoiceId,
                PaymentDate = p.PaymentDate,
                Amount = p.Amount,
                Method = p.Method,
                TransactionReference = p.TransactionReference,
                Notes = p.Notes,
                ReceivedByUserName = p.ReceivedByUser?.DisplayName
            }).ToList()
        };
    }

    /// <summary>
    /// Falls back to "Unknown" when the patient was not loaded or is missing.
    /// </summary>
    private static InvoiceSummaryDto MapToSummaryDto(Invoice invoice)
    {
        return new InvoiceSummaryDto
        {
            Id = invoice.Id,
            PatientId = invoice.PatientId,
            BranchId = invoice.BranchId,
            InvoiceNumber = invoice.InvoiceNumber,
            PatientName = invoice.Patient?.Name ?? "Unknown",
            InvoiceDate = invoice.InvoiceDate,
            TotalAmount = invoice.TotalAmount,
            PaidAmount = invoice.PaidAmount,
            Status = invoice.Status
        };
    }

    #endregion
}
