/*
 * Declares a medication status enum whose only member is Active.
 */
namespace ValmeRex.Data.Models;

public enum MedicationStatus { Active }
