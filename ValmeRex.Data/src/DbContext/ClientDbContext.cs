/*
 * Adapts the server EF Core context for client use by reusing the server model while ignoring the
 * sync journal, auth-session, account-email, external-login and add-on entities, plus whatever the
 * offline model marks online-only. It never assigns authoritative versions itself.
 * BeginAuthoritativeSyncApply increments a depth counter, and disposing the returned scope
 * decrements it. Supplied sync metadata is preserved only while that counter is above zero.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;
using Microsoft.EntityFrameworkCore;
using System.Threading;

namespace ValmeRex.Data.DbContext;

public class ClientDbContext : ServerDbContext
{
    /// <summary>
    /// Counts open apply scopes, and each nested call adds one.
    /// </summary>
    private int _authoritativeSyncApplyDepth;

    static ClientDbContext()
    {
        // The switch is set once per process, and only when the Mono runtime type can be resolved.
        if (Type.GetType("Mono.RuntimeStructs") != null)
        {
            AppContext.SetSwitch("Microsoft.EntityFrameworkCore.Issue31751", true);
        }
    }

    protected override bool AssignAuthoritativeVersions => false;

    /// <summary>
    /// With two nested scopes the depth is 2, disposing one leaves 1, and this stays true until
    /// both are disposed.
    /// </summary>
    protected override bool PreserveSuppliedSyncMetadata => _authoritativeSyncApplyDepth > 0;

    public IDisposable BeginAuthoritativeSyncApply()
    {
        _authoritativeSyncApplyDepth++;
        return new AuthoritativeSyncApplyScope(this);
    }

    public ClientDbContext(DbContextOptions<ClientDbContext> options, ITenantAccessor tenantAccessor)
        : base(ConvertOptions(options), tenantAccessor)
    {
    }

    /// <summary>
    /// The base constructor needs options typed for ServerDbContext, so every extension from the
    /// client options is copied into a fresh builder of that type.
    /// </summary>
    private static DbContextOptions<ServerDbContext> ConvertOptions(DbContextOptions<ClientDbContext> options)
    {
        var builder = new DbContextOptionsBuilder<ServerDbContext>();
        foreach (var extension in options.Extensions)
        {
            ((Microsoft.EntityFrameworkCore.Infrastructure.IDbContextOptionsBuilderInfrastructure)builder)
                .AddOrUpdateExtension(extension);
        }

        return builder.Options;
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        modelBuilder.Ignore<SyncChangeRecord>();
        modelBuilder.Ignore<SyncMutationReceiptRecord>();
        modelBuilder.Ignore<SyncJournalRetentionFloorRecord>();
        modelBuilder.Ignore<ClientRefreshToken>();
        modelBuilder.Ignore<WebHandoffTicket>();
        modelBuilder.Ignore<AccountEmailToken>();
        modelBuilder.Ignore<AccountEmailVerification>();
        modelBuilder.Ignore<ExternalLogin>();
        modelBuilder.Ignore<ExternalSignInCode>();
        modelBuilder.Ignore<TenantAddOn>();
        modelBuilder.Ignore<AddOnProduct>();
        modelBuilder.Entity<Employee>(entity =>
        {
            // CommissionPercent is stored through a conversion to a nullable double.
            entity.Property(e => e.CommissionPercent).HasConversion<double?>();
        });

        // Runs after the base model and the explicit ignores above.
        OfflineClientModel.IgnoreOnlineOnlyEntities(modelBuilder);
    }

    private sealed class AuthoritativeSyncApplyScope : IDisposable
    {
        private ClientDbContext? _owner;

        public AuthoritativeSyncApplyScope(ClientDbContext owner)
        {
            _owner = owner;
        }

        public void Dispose()
        {
            // Clearing the owner atomically means a second Dispose finds null and returns without
            // decrementing the depth again.
            var owner = Interlocked.Exchange(ref _owner, null);
            if (owner is null)
            {
                return;
            }

            // A depth of zero or less means more decrements than increments, so this throws
            // instead of going negative.
            if (owner._authoritativeSyncApplyDepth <= 0)
            {
                throw new InvalidOperationException("Authoritative sync apply scopes are unbalanced.");
            }

            owner._authoritativeSyncApplyDepth--;
        }
    }
}
