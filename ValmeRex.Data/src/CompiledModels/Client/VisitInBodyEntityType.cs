/*
 * Describes the VisitInBody entity to EF Core as runtime metadata. Create registers the entity
 * with its sixteen scalar properties, its primary key and one index. CreateForeignKey1 then links
 * ExaminationId to the Examination entity and adds navigations on both sides. CreateAnnotations
 * attaches the relational table mapping. CreateForeignKey1 depends on what Create leaves behind,
 * because it looks up ExaminationId by name on the declaring type and needs a key on Id on the
 * principal. Members declared on BaseEntity are bound through that base type, and the rest through
 * VisitInBody.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ValmeRex.Data.Models;
namespace ValmeRex.Data.CompiledModels.Client
{
    [EntityFrameworkInternal]
    public class VisitInBodyEntityType
    {
        /// <summary>
        /// Adds the entity type to model, fills it, and returns it. The returned type is what
        /// CreateForeignKey1 needs as its declaringEntityType, since that method finds
        /// ExaminationId on it by name.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts presize the type's collections and match what is added: sixteen
            // properties below, one key, one unnamed index, and the one foreign key and one
            // navigation that CreateForeignKey1 adds on this side. The collection navigation on
            // the principal side belongs to Examination, not to this type.
            var runtimeEntityType = model.AddEntityType(
                "ValmeRex.Data.Models.VisitInBody",
                typeof(VisitInBody),
                baseEntityType,
                propertyCount: 16,
                derivedTypesCount: 0,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 1);

            // Id is declared on BaseEntity, so reflection targets that type, because DeclaredOnly
            // would not find it on VisitInBody. ValueGenerated.OnAdd lets EF Core produce a value
            // on insert while Id still equals its sentinel. PropertySaveBehavior.Throw makes any
            // change to Id after saving raise an exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Each property is bound to its public auto-property and to that property's backing
            // field, which EF Core can read and write directly. The sentinel 0.0 is the value EF
            // Core treats as unset for these non-nullable doubles.
            runtimeEntityType.AddProperty(
                "BMI",
                typeof(double),
                propertyInfo: typeof(VisitInBody).GetProperty("BMI", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                fieldInfo: typeof(VisitInBody).GetField("<BMI>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0.0);
            runtimeEntityType.AddProperty(
                "BasalMetabolicRate",
                typeof(double),
                propertyInfo: typeof(VisitInBody).GetProperty("BasalMetabolicRate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                fieldInfo: typeof(VisitInBody).GetField("<BasalMetabolicRate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0.0);
            runtimeEntityType.AddProperty(
                "BodyFatMass",
                typeof(double),
                propertyInfo: typeof(VisitInBody).GetProperty("BodyFatMass", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                fieldInfo: typeof(VisitInBody).GetField("<BodyFatMass>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0.0);
            // CreatedAt also lives on BaseEntity. Its sentinel is year 1 with Unspecified kind,
            // which is what an untouched DateTime holds, so such a value counts as not set.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            runtimeEntityType.AddProperty(
                "DryLeanMass",
                typeof(double),
                propertyInfo: typeof(VisitInBody).GetProperty("DryLeanMass", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                fieldInfo: typeof(VisitInBody).GetField("<DryLeanMass>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0.0);
            // ExaminationId is held in a variable because the index below is built on it.
            // CreateForeignKey1 later finds the same property again by name.
            var examinationId = runtimeEntityType.AddProperty(
                "ExaminationId",
                typeof(Guid),
                propertyInfo: typeof(VisitInBody).GetProperty("ExaminationId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                fieldInfo: typeof(VisitInBody).GetField("<ExaminationId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            runtimeEntityType.AddProperty(
                "IsDeleted",
                typeof(bool),
                propertyInfo: typeof(BaseEntity).GetProperty("IsDeleted", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                fieldInfo: typeof(BaseEntity).GetField("<IsDeleted>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                sentinel: false);
            // Because ModifiedAt is a nullable DateTime, null is allowed and no sentinel is given.
            // TenantId below follows the same pattern for Guid.
            runtimeEntityType.AddProperty(
                "ModifiedAt",
                typeof(DateTime?),
                propertyInfo: typeof(BaseEntity).GetProperty("ModifiedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                fieldInfo: typeof(BaseEntity).GetField("<ModifiedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                nullable: true);
            // Notes may be null and is limited to 1000 characters, a limit relational providers
            // can apply to the column size.
            runtimeEntityType.AddProperty(
                "Notes",
                typeof(string),
                propertyInfo: typeof(VisitInBody).GetProperty("Notes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                fieldInfo: typeof(VisitInBody).GetField("<Notes>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                nullable: true,
                maxLength: 1000);
            runtimeEntityType.AddProperty(
                "PercentBodyFat",
                typeof(double),
                propertyInfo: typeof(VisitInBody).GetProperty("PercentBodyFat", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                fieldInfo: typeof(VisitInBody).GetField("<PercentBodyFat>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0.0);
            runtimeEntityType.AddProperty(
                "SkeletalMuscleMass",
                typeof(double),
                propertyInfo: typeof(VisitInBody).GetProperty("SkeletalMuscleMass", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                fieldInfo: typeof(VisitInBody).GetField("<SkeletalMuscleMass>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0.0);
            runtimeEntityType.AddProperty(
                "TenantId",
                typeof(Guid?),
                propertyInfo: typeof(BaseEntity).GetProperty("TenantId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                fieldInfo: typeof(BaseEntity).GetField("<TenantId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                nullable: true);
            runtimeEntityType.AddProperty(
                "TotalBodyWater",
                typeof(double),
                propertyInfo: typeof(VisitInBody).GetProperty("TotalBodyWater", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                fieldInfo: typeof(VisitInBody).GetField("<TotalBodyWater>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0.0);
            // Version is a concurrency token, so EF Core puts its original value in the WHERE
            // clause of updates and deletes. If the stored value has changed, no row matches and
            // SaveChanges throws DbUpdateConcurrencyException.
            runtimeEntityType.AddProperty(
                "Version",
                typeof(int),
                propertyInfo: typeof(BaseEntity).GetProperty("Version", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                fieldInfo: typeof(BaseEntity).GetField("<Version>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                concurrencyToken: true,
                sentinel: 0);
            runtimeEntityType.AddProperty(
                "VisceralFatLevel",
                typeof(double),
                propertyInfo: typeof(VisitInBody).GetProperty("VisceralFatLevel", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), 
                fieldInfo: typeof(VisitInBody).GetField("<VisceralFatLevel>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0.0);

            // The primary key is the single property Id. AddKey only creates the key, and
            // SetPrimaryKey then marks it as primary.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Unnamed index on the foreign key property ExaminationId; it backs lookups of rows by
            // examination.
            var index = runtimeEntityType.AddIndex(
                new[] { examinationId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Makes VisitInBody.ExaminationId refer to the principal's key on Id, with the principal
        /// typed as Examination by the navigations below. Both entity types must already hold these
        /// properties and that key.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // With Cascade, deleting an Examination also deletes its VisitInBody rows. With
            // required set to true, ExaminationId must always reference an existing Examination.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ExaminationId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // Reference navigation on the dependent side, VisitInBody.Examination, bound through
            // its backing field.
            declaringEntityType.AddNavigation("Examination", runtimeForeignKey, onDependent: true, typeof(Examination), propertyInfo: typeof(VisitInBody).GetProperty("Examination", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(VisitInBody).GetField("<Examination>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // Collection navigation on the principal side, Examination.VisitInBodies, typed as
            // ICollection<VisitInBody>, so one examination can hold many VisitInBody rows.
            principalEntityType.AddNavigation("VisitInBodies", runtimeForeignKey, onDependent: false, typeof(ICollection<VisitInBody>), propertyInfo: typeof(Examination).GetProperty("VisitInBodies", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(Examination).GetField("<VisitInBodies>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping: the type maps to the table VisitInBodies. The null values
        /// for schema, view, view schema, function and SQL query mean no schema is set and the type
        /// is not mapped to a view, a function or a raw query.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "VisitInBodies");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
