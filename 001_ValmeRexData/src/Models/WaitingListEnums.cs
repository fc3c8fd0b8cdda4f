namespace ValmeRex.Data.Models;

public enum WaitingListStatus { Waiting, Notified, Booked, Cancelled }
public enum WaitingListPriority { Low, Normal, High, Urgent }
