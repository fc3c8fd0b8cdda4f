/*
 * Stages of a visit order, from Requested through Completed or Cancelled.
 */
namespace ValmeRex.Data.Models;

public enum VisitOrderStage { Requested, Placed, Scheduled, InProgress, Ready, Reported, Completed, Cancelled }
