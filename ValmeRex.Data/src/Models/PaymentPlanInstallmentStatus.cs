/*
 * Two installment states: Pending and Late.
 */
namespace ValmeRex.Data.Models;

public enum PaymentPlanInstallmentStatus { Pending, Late }
