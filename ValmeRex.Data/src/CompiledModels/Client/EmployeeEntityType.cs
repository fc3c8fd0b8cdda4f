/*
 * Registers the Employee entity with Entity Framework Core's runtime model: seventeen mapped
 * properties, a primary key, two indexes, an optional link to Job, and its table mapping. Create
 * builds the entity type and its scalar metadata. CreateForeignKey1 adds the JobId relationship
 * and the Job navigation. CreateAnnotations attaches the relational mapping. Both later methods
 * take the entity type that Create returns, so Create must run first, and CreateForeignKey1 also
 * needs Job's entity type with its Id key already present.
 */
using System;
using System.Reflection;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ValmeRex.Data.CompiledModels.Client
{
    /// <summary>
    /// The attribute marks this type as part of EF Core's internal surface; it only holds static
    /// setup methods and keeps no state of its own.
    /// </summary>
    [EntityFrameworkInternal]
    public class EmployeeEntityType
    {
        /// <summary>
        /// Passing a null baseEntityType registers Employee as the root of its own hierarchy. Each
        /// AddProperty result is kept in a local so the key and indexes at the end can refer to the
        /// same property objects without looking them up again by name.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts size the entity's storage up front and match what follows: 17 AddProperty
            // calls, the Job navigation and its foreign key, the JobId and UserId indexes, and the
            // Id key.
            var runtimeEntityType = model.AddEntityType(
                "ValmeRex.Data.Models.Employee",
                typeof(Employee),
                baseEntityType,
                propertyCount: 17,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id is declared on BaseEntity, and DeclaredOnly hides inherited members, so the
            // lookup has to target the declaring class rather than Employee. ValueGenerated.OnAdd
            // lets EF supply a value for new rows whose Id still equals the sentinel.
            // PropertySaveBehavior.Throw after save makes any attempt to change a persisted key
            // fail instead of being written.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"),
                unicode: null,
                maxLength: null);

            // Nullable with no length limit. Every property here uses PreferField, so EF reads and
            // writes the compiler's auto-property backing field; turning any of these into a
            // hand-written property would leave GetField returning null.
            var BranchIdsJson = runtimeEntityType.AddProperty(
                "BranchIdsJson",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("BranchIdsJson", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Employee).GetField("<BranchIdsJson>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);

            // maxLength 50 is metadata that providers and migrations use for the column size. It
            // does not trim or reject longer strings in memory.
            var Code = runtimeEntityType.AddProperty(
                "Code",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("Code", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Employee).GetField("<Code>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                unicode: null,
                maxLength: 50);

            // Precision 5 and scale 2 allow values up to 999.99. The provider type is double?, so
            // the decimal is converted to a double when written and converted back when read. A
            // null stays null in both directions.
            var CommissionPercent = runtimeEntityType.AddProperty(
                "CommissionPercent",
                typeof(decimal?),
                propertyInfo: typeof(Employee).GetProperty("CommissionPercent", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Employee).GetField("<CommissionPercent>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                precision: 5,
                scale: 2,
                providerPropertyType: typeof(double?));

            // Non-nullable, and ValueGenerated.Never means EF will not fill this in. The sentinel
            // is default(DateTime), so a row saved without setting it keeps that value.
            var CreatedAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // Same shape as Code but allows up to 200 characters.
            var Email = runtimeEntityType.AddProperty(
                "Email",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("Email", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Employee).GetField("<Email>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                unicode: null,
                maxLength: 200);

            // A nullable date, so an unset hire date is stored as null rather than a default
            // DateTime.
            var HireDate = runtimeEntityType.AddProperty(
                "HireDate",
                typeof(DateTime?),
                propertyInfo: typeof(Employee).GetProperty("HireDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Employee).GetField("<HireDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);

            // With ValueGenerated.Never, the false sentinel only records the CLR default; EF still
            // saves whatever value the entity holds.
            var IsActive = runtimeEntityType.AddProperty(
                "IsActive",
                typeof(bool),
                propertyInfo: typeof(Employee).GetProperty("IsActive", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Employee).GetField("<IsActive>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);

            var IsClinician = runtimeEntityType.AddProperty(
                "IsClinician",
                typeof(bool),
                propertyInfo: typeof(Employee).GetProperty("IsClinician", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Employee).GetField("<IsClinician>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);

            // Inherited from BaseEntity like Id and CreatedAt, so it is resolved against that
            // class.
            var IsDeleted = runtimeEntityType.AddProperty(
                "IsDeleted",
                typeof(bool),
                propertyInfo: typeof(BaseEntity).GetProperty("IsDeleted", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<IsDeleted>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);

            // Nullable Guid used as the foreign key to Job in CreateForeignKey1. Being nullable is
            // what lets that relationship use DeleteBehavior.SetNull.
            var JobId = runtimeEntityType.AddProperty(
                "JobId",
                typeof(Guid?),
                propertyInfo: typeof(Employee).GetProperty("JobId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Employee).GetField("<JobId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);

            var ModifiedAt = runtimeEntityType.AddProperty(
                "ModifiedAt",
                typeof(DateTime?),
                propertyInfo: typeof(BaseEntity).GetProperty("ModifiedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<ModifiedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);

            // Name is declared on NamedEntity, a separate class in the hierarchy, so its lookups
            // go there rather than to BaseEntity or Employee. It is the only required string here,
            // capped at 200 characters.
            var Name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(NamedEntity).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(NamedEntity).GetField("<Name>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                unicode: null,
                maxLength: 200);

            // Capped at 20 characters and optional.
            var Phone = runtimeEntityType.AddProperty(
                "Phone",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("Phone", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Employee).GetField("<Phone>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                unicode: null,
                maxLength: 20);

            // Nullable and inherited from BaseEntity, so rows may carry no tenant value at all.
            var TenantId = runtimeEntityType.AddProperty(
                "TenantId",
                typeof(Guid?),
                propertyInfo: typeof(BaseEntity).GetProperty("TenantId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<TenantId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);

            // Indexed below but given no foreign key or navigation, so nothing in this model ties
            // it to another entity.
            var UserId = runtimeEntityType.AddProperty(
                "UserId",
                typeof(Guid?),
                propertyInfo: typeof(Employee).GetProperty("UserId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Employee).GetField("<UserId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);

            // As a concurrency token, the value EF originally loaded is added to the WHERE clause
            // of updates and deletes. If another writer changed the row in the meantime, no rows
            // match and SaveChanges raises a concurrency exception. ValueGenerated.Never means EF
            // never increments it itself, so a new value has to be set before saving for the check
            // to catch later conflicts.
            var Version = runtimeEntityType.AddProperty(
                "Version",
                typeof(int),
                propertyInfo: typeof(BaseEntity).GetProperty("Version", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Version>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: true,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0);

            // The primary key is the single Id column. AddKey only creates the key, and
            // SetPrimaryKey then promotes it; without that second call the entity would have an
            // alternate key but no primary key.
            var key = runtimeEntityType.AddKey(
                new[] { Id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique, so many employees can share the same JobId, including null. This index
            // backs lookups along the Job relationship.
            var index = runtimeEntityType.AddIndex(
                new[] { JobId },
                unique: false);

            // Also non-unique, so several employee rows may reference the same UserId.
            var index0 = runtimeEntityType.AddIndex(
                new[] { UserId },
                unique: false);

            // The returned type still lacks its foreign key, navigation and annotations; the two
            // methods below add them to this same object.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links Employee.JobId to Job's primary key and adds the Job reference navigation on
        /// Employee. Both entity types must already be in the model, because the properties and key
        /// are found by name.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // FindProperty and FindKey look up by name and key columns. If Create had not
            // registered JobId, or the principal had no key on its Id property, these lookups
            // would not find them. SetNull means that when a Job is deleted, tracked employees
            // pointing at it get JobId set to null instead of being deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("JobId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // onDependent true puts the navigation on Employee, the side that holds JobId. No
            // reverse collection is added here, so this relationship can only be navigated from
            // Employee to Job.
            declaringEntityType.AddNavigation("Job",
                runtimeForeignKey,
                onDependent: true,
                typeof(Job),
                propertyInfo: typeof(Employee).GetProperty("Job", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Employee).GetField("<Job>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);

            // The foreign key is returned so the calling setup code can keep a reference to the
            // relationship just created.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping for the entity. Nulls clear the options that do not apply,
        /// leaving a plain table as the only mapping.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // No database function, raw SQL query or view backs this entity, so queries read
            // straight from the table.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the connection's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Every query and save for Employee targets the Employees table; renaming it here
            // without changing the database would break all Employee access.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Employees");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
