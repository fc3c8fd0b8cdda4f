using ValmeRex.Data.Models;

namespace ValmeRex.Services.Implementations;

/// <summary>Pure billing-period math: the platform bills plans in advance.</summary>
public static class PrepaidPeriods
{
    /// <summary>
    /// Any interval other than Annual adds one month. AddMonths clamps the day, so Jan 31 becomes
    /// the end of February.
    /// </summary>
    public static DateTime Add(DateTime start, SubscriptionBillingInterval interval)
        => interval == SubscriptionBillingInterval.Annual ? start.AddYears(1) : start.AddMonths(1);

    public static decimal Price(SubscriptionPlan plan, SubscriptionBillingInterval interval)
        => interval == SubscriptionBillingInterval.Annual ? plan.AnnualPrice : plan.MonthlyPrice;

    /// <summary>The next prepaid service window and its invoice's due date. A renewal of the same
    /// plan before the current paid-ahead window ends starts at that window end: the plan keeps
    /// running until then, and the new invoice only prepares the following month or year.</summary>
    public static (DateTime Start, DateTime End) Next(TenantSubscription subscription,
        SubscriptionPlan? currentPlan, SubscriptionPlan plan, SubscriptionBillingInterval interval, DateTime now)
    {
        var start = now;
        // Switching a paid-ahead subscription onto a different plan would throw unused weeks
        // away, so the unused days of the plan just paid for are carried into the new period.
        var creditDays = 0d;
        if (IsPaidAhead(subscription, now) && subscription.CurrentPeriodEnd is { } paidUntil)
        {
            // Same plan means same period chain: a change of interval alone still starts at the
            // paid-until date, with no credit.
            if (subscription.SubscriptionPlanId == plan.Id)
                start = paidUntil;
            else if (currentPlan is not null)
                creditDays = CreditDays(currentPlan, subscription.BillingInterval.GetValueOrDefault(),
                    paidUntil, plan, interval, now);
        }
        else if (subscription is not null && subscription.Status == SubscriptionStatus.Trialing &&
                 subscription.TrialEndsAt is { } trialEndsAt && trialEndsAt > now)
        {
            // A request made during the trial starts its period when the trial ends.
            start = trialEndsAt;
        }

        return (start, Add(start, interval).AddDays(creditDays));
    }

    /// <summary>
    /// Subscriptions with a Stripe subscription id or on the trial plan never count as paid ahead,
    /// so their next period starts now.
    /// </summary>
    private static bool IsPaidAhead(TenantSubscription subscription, DateTime now)
        => subscription.Status == SubscriptionStatus.Active
            && string.IsNullOrWhiteSpace(subscription.StripeSubscriptionId)
            && subscription.SubscriptionPlanId != SignupDefaults.TrialPlanId
            && subscription.CurrentPeriodEnd is { } end && end > now;

    /// <summary>Days of service from the old plan's unused remainder, re-expressed at the new
    /// plan's price. Zero when either price is free or the plans are in different currencies.</summary>
    private static double CreditDays(SubscriptionPlan oldPlan, SubscriptionBillingInterval oldInterval,
        DateTime paidUntil, SubscriptionPlan newPlan, SubscriptionBillingInterval newInterval, DateTime now)
    {
        var oldPrice = Price(oldPlan, oldInterval);
        var newPrice = Price(newPlan, newInterval);
        if (oldPrice <= 0 || newPrice <= 0 ||
            !string.Equals(oldPlan.Currency, newPlan.Currency, StringComparison.OrdinalIgnoreCase))
            return 0;

        // Daily rates use the length of one interval starting now, so month lengths count. With 10
        // unused days on a 31.00 plan in a 31-day month (1.00/day), moving to a 62.00 plan
        // (2.00/day) gives 5 credit days, rounded to two decimals.
        var oldDailyRate = (double)oldPrice / (Add(now, oldInterval) - now).TotalDays;
        var newDailyRate = (double)newPrice / (Add(now, newInterval) - now).TotalDays;
        return Math.Round((paidUntil - now).TotalDays * oldDailyRate / newDailyRate, 2);
    }
}
