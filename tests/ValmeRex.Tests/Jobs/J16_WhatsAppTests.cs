/*
 * Drives the WhatsApp inbox from outside, where a test helper server creates business numbers and
 * posts signed webhooks to this server. A helper connects a number to a clinic after granting the
 * WhatsApp add-on and saving the clinic's country. Inbound messages are then filed by the server's
 * background worker, so the tests poll the inbox before asserting. The first test follows one
 * patient message through unread counts, reading, a reply and usage totals. The second checks that
 * unsigned or wrongly signed webhooks are rejected and that a message reaches only the tenant
 * whose number received it.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Implementations;
using ValmeRex.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace ValmeRex.Tests.Jobs;

[Collection(ServerCollection.Name)]
public sealed class J16_WhatsAppTests(ServerFixture server)
{
    [Fact]
    public async Task A_webhook_message_reaches_the_clinics_inbox()
    {
        var clinic = await server.CreateClinicAsync("J16 WhatsApp Inbox");
        // Returns the JSON describing the number made at the outside server, whose phoneNumberId
        // routes inbound messages to this clinic.
        var number = await ConnectNumberAsync(clinic);

        // A patient writes to the clinic's number: Meta (the stand-in) posts the signed webhook.
        var delivered = await InboundAsync(number, "201001112233", "Nour Adel", "Can I come tomorrow at 5?");
        // OK is the status this server answered to the webhook that the outside server posted, not
        // the status of the helper call itself.
        Assert.Equal(HttpStatusCode.OK, delivered);
        // The webhook is only queued when it arrives, so the inbox stays empty until the worker
        // has filed it.
        await WaitForInboxAsync(clinic.TenantId);

        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var inbox = sp.GetRequiredService<IWhatsAppInboxService>();
            var conversation = Assert.Single((await inbox.GetConversationsAsync()).Response);
            Assert.Equal("Nour Adel", conversation.DisplayName);
            // A freshly filed inbound message counts as unread both on the conversation and in the
            // inbox total checked below.
            Assert.Equal(1, conversation.UnreadCount);
            // A recent inbound message leaves the reply window open, which is why CanSendText is
            // true below and a free-text reply is allowed.
            Assert.True(conversation.WindowOpen);
            Assert.Equal(1, (await inbox.GetUnreadCountAsync()).Response);

            var detail = (await inbox.GetConversationAsync(conversation.ContactId)).Response!;
            var message = Assert.Single(detail.Messages);
            Assert.True(message.IsInbound);
            Assert.Equal("Can I come tomorrow at 5?", message.Body);
            Assert.True(detail.CanSendText);

            // Marking the conversation read clears the inbox-wide unread total, from 1 to 0.
            Assert.True((await inbox.MarkConversationReadAsync(conversation.ContactId)).Valid);
            Assert.Equal(0, (await inbox.GetUnreadCountAsync()).Response);

            // The reply typed in the inbox goes out once and shows in the thread.
            var reply = await inbox.SendTextAsync(conversation.ContactId, "Yes, see you at 5.", clinic.UserId);
            Assert.True(reply.Valid, reply.GetErrorMessage());
            var thread = (await inbox.GetConversationAsync(conversation.ContactId)).Response!.Messages;
            // The single outbound entry in the thread is the reply, so it was recorded exactly
            // once.
            Assert.Equal("Yes, see you at 5.", Assert.Single(thread, m => !m.IsInbound).Body);

            // /whatsapp's Usage counts the received message and the reply.
            var usage = (await sp.GetRequiredService<IWhatsAppAccountService>().GetUsageAsync(DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1))).Response;
            // Usage over a window from a day before to a day after now covers both messages: one
            // received, and sent rows summing to one.
            Assert.Equal((1, 1), (usage.Received, usage.Rows.Sum(r => r.Sent)));
        });
    }

    [Fact]
    public async Task Webhooks_with_a_bad_signature_or_for_another_clinics_number_do_not_reach_the_inbox()
    {
        var clinic = await server.CreateClinicAsync("J16 WhatsApp Guard");
        var other = await server.CreateClinicAsync("J16 WhatsApp Other");
        var number = await ConnectNumberAsync(clinic);

        using var client = server.CreateClient();
        var forged = new StringContent("{\"object\":\"whatsapp_business_account\",\"entry\":[]}");
        // The header is well formed but does not match the body, so only the signature check can
        // reject it.
        forged.Headers.Add("X-Hub-Signature-256", "sha256=" + new string('0', 64));
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsync("webhooks/whatsapp", forged)).StatusCode);
        // A post with no signature header at all is rejected with the same 401 response.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsync("webhooks/whatsapp", new StringContent("{}"))).StatusCode);

        Assert.Equal(HttpStatusCode.OK, await InboundAsync(number, "201002223344", "Hala", "Hello"));
        await WaitForInboxAsync(clinic.TenantId);
        // The other clinic has no connected number, so the inbound message must not appear in its
        // inbox.
        await server.InTenantAsync(other.TenantId, async sp =>
            Assert.Empty((await sp.GetRequiredService<IWhatsAppInboxService>().GetConversationsAsync()).Response));
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var inbox = sp.GetRequiredService<IWhatsAppInboxService>();
            Assert.Single((await inbox.GetConversationsAsync()).Response);
            // The search filter drops the only conversation when nothing matches the text.
            Assert.Empty((await inbox.GetConversationsAsync(search: "nobody")).Response);
        });
    }

    /// <summary>
    /// Gives the clinic the WhatsApp add-on (as the platform administrator grants it), its country, and
    /// a number made at the stand-in, connected as the WhatsApp settings page connects one by hand.
    /// </summary>
    private async Task<JsonObject> ConnectNumberAsync(ClinicSession clinic)
    {
        // The trailing slash makes relative paths such as "_test/whatsapp/numbers" append to the
        // base address instead of replacing its last segment.
        using var outside = new HttpClient { BaseAddress = new Uri(server.Outside.BaseUrl + "/") };
        var created = await outside.PostAsJsonAsync("_test/whatsapp/numbers", new { verifiedName = "J16 Clinic" });
        var number = (await created.Content.ReadFromJsonAsync<JsonObject>())!;

        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var addOns = sp.GetRequiredService<IAddOnService>();
            var product = (await addOns.GetProductsAsync()).Response.Single(p => p.Code == AddOnCodes.WhatsApp);
            // The add-on product is looked up by code from the catalogue and granted to this
            // tenant before the number is connected.
            Assert.True((await addOns.GrantAsync(clinic.TenantId, product.Id, null, "J16")).Valid);
            // The profile sets the clinic's country and currency before the account is connected.
            var profile = await sp.GetRequiredService<ValmeRexProfileService>().SaveProfileAsync(new ClinicProfileCreateUpdateDto
            {
                ClinicType = ClinicType.GeneralPractice, CurrencyCode = "EGP", CountryCode = "EG"
            });
            Assert.True(profile.Valid, profile.GetErrorMessage());

            // The business account id, phone number id and access token are copied from the JSON
            // returned by the outside server.
            var connected = await sp.GetRequiredService<IWhatsAppAccountService>().ConnectManuallyAsync(new WhatsAppManualConnectDto
            {
                BusinessAccountId = (string?)number["businessAccountId"], PhoneNumberId = (string?)number["phoneNumberId"],
                AccessToken = (string?)number["accessToken"]
            }, clinic.UserId);
            Assert.True(connected.Valid, connected.GetErrorMessage());
            // GetStatusAsync confirms that the manual connection was stored for the tenant.
            Assert.True((await sp.GetRequiredService<IWhatsAppAccountService>().GetStatusAsync()).Response.IsConnected);
        });
        return number;
    }

    /// <summary>
    /// Asks the outside server to post an inbound webhook for the number, then returns the status
    /// this server gave that webhook.
    /// </summary>
    private async Task<HttpStatusCode> InboundAsync(JsonObject number, string from, string name, string text)
    {
        using var outside = new HttpClient { BaseAddress = new Uri(server.Outside.BaseUrl + "/") };
        var response = await outside.PostAsJsonAsync("_test/whatsapp/inbound",
            new { phoneNumberId = (string?)number["phoneNumberId"], from, name, text });
        // This checks only that the helper call succeeded; the webhook's own status is read from
        // the delivery object.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var delivery = (await response.Content.ReadFromJsonAsync<JsonObject>())!["delivery"];
        return (HttpStatusCode)(int)delivery!["statusCode"]!;
    }

    /// <summary>One cycle of the server's WhatsApp worker, which files the received webhooks.</summary>
    /// <summary>
    /// The server's own WhatsApp worker files received events every 15 seconds; a second cycle run
    /// by hand at the same time would file them twice.
    /// </summary>
    private async Task WaitForInboxAsync(Guid tenantId)
    {
        // Polls up to 300 times at 200 ms, about 60 seconds, and returns as soon as any
        // conversation exists; after that it returns silently and the caller's assertions fail.
        for (var attempt = 0; attempt < 300; attempt++)
        {
            if (await server.InTenantAsync(tenantId, async sp =>
                    (await sp.GetRequiredService<IWhatsAppInboxService>().GetConversationsAsync()).Response.Any()))
                return;
            await Task.Delay(200);
        }
    }
}
