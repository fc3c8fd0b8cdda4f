/*
 * Exercises the team chat service end to end through tenant-scoped service providers from the
 * shared server fixture. Each test first builds a clinic and a second account that joins it
 * through an invitation link, because chat only pairs users who belong to the same clinic. The
 * first test follows one direct conversation through sending, unread counts, reading and replying.
 * The second test checks the refusals and confirms that a group member who leaves can no longer
 * post or collect unread messages.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ValmeRex.Tests.Jobs;

[Collection(ServerCollection.Name)]
public sealed class J15_TeamChatTests(ServerFixture server)
{
    [Fact]
    public async Task Two_users_of_one_clinic_exchange_messages()
    {
        // Each test passes its own name, so the clinics it creates do not collide with those of
        // other tests on the shared server.
        var (clinic, colleague) = await ClinicWithColleagueAsync("J15 Team Chat");
        // Every chat call below runs with services resolved for the clinic's tenant, and the user
        // performing each action is passed explicitly as the last argument.
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var chat = sp.GetRequiredService<IChatService>();
            // The /chat page lists the colleagues and opens a direct conversation with one.
            var colleagues = await chat.GetColleaguesAsync(clinic.UserId);
            Assert.True(colleagues.Valid, colleagues.GetErrorMessage());
            // The colleague appears here only because the invitation accepted in the helper made
            // them a member of this clinic.
            Assert.Contains(colleagues.Response, c => c.Id == colleague.UserId);
            var conversation = await chat.StartDirectConversationAsync(colleague.UserId, clinic.UserId);
            Assert.True(conversation.Valid, conversation.GetErrorMessage());
            // The message is sent by the clinic user, so only the colleague should count it as
            // unread.
            Assert.True((await chat.SendMessageAsync(conversation.Response, "Is room 2 free at ten?", clinic.UserId)).Valid);

            // Unread count is per user: the colleague has one unread message, the one just sent to
            // them.
            Assert.Equal(1, (await chat.GetUnreadCountAsync(colleague.UserId)).Response);
            // Starting it again from the other side opens the same conversation.
            Assert.Equal(conversation.Response, (await chat.StartDirectConversationAsync(clinic.UserId, colleague.UserId)).Response);
            // The thread is read as the colleague, so IsMine reflects that reader rather than the
            // sender.
            var seen = await chat.GetConversationAsync(conversation.Response, colleague.UserId);
            Assert.True(seen.Valid, seen.GetErrorMessage());
            var first = Assert.Single(seen.Response.Messages);
            Assert.Equal(("Is room 2 free at ten?", false), (first.Body, first.IsMine));
            // Reading does not clear the unread count on its own; it drops to zero only after
            // MarkReadAsync.
            Assert.True((await chat.MarkReadAsync(conversation.Response, colleague.UserId)).Valid);
            Assert.Equal(0, (await chat.GetUnreadCountAsync(colleague.UserId)).Response);

            var reply = await chat.SendMessageAsync(conversation.Response, "Yes, it is.", colleague.UserId);
            Assert.True(reply.Valid, reply.GetErrorMessage());
            var thread = (await chat.GetConversationAsync(conversation.Response, clinic.UserId)).Response.Messages;
            // Ordering by SentAt keeps the check independent of the order in which
            // GetConversationAsync returns messages.
            Assert.Equal(["Is room 2 free at ten?", "Yes, it is."], thread.OrderBy(m => m.SentAt).Select(m => m.Body));
            // The clinic user never marked the thread read, yet the count is 1 and not 2: their
            // own first message is not counted, only the colleague's reply.
            Assert.Equal(1, (await chat.GetUnreadCountAsync(clinic.UserId)).Response);
        });
    }

    [Fact]
    public async Task Chat_refuses_outsiders_empty_messages_and_those_who_left_a_group()
    {
        var (clinic, colleague) = await ClinicWithColleagueAsync("J15 Chat Rules");
        var stranger = await server.CreateClinicAsync("J15 Other Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var chat = sp.GetRequiredService<IChatService>();
            // The stranger belongs to another clinic, so a direct conversation with them is
            // refused.
            Assert.False((await chat.StartDirectConversationAsync(stranger.UserId, clinic.UserId)).Valid);
            // A direct conversation with oneself is refused as well.
            Assert.False((await chat.StartDirectConversationAsync(clinic.UserId, clinic.UserId)).Valid);
            // Without a user id the conversation list is refused rather than returned empty.
            Assert.False((await chat.GetConversationsAsync()).Valid);
            // A group name made only of whitespace is rejected, like the whitespace-only message
            // body below.
            Assert.False((await chat.CreateGroupAsync(" ", [colleague.UserId], clinic.UserId)).Valid);

            var group = await chat.CreateGroupAsync("Front desk", [colleague.UserId], clinic.UserId);
            Assert.True(group.Valid, group.GetErrorMessage());
            Assert.False((await chat.SendMessageAsync(group.Response, "   ", clinic.UserId)).Valid);
            // The stranger is not a group member, so posting is refused even though the group id
            // is valid.
            Assert.False((await chat.SendMessageAsync(group.Response, "hi", stranger.UserId)).Valid);
            Assert.True((await chat.LeaveGroupAsync(group.Response, colleague.UserId)).Valid);
            // After LeaveGroupAsync the former member is refused like any outsider.
            Assert.False((await chat.SendMessageAsync(group.Response, "still here?", colleague.UserId)).Valid);
            Assert.True((await chat.SendMessageAsync(group.Response, "after you left", clinic.UserId)).Valid);
            // The message sent after the colleague left does not count as unread for them, so
            // leaving also stops delivery.
            Assert.Equal(0, (await chat.GetUnreadCountAsync(colleague.UserId)).Response);
        });
        // Another clinic's scope does not see the conversation.
        await server.InTenantAsync(stranger.TenantId, async sp =>
            Assert.Empty((await sp.GetRequiredService<IChatService>().GetConversationsAsync(clinic.UserId)).Response));
    }

    /// <summary>A clinic and a second account that joined it through an invitation link.</summary>
    private async Task<(ClinicSession Clinic, ClinicSession Colleague)> ClinicWithColleagueAsync(string name)
    {
        // The colleague starts with a clinic of their own, so they are a member of two tenants
        // once they join this one.
        var clinic = await server.CreateClinicAsync(name);
        var colleague = await server.CreateClinicAsync(name + " Colleague");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var invitations = sp.GetRequiredService<ITenantInvitationService>();
            // A link invitation is created by the clinic user, and its Token is what the colleague
            // later presents.
            var invitation = await invitations.CreateAsync(new TenantInvitationCreateDto { Channel = InvitationChannel.Link, Culture = "en" }, clinic.UserId);
            Assert.True(invitation.Valid, invitation.GetErrorMessage());
            // Accepting the link as the colleague's user adds them to the clinic's tenant, which
            // the chat tests rely on.
            var accepted = await invitations.AcceptLinkAsync(invitation.Response.Token!, colleague.UserId);
            Assert.True(accepted.Valid, accepted.GetErrorMessage());
        });
        return (clinic, colleague);
    }
}
