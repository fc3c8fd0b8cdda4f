/*
 * Channels a communication can go through; WhatsApp and WhatsAppAutomatic are separate members, 2
 * and 4.
 */
namespace ValmeRex.Data.Models;

public enum CommunicationType { SMS, Email, WhatsApp, Push, WhatsAppAutomatic }
