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
        // With no current tenant the filter passes every user, so staff of all clinics are listed.
        var users = await context.Set<User>().AsNoTracking()
            .Where(u => tenantAccessor.CurrentTenantId == null || u.TenantId == tenantAccessor.CurrentTenantId)
            .Select(u => new { u.Id, DisplayName = u.FirstName + " " + u.LastName, u.Username })
            .ToListAsync(cancellationToken);

        // Two empty name parts give " ", which Create treats as blank and replaces with the
        // username.
        return users.Select(u => ChatUsers.Create(u.Id, u.DisplayName, u.Username)).ToList();
    }
}
