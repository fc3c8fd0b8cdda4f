/*
 * Connection states of a WhatsApp account, from Disconnected to Error.
 */
namespace ValmeRex.Data.Models;

public enum WhatsAppAccountStatus { Disconnected, Connected, Active, Restricted, Error }
