/*
 * Three ways consent to WhatsApp messaging can be treated.
 */
namespace ValmeRex.Data.Models;

public enum WhatsAppConsentMode { ExplicitOptIn, ImpliedOptIn, ImpliedUnlessOptedOut }
