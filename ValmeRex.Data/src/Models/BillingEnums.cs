/*
 * Defines the enums for billing, claims, payments, packages and subscriptions, plus a static class
 * whose constants alias four PackageStatus values so that both names compare equal. Every enum
 * here numbers its members from 0 in the order listed, so reordering members changes the stored
 * numbers.
 */
namespace ValmeRex.Data.Models;

/// <summary>
/// PerVisit is 0, the model an unset value takes.
/// </summary>
public enum BillingModel { PerVisit, PerSession, SessionPackage, GlobalPeriod, PerTooth }
public enum BillingProvider { Stripe, Paymob }
public enum CodingSystem { ICD10, CDT, CPT, Mixed }
public enum DiscountType { Percentage, FixedAmount }
public enum FeeScheduleStatus { Active, Inactive, Expired }
public enum RefillStatus { Requested, Approved, Denied, Dispensed, Cancelled, Pending, Expired }
public enum StatementStatus { Draft, Sent, Paid, Overdue }
public enum InsurancePolicyStatus { Active, Expired, Cancelled, Pending, Suspended }
public enum PriorAuthStatus { Pending, Submitted, Approved, Denied, Expired, Appealed }
/// <summary>
/// Claim statuses run from Pending (0) to Closed (8); Paid (6) comes after PartiallyApproved (4)
/// and Denied (5).
/// </summary>
public enum InsuranceClaimStatus { Pending, Submitted, InReview, Approved, PartiallyApproved, Denied, Paid, Appealed, Closed }
public enum ClaimScrubResult { Pass, Warning, Fail }
public enum PaymentPlanStatus { Active, Completed, Defaulted, Cancelled }
public enum InstallmentStatus { Pending, Paid, Overdue, Waived }
public enum PackageStatus { Active, Expired, Completed, Cancelled, Suspended }
/// <summary>
/// Const aliases of PackageStatus values; Suspended has no alias here, so use
/// PackageStatus.Suspended directly.
/// </summary>
public static class PatientPackageStatus
{
    /// <summary>
    /// Each constant holds the PackageStatus value itself, so PatientPackageStatus.Active equals
    /// PackageStatus.Active (0).
    /// </summary>
    public const PackageStatus Active = PackageStatus.Active;
    public const PackageStatus Completed = PackageStatus.Completed;
    public const PackageStatus Expired = PackageStatus.Expired;
    public const PackageStatus Cancelled = PackageStatus.Cancelled;
}
public enum PaymentMethod { Cash, Card, BankTransfer, Check, Insurance, Other }
/// <summary>
/// Stripe is 0 here and also 0 in BillingProvider, but the two enums are separate types and need a
/// cast to compare.
/// </summary>
public enum PaymentGatewayType { Stripe, PayPal, Square, Manual }
public enum GatewayTransactionStatus { Pending, Completed, Failed, Refunded, Cancelled }
public enum SubscriptionInvoiceStatus { Draft, Open, Paid, Uncollectible, Void }
public enum SubscriptionBillingInterval { Monthly, Annual }
/// <summary>
/// Trialing is 0, the value an unset status takes.
/// </summary>
public enum SubscriptionStatus { Trialing, Active, PastDue, Suspended, Canceled, Expired }
/// <summary>
/// Numbered 0 (Draft) to 6 (Refunded); append new members to keep existing numbers.
/// </summary>
public enum InvoiceStatus { Draft, Issued, PartiallyPaid, Paid, Overdue, Cancelled, Refunded }
