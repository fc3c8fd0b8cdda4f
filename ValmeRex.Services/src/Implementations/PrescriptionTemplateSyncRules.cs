using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// One instance serves one actor in one tenant, and the owner and role answers it caches stay in
/// force for its whole life.
/// </summary>
internal sealed class PrescriptionTemplateSyncRules
{
    private readonly ClinicDbContext _context;
    private readonly Guid _tenantId;
    private readonly Guid? _actorUserId;
    private const string NotAllowed =
        "Only a clinic administrator can change shared templates, and only the owner a personal one.";
    private readonly Dictionary<Guid, Guid?> _acceptedOwners = new();
    private bool? _isAdministrator;

    public PrescriptionTemplateSyncRules(ClinicDbContext context, Guid tenantId, Guid? actorUserId)
    {
        _context = context;
        _tenantId = tenantId;
        _actorUserId = actorUserId;
    }

    public static bool Handles(Type type) =>
        type == typeof(PrescriptionTemplate) || type == typeof(PrescriptionTemplateItem);

    // Templates are applied before their items in case an item references one.
    public static int Order(Type type) => type == typeof(PrescriptionTemplate) ? 0 : 1;

    public async Task<string?> FindRejectionAsync(
        BaseEntity? candidate, BaseEntity? current, CancellationToken cancellationToken)
    {
        // Without an actor nothing can match an owner or a role, so every change is refused.
        if (_actorUserId is null) return NotAllowed;

        // An existing template is judged by who owns it now, a new one by who owns it when imported.
        if (candidate is PrescriptionTemplate || current is PrescriptionTemplate)
        {
            var template = current as PrescriptionTemplate;
            // A change of owner must pass both checks, so making a personal template shared needs
            // its owner to also be an administrator.
            if (template is not null && !await MayChangeAsync(template.UserId, cancellationToken)) return NotAllowed;

            if (candidate is PrescriptionTemplate incoming)
            {
                if (!await MayChangeAsync(incoming.UserId, cancellationToken)) return NotAllowed;
                // The owner is recorded only after the check passes, so later items in the batch
                // are judged by the new owner.
                _acceptedOwners[incoming.Id] = incoming.UserId;
            }

            return null;
        }

        var item = (candidate as PrescriptionTemplateItem) ?? (current as PrescriptionTemplateItem);
        if (item is null) return NotAllowed;
        // An item moved between templates must also pass the check of the template it leaves.
        if (current is PrescriptionTemplateItem existing && existing.PrescriptionTemplateId != item.PrescriptionTemplateId)
        {
            var previous = await FindOwnerAsync(existing.PrescriptionTemplateId, cancellationToken);
            if (previous is null || !await MayChangeAsync(previous.Value.UserId, cancellationToken)) return NotAllowed;
        }
        var found = await FindOwnerAsync(item.PrescriptionTemplateId, cancellationToken);
        // An item whose template is not found in this tenant is refused.
        return found is not null && await MayChangeAsync(found.Value.UserId, cancellationToken)
            ? null : NotAllowed;
    }

    // A template may have been imported earlier in this same batch and not saved yet, so it is not read again.
    private async Task<(Guid? UserId, bool Found)?> FindOwnerAsync(
        Guid templateId, CancellationToken cancellationToken)
    {
        if (_acceptedOwners.TryGetValue(templateId, out var acceptedOwner))
            return (acceptedOwner, true);

        // Query filters are bypassed, so the tenant is matched here explicitly.
        var owner = await _context.PrescriptionTemplates.AsNoTracking().IgnoreQueryFilters()
            .Where(t => t.Id == templateId && t.TenantId == _tenantId)
            .Select(t => new { t.UserId })
            .ToListAsync(cancellationToken);

        // Null means no such template, while a found template with a null UserId is a shared one.
        return owner.Count > 0 ? (owner[0].UserId, true) : null;
    }

    // Nobody owns the template: only an administrator may change it.
    private async Task<bool> MayChangeAsync(Guid? owner, CancellationToken cancellationToken) =>
        owner.HasValue ? owner == _actorUserId : await IsAdministratorAsync(cancellationToken);

    private async Task<bool> IsAdministratorAsync(CancellationToken cancellationToken)
    {
        if (_isAdministrator is not null) return _isAdministrator.Value;
        // Query filters are bypassed, so the tenant and the deletion of both the role link and the
        // role are checked here.
        _isAdministrator = await _context.UserRoles.AsNoTracking().IgnoreQueryFilters()
            .AnyAsync(r => r.UserId == _actorUserId && r.TenantId == _tenantId && !r.IsDeleted
                           && r.Role != null && !r.Role.IsDeleted && r.Role.Name == "Administrator",
                cancellationToken);
        return _isAdministrator.Value;
    }
}
