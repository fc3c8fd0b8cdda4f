/*
 * Conditions recorded for a single tooth, from Healthy to Unerupted.
 */
namespace ValmeRex.Data.Models;

public enum ToothCondition { Healthy, Decayed, Filled, Missing, Extracted, Crown, Bridge, Implant, Root_Canal, Residual, Restored, Fractured, Sealant, Unerupted }
