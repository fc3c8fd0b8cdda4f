/*
 * States a therapy session can end in, including no-show and rescheduled.
 */
namespace ValmeRex.Data.Models;

public enum TherapySessionStatus { Completed, NoShow, Canceled, Rescheduled }
