/*
 * Builds the runtime Entity Framework Core metadata for the UserTenant entity, which links an
 * AppUser to a Tenant. Create must run first: it registers eight scalar properties, the primary
 * key on Id and two indexes. Both foreign-key methods then look up MemberTenantId, UserId and the
 * principal's Id by name, so they depend on those properties already existing. CreateAnnotations
 * maps the entity to the UserTenants table. The counts given to AddEntityType match what is added
 * across these methods: eight properties, two dependent-side navigations, two foreign keys, two
 * unnamed indexes and one key.
 */
namespace ValmeRex.Data.CompiledModels.Client
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class UserTenantEntityType
    {
        /// <summary>
        /// Registers the entity type on the given model and returns it so the caller can later pass
        /// it to CreateForeignKey1, CreateForeignKey2 and CreateAnnotations. The Id, MemberTenantId
        /// and UserId property handles are kept in locals because the key and index definitions at
        /// the end reuse them.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // Snapshot change tracking makes EF keep a copy of each loaded entity's original
            // values and compare against it on save, so the entity class needs no change
            // notifications. If a property, navigation, key or index is added or removed here or
            // in the foreign-key methods, the matching count must be changed to keep in step.
            var runtimeEntityType = model.AddEntityType(
                "ValmeRex.Data.Models.UserTenant",
                typeof(global::ValmeRex.Data.Models.UserTenant),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.Snapshot,
                propertyBag: false,
                propertyCount: 8,
                navigationCount: 2,
                complexPropertyCount: 0,
                foreignKeyCount: 2,
                unnamedIndexCount: 2,
                namedIndexCount: 0,
                keyCount: 1);
            // Id is declared on BaseEntity and read through its auto-property backing field
            // because of PreferField. With OnAdd and an empty-Guid sentinel, an inserted entity
            // whose Id is still Guid.Empty gets a generated value, while a non-empty Id is saved
            // as given. afterSaveBehavior Throw makes EF throw when Id is changed after the entity
            // has been saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            // ValueGenerated.Never means EF does not fill CreatedAt, so the application must set
            // it. The sentinel is DateTime's default value (year 1, Unspecified kind), which EF
            // uses to tell that the property was never set.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTime),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified));
            // IsDeleted comes from BaseEntity and uses false as its unset value; nothing in this
            // file filters queries on it.
            runtimeEntityType.AddProperty(
                "IsDeleted",
                typeof(bool),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("IsDeleted", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<IsDeleted>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: false);
            // MemberTenantId is a non-nullable Guid that CreateForeignKey1 uses as its foreign
            // key. It also appears in both indexes, so the handle is kept.
            var memberTenantId = runtimeEntityType.AddProperty(
                "MemberTenantId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::ValmeRex.Data.Models.UserTenant).GetProperty("MemberTenantId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.UserTenant).GetField("<MemberTenantId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // ModifiedAt is the only nullable timestamp, so a null value is stored as null and has
            // no sentinel.
            runtimeEntityType.AddProperty(
                "ModifiedAt",
                typeof(global::System.Nullable<global::System.DateTime>),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("ModifiedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<ModifiedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            // TenantId is a nullable Guid from BaseEntity and is separate from MemberTenantId. No
            // key, index or foreign key in this file uses it.
            runtimeEntityType.AddProperty(
                "TenantId",
                typeof(global::System.Nullable<global::System.Guid>),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("TenantId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<TenantId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            // UserId is the foreign key used by CreateForeignKey2 and the leading column of the
            // unique index, so its handle is kept.
            var userId = runtimeEntityType.AddProperty(
                "UserId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::ValmeRex.Data.Models.UserTenant).GetProperty("UserId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.UserTenant).GetField("<UserId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // As a concurrency token, Version's original value is added to the WHERE clause of
            // updates and deletes. If another writer has changed the row, no row matches and EF
            // raises a concurrency exception instead of overwriting. Because the value is never
            // generated, the application must change Version itself for this check to detect later
            // edits.
            runtimeEntityType.AddProperty(
                "Version",
                typeof(int),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("Version", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<Version>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                concurrencyToken: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: 0);
            // The primary key consists only of Id, and CreateForeignKey1 and CreateForeignKey2
            // find the principal key the same way, by the single Id property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // This non-unique index on MemberTenantId supports lookups of all links for one member
            // tenant. CreateForeignKey1 joins on this column.
            var index = runtimeEntityType.AddIndex(
                new[] { memberTenantId });
            // This unique index on (UserId, MemberTenantId) allows each user–tenant pair only
            // once. For example, a second row for (U1, T1) is rejected by the database, while (U1,
            // T2) is accepted. Its leading UserId column also serves lookups by user.
            var index0 = runtimeEntityType.AddIndex(
                new[] { userId, memberTenantId },
                unique: true);
            return runtimeEntityType;
        }

        /// <summary>
        /// Makes MemberTenantId a required foreign key to the principal's Id key and adds only the
        /// dependent-side MemberTenant navigation, so Tenant gets no inverse collection here. With
        /// Cascade, deleting a Tenant deletes its UserTenant rows. The principal must already have
        /// its Id key defined, because FindKey is given that property and its result is passed
        /// straight to AddForeignKey.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("MemberTenantId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);
            // onDependent true places the MemberTenant reference on UserTenant itself, backed by
            // the auto-property field.
            var memberTenant = declaringEntityType.AddNavigation("MemberTenant",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::ValmeRex.Data.Models.Tenant),
                propertyInfo: typeof(global::ValmeRex.Data.Models.UserTenant).GetProperty("MemberTenant", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.UserTenant).GetField("<MemberTenant>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Makes UserId a required, cascading foreign key to AppUser's Id, so deleting an AppUser
        /// removes its UserTenant rows. It also wires navigations on both sides of the
        /// relationship, unlike CreateForeignKey1.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UserId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);
            // The User reference on UserTenant is the dependent side of this relationship.
            var user = declaringEntityType.AddNavigation("User",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::ValmeRex.Data.Models.AppUser),
                propertyInfo: typeof(global::ValmeRex.Data.Models.UserTenant).GetProperty("User", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.UserTenant).GetField("<User>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            // onDependent false adds the inverse UserTenants collection to AppUser, the principal.
            // This navigation belongs to AppUser, so it is not included in this entity's
            // navigation count of two.
            var userTenants = principalEntityType.AddNavigation("UserTenants",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::ValmeRex.Data.Models.UserTenant>),
                propertyInfo: typeof(global::ValmeRex.Data.Models.AppUser).GetProperty("UserTenants", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.AppUser).GetField("<UserTenants>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping: the entity is stored in the UserTenants table. The null
        /// values leave the schema unset and map it to no view, function or SQL query, so only the
        /// table mapping applies.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "UserTenants");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
