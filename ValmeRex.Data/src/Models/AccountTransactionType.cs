namespace ValmeRex.Data.Models;

/// <summary>
/// Numbered implicitly, Deposit 0 to Payment 4; append new members to keep existing numbers.
/// </summary>
public enum AccountTransactionType
{
    /// <summary>A deposit PAID INTO the account (a payment received) — increases credit.</summary>
    Deposit,
    /// <summary>A charge incurred against the account — decreases credit.</summary>
    Charge,
    Refund,
    Adjustment,
    /// <summary>An account-wide deposit PAYMENT applied against this account — decreases credit.</summary>
    Payment,
}
