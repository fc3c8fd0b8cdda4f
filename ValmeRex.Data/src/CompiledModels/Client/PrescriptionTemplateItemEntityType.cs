/*
 * Builds the runtime metadata Entity Framework Core uses for PrescriptionTemplateItem, so the
 * model does not have to be discovered by reflection at startup. Create registers the entity with
 * its twelve properties, a primary key on Id and three indexes. The three CreateForeignKey methods
 * then link it to Medication, MedicationUsage and PrescriptionTemplate and attach navigations.
 * CreateAnnotations maps it to a table. Create must run before the foreign key methods, because
 * they find this entity's properties by name and each principal's key on Id; a missing property or
 * key would yield null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ValmeRex.Data.CompiledModels.Client
{
    /// <summary>
    /// Stateless holder of static builder methods; every method works only on the model objects
    /// passed in.
    /// </summary>
    [EntityFrameworkInternal]
    public class PrescriptionTemplateItemEntityType
    {
        /// <summary>
        /// A null baseEntityType registers the entity with no inherited entity type. The counts
        /// passed to AddEntityType match what this class adds: 12 properties, 3 navigations
        /// declared on this entity (Items belongs to the principal), 3 foreign keys, 3 unnamed
        /// indexes and 1 key. Keep them in step when adding or removing members.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "ValmeRex.Data.Models.PrescriptionTemplateItem",
                typeof(PrescriptionTemplateItem),
                baseEntityType,
                propertyCount: 12,
                navigationCount: 3,
                foreignKeyCount: 3,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Reflection targets BaseEntity, not PrescriptionTemplateItem, because DeclaredOnly
            // finds only members declared on the named type itself. With OnAdd and the Guid.Empty
            // sentinel, EF generates an Id on insert when the property still holds Guid.Empty.
            // Throw makes a change to the key after saving fail instead of being written.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            // No generation setting is passed here. The sentinel is default(DateTime), so a new
            // entity's CreatedAt holds that value until something assigns it.
            runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // Plain int with 0 as its unset value; EF never generates it, so Duration is stored
            // exactly as assigned.
            runtimeEntityType.AddProperty(
                "Duration",
                typeof(int),
                propertyInfo: typeof(PrescriptionTemplateItem).GetProperty("Duration", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PrescriptionTemplateItem).GetField("<Duration>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: 0);

            // Shared flag from BaseEntity; false is both its default and its sentinel.
            runtimeEntityType.AddProperty(
                "IsDeleted",
                typeof(bool),
                propertyInfo: typeof(BaseEntity).GetProperty("IsDeleted", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<IsDeleted>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: false);

            // Kept in a local so the index below can be built on it. Guid.Empty is only the
            // sentinel, so nothing here forces a real medication id before saving.
            var medicationId = runtimeEntityType.AddProperty(
                "MedicationId",
                typeof(Guid),
                propertyInfo: typeof(PrescriptionTemplateItem).GetProperty("MedicationId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PrescriptionTemplateItem).GetField("<MedicationId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            // Nullable, so no sentinel is given; null is the unset value and marks an item with no
            // usage linked.
            var medicationUsageId = runtimeEntityType.AddProperty(
                "MedicationUsageId",
                typeof(Guid?),
                propertyInfo: typeof(PrescriptionTemplateItem).GetProperty("MedicationUsageId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PrescriptionTemplateItem).GetField("<MedicationUsageId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            // Nullable timestamp; null means the entity has no recorded modification.
            runtimeEntityType.AddProperty(
                "ModifiedAt",
                typeof(DateTime?),
                propertyInfo: typeof(BaseEntity).GetProperty("ModifiedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<ModifiedAt>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            // The 500 length is column metadata the relational provider can use when building the
            // schema.
            runtimeEntityType.AddProperty(
                "Notes",
                typeof(string),
                propertyInfo: typeof(PrescriptionTemplateItem).GetProperty("Notes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PrescriptionTemplateItem).GetField("<Notes>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                maxLength: 500);

            // Non-nullable key to the owning template; Guid.Empty is only the sentinel.
            var prescriptionTemplateId = runtimeEntityType.AddProperty(
                "PrescriptionTemplateId",
                typeof(Guid),
                propertyInfo: typeof(PrescriptionTemplateItem).GetProperty("PrescriptionTemplateId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PrescriptionTemplateItem).GetField("<PrescriptionTemplateId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            // Stored as assigned; EF does not maintain any ordering of items here.
            runtimeEntityType.AddProperty(
                "SortOrder",
                typeof(int),
                propertyInfo: typeof(PrescriptionTemplateItem).GetProperty("SortOrder", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PrescriptionTemplateItem).GetField("<SortOrder>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: 0);

            // Nullable, so an item can be saved without a tenant.
            runtimeEntityType.AddProperty(
                "TenantId",
                typeof(Guid?),
                propertyInfo: typeof(BaseEntity).GetProperty("TenantId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<TenantId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            // As a concurrency token, the original Version goes into the WHERE clause of UPDATE
            // and DELETE. If no row matches, for example because another save changed Version
            // first, SaveChanges raises a concurrency exception. Nothing here increments the
            // value.
            runtimeEntityType.AddProperty(
                "Version",
                typeof(int),
                propertyInfo: typeof(BaseEntity).GetProperty("Version", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BaseEntity).GetField("<Version>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                concurrencyToken: true,
                sentinel: 0);

            // The single key holds only Id, so two items may share any other values.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // One index per foreign key column, so joins and lookups from a medication, usage or
            // template to its items can use an index.
            var index = runtimeEntityType.AddIndex(
                new[] { medicationId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { medicationUsageId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { prescriptionTemplateId });

            // The returned type is what the foreign key and annotation methods below are given as
            // declaringEntityType or runtimeEntityType.
            return runtimeEntityType;
        }

        /// <summary>
        /// Required link from MedicationId to Medication.Id. Cascade means deleting a Medication
        /// also deletes its template items, in the database and among tracked entities.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("MedicationId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // The navigation sits on the dependent. eagerLoaded means queries for items load the
            // Medication without an explicit Include. The typed GetProperty overload matches only
            // a parameterless property of type Medication.
            declaringEntityType.AddNavigation("Medication",
                runtimeForeignKey,
                onDependent: true,
                typeof(Medication),
                propertyInfo: typeof(PrescriptionTemplateItem).GetProperty("Medication", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, typeof(Medication), new Type[0], null),
                fieldInfo: typeof(PrescriptionTemplateItem).GetField("<Medication>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Optional link: MedicationUsageId may be null. No deleteBehavior is passed, so
        /// AddForeignKey's default applies when a MedicationUsage is deleted.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("MedicationUsageId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                required: false);

            // Also eager-loaded; the navigation stays null when MedicationUsageId is null.
            declaringEntityType.AddNavigation("MedicationUsage",
                runtimeForeignKey,
                onDependent: true,
                typeof(MedicationUsage),
                propertyInfo: typeof(PrescriptionTemplateItem).GetProperty("MedicationUsage", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, typeof(MedicationUsage), new Type[0], null),
                fieldInfo: typeof(PrescriptionTemplateItem).GetField("<MedicationUsage>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Required link to the owning template. ClientCascade deletes items only when EF is
        /// tracking them as the template is deleted. Untracked rows rely on whatever rule the
        /// database itself enforces.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PrescriptionTemplateId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.ClientCascade,
                required: true);

            // Eager-loaded reference back to the owning template.
            declaringEntityType.AddNavigation("PrescriptionTemplate",
                runtimeForeignKey,
                onDependent: true,
                typeof(PrescriptionTemplate),
                propertyInfo: typeof(PrescriptionTemplateItem).GetProperty("PrescriptionTemplate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, typeof(PrescriptionTemplate), new Type[0], null),
                fieldInfo: typeof(PrescriptionTemplateItem).GetField("<PrescriptionTemplate>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                eagerLoaded: true);

            // Inverse collection on the principal, built over the same foreign key, so
            // PrescriptionTemplate.Items and PrescriptionTemplateItem.PrescriptionTemplate
            // describe one relationship. With eager loading on both sides EF fills in both ends of
            // the relationship as it tracks the loaded entities.
            principalEntityType.AddNavigation("Items",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<PrescriptionTemplateItem>),
                propertyInfo: typeof(PrescriptionTemplate).GetProperty("Items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, typeof(ICollection<PrescriptionTemplateItem>), new Type[0], null),
                fieldInfo: typeof(PrescriptionTemplate).GetField("<Items>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Called with the type returned by Create. The null annotations state that the entity maps
        /// to no function, schema, raw SQL query or view, so the table name alone drives SQL
        /// generation.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is given here, not derived from the class name, so renaming the class
            // leaves the mapped table unchanged.
            runtimeEntityType.AddAnnotation("Relational:TableName", "PrescriptionTemplateItems");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
