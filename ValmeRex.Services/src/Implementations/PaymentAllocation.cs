using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Splits each payment's amount across the invoice line items that produced it,
/// weighted by each item's net value (quantity × unit price − discount).
///
/// The split runs in memory after loading the payments with their invoices and
/// live line items.
/// The final item absorbs the rounding remainder, so the shares always sum to
/// the payment total exactly.
/// </summary>
internal static class PaymentAllocation
{
    /// <summary>
    /// The period's non-deleted payments on non-deleted, non-void invoices, with
    /// everything the split needs, ordered by payment date.
    /// </summary>
    public static Task<List<Payment>> PaymentsAsync(
        ClinicDbContext context, DateTime from, DateTime toExclusive, CancellationToken cancellationToken) =>
        context.Payments.AsNoTracking()
            .Include(p => p.Invoice)
                .ThenInclude(i => i.Items.Where(it => !it.IsDeleted))
            .Include(p => p.Invoice.Patient)
            .Include(p => p.ReceivedByUser)
            .Where(p => !p.IsDeleted && p.PaymentDate >= from && p.PaymentDate < toExclusive
                && p.Invoice != null && !p.Invoice.IsDeleted && p.Invoice.Status != InvoiceStatus.Cancelled)
            .OrderBy(p => p.PaymentDate)
            .ToListAsync(cancellationToken);

    /// <summary>
    /// Apportions each payment across its invoice's live line items. A payment
    /// whose invoice has no live items keeps its whole amount with a null
    /// <see cref="Share.Item"/>, so the split always reconciles to the payment.
    /// </summary>
    public static List<Share> Split(IEnumerable<Payment> payments)
    {
        var shares = new List<Share>();
        foreach (var payment in payments)
        {
            // PaymentsAsync excludes payments without an invoice. Split relies on that and fails
            // on a null invoice.
            var invoice = payment.Invoice!;
            // Deleted items are dropped again, so payments loaded some other way still split over
            // live items only.
            var items = invoice.Items.Where(i => !i.IsDeleted).ToList();
            var weights = items.Select(Net).ToList();
            var total = weights.Sum();

            // Covers both no live items and all-zero weights. Net never goes negative, and
            // stopping here avoids dividing by zero.
            if (total <= 0)
            {
                shares.Add(new Share(payment, invoice, null, payment.Amount));
                continue;
            }

            var assigned = 0m;
            for (var i = 0; i < items.Count; i++)
            {
                // Example: 100.00 over three equal weights gives 33.33 and 33.33, and the last
                // item takes 100.00 − 66.66 = 33.34, even if its own weight is zero.
                var amount = i == items.Count - 1
                    ? payment.Amount - assigned
                    : Math.Round(payment.Amount * weights[i] / total, 2, MidpointRounding.AwayFromZero);
                assigned += amount;
                // Zero shares are left out, so a zero-weight item may get no share at all.
                if (amount != 0)
                {
                    shares.Add(new Share(payment, invoice, items[i], amount));
                }
            }
        }

        return shares;
    }

    /// <summary>
    /// Clamped at zero so a discount above the line value cannot give a negative weight.
    /// </summary>
    private static decimal Net(InvoiceItem item) =>
        Math.Max(0m, item.Quantity * item.UnitPrice - item.DiscountAmount);

    /// <summary>
    /// One slice of a payment allocated to an invoice line, or — when the
    /// invoice has no live items — the whole payment with a null item.
    /// </summary>
    public sealed record Share(Payment Payment, Invoice Invoice, InvoiceItem? Item, decimal Amount);
}
