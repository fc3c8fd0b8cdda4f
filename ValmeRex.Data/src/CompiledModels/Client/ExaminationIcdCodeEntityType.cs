/*
 * Describes the ExaminationIcdCode entity to Entity Framework Core as fixed runtime metadata: a
 * link row joining one Examination to one IcdCode, with a primary flag, notes and the shared
 * audit, tenant and version columns. Create registers the entity type with its ten properties, an
 * Id primary key and one index per link column. CreateForeignKey1 and CreateForeignKey2 then hang
 * the two required, cascading relationships and their navigations off those properties, and
 * CreateAnnotations maps the type to its table. Create has to run before either foreign-key
 * method, because they look up ExaminationId and IcdCodeId by name and assume both exist.
 */
#pragma warning disable 219, 612, 618
#nullable enable

namespace ValmeRex.Data.CompiledModels.Client
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class ExaminationIcdCodeEntityType
    {
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts given here match what the later calls add to this type: ten properties,
            // one key, two unnamed indexes, two foreign keys and two navigations (Examination and
            // IcdCode). The IcdCodes collection is added to Examination, not here. Adding or
            // removing a member elsewhere means updating the matching count.
            var runtimeEntityType = model.AddEntityType(
                "ValmeRex.Data.Models.ExaminationIcdCode",
                typeof(global::ValmeRex.Data.Models.ExaminationIcdCode),
                baseEntityType,
                propertyCount: 10,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id is declared on BaseEntity, so both the property and its auto-property backing
            // field are looked up on that type with DeclaredOnly. OnAdd means EF supplies a key on
            // insert while Id still holds the sentinel. Throw makes any change to Id after the row
            // is saved fail.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));

            // CreatedAt is never generated by EF, so the caller has to set it before saving.
            // Otherwise the sentinel DateTime is written as is.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTime),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified));

            // This is the foreign-key column used by CreateForeignKey1. It is a non-nullable Guid
            // and is never generated, which fits the required relationship: the caller sets it
            // directly or EF fixes it up from the Examination navigation.
            var examinationId = runtimeEntityType.AddProperty(
                "ExaminationId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ExaminationIcdCode).GetProperty("ExaminationId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::ValmeRex.Data.Models.ExaminationIcdCode).GetField("<ExaminationId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));

            // This is the foreign-key column used by CreateForeignKey2, with the same
            // non-nullable, never-generated rules as ExaminationId.
            var icdCodeId = runtimeEntityType.AddProperty(
                "IcdCodeId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ExaminationIcdCode).GetProperty("IcdCodeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::ValmeRex.Data.Models.ExaminationIcdCode).GetField("<IcdCodeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));

            // IsDeleted is a plain stored flag inherited from BaseEntity. Nothing in this mapping
            // filters rows on it.
            runtimeEntityType.AddProperty(
                "IsDeleted",
                typeof(bool),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("IsDeleted", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<IsDeleted>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: false);

            runtimeEntityType.AddProperty(
                "IsPrimary",
                typeof(bool),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ExaminationIcdCode).GetProperty("IsPrimary", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::ValmeRex.Data.Models.ExaminationIcdCode).GetField("<IsPrimary>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: false);

            // ModifiedAt is nullable, so a row that has never been modified can keep null here.
            runtimeEntityType.AddProperty(
                "ModifiedAt",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("ModifiedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<ModifiedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);

            // Notes is optional free text and may be null.
            runtimeEntityType.AddProperty(
                "Notes",
                typeof(string),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ExaminationIcdCode).GetProperty("Notes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::ValmeRex.Data.Models.ExaminationIcdCode).GetField("<Notes>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);

            // TenantId is a nullable Guid, so the mapping allows rows that belong to no tenant.
            runtimeEntityType.AddProperty(
                "TenantId",
                typeof(global::System.Guid?),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("TenantId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<TenantId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);

            // Version is a concurrency token, so EF adds its original value to the WHERE clause of
            // each UPDATE and DELETE. Example: two contexts load Version 3, and the first saves
            // and sets it to 4. The second then saves with WHERE Version = 3, matches zero rows
            // and throws a concurrency exception. It has no value generation, so the application
            // must increment it itself.
            runtimeEntityType.AddProperty(
                "Version",
                typeof(int),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("Version", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<Version>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: false,
                concurrencyToken: true,
                sentinel: 0);

            // The key is built from the Id property object captured above and is then made
            // primary. Principal lookups of the form FindKey on Id, like those in the foreign-key
            // methods below, depend on such a key existing.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // One single-column index per link column lets the table be searched by examination or
            // by code without scanning. Both are unnamed, so the relational layer chooses their
            // names.
            var index = runtimeEntityType.AddIndex(
                new[] { examinationId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { icdCodeId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links ExaminationId to the principal's Id key. Required means every link row must
        /// reference an Examination, and Cascade means deleting that Examination also deletes its
        /// link rows. The null-forgiving lookups assume Create has already run for this type and
        /// that the principal has an Id key.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ExaminationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            // The reference navigation on the dependent side lets code reach the owning
            // Examination from a link row.
            var examination = declaringEntityType.AddNavigation("Examination",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::ValmeRex.Data.Models.Examination),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ExaminationIcdCode).GetProperty("Examination", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ExaminationIcdCode).GetField("<Examination>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // The inverse collection is added to the principal Examination, so
            // Examination.IcdCodes lists its link rows. It is typed as ICollection of
            // ExaminationIcdCode, not of IcdCode, so callers go through the link entity to reach
            // the codes.
            var icdCodes = principalEntityType.AddNavigation("IcdCodes",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::ValmeRex.Data.Models.ExaminationIcdCode>),
                propertyInfo: typeof(global::ValmeRex.Data.Models.Examination).GetProperty("IcdCodes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.Examination).GetField("<IcdCodes>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// This works like CreateForeignKey1 for IcdCodeId: a required, cascading reference to the
        /// principal's Id key. Deleting an IcdCode therefore removes every link row that uses it.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("IcdCodeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            // Only the dependent-side navigation is added here, so this relationship gives IcdCode
            // no collection back to its link rows.
            var icdCode = declaringEntityType.AddNavigation("IcdCode",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::ValmeRex.Data.Models.IcdCode),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ExaminationIcdCode).GetProperty("IcdCode", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ExaminationIcdCode).GetField("<IcdCode>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping for this type. Only TableName has a value. The schema is
        /// null, so the provider's default schema applies, and the function, SQL query and view
        /// entries are null, so the type maps to the ExaminationIcdCode table alone.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "ExaminationIcdCode");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
