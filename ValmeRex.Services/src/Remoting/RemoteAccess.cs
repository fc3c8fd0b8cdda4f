/*
 * Declares remote access levels and dispatch result codes as plain enums without logic.
 */
using System.Security;
using System.Security.Claims;
using System.Text.Json;

namespace ValmeRex.Services.Remoting;

public enum RemoteAccess
{
    ServerOnly, AnyClinicUser, Clinical, Patients, FrontDesk, Billing, Reports, Administration,
    /// <summary>
    /// Aliases: None equals ServerOnly (0) and Anonymous equals AnyClinicUser (1), so each pair
    /// compares equal.
    /// </summary>
    None = ServerOnly, Anonymous = AnyClinicUser
}

public enum RemoteDispatchStatus
{
    Completed, NotFound, Forbidden, Invalid
}
