#pragma warning disable 219, 612, 618
#nullable disable

namespace ValmeRex.Data.CompiledModels.Client
{
    /// <summary>
    /// The attribute marks the class as Entity Framework internal API, so referencing it directly
    /// from application code draws an analyzer warning.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class ClinicalRuleEntityType
    {
        /// <summary>
        /// Builds the entity type and its properties, then returns it. Properties declared on
        /// BaseEntity and NamedEntity are registered directly on this entity type alongside
        /// ClinicalRule's own members. The base entity type parameter is passed straight through to
        /// AddEntityType and defaults to null.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // propertyCount and keyCount size the entity's internal collections. They equal the 18
            // AddProperty calls and the single AddKey call below, so they should be kept in step
            // when a property or key is added or removed.
            var runtimeEntityType = model.AddEntityType(
                "ValmeRex.Data.Models.ClinicalRule",
                typeof(global::ValmeRex.Data.Models.ClinicalRule),
                baseEntityType,
                propertyCount: 18,
                keyCount: 1);

            // The reflection lookups use DeclaredOnly, so they must name the class that actually
            // declares the member, BaseEntity here; if Id moved to another class, GetProperty and
            // GetField would return null. The field name is the C# auto-property backing field,
            // and PreferField makes EF read and write that field directly, bypassing any setter
            // logic. With OnAdd, an Id still equal to its sentinel when the entity is added is
            // treated as unset and receives a generated value. AfterSave Throw makes SaveChanges
            // fail if Id is changed on an already-saved entity.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw);

            // A required string of up to 2000 characters. Never means EF does not generate it.
            // Save for both before and after saving means it is written on insert and can also be
            // changed by later updates.
            var condition = runtimeEntityType.AddProperty(
                "Condition",
                typeof(string),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetProperty("Condition", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetField("<Condition>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 2000);

            // ConditionJson is optional (null allowed) and has the largest length limit on this
            // entity, 4000 characters.
            var conditionJson = runtimeEntityType.AddProperty(
                "ConditionJson",
                typeof(string),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetProperty("ConditionJson", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetField("<ConditionJson>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 4000);

            // DateTime is a value type, so no nullable argument is needed. The sentinel is the
            // type's default, year 1 with Unspecified kind, and EF treats a CreatedAt still
            // holding it as unset. This metadata does not mark the property as generated.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTime),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified));

            // IsActive is declared on ClinicalRule itself, while IsDeleted below comes from
            // BaseEntity. Both are required booleans whose sentinel is the CLR default, false.
            var isActive = runtimeEntityType.AddProperty(
                "IsActive",
                typeof(bool),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetProperty("IsActive", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetField("<IsActive>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false);

            // IsDeleted is an ordinary required column here; this metadata attaches no filtering
            // behavior to it.
            var isDeleted = runtimeEntityType.AddProperty(
                "IsDeleted",
                typeof(bool),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("IsDeleted", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<IsDeleted>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false);

            // Message is required and limited to 1000 characters. An insert or update that leaves
            // it null will be rejected as a missing required value.
            var message = runtimeEntityType.AddProperty(
                "Message",
                typeof(string),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetProperty("Message", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetField("<Message>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 1000);

            // ModifiedAt is nullable. No sentinel is given, so null is its unset value.
            var modifiedAt = runtimeEntityType.AddProperty(
                "ModifiedAt",
                typeof(global::System.Nullable<global::System.DateTime>),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("ModifiedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<ModifiedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);

            // Name comes from NamedEntity, is required and is limited to 200 characters. No
            // value-generation or save behavior is given, so framework defaults apply.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::ValmeRex.Data.Models.NamedEntity).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.NamedEntity).GetField("<Name>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                maxLength: 200);

            // Priority is a required int whose sentinel, 0, is also the CLR default, so an
            // unassigned Priority looks the same as an explicit 0.
            var priority = runtimeEntityType.AddProperty(
                "Priority",
                typeof(int),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetProperty("Priority", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetField("<Priority>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: 0);

            // Recommendation is optional and shares the 2000-character limit used by Condition.
            var recommendation = runtimeEntityType.AddProperty(
                "Recommendation",
                typeof(string),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetProperty("Recommendation", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetField("<Recommendation>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 2000);

            // RuleType is a required enum property of type ClinicalRuleType, written on insert and
            // updatable afterwards.
            var ruleType = runtimeEntityType.AddProperty(
                "RuleType",
                typeof(global::ValmeRex.Data.Models.ClinicalRuleType),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetProperty("RuleType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetField("<RuleType>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            // The sentinel is given in its stored (provider) form, 0, rather than as an enum
            // member. EF converts it to the CLR enum type, so no named member has to exist for the
            // sentinel to be valid.
            ruleType.SetSentinelFromProviderValue(0);

            // Severity follows the same pattern as RuleType: a required ClinicalRuleSeverity enum
            // with its sentinel set from a provider value just below.
            var severity = runtimeEntityType.AddProperty(
                "Severity",
                typeof(global::ValmeRex.Data.Models.ClinicalRuleSeverity),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetProperty("Severity", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetField("<Severity>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            // As with RuleType, the sentinel is given as stored value 0 and converted to
            // ClinicalRuleSeverity.
            severity.SetSentinelFromProviderValue(0);

            // Specialty is optional and limited to 100 characters.
            var specialty = runtimeEntityType.AddProperty(
                "Specialty",
                typeof(string),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetProperty("Specialty", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetField("<Specialty>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 100);

            // SuggestedDiagnosis is optional and limited to 200 characters, the same limit as
            // Name.
            var suggestedDiagnosis = runtimeEntityType.AddProperty(
                "SuggestedDiagnosis",
                typeof(string),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetProperty("SuggestedDiagnosis", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetField("<SuggestedDiagnosis>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 200);

            // SuggestedIcdCode is optional and has the tightest limit on the entity, 20
            // characters. Longer values can be rejected where the limit is enforced, for example
            // by the database column.
            var suggestedIcdCode = runtimeEntityType.AddProperty(
                "SuggestedIcdCode",
                typeof(string),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetProperty("SuggestedIcdCode", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ClinicalRule).GetField("<SuggestedIcdCode>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 20);

            // TenantId comes from BaseEntity and is a nullable Guid, so rows can be saved without
            // it. No sentinel or value generation is configured.
            var tenantId = runtimeEntityType.AddProperty(
                "TenantId",
                typeof(global::System.Nullable<global::System.Guid>),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("TenantId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<TenantId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);

            // concurrencyToken makes EF add the originally loaded Version value to the WHERE
            // clause of UPDATE and DELETE statements. For example, if an entity is loaded with
            // Version 3 and another writer saves the row first with Version 4, the update matches
            // zero rows and SaveChanges throws DbUpdateConcurrencyException. This metadata does
            // not mark Version as generated, so the compared value is whatever the entity holds.
            var version = runtimeEntityType.AddProperty(
                "Version",
                typeof(int),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("Version", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<Version>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: true,
                sentinel: 0);

            // The only key covers Id alone, which matches keyCount: 1 above.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // AddKey only registers the key. SetPrimaryKey is what makes it the identity EF uses
            // for tracking and for the row's primary key; without this call the entity type would
            // have no primary key.
            runtimeEntityType.SetPrimaryKey(key);

            // The same instance is what CreateAnnotations expects, so its relational mapping lands
            // on this entity type.
            return runtimeEntityType;
        }

        /// <summary>
        /// Adds the relational annotations that the relational provider reads to decide which
        /// database object ClinicalRule maps to. It only adds annotations to the instance it is
        /// given and returns nothing.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name, together with the null SQL query and view name, means the
            // entity is not mapped to a table-valued function, a raw SQL query or a view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the database provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and saves for ClinicalRule target a table of this exact name. Changing the
            // string changes which table EF reads and writes.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ClinicalRule");
            // ViewName and ViewSchema stay null together, so no view mapping is involved and the
            // table mapping above is the only one.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
