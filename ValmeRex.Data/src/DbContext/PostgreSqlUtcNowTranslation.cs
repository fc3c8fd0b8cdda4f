/*
 * Makes EF Core translate DateTime.UtcNow in PostgreSQL queries to timezone('UTC', now()), a
 * timestamp without time zone. The options extension registers a member translator plugin in the
 * context's internal services. The plugin exposes one translator, which handles only that static
 * member and returns null for everything else so other translators can take it. The result matches
 * the column type that PostgreSqlModelConfiguration gives DateTime properties.
 */
using System.Linq.Expressions;
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace ValmeRex.Data.DbContext;

internal sealed class PostgreSqlUtcNowTranslation : IDbContextOptionsExtension
{
    private DbContextOptionsExtensionInfo? _info;

    /// <summary>
    /// The info object is created once per extension instance and then reused.
    /// </summary>
    public DbContextOptionsExtensionInfo Info => _info ??= new ExtensionInfo(this);

    public void ApplyServices(IServiceCollection services)
    {
        new EntityFrameworkRelationalServicesBuilder(services)
            .TryAdd<IMemberTranslatorPlugin, UtcNowTranslatorPlugin>();
    }

    public void Validate(IDbContextOptions options)
    {
    }

    private sealed class ExtensionInfo : DbContextOptionsExtensionInfo
    {
        public ExtensionInfo(IDbContextOptionsExtension extension) : base(extension)
        {
        }

        public override bool IsDatabaseProvider => false;

        public override string LogFragment => "UtcNowAsTimestamp ";

        /// <summary>
        /// The extension has no settings, so every instance hashes alike and any other
        /// ExtensionInfo may share the same internal service provider.
        /// </summary>
        public override int GetServiceProviderHashCode() => 0;

        public override bool ShouldUseSameServiceProvider(DbContextOptionsExtensionInfo other) =>
            other is ExtensionInfo;

        public override void PopulateDebugInfo(IDictionary<string, string> debugInfo)
        {
            debugInfo["ValmeRex:UtcNowAsTimestamp"] = "1";
        }
    }

    private sealed class UtcNowTranslatorPlugin : IMemberTranslatorPlugin
    {
        public UtcNowTranslatorPlugin(
            ISqlExpressionFactory sqlExpressionFactory,
            IRelationalTypeMappingSource typeMappingSource)
        {
            Translators = new[] { new UtcNowTranslator(sqlExpressionFactory, typeMappingSource) };
        }

        public IEnumerable<IMemberTranslator> Translators { get; }
    }

    private sealed class UtcNowTranslator : IMemberTranslator
    {
        private readonly ISqlExpressionFactory _sqlExpressionFactory;
        private readonly IRelationalTypeMappingSource _typeMappingSource;

        public UtcNowTranslator(
            ISqlExpressionFactory sqlExpressionFactory,
            IRelationalTypeMappingSource typeMappingSource)
        {
            _sqlExpressionFactory = sqlExpressionFactory;
            _typeMappingSource = typeMappingSource;
        }

        public SqlExpression? Translate(
            SqlExpression? instance,
            MemberInfo member,
            Type returnType,
            IDiagnosticsLogger<DbLoggerCategory.Query> logger)
        {
            // A non-null instance means an instance member. Any member other than DateTime.UtcNow
            // is left to other translators by returning null.
            if (instance is not null || member.DeclaringType != typeof(DateTime) || member.Name != nameof(DateTime.UtcNow))
            {
                return null;
            }

            // now() takes no arguments and yields the transaction's current time as timestamp with
            // time zone.
            var now = _sqlExpressionFactory.Function(
                "now",
                Array.Empty<SqlExpression>(),
                nullable: false,
                Array.Empty<bool>(),
                typeof(DateTimeOffset),
                _typeMappingSource.FindMapping(typeof(DateTimeOffset))!);

            // timezone('UTC', ...) turns that into the UTC wall-clock time without a zone, so
            // 14:00+02 becomes 12:00. The mappings for string, DateTimeOffset and this column type
            // are assumed to exist.
            return _sqlExpressionFactory.Function(
                "timezone",
                new[]
                {
                    _sqlExpressionFactory.Constant("UTC", _typeMappingSource.FindMapping(typeof(string))!),
                    now
                },
                nullable: false,
                new[] { false, false },
                typeof(DateTime),
                _typeMappingSource.FindMapping(typeof(DateTime), "timestamp without time zone")!);
        }
    }
}
