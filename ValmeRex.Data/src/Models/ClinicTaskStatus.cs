namespace ValmeRex.Data.Models;

public enum ClinicTaskStatus
{
    Todo        = 0,
    InProgress  = 1,
    Review      = 2,
    Completed   = 3,
    Cancelled   = 4
}
