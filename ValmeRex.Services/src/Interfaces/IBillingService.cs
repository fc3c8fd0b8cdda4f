using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces
{
    /// <summary>
    /// Every member is reachable at Billing level, including GenerateInvoiceNumberAsync and
    /// GeneratePaymentReferenceAsync. Most calls return a bare DTO, a bool or a nullable DTO. Only
    /// the examination-based calls wrap their result in OperationResult. RecordPaymentAsync is the
    /// only member with a RemoteCaller parameter, and that parameter is optional. Updating
    /// invoices, deleting them and editing items are documented as draft-only. Issuing moves an
    /// invoice from draft to issued.
    /// </summary>
    [RemoteService(RemoteAccess.Billing)]
    public interface IBillingService
    {
        /// <summary>
        /// Get invoice by ID with full details
        /// </summary>
        Task<InvoiceDto?> GetInvoiceByIdAsync(Guid invoiceId);

        /// <summary>
        /// Get invoice by invoice number
        /// </summary>
        Task<InvoiceDto?> GetInvoiceByNumberAsync(string invoiceNumber);

        /// <summary>
        /// Get all invoices for a patient
        /// </summary>
        Task<List<InvoiceSummaryDto>> GetPatientInvoicesAsync(Guid patientId);

        /// <summary>
        /// Get invoices by date range
        /// </summary>
        Task<List<InvoiceSummaryDto>> GetInvoicesByDateRangeAsync(DateTime startDate, DateTime endDate);

        /// <summary>
        /// Get invoices by status
        /// </summary>
        Task<List<InvoiceSummaryDto>> GetInvoicesByStatusAsync(InvoiceStatus status);

        /// <summary>
        /// Search invoices
        /// </summary>
        Task<List<InvoiceSummaryDto>> SearchInvoicesAsync(string? searchTerm, DateTime? startDate, DateTime? endDate, InvoiceStatus? status);

        /// <summary>
        /// Create a new invoice
        /// </summary>
        Task<InvoiceDto> CreateInvoiceAsync(InvoiceCreateDto dto);

        /// <summary>
        /// Update an invoice (only drafts can be updated)
        /// </summary>
        Task<bool> UpdateInvoiceAsync(Guid invoiceId, InvoiceCreateDto dto);

        /// <summary>
        /// Delete an invoice (only drafts can be deleted)
        /// </summary>
        Task<bool> DeleteInvoiceAsync(Guid invoiceId);

        /// <summary>
        /// Issue an invoice (change status from draft to issued)
        /// </summary>
        Task<bool> IssueInvoiceAsync(Guid invoiceId);

        /// <summary>
        /// Cancel an invoice
        /// </summary>
        Task<bool> CancelInvoiceAsync(Guid invoiceId);

        /// <summary>
        /// Add item to an invoice
        /// </summary>
        Task<InvoiceItemDto> AddInvoiceItemAsync(Guid invoiceId, InvoiceItemCreateDto dto);

        /// <summary>
        /// Update an invoice item
        /// </summary>
        Task<bool> UpdateInvoiceItemAsync(Guid itemId, InvoiceItemCreateDto dto);

        /// <summary>
        /// Remove an invoice item
        /// </summary>
        Task<bool> DeleteInvoiceItemAsync(Guid itemId);

        /// <summary>
        /// Record a payment for an invoice. <paramref name="receivedByUserId"/> is
        /// supplied by the caller (desktop UI) for audit.
        /// </summary>
        Task<PaymentDto> RecordPaymentAsync(PaymentCreateDto dto, [RemoteCaller] Guid? receivedByUserId = null);

        /// <summary>
        /// Get payment by ID
        /// </summary>
        Task<PaymentDto?> GetPaymentByIdAsync(Guid paymentId);

        /// <summary>
        /// Get all payments for an invoice
        /// </summary>
        Task<List<PaymentDto>> GetInvoicePaymentsAsync(Guid invoiceId);

        /// <summary>
        /// Get payments by date range
        /// </summary>
        Task<List<PaymentDto>> GetPaymentsByDateRangeAsync(DateTime startDate, DateTime endDate);

        /// <summary>
        /// Void a payment
        /// </summary>
        Task<bool> VoidPaymentAsync(Guid paymentId);

        /// <summary>
        /// Gets billing statistics for a period
        /// </summary>
        Task<BillingStatisticsDto> GetBillingStatisticsAsync(DateTime? startDate = null, DateTime? endDate = null);

        /// <summary>
        /// Creates an invoice from a completed examination with its actions and medications
        /// </summary>
        Task<OperationResult<InvoiceDto>> CreateInvoiceFromExaminationAsync(Guid examinationId, List<Guid>? serviceIds = null);

        /// <summary>
        /// Gets all completed examinations in a date range that don't have an invoice yet
        /// </summary>
        Task<OperationResult<List<UnbilledVisitDto>>> GetUnbilledVisitsAsync(DateTime startDate, DateTime endDate);

        /// <summary>
        /// Generates the next sequential invoice number
        /// </summary>
        Task<string> GenerateInvoiceNumberAsync();

        /// <summary>
        /// Generates a unique reference number for payment gateways
        /// </summary>
        Task<string> GeneratePaymentReferenceAsync();
    }
}
