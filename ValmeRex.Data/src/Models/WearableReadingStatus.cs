/*
 * A reading is marked Normal or Abnormal.
 */
namespace ValmeRex.Data.Models;

public enum WearableReadingStatus { Normal, Abnormal }
