/*
 * Describes the AppUser entity to Entity Framework Core at runtime: its 16 scalar properties, its
 * primary key, three indexes, its table mapping and one optional link to an Employee. Create
 * registers the entity type with its properties, key and indexes. CreateForeignKey1 is called
 * afterwards with the principal entity type and adds the EmployeeId relationship and the Employee
 * navigation. CreateAnnotations sets the relational table name. The principal type must already
 * exist, with a key on its Id property, before CreateForeignKey1 runs, because that method looks
 * both up by name.
 */
using System;
using System.Reflection;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ValmeRex.Data.CompiledModels.Client
{
    /// <summary>
    /// The attribute marks this type as part of Entity Framework's internal surface, so it is meant
    /// to be consumed by the runtime model rather than called from application code.
    /// </summary>
    [EntityFrameworkInternal]
    public class AppUserEntityType
    {
        /// <summary>
        /// Adds AppUser to the given model and returns the new entity type. A null baseEntityType
        /// makes AppUser a root type with no discriminator.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts presize the entity's collections. 16 matches the AddProperty calls below,
            // and 2 unnamed plus 1 named index match the three AddIndex calls. The foreign key and
            // the Employee navigation are added later by CreateForeignKey1, not here.
            var runtimeEntityType = model.AddEntityType(
                "ValmeRex.Data.Models.AppUser",
                typeof(AppUser),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyBag: false,
                discriminatorValue: null,
                discriminatorProperty: null,
                propertyCount: 16,
                navigationCount: 2,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                namedIndexCount: 1,
                keyCount: 1);

            // Id is declared on BaseEntity, so reflection targets that type. OnAdd lets the key be
            // produced on insert, and Throw makes any attempt to change Id after the row is saved
            // raise an exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(ValmeRex.Data.Models.BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ValmeRex.Data.Models.BaseEntity).GetField("<Id>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // CreatedAt is required and has no valueGenerated setting, so whatever the entity
            // holds is written as is.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(ValmeRex.Data.Models.BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ValmeRex.Data.Models.BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            // DisplayName omits nullable, so it is required, and it is capped at 200 characters.
            var displayName = runtimeEntityType.AddProperty(
                "DisplayName",
                typeof(string),
                propertyInfo: typeof(AppUser).GetProperty("DisplayName", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AppUser).GetField("<DisplayName>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 200);
            // Email is the only optional string here, with the same 200-character limit as
            // DisplayName.
            var email = runtimeEntityType.AddProperty(
                "Email",
                typeof(string),
                propertyInfo: typeof(AppUser).GetProperty("Email", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AppUser).GetField("<Email>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 200);
            // EmployeeId is a nullable Guid because it backs the optional relationship that
            // CreateForeignKey1 adds. Null means the user is linked to no employee.
            var employeeId = runtimeEntityType.AddProperty(
                "EmployeeId",
                typeof(Guid?),
                propertyInfo: typeof(AppUser).GetProperty("EmployeeId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AppUser).GetField("<EmployeeId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            // Setting a sentinel of 0 means a fresh entity with no failed attempts holds the unset
            // value for this column.
            var failedLoginAttempts = runtimeEntityType.AddProperty(
                "FailedLoginAttempts",
                typeof(int),
                propertyInfo: typeof(AppUser).GetProperty("FailedLoginAttempts", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AppUser).GetField("<FailedLoginAttempts>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0);
            var isActive = runtimeEntityType.AddProperty(
                "IsActive",
                typeof(bool),
                propertyInfo: typeof(AppUser).GetProperty("IsActive", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AppUser).GetField("<IsActive>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);
            // IsDeleted comes from BaseEntity and is also read by the filter on the global
            // username index below.
            var isDeleted = runtimeEntityType.AddProperty(
                "IsDeleted",
                typeof(bool),
                propertyInfo: typeof(ValmeRex.Data.Models.BaseEntity).GetProperty("IsDeleted", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ValmeRex.Data.Models.BaseEntity).GetField("<IsDeleted>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);
            var lastLoginAt = runtimeEntityType.AddProperty(
                "LastLoginAt",
                typeof(DateTime?),
                propertyInfo: typeof(AppUser).GetProperty("LastLoginAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AppUser).GetField("<LastLoginAt>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            var lockoutEnd = runtimeEntityType.AddProperty(
                "LockoutEnd",
                typeof(DateTime?),
                propertyInfo: typeof(AppUser).GetProperty("LockoutEnd", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AppUser).GetField("<LockoutEnd>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            var modifiedAt = runtimeEntityType.AddProperty(
                "ModifiedAt",
                typeof(DateTime?),
                propertyInfo: typeof(ValmeRex.Data.Models.BaseEntity).GetProperty("ModifiedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ValmeRex.Data.Models.BaseEntity).GetField("<ModifiedAt>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            // PasswordHash is required, with room for up to 500 characters.
            var passwordHash = runtimeEntityType.AddProperty(
                "PasswordHash",
                typeof(string),
                propertyInfo: typeof(AppUser).GetProperty("PasswordHash", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AppUser).GetField("<PasswordHash>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 500);
            var sessionsRevokedAt = runtimeEntityType.AddProperty(
                "SessionsRevokedAt",
                typeof(DateTime?),
                propertyInfo: typeof(AppUser).GetProperty("SessionsRevokedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AppUser).GetField("<SessionsRevokedAt>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            // TenantId is nullable, and a null tenant is what places a user under the global
            // username index.
            var tenantId = runtimeEntityType.AddProperty(
                "TenantId",
                typeof(Guid?),
                propertyInfo: typeof(ValmeRex.Data.Models.BaseEntity).GetProperty("TenantId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ValmeRex.Data.Models.BaseEntity).GetField("<TenantId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            // Username is required and capped at 100 characters. It appears in two unique indexes
            // with different scopes.
            var username = runtimeEntityType.AddProperty(
                "Username",
                typeof(string),
                propertyInfo: typeof(AppUser).GetProperty("Username", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AppUser).GetField("<Username>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 100);
            // As a concurrency token, the original Version value goes into the WHERE clause of
            // updates and deletes. If another writer changed the row first, no row matches and EF
            // Core raises DbUpdateConcurrencyException.
            var version = runtimeEntityType.AddProperty(
                "Version",
                typeof(int),
                propertyInfo: typeof(ValmeRex.Data.Models.BaseEntity).GetProperty("Version", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ValmeRex.Data.Models.BaseEntity).GetField("<Version>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                concurrencyToken: true,
                sentinel: 0);

            // The primary key is Id alone. SetPrimaryKey must follow AddKey because it takes the
            // key object created here.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // A plain index on EmployeeId supports lookups and joins through the foreign key added
            // later.
            var index = runtimeEntityType.AddIndex(
                new[] { employeeId });

            // Usernames are unique per tenant. For example, tenant A and tenant B may each have a
            // user named "sam", but a second "sam" in tenant A is rejected.
            var index0 = runtimeEntityType.AddIndex(
                new[] { tenantId, username },
                unique: true);

            // This named index enforces username uniqueness only across rows chosen by the filter
            // on the next line.
            var index1 = runtimeEntityType.AddIndex(
                new[] { username },
                name: "IX_AppUsers_GlobalUsername",
                unique: true);
            // The filter limits the index to users with no tenant who are not soft-deleted, so a
            // deleted tenantless user's name can be taken again. The text is raw SQL with
            // bracketed column names, so renaming TenantId or IsDeleted means editing this string
            // too.
            index1.AddAnnotation("Relational:Filter", "[TenantId] IS NULL AND [IsDeleted] = 0");

            return runtimeEntityType;
        }

        /// <summary>
        /// Links AppUser.EmployeeId to the principal's Id key and returns the new foreign key.
        /// FindProperty and FindKey look both up by name, so the principal must already have been
        /// created with a key on Id.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Restrict means deleting a principal row that users still reference is not allowed to
            // cascade or clear EmployeeId, and the delete is blocked instead.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("EmployeeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Restrict);

            // The Employee navigation lives on the dependent AppUser side. Setting eagerLoaded to
            // true makes AppUser queries include the Employee automatically unless auto-includes
            // are switched off for that query.
            var employee = declaringEntityType.AddNavigation((string?)"Employee",
                runtimeForeignKey,
                onDependent: true,
                typeof(ValmeRex.Data.Models.Employee),
                typeof(ValmeRex.Data.Models.AppUser).GetProperty("Employee", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(ValmeRex.Data.Models.AppUser).GetField("<Employee>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: true);

            // The foreign key is returned to the caller, which owns the rest of the model setup.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping of AppUser to the AppUsers table in the default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function name, SQL query, view name and view schema mean the entity is read
            // from its table rather than from a function, a raw query or a view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AppUsers");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
