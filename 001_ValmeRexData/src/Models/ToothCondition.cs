namespace ValmeRex.Data.Models;

/// <summary>
/// The charted condition of a tooth; a new record starts Healthy.
/// </summary>
public enum ToothCondition
{
    Healthy,
    Decayed,
    Filled,
    Missing,
    Extracted,
    Crown,
    Bridge,
    Implant,
    Root_Canal,
    Fractured,
    Sealant,
    Residual,
    Restored,
    Unerupted
}
