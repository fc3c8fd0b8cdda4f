/*
 * Describes the IcdCode entity to Entity Framework Core as a ready-built runtime model, so the
 * model does not have to be discovered by reflection at startup. Create registers the type's
 * scalar properties with their access mode, nullability, length limits and save rules, then its
 * primary key and one unique index. CreateAnnotations takes the RuntimeEntityType that Create
 * returns and adds the relational mapping that ties it to a table. Property metadata is read from
 * two classes: inherited audit and tenant columns come from BaseEntity, and code-list columns come
 * from IcdCode.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ValmeRex.Data.Models;

namespace ValmeRex.Data.CompiledModels.Client
{
    [EntityFrameworkInternal]
    public class IcdCodeEntityType
    {
        /// <summary>
        /// Builds the entity type inside the given model and returns it so annotations can be
        /// attached afterwards; baseEntityType is passed straight through, so a null value
        /// registers IcdCode as a root type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // These capacities must match what follows: twelve AddProperty calls, one AddIndex
            // without a name and one AddKey.
            var runtimeEntityType = model.AddEntityType(
                "ValmeRex.Data.Models.IcdCode",
                typeof(IcdCode),
                baseEntityType,
                propertyCount: 12,
                unnamedIndexCount: 1,
                keyCount: 1);

            // Inherited members are looked up on BaseEntity because DeclaredOnly only finds
            // members declared on the exact type searched. FieldDuringConstruction makes EF write
            // the backing field while materialising a row and use the property otherwise. Throw
            // after save means changing the key of a saved entity raises an error instead of
            // issuing an update.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"),
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw);

            // nullable true with a 200 limit, so a missing category is stored as NULL and longer
            // text exceeds the column length.
            var category = runtimeEntityType.AddProperty(
                "Category",
                typeof(string),
                propertyInfo: typeof(IcdCode).GetProperty("Category", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(IcdCode).GetField("<Category>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction,
                nullable: true,
                maxLength: 200);

            // No nullable flag, so the code is required; limited to 20 characters, and it forms
            // the second part of the unique index below.
            var code = runtimeEntityType.AddProperty(
                "Code",
                typeof(string),
                propertyInfo: typeof(IcdCode).GetProperty("Code", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(IcdCode).GetField("<Code>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction,
                maxLength: 20);

            // The sentinel equals default(DateTime), the value EF compares against to decide
            // whether the property was left unset.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(IcdCode).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(IcdCode).GetField("<Description>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction,
                maxLength: 500);

            // Required like Code but with no maxLength, so its column length is left to the
            // provider's default for strings.
            var icdVersion = runtimeEntityType.AddProperty(
                "IcdVersion",
                typeof(string),
                propertyInfo: typeof(IcdCode).GetProperty("IcdVersion", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(IcdCode).GetField("<IcdVersion>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction);

            var isActive = runtimeEntityType.AddProperty(
                "IsActive",
                typeof(bool),
                propertyInfo: typeof(IcdCode).GetProperty("IsActive", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(IcdCode).GetField("<IsActive>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction,
                sentinel: false);

            // Declared on BaseEntity, so every entity sharing that base carries the same deleted
            // flag column.
            var isDeleted = runtimeEntityType.AddProperty(
                "IsDeleted",
                typeof(bool),
                propertyInfo: typeof(BaseEntity).GetProperty("IsDeleted", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<IsDeleted>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction,
                sentinel: false);

            var modifiedAt = runtimeEntityType.AddProperty(
                "ModifiedAt",
                typeof(DateTime?),
                propertyInfo: typeof(BaseEntity).GetProperty("ModifiedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<ModifiedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction,
                nullable: true);

            // Stored as plain text with no foreign key or navigation, so nothing in this model
            // checks that the parent exists.
            var parentCode = runtimeEntityType.AddProperty(
                "ParentCode",
                typeof(string),
                propertyInfo: typeof(IcdCode).GetProperty("ParentCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(IcdCode).GetField("<ParentCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction,
                nullable: true);

            // Nullable, so a row may belong to no tenant; it leads the unique index, so lookups
            // filtered by tenant can use it.
            var tenantId = runtimeEntityType.AddProperty(
                "TenantId",
                typeof(Guid?),
                propertyInfo: typeof(BaseEntity).GetProperty("TenantId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<TenantId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction,
                nullable: true);

            // As a concurrency token, its value at load time is added to the WHERE clause of
            // updates and deletes; if another writer changed the row, no row matches and EF raises
            // a concurrency exception.
            var version = runtimeEntityType.AddProperty(
                "Version",
                typeof(int),
                propertyInfo: typeof(BaseEntity).GetProperty("Version", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Version>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction,
                concurrencyToken: true,
                sentinel: 0);

            // The key holds only Id, so Id alone identifies a row and is what EF uses to track
            // entities.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Unique across the pair in this order, so the same code can appear once per tenant;
            // for example two tenants may each hold a given code, but one tenant cannot hold it
            // twice.
            var index2 = runtimeEntityType.AddIndex(
                new[] { tenantId, code },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Applies the relational mapping separately from Create, so it needs the entity type
        /// Create returned.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, query and view annotations mean the type is read from and written to
            // a table, not a function, raw SQL query or view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows go to the IcdCodes table; the null schema leaves it in the database's default
            // schema.
            runtimeEntityType.AddAnnotation("Relational:TableName", "IcdCodes");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
