/*
 * Describes the VisitMedicalInvestigation entity to Entity Framework Core as runtime metadata: its
 * eleven properties, primary key, two indexes, two required foreign keys with their navigations,
 * and its relational mapping. Create must run first, because it registers the entity type and the
 * properties that the foreign key methods later look up by name. Each foreign key method also
 * needs its principal entity type to already have a key on its Id property. CreateAnnotations then
 * attaches the table mapping. The counts passed to AddEntityType agree with what is added: 11
 * properties, 2 dependent-side navigations, 2 foreign keys, 2 indexes and 1 key.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage;

namespace ValmeRex.Data.CompiledModels.Client
{
    [EntityFrameworkInternal]
    public class VisitMedicalInvestigationEntityType
    {
        /// <summary>
        /// Registers the entity type under its full CLR name and adds every scalar property, the
        /// key and the indexes, then returns the type so the foreign key and annotation methods can
        /// be applied to it.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "ValmeRex.Data.Models.VisitMedicalInvestigation",
                typeof(VisitMedicalInvestigation),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyCount: 11,
                navigationCount: 2,
                complexPropertyCount: 0,
                foreignKeyCount: 2,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id is declared on BaseEntity, so both the property and its auto-property backing
            // field are looked up on that type with DeclaredOnly. The lookup relies on Id staying
            // an auto-property there. OnAdd with the empty Guid as sentinel means an entity still
            // holding Guid.Empty gets a value generated when it is added. Throw after save makes
            // any change to a stored entity's key raise an exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                typeof(BaseEntity).GetProperty("Id", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)!,
                typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            // CreatedAt is never generated by EF, so the application must assign it. Its sentinel
            // is default(DateTime), the value a new entity has before that assignment.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)!,
                typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // Non-nullable foreign key column toward the examination. The empty Guid sentinel is
            // simply the default of an unset Guid.
            var examinationId = runtimeEntityType.AddProperty(
                "ExaminationId",
                typeof(Guid),
                typeof(VisitMedicalInvestigation).GetProperty("ExaminationId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)!,
                typeof(VisitMedicalInvestigation).GetField("<ExaminationId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            // Non-nullable foreign key column used by CreateForeignKey2. Its name must stay
            // "InvestigationId" because that method finds it with FindProperty.
            var investigationId = runtimeEntityType.AddProperty(
                "InvestigationId",
                typeof(Guid),
                typeof(VisitMedicalInvestigation).GetProperty("InvestigationId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)!,
                typeof(VisitMedicalInvestigation).GetField("<InvestigationId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            // Soft-delete flag inherited from BaseEntity. Its sentinel false equals its CLR
            // default.
            var isDeleted = runtimeEntityType.AddProperty(
                "IsDeleted",
                typeof(bool),
                typeof(BaseEntity).GetProperty("IsDeleted", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)!,
                typeof(BaseEntity).GetField("<IsDeleted>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);

            // ModifiedAt is nullable, so a null value means the row has not been modified.
            var modifiedAt = runtimeEntityType.AddProperty(
                "ModifiedAt",
                typeof(DateTime?),
                typeof(BaseEntity).GetProperty("ModifiedAt", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)!,
                typeof(BaseEntity).GetField("<ModifiedAt>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null);

            // Notes is optional and capped at 1000 characters. Relational providers can use this
            // cap for the column size.
            var notes = runtimeEntityType.AddProperty(
                "Notes",
                typeof(string),
                typeof(VisitMedicalInvestigation).GetProperty("Notes", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)!,
                typeof(VisitMedicalInvestigation).GetField("<Notes>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 1000,
                sentinel: null);

            // Priority is an enum property. Its sentinel is passed as null here and set on the
            // next line.
            var priority = runtimeEntityType.AddProperty(
                "Priority",
                typeof(LabOrderPriority),
                typeof(VisitMedicalInvestigation).GetProperty("Priority", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)!,
                typeof(VisitMedicalInvestigation).GetField("<Priority>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null)!;
            // The sentinel is given as the store-side value 0, so whatever Priority value converts
            // to 0 in the database counts as the unset value.
            priority.SetSentinelFromProviderValue(0);

            // Result is optional and capped at 500 characters, half the cap on Notes.
            var result = runtimeEntityType.AddProperty(
                "Result",
                typeof(string),
                typeof(VisitMedicalInvestigation).GetProperty("Result", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)!,
                typeof(VisitMedicalInvestigation).GetField("<Result>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 500,
                sentinel: null);

            // TenantId is nullable, so rows may exist without a tenant. EF never fills it in, so
            // the application must assign it.
            var tenantId = runtimeEntityType.AddProperty(
                "TenantId",
                typeof(Guid?),
                typeof(BaseEntity).GetProperty("TenantId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)!,
                typeof(BaseEntity).GetField("<TenantId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null);

            // Version is a concurrency token. Updates and deletes compare its original value in
            // the WHERE clause, and a row changed elsewhere causes a concurrency failure. Because
            // it is never generated, the value saved is whatever the application sets.
            var version = runtimeEntityType.AddProperty(
                "Version",
                typeof(int),
                typeof(BaseEntity).GetProperty("Version", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)!,
                typeof(BaseEntity).GetField("<Version>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0);

            // The single-column primary key on Id is the only key this type declares, which
            // matches keyCount 1.
            var key = runtimeEntityType.AddKey(new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // One index on each foreign key column, so lookups by examination or by investigation
            // do not scan the table.
            var index = runtimeEntityType.AddIndex(new[] { examinationId });
            var index0 = runtimeEntityType.AddIndex(new[] { investigationId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links ExaminationId to the principal's Id key and adds navigations on both ends. The
        /// principal must be the Examination entity type, because the inverse navigation is read
        /// from typeof(Examination).
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade delete together with required means deleting an examination also deletes its
            // investigation rows. Unique false allows many rows per examination.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ExaminationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true,
                unique: false);

            // Reference navigation on the dependent side, backed by its auto-property field. It is
            // lazy-loadable and not eager-loaded, so it is filled only when loaded explicitly,
            // included, or lazily accessed.
            var examination = declaringEntityType.AddNavigation("Examination",
                runtimeForeignKey,
                onDependent: true,
                typeof(Examination),
                propertyInfo: typeof(VisitMedicalInvestigation).GetProperty("Examination", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)!,
                fieldInfo: typeof(VisitMedicalInvestigation).GetField("<Examination>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance)!,
                PropertyAccessMode.PreferField,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            // Inverse collection on Examination, registered on the principal entity type. It lets
            // an examination enumerate its VisitMedicalInvestigation rows through the same foreign
            // key.
            var investigations = principalEntityType.AddNavigation("Investigations",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<VisitMedicalInvestigation>),
                propertyInfo: typeof(Examination).GetProperty("Investigations", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)!,
                fieldInfo: typeof(Examination).GetField("<Investigations>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance)!,
                PropertyAccessMode.PreferField,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links InvestigationId to the principal MedicalInvestigation's Id key, again cascading
        /// and required with many rows per principal.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("InvestigationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true,
                unique: false);

            // Only the dependent-side navigation is added here. No collection is registered on
            // MedicalInvestigation, so this relationship can be navigated from the visit row only.
            var investigation = declaringEntityType.AddNavigation("Investigation",
                runtimeForeignKey,
                onDependent: true,
                typeof(MedicalInvestigation),
                propertyInfo: typeof(VisitMedicalInvestigation).GetProperty("Investigation", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)!,
                fieldInfo: typeof(VisitMedicalInvestigation).GetField("<Investigation>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance)!,
                PropertyAccessMode.PreferField,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to a plain table. The null function, SQL query and view annotations mean
        /// it is not backed by any of those.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Table name used for all reads and writes of this entity.
            runtimeEntityType.AddAnnotation("Relational:TableName", "VisitMedicalInvestigations");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
