/*
 * Status of an episode of care, from planned or wait-listed through finished or cancelled.
 */
namespace ValmeRex.Data.Models;

public enum EpisodeOfCareStatus
{
    Planned,
    WaitList,
    Active,
    OnHold,
    Finished,
    Cancelled,
}
