/*
 * Pregnancy status: active, or ended by delivery, miscarriage, termination or ectopic.
 */
namespace ValmeRex.Data.Models;

public enum PregnancyStatus { Active, Delivered, Miscarriage, Terminated, Ectopic }
