/*
 * Decides navigation visibility for one session and user. An item needs its optional When
 * predicate to pass and PageAccess to allow its Href. Groups drops groups that fail their own When
 * or end up with no visible items.
 */
using System.Security.Claims;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Components.Layout;

public sealed class SessionNavContext(AppSessionState session, ClaimsPrincipal user) : INavContext
{
    public bool Mod(string module) => session.IsModuleEnabled(module);
    /// <summary>
    /// True for any clinic that is not a pharmacy, including when no clinic profile is loaded. For
    /// a pharmacy it is true only when the module is enabled.
    /// </summary>
    public bool MedicalOnly(string module) =>
        session.ClinicProfile?.ClinicType != Data.Models.ClinicType.Pharmacy || Mod(module);
    public bool IsClinicAdministrator => session.CurrentUser?.Roles.Contains("Administrator") ?? false;

    public bool Shows(NavItem item) =>
        (item.When?.Invoke(this) ?? true) && PageAccess.CanOpen(item.Href, user);

    public List<NavItem> Visible(IEnumerable<NavItem> items) =>
        [.. items.Where(Shows)];

    public List<(NavGroup Group, List<NavItem> Items)> Groups(NavSection section) =>
        [.. NavCatalog.Groups
            .Where(group => group.Section == section && (group.When?.Invoke(this) ?? true))
            .Select(group => (group, Visible(group.Items)))
            .Where(entry => entry.Item2.Count > 0)];
}
