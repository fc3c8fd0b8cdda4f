/*
 * Code-behind for a component that shows the roles handed in by its parent and lets the user
 * create, edit and delete them through the auth service. On start it loads the full permission
 * list once. The shared dialog fields hold the role being built or edited until SaveRole sends
 * them. After a successful save or delete it raises Changed so the parent can refresh Roles.
 * Failures and exceptions are shown as snackbar messages rather than thrown.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Shared.UI;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Components.Staff;

public partial class RolesPanel: ComponentBase
{

    private static readonly DialogOptions _roleDialogOptions = new() { MaxWidth = MaxWidth.Large, FullWidth = true };

    [Inject]
    private AppSessionState Session { get; set; } = null!;

    /// <summary>
    /// Falls back to Guid.Empty when nobody is signed in, so service calls still receive an id.
    /// </summary>
    private Guid ActorUserId => Session.CurrentUser?.Id ?? Guid.Empty;
    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private IAuthService AuthService { get; set; } = null!;

    [Parameter]
    public List<RoleDto> Roles { get; set; } = new();

    [Parameter]
    public bool Loading { get; set; }

    [Parameter]
    public EventCallback Changed { get; set; }

    private List<PermissionDto> _permissions = new();
    private string _roleName = string.Empty;
    private string _roleDescription = string.Empty;
    private bool _showRoleDialog;
    private bool _isEditingRole;
    private RoleDto? _selectedRole;
    /// <summary>
    /// Holds permission ids, not codes. Being a set, a repeated add or a remove of an absent id
    /// changes nothing.
    /// </summary>
    private HashSet<Guid> _selectedPermissionIds = new();

    /// <summary>
    /// Built-in Administrator role cannot be changed or deleted (All Permissions).
    /// </summary>
    private static bool IsAdministratorRole(RoleDto role) =>
        role.IsSystem && role.Name == "Administrator";

    /// <summary>
    /// Shows the raw code when no "Permission.&lt;code&gt;" translation exists.
    /// </summary>
    private string PermissionLabel(string code)
    {
        return Localized("Permission." + code, code);
    }

    private string PermissionHint(string code)
    {
        // Falls back to an empty string, so permissions without a translated hint get no hint
        // text.
        return Localized("PermissionHint." + code, string.Empty);
    }

    private string Localized(string key, string fallback)
    {
        // ResourceNotFound is checked because a missing key would otherwise yield the key name
        // itself as the value.
        var loc = L[key];
        return loc.ResourceNotFound ? fallback : loc.Value;
    }

    private void TogglePermission(Guid permissionId, bool on)
    {
        if (on)
            _selectedPermissionIds.Add(permissionId);
        else
            _selectedPermissionIds.Remove(permissionId);
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // If this fails, _permissions stays empty, so the dialog has no permissions to list or
            // preselect.
            _permissions = await AuthService.GetAllPermissionsAsync(ActorUserId);
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["ErrorLoadingData", ex.Message], Severity.Error);
        }
    }

    private void ShowCreateRoleDialog()
    {
        _isEditingRole = false;
        _selectedRole = null;
        _roleName = string.Empty;
        _roleDescription = string.Empty;
        // A fresh set is assigned so a new role never inherits selections left over from an
        // earlier dialog.
        _selectedPermissionIds = new HashSet<Guid>();
        _showRoleDialog = true;
    }

    private void ShowEditRoleDialog(RoleDto role)
    {
        _isEditingRole = true;
        _selectedRole = role;
        _roleName = role.Name;
        _roleDescription = role.Description ?? string.Empty;
        // Roles carry permission codes while the checkboxes work on ids, so codes are matched
        // against the loaded list. A code missing from that list is dropped. For example, codes
        // ["A","B"] with only A loaded select just A's id.
        _selectedPermissionIds = _permissions
            .Where(p => role.Permissions.Contains(p.Code))
            .Select(p => p.Id)
            .ToHashSet();
        _showRoleDialog = true;
    }

    private async Task SaveRole()
    {
        // Only the name is required; the description may be empty.
        if (string.IsNullOrWhiteSpace(_roleName))
        {
            Snackbar.Add(L["RoleNameRequired"], Severity.Warning);
            return;
        }

        try
        {
            var permissionIds = _selectedPermissionIds.ToList();

            if (_isEditingRole && _selectedRole != null)
            {
                var success = await AuthService.UpdateRoleAsync(
                    _selectedRole.Id,
                    _roleName,
                    _roleDescription,
                    permissionIds,
                    ActorUserId);
                if (success)
                {
                    Snackbar.Add(L["RoleUpdatedSuccessfully"], Severity.Success);
                }
                else
                {
                    Snackbar.Add(L["FailedToUpdateRole"], Severity.Error);
                    // Returning here skips closing the dialog, so the user can correct the input
                    // and retry.
                    return;
                }
            }
            else
            {
                var role = await AuthService.CreateRoleAsync(_roleName, _roleDescription, permissionIds, ActorUserId);
                if (role != null)
                {
                    Snackbar.Add(L["RoleCreatedSuccessfully"], Severity.Success);
                }
                else
                {
                    // A null result is reported as a duplicate role name.
                    Snackbar.Add(L["FailedToCreateRoleNameExists"], Severity.Error);
                    return;
                }
            }

            // The dialog closes and the parent is notified only after the create or update
            // succeeded.
            _showRoleDialog = false;
            await Changed.InvokeAsync();
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["ErrorWithDetails", ex.Message], Severity.Error);
        }
    }

    private async Task DeleteRole(RoleDto role)
    {
        var confirmed = await DialogService.ShowMessageBoxAsync(
            L["DeleteRoleTitle"],
            L["DeleteRoleConfirm", role.Name],
            yesText: L["Delete"],
            cancelText: L["Cancel"]);

        // The message box yields a nullable bool that can be null when dismissed, so only an
        // explicit yes deletes.
        if (confirmed == true)
        {
            try
            {
                var success = await AuthService.DeleteRoleAsync(role.Id, ActorUserId);
                if (success)
                {
                    Snackbar.Add(L["RoleDeletedSuccessfully"], Severity.Success);
                    // The parent is told to reload only when the delete actually succeeded.
                    await Changed.InvokeAsync();
                }
                else
                {
                    Snackbar.Add(L["FailedToDeleteRole"], Severity.Error);
                }
            }
            catch (Exception ex)
            {
                Snackbar.Add(L["ErrorWithDetails", ex.Message], Severity.Error);
            }
        }
    }
}
