/*
 * Builds the Entity Framework Core runtime metadata for ChatParticipant from explicit calls rather
 * than from the entity classes alone. Create registers the entity type with its eleven scalar
 * properties, its primary key and two indexes, and returns it. CreateForeignKey1 then links that
 * type to its conversation type through ConversationId and adds a navigation on each side.
 * CreateAnnotations maps the type to the ChatParticipants table. CreateForeignKey1 finds
 * properties and keys by name, so it only works after Create has run for this type and after the
 * principal type already has its Id key.
 */
namespace ValmeRex.Data.CompiledModels.Client
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class ChatParticipantEntityType
    {
        /// <summary>
        /// Adds ChatParticipant to the given model and returns the new entity type so it can be
        /// passed on as the declaring type and annotation target. Each AddProperty passes both the
        /// public property and its auto-property backing field, and PreferField makes EF read and
        /// write that field directly when it materializes and tracks entities.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // These counts match what is added to this type: the 11 properties below, one key and
            // two indexes, plus the one foreign key and the one navigation (Conversation) that
            // CreateForeignKey1 adds on this side. Participants is added to the principal type and
            // is not counted here. Keep each count in step when a member is added or removed.
            var runtimeEntityType = model.AddEntityType(
                "ValmeRex.Data.Models.ChatParticipant",
                typeof(global::ValmeRex.Data.Models.ChatParticipant),
                baseEntityType,
                propertyCount: 11,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id is declared on BaseEntity, and DeclaredOnly limits both reflection lookups to
            // that exact class, so moving a property between BaseEntity and ChatParticipant means
            // changing the type in its lookup, or the lookup returns null. Id is generated on add.
            // With afterSaveBehavior Throw, EF raises an error if the key of an already saved
            // entity is changed.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));

            // ConversationId is the foreign key column used by CreateForeignKey1 and by both
            // indexes. EF never generates it, so it comes either from code or from relationship
            // fixup when Conversation is assigned. It is non-nullable, which matches the required
            // relationship.
            var conversationId = runtimeEntityType.AddProperty(
                "ConversationId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ChatParticipant).GetProperty("ConversationId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ChatParticipant).GetField("<ConversationId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));

            // CreatedAt comes from BaseEntity and is never generated by EF, so whatever value the
            // field holds when the entity is added is the value that is saved. Its sentinel is the
            // DateTime default, year 1 with Unspecified kind.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTime),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified));

            // DisplayName is required and limited to 200 characters. Being a string, it has no
            // sentinel, unlike the value-type properties here.
            var displayName = runtimeEntityType.AddProperty(
                "DisplayName",
                typeof(string),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ChatParticipant).GetProperty("DisplayName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ChatParticipant).GetField("<DisplayName>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                maxLength: 200,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // IsDeleted is a required boolean from BaseEntity, with false, the bool default, as
            // its sentinel.
            var isDeleted = runtimeEntityType.AddProperty(
                "IsDeleted",
                typeof(bool),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("IsDeleted", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<IsDeleted>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: false);

            // LastReadAt and LeftAt are nullable DateTime values with no sentinel, so a
            // participant can be stored with either or both left null.
            var lastReadAt = runtimeEntityType.AddProperty(
                "LastReadAt",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ChatParticipant).GetProperty("LastReadAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ChatParticipant).GetField("<LastReadAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            var leftAt = runtimeEntityType.AddProperty(
                "LeftAt",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ChatParticipant).GetProperty("LeftAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ChatParticipant).GetField("<LeftAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // ModifiedAt is nullable and not generated by EF, so it stays null unless code assigns
            // it.
            var modifiedAt = runtimeEntityType.AddProperty(
                "ModifiedAt",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("ModifiedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<ModifiedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // TenantId is a nullable Guid on BaseEntity, so a participant row can be saved without
            // a tenant. No key or index on this type includes it.
            var tenantId = runtimeEntityType.AddProperty(
                "TenantId",
                typeof(global::System.Guid?),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("TenantId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<TenantId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // UserId is required and never generated, and it is the leading column of the
            // composite index built below.
            var userId = runtimeEntityType.AddProperty(
                "UserId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ChatParticipant).GetProperty("UserId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ChatParticipant).GetField("<UserId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));

            // Version is a concurrency token, so EF puts its original value into the WHERE clause
            // of UPDATE and DELETE commands and throws DbUpdateConcurrencyException when no row
            // matches. EF never generates it, so it changes only when code writes a new number
            // before saving. For example, an entity read with 3 and saved with 4 updates the row
            // only if the row still holds 3.
            var version = runtimeEntityType.AddProperty(
                "Version",
                typeof(int),
                propertyInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetProperty("Version", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.BaseEntity).GetField("<Version>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: 0);

            // The primary key is the single Id property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Marking this key as primary is what later lets CreateForeignKey1 on other types find
            // it by its Id property list.
            runtimeEntityType.SetPrimaryKey(key);

            // This single-column index on ConversationId serves lookups by conversation alone. The
            // composite index below cannot do that, because its leading column is UserId. It is
            // not marked unique.
            var index = runtimeEntityType.AddIndex(
                new[] { conversationId });

            // The composite index puts UserId first, so it serves lookups by UserId alone or by
            // UserId and ConversationId together, for example finding one user's row in one
            // conversation. It is not marked unique, so nothing in this metadata prevents the same
            // pair from being stored twice.
            var index0 = runtimeEntityType.AddIndex(
                new[] { userId, conversationId });

            return runtimeEntityType;
        }
        /// <summary>
        /// Builds the required many-to-one link from ChatParticipant.ConversationId to the
        /// principal type's Id key, then registers both navigations on that one foreign key and
        /// returns it. The principal's Id key must already exist, or FindKey returns null and the
        /// foreign key cannot be built.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // DeleteBehavior.Cascade means deleting a conversation also deletes its participants.
            // With required set to true, a participant must always have a conversation.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ConversationId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            // Conversation is the reference navigation on the dependent side (onDependent true).
            // It is backed by its auto-property field on ChatParticipant.
            var conversation = declaringEntityType.AddNavigation("Conversation",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::ValmeRex.Data.Models.ChatConversation),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ChatParticipant).GetProperty("Conversation", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ChatParticipant).GetField("<Conversation>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);

            // Participants is the collection navigation, typed as ICollection of ChatParticipant.
            // It is added to principalEntityType using ChatConversation's property and field,
            // which is why it does not count toward this type's navigationCount.
            var participants = principalEntityType.AddNavigation("Participants",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::ValmeRex.Data.Models.ChatParticipant>),
                propertyInfo: typeof(global::ValmeRex.Data.Models.ChatConversation).GetProperty("Participants", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::ValmeRex.Data.Models.ChatConversation).GetField("<Participants>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);

            // The caller receives the foreign key that both navigations share.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping for this type. It maps to the ChatParticipants table, and
        /// the null schema, view, function and SQL query annotations mean it uses the model's
        /// default schema and is not mapped to a view, a database function or a raw SQL query.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "ChatParticipants");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
