/*
 * Outcome states of a therapy goal, from Active to NotAchieved.
 */
namespace ValmeRex.Data.Models;

public enum TherapyGoalStatus { Active, Achieved, PartiallyAchieved, NotAchieved }
