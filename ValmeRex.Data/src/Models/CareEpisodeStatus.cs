/*
 * Status of a care episode: active, completed or cancelled.
 */
namespace ValmeRex.Data.Models;

public enum CareEpisodeStatus
{
    Active,
    Completed,
    Cancelled,
}
