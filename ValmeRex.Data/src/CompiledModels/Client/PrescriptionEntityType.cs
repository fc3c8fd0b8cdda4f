/*
 * Builds the EF Core compiled-model metadata for the Prescription entity, so the runtime model is
 * created from code instead of being worked out by convention at startup. Create registers the
 * entity type with its eleven scalar properties, its primary key and three single-column indexes,
 * and returns the RuntimeEntityType that the other methods receive. CreateForeignKey1,
 * CreateForeignKey2 and CreateForeignKey3 then link that type to its Examination, Medication and
 * MedicationUsage principals and attach the navigations. CreateAnnotations gives it its relational
 * table mapping. Create must run before the foreign-key methods, because they look up the
 * "ExaminationId", "MedicationId" and "MedicationUsageId" properties by name on the type it built.
 */
namespace ValmeRex.Data.CompiledModels.Client;

using System;
using System.Collections.Generic;
using System.Numerics;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.Internal;

/// <summary>
/// EntityFrameworkInternal marks this as EF Core infrastructure, which application code is not
/// meant to call directly.
/// </summary>
[EntityFrameworkInternal]
public class PrescriptionEntityType
{
    /// <summary>
    /// A null baseEntityType registers Prescription as a root type with no inheritance parent. The
    /// returned entity type is what the foreign-key and annotation methods take as their
    /// declaringEntityType or runtimeEntityType argument.
    /// </summary>
    public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
    {
        // The counts presize the entity type and must agree with what is actually added. Eleven
        // AddProperty calls, one AddKey and three AddIndex calls follow here, and the three
        // foreign keys and three dependent-side navigations come from the CreateForeignKey
        // methods.
        var runtimeEntityType = model.AddEntityType(
            "ValmeRex.Data.Models.Prescription",
            typeof(global::ValmeRex.Data.Models.Prescription),
            baseEntityType,
            propertyCount: 11,
            navigationCount: 3,
            foreignKeyCount: 3,
            unnamedIndexCount: 3,
            namedIndexCount: 0,
            keyCount: 1);

        // Id is declared on BaseEntity and read through its compiler-generated backing field,
        // because PreferField makes EF use the field rather than the property accessors. With
        // ValueGenerated.OnAdd, an Id equal to the sentinel counts as unset, so a value is
        // generated on insert. PropertySaveBehavior.Throw makes any change to the key after it has
        // been saved raise an exception.
        var id = runtimeEntityType.AddProperty(
            "Id",
            typeof(global::System.Guid),
            propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<Id>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            afterSaveBehavior: PropertySaveBehavior.Throw,
            beforeSaveBehavior: PropertySaveBehavior.Save,
            sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
            valueGenerated: ValueGenerated.OnAdd,
            propertyAccessMode: PropertyAccessMode.PreferField);

        // CreatedAt has no value generation configured here, so whatever the entity holds is
        // written as-is. A value equal to the sentinel is treated as the CLR default.
        var createdAt = runtimeEntityType.AddProperty(
            "CreatedAt",
            typeof(global::System.DateTime),
            propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            sentinel: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified),
            propertyAccessMode: PropertyAccessMode.PreferField);

        // Duration is a non-nullable int, so it always has a value. Its sentinel of 0 is what EF
        // compares against when it decides whether the property was set.
        var duration = runtimeEntityType.AddProperty(
            "Duration",
            typeof(int),
            propertyInfo: typeof(global::ValmeRex.Data.Models.Prescription).GetProperty("Duration", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::ValmeRex.Data.Models.Prescription).GetField("<Duration>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            sentinel: 0,
            propertyAccessMode: PropertyAccessMode.PreferField);

        // ExaminationId is a non-nullable Guid, which matches the required foreign key set up in
        // CreateForeignKey1.
        var examinationId = runtimeEntityType.AddProperty(
            "ExaminationId",
            typeof(global::System.Guid),
            propertyInfo: typeof(global::ValmeRex.Data.Models.Prescription).GetProperty("ExaminationId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::ValmeRex.Data.Models.Prescription).GetField("<ExaminationId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
            propertyAccessMode: PropertyAccessMode.PreferField);

        var isDeleted = runtimeEntityType.AddProperty(
            "IsDeleted",
            typeof(bool),
            propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("IsDeleted", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<IsDeleted>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            sentinel: false,
            propertyAccessMode: PropertyAccessMode.PreferField);

        // MedicationId is nullable, so a prescription can exist without a medication, and the
        // SetNull delete rule in CreateForeignKey2 has a value it can clear.
        var medicationId = runtimeEntityType.AddProperty(
            "MedicationId",
            typeof(global::System.Guid?),
            propertyInfo: typeof(global::ValmeRex.Data.Models.Prescription).GetProperty("MedicationId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::ValmeRex.Data.Models.Prescription).GetField("<MedicationId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            nullable: true,
            propertyAccessMode: PropertyAccessMode.PreferField);

        // Like MedicationId, this column is nullable so the SetNull rule in CreateForeignKey3 can
        // clear it.
        var medicationUsageId = runtimeEntityType.AddProperty(
            "MedicationUsageId",
            typeof(global::System.Guid?),
            propertyInfo: typeof(global::ValmeRex.Data.Models.Prescription).GetProperty("MedicationUsageId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::ValmeRex.Data.Models.Prescription).GetField("<MedicationUsageId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            nullable: true,
            propertyAccessMode: PropertyAccessMode.PreferField);

        var modifiedAt = runtimeEntityType.AddProperty(
            "ModifiedAt",
            typeof(global::System.DateTime?),
            propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("ModifiedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<ModifiedAt>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            nullable: true,
            propertyAccessMode: PropertyAccessMode.PreferField);

        // maxLength 500 limits the size of the Notes column, and the string may be null.
        var notes = runtimeEntityType.AddProperty(
            "Notes",
            typeof(string),
            propertyInfo: typeof(global::ValmeRex.Data.Models.Prescription).GetProperty("Notes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::ValmeRex.Data.Models.Prescription).GetField("<Notes>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            nullable: true,
            maxLength: 500,
            propertyAccessMode: PropertyAccessMode.PreferField);

        var tenantId = runtimeEntityType.AddProperty(
            "TenantId",
            typeof(global::System.Guid?),
            propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("TenantId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<TenantId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            nullable: true,
            propertyAccessMode: PropertyAccessMode.PreferField);

        // Because Version is a concurrency token, EF puts its original value in the WHERE clause
        // of UPDATE and DELETE statements. If another writer has changed the row so that no rows
        // match, SaveChanges throws DbUpdateConcurrencyException.
        var version = runtimeEntityType.AddProperty(
            "Version",
            typeof(int),
            propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("Version", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<Version>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            sentinel: 0,
            concurrencyToken: true,
            propertyAccessMode: PropertyAccessMode.PreferField);

        // The primary key is the single Id column. SetPrimaryKey promotes this key to be the
        // primary key.
        var key = runtimeEntityType.AddKey(
            new[] { id });
        runtimeEntityType.SetPrimaryKey(key);

        // Each foreign-key column gets its own unnamed index, one for each of the three
        // relationships, which matches unnamedIndexCount: 3 above.
        var index = runtimeEntityType.AddIndex(
            new[] { examinationId });

        var index0 = runtimeEntityType.AddIndex(
            new[] { medicationId });

        var index1 = runtimeEntityType.AddIndex(
            new[] { medicationUsageId });

        return runtimeEntityType;
    }

    /// <summary>
    /// The ! operators only silence nullable warnings. This method therefore relies on Create
    /// having already added ExaminationId to the declaring type, and on the principal type already
    /// having an Id property with a key on it.
    /// </summary>
    public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
    {
        // Cascade means deleting an Examination also deletes its prescriptions. required: true
        // agrees with the non-nullable ExaminationId. unique: false allows many prescriptions for
        // each examination.
        var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ExaminationId")! },
            principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
            principalEntityType,
            deleteBehavior: DeleteBehavior.Cascade,
            unique: false,
            required: true,
            requiredDependent: false,
            ownership: false);

        // This navigation sits on the dependent, so a Prescription instance exposes its
        // Examination through the Examination property's backing field.
        var examination = declaringEntityType.AddNavigation("Examination",
            runtimeForeignKey,
            onDependent: true,
            typeof(global::ValmeRex.Data.Models.Examination),
            propertyInfo: typeof(global::ValmeRex.Data.Models.Prescription).GetProperty("Examination", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::ValmeRex.Data.Models.Prescription).GetField("<Examination>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.PreferField);

        // This is the inverse collection on Examination, registered on the principal type with
        // onDependent: false. Only this relationship, of the three, gets a navigation on its
        // principal side.
        var prescriptions = principalEntityType.AddNavigation(
            "Prescriptions",
            runtimeForeignKey,
            onDependent: false,
            typeof(ICollection<global::ValmeRex.Data.Models.Prescription>),
            propertyInfo: typeof(global::ValmeRex.Data.Models.Examination).GetProperty(
                "Prescriptions", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::ValmeRex.Data.Models.Examination).GetField(
                    "<Prescriptions>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.PreferField);

        return runtimeForeignKey;
    }

    /// <summary>
    /// SetNull means deleting a Medication clears MedicationId on its prescriptions instead of
    /// deleting them. The relationship is left optional, matching the nullable column.
    /// </summary>
    public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
    {
        var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("MedicationId")! },
            principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
            principalEntityType,
            deleteBehavior: DeleteBehavior.SetNull);

        // Only the dependent side gets a navigation here, so Medication has no collection of
        // prescriptions in this model.
        var medication = declaringEntityType.AddNavigation("Medication",
            runtimeForeignKey,
            onDependent: true,
            typeof(global::ValmeRex.Data.Models.Medication),
            propertyInfo: typeof(global::ValmeRex.Data.Models.Prescription).GetProperty("Medication", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::ValmeRex.Data.Models.Prescription).GetField("<Medication>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.PreferField);

        return runtimeForeignKey;
    }

    /// <summary>
    /// This mirrors CreateForeignKey2 for MedicationUsageId: it is optional, and deleting the
    /// principal clears the column.
    /// </summary>
    public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
    {
        var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("MedicationUsageId")! },
            principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
            principalEntityType,
            deleteBehavior: DeleteBehavior.SetNull);

        // As with Medication, only Prescription gets a navigation, so the principal has no
        // inverse.
        var medicationUsage = declaringEntityType.AddNavigation("MedicationUsage",
            runtimeForeignKey,
            onDependent: true,
            typeof(global::ValmeRex.Data.Models.MedicationUsage),
            propertyInfo: typeof(global::ValmeRex.Data.Models.Prescription).GetProperty("MedicationUsage", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::ValmeRex.Data.Models.Prescription).GetField("<MedicationUsage>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.PreferField);

        return runtimeForeignKey;
    }

    /// <summary>
    /// These annotations map the entity to a table only. A null function name, SQL query, view name
    /// and view schema mean it is not backed by a function, a raw query or a view, and a null
    /// schema leaves it in the default schema.
    /// </summary>
    public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
    {
        runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
        runtimeEntityType.AddAnnotation("Relational:Schema", null);
        runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
        // The table name is set explicitly here, so renaming the CLR type would not change the
        // table that queries target.
        runtimeEntityType.AddAnnotation("Relational:TableName", "Prescriptions");
        runtimeEntityType.AddAnnotation("Relational:ViewName", null);
        runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
}
