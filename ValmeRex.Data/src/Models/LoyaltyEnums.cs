/*
 * Loyalty tiers and the kinds of loyalty transaction.
 */
namespace ValmeRex.Data.Models;

public enum LoyaltyTier { Bronze, Silver, Gold, Platinum }
public enum LoyaltyTransactionType { Earn, Redeem, Bonus, Referral, Birthday, Expiry, Adjustment }
