/*
 * Received and Sent are aliases equal to Inbound and Outbound.
 */
namespace ValmeRex.Data.Models;

public enum WhatsAppMessageDirection { Inbound, Outbound, Received = Inbound, Sent = Outbound }
