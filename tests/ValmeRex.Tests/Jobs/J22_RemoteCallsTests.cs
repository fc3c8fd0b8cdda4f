/*
 * Checks the desktop client's path to server services. Inside a signed-in desktop scope, service
 * interfaces resolve to proxies that forward each call to the server. There the permission group
 * of the called service decides access for the signed-in role. The lower-level
 * RemoteServiceInvoker names a service, a method and an argument dictionary. Calls to unknown or
 * server-only methods, and calls with wrong arguments, come back as failed results with fixed
 * messages rather than exceptions.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Sync.Client.Remoting;
using ValmeRex.Sync.Client.Session;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ValmeRex.Tests.Jobs;

[Collection(ServerCollection.Name)]
public sealed class J22_RemoteCallsTests(ServerFixture server)
{
    /// <summary>
    /// The exact refusal text the tests compare against when a role lacks a group's permission.
    /// </summary>
    private const string NoPermission = "You do not have permission to perform this action.";

    [Fact]
    public async Task A_proxy_call_returns_the_servers_data_and_a_call_without_the_groups_permission_is_forbidden()
    {
        var clinic = await server.CreateClinicAsync("J22 Remote");
        // The category is created on the server side, so the proxy read below must return it by
        // the same id.
        var rent = await server.InTenantAsync(clinic.TenantId, async sp =>
            (await sp.GetRequiredService<IExpenseService>().CreateCategoryAsync(new ExpenseCategoryDto { Name = "Rent", IsActive = true })).Response!);

        await using var desktop = await DesktopClient.StartAsync(server, initialize: false);
        await desktop.SignInAsync(clinic);
        var doctor = await desktop.InScopeAsync(async sp =>
        {
            var expenses = sp.GetRequiredService<IExpenseService>();
            // The type name proves the container handed out the forwarding proxy. A local
            // implementation could pass the checks without any server call.
            Assert.Equal("RemoteExpenseService", expenses.GetType().Name);
            var categories = await expenses.GetCategoriesAsync();
            Assert.True(categories.Valid, categories.GetErrorMessage());
            Assert.Equal("Rent", Assert.Single(categories.Response!, c => c.Id == rent.Id).Name);

            // A write through the proxy lands in the server's database.
            var added = await expenses.CreateCategoryAsync(new ExpenseCategoryDto { Name = "Utilities", IsActive = true });
            Assert.True(added.Valid, added.GetErrorMessage());

            // The administrator adds a doctor through the IAuthService proxy; the caller id is the signed-in user.
            var auth = sp.GetRequiredService<IAuthService>();
            // Single throws unless the clinic has exactly one role named Doctor.
            var doctorRole = (await auth.GetAllRolesAsync(Guid.Empty)).Single(r => r.Name == "Doctor");
            return await auth.CreateUserAsync(new UserCreateDto
            {
                DisplayName = "Dr Remote", Email = $"doctor.{Guid.NewGuid():N}@clinic.test", Password = "Doctor#123", RoleIds = [doctorRole.Id]
            }, Guid.Empty);
        });
        // A null result would mean the proxy call to create the user failed.
        Assert.NotNull(doctor);
        // The new category is read back inside a server-side tenant scope, confirming that the
        // proxy write was saved there.
        Assert.Contains("Utilities", await server.InTenantAsync(clinic.TenantId, async sp =>
            (await sp.GetRequiredService<IExpenseService>().GetCategoriesAsync()).Response!.Select(c => c.Name).ToList()));

        // The Doctor role lacks billing.view: the Billing group is refused, a clinical group is open.
        // The new account verifies its email first (until then sign-in leads to onboarding).
        await using var doctorDesktop = await DesktopClient.StartAsync(server, initialize: false);
        // The session manager is called directly rather than through SignInAsync, because an
        // unverified account gets an onboarding answer instead of a full session.
        var unverified = await doctorDesktop.Services.GetRequiredService<IClientSessionManager>().LoginAsync(
            new LoginRequest { Username = doctor!.Email!, Password = "Doctor#123", TenantId = clinic.TenantId });
        Assert.True(unverified.RequiresOnboarding);
        Assert.NotNull(await doctorDesktop.Services.GetRequiredService<IClientOnboarding>().SendEmailVerificationAsync("en"));
        // The token is taken from the mailed link containing "/verify-email/" and redeemed on the
        // server in a scope with no tenant.
        var token = await server.LinkTokenAsync(doctor.Email!, "/verify-email/");
        Assert.True(await server.InTenantAsync(null, async sp => (await sp.GetRequiredService<IAccountEmailService>().VerifyEmailAsync(token)).Valid));
        await doctorDesktop.SignInAsync(doctor.Email!, "Doctor#123", clinic.TenantId);
        await doctorDesktop.InScopeAsync(async sp =>
        {
            // The expense service belongs to the billing group, so the server refuses the call
            // with the shared message.
            var refused = await sp.GetRequiredService<IExpenseService>().GetCategoriesAsync();
            Assert.False(refused.Valid);
            Assert.Equal(NoPermission, refused.GetErrorMessage());
            // In the same session a clinical group still answers, which shows the refusal applies
            // to one group, not to the whole session.
            var allergens = await sp.GetRequiredService<IAllergyService>().GetAllAllergensAsync();
            Assert.True(allergens.Valid, allergens.GetErrorMessage());
            return true;
        });
    }

    [Fact]
    public async Task Unknown_and_server_only_methods_are_not_found_and_bad_arguments_are_refused_as_invalid()
    {
        var clinic = await server.CreateClinicAsync("J22 Refusals");
        await using var desktop = await DesktopClient.StartAsync(server, initialize: false);
        await desktop.SignInAsync(clinic);
        // The invoker is the raw call path the proxies sit on. Arguments are passed as a
        // dictionary keyed by parameter name.
        var invoker = desktop.Services.GetRequiredService<RemoteServiceInvoker>();

        var unknownService = await invoker.InvokeAsync("NoSuchService", "GetAllAsync", RemoteServiceInvoker.NoArguments);
        // An unknown service gets the full message, which names both the service and the method.
        Assert.Equal("The server does not offer NoSuchService.GetAllAsync. It may run a different version.", unknownService.GetErrorMessage());
        var unknownMethod = await invoker.InvokeAsync("ExpenseService", "DropEverythingAsync", RemoteServiceInvoker.NoArguments);
        Assert.Contains("does not offer ExpenseService.DropEverythingAsync", unknownMethod.GetErrorMessage());

        // A ServerOnly method such as sign-in is not offered remotely at all, even to the clinic's administrator.
        var serverOnly = await invoker.InvokeAsync<LoginResponse>("AuthService", "LoginAsync",
            new Dictionary<string, object?> { ["request"] = new LoginRequest { Username = clinic.Email, Password = clinic.Password } });
        // The method exists on the server but is marked server-only, and it fails with the same
        // "does not offer" text as a method that does not exist.
        Assert.Contains("does not offer AuthService.LoginAsync", serverOnly.GetErrorMessage());

        // A missing required argument and an argument the method does not take are refused as invalid.
        var missing = await invoker.InvokeAsync<ExpenseDto>("ExpenseService", "GetExpenseByIdAsync", RemoteServiceInvoker.NoArguments);
        // An empty argument dictionary leaves out the required id, so the call is refused before
        // the method runs.
        Assert.Equal("Argument 'id' is required.", missing.GetErrorMessage());
        var extra = await invoker.InvokeAsync<ExpenseDto>("ExpenseService", "GetExpenseByIdAsync",
            new Dictionary<string, object?> { ["id"] = Guid.NewGuid(), ["tenantId"] = Guid.NewGuid() });
        // The id is supplied, but tenantId is not a parameter of the method, and any extra
        // argument name is refused.
        Assert.Equal("'tenantId' is not an argument of GetExpenseByIdAsync.", extra.GetErrorMessage());
    }
}
