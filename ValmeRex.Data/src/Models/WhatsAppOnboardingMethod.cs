/*
 * Ways a WhatsApp account can be connected to the clinic.
 */
namespace ValmeRex.Data.Models;

public enum WhatsAppOnboardingMethod { Manual, EmbeddedSignup, Coexistence, Migration }
