/*
 * Checks staff access rules against the running server, shift handover and schedule data, and
 * localized strings. Roles and users are created through the auth service, then each user is
 * turned into a claims principal built from the same claims the server signs in with, so page and
 * remote-group checks see what a signed-in user would. One test drives the staff schedules page in
 * bUnit to confirm that a save with no changes keeps stored values. The culture tests set the app
 * culture through CultureState and restore the thread and default cultures afterwards, so other
 * tests are not left in Arabic.
 */
using System.Globalization;
using System.Security.Claims;
using ValmeRex.Data.Models;
using ValmeRex.Server;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.Remoting;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Pages;
using ValmeRex.Shared.UI.Services;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Xunit;

namespace ValmeRex.Tests.Jobs;

[Collection(ServerCollection.Name)]
public sealed class J17_StaffTests(ServerFixture server)
{
    /// <summary>Routes of pages guarded by each grantable permission (local pages and remote groups).</summary>
    private static readonly (string Route, string Permission)[] GuardedPages =
    [
        ("patients", "patients.view"),
        ("bookings", "bookings.view"),
        ("examinations", "examinations.view"),
        ("reports", "reports.view"),
        ("revenue-analytics", "billing.view"),
        ("audit-trail", "administration.manage"),
    ];

    /// <summary>
    /// Gives a new user a custom role with only patients.view and bookings.view, then checks every
    /// guarded page and remote group against those two permissions.
    /// </summary>
    [Fact]
    public async Task A_user_given_a_role_gets_exactly_that_roles_pages()
    {
        var clinic = await server.CreateClinicAsync("J17 Staff");
        // The user is fetched for the tenant after creation so the roles and permissions it
        // carries match what sign-in would see.
        var user = await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var auth = sp.GetRequiredService<IAuthService>();
            var permissions = await auth.GetAllPermissionsAsync(clinic.UserId);
            // CreateRoleAsync returns null when it refuses, as the duplicate name check later
            // shows, hence the NotNull assertions.
            var frontDesk = await auth.CreateRoleAsync("Front desk", "Reception staff",
                permissions.Where(p => p.Code is "patients.view" or "bookings.view").Select(p => p.Id).ToList(), clinic.UserId);
            Assert.NotNull(frontDesk);
            var created = await auth.CreateUserAsync(NewUser("Mona Front", frontDesk!.Id), clinic.UserId);
            Assert.NotNull(created);
            Assert.Contains(created!.Id, (await auth.GetAllUsersAsync(clinic.UserId)).Select(u => u.Id));
            return await auth.GetUserForTenantAsync(created.Id, clinic.TenantId);
        });

        // The user has only the role assigned at creation and no default role.
        Assert.Equal(["Front desk"], user!.Roles);
        var principal = SignedIn(user);
        foreach (var (route, permission) in GuardedPages)
            Assert.True(PageAccess.CanOpen(route, principal) == permission is "patients.view" or "bookings.view", route);

        // Remote groups follow the same permissions: the patients and front desk groups are
        // granted, while clinical, billing and administration are not.
        Assert.True(RemoteAccessPolicies.IsGranted(RemoteAccess.Patients, principal));
        Assert.True(RemoteAccessPolicies.IsGranted(RemoteAccess.FrontDesk, principal));
        Assert.False(RemoteAccessPolicies.IsGranted(RemoteAccess.Clinical, principal));
        Assert.False(RemoteAccessPolicies.IsGranted(RemoteAccess.Billing, principal));
        Assert.False(RemoteAccessPolicies.IsGranted(RemoteAccess.Administration, principal));
    }

    [Fact]
    public async Task Role_changes_take_effect_and_only_an_administrator_manages_staff()
    {
        var clinic = await server.CreateClinicAsync("J17 Rules");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var auth = sp.GetRequiredService<IAuthService>();
            var roles = await auth.GetAllRolesAsync(clinic.UserId);
            // A new clinic already has the system roles Accountant and Administrator, found here
            // by name.
            var accountant = roles.Single(r => r.Name == "Accountant");
            var administrator = roles.Single(r => r.Name == "Administrator");
            var staff = await auth.CreateUserAsync(NewUser("Sami Books", accountant.Id), clinic.UserId);
            Assert.NotNull(staff);

            // The system Accountant role opens billing and reports, not clinical pages.
            var principal = SignedIn((await auth.GetUserForTenantAsync(staff!.Id, clinic.TenantId))!);
            Assert.True(PageAccess.CanOpen("revenue-analytics", principal));
            Assert.True(PageAccess.CanOpen("reports", principal));
            Assert.False(PageAccess.CanOpen("patients", principal));

            // Refusals: invalid input, a duplicate email, a non-administrator actor, the admin's own role.
            Assert.Null(await auth.CreateUserAsync(NewUser("Short", accountant.Id, password: "123"), clinic.UserId));
            // The clinic owner's email is already taken, so a second user with it is refused.
            Assert.Null(await auth.CreateUserAsync(NewUser("Dup", accountant.Id, email: clinic.Email), clinic.UserId));
            // The staff member is not an administrator, so creating a user in their name is
            // refused.
            Assert.Null(await auth.CreateUserAsync(NewUser("By staff", accountant.Id), staff.Id));
            // A non-administrator also gets an empty user list rather than an error.
            Assert.Empty(await auth.GetAllUsersAsync(staff.Id));
            // The Administrator role cannot be edited, even when its name is kept.
            Assert.False(await auth.UpdateRoleAsync(administrator.Id, "Administrator", "x", [], clinic.UserId));
            // The owner cannot delete their own account.
            Assert.False(await auth.DeleteUserAsync(clinic.UserId, clinic.UserId));
            var customRole = await auth.CreateRoleAsync("Temp", "", [], clinic.UserId);
            // A second role with the same name is refused with null.
            Assert.Null(await auth.CreateRoleAsync("Temp", "", [], clinic.UserId));

            // Moving the user to another role replaces their pages.
            var move = NewUser("Sami Books", customRole!.Id);
            // The email is kept and the password is left empty; the update still succeeds.
            move.Email = staff.Email;
            move.Password = string.Empty;
            Assert.True(await auth.UpdateUserAsync(staff.Id, move, clinic.UserId));
            // The custom role cannot be deleted while the staff member is assigned to it.
            Assert.False(await auth.DeleteRoleAsync(customRole.Id, clinic.UserId));
            var patientsView = (await auth.GetAllPermissionsAsync(clinic.UserId)).Single(p => p.Code == "patients.view");
            // Updating a role replaces its permission list, here with only patients.view.
            Assert.True(await auth.UpdateRoleAsync(customRole.Id, "Temp", "", [patientsView.Id], clinic.UserId));
            // A new principal is built because claims are taken from the user at sign-in time; the
            // earlier principal still holds the Accountant claims.
            principal = SignedIn((await auth.GetUserForTenantAsync(staff.Id, clinic.TenantId))!);
            Assert.True(PageAccess.CanOpen("patients", principal));
            Assert.False(PageAccess.CanOpen("revenue-analytics", principal));
            // HasPermissionAsync reads the stored role, so it agrees with the rebuilt principal.
            Assert.True(await auth.HasPermissionAsync(staff.Id, "patients.view"));
            Assert.False(await auth.HasPermissionAsync(staff.Id, "billing.view"));

            // A removed member has no access to the clinic any more.
            Assert.True(await auth.DeleteUserAsync(staff.Id, clinic.UserId));
            // After deletion the user cannot be loaded for the tenant at all.
            Assert.Null(await auth.GetUserForTenantAsync(staff.Id, clinic.TenantId));
        });
    }

    /// <summary>
    /// A fresh GUID in the email keeps users unique across tests on the shared server; the default
    /// password is one that validation accepts.
    /// </summary>
    private static UserCreateDto NewUser(string name, Guid roleId, string? email = null, string password = "Staff#123") => new()
    {
        DisplayName = name,
        Email = email ?? $"staff.{Guid.NewGuid():N}@clinic.test",
        Password = password,
        RoleIds = [roleId]
    };

    [Fact]
    public async Task A_shift_handover_between_two_employees_typed_by_name_saves_lists_them_and_is_submitted()
    {
        var clinic = await server.CreateClinicAsync("J17 Handover");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // Both employees exist before the handover, and the handover refers to them only by
            // the names typed.
            foreach (var name in new[] { "Mona Hassan", "Omar Fathy" })
                JobSteps.Ok(await sp.GetRequiredService<IEmployeeService>().CreateEmployeeAsync(new EmployeeCreateUpdateDto { Name = name, IsActive = true }));
            // The /shift-handover dialog sends the two staff names as typed.
            var handovers = sp.GetRequiredService<IShiftHandoverService>();
            var saved = JobSteps.Ok(await handovers.CreateOrUpdateHandoverAsync(new ShiftHandoverCreateUpdateDto
            {
                ShiftDate = DateOnly.FromDateTime(DateTime.Today), OutgoingStaffName = "Mona Hassan", IncomingStaffName = "Omar Fathy"
            }));
            // A new clinic has no earlier handovers, so the saved one is the only one listed.
            var listed = Assert.Single(JobSteps.Ok(await handovers.GetHandoversAsync()));
            Assert.Equal(("Mona Hassan", "Omar Fathy"), (listed.OutgoingStaffName, listed.IncomingStaffName));
            // Submitting the saved handover by id moves its status to Submitted.
            Assert.Equal(ShiftHandoverStatus.Submitted, JobSteps.Ok(await handovers.SubmitHandoverAsync(saved.Id)).Status);
        });
    }

    [Fact]
    public async Task A_shift_saved_again_from_the_staff_schedules_page_keeps_its_break_minutes()
    {
        var clinic = await server.CreateClinicAsync("J17 Schedules");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // Button labels are looked up through the localizer so the selectors match whatever
            // culture the test runs in.
            var l = sp.GetRequiredService<IStringLocalizer<AppStrings>>();
            var employee = JobSteps.Ok(await sp.GetRequiredService<IEmployeeService>().CreateEmployeeAsync(new EmployeeCreateUpdateDto { Name = "Nora Shift", IsActive = true }));
            var schedules = sp.GetRequiredService<IStaffScheduleService>();
            // The shift is stored with 30 break minutes, the value the page's unchanged save must
            // keep.
            var shift = JobSteps.Ok(await schedules.CreateOrUpdateAsync(new StaffScheduleCreateUpdateDto
            {
                EmployeeId = employee.Id, ShiftDate = DateTime.Today, StartTime = TimeSpan.FromHours(8), EndTime = TimeSpan.FromHours(16), BreakMinutes = 30
            }));
            await using var ui = JobSteps.Ui(sp);
            // The popover and dialog providers are rendered first, because MudBlazor dialogs
            // appear inside a dialog provider already in the render tree.
            ui.Render<MudPopoverProvider>();
            var dialogs = ui.Render<MudDialogProvider>();
            var page = ui.Render<StaffSchedules>();

            // Edit on the shift's row, then Save with nothing changed.
            page.WaitForAssertion(() => Assert.Contains("Nora Shift", page.Markup), TimeSpan.FromSeconds(15));
            await page.InvokeAsync(() => page.Find($"button[aria-label='{l["Edit"].Value}']").ClickAsync(new()));
            // The dialog renders asynchronously too; the test waits until its Save button exists
            // before clicking it.
            dialogs.WaitForAssertion(() => Assert.Contains(dialogs.FindAll("button"), b => b.TextContent.Trim() == l["Save"].Value), TimeSpan.FromSeconds(15));
            await dialogs.InvokeAsync(() => dialogs.FindAll("button").Single(b => b.TextContent.Trim() == l["Save"].Value).ClickAsync(new()));
            // The stored break minutes are still 30 after a save with no edits.
            Assert.Equal(30, JobSteps.Ok(await schedules.GetByIdAsync(shift.Id)).BreakMinutes);
        });
    }

    [Fact]
    public void Values_the_pages_name_by_code_have_words_in_both_languages()
    {
        // The role dialog (Permission.{code}), /subscription, /whatsapp and the booking form build
        // these keys from a code or an enum member.
        var keys = ClinicRoleDefaults.GrantablePermissions.SelectMany(code => new[] { "Permission." + code, "PermissionHint." + code })
            .Concat(Enum.GetNames<SubscriptionStatus>().Select(status => "SubscriptionStatus" + status))
            .Concat(Enum.GetNames<WhatsAppAccountStatus>().Select(status => "WhatsAppAccountStatus" + status))
            .Concat(Enum.GetNames<WhatsAppOnboardingMethod>().Select(method => "WhatsAppOnboarding" + method))
            .Concat(["Scheduled", "WalkIn", "Recurring", "FollowUp"]).ToList();
        // The current and default cultures are captured so the finally block can restore whatever
        // the culture setting changes.
        var (ui, format) = (CultureInfo.CurrentUICulture, CultureInfo.CurrentCulture);
        var (defaultUi, defaultFormat) = (CultureInfo.DefaultThreadCurrentUICulture, CultureInfo.DefaultThreadCurrentCulture);
        try
        {
            foreach (var culture in new[] { "en", "ar" })
            {
                // A fresh CultureState per language keeps the English pass from affecting the
                // Arabic one.
                var state = new CultureState();
                state.SetCulture(culture);
                // Parent cultures are included only for English, so for Arabic a key counts only
                // if Arabic resources define it, not if it falls back to English.
                var strings = new AppStringsLocalizer(state).GetAllStrings(includeParentCultures: culture == "en").Select(s => s.Name).ToHashSet();
                // Asserting on the missing keys, rather than on a Boolean, lists the absent names
                // in the failure message.
                Assert.Empty(keys.Where(key => !strings.Contains(key)));
            }
        }
        finally
        {
            (CultureInfo.CurrentUICulture, CultureInfo.CurrentCulture) = (ui, format);
            (CultureInfo.DefaultThreadCurrentUICulture, CultureInfo.DefaultThreadCurrentCulture) = (defaultUi, defaultFormat);
        }
    }

    [Fact]
    public void A_wrong_password_a_blocked_clinic_and_a_refused_save_answer_in_arabic()
    {
        var (ui, format) = (CultureInfo.CurrentUICulture, CultureInfo.CurrentCulture);
        var (defaultUi, defaultFormat) = (CultureInfo.DefaultThreadCurrentUICulture, CultureInfo.DefaultThreadCurrentCulture);
        try
        {
            var state = new CultureState();
            state.SetCulture("ar");
            var l = new AppStringsLocalizer(state);
            // As the login page, the clinic picker and the snackbar show what the services answer.
            Assert.Equal("البريد الإلكتروني أو كلمة المرور غير صحيحة", ServerMessages.Translate(l, "Invalid email or password"));
            Assert.Equal("انتهت الفترة التجريبية المجانية. اختر خطة للمتابعة.", ServerMessages.Translate(l, "The free trial has ended. Choose a plan to continue."));
            Assert.Equal("تعذّر حفظ التغييرات. يرجى المحاولة مرة أخرى.", ServerMessages.Translate(l, DatabaseErrorMessages.SaveFailed));
            Assert.Equal("حساب المريض غير موجود.", ServerMessages.Translate(l, "PatientAccount not found."));
        }
        finally
        {
            (CultureInfo.CurrentUICulture, CultureInfo.CurrentCulture) = (ui, format);
            (CultureInfo.DefaultThreadCurrentUICulture, CultureInfo.DefaultThreadCurrentCulture) = (defaultUi, defaultFormat);
        }
    }

    [Fact]
    public void A_regional_arabic_culture_answers_in_arabic()
    {
        var (ui, format) = (CultureInfo.CurrentUICulture, CultureInfo.CurrentCulture);
        var (defaultUi, defaultFormat) = (CultureInfo.DefaultThreadCurrentUICulture, CultureInfo.DefaultThreadCurrentCulture);
        try
        {
            // A Windows set to Arabic (Egypt) starts the app in "ar-EG", which has no language assembly of its own.
            var state = new CultureState();
            // The regional culture must still resolve to the Arabic strings when translating.
            state.SetCulture("ar-EG");
            Assert.Equal("البريد الإلكتروني أو كلمة المرور غير صحيحة", ServerMessages.Translate(new AppStringsLocalizer(state), "Invalid email or password"));
        }
        finally
        {
            (CultureInfo.CurrentUICulture, CultureInfo.CurrentCulture) = (ui, format);
            (CultureInfo.DefaultThreadCurrentUICulture, CultureInfo.DefaultThreadCurrentCulture) = (defaultUi, defaultFormat);
        }
    }

    /// <summary>The principal the server signs the user in with (cookie and bearer share these claims).</summary>
    private static ClaimsPrincipal SignedIn(UserDto user) =>
        new(new ClaimsIdentity(JwtClientAccessTokenIssuer.UserClaims(user), "Cookies"));
}
