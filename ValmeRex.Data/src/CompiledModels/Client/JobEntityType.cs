#pragma warning disable 219, 612

namespace ValmeRex.Data.CompiledModels.Client
{
    /// <summary>
    /// This attribute marks the class as Entity Framework Core internal API rather than a surface
    /// meant for application code.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class JobEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The propertyCount of 8 and keyCount of 1 match the eight AddProperty calls and the
            // single AddKey call below. If you add or remove a property, update these counts as
            // well. A null baseEntityType registers Job without a base type in the model, so the
            // BaseEntity and NamedEntity members are added directly on it.
            var runtimeEntityType = model.AddEntityType(
                "ValmeRex.Data.Models.Job",
                typeof(global::ValmeRex.Data.Models.Job),
                baseEntityType,
                propertyCount: 8,
                keyCount: 1);

            // Each lookup passes DeclaredOnly, so it must name the class that actually declares
            // the member. Id is declared on BaseEntity, not on Job. PreferField makes EF read and
            // write the auto-property backing field directly. Because of OnAdd, a value still
            // equal to the Guid.Empty sentinel is generated when the entity is inserted. Throw
            // makes a change to the key after saving an error.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));

            // ValueGenerated.Never means EF supplies no value for CreatedAt. An entity inserted
            // without setting it keeps DateTime.MinValue, which is also the sentinel.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTime),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified));

            // Description is declared on Job itself. It is the only string property here that
            // accepts null, and it is limited to 500 characters.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::ValmeRex.Data.Models.Job).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.Job).GetField("<Description>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 500);

            // IsDeleted gives only a sentinel of false. It keeps the defaults of non-nullable and
            // no value generation.
            var isDeleted = runtimeEntityType.AddProperty(
                "IsDeleted",
                typeof(bool),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("IsDeleted", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<IsDeleted>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: false);

            // Because ModifiedAt is a nullable DateTime with nullable set to true, a row may carry
            // no modification time.
            var modifiedAt = runtimeEntityType.AddProperty(
                "ModifiedAt",
                typeof(global::System.Nullable<global::System.DateTime>),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("ModifiedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<ModifiedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);

            // Name is declared on NamedEntity. Unlike Description it is not marked nullable, and
            // it is capped at 100 characters.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::ValmeRex.Data.Models.NamedEntity).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.NamedEntity).GetField("<Name>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                maxLength: 100);

            // TenantId is a nullable Guid, so a Job may belong to no tenant.
            var tenantId = runtimeEntityType.AddProperty(
                "TenantId",
                typeof(global::System.Nullable<global::System.Guid>),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("TenantId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<TenantId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);

            // As a concurrency token, Version's original value is added to the WHERE clause of
            // updates and deletes. If no row matches, EF raises a DbUpdateConcurrencyException.
            // Nothing in this metadata increments the value, so it changes only when it is set
            // elsewhere.
            var version = runtimeEntityType.AddProperty(
                "Version",
                typeof(int),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("Version", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<Version>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                concurrencyToken: true,
                sentinel: 0);

            // The key consists of Id alone, which is why Id is the property given OnAdd generation
            // and the Throw after-save behavior.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Marking this key as primary makes Id the identity the change tracker uses for Job
            // instances.
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // The null function, SQL query, view and view schema annotations mean Job maps only to
            // a table. A null Schema leaves the table in the database's default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Jobs is the table name that queries and updates for Job use.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Jobs");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
