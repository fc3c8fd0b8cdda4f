/*
 * Creates the client refresh-token and web handoff-ticket tables, each with its indexes, on SQL
 * Server databases, and does nothing for any other provider. Both creations run in one raw SQL
 * batch, and each table is guarded by an existence check, so calling this repeatedly leaves
 * existing tables and their data untouched.
 */
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Data.DbContext;

public static class AuthSessionSchemaBootstrapper
{
    public static async Task EnsureAsync(
        ServerDbContext context,
        CancellationToken cancellationToken = default)
    {
        // A null provider name becomes an empty string, which fails the check below and causes an
        // early return.
        var provider = context.Database.ProviderName ?? string.Empty;
        // The match is a case-insensitive substring test, so any provider name that contains
        // SqlServer passes.
        if (!provider.Contains("SqlServer", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // Each table's index statements sit inside the same BEGIN block as its CREATE TABLE, so if
        // the table already exists, neither the table nor its indexes are created or changed. The
        // unique indexes on TokenHash and TicketHash reject a second row with the same hash, and
        // the other indexes serve lookups by token family and by user with tenant.
        await context.Database.ExecuteSqlRawAsync(
            """
            IF OBJECT_ID(N'[dbo].[ClientRefreshTokens]', N'U') IS NULL
            BEGIN
                CREATE TABLE [dbo].[ClientRefreshTokens]
                (
                    [Id] uniqueidentifier NOT NULL CONSTRAINT [PK_ClientRefreshTokens] PRIMARY KEY,
                    [FamilyId] uniqueidentifier NOT NULL,
                    [UserId] uniqueidentifier NOT NULL,
                    [TenantId] uniqueidentifier NOT NULL,
                    [TokenHash] nvarchar(64) NOT NULL,
                    [DeviceId] nvarchar(200) NULL,
                    [CreatedAt] datetime2 NOT NULL,
                    [ExpiresAt] datetime2 NOT NULL,
                    [LastValidatedAt] datetime2 NOT NULL,
                    [ConsumedAt] datetime2 NULL,
                    [RevokedAt] datetime2 NULL,
                    [PreviousTokenId] uniqueidentifier NULL,
                    [ReplacedByTokenId] uniqueidentifier NULL,
                    [RevocationReason] nvarchar(200) NULL
                );
                CREATE UNIQUE INDEX [IX_ClientRefreshTokens_TokenHash] ON [dbo].[ClientRefreshTokens]([TokenHash]);
                CREATE INDEX [IX_ClientRefreshTokens_FamilyId] ON [dbo].[ClientRefreshTokens]([FamilyId]);
                CREATE INDEX [IX_ClientRefreshTokens_UserId_TenantId] ON [dbo].[ClientRefreshTokens]([UserId], [TenantId]);
            END

            IF OBJECT_ID(N'[dbo].[WebHandoffTickets]', N'U') IS NULL
            BEGIN
                CREATE TABLE [dbo].[WebHandoffTickets]
                (
                    [Id] uniqueidentifier NOT NULL CONSTRAINT [PK_WebHandoffTickets] PRIMARY KEY,
                    [UserId] uniqueidentifier NOT NULL,
                    [TenantId] uniqueidentifier NOT NULL,
                    [TicketHash] nvarchar(64) NOT NULL,
                    [ReturnPath] nvarchar(2048) NOT NULL,
                    [CreatedAt] datetime2 NOT NULL,
                    [ExpiresAt] datetime2 NOT NULL,
                    [RedeemedAt] datetime2 NULL
                );
                CREATE UNIQUE INDEX [IX_WebHandoffTickets_TicketHash] ON [dbo].[WebHandoffTickets]([TicketHash]);
                CREATE INDEX [IX_WebHandoffTickets_UserId_TenantId] ON [dbo].[WebHandoffTickets]([UserId], [TenantId]);
            END
            """,
            cancellationToken);
    }
}
