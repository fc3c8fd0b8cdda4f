/*
 * Kinds of actions an audit record can capture, from data changes to logins and exports.
 */
namespace ValmeRex.Data.Models;

public enum AuditAction
{
    Create,
    Read,
    Update,
    Delete,
    Login,
    Logout,
    LoginFailed,
    PasswordChanged,
    ExportData,
    PrintReport
}
