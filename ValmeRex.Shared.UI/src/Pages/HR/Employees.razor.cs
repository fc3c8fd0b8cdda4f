/*
 * Renders the staff register at /employees as tabs: an employee table beside a create-or-edit
 * form, a job table beside a create form, and, for administrators, roles and invitations tabs plus
 * a table of accounts with no employee record. OnInitializedAsync awaits LoadData, which fills the
 * employee, job, account and role lists and sets the administrator flag, before it reads the tab
 * and edit query values. Each create, update, delete or account change goes through a service,
 * reports by snackbar and reloads via LoadData. One confirmation dialog serves both employee and
 * job deletes through two nullable target fields.
 */
using System.Security.Claims;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Invitations;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Components.Staff;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.HR;

/// <summary>
/// Markup is built in BuildRenderTree with explicit sequence values. The shared helpers take a base
/// value and add fixed offsets to it, so call sites space their base values far enough apart to
/// leave room for those offsets.
/// </summary>
[Authorize]
[Route("/employees")]
public class Employees : ComponentBase
{
    /// <summary>
    /// Each icon constant holds inline SVG markup that MudBlazor icon parameters take as a string.
    /// AddIconButton compares its icon argument against CloseIcon by value, so that constant has to
    /// stay distinct from the others for the size rule there to hold.
    /// </summary>
    private const string PeopleIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 11c1.66 0 2.99-1.34 2.99-3S17.66 5 16 5c-1.66 0-3 1.34-3 3s1.34 3 3 3zm-8 0c1.66 0 2.99-1.34 2.99-3S9.66 5 8 5C6.34 5 5 6.34 5 8s1.34 3 3 3zm0 2c-2.33 0-7 1.17-7 3.5V19h14v-2.5c0-2.33-4.67-3.5-7-3.5zm8 0c-.29 0-.62.02-.97.05 1.16.84 1.97 1.97 1.97 3.45V19h6v-2.5c0-2.33-4.67-3.5-7-3.5z\"/>";
    private const string BadgeOutlinedIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\" y=\"0\"/></g><g><g><rect height=\"1.5\" width=\"4\" x=\"14\" y=\"12\"/><rect height=\"1.5\" width=\"4\" x=\"14\" y=\"15\"/><path d=\"M20,7h-5V4c0-1.1-0.9-2-2-2h-2C9.9,2,9,2.9,9,4v3H4C2.9,7,2,7.9,2,9v11c0,1.1,0.9,2,2,2h16c1.1,0,2-0.9,2-2V9 C22,7.9,21.1,7,20,7z M11,7V4h2v3v2h-2V7z M20,20H4V9h5c0,1.1,0.9,2,2,2h2c1.1,0,2-0.9,2-2h5V20z\"/><circle cx=\"9\" cy=\"13.5\" r=\"1.5\"/><path d=\"M11.08,16.18C10.44,15.9,9.74,15.75,9,15.75s-1.44,0.15-2.08,0.43C6.36,16.42,6,16.96,6,17.57V18h6v-0.43 C12,16.96,11.64,16.42,11.08,16.18z\"/></g></g>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string MedicalIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M20,6h-4V4c0-1.1-0.9-2-2-2h-4C8.9,2,8,2.9,8,4v2H4C2.9,6,2,6.9,2,8v12c0,1.1,0.9,2,2,2h16c1.1,0,2-0.9,2-2V8 C22,6.9,21.1,6,20,6z M10,4h4v2h-4V4z M16,15h-3v3h-2v-3H8v-2h3v-3h2v3h3V15z\"/></g></g>";
    private const string KeyIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M21,10h-8.35C11.83,7.67,9.61,6,7,6c-3.31,0-6,2.69-6,6s2.69,6,6,6c2.61,0,4.83-1.67,5.65-4H13l2,2l2-2l2,2l4-4.04L21,10z M7,15c-1.65,0-3-1.35-3-3c0-1.65,1.35-3,3-3s3,1.35,3,3C10,13.65,8.65,15,7,15z\"/></g>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    private const string CloseIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";
    private const string PeopleOutlinedIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M9 13.75c-2.34 0-7 1.17-7 3.5V19h14v-1.75c0-2.33-4.66-3.5-7-3.5zM4.34 17c.84-.58 2.87-1.25 4.66-1.25s3.82.67 4.66 1.25H4.34zM9 12c1.93 0 3.5-1.57 3.5-3.5S10.93 5 9 5 5.5 6.57 5.5 8.5 7.07 12 9 12zm0-5c.83 0 1.5.67 1.5 1.5S9.83 10 9 10s-1.5-.67-1.5-1.5S8.17 7 9 7zm7.04 6.81c1.16.84 1.96 1.96 1.96 3.44V19h4v-1.75c0-2.02-3.5-3.17-5.96-3.44zM15 12c1.93 0 3.5-1.57 3.5-3.5S16.93 5 15 5c-.54 0-1.04.13-1.5.35.63.89 1 1.98 1 3.15s-.37 2.26-1 3.15c.46.22.96.35 1.5.35z\"/>";
    private const string WorkIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 6h-4V4c0-1.11-.89-2-2-2h-4c-1.11 0-2 .89-2 2v2H4c-1.11 0-1.99.89-1.99 2L2 19c0 1.11.89 2 2 2h16c1.11 0 2-.89 2-2V8c0-1.11-.89-2-2-2zm-6 0h-4V4h4v2z\"/>";
    private const string WorkEmptyIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 6h-4V4c0-1.11-.89-2-2-2h-4c-1.11 0-2 .89-2 2v2H4c-1.11 0-1.99.89-1.99 2L2 19c0 1.11.89 2 2 2h16c1.11 0 2-.89 2-2V8c0-1.11-.89-2-2-2zm-6 0h-4V4h4v2z\"/>";
    private const string BadgeIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M20,7h-5V4c0-1.1-0.9-2-2-2h-2C9.9,2,9,2.9,9,4v3H4C2.9,7,2,7.9,2,9v11c0,1.1,0.9,2,2,2h16c1.1,0,2-0.9,2-2V9 C22,7.9,21.1,7,20,7z M9,12c0.83,0,1.5,0.67,1.5,1.5S9.83,15,9,15s-1.5-0.67-1.5-1.5S8.17,12,9,12z M12,18H6v-0.75c0-1,2-1.5,3-1.5 s3,0.5,3,1.5V18z M13,9h-2V4h2V9z M18,16.5h-4V15h4V16.5z M18,13.5h-4V12h4V13.5z\"/></g>";
    private const string PersonAddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm-9-2V7H4v3H1v2h3v3h2v-3h3v-2H6zm9 4c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";

    /// <summary>Active tab (0 = Employees, 1 = Jobs, 2 = Roles, 3 = Invitations).</summary>
    int _activeTab;

    /// <summary>
    /// Starts true so every table renders its loading state until the first LoadData finishes.
    /// LoadData and the search handler both set it back to false in their finally blocks, whether
    /// the call succeeded, failed or threw.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// Kept on the page so DataTable gets the current term back through its SearchTerm parameter on
    /// every render, and so SearchEmployees can rerun the same search.
    /// </summary>
    private string _searchTerm = string.Empty;
    /// <summary>
    /// Full list from the last load or search. The employee table never shows it directly; it
    /// always goes through the branch filter in VisibleEmployees first.
    /// </summary>
    private List<EmployeeDto> _employees = new();

    // Everything shown is scoped to the branch picked in the sidebar.
    [Inject] private IServiceProvider Services { get; set; } = null!;
    /// <summary>
    /// Localizer for all visible text. The string casts take the localized value, and the
    /// two-argument form, such as L["FailedToLoadData", ex.Message], fills a formatted message with
    /// the exception text.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    /// <summary>
    /// Supplies the signed-in user, whose Id becomes ActorUserId and whose role list decides
    /// _isAdministrator on every load.
    /// </summary>
    [Inject] private AppSessionState Session { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private IAuthService AuthService { get; set; } = null!;
    [Inject] private IEmployeeService EmployeeService { get; set; } = null!;

    /// <summary>
    /// Falls back to Guid.Empty when the session has no current user. The value is passed as the
    /// acting user to every AuthService call on this page.
    /// </summary>
    private Guid ActorUserId => Session.CurrentUser?.Id ?? Guid.Empty;

    /// <summary>
    /// Resolved through GetService on each access, so the page still renders when no
    /// BranchSelection is registered. In that case this is null, ShowBranches is false, and every
    /// branch column and field stays hidden.
    /// </summary>
    private BranchSelection? Branch => Services.GetService<BranchSelection>();
    private bool ShowBranches => Branch?.HasBranches ?? false;

    private bool _isAdministrator;

    /// <summary>
    /// Re-evaluated on each render, so a branch change reported by BranchScope re-filters the table
    /// without a reload. A null SelectedBranchId is passed through to EmployeeBranches.WorksAt
    /// unchanged.
    /// </summary>
    private IEnumerable<EmployeeDto> VisibleEmployees =>
        _employees.Where(e => EmployeeBranches.WorksAt(e.BranchIds, Branch?.SelectedBranchId));

    /// <summary>
    /// Returns an empty string for an id that is not in the branch list, or when there is no branch
    /// selection at all. BranchNames relies on that empty string to drop unknown ids.
    /// </summary>
    private string BranchName(Guid id) =>
        Branch?.Branches.FirstOrDefault(b => b.Id == id)?.Name ?? string.Empty;

    /// <summary>
    /// An empty id list yields the localized AllBranches label; otherwise the known names are
    /// joined with commas. For example, ids {A, B} where only A is a known branch named North give
    /// "North". If neither id is known, the result is an empty string, not the AllBranches label.
    /// </summary>
    private string BranchNames(IReadOnlyCollection<Guid> ids) =>
        ids.Count == 0
            ? L["AllBranches"]
            : string.Join(", ", ids.Select(BranchName).Where(n => n.Length > 0));

    /// <summary>
    /// Job positions from the last load. They fill both the job table and the position choices in
    /// the employee form's select.
    /// </summary>
    private List<JobDto> _jobs = new();

    // The app account linked to an employee, if any.
    private UserDto? AccountOf(EmployeeDto employee)
    {
        // An employee with no UserId has no account. Otherwise the account is looked up in
        // _accounts, which only administrator loads fill, so for other users this returns null
        // even when UserId is set.
        if (employee.UserId is not { } userId)
        {
            return null;
        }

        return _accounts.FirstOrDefault(a => a.Id == userId);
    }

    /// <summary>
    /// All app accounts known to AuthService. Only LoadData on an administrator session and
    /// LoadRoles fill this list; otherwise it keeps whatever it held before.
    /// </summary>
    private List<UserDto> _accounts = new();

    /// <summary>Accounts with no employee record yet.</summary>
    private IEnumerable<UserDto> UnlinkedAccounts =>
        _accounts.Where(a => a.EmployeeId is null);

    /// <summary>
    /// Roles from AuthService, handed to RolesPanel, ClinicInvitationsPanel, every AccountMenu and
    /// UserAccountDialog. Only administrator loads and LoadRoles fill it.
    /// </summary>
    private List<RoleDto> _roles = new();

    /// <summary>
    /// True while the form holds an existing employee. It decides between UpdateEmployeeAsync and
    /// CreateEmployeeAsync, the card title, the save button text, and whether the header close
    /// button appears.
    /// </summary>
    private bool _isEditing;
    /// <summary>
    /// Render key of the form's MudCardContent. ClearForm and EditEmployee both increment it, which
    /// includes every path that opens or resets the form.
    /// </summary>
    private int _formVersion;
    /// <summary>
    /// Incremented only when the form is opened, for a new or an existing employee, and passed to
    /// RevealOnChange as its Key. A plain ClearForm after save or cancel leaves it unchanged.
    /// </summary>
    private int _formOpenCount;
    /// <summary>
    /// IsActive starts true, so a new employee is active unless the switch is turned off. ClearForm
    /// recreates the DTO with the same default.
    /// </summary>
    private EmployeeCreateUpdateDto _employeeForm = new() { IsActive = true };
    /// <summary>
    /// Bound to the date picker in place of the DTO's HireDate. SaveEmployee copies it into the DTO
    /// just before sending, so until then the DTO's own HireDate is not what the user sees.
    /// </summary>
    private DateTime? _hireDate;
    /// <summary>
    /// State of the new-position form. Jobs can only be created and deleted on this page, so this
    /// DTO never holds an existing job.
    /// </summary>
    private JobCreateUpdateDto _jobForm = new();

    // Delete Confirmation
    private bool _showDeleteDialog;
    /// <summary>
    /// At most one of _employeeToDelete and _jobToDelete is set at a time. Each Confirm method sets
    /// its own target and clears the other, and ConfirmDelete checks the employee first.
    /// </summary>
    private EmployeeDto? _employeeToDelete;
    private JobDto? _jobToDelete;

    /// <summary>
    /// Query value such as ?tab=jobs chooses the starting tab in OnInitializedAsync. Matching
    /// ignores case, and a missing or unknown value opens the employees tab.
    /// </summary>
    [SupplyParameterFromQuery(Name = "tab")]
    public string? Tab { get; set; }

    /// <summary>
    /// Query value ?edit={id} opens that employee in the edit form after loading, but only if the
    /// id is in the loaded list.
    /// </summary>
    [SupplyParameterFromQuery(Name = "edit")]
    public Guid? EditId { get; set; }

    /// <summary>
    /// Lays out the page header, the branch scope, the tabs and the delete dialog. Panels are added
    /// in the order Employees, Jobs, Roles, Invitations, which is the order the _activeTab indexes
    /// follow, so the two must change together.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The header texts are all localized and read again on each render.
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["Staff"]);
        builder.AddComponentParameter(2, "Subtitle", (string)L["ManageClinicStaff"]);
        builder.AddComponentParameter(3, "Eyebrow", (string)L["InsightsAndSystem"]);
        builder.CloseComponent();

        builder.OpenComponent<BranchScope>(5);
        // A branch change only needs a re-render, because VisibleEmployees, ShowBranches and
        // BranchNames all read the selection live.
        builder.AddComponentParameter(6, "OnChanged", EventCallback.Factory.Create(this, StateHasChanged));
        builder.CloseComponent();

        builder.OpenComponent<MudTabs>(8);
        builder.AddComponentParameter(9, "Elevation", 0);
        builder.AddComponentParameter(10, "Rounded", true);
        builder.AddComponentParameter(11, "ApplyEffectsToContainer", true);
        builder.AddComponentParameter(12, "TabPanelsClass", "reports-tab-panel");
        // Two-way tab binding. The changed index is written back to _activeTab, so the selected
        // tab survives later re-renders.
        builder.AddComponentParameter(13, "ActivePanelIndex", _activeTab);
        builder.AddComponentParameter(14, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, value => _activeTab = value));
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(tabs =>
        {
            RenderEmployeesPanel(tabs);
            RenderJobsPanel(tabs);

            // The administration panels exist only for administrators, so indexes 2 and 3 are only
            // valid then. OnInitializedAsync guards the roles and invitations query values with
            // the same flag.
            if (_isAdministrator)
            {
                RenderAdministrationPanels(tabs);
            }
        }));
        builder.CloseComponent();

        // The dialog is always part of the tree; its Visible parameter alone decides whether it
        // shows.
        RenderDeleteDialog(builder);
    }

    /// <summary>
    /// Employee tab with an 8/12 table column and a 4/12 form column from the md breakpoint up,
    /// each full width below it. For administrators, the unlinked-account table follows underneath.
    /// </summary>
    private void RenderEmployeesPanel(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTabPanel>(16);
        builder.AddComponentParameter(17, "Text", (string)L["Employees"]);
        builder.AddComponentParameter(18, "Icon", PeopleIcon);
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<MudGrid>(20);
            panel.AddAttribute(21, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(22);
                grid.AddComponentParameter(23, "xs", 12);
                grid.AddComponentParameter(24, "md", 8);
                grid.AddAttribute(25, "ChildContent", (RenderFragment)RenderEmployeeTable);
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(186);
                grid.AddComponentParameter(187, "xs", 12);
                grid.AddComponentParameter(188, "md", 4);
                grid.AddAttribute(189, "ChildContent", (RenderFragment)RenderEmployeeForm);
                grid.CloseComponent();
            }));
            panel.CloseComponent();

            // Only shown when the user is an administrator and at least one account has no
            // EmployeeId.
            if (_isAdministrator && UnlinkedAccounts.Any())
            {
                // A spacer that separates the grid from the unlinked-account section.
                panel.AddMarkupContent(326, "<div class=\"mt-6\"></div>");
                RenderUnlinkedAccounts(panel);
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Feeds the branch-filtered list to the shared DataTable. Search text comes back through
    /// SearchTermChanged to OnEmployeeSearchChanged, which queries the service instead of filtering
    /// locally.
    /// </summary>
    private void RenderEmployeeTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<EmployeeDto>>(26);
        builder.AddComponentParameter(27, "Items", VisibleEmployees);
        builder.AddComponentParameter(28, "Loading", _isLoading);
        builder.AddComponentParameter(29, "SearchTerm", _searchTerm);
        builder.AddComponentParameter(30, "SearchTermChanged", EventCallback.Factory.Create<string>(this, OnEmployeeSearchChanged));
        builder.AddComponentParameter(31, "SearchPlaceholder", (string)L["SearchEmployees"]);
        builder.AddComponentParameter(32, "CountLabel", (string)L["Employees"]);
        builder.AddComponentParameter(33, "EmptyTitle", (string)L["NoEmployeesFound"]);
        builder.AddComponentParameter(34, "EmptyIcon", BadgeOutlinedIcon);
        // The add button appears both in the toolbar and as the empty-state action. Each instance
        // uses its base sequence through base + 6, so the two call sites need separate bases, here
        // 36 and 178.
        builder.AddAttribute(35, "ToolbarActions", (RenderFragment)(toolbar => RenderAddEmployeeButton(toolbar, 36)));
        builder.AddAttribute(43, "HeaderContent", (RenderFragment)(header =>
        {
            AddHeaderCell(header, 44, L["Code"]);
            AddHeaderCell(header, 48, L["Name"]);
            AddHeaderCell(header, 52, L["Position"]);
            AddHeaderCell(header, 56, L["Contact"]);

            // These header conditions must match the ones in RenderEmployeeRow, or the header and
            // data columns fall out of line.
            if (ShowBranches)
            {
                AddHeaderCell(header, 59, L["Branches"]);
            }

            if (_isAdministrator)
            {
                AddHeaderCell(header, 62, L["AppAccess"]);
            }

            AddHeaderCell(header, 65, L["Status"]);
            AddHeaderCell(header, 69, L["Actions"]);
        }));
        // Each row is a fragment built for one EmployeeDto. The closures inside capture that
        // employee, so the edit and delete buttons act on their own row.
        builder.AddAttribute(72, "RowTemplate", (RenderFragment<EmployeeDto>)(employee => row => RenderEmployeeRow(row, employee)));
        builder.AddAttribute(177, "EmptyAction", (RenderFragment)(empty => RenderAddEmployeeButton(empty, 178)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Filled primary button that opens a blank employee form through ShowNewEmployeeForm. It
    /// occupies sequence through sequence + 6.
    /// </summary>
    private void RenderAddEmployeeButton(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenComponent<MudButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "Variant", Variant.Filled);
        builder.AddComponentParameter(sequence + 2, "Color", Color.Primary);
        builder.AddComponentParameter(sequence + 3, "StartIcon", AddIcon);
        builder.AddComponentParameter(sequence + 4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowNewEmployeeForm));
        builder.AddAttribute(sequence + 5, "ChildContent", (RenderFragment)(content => content.AddContent(sequence + 6, (string)L["AddEmployee"])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits the cells in the same order as the header. Each cell carries a DataLabel, so the label
    /// stays attached to its value when MudBlazor stacks the table on small screens.
    /// </summary>
    private void RenderEmployeeRow(RenderTreeBuilder builder, EmployeeDto employee)
    {
        AddCell(builder, 73, L["Code"], cell =>
        {
            cell.OpenElement(76, "span");
            cell.AddAttribute(77, "class", "ds-mono");
            cell.AddContent(78, employee.Code);
            cell.CloseElement();
        });

        AddCell(builder, 80, L["Name"], cell =>
        {
            cell.OpenComponent<MudLink>(83);
            // Relative link to the employee's own page under employees/{id}.
            cell.AddComponentParameter(84, "Href", $"employees/{employee.Id}");
            cell.AddAttribute(85, "ChildContent", (RenderFragment)(link => link.AddContent(86, employee.Name)));
            cell.CloseComponent();

            // The clinician icon's tooltip uses the same SeesPatients text as the form switch that
            // sets IsClinician.
            if (employee.IsClinician)
            {
                cell.OpenComponent<MudIcon>(87);
                cell.AddComponentParameter(88, "Icon", MedicalIcon);
                cell.AddComponentParameter(89, "Size", Size.Small);
                cell.AddComponentParameter(90, "Color", Color.Primary);
                cell.AddComponentParameter(91, "Class", "ms-1");
                cell.AddComponentParameter(92, "Title", (string)L["SeesPatients"]);
                cell.CloseComponent();
            }

            // The key icon is only for non-administrators. Administrators see the full App access
            // column, which already shows this.
            if (!_isAdministrator && employee.UserId.HasValue)
            {
                cell.OpenComponent<MudIcon>(93);
                cell.AddComponentParameter(94, "Icon", KeyIcon);
                cell.AddComponentParameter(95, "Size", Size.Small);
                cell.AddComponentParameter(96, "Color", Color.Default);
                cell.AddComponentParameter(97, "Class", "ms-1");
                cell.AddComponentParameter(98, "Title", (string)L["HasAppAccess"]);
                cell.CloseComponent();
            }
        });

        // A null job name shows as a dash, and a null phone in the contact cell below does the
        // same.
        AddCell(builder, 100, L["Position"], cell => cell.AddContent(103, employee.JobName ?? "-"));

        AddCell(builder, 105, L["Contact"], cell =>
        {
            cell.OpenElement(108, "div");
            cell.AddContent(109, employee.Phone ?? "-");
            cell.CloseElement();

            // The email line is skipped for null, empty or whitespace-only addresses.
            if (!string.IsNullOrWhiteSpace(employee.Email))
            {
                cell.OpenComponent<MudText>(110);
                cell.AddComponentParameter(111, "Typo", Typo.caption);
                cell.AddAttribute(112, "ChildContent", (RenderFragment)(text => text.AddContent(113, employee.Email)));
                cell.CloseComponent();
            }
        });

        // A branch cell only when branches exist, matching the header condition.
        if (ShowBranches)
        {
            AddCell(builder, 114, L["Branches"], cell => cell.AddContent(117, BranchNames(employee.BranchIds)));
        }

        if (_isAdministrator)
        {
            AddCell(builder, 118, L["AppAccess"], cell => RenderAppAccess(cell, employee));
        }

        // Status uses the shared pill: a success tone for active employees and a muted tone for
        // inactive ones.
        AddCell(builder, 150, L["Status"], cell =>
        {
            if (employee.IsActive)
            {
                AddStatusPill(cell, 153, StatusTone.Success, L["Active"]);
            }
            else
            {
                AddStatusPill(cell, 156, StatusTone.Muted, L["Inactive"]);
            }
        });

        // Edit loads the row into the side form. Delete only opens the confirmation dialog;
        // nothing is removed until ConfirmDelete runs.
        AddCell(builder, 160, L["Actions"], cell =>
        {
            AddIconButton(cell, 163, L["Edit"], EditIcon, null,
                EventCallback.Factory.Create<MouseEventArgs>(this, () => EditEmployee(employee)));
            AddIconButton(cell, 170, L["Delete"], DeleteIcon, Color.Error,
                EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmDeleteEmployee(employee)));
        });
    }

    /// <summary>
    /// A linked account shows an inactive pill when disabled, one chip per role, the account menu
    /// and the last login. With no account found in _accounts, a Give access button appears
    /// instead, even when UserId is set but that account was not loaded.
    /// </summary>
    private void RenderAppAccess(RenderTreeBuilder builder, EmployeeDto employee)
    {
        var account = AccountOf(employee);
        if (account is not null)
        {
            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "d-flex align-center flex-wrap gap-1");

            if (!account.IsActive)
            {
                AddStatusPill(builder, 123, StatusTone.Muted, L["Inactive"]);
            }

            // Every chip in the loop reuses the same sequence values. Blazor accepts this for
            // repeated regions and diffs them in order.
            foreach (var role in account.Roles)
            {
                AddRoleChip(builder, 126, role);
            }

            AddAccountMenu(builder, 131, account);
            builder.CloseElement();

            // Last-login caption below the chips, shown as "label: value" with the value from
            // FormatLastLogin.
            builder.OpenComponent<MudText>(136);
            builder.AddComponentParameter(137, "Typo", Typo.caption);
            builder.AddAttribute(138, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(139, (string)L["LastLogin"]);
                text.AddContent(140, ": ");
                text.AddContent(141, FormatLastLogin(account.LastLoginAt));
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudButton>(142);
        builder.AddComponentParameter(143, "Variant", Variant.Text);
        builder.AddComponentParameter(144, "Color", Color.Primary);
        builder.AddComponentParameter(145, "Size", Size.Small);
        builder.AddComponentParameter(146, "StartIcon", KeyIcon);
        // Wrapping the lambda as Func<Task> picks the asynchronous factory overload, so the
        // callback awaits GiveAccess and re-renders when it completes.
        builder.AddComponentParameter(147, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => GiveAccess(employee))));
        builder.AddAttribute(148, "ChildContent", (RenderFragment)(content => content.AddContent(149, (string)L["GiveAccess"])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Converts to local time and formats with the current culture's short general "g" pattern.
    /// ToLocalTime treats a value of kind Unspecified as UTC, and a null value shows the localized
    /// Never text.
    /// </summary>
    private string FormatLastLogin(DateTime? lastLoginAt) =>
        lastLoginAt?.ToLocalTime().ToString("g") ?? L["Never"];

    /// <summary>
    /// Side card for creating or editing one employee. Save is disabled while the name is blank,
    /// and both Cancel and the header close button call ClearForm.
    /// </summary>
    private void RenderEmployeeForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RevealOnChange>(190);
        // The key is boxed as object and changes only when the form is opened, not when it is
        // cleared.
        builder.AddComponentParameter(191, "Key", (object)_formOpenCount);
        builder.CloseComponent();

        builder.OpenComponent<UnsavedChangesGuard>(193);
        builder.AddComponentParameter(194, "Model", _employeeForm);
        // The guard gets the DTO plus a function that reads _hireDate, since the hire date is not
        // in the DTO until save.
        builder.AddComponentParameter(195, "Watch", new Func<object?>(() => _hireDate));
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(197);
        builder.AddAttribute(198, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardHeader>(199);
            card.AddAttribute(200, "CardHeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudText>(201);
                header.AddComponentParameter(202, "Typo", Typo.h6);
                header.AddAttribute(203, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(204, _isEditing ? (string)L["EditEmployee"] : (string)L["NewEmployee"])));
                header.CloseComponent();
            }));
            card.AddAttribute(205, "CardHeaderActions", (RenderFragment)(actions =>
            {
                if (_isEditing)
                {
                    AddIconButton(actions, 206, L["Close"], CloseIcon, null,
                        EventCallback.Factory.Create<MouseEventArgs>(this, ClearForm));
                }
            }));
            card.CloseComponent();

            card.OpenComponent<MudCardContent>(212);
            card.AddAttribute(213, "ChildContent", (RenderFragment)RenderEmployeeFields);
            // Keyed by _formVersion, so each change makes Blazor discard and rebuild the input
            // components. This resets their internal text and validation state when another
            // employee is loaded or the form is cleared.
            card.SetKey(_formVersion);
            card.CloseComponent();

            card.OpenComponent<MudCardActions>(310);
            card.AddAttribute(311, "ChildContent", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(312);
                actions.AddComponentParameter(313, "Variant", Variant.Text);
                actions.AddComponentParameter(314, "Color", Color.Default);
                actions.AddComponentParameter(315, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearForm));
                actions.AddAttribute(316, "ChildContent", (RenderFragment)(content => content.AddContent(317, (string)L["Cancel"])));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(319);
                actions.AddComponentParameter(320, "Variant", Variant.Filled);
                actions.AddComponentParameter(321, "Color", Color.Primary);
                actions.AddComponentParameter(322, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEmployee));
                // Evaluated at render time. Because the name field is Immediate, every keystroke
                // re-renders, and this flips as soon as the name becomes non-blank.
                actions.AddComponentParameter(323, "Disabled", string.IsNullOrWhiteSpace(_employeeForm.Name));
                actions.AddAttribute(324, "ChildContent", (RenderFragment)(content =>
                    content.AddContent(325, _isEditing ? (string)L["Update"] : (string)L["Create"])));
                actions.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each input writes straight into _employeeForm through ValueChanged, except the date picker,
    /// which writes _hireDate.
    /// </summary>
    private void RenderEmployeeFields(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(214);
        builder.AddComponentParameter(215, "Label", (string)L["EmployeeCode"]);
        builder.AddComponentParameter(216, "Variant", Variant.Outlined);
        builder.AddComponentParameter(217, "Class", "mb-3");
        builder.AddComponentParameter(218, "Value", _employeeForm.Code);
        builder.AddComponentParameter(219, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _employeeForm.Code = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(221);
        builder.AddComponentParameter(222, "Required", true);
        builder.AddComponentParameter(223, "Label", (string)L["FullName"]);
        // Immediate pushes the value on every keystroke instead of on blur, which keeps the Save
        // button's disabled state current.
        builder.AddComponentParameter(224, "Immediate", true);
        builder.AddComponentParameter(225, "RequiredError", (string)L["Required"]);
        builder.AddComponentParameter(226, "Variant", Variant.Outlined);
        builder.AddComponentParameter(227, "Class", "mb-3");
        builder.AddComponentParameter(228, "Value", _employeeForm.Name);
        builder.AddComponentParameter(229, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _employeeForm.Name = value));
        builder.CloseComponent();

        // The null item at the top lets the position be cleared, because JobId is a nullable Guid.
        builder.OpenComponent<MudSelect<Guid?>>(231);
        builder.AddComponentParameter(232, "Label", (string)L["Position"]);
        builder.AddComponentParameter(233, "Variant", Variant.Outlined);
        builder.AddComponentParameter(234, "Class", "mb-3");
        builder.AddComponentParameter(235, "Value", _employeeForm.JobId);
        builder.AddComponentParameter(236, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _employeeForm.JobId = value));
        builder.AddAttribute(237, "ChildContent", (RenderFragment)(items =>
        {
            items.OpenComponent<MudSelectItem<Guid?>>(238);
            items.AddComponentParameter(239, "Value", (Guid?)null);
            items.AddAttribute(240, "ChildContent", (RenderFragment)(content => content.AddContent(241, (string)L["SelectPosition"])));
            items.CloseComponent();

            foreach (var job in _jobs)
            {
                items.OpenComponent<MudSelectItem<Guid?>>(242);
                items.AddComponentParameter(243, "Value", (Guid?)job.Id);
                items.AddAttribute(244, "ChildContent", (RenderFragment)(content => content.AddContent(245, job.Name)));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(247);
        builder.AddComponentParameter(248, "InputType", InputType.Telephone);
        builder.AddComponentParameter(249, "Label", (string)L["Phone"]);
        builder.AddComponentParameter(250, "Variant", Variant.Outlined);
        builder.AddComponentParameter(251, "Class", "mb-3");
        builder.AddComponentParameter(252, "Value", _employeeForm.Phone);
        builder.AddComponentParameter(253, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _employeeForm.Phone = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(255);
        builder.AddComponentParameter(256, "Label", (string)L["Email"]);
        builder.AddComponentParameter(257, "InputType", InputType.Email);
        builder.AddComponentParameter(258, "Variant", Variant.Outlined);
        builder.AddComponentParameter(259, "Class", "mb-3");
        builder.AddComponentParameter(260, "Value", _employeeForm.Email);
        builder.AddComponentParameter(261, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _employeeForm.Email = value));
        builder.CloseComponent();

        builder.OpenComponent<MudDatePicker>(263);
        builder.AddComponentParameter(264, "Label", (string)L["HireDate"]);
        builder.AddComponentParameter(265, "Variant", Variant.Outlined);
        // A fixed day/month/year display that does not follow the culture.
        builder.AddComponentParameter(266, "DateFormat", "dd/MM/yyyy");
        builder.AddComponentParameter(267, "Class", "mb-3");
        builder.AddComponentParameter(268, "Date", _hireDate);
        builder.AddComponentParameter(269, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _hireDate = value));
        builder.CloseComponent();

        builder.OpenComponent<MudSwitch<bool>>(271);
        builder.AddComponentParameter(272, "Label", (string)L["Active"]);
        builder.AddComponentParameter(273, "Color", Color.Primary);
        builder.AddComponentParameter(274, "Value", _employeeForm.IsActive);
        builder.AddComponentParameter(275, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _employeeForm.IsActive = value));
        builder.CloseComponent();

        builder.OpenComponent<MudSwitch<bool>>(277);
        builder.AddComponentParameter(278, "Label", (string)L["SeesPatients"]);
        builder.AddComponentParameter(279, "Color", Color.Primary);
        builder.AddComponentParameter(280, "Value", _employeeForm.IsClinician);
        builder.AddComponentParameter(281, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _employeeForm.IsClinician = value));
        builder.CloseComponent();

        // The commission field is only shown for clinicians. Turning the switch off hides the
        // field but leaves CommissionPercent in the DTO as it was.
        if (_employeeForm.IsClinician)
        {
            builder.OpenComponent<MudNumericField<decimal?>>(282);
            builder.AddComponentParameter(283, "Label", (string)L["CommissionPercent"]);
            builder.AddComponentParameter(284, "HelperText", (string)L["CommissionPercentHint"]);
            // Min and Max limit entry to 0 through 100. They are boxed as decimal? to match the
            // field's value type.
            builder.AddComponentParameter(285, "Min", (decimal?)0m);
            builder.AddComponentParameter(286, "Max", (decimal?)100m);
            builder.AddComponentParameter(287, "HideSpinButtons", true);
            builder.AddComponentParameter(288, "Adornment", Adornment.End);
            builder.AddComponentParameter(289, "AdornmentText", "%");
            builder.AddComponentParameter(290, "Variant", Variant.Outlined);
            builder.AddComponentParameter(291, "Class", "mt-2");
            builder.AddComponentParameter(292, "Value", _employeeForm.CommissionPercent);
            builder.AddComponentParameter(293, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => _employeeForm.CommissionPercent = value));
            builder.CloseComponent();
        }

        // The multi-select branch picker appears only when branches exist, matching the table
        // column.
        if (ShowBranches)
        {
            builder.OpenComponent<MudSelect<Guid>>(294);
            builder.AddComponentParameter(295, "MultiSelection", true);
            builder.AddComponentParameter(296, "SelectedValues", (IReadOnlyCollection<Guid>)_employeeForm.BranchIds);
            // Each change stores a new List copy of the selection. An empty selection is shown in
            // the table as the AllBranches label by BranchNames.
            builder.AddComponentParameter(297, "SelectedValuesChanged", EventCallback.Factory.Create<IReadOnlyCollection<Guid>>(this, values => _employeeForm.BranchIds = values.ToList()));
            // ToStringFunc turns the selected ids into branch names in the closed select.
            builder.AddComponentParameter(298, "ToStringFunc", new Func<Guid, string>(BranchName));
            builder.AddComponentParameter(299, "Label", (string)L["Branches"]);
            builder.AddComponentParameter(300, "HelperText", (string)L["EmployeeBranchesHint"]);
            builder.AddComponentParameter(301, "Clearable", true);
            builder.AddComponentParameter(302, "Variant", Variant.Outlined);
            builder.AddComponentParameter(303, "Class", "mt-3");
            builder.AddAttribute(304, "ChildContent", (RenderFragment)(items =>
            {
                // The null-forgiving operator holds because this block only runs when ShowBranches
                // is true, and that requires Branch to be non-null.
                foreach (var branch in Branch!.Branches)
                {
                    items.OpenComponent<MudSelectItem<Guid>>(305);
                    items.AddComponentParameter(306, "Value", branch.Id);
                    items.AddAttribute(307, "ChildContent", (RenderFragment)(content => content.AddContent(308, branch.Name)));
                    items.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Table of accounts with no EmployeeId, without search. Its only actions go through
    /// AccountMenu, whose changes reload the whole page.
    /// </summary>
    private void RenderUnlinkedAccounts(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Section>(327);
        builder.AddComponentParameter(328, "Title", (string)L["AccountsWithoutStaffRecord"]);
        builder.AddComponentParameter(329, "Description", (string)L["AccountsWithoutStaffRecordHint"]);
        builder.AddAttribute(330, "ChildContent", (RenderFragment)(section =>
        {
            section.OpenComponent<DataTable<UserDto>>(331);
            section.AddComponentParameter(332, "Items", UnlinkedAccounts);
            section.AddComponentParameter(333, "Loading", _isLoading);
            section.AddComponentParameter(334, "ShowSearch", false);
            section.AddComponentParameter(335, "CountLabel", (string)L["Users"]);
            section.AddComponentParameter(336, "EmptyTitle", (string)L["NoUsersFound"]);
            section.AddComponentParameter(337, "EmptyIcon", PeopleOutlinedIcon);
            section.AddAttribute(338, "HeaderContent", (RenderFragment)(header =>
            {
                AddHeaderCell(header, 339, L["DisplayName"]);
                AddHeaderCell(header, 343, L["Email"]);
                AddHeaderCell(header, 347, L["Roles"]);
                AddHeaderCell(header, 351, L["Status"]);
                AddHeaderCell(header, 355, L["LastLogin"]);
                AddHeaderCell(header, 359, L["Actions"]);
            }));
            // Each account row has the same columns as the header, in the same order.
            section.AddAttribute(362, "RowTemplate", (RenderFragment<UserDto>)(account => row =>
            {
                AddCell(row, 363, L["DisplayName"], cell => cell.AddContent(366, account.DisplayName));
                AddCell(row, 368, L["Email"], cell => cell.AddContent(371, account.Email));
                AddCell(row, 373, L["Roles"], cell =>
                {
                    foreach (var role in account.Roles)
                    {
                        AddRoleChip(cell, 376, role);
                    }
                });
                AddCell(row, 382, L["Status"], cell =>
                    AddStatusPill(cell, 385,
                        account.IsActive ? StatusTone.Success : StatusTone.Muted,
                        account.IsActive ? L["Active"] : L["Inactive"]));
                AddCell(row, 389, L["LastLogin"], cell => cell.AddContent(392, FormatLastLogin(account.LastLoginAt)));
                AddCell(row, 394, L["Actions"], cell => AddAccountMenu(cell, 397, account));
            }));
            section.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Jobs tab, using the same responsive 8/4 split as the employee tab.
    /// </summary>
    private void RenderJobsPanel(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTabPanel>(402);
        builder.AddComponentParameter(403, "Text", (string)L["JobPositions"]);
        builder.AddComponentParameter(404, "Icon", WorkIcon);
        builder.AddAttribute(405, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<MudGrid>(406);
            panel.AddAttribute(407, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(408);
                grid.AddComponentParameter(409, "xs", 12);
                grid.AddComponentParameter(410, "md", 8);
                grid.AddAttribute(411, "ChildContent", (RenderFragment)RenderJobTable);
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(453);
                grid.AddComponentParameter(454, "xs", 12);
                grid.AddComponentParameter(455, "md", 4);
                grid.AddAttribute(456, "ChildContent", (RenderFragment)RenderJobForm);
                grid.CloseComponent();
            }));
            panel.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows every position, unfiltered and without search. Each row offers only delete, which goes
    /// through the shared confirmation dialog.
    /// </summary>
    private void RenderJobTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<JobDto>>(412);
        builder.AddComponentParameter(413, "Items", (IEnumerable<JobDto>)_jobs);
        builder.AddComponentParameter(414, "Loading", _isLoading);
        builder.AddComponentParameter(415, "ShowSearch", false);
        builder.AddComponentParameter(416, "CountLabel", (string)L["JobPositions"]);
        builder.AddComponentParameter(417, "EmptyTitle", (string)L["NoJobPositions"]);
        builder.AddComponentParameter(418, "EmptyIcon", WorkEmptyIcon);
        builder.AddAttribute(419, "HeaderContent", (RenderFragment)(header =>
        {
            AddHeaderCell(header, 420, L["PositionName"]);
            AddHeaderCell(header, 424, L["Description"]);
            AddHeaderCell(header, 428, L["Actions"]);
        }));
        builder.AddAttribute(431, "RowTemplate", (RenderFragment<JobDto>)(job => row =>
        {
            // The name cell's DataLabel uses the Name text, while its header says PositionName.
            AddCell(row, 432, L["Name"], cell => cell.AddContent(435, job.Name));
            AddCell(row, 437, L["Description"], cell => cell.AddContent(440, job.Description ?? "-"));
            AddCell(row, 442, L["Actions"], cell =>
                AddIconButton(cell, 445, L["Delete"], DeleteIcon, Color.Error,
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmDeleteJob(job))));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Create-only position form. Add is disabled while the name is blank, and Clear replaces the
    /// DTO.
    /// </summary>
    private void RenderJobForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCard>(457);
        builder.AddAttribute(458, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardHeader>(459);
            card.AddAttribute(460, "CardHeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudText>(461);
                header.AddComponentParameter(462, "Typo", Typo.h6);
                header.AddAttribute(463, "ChildContent", (RenderFragment)(text => text.AddContent(464, (string)L["NewPosition"])));
                header.CloseComponent();
            }));
            card.CloseComponent();

            card.OpenComponent<MudCardContent>(466);
            card.AddAttribute(467, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudTextField<string>>(468);
                content.AddComponentParameter(469, "Required", true);
                content.AddComponentParameter(470, "Label", (string)L["PositionName"]);
                content.AddComponentParameter(471, "Immediate", true);
                content.AddComponentParameter(472, "RequiredError", (string)L["Required"]);
                content.AddComponentParameter(473, "Variant", Variant.Outlined);
                content.AddComponentParameter(474, "Class", "mb-3");
                content.AddComponentParameter(475, "Value", _jobForm.Name);
                content.AddComponentParameter(476, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _jobForm.Name = value));
                content.CloseComponent();

                content.OpenComponent<MudTextField<string>>(478);
                content.AddComponentParameter(479, "Label", (string)L["Description"]);
                content.AddComponentParameter(480, "Variant", Variant.Outlined);
                content.AddComponentParameter(481, "Lines", 3);
                content.AddComponentParameter(482, "Value", _jobForm.Description);
                content.AddComponentParameter(483, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _jobForm.Description = value));
                content.CloseComponent();
            }));
            card.CloseComponent();

            card.OpenComponent<MudCardActions>(485);
            card.AddAttribute(486, "ChildContent", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(487);
                actions.AddComponentParameter(488, "Variant", Variant.Text);
                actions.AddComponentParameter(489, "Color", Color.Default);
                actions.AddComponentParameter(490, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearJobForm));
                actions.AddAttribute(491, "ChildContent", (RenderFragment)(text => text.AddContent(492, (string)L["ClearBtn"])));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(494);
                actions.AddComponentParameter(495, "Variant", Variant.Filled);
                actions.AddComponentParameter(496, "Color", Color.Primary);
                actions.AddComponentParameter(497, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateJob));
                actions.AddComponentParameter(498, "Disabled", string.IsNullOrWhiteSpace(_jobForm.Name));
                actions.AddAttribute(499, "ChildContent", (RenderFragment)(text => text.AddContent(500, (string)L["AddPosition"])));
                actions.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Roles and Invitations tabs. RolesPanel reports changes through LoadRoles, which refetches
    /// roles and accounts but not employees.
    /// </summary>
    private void RenderAdministrationPanels(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTabPanel>(501);
        builder.AddComponentParameter(502, "Text", (string)L["Roles"]);
        builder.AddComponentParameter(503, "Icon", BadgeIcon);
        builder.AddAttribute(504, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<RolesPanel>(505);
            panel.AddComponentParameter(506, "Roles", _roles);
            panel.AddComponentParameter(507, "Loading", _isLoading);
            panel.AddComponentParameter(508, "Changed", EventCallback.Factory.Create(this, LoadRoles));
            panel.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTabPanel>(510);
        builder.AddComponentParameter(511, "Text", (string)L["Invitations"]);
        builder.AddComponentParameter(512, "Icon", PersonAddIcon);
        builder.AddAttribute(513, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<ClinicInvitationsPanel>(514);
            // The invitations panel gets the same role list, cast to IReadOnlyList.
            panel.AddComponentParameter(515, "Roles", (IReadOnlyList<RoleDto>)_roles);
            panel.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// One dialog serves both delete kinds, and its message does not name the target. Closing it
    /// through VisibleChanged only hides it and leaves the targets set; the next Confirm call
    /// overwrites them.
    /// </summary>
    private void RenderDeleteDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(517);
        builder.AddComponentParameter(518, "Visible", _showDeleteDialog);
        builder.AddComponentParameter(519, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showDeleteDialog = value));
        builder.AddAttribute(520, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(521);
            content.AddAttribute(522, "ChildContent", (RenderFragment)(text => text.AddContent(523, (string)L["ConfirmDeleteMessage"])));
            content.CloseComponent();
        }));
        builder.AddAttribute(524, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(525);
            actions.AddComponentParameter(526, "Variant", Variant.Text);
            actions.AddComponentParameter(527, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDelete));
            actions.AddAttribute(528, "ChildContent", (RenderFragment)(text => text.AddContent(529, (string)L["Cancel"])));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(531);
            actions.AddComponentParameter(532, "Color", Color.Error);
            actions.AddComponentParameter(533, "Variant", Variant.Filled);
            actions.AddComponentParameter(534, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDelete));
            actions.AddAttribute(535, "ChildContent", (RenderFragment)(text => text.AddContent(536, (string)L["Delete"])));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence through sequence + 2, so consecutive header calls need bases at least three
    /// apart.
    /// </summary>
    private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(content => content.AddContent(sequence + 2, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence through sequence + 2. The caller supplies the cell body, and the label becomes
    /// the MudTd DataLabel.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, string label, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddComponentParameter(sequence + 1, "DataLabel", label);
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared pill for employee and account status. It uses sequence through sequence + 2.
    /// </summary>
    private static void AddStatusPill(RenderTreeBuilder builder, int sequence, StatusTone tone, string label)
    {
        builder.OpenComponent<StatusPill>(sequence);
        builder.AddComponentParameter(sequence + 1, "Tone", tone);
        builder.AddComponentParameter(sequence + 2, "Label", label);
        builder.CloseComponent();
    }

    /// <summary>
    /// Small primary chip showing one role name. Size and Color are passed as nullable values.
    /// </summary>
    private static void AddRoleChip(RenderTreeBuilder builder, int sequence, string role)
    {
        builder.OpenComponent<MudChip<string>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Size", (Size?)Size.Small);
        builder.AddComponentParameter(sequence + 2, "Color", (Color?)Color.Primary);
        builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(content => content.AddContent(sequence + 4, role)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Any change made in the menu reloads all page data through LoadData, not just roles and
    /// accounts.
    /// </summary>
    private void AddAccountMenu(RenderTreeBuilder builder, int sequence, UserDto account)
    {
        builder.OpenComponent<AccountMenu>(sequence);
        builder.AddComponentParameter(sequence + 1, "Account", account);
        builder.AddComponentParameter(sequence + 2, "Roles", _roles);
        builder.AddComponentParameter(sequence + 3, "Changed", EventCallback.Factory.Create(this, LoadData));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders an icon button that uses its label as both aria-label and title. Offsets are fixed
    /// per parameter, so skipping the optional Size or Color leaves a gap in the sequence instead
    /// of shifting later values.
    /// </summary>
    private static void AddIconButton(
        RenderTreeBuilder builder,
        int sequence,
        string label,
        string icon,
        Color? color,
        EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenComponent<MudIconButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "aria-label", label);
        builder.AddComponentParameter(sequence + 2, "title", label);
        builder.AddComponentParameter(sequence + 3, "Icon", icon);

        // Every button with a handler is small except the close icon. The string comparison is by
        // value, so the form's close button keeps the default size.
        if (onClick.HasDelegate && icon != CloseIcon)
        {
            builder.AddComponentParameter(sequence + 4, "Size", Size.Small);
        }

        if (color is { } buttonColor)
        {
            builder.AddComponentParameter(sequence + 5, "Color", buttonColor);
        }

        // The click handler is always passed, even when it has no delegate.
        builder.AddComponentParameter(sequence + 6, "OnClick", onClick);
        builder.CloseComponent();
    }

    /// <summary>
    /// Order matters here: LoadData sets _isAdministrator, which the tab switch reads, and fills
    /// _employees, which the edit lookup searches.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadData();

        // For example, ?tab=Roles lowercases to roles and maps to 2 for an administrator but to 0
        // for anyone else. A missing tab gives null, which falls through to 0.
        _activeTab = Tab?.ToLowerInvariant() switch
        {
            "jobs" => 1,
            "roles" when _isAdministrator => 2,
            "invitations" when _isAdministrator => 3,
            _ => 0
        };

        // A deep link may point at a record this session cannot see.
        if (EditId is { } editId)
        {
            // An id that is not in the loaded list is ignored, and the form stays in create mode.
            var employee = _employees.FirstOrDefault(e => e.Id == editId);
            if (employee is not null)
            {
                EditEmployee(employee);
            }
        }
    }

    /// <summary>
    /// Called by RolesPanel after a change. It refetches roles and then accounts, without touching
    /// _isLoading or the employee list.
    /// </summary>
    private async Task LoadRoles()
    {
        _roles = await AuthService.GetAllRolesAsync(ActorUserId);
        _accounts = await AuthService.GetAllUsersAsync(ActorUserId);
    }

    /// <summary>
    /// Reloads everything the page shows. Employees are replaced only when the result is Valid, so
    /// a failed fetch keeps the previous list, while jobs are always replaced. Any exception skips
    /// the remaining steps, shows one snackbar, and finally resets _isLoading.
    /// </summary>
    private async Task LoadData()
    {
        _isLoading = true;
        try
        {
            var employeesResult = await EmployeeService.GetAllEmployeesAsync();
            if (employeesResult.Valid)
            {
                _employees = employeesResult.Response?.ToList() ?? new List<EmployeeDto>();
            }

            var jobs = await EmployeeService.GetJobsAsync();
            _jobs = jobs.ToList();

            // Recomputed on every load by an exact match on "Administrator" in the session user's
            // roles. With no user, the flag is false.
            _isAdministrator = Session.CurrentUser?.Roles.Contains("Administrator") ?? false;

            // Accounts and roles are fetched only for administrators. For other users, both lists
            // keep their previous contents.
            if (_isAdministrator)
            {
                _accounts = await AuthService.GetAllUsersAsync(ActorUserId);
                _roles = await AuthService.GetAllRolesAsync(ActorUserId);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["FailedToLoadData", ex.Message], Severity.Error);
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// A null, empty or whitespace term reloads the full list; any other term goes to
    /// SearchEmployeesAsync unchanged. In both cases a null Response becomes an empty list, which
    /// replaces _employees before the branch filter applies.
    /// </summary>
    private async Task OnEmployeeSearchChanged(string term)
    {
        _searchTerm = term;
        _isLoading = true;
        try
        {
            if (string.IsNullOrWhiteSpace(_searchTerm))
            {
                var result = await EmployeeService.GetAllEmployeesAsync();
                _employees = result.Response?.ToList() ?? new List<EmployeeDto>();
            }
            else
            {
                var result = await EmployeeService.SearchEmployeesAsync(_searchTerm);
                _employees = result.Response?.ToList() ?? new List<EmployeeDto>();
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["SearchFailed", ex.Message], Severity.Error);
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Reruns the stored term through the same handler, including the reload-all case for a blank
    /// term.
    /// </summary>
    private Task SearchEmployees() => OnEmployeeSearchChanged(_searchTerm);

    /// <summary>
    /// ClearForm already increments _formVersion. The extra _formOpenCount increment is what tells
    /// opening a new form apart from a plain clear.
    /// </summary>
    private void ShowNewEmployeeForm()
    {
        ClearForm();
        _formOpenCount++;
    }

    /// <summary>
    /// Copies every editable field into a new DTO, so typing in the form does not change the table
    /// row until save and reload. BranchIds is copied with ToList for the same reason.
    /// </summary>
    private void EditEmployee(EmployeeDto employee)
    {
        _isEditing = true;
        _formVersion++;
        _formOpenCount++;
        _employeeForm = new EmployeeCreateUpdateDto
        {
            Id = employee.Id,
            Code = employee.Code,
            Name = employee.Name,
            JobId = employee.JobId,
            Phone = employee.Phone,
            Email = employee.Email,
            HireDate = employee.HireDate,
            IsActive = employee.IsActive,
            IsClinician = employee.IsClinician,
            CommissionPercent = employee.CommissionPercent,
            BranchIds = employee.BranchIds.ToList()
        };

        // The hire date goes to _hireDate, the value the date picker binds to, not only into the
        // DTO.
        _hireDate = employee.HireDate;
    }

    /// <summary>
    /// Returns to create mode with a fresh DTO and no hire date. Incrementing _formVersion rebuilds
    /// the inputs so no old text lingers.
    /// </summary>
    private void ClearForm()
    {
        _isEditing = false;
        _formVersion++;
        _employeeForm = new EmployeeCreateUpdateDto { IsActive = true };
        _hireDate = null;
    }

    /// <summary>
    /// Copies _hireDate into the DTO first, then creates or updates according to _isEditing. The
    /// success text is chosen before ClearForm resets _isEditing, so an update is reported as an
    /// update. On an invalid result the form keeps its values for correction.
    /// </summary>
    private async Task SaveEmployee()
    {
        try
        {
            _employeeForm.HireDate = _hireDate;

            OperationResult<EmployeeDto> result;
            if (_isEditing)
            {
                result = await EmployeeService.UpdateEmployeeAsync(_employeeForm);
            }
            else
            {
                result = await EmployeeService.CreateEmployeeAsync(_employeeForm);
            }

            if (result.Valid)
            {
                Snackbar.Add(_isEditing ? L["EmployeeUpdatedSuccessfully"] : L["EmployeeCreatedSuccessfully"], Severity.Success);
                ClearForm();
                await LoadData();
            }
            else
            {
                // The service's own error message is used when present; the localized fallback
                // only covers a null message.
                Snackbar.Add(result.GetErrorMessage() ?? L["OperationFailed"], Severity.Error);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["FailedToSaveEmployee", ex.Message], Severity.Error);
        }
    }

    /// <summary>
    /// Makes this employee the only delete target and opens the dialog.
    /// </summary>
    private void ConfirmDeleteEmployee(EmployeeDto employee)
    {
        _employeeToDelete = employee;
        _jobToDelete = null;
        _showDeleteDialog = true;
    }

    /// <summary>
    /// Makes this job the only delete target and opens the dialog.
    /// </summary>
    private void ConfirmDeleteJob(JobDto job)
    {
        _jobToDelete = job;
        _employeeToDelete = null;
        _showDeleteDialog = true;
    }

    private void CancelDelete()
    {
        _showDeleteDialog = false;
        _employeeToDelete = null;
        _jobToDelete = null;
    }

    /// <summary>
    /// Deletes whichever target is set, checking the employee first; with neither set, it only
    /// closes the dialog. Success reloads all data. The finally block closes the dialog and clears
    /// both targets whether the call succeeded, failed or threw.
    /// </summary>
    private async Task ConfirmDelete()
    {
        try
        {
            if (_employeeToDelete != null)
            {
                var result = await EmployeeService.DeleteEmployeeAsync(_employeeToDelete.Id);
                if (result.Valid)
                {
                    Snackbar.Add(L["EmployeeDeletedSuccessfully"], Severity.Success);
                    await LoadData();
                }
                else
                {
                    Snackbar.Add(result.GetErrorMessage() ?? L["FailedToDeleteEmployee"], Severity.Error);
                }
            }
            else if (_jobToDelete != null)
            {
                var result = await EmployeeService.DeleteJobAsync(_jobToDelete.Id);
                if (result.Valid)
                {
                    Snackbar.Add(L["PositionDeletedSuccessfully"], Severity.Success);
                    await LoadData();
                }
                else
                {
                    Snackbar.Add(result.GetErrorMessage() ?? L["FailedToDeletePosition"], Severity.Error);
                }
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["DeleteFailed", ex.Message], Severity.Error);
        }
        finally
        {
            _showDeleteDialog = false;
            _employeeToDelete = null;
            _jobToDelete = null;
        }
    }

    private Task GiveAccess(EmployeeDto employee)
    {
        // The dialog receives the employee, the role list and the current account list.
        var parameters = new DialogParameters<UserAccountDialog>
        {
            { d => d.Employee, employee },
            { d => d.Roles, _roles },
            { d => d.Members, _accounts }
        };

        // The success text is formatted with the employee's name before the dialog opens.
        return ShowAccountDialog(parameters, L["AccessGranted", employee.Name]);
    }

    /// <summary>Shows the account dialog and refreshes the register on save.</summary>
    private async Task ShowAccountDialog(
        DialogParameters<UserAccountDialog> parameters,
        string savedMessage)
    {
        // No title is passed. The dialog is medium width and stretches to fill it.
        var dialog = await DialogService.ShowAsync<UserAccountDialog>(
            null,
            parameters,
            new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });

        // Only an existing result that is explicitly not canceled counts as saved. A null result
        // makes the expression null, which is not false, so nothing is shown or reloaded.
        if ((await dialog.Result)?.Canceled is false)
        {
            Snackbar.Add(savedMessage, Severity.Success);
            await LoadData();
        }
    }

    // Job methods

    private void ClearJobForm()
    {
        // A new DTO empties both job fields on the next render.
        _jobForm = new JobCreateUpdateDto();
    }

    /// <summary>
    /// Sends the job form as it stands. On success it clears the form and reloads, which also
    /// refreshes the position choices in the employee form; on an invalid result the entered values
    /// stay.
    /// </summary>
    private async Task CreateJob()
    {
        try
        {
            var result = await EmployeeService.CreateJobAsync(_jobForm);
            if (result.Valid)
            {
                Snackbar.Add(L["PositionCreatedSuccessfully"], Severity.Success);
                ClearJobForm();
                await LoadData();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage() ?? L["FailedToCreatePosition"], Severity.Error);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["FailedToCreatePositionDetails", ex.Message], Severity.Error);
        }
    }
}
