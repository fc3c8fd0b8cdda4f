namespace ValmeRex.Data.Models;

public enum TherapySessionStatus { Completed, Canceled, NoShow, Rescheduled }
public enum TherapyGoalStatus { Active, Achieved, PartiallyAchieved, NotAchieved }
