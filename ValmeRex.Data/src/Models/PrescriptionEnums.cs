/*
 * E-prescription and pharmacy transmission statuses, and day, week or month duration units.
 */
namespace ValmeRex.Data.Models;

public enum EPrescriptionStatus { Draft, Sent, Received, Dispensed, PartiallyDispensed, Denied, Cancelled }
public enum PharmacyTransmissionStatus { Pending, Sent, Accepted, Rejected, Cancelled, Failed }
public enum DurationUnit { Days, Weeks, Months }
