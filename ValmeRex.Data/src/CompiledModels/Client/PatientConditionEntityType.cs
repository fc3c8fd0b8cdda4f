/*
 * Builds the Entity Framework Core runtime metadata for PatientCondition directly in code instead
 * of running model building. Create registers 21 scalar properties (six read from BaseEntity, the
 * rest from PatientCondition), the Id primary key and four indexes. CreateForeignKey1,
 * CreateForeignKey2 and CreateForeignKey3 link ChronicId, PatientId and RecordedByEmployeeId to a
 * principal's Id key and attach navigations. CreateAnnotations maps the type to the
 * PatientConditions table. Create must run before the foreign key methods, because they look up
 * its properties by name, and each principal type must already have a key on its Id property.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ValmeRex.Data;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ValmeRex.Data.CompiledModels.Client
{
    /// <summary>
    /// Holds only static methods that take the model or entity types as arguments, so the class
    /// keeps no state between calls.
    /// </summary>
    [EntityFrameworkInternal]
    public class PatientConditionEntityType
    {
        /// <summary>
        /// A null baseEntityType registers PatientCondition with no base type in the model. The
        /// inherited BaseEntity members are then mapped as ordinary properties of this type below.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts must agree with what is added. There are 21 AddProperty calls here and
            // one AddKey. The four AddIndex calls match unnamedIndexCount. The three foreign keys
            // and the three dependent-side navigations (Chronic, Patient, RecordedByEmployee) come
            // from the CreateForeignKey methods. The Conditions navigation belongs to Patient, so
            // it is not counted. Update these numbers whenever a member is added or removed.
            var runtimeEntityType = model.AddEntityType(
                "ValmeRex.Data.Models.PatientCondition",
                typeof(PatientCondition),
                baseEntityType,
                propertyCount: 21,
                navigationCount: 3,
                foreignKeyCount: 3,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Reflection targets BaseEntity with DeclaredOnly, because on PatientCondition that
            // flag would not find an inherited member. The backing field lets EF set Id without a
            // setter. With OnAdd, EF generates a value on insert when Id still equals its
            // sentinel. The Throw behavior raises an exception if Id changes after the entity is
            // saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            // nullable: true makes the column optional. A property added without this flag, such
            // as ConditionCode, is required.
            var abatementDate = runtimeEntityType.AddProperty(
                "AbatementDate",
                typeof(DateTime?),
                propertyInfo: typeof(PatientCondition).GetProperty("AbatementDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PatientCondition).GetField("<AbatementDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // maxLength is passed to the relational provider for sizing the column type. It is
            // also the limit EF reports for this property, here 200 characters.
            var bodySite = runtimeEntityType.AddProperty(
                "BodySite",
                typeof(string),
                propertyInfo: typeof(PatientCondition).GetProperty("BodySite", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PatientCondition).GetField("<BodySite>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 200);

            // The enum is added without nullable, so the property is required. Its sentinel is set
            // just after, not through a sentinel argument.
            var category = runtimeEntityType.AddProperty(
                "Category",
                typeof(PatientConditionCategory),
                propertyInfo: typeof(PatientCondition).GetProperty("Category", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PatientCondition).GetField("<Category>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // The sentinel is found by converting provider value 0 back through the property's
            // value conversion. EF treats a Category equal to that converted value as not set. The
            // same step follows ClinicalStatus, Severity and VerificationStatus.
            category.SetSentinelFromProviderValue(0);

            // ChronicId is optional so that CreateForeignKey1 can use SetNull. Deleting a Chronic
            // then clears this column instead of removing the condition.
            var chronicId = runtimeEntityType.AddProperty(
                "ChronicId",
                typeof(Guid?),
                propertyInfo: typeof(PatientCondition).GetProperty("ChronicId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PatientCondition).GetField("<ChronicId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // ClinicalStatus is also the last column of the composite tenant index built at the
            // end of Create.
            var clinicalStatus = runtimeEntityType.AddProperty(
                "ClinicalStatus",
                typeof(PatientConditionClinicalStatus),
                propertyInfo: typeof(PatientCondition).GetProperty("ClinicalStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PatientCondition).GetField("<ClinicalStatus>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            clinicalStatus.SetSentinelFromProviderValue(0);

            // ConditionCode and ConditionName are both required strings. Their limits are 20 and
            // 500 characters, unlike the optional BodySite and Notes.
            var conditionCode = runtimeEntityType.AddProperty(
                "ConditionCode",
                typeof(string),
                propertyInfo: typeof(PatientCondition).GetProperty("ConditionCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PatientCondition).GetField("<ConditionCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 20);

            var conditionName = runtimeEntityType.AddProperty(
                "ConditionName",
                typeof(string),
                propertyInfo: typeof(PatientCondition).GetProperty("ConditionName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PatientCondition).GetField("<ConditionName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 500);

            // CreatedAt has no value generation, so code outside this metadata must assign it. Its
            // sentinel is DateTime's default, year 1, so an unassigned value is seen as unset.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            var encounterId = runtimeEntityType.AddProperty(
                "EncounterId",
                typeof(Guid?),
                propertyInfo: typeof(PatientCondition).GetProperty("EncounterId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PatientCondition).GetField("<EncounterId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // IsDeleted comes from BaseEntity. Its sentinel is false, which is bool's default.
            var isDeleted = runtimeEntityType.AddProperty(
                "IsDeleted",
                typeof(bool),
                propertyInfo: typeof(BaseEntity).GetProperty("IsDeleted", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<IsDeleted>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            // ModifiedAt is nullable, so a row that has never been modified can keep it empty.
            var modifiedAt = runtimeEntityType.AddProperty(
                "ModifiedAt",
                typeof(DateTime?),
                propertyInfo: typeof(BaseEntity).GetProperty("ModifiedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<ModifiedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Notes is optional, with the largest limit in this type at 2000 characters.
            var notes = runtimeEntityType.AddProperty(
                "Notes",
                typeof(string),
                propertyInfo: typeof(PatientCondition).GetProperty("Notes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PatientCondition).GetField("<Notes>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 2000);

            var onsetDate = runtimeEntityType.AddProperty(
                "OnsetDate",
                typeof(DateTime?),
                propertyInfo: typeof(PatientCondition).GetProperty("OnsetDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PatientCondition).GetField("<OnsetDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // PatientId is a non-nullable Guid. CreateForeignKey2 marks its relationship as
            // required with cascade delete, so every condition must belong to a patient.
            var patientId = runtimeEntityType.AddProperty(
                "PatientId",
                typeof(Guid),
                propertyInfo: typeof(PatientCondition).GetProperty("PatientId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PatientCondition).GetField("<PatientId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            // RecordedByEmployeeId is nullable, which matches the SetNull delete behavior set in
            // CreateForeignKey3.
            var recordedByEmployeeId = runtimeEntityType.AddProperty(
                "RecordedByEmployeeId",
                typeof(Guid?),
                propertyInfo: typeof(PatientCondition).GetProperty("RecordedByEmployeeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PatientCondition).GetField("<RecordedByEmployeeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // RecordedDate is required and has no value generation. Its sentinel is DateTime's
            // default, as with CreatedAt.
            var recordedDate = runtimeEntityType.AddProperty(
                "RecordedDate",
                typeof(DateTime),
                propertyInfo: typeof(PatientCondition).GetProperty("RecordedDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PatientCondition).GetField("<RecordedDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            var severity = runtimeEntityType.AddProperty(
                "Severity",
                typeof(ConditionSeverity),
                propertyInfo: typeof(PatientCondition).GetProperty("Severity", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PatientCondition).GetField("<Severity>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            severity.SetSentinelFromProviderValue(0);

            // TenantId is nullable and leads the composite index, so tenant-scoped lookups can use
            // that index.
            var tenantId = runtimeEntityType.AddProperty(
                "TenantId",
                typeof(Guid?),
                propertyInfo: typeof(BaseEntity).GetProperty("TenantId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<TenantId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var verificationStatus = runtimeEntityType.AddProperty(
                "VerificationStatus",
                typeof(PatientConditionVerification),
                propertyInfo: typeof(PatientCondition).GetProperty("VerificationStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PatientCondition).GetField("<VerificationStatus>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            verificationStatus.SetSentinelFromProviderValue(0);

            // As a concurrency token, the original Version is added to the WHERE clause of UPDATE
            // and DELETE statements. When no row matches, EF raises a concurrency exception. No
            // value generation is declared, so the increment must happen outside this metadata.
            var version = runtimeEntityType.AddProperty(
                "Version",
                typeof(int),
                propertyInfo: typeof(BaseEntity).GetProperty("Version", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Version>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                concurrencyToken: true,
                sentinel: 0);

            // The primary key has a single column, Id. FindKey calls on this type elsewhere rely
            // on exactly this column set.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The three single-column indexes cover the foreign key columns ChronicId, PatientId
            // and RecordedByEmployeeId. No uniqueness is requested, so duplicate values are
            // allowed.
            var index = runtimeEntityType.AddIndex(
                new[] { chronicId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { patientId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { recordedByEmployeeId });

            // Column order matters. The index can serve filters on TenantId, on TenantId plus
            // PatientId, or on all three columns, because they form leading prefixes. A filter on
            // PatientId alone relies on index0 instead.
            var index2 = runtimeEntityType.AddIndex(
                new[] { tenantId, patientId, clinicalStatus });

            return runtimeEntityType;
        }

        /// <summary>
        /// Expects the entity type returned by Create and a principal that has an Id property with
        /// a key on it. Returns the foreign key so the caller can keep building the model.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull without required: true makes the relationship optional. Deleting the
            // principal sets ChronicId to null on the dependents EF is tracking.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ChronicId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // Only the dependent-side navigation is added here, so the principal gets no
            // collection back to conditions from this relationship.
            var chronic = declaringEntityType.AddNavigation("Chronic",
                runtimeForeignKey,
                onDependent: true,
                typeof(Chronic),
                propertyInfo: typeof(PatientCondition).GetProperty("Chronic", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PatientCondition).GetField("<Chronic>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // required: true together with Cascade means that deleting a Patient also deletes its
            // PatientCondition rows. PatientId can never be null.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PatientId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // onDependent: true places the Patient reference on PatientCondition, the side that
            // holds the PatientId foreign key.
            var patient = declaringEntityType.AddNavigation("Patient",
                runtimeForeignKey,
                onDependent: true,
                typeof(Patient),
                propertyInfo: typeof(PatientCondition).GetProperty("Patient", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PatientCondition).GetField("<Patient>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // The inverse collection is added to the principal type and reflected from Patient.
            // This makes the relationship navigable from both ends, and EF can keep Conditions and
            // Patient consistent during fix-up.
            var conditions = principalEntityType.AddNavigation("Conditions",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<PatientCondition>),
                propertyInfo: typeof(Patient).GetProperty("Conditions", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Patient).GetField("<Conditions>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The RecordedByEmployee link is optional, like Chronic. Deleting the Employee clears
            // RecordedByEmployeeId on tracked conditions instead of deleting them.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("RecordedByEmployeeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // As in CreateForeignKey1, only PatientCondition gets a navigation. No inverse
            // collection is added to Employee.
            var recordedByEmployee = declaringEntityType.AddNavigation("RecordedByEmployee",
                runtimeForeignKey,
                onDependent: true,
                typeof(Employee),
                propertyInfo: typeof(PatientCondition).GetProperty("RecordedByEmployee", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PatientCondition).GetField("<RecordedByEmployee>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the PatientConditions table only. The null function, SQL query and
        /// view annotations mean it is not mapped to any of those.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the choice of schema to the database provider's default.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "PatientConditions");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
