/*
 * Four waiting list priorities, from Low to Urgent.
 */
namespace ValmeRex.Data.Models;

public enum WaitingListPriority { Low, Normal, High, Urgent }
