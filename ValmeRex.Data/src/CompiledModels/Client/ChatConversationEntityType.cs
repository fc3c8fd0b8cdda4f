/*
 * Registers the ChatConversation entity with EF Core's runtime model: ten scalar properties, a
 * primary key on Id, one composite index and the table mapping. Members declared on BaseEntity are
 * bound to BaseEntity's own PropertyInfo and FieldInfo, and ChatConversation's own members to
 * ChatConversation's. Create returns the RuntimeEntityType that CreateAnnotations then needs, so
 * Create must run first.
 */
using System;
using System.Reflection;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace ValmeRex.Data.CompiledModels.Client
{
    [EntityFrameworkInternal]
    public class ChatConversationEntityType
    {
        /// <summary>
        /// Builds the entity type in steps. The properties must exist before the key and the index,
        /// which refer to the property objects kept in locals. A null baseEntityType places the
        /// type at the root of any EF hierarchy.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The counts size the new entity type. propertyCount 10 matches the ten AddProperty
            // calls below, keyCount 1 matches the primary key, and unnamedIndexCount 1 matches the
            // TenantId/DirectKey index. Adding or removing a member means updating these numbers
            // too.
            var runtimeEntityType = model.AddEntityType(
                "ValmeRex.Data.Models.ChatConversation",
                typeof(ChatConversation),
                baseEntityType,
                propertyCount: 10,
                navigationCount: 2,
                unnamedIndexCount: 1,
                keyCount: 1);

            // Id is kept in a local for the key below. With ValueGenerated.OnAdd and a sentinel of
            // Guid.Empty, an entity inserted with Id still empty gets a generated value, while a
            // non-empty Id is saved as given. PreferField makes EF read and write the
            // auto-property's backing field directly rather than calling the property. Every
            // lookup uses DeclaredOnly, so it searches only the type named, and the trailing !
            // only silences nullable analysis if a name stops matching.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"),
                valueGenerated: ValueGenerated.OnAdd);

            // ValueGenerated.Never means nothing here fills CreatedAt. An entity saved without
            // setting it stores 0001-01-01 00:00:00, the sentinel.
            runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                valueGenerated: ValueGenerated.Never);

            // CreatedByUserId is a required Guid that is never generated, so an unset value is
            // saved as Guid.Empty.
            runtimeEntityType.AddProperty(
                "CreatedByUserId",
                typeof(Guid),
                propertyInfo: typeof(ChatConversation).GetProperty("CreatedByUserId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ChatConversation).GetField("<CreatedByUserId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"),
                valueGenerated: ValueGenerated.Never);
            // DirectKey is kept for the index below. It is optional, and maxLength 80 limits the
            // length of the column.
            var directKey = runtimeEntityType.AddProperty(
                "DirectKey",
                typeof(string),
                propertyInfo: typeof(ChatConversation).GetProperty("DirectKey", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ChatConversation).GetField("<DirectKey>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 80,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                sentinel: null);
            // IsDeleted is an ordinary required column. An entity that never sets it is stored as
            // false.
            runtimeEntityType.AddProperty(
                "IsDeleted",
                typeof(bool),
                propertyInfo: typeof(BaseEntity).GetProperty("IsDeleted", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<IsDeleted>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false);
            runtimeEntityType.AddProperty(
                "IsGroup",
                typeof(bool),
                propertyInfo: typeof(ChatConversation).GetProperty("IsGroup", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ChatConversation).GetField("<IsGroup>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false);
            // ModifiedAt is nullable, so an entity that has never been modified keeps null.
            runtimeEntityType.AddProperty(
                "ModifiedAt",
                typeof(DateTime?),
                propertyInfo: typeof(BaseEntity).GetProperty("ModifiedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<ModifiedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                sentinel: null);
            // TenantId is nullable and is kept in a local because it leads the composite index.
            var tenantId = runtimeEntityType.AddProperty(
                "TenantId",
                typeof(Guid?),
                propertyInfo: typeof(BaseEntity).GetProperty("TenantId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<TenantId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                sentinel: null);
            // Title is optional, with a maximum length of 100.
            runtimeEntityType.AddProperty(
                "Title",
                typeof(string),
                propertyInfo: typeof(ChatConversation).GetProperty("Title", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ChatConversation).GetField("<Title>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 100,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                sentinel: null);
            // As a concurrency token, Version's original value is added to the WHERE clause of
            // each UPDATE and DELETE. For example, if two contexts both load Version 3 and the
            // first saves a change to 4, the second save matches zero rows and EF raises
            // DbUpdateConcurrencyException. Nothing in this mapping generates or increments the
            // value.
            runtimeEntityType.AddProperty(
                "Version",
                typeof(int),
                propertyInfo: typeof(BaseEntity).GetProperty("Version", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<Version>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: true,
                sentinel: 0);

            // The primary key is the single Id column.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The index is non-unique because no unique flag is passed. Its column order is
            // TenantId then DirectKey, so it can serve lookups by TenantId alone or by both
            // columns, but generally not lookups by DirectKey alone.
            runtimeEntityType.AddIndex(
                new[] { tenantId, directKey });

            // The caller passes this instance on to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Maps the entity to the ChatConversations table. The null function, schema, SQL query,
        /// view and view-schema annotations mean no function, view or raw query is used and the
        /// default schema applies.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "ChatConversations");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
