/*
 * Adjusts an EF Core model for PostgreSQL. Apply fixes two relationships and one optional column,
 * renames tables after the contexts' DbSet properties, then walks the entity types present at that
 * point to set date-time column types and converters and to rewrite bracket-quoted index filters.
 * Four string properties are made citext last, which replaces any column type they had earlier.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ValmeRex.Data.Models;

namespace ValmeRex.Data.DbContext;

internal static class PostgreSqlModelConfiguration
{
    public static void Apply(ModelBuilder modelBuilder)
    {
        modelBuilder.HasPostgresExtension("citext");
        modelBuilder.Entity<DrugInteraction>(entity =>
        {
            entity.HasOne(item => item.Medication1)
                .WithMany()
                .HasForeignKey(item => item.MedicationId1)
                .OnDelete(DeleteBehavior.Cascade);

            entity.HasOne(item => item.Medication2)
                .WithMany()
                .HasForeignKey(item => item.MedicationId2)
                .OnDelete(DeleteBehavior.NoAction);
        });
        modelBuilder.Entity<Vaccine>()
            .Property(item => item.Code)
            .IsRequired(false);
        // With keepExplicitNames false, each entity type that has a DbSet property takes that
        // property's name as its table, even over an explicit name.
        ServerTableNames.Apply(modelBuilder, keepExplicitNames: false);

        // Both directions only relabel the Kind as Unspecified, so a Utc 12:00 is stored and read
        // back as 12:00.
        var utcValueConverter = new ValueConverter<DateTime, DateTime>(
            value => DateTime.SpecifyKind(value, DateTimeKind.Unspecified),
            value => DateTime.SpecifyKind(value, DateTimeKind.Unspecified));
        // Writes shift to offset zero, so 14:00+02:00 is stored as 12:00+00:00, while reads are
        // not changed.
        var offsetValueConverter = new ValueConverter<DateTimeOffset, DateTimeOffset>(
            value => value.ToUniversalTime(),
            value => value);

        foreach (var entityType in modelBuilder.Model.GetEntityTypes())
        {
            foreach (var property in entityType.GetProperties())
            {
                var clrType = Nullable.GetUnderlyingType(property.ClrType) ?? property.ClrType;
                if (clrType == typeof(DateTime))
                {
                    property.SetColumnType("timestamp without time zone");
                    property.SetValueConverter(utcValueConverter);
                    continue;
                }
                if (clrType == typeof(DateTimeOffset))
                {
                    property.SetColumnType("timestamp with time zone");
                    property.SetValueConverter(offsetValueConverter);
                }
            }
            foreach (var index in entityType.GetIndexes())
            {
                // Rewrites SQL Server quoting, so [IsDeleted] = 0 becomes "IsDeleted" = FALSE.
                // Brackets are replaced first so that the last Replace sees the quoted form.
                var filter = index.GetFilter();
                if (filter is not null)
                {
                    index.SetFilter(filter
                        .Replace("[", "\"")
                        .Replace("]", "\"")
                        .Replace("\"IsDeleted\" = 0", "\"IsDeleted\" = FALSE"));
                }
            }
        }

        SetCaseInsensitive<AppUser>(modelBuilder, nameof(AppUser.Username));
        SetCaseInsensitive<Tenant>(modelBuilder, nameof(Tenant.Key));
        SetCaseInsensitive<PlatformAdmin>(modelBuilder, nameof(PlatformAdmin.Username));
        SetCaseInsensitive<Role>(modelBuilder, nameof(Role.Name));
    }

    /// <summary>
    /// Does nothing, without error, when the entity type or the property is not in the model.
    /// </summary>
    private static void SetCaseInsensitive<TEntity>(ModelBuilder builder, string propertyName)
    {
        var property = builder.Model.FindEntityType(typeof(TEntity))?.FindProperty(propertyName);
        if (property is null)
        {
            return;
        }
        property.SetColumnType("citext");
    }
}
