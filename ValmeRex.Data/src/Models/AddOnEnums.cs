/*
 * Lifecycle status and source, manual or Stripe, of an add-on.
 */
namespace ValmeRex.Data.Models;

public enum AddOnStatus { PendingPayment, Trialing, Active, PastDue, Canceled }
public enum AddOnSource { Manual, Stripe }
