using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class ClinicChatDirectory : IChatDirectory
{
    private DbContext context;
    private ITenantAccessor tenantAccessor;
    public ClinicChatDirectory(DbContext context, ITenantAccessor tenantAccessor) => (this.context, this.tenantAccessor) = (context, tenantAccessor);

    public async Task<List<ChatUserDto>> GetMembersAsync(CancellationToken cancellationToken = default)
    {
        // The clinic's staff are the accounts that are members of it. With no current tenant the
        // filter passes every membership, so staff of all clinics are listed.
        var users = await context.Set<UserTenant>().AsNoTracking()
            .Where(m => !m.IsDeleted && (tenantAccessor.CurrentTenantId == null || m.MemberTenantId == tenantAccessor.CurrentTenantId))
            .Select(m => new { m.User.Id, m.User.DisplayName, m.User.Username })
            .Distinct()
            .ToListAsync(cancellationToken);

        // A blank display name is replaced with the username.
        return users.Select(u => ChatUsers.Create(u.Id, u.DisplayName, u.Username)).ToList();
    }
}
