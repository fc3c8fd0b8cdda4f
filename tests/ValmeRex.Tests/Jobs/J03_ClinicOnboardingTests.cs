/*
 * Tests clinic onboarding through the shared server's client-session API and the invitation
 * service. Creating a clinic starts a trial and a setup step, and invitations by email, link or
 * account let other verified users join with a role. The tests also check that bad input and used,
 * revoked or declined invitations are refused. Accounts come from J02Accounts, HTTP calls go
 * through server.CreateClient with a bearer token, and data is read inside server.InTenantAsync.
 * InviteAsync calls ITenantInvitationService directly, while AcceptLinkAsync posts a link token
 * and returns the body without checking the status code.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ValmeRex.Tests.Jobs;

[Collection(ServerCollection.Name)]
public sealed class J03_ClinicOnboardingTests(ServerFixture server)
{
    /// <summary>
    /// One password for every account these tests register; the same value is used again when they
    /// log in.
    /// </summary>
    private const string Password = "Secret#123";

    [Fact]
    public async Task A_new_clinic_starts_its_14_day_trial_and_an_invited_user_joins_it()
    {
        // The owner: a verified account creates a clinic from its setup token.
        var ownerEmail = J02Accounts.NewEmail("j03owner");
        // The returned token authorizes the onboarding calls before the account belongs to any
        // clinic.
        var owner = await J02Accounts.RegisterVerifiedAsync(server, "Clinic Owner", ownerEmail, Password);
        using var ownerSetup = server.CreateClient(owner.Token);
        // The key is "j03" plus ten hex characters of a new Guid, so each run creates a new key
        // that the server does not refuse as taken.
        var tenant = await ServerFixture.PostAsync<TenantDto>(ownerSetup, "api/client-session/onboarding/tenants",
            new TenantCreateDto { Key = "j03" + Guid.NewGuid().ToString("N")[..10], Name = "J03 Clinic" });
        Assert.True(tenant.RequiresSetup);
        Assert.True(tenant.IsSubscriptionEligible);

        // Reads the subscription created with the tenant, ignoring query filters and without
        // tracking.
        var subscription = await server.InTenantAsync(null, sp => sp.GetRequiredService<ServerDbContext>().TenantSubscriptions
            .IgnoreQueryFilters().AsNoTracking().SingleAsync(s => s.ClinicTenantId == tenant.Id));
        Assert.Equal(SubscriptionStatus.Trialing, subscription.Status);
        // The trial end must fall within five minutes before now plus 14 days. For example, a
        // clinic created at 10:00:00 and checked at 10:00:02 has its end two seconds before the
        // window's upper bound.
        Assert.InRange(subscription.TrialEndsAt!.Value, DateTime.UtcNow.AddDays(14).AddMinutes(-5), DateTime.UtcNow.AddDays(14));

        // Until its first setup is saved, signing in to it only gives a setup token.
        using var anonymous = server.CreateClient();
        // Before setup is saved, a password login to the clinic only reports RequiresOnboarding.
        Assert.True((await J02Accounts.LoginAsync(anonymous, ownerEmail, Password, tenant.Id)).RequiresOnboarding);
        // The setup form's catalog lists every clinic type with its default modules.
        var catalog = await ownerSetup.GetFromJsonAsync<ClinicSetupDto>($"api/client-session/onboarding/tenants/{tenant.Id}/setup");
        // The catalog must list exactly as many clinic types as the ClinicType enum has values.
        Assert.Equal(Enum.GetValues<ClinicType>().Length, catalog!.ClinicTypes.Count);
        var setup = await ownerSetup.PutAsJsonAsync($"api/client-session/onboarding/tenants/{tenant.Id}/setup",
            new ClinicProfileCreateUpdateDto { ClinicType = ClinicType.GeneralPractice, CurrencyCode = "EGP" });
        Assert.Equal(HttpStatusCode.OK, setup.StatusCode);
        // Once the setup PUT has succeeded, the same login is complete: no onboarding flag, the
        // Administrator role, and this tenant.
        var ownerLogin = await J02Accounts.LoginAsync(anonymous, ownerEmail, Password, tenant.Id);
        Assert.True(ownerLogin.Success, ownerLogin.Message);
        Assert.False(ownerLogin.RequiresOnboarding);
        Assert.Contains("Administrator", ownerLogin.User!.Roles);
        Assert.Equal(tenant.Id, ownerLogin.Tenant!.Id);

        // The owner invites a doctor by email; the mail carries the /join/ link.
        var inviteeEmail = J02Accounts.NewEmail("j03doctor");
        // Passing an email makes InviteAsync use the Email channel. EmailSent must be true, with
        // EmailError shown if it is not.
        var share = await InviteAsync(tenant.Id, ownerLogin.User.Id, inviteeEmail, "Doctor");
        Assert.True(share.Valid, share.GetErrorMessage());
        Assert.True(share.Response!.EmailSent, share.Response.EmailError);
        // Takes the invitation token from the invitee's /join/ link.
        var joinToken = await J02Accounts.LinkTokenAsync(server, inviteeEmail, "/join/");

        // The invitee registers, verifies, previews and accepts the link, then enters the clinic.
        var invitee = await J02Accounts.RegisterVerifiedAsync(server, "Dr Invited", inviteeEmail, Password);
        using var inviteeSetup = server.CreateClient(invitee.Token);
        // Preview works before acceptance and names the inviting clinic.
        var preview = await ServerFixture.PostAsync<InvitationTokenResponse>(inviteeSetup, "api/client-session/onboarding/invitations/preview",
            new InvitationTokenRequest { Token = joinToken });
        Assert.True(preview.Success, preview.Message);
        Assert.Equal("J03 Clinic", preview.Invitation!.TenantName);
        var accepted = await ServerFixture.PostAsync<InvitationTokenResponse>(inviteeSetup, "api/client-session/onboarding/invitations/accept-link",
            new InvitationTokenRequest { Token = joinToken });
        Assert.True(accepted.Success, accepted.Message);

        // After acceptance, the clinic is in the invitee's tenant list and the invitee logs in
        // with only the Doctor role.
        var tenants = await inviteeSetup.GetFromJsonAsync<List<TenantDto>>("api/client-session/onboarding/tenants");
        Assert.Contains(tenants!, t => t.Id == tenant.Id);
        var joined = await J02Accounts.LoginAsync(anonymous, inviteeEmail, Password, tenant.Id);
        Assert.True(joined.Success, joined.Message);
        Assert.Equal(["Doctor"], joined.User!.Roles);
    }

    [Fact]
    public async Task Onboarding_refuses_an_unverified_creator_a_non_administrator_inviter_and_a_used_or_revoked_link()
    {
        // An account whose email is not verified cannot create a clinic.
        using var anonymous = server.CreateClient();
        // Registered through the API but never verified; the token in the register response is
        // still used for the onboarding call.
        var unverified = await ServerFixture.PostAsync<LoginResponse>(anonymous, "api/client-session/register",
            new RegisterRequest { DisplayName = "Not Verified", Email = J02Accounts.NewEmail("j03unv"), Password = Password, DeviceId = "j03" });
        using var unverifiedSetup = server.CreateClient(unverified.Token);
        var refused = await unverifiedSetup.PostAsJsonAsync("api/client-session/onboarding/tenants",
            new TenantCreateDto { Key = "j03" + Guid.NewGuid().ToString("N")[..10], Name = "Never" });
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);

        // This clinic's owner account is verified, so the refusals below come from the input
        // alone.
        var clinic = await server.CreateClinicAsync("J03 Refusals");

        // A verified account is refused, with a message, a clinic without a name or with another clinic's key.
        var takenKey = await server.InTenantAsync(null, sp => sp.GetRequiredService<ClinicDbContext>().Tenants.IgnoreQueryFilters()
            .Where(t => t.Id == clinic.TenantId).Select(t => t.Key).SingleAsync());
        // A whitespace-only name and a key another clinic already uses each get 400 with a message
        // starting "Unable to create the clinic".
        using (var clinicSetup = server.CreateClient(clinic.AccessToken))
            foreach (var dto in new[] { new TenantCreateDto { Key = "j03" + Guid.NewGuid().ToString("N")[..10], Name = " " }, new TenantCreateDto { Key = takenKey, Name = "Copy" } })
            {
                var response = await clinicSetup.PostAsJsonAsync("api/client-session/onboarding/tenants", dto);
                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
                Assert.StartsWith("Unable to create the clinic", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
            }

        // A link invitation is used once; a second account gets "already used".
        var link = await InviteAsync(clinic.TenantId, clinic.UserId, null, "Receptionist");
        Assert.True(link.Valid, link.GetErrorMessage());
        var first = await J02Accounts.RegisterVerifiedAsync(server, "First", J02Accounts.NewEmail("j03first"), Password);
        var second = await J02Accounts.RegisterVerifiedAsync(server, "Second", J02Accounts.NewEmail("j03second"), Password);
        // The first account consumes the link; the second gets the "already used" message with the
        // same token.
        using (var firstSetup = server.CreateClient(first.Token))
            Assert.True((await AcceptLinkAsync(firstSetup, link.Response!.Token!)).Success);
        using (var secondSetup = server.CreateClient(second.Token))
            Assert.Equal("This invitation has already been used.", (await AcceptLinkAsync(secondSetup, link.Response!.Token!)).Message);

        // The receptionist who joined is no administrator: it cannot invite.
        var byMember = await InviteAsync(clinic.TenantId, first.User!.Id, null, "Doctor");
        Assert.Equal("Only clinic administrators can manage invitations.", byMember.GetErrorMessage());

        // A withdrawn link no longer admits anyone.
        var withdrawn = await InviteAsync(clinic.TenantId, clinic.UserId, null, "Doctor");
        // The administrator revokes the new link through the service, in the clinic's scope.
        await server.InTenantAsync(clinic.TenantId, async sp =>
            Assert.True((await sp.GetRequiredService<ITenantInvitationService>().RevokeAsync(withdrawn.Response!.Invitation.Id, clinic.UserId)).Valid));
        using (var secondSetup = server.CreateClient(second.Token))
            Assert.Equal("The clinic withdrew this invitation.", (await AcceptLinkAsync(secondSetup, withdrawn.Response!.Token!)).Message);
        // The second account never joined, so logging in to this clinic fails.
        Assert.False((await J02Accounts.LoginAsync(anonymous, second.User!.Email!, Password, clinic.TenantId)).Success);
    }

    [Fact]
    public async Task An_account_invitation_shows_in_the_invitees_list_and_a_declined_one_cannot_be_accepted()
    {
        var clinic = await server.CreateClinicAsync("J03 Accounts");
        var email = J02Accounts.NewEmail("j03acct");
        var invitee = await J02Accounts.RegisterVerifiedAsync(server, "Account Invitee", email, Password);
        using var setup = server.CreateClient(invitee.Token);

        // The Username channel invites an existing account by its email. Such an invitation has no
        // link and appears in that account's pending list.
        var declinedInvite = await InviteAsync(clinic.TenantId, clinic.UserId, email, "Accountant", InvitationChannel.Username);
        Assert.True(declinedInvite.Valid, declinedInvite.GetErrorMessage());
        Assert.Null(declinedInvite.Response!.Link);
        var pending = await setup.GetFromJsonAsync<List<TenantInvitationDto>>("api/client-session/onboarding/invitations");
        Assert.Equal(declinedInvite.Response.Invitation.Id, Assert.Single(pending!).Id);
        // Declining returns true; accepting the same invitation afterwards returns false, and the
        // pending list is then empty.
        Assert.True(await (await setup.PostAsync($"api/client-session/onboarding/invitations/{pending![0].Id}/decline", null)).Content.ReadFromJsonAsync<bool>());
        Assert.False(await (await setup.PostAsync($"api/client-session/onboarding/invitations/{pending[0].Id}/accept", null)).Content.ReadFromJsonAsync<bool>());
        Assert.Empty((await setup.GetFromJsonAsync<List<TenantInvitationDto>>("api/client-session/onboarding/invitations"))!);

        // A new invitation is accepted by id: the account joins with the role it grants.
        var again = await InviteAsync(clinic.TenantId, clinic.UserId, email, "Accountant", InvitationChannel.Username);
        Assert.True(again.Valid, again.GetErrorMessage());
        Assert.True(await (await setup.PostAsync($"api/client-session/onboarding/invitations/{again.Response!.Invitation.Id}/accept", null)).Content.ReadFromJsonAsync<bool>());
        using var anonymous = server.CreateClient();
        var joined = await J02Accounts.LoginAsync(anonymous, email, Password, clinic.TenantId);
        Assert.True(joined.Success, joined.Message);
        Assert.Equal(["Accountant"], joined.User!.Roles);
        // Once the account is a member, a further invitation for it is refused with a message
        // naming the email.
        Assert.Equal($"{email} is already a member of this clinic.",
            (await InviteAsync(clinic.TenantId, clinic.UserId, email, "Doctor", InvitationChannel.Username)).GetErrorMessage());
    }

    /// <summary>The administration page's call: an invitation by email (or a bare link) for one of the clinic's roles.</summary>
    private Task<OperationResult<TenantInvitationShareDto>> InviteAsync(Guid tenantId, Guid actorUserId, string? email, string roleName, InvitationChannel? channel = null) =>
        server.InTenantAsync(tenantId, async sp =>
        {
            // The role is found by name within the tenant with query filters ignored; SingleAsync
            // throws if the tenant has no such role or has more than one.
            var roleId = await sp.GetRequiredService<ClinicDbContext>().Roles.IgnoreQueryFilters()
                .Where(r => r.TenantId == tenantId && r.Name == roleName).Select(r => r.Id).SingleAsync();
            return await sp.GetRequiredService<ITenantInvitationService>().CreateAsync(new TenantInvitationCreateDto
            {
                Channel = channel ?? (email is null ? InvitationChannel.Link : InvitationChannel.Email),
                Email = email,
                RoleId = roleId,
                Culture = "en"
            }, actorUserId);
        });

    /// <summary>
    /// The status code is not checked, so a refused acceptance still yields a body whose Message
    /// can be compared.
    /// </summary>
    private static async Task<InvitationTokenResponse> AcceptLinkAsync(HttpClient setup, string token)
    {
        var response = await setup.PostAsJsonAsync("api/client-session/onboarding/invitations/accept-link", new InvitationTokenRequest { Token = token });
        return (await response.Content.ReadFromJsonAsync<InvitationTokenResponse>())!;
    }
}
