namespace ValmeRex.Services;

/// <summary>
/// Values every new signup starts from. TrialPlanId is a literal, so it is identical across
/// restarts and deployments.
/// </summary>
public static class SignupDefaults
{
    /// <summary>Grace period for a newly minted tenant, in days.</summary>
    public const int TrialDays = 14;

    /// <summary>
    /// The throwaway plan a signup tenant is parked on during its trial. Never offered for purchase —
    /// the Plan Selection flow replaces it with a real plan.
    /// </summary>
    public const string TrialPlanCode = "signup-trial";

    /// <summary>Stable id of the trial plan, so it reads the same across restarts with no lookup needed.</summary>
    public static readonly Guid TrialPlanId = Guid.Parse("904ea457-61b1-487a-a6d2-f7e8c20ac014");
}
