/*
 * The states of a telehealth session, from Pending through Completed or Cancelled.
 */
namespace ValmeRex.Data.Models;

public enum TelehealthStatus { Pending, Scheduled, InProgress, Completed, Cancelled }
