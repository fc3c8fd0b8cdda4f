/*
 * Immutable record that pairs a permission name with a read-only list of legacy role names.
 */
using System.Collections.Generic;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ValmeRex.Services.Remoting;

public sealed record RemotePermission(string Permission,
    IReadOnlyList<string> LegacyRoles);
