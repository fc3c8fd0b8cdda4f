/*
 * A treatment series is either Active or Completed.
 */
namespace ValmeRex.Data.Models;

public enum TreatmentSeriesStatus { Active, Completed }
