/*
 * Lists three message states; Queued has value 0, so an unset field reads as Queued.
 */
namespace ValmeRex.Data.Models;

public enum CommunicationStatus { Queued, Sent, Delivered }
