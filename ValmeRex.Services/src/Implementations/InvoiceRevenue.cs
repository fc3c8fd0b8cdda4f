using ValmeRex.Data.Models;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Which invoices count as billed: issued ones, whether unpaid, part-paid, paid or overdue. A
/// draft was never issued and a cancelled or refunded invoice no longer bills anything.
/// </summary>
internal static class InvoiceRevenue
{
    public static readonly InvoiceStatus[] BilledStatuses =
    [
        InvoiceStatus.Issued,
        InvoiceStatus.PartiallyPaid,
        InvoiceStatus.Paid,
        InvoiceStatus.Overdue
    ];
}
