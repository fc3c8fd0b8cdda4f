/*
 * Shows one employee's record as a page built in code rather than markup. The page has a details
 * card, an app-access card, optional monthly metrics, upcoming shifts, leaves and credentials.
 * OnParametersSetAsync clears the per-employee fields and fetches the employee. Only if one is
 * found does it go on, in order, to load account data, leaves, credentials, shifts and
 * performance; its finally block clears _isLoading. BuildRenderTree reads those fields on every
 * render and chooses a skeleton, an empty state or the full grid. For administrators, AccountMenu
 * changes and the UserAccountDialog both end by calling LoadAccess, which refreshes _accounts,
 * _roles and _account.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Components.Staff;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.HR;

/// <summary>
/// The :guid route constraint means only URLs whose last segment parses as a Guid reach this page,
/// and that value binds to EmployeeId.
/// </summary>
[Authorize]
[ValmeRex.Shared.UI.Services.HybridPageAccess(ValmeRex.Services.Remoting.RemoteAccess.Administration)]
[Route("/employees/{EmployeeId:guid}")]
public class EmployeeDetail : ComponentBase
{
    /// <summary>
    /// SVG markup passed as EndIcon by AddViewAllButton, so the shifts, leaves and credentials
    /// sections all share it.
    /// </summary>
    private const string ChevronIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 6L8.59 7.41 13.17 12l-4.58 4.59L10 18l6-6z\"/>";

    /// <summary>
    /// Starts true so that the first render shows the skeleton rather than the empty state, because
    /// _employee is still null before OnParametersSetAsync finishes.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// Set from the session roles in OnParametersSetAsync; it gates both LoadAccess and the full
    /// account view in RenderAccess.
    /// </summary>
    private bool _isAdministrator;
    /// <summary>
    /// Every user returned by AuthService; LoadAccess searches it for this employee's account, and
    /// GiveAccess passes it to the dialog as Members.
    /// </summary>
    private List<UserDto> _accounts = [];
    /// <summary>
    /// Roles handed to both AccountMenu and UserAccountDialog; it stays empty for
    /// non-administrators because LoadAccess returns early for them.
    /// </summary>
    private List<RoleDto> _roles = [];
    /// <summary>
    /// True when the StaffScheduling module is enabled; it decides both whether shifts are fetched
    /// and whether their grid item is rendered.
    /// </summary>
    private bool _showSchedule;
    /// <summary>
    /// This list and the two below it are reset to empty at the start of each parameter set, so
    /// rows from a previously viewed employee never linger.
    /// </summary>
    private List<StaffScheduleDto> _shifts = [];
    private List<StaffLeaveDto> _leaves = [];
    private List<StaffCredentialDto> _credentials = [];
    /// <summary>
    /// Null after a lookup that found nothing; BuildRenderTree then renders EmptyState instead of
    /// the grid.
    /// </summary>
    private EmployeeDto? _employee;
    /// <summary>
    /// The login account linked to this employee. It stays null for non-administrators and when no
    /// user has a matching EmployeeId.
    /// </summary>
    private UserDto? _account;
    /// <summary>
    /// Non-null only for clinicians when the StaffPerformance module is on and the service result
    /// is valid; the metric cards depend on it.
    /// </summary>
    private StaffPerformanceDto? _performance;

    /// <summary>
    /// Bound from the route; navigating to another employee id re-runs OnParametersSetAsync, which
    /// reloads everything.
    /// </summary>
    [Parameter] public Guid EmployeeId { get; set; }
    /// <summary>
    /// Injected as a provider so that BranchSelection can be resolved with GetService, which yields
    /// null when the service is not registered, whereas an [Inject] property for it would throw.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    // Branch names for display.
    private string BranchNames(IReadOnlyCollection<Guid> ids)
    {
        // An empty id list is read as belonging to every branch, so the localized all-branches
        // text is shown instead of an empty cell.
        if (ids.Count == 0)
        {
            return L["AllBranches"];
        }
        // Ids with no matching branch, or every id when Branch is null, map to null and are
        // dropped by OfType<string>. For example, with ids [A, B] where only A is known as North,
        // the result is "North".
        return string.Join(", ", ids.Select(id => Branch?.Branches.FirstOrDefault(b => b.Id == id)?.Name).OfType<string>());
    }

    /// <summary>
    /// Resolved on every access rather than cached; callers guard with ?. and ?? because it is null
    /// when BranchSelection is not registered.
    /// </summary>
    private ValmeRex.Shared.UI.Services.BranchSelection? Branch =>
        Services.GetService(typeof(ValmeRex.Shared.UI.Services.BranchSelection)) as ValmeRex.Shared.UI.Services.BranchSelection;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private ValmeRex.Shared.UI.Services.AppSessionState Session { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private IStaffPerformanceService PerformanceService { get; set; } = null!;
    [Inject] private IStaffCredentialService CredentialService { get; set; } = null!;
    [Inject] private IStaffLeaveService LeaveService { get; set; } = null!;
    [Inject] private IStaffScheduleService ScheduleService { get; set; } = null!;
    [Inject] private IAuthService AuthService { get; set; } = null!;
    [Inject] private IEmployeeService EmployeeService { get; set; } = null!;

    /// <summary>
    /// Falls back to Guid.Empty when the session has no user; this value is passed as the acting
    /// user to both AuthService calls.
    /// </summary>
    private Guid ActorUserId => Session.CurrentUser?.Id ?? Guid.Empty;

    /// <summary>
    /// BranchScope is rendered first in every state. When it raises OnChanged, StateHasChanged
    /// re-renders the page so the branch rows read the current Branch data.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BranchScope>(0);
        builder.AddComponentParameter(1, "OnChanged", EventCallback.Factory.Create(this, StateHasChanged));
        builder.CloseComponent();

        // Returns early so nothing below reads _employee while loading is still in progress.
        if (_isLoading)
        {
            builder.OpenComponent<SkeletonLoader>(2);
            builder.CloseComponent();
            return;
        }

        // Reached when the lookup gave no valid employee; the action button links back to the
        // staff list.
        if (_employee is null)
        {
            builder.OpenComponent<EmptyState>(3);
            builder.AddComponentParameter(4, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\" y=\"0\"/></g><g><g><rect height=\"1.5\" width=\"4\" x=\"14\" y=\"12\"/><rect height=\"1.5\" width=\"4\" x=\"14\" y=\"15\"/><path d=\"M20,7h-5V4c0-1.1-0.9-2-2-2h-2C9.9,2,9,2.9,9,4v3H4C2.9,7,2,7.9,2,9v11c0,1.1,0.9,2,2,2h16c1.1,0,2-0.9,2-2V9 C22,7.9,21.1,7,20,7z M11,7V4h2v3v2h-2V7z M20,20H4V9h5c0,1.1,0.9,2,2,2h2c1.1,0,2-0.9,2-2h5V20z\"/><circle cx=\"9\" cy=\"13.5\" r=\"1.5\"/><path d=\"M11.08,16.18C10.44,15.9,9.74,15.75,9,15.75s-1.44,0.15-2.08,0.43C6.36,16.42,6,16.96,6,17.57V18h6v-0.43 C12,16.96,11.64,16.42,11.08,16.18z\"/></g></g>");
            builder.AddComponentParameter(5, "Title", (string)L["NoEmployeesFound"]);
            builder.AddAttribute(6, "ActionContent", (RenderFragment)(action =>
            {
                action.OpenComponent<MudButton>(7);
                action.AddComponentParameter(8, "Variant", Variant.Filled);
                action.AddComponentParameter(9, "Color", Color.Primary);
                action.AddComponentParameter(10, "Href", "employees");
                action.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddContent(12, (string)L["OpenStaffList"])));
                action.CloseComponent();
            }));
            builder.CloseComponent();
            return;
        }

        // A local non-null copy, captured by the lambdas below so they all use the employee from
        // this render.
        var employee = _employee;

        builder.OpenComponent<PageHeader>(13);
        builder.AddComponentParameter(14, "Title", employee.Name);
        builder.AddComponentParameter(15, "Subtitle", employee.JobName ?? (string)L["NoPosition"]);
        builder.AddComponentParameter(16, "Eyebrow", (string)L["Staff"]);
        builder.AddAttribute(17, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(18);
            actions.AddComponentParameter(19, "Variant", Variant.Outlined);
            actions.AddComponentParameter(20, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
            // Links to the staff list with the edit query value set to this employee's id.
            actions.AddComponentParameter(21, "Href", $"employees?edit={employee.Id}");
            actions.AddAttribute(22, "ChildContent", (RenderFragment)(text => text.AddContent(23, (string)L["Edit"])));
            actions.CloseComponent();
        }));
        builder.CloseComponent();

        // Layout: details and access are half width from md up, the metrics are a third each from
        // sm up, shifts span the full width, and leaves and credentials are half width from lg up.
        builder.OpenComponent<MudGrid>(24);
        builder.AddAttribute(25, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(26);
            grid.AddComponentParameter(27, "xs", 12);
            grid.AddComponentParameter(28, "md", 6);
            // The card helpers take a starting sequence number and emit frames at offsets from it,
            // which is why the next item starts at a much higher number.
            grid.AddAttribute(29, "ChildContent", (RenderFragment)(item => RenderDetails(item, employee)));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(83);
            grid.AddComponentParameter(84, "xs", 12);
            grid.AddComponentParameter(85, "md", 6);
            grid.AddAttribute(86, "ChildContent", (RenderFragment)(item => RenderAccess(item, employee)));
            grid.CloseComponent();

            // Copied to a local so the null check and the three metric calls use the same
            // instance.
            var performance = _performance;
            if (performance is not null)
            {
                // Each RenderMetric call uses sequence through sequence + 7, so starting points of
                // 147, 156 and 165 do not collide.
                RenderMetric(grid, 147, (string)L["PatientsSeenToday"], performance.PatientsSeenToday.ToString(),
                    "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3h-1V1h-2v2H8V1H6v2H5c-1.11 0-1.99.9-1.99 2L3 19c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V8h14v11zM7 10h5v5H7z\"/>");
                RenderMetric(grid, 156, (string)L["PatientsSeenThisMonth"], performance.PatientsSeenThisMonth.ToString(),
                    "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M19,4h-1V2h-2v2H8V2H6v2H5C3.89,4,3.01,4.9,3.01,6L3,20c0,1.1,0.89,2,2,2h14c1.1,0,2-0.9,2-2V6C21,4.9,20.1,4,19,4z M19,20 H5V10h14V20z M9,14H7v-2h2V14z M13,14h-2v-2h2V14z M17,14h-2v-2h2V14z M9,18H7v-2h2V18z M13,18h-2v-2h2V18z M17,18h-2v-2h2V18z\"/></g>");
                // The "0.#" format keeps at most one decimal, so 12.34 becomes "12.3%" and 10
                // becomes "10%".
                RenderMetric(grid, 165, (string)L["NoShowRate"], $"{performance.NoShowRatePercent:0.#}%",
                    "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9.31 17l2.44-2.44L14.19 17l1.06-1.06-2.44-2.44 2.44-2.44L14.19 10l-2.44 2.44L9.31 10l-1.06 1.06 2.44 2.44-2.44 2.44L9.31 17zM19 3h-1V1h-2v2H8V1H6v2H5c-1.11 0-1.99.9-1.99 2L3 19c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V8h14v11z\"/>");
            }

            // Shifts exist only when the scheduling module is on; otherwise _shifts stays empty
            // and the section is omitted.
            if (_showSchedule)
            {
                grid.OpenComponent<MudItem>(173);
                grid.AddComponentParameter(174, "xs", 12);
                grid.AddAttribute(175, "ChildContent", (RenderFragment)RenderShifts);
                grid.CloseComponent();
            }

            // Leaves and credentials are always rendered; an empty list shows the DataTable's
            // empty title and icon.
            grid.OpenComponent<MudItem>(253);
            grid.AddComponentParameter(254, "xs", 12);
            grid.AddComponentParameter(255, "lg", 6);
            grid.AddAttribute(256, "ChildContent", (RenderFragment)RenderLeaves);
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(313);
            grid.AddComponentParameter(314, "xs", 12);
            grid.AddComponentParameter(315, "lg", 6);
            grid.AddAttribute(316, "ChildContent", (RenderFragment)RenderCredentials);
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the details card: status pills, then a dense table of contact and employment fields,
    /// with clinician-only and branch-only rows.
    /// </summary>
    private void RenderDetails(RenderTreeBuilder builder, EmployeeDto employee)
    {
        builder.OpenComponent<Section>(30);
        builder.AddComponentParameter(31, "Title", (string)L["Details"]);
        builder.AddComponentParameter(32, "Bordered", true);
        builder.AddAttribute(33, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(34, "div");
            content.AddAttribute(35, "class", "d-flex flex-wrap gap-1 mb-3");
            content.OpenComponent<StatusPill>(36);
            // Active employees get a success-toned pill, and inactive ones a muted one.
            content.AddComponentParameter(37, "Tone", employee.IsActive ? StatusTone.Success : StatusTone.Muted);
            content.AddComponentParameter(38, "Label", employee.IsActive ? (string)L["Active"] : (string)L["Inactive"]);
            content.CloseComponent();
            if (employee.IsClinician)
            {
                content.OpenComponent<StatusPill>(39);
                content.AddComponentParameter(40, "Tone", StatusTone.Brand);
                content.AddComponentParameter(41, "Label", (string)L["SeesPatients"]);
                content.CloseComponent();
            }
            content.CloseElement();

            content.OpenComponent<MudSimpleTable>(43);
            content.AddComponentParameter(44, "Dense", true);
            content.AddComponentParameter(45, "Elevation", 0);
            content.AddAttribute(46, "ChildContent", (RenderFragment)(table =>
            {
                table.OpenElement(47, "tbody");
                // Dash turns a null or blank value into "-"; only the code value gets the ds-mono
                // class.
                AddDetailRow(table, 48, (string)L["EmployeeCode"], Dash(employee.Code), "ds-mono");
                AddDetailRow(table, 55, (string)L["Phone"], Dash(employee.Phone));
                AddDetailRow(table, 61, (string)L["Email"], Dash(employee.Email));
                // "d" is the current culture's short date pattern; a missing hire date shows "-".
                AddDetailRow(table, 67, (string)L["HireDate"], employee.HireDate?.ToString("d") ?? "-");
                // The branches row appears only when a BranchSelection service exists and reports
                // that branches are in use.
                if (Branch?.HasBranches ?? false)
                {
                    AddDetailRow(table, 72, (string)L["Branches"], BranchNames(employee.BranchIds));
                }
                if (employee.IsClinician)
                {
                    // The "0.##" format keeps up to two decimals, so 12.5 becomes "12.5%" and 10
                    // becomes "10%"; a null percent shows "-".
                    var commission = employee.CommissionPercent is decimal percent ? $"{percent:0.##}%" : "-";
                    AddDetailRow(table, 77, (string)L["CommissionPercent"], commission);
                }
                table.CloseElement();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one table row and uses sequence through sequence + 5. The class attribute at sequence
    /// + 4 is skipped when valueClass is null, which is allowed because sequence numbers only need
    /// to increase.
    /// </summary>
    private static void AddDetailRow(RenderTreeBuilder builder, int sequence, string label, string value, string? valueClass = null)
    {
        builder.OpenElement(sequence, "tr");
        builder.OpenElement(sequence + 1, "th");
        builder.AddContent(sequence + 2, label);
        builder.CloseElement();
        builder.OpenElement(sequence + 3, "td");
        if (valueClass is not null)
        {
            builder.AddAttribute(sequence + 4, "class", valueClass);
        }
        builder.AddContent(sequence + 5, value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The access card has three states: a plain yes/no text for non-administrators, account
    /// details for a linked account, and a give-access button when there is none.
    /// </summary>
    private void RenderAccess(RenderTreeBuilder builder, EmployeeDto employee)
    {
        builder.OpenComponent<Section>(87);
        builder.AddComponentParameter(88, "Title", (string)L["AppAccess"]);
        builder.AddComponentParameter(89, "Bordered", true);
        builder.AddAttribute(90, "ChildContent", (RenderFragment)(content =>
        {
            // Non-administrators never load account data, so the text relies only on whether the
            // employee record carries a UserId.
            if (!_isAdministrator)
            {
                content.OpenComponent<MudText>(91);
                content.AddComponentParameter(92, "Typo", Typo.body2);
                content.AddAttribute(93, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(94, employee.UserId.HasValue ? (string)L["HasAppAccess"] : (string)L["NoAppAccess"])));
                content.CloseComponent();
                return;
            }

            var account = _account;
            // Shows the account's name, an inactive pill, the AccountMenu, the username, the
            // email, role chips and the last login.
            if (account is not null)
            {
                content.OpenElement(95, "div");
                content.AddAttribute(96, "class", "d-flex align-center flex-wrap gap-1 mb-2");
                content.OpenComponent<MudText>(97);
                content.AddComponentParameter(98, "Typo", Typo.subtitle1);
                content.AddComponentParameter(99, "Class", "me-2");
                content.AddAttribute(100, "ChildContent", (RenderFragment)(text => text.AddContent(101, account.DisplayName)));
                content.CloseComponent();
                if (!account.IsActive)
                {
                    content.OpenComponent<StatusPill>(102);
                    content.AddComponentParameter(103, "Tone", StatusTone.Muted);
                    content.AddComponentParameter(104, "Label", (string)L["Inactive"]);
                    content.CloseComponent();
                }
                content.OpenComponent<MudSpacer>(105);
                content.CloseComponent();
                content.OpenComponent<AccountMenu>(107);
                content.AddComponentParameter(108, "Account", account);
                content.AddComponentParameter(109, "Roles", _roles);
                // After AccountMenu reports a change, LoadAccess re-fetches users and roles so the
                // card reflects it.
                content.AddComponentParameter(110, "Changed", EventCallback.Factory.Create(this, LoadAccess));
                content.CloseComponent();
                content.CloseElement();

                content.OpenComponent<MudText>(112);
                content.AddComponentParameter(113, "Typo", Typo.body2);
                content.AddAttribute(114, "ChildContent", (RenderFragment)(text => text.AddContent(115, account.Username)));
                content.CloseComponent();

                if (!string.IsNullOrWhiteSpace(account.Email)
                    && !string.Equals(account.Email, account.Username, StringComparison.OrdinalIgnoreCase))
                {
                    content.OpenComponent<MudText>(116);
                    content.AddComponentParameter(117, "Typo", Typo.body2);
                    content.AddAttribute(118, "ChildContent", (RenderFragment)(text => text.AddContent(119, account.Email)));
                    content.CloseComponent();
                }

                content.OpenElement(120, "div");
                content.AddAttribute(121, "class", "d-flex flex-wrap gap-1 my-2");
                // Every chip reuses sequence 122 inside the loop, which the builder accepts for
                // repeated frames; no @key is set.
                foreach (var role in account.Roles)
                {
                    content.OpenComponent<MudChip<string>>(122);
                    content.AddComponentParameter(123, "Size", (Size?)Size.Small);
                    content.AddComponentParameter(124, "Color", (Color?)Color.Primary);
                    content.AddAttribute(125, "ChildContent", (RenderFragment)(text => text.AddContent(126, role)));
                    content.CloseComponent();
                }
                content.CloseElement();

                content.OpenComponent<MudText>(128);
                content.AddComponentParameter(129, "Typo", Typo.caption);
                content.AddAttribute(130, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(131, (string)L["LastLogin"]);
                    text.AddContent(132, ": ");
                    // The last login is converted to local time and formatted with the culture's
                    // general short pattern; a null value shows the localized "Never" text.
                    text.AddContent(133, account.LastLoginAt?.ToLocalTime().ToString("g") ?? (string)L["Never"]);
                }));
                content.CloseComponent();
                return;
            }

            // Reached by administrators when no user has this employee's id, offering to create a
            // login account.
            content.OpenComponent<MudText>(134);
            content.AddComponentParameter(135, "Typo", Typo.body2);
            content.AddComponentParameter(136, "Class", "mb-3");
            content.AddAttribute(137, "ChildContent", (RenderFragment)(text => text.AddContent(138, (string)L["NoAppAccess"])));
            content.CloseComponent();

            content.OpenComponent<MudButton>(140);
            content.AddComponentParameter(141, "Variant", Variant.Filled);
            content.AddComponentParameter(142, "Color", Color.Primary);
            content.AddComponentParameter(143, "StartIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M21,10h-8.35C11.83,7.67,9.61,6,7,6c-3.31,0-6,2.69-6,6s2.69,6,6,6c2.61,0,4.83-1.67,5.65-4H13l2,2l2-2l2,2l4-4.04L21,10z M7,15c-1.65,0-3-1.35-3-3c0-1.65,1.35-3,3-3s3,1.35,3,3C10,13.65,8.65,15,7,15z\"/></g>");
            // Opens UserAccountDialog through GiveAccess, and reloads the account data on success.
            content.AddComponentParameter(144, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GiveAccess));
            content.AddAttribute(145, "ChildContent", (RenderFragment)(text => text.AddContent(146, (string)L["GiveAccess"])));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps one MetricCard in a grid item that is full width on xs and a third of the width from
    /// sm up; it uses sequence through sequence + 7.
    /// </summary>
    private static void RenderMetric(RenderTreeBuilder builder, int sequence, string label, string value, string icon)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", 12);
        builder.AddComponentParameter(sequence + 2, "sm", 4);
        builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MetricCard>(sequence + 4);
            item.AddComponentParameter(sequence + 5, "Label", label);
            item.AddComponentParameter(sequence + 6, "Value", value);
            item.AddComponentParameter(sequence + 7, "Icon", icon);
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders a text button linking to a full list page; it uses sequence through sequence + 5, so
    /// callers leave gaps such as 181 to 187.
    /// </summary>
    private void AddViewAllButton(RenderTreeBuilder builder, int sequence, string href)
    {
        builder.OpenComponent<MudButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "Variant", Variant.Text);
        builder.AddComponentParameter(sequence + 2, "EndIcon", ChevronIcon);
        builder.AddComponentParameter(sequence + 3, "Href", href);
        builder.AddAttribute(sequence + 4, "ChildContent", (RenderFragment)(text => text.AddContent(sequence + 5, (string)L["ViewAll"])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence through sequence + 2; callers step by four between header cells.
    /// </summary>
    private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(cell => cell.AddContent(sequence + 2, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// The DataLabel names the cell when MudBlazor renders table rows stacked on narrow screens;
    /// the content fragment becomes the cell body.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, string dataLabel, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddComponentParameter(sequence + 1, "DataLabel", dataLabel);
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// A shared pill renderer for the schedule and leave status columns, using three sequence
    /// slots.
    /// </summary>
    private static void AddStatusPill(RenderTreeBuilder builder, int sequence, StatusTone tone, string label)
    {
        builder.OpenComponent<StatusPill>(sequence);
        builder.AddComponentParameter(sequence + 1, "Tone", tone);
        builder.AddComponentParameter(sequence + 2, "Label", label);
        builder.CloseComponent();
    }

    /// <summary>
    /// Lists the upcoming shifts already sorted by OnParametersSetAsync, with a link to the full
    /// schedule page.
    /// </summary>
    private void RenderShifts(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Section>(176);
        builder.AddComponentParameter(177, "Title", (string)L["UpcomingShifts"]);
        builder.AddComponentParameter(178, "Description", (string)L["UpcomingShiftsHint"]);
        builder.AddComponentParameter(179, "Bordered", true);
        builder.AddAttribute(180, "Actions", (RenderFragment)(actions => AddViewAllButton(actions, 181, "staff-schedules")));
        builder.AddAttribute(187, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<DataTable<StaffScheduleDto>>(188);
            content.AddComponentParameter(189, "Items", (IEnumerable<StaffScheduleDto>)_shifts);
            content.AddComponentParameter(190, "ShowSearch", false);
            content.AddComponentParameter(191, "CountLabel", (string)L["UpcomingShifts"]);
            content.AddComponentParameter(192, "EmptyTitle", (string)L["NoUpcomingShifts"]);
            content.AddComponentParameter(193, "EmptyIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M19,4h-1V2h-2v2H8V2H6v2H5C3.89,4,3.01,4.9,3.01,6L3,20c0,1.1,0.89,2,2,2h14c1.1,0,2-0.9,2-2V6C21,4.9,20.1,4,19,4z M19,20 H5V10h14V20z M19,8H5V6h14V8z M9,14H7v-2h2V14z M13,14h-2v-2h2V14z M17,14h-2v-2h2V14z M9,18H7v-2h2V18z M13,18h-2v-2h2V18z M17,18 h-2v-2h2V18z\"/></g>");
            content.AddAttribute(194, "HeaderContent", (RenderFragment)(header =>
            {
                AddHeaderCell(header, 195, (string)L["ShiftDate"]);
                AddHeaderCell(header, 199, (string)L["StartTime"]);
                AddHeaderCell(header, 203, (string)L["EndTime"]);
                AddHeaderCell(header, 207, (string)L["ShiftType"]);
                AddHeaderCell(header, 211, (string)L["Status"]);
                AddHeaderCell(header, 215, (string)L["ResourceName"]);
            }));
            // The RowTemplate is invoked once per shift; each cell is built through AddCell, with
            // the column label reused as the DataLabel.
            content.AddAttribute(218, "RowTemplate", (RenderFragment<StaffScheduleDto>)(shift => row =>
            {
                AddCell(row, 219, (string)L["ShiftDate"], cell => cell.AddContent(222, shift.ShiftDate.ToString("d")));
                // The escaped colon in the custom format gives two-digit hour and minute fields,
                // so nine o'clock five becomes "09:05".
                AddCell(row, 224, (string)L["StartTime"], cell => cell.AddContent(227, shift.StartTime.ToString("hh\\:mm")));
                AddCell(row, 229, (string)L["EndTime"], cell => cell.AddContent(232, shift.EndTime.ToString("hh\\:mm")));
                AddCell(row, 234, (string)L["ShiftType"], cell =>
                {
                    cell.OpenComponent<MudChip<string>>(237);
                    cell.AddComponentParameter(238, "Size", (Size?)Size.Small);
                    cell.AddAttribute(239, "ChildContent", (RenderFragment)(chip => chip.AddContent(240, shift.ShiftTypeName)));
                    cell.CloseComponent();
                });
                // The tone comes from ScheduleTone, while the label uses the status name supplied
                // by the DTO.
                AddCell(row, 242, (string)L["Status"], cell => AddStatusPill(cell, 245, ScheduleTone(shift.Status), shift.StatusName));
                AddCell(row, 249, (string)L["ResourceName"], cell => cell.AddContent(252, shift.ResourceName));
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lists leaves newest first, as sorted in OnParametersSetAsync, with a link to the full leave
    /// page.
    /// </summary>
    private void RenderLeaves(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Section>(257);
        builder.AddComponentParameter(258, "Title", (string)L["StaffLeaves"]);
        builder.AddComponentParameter(259, "Bordered", true);
        builder.AddAttribute(260, "Actions", (RenderFragment)(actions => AddViewAllButton(actions, 261, "staff-leaves")));
        builder.AddAttribute(267, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<DataTable<StaffLeaveDto>>(268);
            content.AddComponentParameter(269, "Items", (IEnumerable<StaffLeaveDto>)_leaves);
            content.AddComponentParameter(270, "ShowSearch", false);
            content.AddComponentParameter(271, "CountLabel", (string)L["StaffLeaves"]);
            content.AddComponentParameter(272, "EmptyTitle", (string)L["NoLeaves"]);
            content.AddComponentParameter(273, "EmptyIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 3h-1V1h-2v2H8V1H6v2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V9h14v10zM5 7V5h14v2H5zm3.23 9.41l1.06 1.06 2.44-2.44 2.44 2.44 1.06-1.06-2.44-2.44 2.44-2.44-1.06-1.06-2.44 2.44-2.44-2.44-1.06 1.06 2.44 2.44z\"/>");
            content.AddAttribute(274, "HeaderContent", (RenderFragment)(header =>
            {
                AddHeaderCell(header, 275, (string)L["LeaveType"]);
                AddHeaderCell(header, 279, (string)L["StartDate"]);
                AddHeaderCell(header, 283, (string)L["EndDate"]);
                AddHeaderCell(header, 287, (string)L["Status"]);
            }));
            content.AddAttribute(290, "RowTemplate", (RenderFragment<StaffLeaveDto>)(leave => row =>
            {
                AddCell(row, 291, (string)L["LeaveType"], cell =>
                    cell.AddContent(294, Enum.TryParse<LeaveType>(leave.LeaveType, out var type) ? LeaveTypeLabel(type) : leave.LeaveType));
                AddCell(row, 296, (string)L["StartDate"], cell => cell.AddContent(299, leave.StartDate.ToShortDateString()));
                AddCell(row, 301, (string)L["EndDate"], cell => cell.AddContent(304, leave.EndDate.ToShortDateString()));
                // The raw status string doubles as the localization key, and LeaveTone picks its
                // color.
                AddCell(row, 306, (string)L["Status"], cell => AddStatusPill(cell, 309, LeaveTone(leave.Status), (string)L[leave.Status]));
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lists the employee's credentials in service order, with a link to the full credentials page.
    /// </summary>
    private void RenderCredentials(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Section>(317);
        builder.AddComponentParameter(318, "Title", (string)L["StaffCredentials"]);
        builder.AddComponentParameter(319, "Bordered", true);
        builder.AddAttribute(320, "Actions", (RenderFragment)(actions => AddViewAllButton(actions, 321, "staff-credentials")));
        builder.AddAttribute(327, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<DataTable<StaffCredentialDto>>(328);
            content.AddComponentParameter(329, "Items", (IEnumerable<StaffCredentialDto>)_credentials);
            content.AddComponentParameter(330, "ShowSearch", false);
            content.AddComponentParameter(331, "CountLabel", (string)L["StaffCredentials"]);
            content.AddComponentParameter(332, "EmptyTitle", (string)L["NoCredentials"]);
            content.AddComponentParameter(333, "EmptyIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 2H4c-1.11 0-2 .89-2 2v11c0 1.11.89 2 2 2h4v5l4-2 4 2v-5h4c1.11 0 2-.89 2-2V4c0-1.11-.89-2-2-2zm0 13H4v-2h16v2zm0-5H4V4h16v6z\"/>");
            content.AddAttribute(334, "HeaderContent", (RenderFragment)(header =>
            {
                AddHeaderCell(header, 335, (string)L["Type"]);
                AddHeaderCell(header, 339, (string)L["Number"]);
                AddHeaderCell(header, 343, (string)L["ExpiryDate"]);
                AddHeaderCell(header, 347, (string)L["Status"]);
            }));
            content.AddAttribute(350, "RowTemplate", (RenderFragment<StaffCredentialDto>)(credential => row =>
            {
                AddCell(row, 351, (string)L["Type"], cell => cell.AddContent(354, credential.CredentialType));
                AddCell(row, 356, (string)L["Number"], cell => cell.AddContent(359, credential.CredentialNumber));
                // A null expiry date gives null content, so the cell is empty.
                AddCell(row, 361, (string)L["ExpiryDate"], cell => cell.AddContent(364, credential.ExpiryDate?.ToShortDateString()));
                AddCell(row, 366, (string)L["Status"], cell =>
                {
                    // Only the exact status "Expired" is shown as danger; every other value,
                    // including an unknown one, is labelled Valid.
                    var expired = credential.Status == "Expired";
                    AddStatusPill(cell, 369,
                        expired ? StatusTone.Danger : StatusTone.Success,
                        expired ? (string)L["Expired"] : (string)L["Valid"]);
                });
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Reloads all page data whenever the parameters are set. Later steps depend on _employee and
    /// _isAdministrator from earlier ones, so the order matters.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Clears per-employee data before any await, so the skeleton shows and no stale rows
        // remain if a later call fails.
        _isLoading = true;
        _account = null;
        _leaves = [];
        _credentials = [];
        _shifts = [];
        _performance = null;
        try
        {
            var result = await EmployeeService.GetEmployeeByIdAsync(EmployeeId);
            _employee = result.Valid ? result.Response : null;
            // Stops if there is no employee; the finally block still clears _isLoading, so the
            // empty state renders.
            if (_employee is null) { return; }

            // Administrator status is an exact "Administrator" entry in the session user's roles;
            // with no user it is false.
            _isAdministrator = Session.CurrentUser?.Roles.Contains("Administrator") ?? false;
            // Must run after _isAdministrator and _employee are set, because LoadAccess returns
            // immediately if either check fails.
            await LoadAccess();

            var leaves = await LeaveService.GetEmployeeLeavesAsync(EmployeeId);
            // Sorted newest start date first; a null Response yields an empty list instead of
            // throwing.
            _leaves = leaves.Response?.OrderByDescending(l => l.StartDate).ToList() ?? [];

            var credentials = await CredentialService.GetEmployeeCredentialsAsync(EmployeeId);
            _credentials = credentials.Response?.ToList() ?? [];

            // Schedule and KPIs are extra modules.
            _showSchedule = Session.IsModuleEnabled("StaffScheduling");
            // The shift window runs from today to fourteen days ahead, for this employee only.
            if (_showSchedule)
            {
                var shifts = await ScheduleService.GetSchedulesAsync(
                    DateTime.Today, DateTime.Today.AddDays(14), EmployeeId);
                // Ordered by date, then by start time within a day.
                _shifts = shifts.Response?.OrderBy(s => s.ShiftDate).ThenBy(s => s.StartTime).ToList() ?? [];
            }

            _performance = null;
            // Metrics cover the current month for clinicians only. For example, on 15 March the
            // range is 1 March to 16 March, ending at the start of tomorrow so that today is
            // included.
            if (_employee.IsClinician && Session.IsModuleEnabled("StaffPerformance"))
            {
                var start = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                var perf = await PerformanceService.GetByEmployeeAsync(
                    EmployeeId, start, DateTime.Today.AddDays(1));
                _performance = perf.Valid ? perf.Response : null;
            }
        }
        catch (Exception ex)
        {
            // Any failure shows its message in an error snackbar; data loaded before the failure
            // stays in place.
            Snackbar.Add(L["FailedToLoadData", ex.Message], Severity.Error);
        }
        finally
        {
            // Runs on success, early return and exception alike, so the page never stays on the
            // skeleton.
            _isLoading = false;
        }
    }

    // The employee's login account, if any.
    private async Task LoadAccess()
    {
        if (!_isAdministrator || _employee is null)
        {
            return;
        }

        _accounts = await AuthService.GetAllUsersAsync(ActorUserId);
        _roles = await AuthService.GetAllRolesAsync(ActorUserId);
        // If several users point at this employee, the first one in the returned order is used.
        _account = _accounts.FirstOrDefault(a => a.EmployeeId == _employee.Id);
    }

    // Give this employee app access - creates their login account.
    private async Task GiveAccess()
    {
        // The dialog receives the employee, the available roles and the existing users, presumably
        // so it can check the new account against them.
        var dialog = await DialogService.ShowAsync<ValmeRex.Shared.UI.Components.Staff.UserAccountDialog>(
            null,
            new DialogParameters<ValmeRex.Shared.UI.Components.Staff.UserAccountDialog>
            {
                { d => d.Employee, _employee },
                { d => d.Roles, _roles },
                { d => d.Members, _accounts },
            },
            new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });
        var result = await dialog.Result;
        // A null result and a cancelled result are both treated as not confirmed; only an explicit
        // non-cancel shows the success message and reloads the account data.
        if (result?.Canceled == false)
        {
            Snackbar.Add(L["AccessGranted", _employee!.Name], Severity.Success);
            await LoadAccess();
        }
    }

    /// <summary>
    /// Null, empty or whitespace-only values all become "-".
    /// </summary>
    private static string Dash(string? value) =>
        !string.IsNullOrWhiteSpace(value) ? value! : "-";

    /// <summary>
    /// Only Confirmed, InProgress and NoShow have distinct tones; every other status is neutral.
    /// </summary>
    private static ValmeRex.Shared.UI.Components.Primitives.StatusTone ScheduleTone(StaffScheduleStatus status) =>
        status switch
        {
            StaffScheduleStatus.Confirmed => ValmeRex.Shared.UI.Components.Primitives.StatusTone.Brand,
            StaffScheduleStatus.InProgress => ValmeRex.Shared.UI.Components.Primitives.StatusTone.Success,
            StaffScheduleStatus.NoShow => ValmeRex.Shared.UI.Components.Primitives.StatusTone.Danger,
            _ => ValmeRex.Shared.UI.Components.Primitives.StatusTone.Neutral,
        };

    /// <summary>
    /// The match is exact and case-sensitive; any status other than "Approved" or "Rejected" gets
    /// the warning tone.
    /// </summary>
    private static ValmeRex.Shared.UI.Components.Primitives.StatusTone LeaveTone(string status) =>
        status switch
        {
            "Approved" => ValmeRex.Shared.UI.Components.Primitives.StatusTone.Success,
            "Rejected" => ValmeRex.Shared.UI.Components.Primitives.StatusTone.Danger,
            _ => ValmeRex.Shared.UI.Components.Primitives.StatusTone.Warning,
        };

    /// <summary>
    /// Maps each named leave type to its localized label; any other enum value falls back to the
    /// "Other" text.
    /// </summary>
    private string LeaveTypeLabel(LeaveType type) => type switch
    {
        LeaveType.Annual => L["AnnualLeave"],
        LeaveType.Sick => L["SickLeave"],
        LeaveType.Maternity => L["MaternityLeave"],
        LeaveType.Paternity => L["PaternityLeave"],
        LeaveType.Unpaid => L["UnpaidLeave"],
        LeaveType.Emergency => L["EmergencyLeave"],
        _ => L["Other"],
    };
}
