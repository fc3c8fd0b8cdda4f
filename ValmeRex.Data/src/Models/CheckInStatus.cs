/*
 * Check-in stages; InProgress is an alias of CheckedIn, so both are 1 and Completed is 2.
 */
namespace ValmeRex.Data.Models;

public enum CheckInStatus
{
    Started,
    CheckedIn,
    InProgress = CheckedIn,
    Completed,
    Abandoned,
}
