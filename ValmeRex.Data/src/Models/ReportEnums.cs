/*
 * Report field types and a status for scheduled work.
 */
namespace ValmeRex.Data.Models;

public enum ReportFieldType { Text, Number, Date, Boolean, Enum }
public enum ScheduledStatus { Pending, Processing, Completed, Failed, Cancelled }
