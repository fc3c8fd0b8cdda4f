/*
 * Severity grades and categories used to classify adverse events.
 */
namespace ValmeRex.Data.Models;

public enum AdverseEventSeverity { Mild, Moderate, Severe, Fatal, Life_Threatening }
public enum AdverseEventCategory { AdverseReaction, SideEffect, AllergyReaction, DeviceMalfunction }
