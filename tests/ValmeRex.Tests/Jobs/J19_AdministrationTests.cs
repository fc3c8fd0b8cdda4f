/*
 * Integration tests that run against one shared server fixture. Each test makes a fresh clinic
 * with server.CreateClinicAsync and calls services inside that clinic's tenant scope through
 * InTenantAsync, resolving services from the scope's provider the way a page would. They cover the
 * password-change audit log, the hash-linked audit chain and its verification, webhooks, the
 * patient portal, tasks, custom reports, clinic profiles and branches. Several tests also open a
 * second clinic's scope to check that it does not see the first clinic's data. Ok and
 * CreatePatientAsync come from JobSteps through the static using.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

using static ValmeRex.Tests.Jobs.JobSteps;

namespace ValmeRex.Tests.Jobs;

/// <summary>
/// The fixture is shared by every class in this xUnit collection. Each test therefore creates its
/// own clinic, so Assert.Single and Assert.Empty count only that clinic's rows.
/// </summary>
[Collection(ServerCollection.Name)]
public sealed class J19_AdministrationTests(ServerFixture server)
{
    [Fact]
    public async Task A_change_is_audited_and_the_audit_chain_verifies()
    {
        var clinic = await server.CreateClinicAsync("J19 Audit");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var auth = sp.GetRequiredService<IAuthService>();
            // The second argument is the acting user. Here the user changes their own password, so
            // the current password from the fixture must match.
            Assert.True(await auth.ChangePasswordAsync(new ChangePasswordDto
            {
                UserId = clinic.UserId, CurrentPassword = clinic.Password, NewPassword = "Changed#456"
            }, clinic.UserId));

            // The filter is narrowed to this user and to the "AppUser" entity, so the fresh clinic
            // should hold only the entry made by the password change.
            var logs = await sp.GetRequiredService<IAuditService>().GetLogsAsync(new AuditFilterDto
            {
                UserId = clinic.UserId, EntityType = "AppUser", Page = 1, PageSize = 20
            });
            // Assert.Single fails if the change logged nothing or logged more than one entry.
            var entry = Assert.Single(logs);
            Assert.Equal("Update", entry.Action);
            Assert.Equal("Password changed", entry.Description);
            // Another clinic's audit trail, incident reports and notifications do not show this clinic's.
            Assert.True((await sp.GetRequiredService<IIncidentReportingService>().CreateOrUpdateAsync(new IncidentReportCreateUpdateDto { IncidentDate = DateTime.Today, Title = "Slip" })).Valid);
            await sp.GetRequiredService<INotificationService>().CreateAsync(new CreateNotificationDto { Title = "Fire drill", Message = "At noon", ExpiresAt = DateTime.UtcNow.AddDays(1) });
            // A user cannot delete another user's notification, nor mark it read.
            var notifications = sp.GetRequiredService<INotificationService>();
            // The notification is addressed to a random user who is not the clinic's user.
            var payslip = await notifications.CreateAsync(new CreateNotificationDto { UserId = Guid.NewGuid(), Title = "Payslip", Message = "Yours", ExpiresAt = DateTime.UtcNow.AddDays(1) });
            // The clinic's user tries to mark someone else's notification read and then delete it.
            // The results are ignored, because the assertion below checks the stored state
            // instead.
            await notifications.MarkAsReadAsync(payslip.Id, clinic.UserId);
            await notifications.DeleteAsync(payslip.Id, clinic.UserId);
            // Assert.Single with the Id predicate fails if the delete went through, and IsRead
            // must still be false for the real addressee.
            Assert.False(Assert.Single(await notifications.GetUserNotificationsAsync(payslip.UserId!.Value), n => n.Id == payslip.Id).IsRead);
            // An emergency access names the user who asked for it.
            var patientId = await CreatePatientAsync(sp, "J19 Emergency");
            // Ok asserts the request succeeded and unwraps the access record.
            var access = Ok(await sp.GetRequiredService<IBreakGlassService>().RequestAccessAsync(new BreakGlassCreateDto { PatientId = patientId, Justification = "Unconscious" }, clinic.UserId));
            Assert.Equal(clinic.UserId, access.UserId);
            // The neighbour is created inside the first clinic's scope, and its own scope is
            // nested within it.
            var neighbour = await server.CreateClinicAsync("J19 Neighbour");
            await server.InTenantAsync(neighbour.TenantId, async other =>
            {
                // The filter asks for the first clinic's user, but the neighbour's tenant must
                // return no entries for them.
                Assert.Empty(await other.GetRequiredService<IAuditService>().GetLogsAsync(new AuditFilterDto { UserId = clinic.UserId, Page = 1, PageSize = 20 }));
                Assert.Empty((await other.GetRequiredService<IIncidentReportingService>().GetAllAsync()).Response);
                // The neighbour's own user has a count of zero, so the notification created above
                // does not reach another clinic.
                Assert.Equal(0, (await other.GetRequiredService<INotificationService>().GetUserSummaryAsync(neighbour.UserId)).TotalCount);
            });

            var chain = sp.GetRequiredService<IAuditChainService>();
            var first = await chain.AppendEntryAsync(new AuditChainDto
            {
                EntityType = "AppUser", EntityId = clinic.UserId, Action = "Update", PerformedBy = clinic.Email, DataSnapshot = "Password changed"
            });
            var second = await chain.AppendEntryAsync(new AuditChainDto
            {
                EntityType = "AppUser", EntityId = clinic.UserId, Action = "Update", PerformedBy = clinic.Email, DataSnapshot = "Role changed"
            });
            Assert.True(first.Valid && second.Valid);
            // Appending links each entry to the one before it: the sequence goes up by one, and
            // the new entry's PreviousHash is the earlier entry's CurrentHash.
            Assert.Equal(first.Response!.SequenceNumber + 1, second.Response!.SequenceNumber);
            Assert.Equal(first.Response.CurrentHash, second.Response.PreviousHash);
            // Verification walks this tenant's whole chain, including both entries just appended.
            Assert.True((await chain.VerifyChainIntegrityAsync()).Response);
            var listed = (await chain.GetAuditChainAsync("AppUser")).Response!.ToList();
            Assert.Contains(listed, e => e.Id == second.Response.Id);
        });
    }

    [Fact]
    public async Task A_webhook_saves_from_the_integrations_form_and_the_portal_names_the_gender_blood_type_and_booking_time_and_doctor()
    {
        var clinic = await server.CreateClinicAsync("J19 Integrations");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // The /integrations form has a name, a URL and a secret, no event types.
            var webhooks = sp.GetRequiredService<IWebhookService>();
            // No event types are set, matching the form, and creation must still succeed.
            JobSteps.Ok(await webhooks.CreateSubscriptionAsync(new WebhookSubscriptionCreateDto { Name = "Lab hook", Url = "http://localhost/hook" }));
            Assert.Equal("Lab hook", Assert.Single(JobSteps.Ok(await webhooks.GetSubscriptionsAsync())).Name);

            var lookups = sp.GetRequiredService<ILookupService>();
            // First throws if the lookup tables lack "Female" or "A+", so this also checks that
            // the lookups are seeded.
            var female = (await lookups.GetGendersAsync()).First(g => g.Name == "Female");
            var aPositive = (await lookups.GetBloodTypesAsync()).First(b => b.Name == "A+");
            var patients = sp.GetRequiredService<IPatientService>();
            var patient = JobSteps.Ok(await patients.CreatePatientAsync(new PatientCreateUpdateDto
            {
                Code = await patients.GetNextPatientCodeAsync(), Name = "Rania Portal", BirthDate = new DateTime(1990, 1, 1), GenderId = female.Id, BloodTypeId = aPositive.Id
            }));
            var portal = sp.GetRequiredService<IPatientPortalService>();
            var profile = JobSteps.Ok(await portal.GetProfileAsync(patient.Id));
            // The profile gives the lookup names, not the Ids that were stored on the patient.
            Assert.Equal(("Female", "A+"), (profile.Gender, profile.BloodType));
            var tomorrow = DateTime.Today.AddDays(1);
            var doctor = JobSteps.Ok(await sp.GetRequiredService<IEmployeeService>().CreateEmployeeAsync(new EmployeeCreateUpdateDto { Name = "Dr Portal", IsActive = true, IsClinician = true }));
            // StartDate is tomorrow plus 10.5 hours, that is 10:30. Because it falls tomorrow, the
            // booking counts as upcoming.
            JobSteps.Ok(await sp.GetRequiredService<IBookingService>().CreateBookingAsync(new BookingCreateUpdateDto { PatientId = patient.Id, Date = tomorrow, StartDate = tomorrow.AddHours(10.5), DoctorEmployeeId = doctor.Id }));
            var booking = Assert.Single(JobSteps.Ok(await portal.GetUpcomingBookingsAsync(patient.Id)));
            // The portal's Time is the time of day taken from StartDate (10:30), and DoctorName
            // comes from the linked employee.
            Assert.Equal((TimeSpan.FromHours(10.5), "Dr Portal"), (booking.Time, booking.DoctorName));
        });
    }

    /// <summary>Each kind of tampering breaks verification; undoing it restores the chain.</summary>
    [Theory]
    [InlineData("snapshot")]
    [InlineData("link")]
    [InlineData("removed")]
    public async Task Tampering_with_the_chain_breaks_verification(string tampering)
    {
        var clinic = await server.CreateClinicAsync("J19 Tamper");
        // InTenantAsync passes back the lambda's value, here the Id of the middle entry.
        var middle = await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var chain = sp.GetRequiredService<IAuditChainService>();
            var entries = new List<AuditChainDto>();
            // Three entries, a, b and c, are appended in order, so b sits between two linked
            // neighbours.
            foreach (var snapshot in new[] { "a", "b", "c" })
                entries.Add((await chain.AppendEntryAsync(new AuditChainDto
                {
                    EntityType = "Patient", EntityId = Guid.NewGuid(), Action = "Create", DataSnapshot = snapshot
                })).Response!);
            // Tampering with the middle entry affects both its own stored hash and entry c's link
            // back to it.
            return entries[1].Id;
        });
        // This baseline shows the untouched chain verifies, so the later failure is caused by the
        // tampering.
        Assert.True(await VerifyAsync(clinic.TenantId));

        var original = await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // The query is only built here, not run. It is reused for the read and then for the
            // direct write.
            var rows = sp.GetRequiredService<ClinicDbContext>().AuditChains.Where(e => e.Id == middle);
            // An untracked copy is read before tampering, so the pre-tamper values survive for the
            // restore step.
            var row = await rows.AsNoTracking().SingleAsync();
            // ExecuteUpdateAsync and ExecuteDeleteAsync write straight to the database, bypassing
            // the service. The affected-row count is discarded.
            _ = tampering switch
            {
                "snapshot" => await rows.ExecuteUpdateAsync(s => s.SetProperty(e => e.DataSnapshot, "forged")),
                "link" => await rows.ExecuteUpdateAsync(s => s.SetProperty(e => e.PreviousHash, new string('0', 64))),
                _ => await rows.ExecuteDeleteAsync()
            };
            return row;
        });
        // VerifyAsync still requires the call itself to succeed. Only the verdict it returns must
        // be false.
        Assert.False(await VerifyAsync(clinic.TenantId));

        // Put the row back as it was, so the chain verifies again.
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var db = sp.GetRequiredService<ClinicDbContext>();
            // For a deleted row, the saved copy is inserted again with the same Id and values.
            if (tampering == "removed")
            {
                db.AuditChains.Add(original);
                await db.SaveChangesAsync();
            }
            else
            {
                // Both columns are rewritten whichever one was changed. The untouched column just
                // gets its own value back.
                await db.AuditChains.Where(e => e.Id == middle).ExecuteUpdateAsync(s => s
                    .SetProperty(e => e.DataSnapshot, original.DataSnapshot)
                    .SetProperty(e => e.PreviousHash, original.PreviousHash));
            }
        });
        // Restoring the exact row values makes the chain verify again.
        Assert.True(await VerifyAsync(clinic.TenantId));
    }

    [Fact]
    public async Task A_task_without_a_patient_is_kept()
    {
        var clinic = await server.CreateClinicAsync("J19 Tasks");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // The tasks page's form has no patient field.
            var tasks = sp.GetRequiredService<ITaskService>();
            // The task is created with no PatientId, as the form has no such field.
            var task = Ok(await tasks.CreateTaskAsync(new ClinicTaskCreateDto { Title = "Order gloves", Category = "Administrative", DueDate = DateTime.Today }));
            // The task must be listed and keep a null PatientId.
            Assert.Null(Assert.Single(Ok(await tasks.GetTasksAsync()), t => t.Id == task.Id).PatientId);
        });
    }

    [Fact]
    public async Task A_custom_report_over_patients_returns_two_fields_of_the_matching_rows_and_names_an_unknown_field()
    {
        var clinic = await server.CreateClinicAsync("J19 Custom reports");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // Two of the three names contain "Report" and all three share the phone number set by
            // CreatePatientAsync.
            foreach (var name in new[] { "Omar Report", "Rania Report", "Rana Other" })
                await CreatePatientAsync(sp, name);
            var reports = sp.GetRequiredService<ICustomReportService>();
            // This local helper saves a report definition, named after its source, and runs it by
            // Id. It returns the raw result so error cases can be checked.
            async Task<OperationResult<CustomReportResultDto>> RunAsync(string source, string columns, string? filters = null, string? sort = null, string? group = null) =>
                await reports.RunReportAsync(Ok(await reports.CreateOrUpdateAsync(new CustomReportCreateUpdateDto
                {
                    Name = source, EntityType = source, ColumnsJson = columns, FiltersJson = filters, SortJson = sort, GroupByField = group
                })).Id);

            // /custom-reports: Patients, two fields and a filter, as the hints show them; sorted by name, newest letter first.
            var result = Ok(await RunAsync("Patients", """["Name", "Phone"]""", """[{"field": "Name", "op": "contains", "value": "report"}]""", """[{"field": "Name", "descending": true}]"""));
            Assert.Equal(["Name", "Phone"], result.Columns);
            // The filter value "report" matches "Report", so the match ignores case, and "Rana
            // Other" drops out. Sorting by Name descending puts Rania before Omar.
            Assert.Equal(["Rania Report", "Omar Report"], result.Rows.Select(r => r["Name"]));
            Assert.Equal(2, result.TotalRows);
            Assert.Equal("01000000000", result.Rows[0]["Phone"]);
            // The singular "Patient" is also accepted. Grouping by Phone with no columns gives one
            // group holding all 3 patients, since they share a phone number.
            Assert.Equal(3, Ok(await RunAsync("Patient", "", group: "Phone")).Rows.Single()["Count"]);
            // A column unknown to the source fails the run with a message naming that column.
            Assert.Equal("Unknown field: Shoe size", (await RunAsync("Patients", """["Name", "Shoe size"]""")).GetErrorMessage());
            Assert.Equal("Unknown data source: Spaceships", (await RunAsync("Spaceships", "")).GetErrorMessage());
            var neighbour = await server.CreateClinicAsync("J19 Report neighbour");
            await server.InTenantAsync(neighbour.TenantId, async other =>
            {
                var theirs = other.GetRequiredService<ICustomReportService>();
                // A report with only a source and no filters finds none of the first clinic's
                // patients in the neighbour's tenant.
                Assert.Equal(0, Ok(await theirs.RunReportAsync(Ok(await theirs.CreateOrUpdateAsync(new CustomReportCreateUpdateDto { Name = "All", EntityType = "Patients" })).Id)).TotalRows);
            });
        });
    }

    [Fact]
    public async Task A_custom_clinic_gets_no_suggested_patient_fields()
    {
        var clinic = await server.CreateClinicAsync("J19 Custom");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // The concrete profile service is resolved here, not an interface.
            var profiles = sp.GetRequiredService<ValmeRexProfileService>();
            Ok(await profiles.SaveProfileAsync(new ClinicProfileCreateUpdateDto { ClinicType = ClinicType.Custom, CurrencyCode = "EGP" }));
            // Saving a Custom clinic type leaves no patient custom fields defined.
            Assert.Empty(await profiles.GetCustomFieldDefinitionsAsync(CustomFieldEntityType.Patient));
        });
    }

    [Fact]
    public async Task A_clinic_lists_only_its_own_branches()
    {
        var clinic = await server.CreateClinicAsync("J19 Branches");
        var neighbour = await server.CreateClinicAsync("J19 Branch Neighbour");
        var branch = await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var created = await sp.GetRequiredService<ValmeRexBranchService>().CreateBranchAsync(new ClinicBranchDto { Name = "Nasr City", IsActive = true });
            // The error message is passed so a failure shows why the branch was not created.
            Assert.True(created.Valid, created.GetErrorMessage());
            return created.Response!.Id;
        });
        // The neighbour's branch list must not contain the Id created in the first clinic.
        await server.InTenantAsync(neighbour.TenantId, async sp =>
            Assert.DoesNotContain((await sp.GetRequiredService<ValmeRexBranchService>().GetBranchesAsync()).Response!, b => b.Id == branch));
    }

    /// <summary>
    /// Each call opens a new tenant scope, so it reads what earlier scopes wrote to the database.
    /// Valid means verification ran, and Response holds the verdict.
    /// </summary>
    private Task<bool> VerifyAsync(Guid tenantId) => server.InTenantAsync(tenantId, async sp =>
    {
        var verdict = await sp.GetRequiredService<IAuditChainService>().VerifyChainIntegrityAsync();
        Assert.True(verdict.Valid, verdict.GetErrorMessage());
        return verdict.Response;
    });
}
