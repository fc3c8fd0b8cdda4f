/*
 * Builds Entity Framework Core runtime metadata for the BloodType entity. Create registers the
 * type on the given RuntimeModel with seven scalar properties, each bound through reflection to a
 * public property and its auto-property backing field on the BaseEntity or NamedEntity base class,
 * and then makes Id the only primary key. CreateAnnotations adds relational annotations to an
 * existing RuntimeEntityType, such as the one Create returns, mapping it to the BloodTypes table
 * and to no view, function or SQL query.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace ValmeRex.Data.CompiledModels.Client
{
    /// <summary>
    /// EntityFrameworkInternal marks this class as EF Core infrastructure rather than API for
    /// application code.
    /// </summary>
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class BloodTypeEntityType
    {
        /// <summary>
        /// With baseEntityType left null, BloodType has no base entity in the model, so the members
        /// inherited from BaseEntity and NamedEntity are mapped as BloodType's own properties.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The declared counts match the calls below: seven AddProperty calls, one AddKey, no
            // unnamed indexes and no derived types.
            var runtimeEntityType = model.AddEntityType(
                "ValmeRex.Data.Models.BloodType",
                typeof(global::ValmeRex.Data.Models.BloodType),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyBag: false,
                derivedTypesCount: 0,
                propertyCount: 7,
                unnamedIndexCount: 0,
                keyCount: 1);

            // Id is kept in a variable because the key below is built from it. OnAdd generation
            // fills it on insert when it holds the sentinel value, and the Throw after-save
            // behavior makes a change to Id after saving raise an error.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));

            // CreatedAt has no value generation here, so the sentinel only tells EF which value
            // counts as not set.
            runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTime),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified));

            // IsDeleted uses false as its sentinel, which is also the default of bool.
            runtimeEntityType.AddProperty(
                "IsDeleted",
                typeof(bool),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("IsDeleted", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<IsDeleted>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: false);

            // ModifiedAt is a nullable DateTime, so it has no sentinel and null is stored as is.
            runtimeEntityType.AddProperty(
                "ModifiedAt",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("ModifiedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<ModifiedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);

            // Name is declared on NamedEntity, not BaseEntity. maxLength 10 caps its length, and
            // relational providers use it when choosing the column type.
            runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::ValmeRex.Data.Models.NamedEntity).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.NamedEntity).GetField("<Name>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                maxLength: 10);

            // TenantId is a nullable Guid, so rows may have no tenant value.
            runtimeEntityType.AddProperty(
                "TenantId",
                typeof(global::System.Guid?),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("TenantId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<TenantId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);

            // As a concurrency token, Version's original value is compared in the WHERE clause of
            // updates and deletes; if no row matches, EF reports a concurrency conflict. Nothing
            // here increments it.
            runtimeEntityType.AddProperty(
                "Version",
                typeof(int),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("Version", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<Version>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                concurrencyToken: true,
                sentinel: 0);

            // The key has the single Id property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Making this key primary is what lets EF track BloodType instances by Id.
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Null for function name, SQL query and view means the entity is read from its table
            // only; a null schema leaves the database default schema in use.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // BloodTypes is the table used for queries and saves of this entity.
            runtimeEntityType.AddAnnotation("Relational:TableName", "BloodTypes");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
