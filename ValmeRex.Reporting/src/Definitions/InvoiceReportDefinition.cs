/*
 * Builds the payload for Invoice.frx from one invoice looked up by id. A null lookup becomes a
 * fixed not-found failure. Otherwise BuildAsync loads branding, copies the invoice totals into a
 * one-row Invoice source, and adds the invoice's own line items as the Items list. Sources are
 * added in the order Branding, Invoice, Items.
 */
using Microsoft.Extensions.DependencyInjection;
using ValmeRex.Reporting.DTOs;
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class InvoiceReportDefinition : IReportDefinition, IReportTemplateMetadata
{
    private readonly IBillingService _billingService;
    private readonly IReportBrandingService _brandingService;

    public InvoiceReportDefinition(IBillingService billingService, IReportBrandingService brandingService)
    {
        _billingService = billingService;
        _brandingService = brandingService;
    }

    public string ReportType => "Invoice";
    public string SystemTemplateName => "System Invoice";
    public string TemplateResourceName => "Invoice.frx";

    public async Task<Services.OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        // No cancellation token reaches this lookup, and a null result is the only failure
        // checked.
        var invoice = await _billingService.GetInvoiceByIdAsync(entityId);
        if (invoice == null)
            return Services.OperationResult<ReportRenderPayload>.Failure("Invoice not found.");

        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        // StatusText is Status converted to text with ToString. The amounts, including Balance,
        // are copied as stored and not recomputed here.
        var invoiceRow = new InvoiceRenderRow
        {
            InvoiceNumber = invoice.InvoiceNumber,
            InvoiceDate = invoice.InvoiceDate,
            DueDate = invoice.DueDate,
            PatientName = invoice.PatientName,
            PatientCode = invoice.PatientCode,
            Subtotal = invoice.Subtotal,
            DiscountAmount = invoice.DiscountAmount,
            TaxAmount = invoice.TaxAmount,
            TotalAmount = invoice.TotalAmount,
            PaidAmount = invoice.PaidAmount,
            Balance = invoice.Balance,
            StatusText = invoice.Status.ToString(),
            Notes = invoice.Notes
        };

        // The invoice's Items collection is bound directly, without being copied into separate row
        // objects.
        return Services.OperationResult<ReportRenderPayload>.Success(new ReportRenderPayload()
            .WithFileName("invoice_", invoice.InvoiceNumber)
            .AddSingle("Branding", branding)
            .AddSingle("Invoice", invoiceRow)
            .Add("Items", invoice.Items));
    }
}
