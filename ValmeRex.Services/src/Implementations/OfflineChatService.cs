/*
 * Chat service whose member directory lists clinic staff and then users known only from stored
 * chat participants, sharing one context.
 */
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class OfflineChatService : ChatService
{
    public OfflineChatService(DbContext context, ITenantAccessor tenantAccessor) : base(context, tenantAccessor, new OfflineChatDirectory(context, new ClinicChatDirectory(context, tenantAccessor)))
    {
    }
}
