using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ValmeRex.Tests.Jobs;

/// <summary>
/// Shares the server fixture with the other job tests in this collection, which xUnit runs one at a
/// time.
/// </summary>
[Collection(ServerCollection.Name)]
public sealed class J20_SubscriptionGateTests(ServerFixture server)
{
    /// <summary>
    /// Exact text of the refusal for a clinic whose trial is over and that has paid nothing;
    /// several paths must return it word for word.
    /// </summary>
    private const string TrialEnded = "The free trial has ended. Choose a plan to continue.";

    [Fact]
    public async Task An_unpaid_clinic_past_its_trial_is_blocked_and_a_paid_Paymob_webhook_opens_it()
    {
        var clinic = await server.CreateClinicAsync("J20 Gate");
        // The plan is created while the clinic can still log in; it is used for the checkout after
        // the gate closes.
        var plan = await CreatePlanAsync("EGP", 750m);

        // Fifteen days later, on the clinic's clock: the trial is over and nothing was paid.
        await MoveSubscriptionAsync(clinic.TenantId, s => s
            .SetProperty(x => x.TrialEndsAt, DateTime.UtcNow.AddDays(-1))
            .SetProperty(x => x.CurrentPeriodEnd, DateTime.UtcNow.AddDays(-1)));
        // The trial end and the period end were both moved a day into the past above, so neither
        // covers now.
        using var anonymous = server.CreateClient();
        var blocked = await anonymous.PostAsJsonAsync("api/client-session/login",
            new LoginRequest { Username = clinic.Email, Password = clinic.Password, TenantId = clinic.TenantId, DeviceId = "j20" });
        // Login is refused with 401, and the body is still a LoginResponse carrying the reason.
        Assert.Equal(HttpStatusCode.Unauthorized, blocked.StatusCode);
        Assert.Equal(TrialEnded, (await blocked.Content.ReadFromJsonAsync<LoginResponse>())!.Message);
        // The session the clinic was created with cannot be renewed either: its refresh token gets
        // the same message.
        var refresh = await ServerFixture.PostAsync<LoginResponse>(anonymous, "api/client-session/refresh",
            new RefreshSessionRequest { RefreshToken = clinic.RefreshToken, DeviceId = "test-device" });
        Assert.Equal(TrialEnded, refresh.Message);

        // The web's clinic choice shows the reason on the clinic's card and refuses to enter it.
        await server.InTenantAsync(null, async sp =>
        {
            // With no tenant selected, the web bridge signs in with username and password alone,
            // so the clinic card can still be listed.
            var bridge = sp.GetRequiredService<IHostSessionBridge>();
            Assert.True((await bridge.LoginAsync(new LoginRequest { Username = clinic.Email, Password = clinic.Password })).Success);
            var card = (await bridge.GetAccessibleTenantsAsync()).Single(t => t.Id == clinic.TenantId);
            Assert.Equal(TrialEnded, card.AccessMessage);
            // Choosing the blocked clinic throws, with the same reason as its message.
            var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => bridge.SetSelectedTenantAsync(card));
            Assert.Equal(TrialEnded, refused.Message);
        });

        // The administrator still reaches the subscription page's checkout and pays on Paymob.
        var checkout = await StartCheckoutAsync(clinic, plan);
        // Checkout is still allowed for a clinic the gate blocks, otherwise it could never pay its
        // way back in.
        Assert.True(checkout.Valid, checkout.GetErrorMessage());
        var paid = await PayOnPaymobAsync(checkout.Response!, success: true);
        Assert.Equal(200, (int)paid["delivery"]!["statusCode"]!);

        var open = await J02Accounts.LoginAsync(anonymous, clinic.Email, clinic.Password, clinic.TenantId);
        Assert.True(open.Success, open.Message);
        // After the payment webhook the clinic logs in and is marked eligible.
        Assert.True(open.Tenant!.IsSubscriptionEligible);
        var subscription = await SubscriptionAsync(clinic.TenantId);
        Assert.Equal(SubscriptionStatus.Active, subscription.Status);
        Assert.Equal(plan, subscription.SubscriptionPlanId);
        // One paid month from now; the 27 to 32 day range leaves room for month lengths and the
        // test's own run time.
        Assert.InRange(subscription.CurrentPeriodEnd!.Value, DateTime.UtcNow.AddDays(27), DateTime.UtcNow.AddDays(32));
    }

    [Fact]
    public async Task A_paid_Stripe_checkout_opens_a_clinic_past_its_trial()
    {
        var clinic = await server.CreateClinicAsync("J20 Stripe");
        await MoveSubscriptionAsync(clinic.TenantId, s => s
            .SetProperty(x => x.TrialEndsAt, DateTime.UtcNow.AddDays(-1))
            .SetProperty(x => x.CurrentPeriodEnd, DateTime.UtcNow.AddDays(-1)));
        using var anonymous = server.CreateClient();
        // Before paying, this clinic is refused with the trial message.
        Assert.Equal(TrialEnded, (await J02Accounts.LoginAsync(anonymous, clinic.Email, clinic.Password, clinic.TenantId)).Message);

        var (plan, stripeSubscription) = await SubscribeOnStripeAsync(clinic);

        Assert.True((await J02Accounts.LoginAsync(anonymous, clinic.Email, clinic.Password, clinic.TenantId)).Success);
        var subscription = await SubscriptionAsync(clinic.TenantId);
        Assert.Equal(SubscriptionStatus.Active, subscription.Status);
        Assert.Equal(plan, subscription.SubscriptionPlanId);
        Assert.Equal(stripeSubscription, subscription.StripeSubscriptionId);
    }

    [Fact]
    public async Task A_failed_Stripe_renewal_is_past_due_with_grace_then_blocked_and_paying_the_invoice_reopens_it()
    {
        var clinic = await server.CreateClinicAsync("J20 Renewal");
        // Subscribes right away, with the trial untouched, so the renewal below is the only thing
        // that changes the status.
        var (_, stripeSubscription) = await SubscribeOnStripeAsync(clinic);
        using var stripe = new HttpClient { BaseAddress = new Uri(server.Outside.BaseUrl + "/") };
        using var anonymous = server.CreateClient();

        var renewal = await StandInCallAsync(stripe, $"_test/stripe/subscriptions/{stripeSubscription}/renew?outcome=failed");
        var subscription = await SubscriptionAsync(clinic.TenantId);
        Assert.Equal(SubscriptionStatus.PastDue, subscription.Status);
        // Past due but still inside its grace, the clinic can still log in.
        Assert.True((await J02Accounts.LoginAsync(anonymous, clinic.Email, clinic.Password, clinic.TenantId)).Success);

        // Eight days past the period end the grace is over.
        await MoveSubscriptionAsync(clinic.TenantId, s => s
            .SetProperty(x => x.CurrentPeriodEnd, DateTime.UtcNow.AddDays(-8))
            .SetProperty(x => x.PastDueSince, DateTime.UtcNow.AddDays(-8)));
        // PastDueSince and the period end are now 8 days back, and login gets the overdue message.
        // The theory below lets 3 days through, so the grace ends somewhere between 3 and 8 days.
        Assert.Equal("The subscription payment is overdue. Update the payment method to continue.",
            (await J02Accounts.LoginAsync(anonymous, clinic.Email, clinic.Password, clinic.TenantId)).Message);

        // The invoice to pay is the one the failed renewal created, read from that response.
        await StandInCallAsync(stripe, $"_test/stripe/invoices/{(string)renewal["subscription"]!["latest_invoice"]!}/pay");
        Assert.Equal(SubscriptionStatus.Active, (await SubscriptionAsync(clinic.TenantId)).Status);
        Assert.True((await J02Accounts.LoginAsync(anonymous, clinic.Email, clinic.Password, clinic.TenantId)).Success);
    }

    /// <summary>
    /// periodEndDays sets CurrentPeriodEnd relative to now, and a null refusal means login must
    /// succeed. Status alone does not decide: Active with a period that ended yesterday is refused,
    /// while Canceled or Suspended is refused even with 20 days left.
    /// </summary>
    [Theory]
    [InlineData(SubscriptionStatus.PastDue, -3, null)]
    [InlineData(SubscriptionStatus.PastDue, -8, "The subscription payment is overdue. Update the payment method to continue.")]
    [InlineData(SubscriptionStatus.Active, 5, null)]
    [InlineData(SubscriptionStatus.Active, -1, "The paid period has ended. Renew the subscription to continue.")]
    [InlineData(SubscriptionStatus.Canceled, 20, "The subscription was canceled. Choose a plan to continue.")]
    [InlineData(SubscriptionStatus.Suspended, 20, "The subscription is not active. Complete the payment to continue.")]
    public async Task The_gate_lets_in_a_paid_or_in_grace_clinic_and_blocks_the_rest(SubscriptionStatus status, int periodEndDays, string? refusal)
    {
        var clinic = await server.CreateClinicAsync("J20 State");
        // CanceledAt is filled in only for the Canceled case and cleared otherwise.
        await MoveSubscriptionAsync(clinic.TenantId, s => s
            .SetProperty(x => x.Status, status)
            .SetProperty(x => x.CurrentPeriodEnd, DateTime.UtcNow.AddDays(periodEndDays))
            .SetProperty(x => x.CanceledAt, status == SubscriptionStatus.Canceled ? DateTime.UtcNow : null));

        using var anonymous = server.CreateClient();
        var login = await J02Accounts.LoginAsync(anonymous, clinic.Email, clinic.Password, clinic.TenantId);
        // A null refusal means the login must succeed; otherwise it must fail with exactly that
        // message.
        Assert.Equal(refusal is null, login.Success);
        if (refusal is not null)
            Assert.Equal(refusal, login.Message);

        // The client's tenant list (with the session taken before the change) carries the same verdict.
        using var session = server.CreateClient(clinic.AccessToken);
        // The access token dates from before the subscription was changed, yet the tenant list
        // reflects the current state.
        var tenants = await session.GetFromJsonAsync<List<TenantDto>>("api/client-session/tenants");
        Assert.Equal(refusal is null, tenants!.Single(t => t.Id == clinic.TenantId).IsSubscriptionEligible);
    }

    [Fact]
    public async Task A_declined_payment_or_a_forged_callback_leaves_the_clinic_blocked()
    {
        var clinic = await server.CreateClinicAsync("J20 Declined");
        var plan = await CreatePlanAsync("EGP", 300m);
        // Two days past both the trial and the period end, so the clinic starts out blocked.
        await MoveSubscriptionAsync(clinic.TenantId, s => s
            .SetProperty(x => x.TrialEndsAt, DateTime.UtcNow.AddDays(-2))
            .SetProperty(x => x.CurrentPeriodEnd, DateTime.UtcNow.AddDays(-2)));

        var checkout = await StartCheckoutAsync(clinic, plan);
        Assert.True(checkout.Valid, checkout.GetErrorMessage());
        var declined = await PayOnPaymobAsync(checkout.Response!, success: false);
        // The declined payment's webhook is still accepted with 200; the asserts below show it
        // changed nothing.
        Assert.Equal(200, (int)declined["delivery"]!["statusCode"]!);

        // The same transaction flipped to "success" without Paymob's signature is refused.
        var forged = (JsonObject)declined["transaction"]!.DeepClone();
        // DeepClone is needed because a JsonNode that already belongs to the declined response
        // cannot be added to the new JsonObject; the copy can then be flipped to success.
        forged["success"] = true;
        using var anonymous = server.CreateClient();
        // The hmac is 128 zeros, not a signature made by Paymob, so the callback is refused with
        // 400.
        var callback = await anonymous.PostAsync("webhooks/paymob?hmac=" + new string('0', 128),
            JsonContent.Create(new JsonObject { ["type"] = "TRANSACTION", ["obj"] = forged }));
        Assert.Equal(HttpStatusCode.BadRequest, callback.StatusCode);

        var login = await J02Accounts.LoginAsync(anonymous, clinic.Email, clinic.Password, clinic.TenantId);
        Assert.False(login.Success);
        Assert.Equal(TrialEnded, login.Message);
        // Neither the declined payment nor the forged callback moved the subscription out of
        // Trialing.
        Assert.Equal(SubscriptionStatus.Trialing, (await SubscriptionAsync(clinic.TenantId)).Status);
    }

    [Fact]
    public async Task The_platform_admin_signs_in_offers_a_plan_and_grants_an_add_on_and_clinic_users_are_refused()
    {
        var clinic = await server.CreateClinicAsync("J20 Platform");
        using var clinicUser = server.CreateClient(clinic.AccessToken);
        // A clinic user's token is refused with 403 and no token at all with 401, so the platform
        // endpoints admit neither.
        Assert.Equal(HttpStatusCode.Forbidden, (await clinicUser.GetAsync("api/platform/plans")).StatusCode);
        using var browser = server.CreateClient();
        Assert.Equal(HttpStatusCode.Unauthorized, (await browser.GetAsync("api/platform/plans")).StatusCode);

        var login = await ServerFixture.PostAsync<JsonObject>(browser, "api/platform/login",
            new PlatformAdminLoginRequest { Username = "platform-admin", Password = ServerFixture.PlatformAdminPassword });
        // The same browser client, with no token added, now gets 200, so the sign-in itself
        // authorises later calls from that client.
        Assert.Equal(HttpStatusCode.OK, (await browser.GetAsync("api/platform/clinics")).StatusCode);
        // The token from the sign-in body authorises a separate client as a bearer.
        using var admin = server.CreateClient((string)login["token"]!);
        var plan = await ServerFixture.PostAsync<SubscriptionPlanDto>(admin, "api/platform/plans", new SubscriptionPlanDto
        {
            Code = "j20-" + Guid.NewGuid().ToString("N")[..8], Name = "J20 Monthly", MonthlyPrice = 500m, Currency = "EGP", IsActive = true
        });
        // A plan the platform admin creates appears among the plans on the clinic's own
        // subscription page.
        var page = await server.InTenantAsync(clinic.TenantId, sp =>
            sp.GetRequiredService<ValmeRexSubscriptionService>().GetAsync(clinic.TenantId, clinic.UserId));
        Assert.Contains(page.Response!.Plans, p => p.Id == plan.Id);

        var whatsApp = (await admin.GetFromJsonAsync<List<AddOnProductDto>>("api/platform/add-ons"))!.Single(p => p.Code == AddOnCodes.WhatsApp);
        // The add-on is granted to the clinic by posting the product's id.
        var granted = await admin.PostAsJsonAsync($"api/platform/clinics/{clinic.TenantId}/add-ons", new { AddOnProductId = whatsApp.Id });
        Assert.Equal(HttpStatusCode.OK, granted.StatusCode);
        // Checked at platform level, with no tenant selected, by the clinic's tenant id and the
        // add-on code.
        Assert.True(await server.InTenantAsync(null, sp => sp.GetRequiredService<IAddOnService>().IsActiveAsync(clinic.TenantId, AddOnCodes.WhatsApp)));
    }

    [Fact]
    public async Task A_new_clinic_and_its_trial_carry_the_time_they_were_created()
    {
        // A minute back, to allow for clock differences between the test and the server.
        var before = DateTime.UtcNow.AddMinutes(-1);
        var clinic = await server.CreateClinicAsync("J20 Created");
        var detail = await server.InTenantAsync(null, sp => sp.GetRequiredService<IPlatformDirectoryService>().GetClinicDetailAsync(clinic.TenantId));
        Assert.InRange(detail.Response!.CreatedAt, before, DateTime.UtcNow);
        // Both the clinic's CreatedAt and its subscription's CreatedAt are checked against the UTC
        // time.
        Assert.InRange((await SubscriptionAsync(clinic.TenantId)).CreatedAt, before, DateTime.UtcNow);
    }

    /// <summary>
    /// A card plan priced on Stripe (as the platform admin publishes it), chosen on the
    /// /subscription page and paid on Stripe's checkout; returns the plan and the Stripe subscription.
    /// </summary>
    private async Task<(Guid Plan, string StripeSubscription)> SubscribeOnStripeAsync(ClinicSession clinic)
    {
        // A fresh code for each call, so repeated runs never reuse a plan code.
        var code = "j20-" + Guid.NewGuid().ToString("N")[..8];
        // Stripe amounts are in the currency's smallest unit, so 4900 "usd" matches the 49 USD
        // monthly price given to CreatePlanAsync below.
        var price = await server.InTenantAsync(null, sp => sp.GetRequiredService<IBillingGatewayService>().EnsurePlanPriceAsync(
            new ValmeRex.Services.StripePlanPrice(code, "J20 Card Plan", SubscriptionBillingInterval.Monthly, 4900, "usd", null!)));
        // The plan carries the price id Stripe returned, which makes it a card plan with no annual
        // price.
        var plan = await CreatePlanAsync("usd", 49m, code, price);
        var checkout = await StartCheckoutAsync(clinic, plan);
        Assert.True(checkout.Valid, checkout.GetErrorMessage());
        using var stripe = new HttpClient { BaseAddress = new Uri(server.Outside.BaseUrl + "/") };
        // The checkout URL's last path segment is the Stripe session id; paying it raises the
        // webhooks that activate the subscription.
        var paid = await StandInCallAsync(stripe, $"_test/stripe/checkout/{new Uri(checkout.Response!).Segments.Last()}/pay");
        return (plan, (string)paid["session"]!["subscription"]!);
    }

    /// <summary>A test call on the outside services' stand-in; every webhook it raised must be accepted.</summary>
    private static async Task<JsonObject> StandInCallAsync(HttpClient standIn, string path)
    {
        // A POST with no body. The call must return 200, and every webhook delivery it reports
        // must also have been answered with 200 by the server.
        var response = await standIn.PostAsync(path, null);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var body = (JsonObject)JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
        Assert.All(body["deliveries"]!.AsArray(), d => Assert.Equal(200, (int)d!["statusCode"]!));
        return body;
    }

    /// <summary>The platform admin's plan catalogue: a new, offered plan.</summary>
    private Task<Guid> CreatePlanAsync(string currency, decimal monthly, string? code = null, string? stripePrice = null) =>
        server.InTenantAsync(null, async sp =>
        {
            // A plan without a Stripe price gets an annual price of ten months, for example 750
            // EGP monthly gives 7500. A Stripe plan gets 0 annual and carries only its monthly
            // price id.
            var created = await sp.GetRequiredService<ISubscriptionPlanService>().CreateAsync(new SubscriptionPlanDto
            {
                Code = code ?? "j20-" + Guid.NewGuid().ToString("N")[..8],
                Name = "J20 Plan",
                MonthlyPrice = monthly,
                AnnualPrice = stripePrice is null ? monthly * 10 : 0,
                StripePriceIdMonthly = stripePrice,
                Currency = currency,
                IsActive = true
            });
            // The plan must be created, and its id is returned for the checkout calls.
            Assert.True(created.Valid, created.GetErrorMessage());
            return created.Response!.Id;
        });

    /// <summary>The /subscription page's "choose plan" call, as the clinic's administrator.</summary>
    private Task<ValmeRex.Services.OperationResult<string>> StartCheckoutAsync(ClinicSession clinic, Guid planId) =>
        server.InTenantAsync(clinic.TenantId, sp =>
            sp.GetRequiredService<ValmeRexSubscriptionService>().StartCheckoutAsync(clinic.TenantId, planId, "monthly", clinic.UserId));

    /// <summary>The payer opens the hosted checkout page, which only shows the order; the test pays (or the bank declines).</summary>
    private async Task<JsonObject> PayOnPaymobAsync(string checkoutUrl, bool success)
    {
        using var payer = new HttpClient();
        var page = await payer.GetStringAsync(checkoutUrl);
        var intention = Regex.Match(page, "Intention: ([A-Za-z0-9_]+)").Groups[1].Value;
        var response = await payer.PostAsync($"{server.Outside.BaseUrl}/_test/paymob/intentions/{intention}/pay{(success ? "" : "?success=false")}", null);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (JsonObject)JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
    }

    /// <summary>Moves the clinic's subscription dates (its clock) in the database.</summary>
    private Task MoveSubscriptionAsync(Guid tenantId,
        Action<Microsoft.EntityFrameworkCore.Query.UpdateSettersBuilder<TenantSubscription>> set) =>
        server.InTenantAsync(null, async sp =>
            Assert.Equal(1, await sp.GetRequiredService<ServerDbContext>().TenantSubscriptions.IgnoreQueryFilters()
                .Where(s => s.ClinicTenantId == tenantId).ExecuteUpdateAsync(set)));

    /// <summary>
    /// Reads the clinic's single subscription row untracked and past any query filters, so the
    /// values are the current ones in the database. SingleAsync fails if the clinic has no
    /// subscription row or more than one.
    /// </summary>
    private Task<TenantSubscription> SubscriptionAsync(Guid tenantId) =>
        server.InTenantAsync(null, sp => sp.GetRequiredService<ServerDbContext>().TenantSubscriptions.IgnoreQueryFilters()
            .AsNoTracking().SingleAsync(s => s.ClinicTenantId == tenantId));
}
