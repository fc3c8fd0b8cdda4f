/*
 * Invitation delivery channels and the states an invitation can reach.
 */
namespace ValmeRex.Data.Models;

public enum InvitationChannel { Username, Email, Link }
public enum InvitationStatus { Pending, Accepted, Declined, Expired, Revoked }
