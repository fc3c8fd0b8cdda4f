/*
 * Waiting list states, from Waiting to Booked or Cancelled.
 */
namespace ValmeRex.Data.Models;

public enum WaitingListStatus { Waiting, Notified, Booked, Cancelled }
