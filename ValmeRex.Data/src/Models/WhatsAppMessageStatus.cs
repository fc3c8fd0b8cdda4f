/*
 * A message status enum with the single value Pending.
 */
namespace ValmeRex.Data.Models;

public enum WhatsAppMessageStatus { Pending }
