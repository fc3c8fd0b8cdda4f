/*
 * Queue status and priority, both numbered from 1, so 0 names no member.
 */
namespace ValmeRex.Data.Models;

public enum QueueStatus { Waiting = 1, Called, InProgress, Completed, NoShow, Cancelled, OnHold }
public enum QueuePriority { Low = 1, Normal, High, Emergency }
