/*
 * Names tables after the public DbSet properties of ServerDbContext and ClinicDbContext. The
 * type-to-name map is built once, on first use. Where both contexts declare a DbSet for the same
 * entity, the ServerDbContext property comes first and wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;

namespace ValmeRex.Data.DbContext;

internal static class ServerTableNames
{
    private static readonly Lazy<IReadOnlyDictionary<Type, string>> Declared = new(() =>
        typeof(ServerDbContext).GetProperties()
            .Concat(typeof(ClinicDbContext).GetProperties())
            .Where(property => property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
            .GroupBy(property => property.PropertyType.GenericTypeArguments[0])
            .ToDictionary(group => group.Key, group => group.First().Name));

    public static void Apply(ModelBuilder modelBuilder, bool keepExplicitNames)
    {
        foreach (var entityType in modelBuilder.Model.GetEntityTypes())
        {
            // When keepExplicitNames is true, a table name set explicitly is kept. Entity types
            // without a DbSet property always keep their current name.
            if (keepExplicitNames && ((Microsoft.EntityFrameworkCore.Metadata.IConventionEntityType)entityType).GetTableNameConfigurationSource() == Microsoft.EntityFrameworkCore.Metadata.ConfigurationSource.Explicit)
            {
                continue;
            }
            if (Declared.Value.TryGetValue(entityType.ClrType, out var tableName))
            {
                entityType.SetTableName(tableName);
            }
        }
    }
}
