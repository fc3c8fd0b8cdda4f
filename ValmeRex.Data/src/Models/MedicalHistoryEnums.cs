/*
 * Procedure status from scheduled to completed or cancelled, and procedure outcome.
 */
namespace ValmeRex.Data.Models;

public enum ProcedureStatus { Scheduled, PreOp, InProgress, Completed, Cancelled }
public enum ProcedureOutcome { Successful, PartialSuccess, Complicated, Aborted, Failed }
