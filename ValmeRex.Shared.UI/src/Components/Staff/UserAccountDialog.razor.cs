/*
 * A MudBlazor dialog, built in code rather than markup, for three jobs: creating a user account,
 * editing an existing one, or linking an already active, unlinked member account to a given
 * employee, with role assignment in every case. OnInitialized seeds the staged `_form` and
 * `_roleIds` from `User` or `Employee`. The render methods read that state, and the event handlers
 * write back to it. Save then picks one of three AuthService calls from `_useExisting`, `_member`
 * and `User`. On success it closes the dialog with `DialogResult.Ok(true)`; otherwise it keeps the
 * dialog open and shows `_error`.
 */
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Services.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Staff;

public class UserAccountDialog : ComponentBase
{
    [Inject] private AppSessionState Session { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IAuthService AuthService { get; set; } = null!;

    /// <summary>
    /// Supplied by the surrounding MudBlazor dialog host; the Cancel button and a successful Save
    /// both end the dialog through this instance.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    /// <summary>
    /// A non-null User switches the dialog into edit mode; Employee without User means access is
    /// being given to that employee.
    /// </summary>
    [Parameter] public UserDto? User { get; set; }
    [Parameter] public EmployeeDto? Employee { get; set; }
    /// <summary>
    /// Every role listed here is drawn as a checkbox, and role names are matched against
    /// `UserDto.Roles` to find held roles.
    /// </summary>
    [Parameter] public List<RoleDto> Roles { get; set; } = new();
    [Parameter] public List<UserDto> Members { get; set; } = new();

    private bool IsEditing => User is not null;
    /// <summary>
    /// Only edit mode can lock the fields, and a null CanManageAccount locks them too, since only
    /// an explicit true passes the `!= true` test.
    /// </summary>
    private bool AccountFieldsReadOnly => IsEditing && User?.CanManageAccount != true;
    private string Title => IsEditing ? L["EditUser"]
                          : Employee is not null ? L["GiveAccessTo", Employee.Name!]
                          : L["CreateUser"];

    /// <summary>
    /// Holds what the user has typed; it is sent as-is when editing or creating, but not in
    /// existing-member mode.
    /// </summary>
    private UserCreateDto _form = new();
    /// <summary>
    /// Role selection by id; it is copied into the request only at save time.
    /// </summary>
    private HashSet<Guid> _roleIds = new();
    /// <summary>
    /// Filled once in OnInitialized, so later changes to Members do not reach this list.
    /// </summary>
    private List<UserDto> _unlinkedMembers = new();
    private bool _useExisting;
    private UserDto? _member;
    private bool _saving;
    private string? _error;
    /// <summary>
    /// The employee whose name and email were last copied into the form, kept to tell auto-filled
    /// text from hand-typed text.
    /// </summary>
    private EmployeeDto? _prefilledFrom;

    /// <summary>
    /// Falls back to Guid.Empty when the session has no current user.
    /// </summary>
    private Guid ActorUserId => Session.CurrentUser?.Id ?? Guid.Empty;

    /// <summary>
    /// Sequence numbers are fixed literals per call site, as Blazor's diffing expects, and each
    /// nested RenderFragment gets its own builder, so numbers restart inside fragments.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(2);
            title.AddComponentParameter(3, "Typo", Typo.h6);
            title.AddComponentParameter(4, "ChildContent", (RenderFragment)(text =>
            {
                text.OpenComponent<MudIcon>(5);
                text.AddComponentParameter(6, "Icon", IsEditing ? Icons.Material.Filled.Edit : Icons.Material.Filled.PersonAdd);
                text.AddComponentParameter(7, "Class", "me-2");
                text.CloseComponent();
                text.AddContent(8, Title);
            }));
            title.CloseComponent();
        }));
        // Passed as method groups, so each render re-reads the current mode, form and error state.
        builder.AddComponentParameter(9, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddComponentParameter(10, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        // The new/existing toggle appears only when giving access to a preset employee, not
        // editing, and at least one unlinked member exists; otherwise `_useExisting` stays false.
        if (Employee is not null && !IsEditing && _unlinkedMembers.Count > 0)
        {
            builder.OpenComponent<MudToggleGroup<bool>>(0);
            builder.AddComponentParameter(1, "Value", _useExisting);
            builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnModeChanged));
            builder.AddComponentParameter(3, "Color", Color.Primary);
            builder.AddComponentParameter(4, "CheckMark", false);
            builder.AddComponentParameter(5, "Class", "mb-4");
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<MudToggleItem<bool>>(7);
                items.AddComponentParameter(8, "Value", false);
                items.AddComponentParameter(9, "Text", (string)L["NewAccount"]);
                items.CloseComponent();
                items.OpenComponent<MudToggleItem<bool>>(10);
                items.AddComponentParameter(11, "Value", true);
                items.AddComponentParameter(12, "Text", (string)L["ExistingAccount"]);
                items.CloseComponent();
            }));
            builder.CloseComponent();
        }

        if (_useExisting)
        {
            builder.OpenComponent<MudSelect<UserDto>>(13);
            builder.AddComponentParameter(14, "Value", _member);
            builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<UserDto?>(this, OnMemberChosen));
            // Shows a picked member as "name (email)" and an empty string when nothing is picked.
            builder.AddComponentParameter(16, "ToStringFunc", new Func<UserDto?, string>(u => u is null ? string.Empty : u.DisplayName + " (" + u.Email + ")"));
            builder.AddComponentParameter(17, "Label", (string)L["ExistingAccount"]);
            builder.AddComponentParameter(18, "HelperText", (string)L["ExistingAccountHint"]);
            builder.AddComponentParameter(19, "Variant", Variant.Outlined);
            builder.AddComponentParameter(20, "Class", "mb-4");
            builder.AddComponentParameter(21, "ChildContent", (RenderFragment)(items =>
            {
                foreach (var member in _unlinkedMembers)
                {
                    items.OpenComponent<MudSelectItem<UserDto>>(22);
                    items.AddComponentParameter(23, "Value", member);
                    items.AddComponentParameter(24, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(25, member.DisplayName);
                        text.AddContent(26, " (");
                        text.AddContent(27, member.Email);
                        text.AddContent(28, ")");
                    }));
                    items.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
        else
        {
            // In existing-member mode this whole branch is skipped, so the typed fields are hidden
            // but `_form` keeps its values for a switch back.
            if (AccountFieldsReadOnly)
            {
                builder.OpenComponent<MudAlert>(29);
                builder.AddComponentParameter(30, "Severity", Severity.Info);
                builder.AddComponentParameter(31, "Class", "mb-4");
                builder.AddComponentParameter(32, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(33, (string)L["SharedAccountManagedByUser"])));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudGrid>(34);
            builder.AddComponentParameter(35, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(36);
                grid.AddComponentParameter(37, "xs", 12);
                grid.AddComponentParameter(38, "sm", 6);
                grid.AddComponentParameter(39, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(40);
                    item.AddComponentParameter(41, "ShrinkLabel", true);
                    item.AddComponentParameter(42, "ReadOnly", AccountFieldsReadOnly);
                    item.AddComponentParameter(43, "Label", (string)L["DisplayName"]);
                    item.AddComponentParameter(44, "Required", true);
                    item.AddComponentParameter(45, "RequiredError", (string)L["Required"]);
                    item.AddComponentParameter(46, "Variant", Variant.Outlined);
                    item.AddComponentParameter(47, "Value", _form.DisplayName);
                    // Each field writes straight into `_form`; the EventCallback re-renders the
                    // component afterwards.
                    item.AddComponentParameter(48, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _form.DisplayName = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(49);
                grid.AddComponentParameter(50, "xs", 12);
                grid.AddComponentParameter(51, "sm", 6);
                grid.AddComponentParameter(52, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(53);
                    item.AddComponentParameter(54, "ShrinkLabel", true);
                    item.AddComponentParameter(55, "ReadOnly", AccountFieldsReadOnly);
                    item.AddComponentParameter(56, "Label", (string)L["Email"]);
                    item.AddComponentParameter(57, "InputType", InputType.Email);
                    // Email is required only while the fields are editable, so a locked shared
                    // account is not blocked by validation.
                    item.AddComponentParameter(58, "Required", !AccountFieldsReadOnly);
                    item.AddComponentParameter(59, "RequiredError", (string)L["EmailRequired"]);
                    item.AddComponentParameter(60, "MaxLength", 100);
                    item.AddComponentParameter(61, "Variant", Variant.Outlined);
                    item.AddComponentParameter(62, "Value", _form.Email);
                    item.AddComponentParameter(63, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _form.Email = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(64);
                grid.AddComponentParameter(65, "xs", 12);
                grid.AddComponentParameter(66, "sm", 6);
                grid.AddComponentParameter(67, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(68);
                    item.AddComponentParameter(69, "ShrinkLabel", true);
                    item.AddComponentParameter(70, "ReadOnly", AccountFieldsReadOnly);
                    // In edit mode the password is optional and the label says to leave it blank;
                    // on create it is required.
                    item.AddComponentParameter(71, "Label", (string)(IsEditing ? L["NewPasswordLeaveBlank"] : L["PasswordLabel"]));
                    item.AddComponentParameter(72, "InputType", InputType.Password);
                    item.AddComponentParameter(73, "Required", !IsEditing);
                    item.AddComponentParameter(74, "Variant", Variant.Outlined);
                    item.AddComponentParameter(75, "Value", _form.Password);
                    item.AddComponentParameter(76, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _form.Password = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(77);
                grid.AddComponentParameter(78, "xs", 12);
                grid.AddComponentParameter(79, "sm", 6);
                grid.AddComponentParameter(80, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<EmployeePicker>(81);
                    // The picked employee object goes to OnEmployeeChosen for pre-filling, while
                    // the ValueChanged callback below stores only its id.
                    item.AddComponentParameter(82, "EmployeeChanged", EventCallback.Factory.Create<EmployeeDto?>(this, OnEmployeeChosen));
                    // Keeps employees with no linked user, or linked to the user being edited, so
                    // the current link stays selectable.
                    item.AddComponentParameter(83, "Filter", new Func<EmployeeDto, bool>(e => e.UserId is null || e.UserId == User?.Id));
                    // Locked when the dialog was opened for a specific employee, so that link
                    // cannot be changed.
                    item.AddComponentParameter(84, "Disabled", Employee is not null);
                    item.AddComponentParameter(85, "Label", (string)L["LinkedEmployee"]);
                    item.AddComponentParameter(86, "HelperText", (string)L["LinkedEmployeeHint"]);
                    item.AddComponentParameter(87, "Variant", Variant.Outlined);
                    item.AddComponentParameter(88, "Value", _form.EmployeeId);
                    item.AddComponentParameter(89, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, (Guid? value) => _form.EmployeeId = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudText>(90);
        builder.AddComponentParameter(91, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(92, "Class", "mt-4 mb-2");
        builder.AddComponentParameter(93, "ChildContent", (RenderFragment)(text =>
            text.AddContent(94, (string)L["Roles"])));
        builder.CloseComponent();

        builder.OpenElement(95, "div");
        builder.AddAttribute(96, "class", "d-flex flex-wrap gap-2");
        // Checkbox state is recomputed from `_roleIds` on every render; the lambda captures its
        // own `role` per iteration, so each box toggles its own id.
        foreach (var role in Roles)
        {
            builder.OpenComponent<MudCheckBox<bool>>(97);
            builder.AddComponentParameter(98, "Value", _roleIds.Contains(role.Id));
            builder.AddComponentParameter(99, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool on) => ToggleRole(role.Id, on)));
            builder.AddComponentParameter(100, "Label", role.Name);
            builder.AddComponentParameter(101, "Color", Color.Primary);
            builder.CloseComponent();
        }
        builder.CloseElement();

        if (_error is not null)
        {
            builder.OpenComponent<MudAlert>(102);
            builder.AddComponentParameter(103, "Severity", Severity.Error);
            builder.AddComponentParameter(104, "Dense", true);
            builder.AddComponentParameter(105, "Class", "mt-4");
            builder.AddComponentParameter(106, "ChildContent", (RenderFragment)(text =>
                text.AddContent(107, _error)));
            builder.CloseComponent();
        }
    }

    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        // Cancelling closes the dialog without an Ok result.
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(text =>
            text.AddContent(4, (string)L["Cancel"])));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(5);
        builder.AddComponentParameter(6, "Color", Color.Primary);
        builder.AddComponentParameter(7, "Variant", Variant.Filled);
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        // `&&` binds tighter than `||`, so the button is disabled while saving, or in
        // existing-member mode before a member is picked.
        builder.AddComponentParameter(9, "Disabled", _saving || _useExisting && _member is null);
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(text =>
            text.AddContent(11, (string)(IsEditing || _useExisting ? L["Save"] : L["Create"]))));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Only active accounts with no linked employee can be offered for linking.
        _unlinkedMembers = Members.Where(m => m.EmployeeId is null && m.IsActive).ToList();

        if (User is not null)
        {
            // Edit mode copies name, email and employee link but no password, so the password
            // field starts empty.
            _form = new UserCreateDto
            {
                DisplayName = User.DisplayName,
                Email = User.Email,
                EmployeeId = User.EmployeeId
            };
            // Role ids are derived by name from the Roles parameter, so a held role missing from
            // Roles is not pre-checked.
            _roleIds = RoleIdsOf(User);
        }
        else
        {
            // Create mode pre-fills from Employee when given; otherwise the display name is empty
            // and email and employee link stay null.
            _form = new UserCreateDto
            {
                DisplayName = Employee?.Name ?? string.Empty,
                Email = Employee?.Email,
                EmployeeId = Employee?.Id
            };
        }
    }

    /// <summary>The role ids a member already holds, matched by role name.</summary>
    private HashSet<Guid> RoleIdsOf(UserDto user) =>
        Roles.Where(r => user.Roles.Contains(r.Name)).Select(r => r.Id).ToHashSet();

    private void ToggleRole(Guid roleId, bool on)
    {
        // HashSet makes a repeated check a no-op, and unchecking an absent id does nothing.
        if (on) _roleIds.Add(roleId);
        else _roleIds.Remove(roleId);
    }

    /// <summary>Switches between creating a fresh user and picking an existing member — resets the staged
    /// selection and roles rather than leaving a half-filled form.</summary>
    private void OnModeChanged(bool useExisting)
    {
        _useExisting = useExisting;
        // `_form` is left untouched, so typed fields survive a round trip through existing-member
        // mode.
        _member = null;
        _roleIds = new HashSet<Guid>();
        _error = null;
    }

    private void OnMemberChosen(UserDto? member)
    {
        _member = member;
        // Loads the member's current roles so the checkboxes show what will be sent; clearing the
        // pick empties the set.
        _roleIds = member is null ? new HashSet<Guid>() : RoleIdsOf(member);
    }

    /// <summary>Pre-fills the new-account form from the picked employee's contact details — only while
    /// creating, and only into fields the user hasn't typed into, so a hand-edited email is never
    /// silently replaced by a later pick.</summary>
    private void OnEmployeeChosen(EmployeeDto? employee)
    {
        if (IsEditing || employee is null) return;
        // Example: with blank fields, picking A fills A's name and email. Picking B then replaces
        // the name, because it still equals A's name. If the user had typed "x@y" as the email, it
        // stays, because it no longer matches A's email.
        if (string.IsNullOrWhiteSpace(_form.DisplayName) || _form.DisplayName == _prefilledFrom?.Name) _form.DisplayName = employee.Name;
        if (string.IsNullOrWhiteSpace(_form.Email) || _form.Email == _prefilledFrom?.Email) _form.Email = employee.Email;
        // Recorded even when neither field changed, so the next pick compares against this
        // employee.
        _prefilledFrom = employee;
    }

    private async Task Save()
    {
        // Set before the first await, so the render the event triggers shows Save disabled during
        // the service call.
        _saving = true;
        _error = null;
        try
        {
            bool ok;
            // Existing-member mode takes precedence, then edit, then create; the `_member` check
            // guards against a Save fired before a member is picked.
            if (_useExisting && _member is not null)
            {
                // Re-sends the member's own name and email unchanged, links them to the preset
                // employee and replaces their roles with `_roleIds`.
                ok = await AuthService.UpdateUserAsync(_member.Id,
                    new UserCreateDto
                    {
                        DisplayName = _member.DisplayName,
                        Email = _member.Email,
                        EmployeeId = Employee?.Id,
                        RoleIds = _roleIds.ToList()
                    }, ActorUserId);
            }
            else if (User is not null)
            {
                // Roles are copied into the form only here, so toggling checkboxes never touches
                // `_form` directly.
                _form.RoleIds = _roleIds.ToList();
                ok = await AuthService.UpdateUserAsync(User.Id, _form, ActorUserId);
            }
            else
            {
                _form.RoleIds = _roleIds.ToList();
                // Creation counts as successful when the service returns a non-null result.
                ok = (await AuthService.CreateUserAsync(_form, ActorUserId)) is not null;
            }

            if (ok)
            {
                MudDialog.Close(DialogResult.Ok(true));
                return;
            }
            // A false result gives a mode-specific message; the dialog stays open so the user can
            // correct input.
            _error = (IsEditing || _useExisting) ? L["FailedToUpdateUserEmail"] : L["FailedToCreateUserEmailExists"];
        }
        catch (Exception ex)
        {
            // Any exception is shown with its message instead of escaping the click handler.
            _error = L["ErrorWithDetails", ex.Message];
        }
        finally
        {
            // Runs on every path, including after Close, so the Save button is re-enabled.
            _saving = false;
        }
    }
}
