/*
 * Encounter classes and the statuses an encounter moves through, from planned to finished or
 * cancelled.
 */
namespace ValmeRex.Data.Models;

public enum EncounterClass { Ambulatory, Emergency, HomeHealth, Virtual, ShortStay }
public enum EncounterStatus { Planned, Arrived, Triaged, InProgress, OnLeave, Finished, Cancelled, EnteredInError }
