/*
 * Physical condition of an asset, from new through retired.
 */
namespace ValmeRex.Data.Models;

public enum AssetCondition
{
    New,
    Good,
    Fair,
    NeedsMaintenance,
    OutOfService,
    Retired,
}
