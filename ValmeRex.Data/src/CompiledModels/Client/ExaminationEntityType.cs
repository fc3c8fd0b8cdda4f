/*
 * Describes the Examination entity to Entity Framework Core as a prebuilt runtime model, so the
 * model does not have to be built by reflection over the classes and conventions at startup.
 * Create registers the entity type with its 21 scalar properties, primary key and two indexes, and
 * returns the type. CreateForeignKey1 then wires the optional link to Booking with a navigation on
 * each side. CreateAnnotations maps the type to the Examinations table. The two later methods look
 * members up by name on entity types that Create has already filled in, so Create must run for
 * both Examination and Booking before either of them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ValmeRex.Data.Models;

#pragma warning disable 219, 162

namespace ValmeRex.Data.CompiledModels.Client
{
    /// <summary>
    /// Holds only static methods: it keeps no state, and everything it builds is stored in the
    /// RuntimeModel passed in.
    /// </summary>
    [EntityFrameworkInternal]
    public class ExaminationEntityType
    {
        /// <summary>
        /// Builds the Examination entity type inside the given model and returns it, so that
        /// foreign keys and annotations can be added in later steps; baseEntityType is passed
        /// through unchanged and stays null unless a caller supplies one.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The counts declare up front how many members this type will hold, and they must
            // match the calls below: 21 properties, 1 key, 2 unnamed indexes and 1 foreign key.
            var runtimeEntityType = model.AddEntityType(
                "ValmeRex.Data.Models.Examination",
                typeof(Examination),
                baseEntityType,
                derivedTypesCount: 0,
                propertyCount: 21,
                navigationCount: 6,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id is read from BaseEntity rather than Examination because DeclaredOnly skips
            // inherited members, so every lookup must name the class that declares the member. An
            // Id equal to its sentinel counts as unset and gets a value on add, and changing Id
            // after the row has been saved makes the save throw.
            var iDProperty = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BaseEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            // PreferField makes EF read and write the auto-property's backing field directly, so
            // any logic added to the property's getter or setter is bypassed when entities are
            // loaded or saved.
            var bloodPressureHigh = runtimeEntityType.AddProperty(
                "BloodPressureHigh",
                typeof(double),
                propertyInfo: typeof(Examination).GetProperty("BloodPressureHigh", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Examination).GetField("<BloodPressureHigh>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0.0);

            var bloodPressureLow = runtimeEntityType.AddProperty(
                "BloodPressureLow",
                typeof(double),
                propertyInfo: typeof(Examination).GetProperty("BloodPressureLow", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Examination).GetField("<BloodPressureLow>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0.0);

            // A nullable Guid, so an examination can exist without a booking; this property is the
            // dependent side of the foreign key that CreateForeignKey1 adds.
            var bookingId = runtimeEntityType.AddProperty(
                "BookingId",
                typeof(Guid?),
                propertyInfo: typeof(Examination).GetProperty("BookingId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Examination).GetField("<BookingId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);

            // CreatedAt, IsDeleted, ModifiedAt, TenantId and Version are the inherited BaseEntity
            // members, so their reflection lookups target BaseEntity while the rest target
            // Examination.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(BaseEntity).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            var date = runtimeEntityType.AddProperty(
                "Date",
                typeof(DateTime),
                propertyInfo: typeof(Examination).GetProperty("Date", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Examination).GetField("<Date>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            var employeeId = runtimeEntityType.AddProperty(
                "EmployeeId",
                typeof(Guid?),
                propertyInfo: typeof(Examination).GetProperty("EmployeeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Examination).GetField("<EmployeeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);

            // The 500-character limit is recorded as the column's maximum length; the free-text
            // fields without maxLength have no size limit in this model.
            var followUpData = runtimeEntityType.AddProperty(
                "FollowUpData",
                typeof(string),
                propertyInfo: typeof(Examination).GetProperty("FollowUpData", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Examination).GetField("<FollowUpData>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 500);

            // A plain int with sentinel 0; unlike the nullable members, it cannot mark a missing
            // value with null.
            var followUpPeriod = runtimeEntityType.AddProperty(
                "FollowUpPeriod",
                typeof(int),
                propertyInfo: typeof(Examination).GetProperty("FollowUpPeriod", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Examination).GetField("<FollowUpPeriod>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0);

            var heartRate = runtimeEntityType.AddProperty(
                "HeartRate",
                typeof(double),
                propertyInfo: typeof(Examination).GetProperty("HeartRate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Examination).GetField("<HeartRate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0.0);

            var isDeleted = runtimeEntityType.AddProperty(
                "IsDeleted",
                typeof(bool),
                propertyInfo: typeof(BaseEntity).GetProperty("IsDeleted", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<IsDeleted>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);

            // ModifiedAt is nullable, unlike CreatedAt, so a row that has never been modified can
            // keep it empty.
            var modifiedAt = runtimeEntityType.AddProperty(
                "ModifiedAt",
                typeof(DateTime?),
                propertyInfo: typeof(BaseEntity).GetProperty("ModifiedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<ModifiedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);

            var objectiveData = runtimeEntityType.AddProperty(
                "ObjectiveData",
                typeof(string),
                propertyInfo: typeof(Examination).GetProperty("ObjectiveData", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Examination).GetField("<ObjectiveData>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);

            // PositiveData allows 2000 characters, four times the limit on FollowUpData.
            var positiveData = runtimeEntityType.AddProperty(
                "PositiveData",
                typeof(string),
                propertyInfo: typeof(Examination).GetProperty("PositiveData", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Examination).GetField("<PositiveData>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                maxLength: 2000);

            var respiratoryRate = runtimeEntityType.AddProperty(
                "RespiratoryRate",
                typeof(double),
                propertyInfo: typeof(Examination).GetProperty("RespiratoryRate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Examination).GetField("<RespiratoryRate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0.0);

            var sPO2 = runtimeEntityType.AddProperty(
                "SpO2",
                typeof(double),
                propertyInfo: typeof(Examination).GetProperty("SpO2", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Examination).GetField("<SpO2>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0.0);

            var subjectiveData = runtimeEntityType.AddProperty(
                "SubjectiveData",
                typeof(string),
                propertyInfo: typeof(Examination).GetProperty("SubjectiveData", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Examination).GetField("<SubjectiveData>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);

            var temperature = runtimeEntityType.AddProperty(
                "Temperature",
                typeof(double),
                propertyInfo: typeof(Examination).GetProperty("Temperature", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Examination).GetField("<Temperature>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0.0);

            // TenantId is nullable, so rows with no tenant are allowed at this level.
            var tenantId = runtimeEntityType.AddProperty(
                "TenantId",
                typeof(Guid?),
                propertyInfo: typeof(BaseEntity).GetProperty("TenantId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<TenantId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);

            // As a concurrency token, the Version value read at load time is added to the WHERE
            // clause of updates and deletes. If another writer changed it first, no row matches
            // and SaveChanges raises a concurrency exception instead of overwriting that writer's
            // change.
            var version = runtimeEntityType.AddProperty(
                "Version",
                typeof(int),
                propertyInfo: typeof(BaseEntity).GetProperty("Version", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(BaseEntity).GetField("<Version>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                concurrencyToken: true,
                sentinel: 0);

            var weight = runtimeEntityType.AddProperty(
                "Weight",
                typeof(double),
                propertyInfo: typeof(Examination).GetProperty("Weight", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Examination).GetField("<Weight>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0.0);

            // The key is built from the same Id property object created above, not looked up again
            // by name.
            var key = runtimeEntityType.AddKey(
                new[] { iDProperty });
            // Making this key primary is what lets CreateForeignKey1 find Booking's key via
            // FindKey on Id when Booking's type is built the same way.
            runtimeEntityType.SetPrimaryKey(key);

            // Unnamed, non-unique index on BookingId, which supports the join to Booking and
            // lookups of a booking's examinations.
            var index = runtimeEntityType.AddIndex(
                new[] { bookingId });

            // Second unnamed index, on Date, so queries can filter or sort by examination date;
            // together with the BookingId index this makes the two declared in unnamedIndexCount.
            var index0 = runtimeEntityType.AddIndex(
                new[] { date });

            // The returned type has no foreign keys or annotations yet; those come from the two
            // methods below.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links Examination (dependent) to Booking (principal) and returns the new foreign key.
        /// Both entity types must already exist with their properties, because every lookup here is
        /// by name and is null-forgiven.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // BookingId references Booking's Id key. With SetNull, when a Booking is deleted EF
            // clears BookingId on its tracked examinations instead of deleting them, which works
            // because BookingId is a nullable Guid.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("BookingId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // Reference navigation on the dependent side (onDependent: true): Examination.Booking
            // resolves through BookingId.
            var booking = declaringEntityType.AddNavigation("Booking",
                runtimeForeignKey,
                onDependent: true,
                typeof(Booking),
                propertyInfo: typeof(Examination).GetProperty("Booking", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Examination).GetField("<Booking>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);

            // Collection navigation on the principal side: Booking.Examinations holds every
            // examination whose BookingId equals that booking's Id, and it is registered on
            // principalEntityType, not on Examination.
            var examinations = principalEntityType.AddNavigation("Examinations",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<Examination>),
                propertyInfo: typeof(Booking).GetProperty("Examinations", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Booking).GetField("<Examinations>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);

            // The same foreign key object now backs both navigations, so fixup keeps
            // Examination.Booking and Booking.Examinations in step.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational mapping after the type exists; it only sets annotations and adds no
        /// members.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null function, SQL query and view annotations state that the type is mapped to
            // none of these, leaving the table as its only mapping.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema means the table sits in the database's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows are stored in the Examinations table, the same name Booking uses for its
            // collection navigation.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Examinations");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
