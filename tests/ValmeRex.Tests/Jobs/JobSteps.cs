using Bunit;
using MudBlazor.Services;
using ValmeRex.Data.DbContext;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using Xunit;

namespace ValmeRex.Tests.Jobs;

/// <summary>Steps several job tests share, called as a page would from a clinic's scope.</summary>
internal static class JobSteps
{
    public static T Ok<T>(OperationResult<T> result)
    {
        Assert.True(result.Valid, result.GetErrorMessage());
        return result.Response!;
    }

    public static async Task<Guid> CreatePatientAsync(IServiceProvider sp, string name)
    {
        var patients = sp.GetRequiredService<IPatientService>();
        var created = await patients.CreatePatientAsync(new PatientCreateUpdateDto
        {
            Code = await patients.GetNextPatientCodeAsync(),
            Name = name,
            BirthDate = new DateTime(1980, 1, 1),
            Phone01 = "01000000000"
        });
        Assert.True(created.Valid, created.GetErrorMessage());
        return created.Response!.Id;
    }

    /// <summary>A staff record linked to the clinic's user, as /employees gives the account access.</summary>
    public static async Task<EmployeeDto> CreateStaffRecordAsync(IServiceProvider sp, ClinicSession clinic, string name)
    {
        var employee = Ok(await sp.GetRequiredService<IEmployeeService>().CreateEmployeeAsync(new EmployeeCreateUpdateDto { Name = name, IsActive = true }));
        var db = sp.GetRequiredService<ServerDbContext>();
        (await db.Employees.SingleAsync(e => e.Id == employee.Id)).UserId = clinic.UserId;
        await db.SaveChangesAsync();
        return employee;
    }

    /// <summary>A renderer for a page or component over the clinic's scope, as the web UI renders it.</summary>
    public static BunitContext Ui(IServiceProvider sp)
    {
        // The pages load over the real server's database, slower than bUnit's one-second default wait
        // when the whole suite runs at once.
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(15);
        var ui = new BunitContext();
        ui.JSInterop.Mode = JSRuntimeMode.Loose;
        ui.Services.AddMudServices();
        ui.Services.AddFallbackServiceProvider(sp);
        return ui;
    }

    /// <summary>
    /// A renderer over the clinic's scope, signed in as the clinic's user the way the web's session
    /// bridge signs a circuit in, for the shell (MainLayout) and the pages inside it.
    /// </summary>
    public static async Task<BunitContext> SignedInUiAsync(IServiceProvider sp, ClinicSession clinic)
    {
        var ui = Ui(sp);
        ui.AddAuthorization().SetAuthorized(clinic.Email);
        var user = await sp.GetRequiredService<IAuthService>().GetUserForTenantAsync(clinic.UserId, clinic.TenantId);
        var tenant = (await sp.GetRequiredService<IClientSessionService>().GetAccessibleTenantsAsync(clinic.UserId)).Single(t => t.Id == clinic.TenantId);
        sp.GetRequiredService<AppSessionState>().ApplyHostSession(user!, tenant);
        return ui;
    }

    /// <summary>The shell (MainLayout) around an empty page.</summary>
    public static IRenderedComponent<MainLayout> RenderShell(BunitContext ui) =>
        ui.Render<MainLayout>(p => p.Add(s => s.Body, (RenderFragment)(_ => { })));

    /// <summary>Opens the shell's user menu (the user's name) and returns the texts of its items.</summary>
    public static List<string> OpenUserMenu(IRenderedComponent<MainLayout> shell, string account)
    {
        shell.Find($"button[aria-label='{account}']").Click();
        shell.WaitForAssertion(() => Assert.NotEmpty(shell.FindAll(".mud-menu-item")));
        return shell.FindAll(".mud-menu-item").Select(i => i.TextContent.Trim()).ToList();
    }

    /// <summary>Opens the shell's user menu and picks the item with that text.</summary>
    public static void ChooseFromUserMenu(IRenderedComponent<MainLayout> shell, string account, string item)
    {
        OpenUserMenu(shell, account);
        shell.FindAll(".mud-menu-item").Single(i => i.TextContent.Trim() == item).Click();
    }
}
