/*
 * Exercises the examination-related services and pages, with a new clinic per test.
 * PrepareVisitAsync creates a patient with a booking for today, finds a catalogue diagnosis and
 * adds a clinic medication. A visit is then saved through IExaminationService, and a later
 * InTenantAsync scope reads it back as the history pages would. Other tests render the encounter,
 * attachments and examinations pages with bUnit (signed in through SignedInUiAsync where a user is
 * needed) and check alerts, rules, pathways, adverse events and service orders through their
 * services. Tenant isolation is checked against a second clinic's results.
 */
using Bunit;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Encounters;
using ValmeRex.Shared.UI.Pages.Encounters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using ValmeRex.Shared.UI;
using Xunit;

using static ValmeRex.Tests.Jobs.JobSteps;

namespace ValmeRex.Tests.Jobs;

[Collection(ServerCollection.Name)]
public sealed class J07_ExaminationsTests(ServerFixture server)
{
    /// <summary>
    /// Fixed id of an examination template. The first test saves a visit against it together with a
    /// HeadNeck section field value, and the history later returns that value.
    /// </summary>
    private static readonly Guid GeneralPracticeTemplate = Guid.Parse("10000001-0001-0001-0001-000000000001");

    /// <summary>A patient booked for now, a catalogue diagnosis and a medication of the clinic.</summary>
    private static async Task<(BookingDto Booking, Guid DiagnosisId, Guid MedicationId)> PrepareVisitAsync(IServiceProvider sp, string patientName)
    {
        var patients = sp.GetRequiredService<IPatientService>();
        var patient = await patients.CreatePatientAsync(new PatientCreateUpdateDto
        {
            Code = await patients.GetNextPatientCodeAsync(), Name = patientName, BirthDate = new DateTime(1975, 7, 7)
        });
        Assert.True(patient.Valid, patient.GetErrorMessage());
        // The booking carries only the patient and today's date, with no start time.
        var booking = await sp.GetRequiredService<IBookingService>().CreateBookingAsync(new BookingCreateUpdateDto
        {
            PatientId = patient.Response!.Id, Date = DateTime.Today
        });
        Assert.True(booking.Valid, booking.GetErrorMessage());

        // The examination form's diagnosis picker lists the global diagnoses.
        var diagnosis = Assert.Single(await sp.GetRequiredService<ILookupService>().GetDiagnosesAsync(), d => d.IcdCode == "J06.9");

        // The medication is created per clinic, so each test gets its own id. The returned tuple
        // feeds the examination DTOs.
        var medication = await sp.GetRequiredService<IMedicationService>().CreateMedicationAsync(new MedicationCreateUpdateDto
        {
            Name = "Amoxicillin 500", GenericName = "Amoxicillin", Strength = "500 mg", IsActive = true
        });
        Assert.True(medication.Valid, medication.GetErrorMessage());
        return (booking.Response!, diagnosis.Id, medication.Response!.Id);
    }

    [Fact]
    public async Task An_examination_saved_with_a_diagnosis_and_a_prescription_shows_in_the_patients_history()
    {
        var clinic = await server.CreateClinicAsync("Examinations Clinic");
        // Values from the first scope are kept in outer locals so the second scope, which starts
        // fresh, can compare against them.
        BookingDto? visitBooking = null;
        var (savedId, visitDiagnosisId) = (Guid.Empty, Guid.Empty);
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var (booking, diagnosisId, medicationId) = await PrepareVisitAsync(sp, "Karim History");
            var examinations = sp.GetRequiredService<IExaminationService>();
            var bookings = sp.GetRequiredService<IBookingService>();

            // As the examination form saves: stamped now, diagnoses by id, then the booking is examined.
            var saved = await examinations.CreateExaminationAsync(new ExaminationCreateUpdateDto
            {
                BookingId = booking.Id,
                PatientId = booking.PatientId,
                Date = DateTime.Now,
                Temperature = 38.2,
                PositiveData = "Cough for five days", // the form fills only the assessment of the SOAP texts
                ExaminationTemplateId = GeneralPracticeTemplate, // and the fields of the clinic's template
                SectionFieldValues = new() { ["HeadNeck"] = "Congested throat" },
                DiagnosisIds = [diagnosisId],
                Prescriptions =
                [
                    new PrescriptionCreateDto { MedicationId = medicationId, Duration = 7, Notes = "After meals" },
                    new PrescriptionCreateDto() // a blank row of the form is not saved
                ]
            });
            Assert.True(saved.Valid, saved.GetErrorMessage());
            // Marking the booking examined after the save is what the history later reports
            // through IsExamined.
            Assert.True((await bookings.MarkAsExaminedAsync(booking.Id)).Valid);
            (visitBooking, visitDiagnosisId) = (booking, diagnosisId);
            savedId = saved.Response!.Id;

            // Another clinic's active alerts do not list this patient's.
            var cds = sp.GetRequiredService<ValmeRexalDecisionSupportService>();
            // The alert created here is the one the later scope expects to be the clinic's single
            // active alert.
            Assert.True((await cds.CreateAlertAsync(new ClinicalAlertCreateDto { PatientId = booking.PatientId!.Value, Title = "Fever", Message = "Recheck" })).Valid);
            var neighbour = await server.CreateClinicAsync("J07 Neighbour");
            await server.InTenantAsync(neighbour.TenantId, async other =>
                Assert.Empty((await other.GetRequiredService<ValmeRexalDecisionSupportService>().GetActiveAlertsAsync()).Response!));
        });

        // The patient history page, opened later, reads the patient's examinations and bookings.
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // The booking captured in the first scope supplies the patient id, while both services
            // come from this new scope.
            var (booking, examinations, bookings) = (visitBooking!, sp.GetRequiredService<IExaminationService>(), sp.GetRequiredService<IBookingService>());
            // /all-visits shows the print icon of a visit that has prescriptions.
            Assert.Single(Assert.Single(Ok(await examinations.GetAllVisitsAsync(new ExaminationFilterDto { PatientId = booking.PatientId!.Value }))).Prescriptions);
            // History must return exactly the saved examination, with its assessment text, its
            // template field value, one diagnosis and one prescription. The blank prescription row
            // sent at save time is absent, so the count is 1.
            var history = await examinations.GetExaminationsByPatientAsync(booking.PatientId.Value);
            Assert.True(history.Valid, history.GetErrorMessage());
            var visit = Assert.Single(history.Response!);
            Assert.Equal(savedId, visit.Id);
            Assert.Equal("Cough for five days", visit.PositiveData);
            Assert.Equal("Congested throat", visit.SectionFieldValues["HeadNeck"]);
            var diagnosis = Assert.Single(visit.Diagnoses);
            Assert.Equal(visitDiagnosisId, diagnosis.Id);
            Assert.Equal("J06.9", diagnosis.IcdCode);
            var prescription = Assert.Single(visit.Prescriptions);
            Assert.Equal("Amoxicillin 500", prescription.MedicationName);
            Assert.Equal(7, prescription.Duration);
            // The booking's IsExamined flag must have been set by MarkAsExaminedAsync in the first
            // scope.
            Assert.True(Assert.Single((await bookings.GetBookingsByPatientAsync(booking.PatientId.Value)).Response!).IsExamined);
            // /clinical-alerts names the alert's patient and dates it.
            var alert = Assert.Single(Ok(await sp.GetRequiredService<ValmeRexalDecisionSupportService>().GetActiveAlertsAsync()));
            Assert.Equal("Karim History", alert.PatientName);
            // CreatedAt is compared against UTC now within a ten-minute window, so the test
            // expects it in UTC. A local stamp falls outside the window whenever the local offset
            // exceeds ten minutes.
            Assert.InRange(alert.CreatedAt, DateTime.UtcNow.AddMinutes(-10), DateTime.UtcNow);
        });
    }

    [Fact]
    public async Task A_visit_saved_on_the_encounter_is_its_bookings_doctors()
    {
        var clinic = await server.CreateClinicAsync("J07 Encounter Doctor");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // A clinician employee is set as the booking's doctor. Saving on the encounter page
            // must stamp that employee on the visit.
            var doctor = Ok(await sp.GetRequiredService<IEmployeeService>().CreateEmployeeAsync(new EmployeeCreateUpdateDto { Name = "Dr Booked", IsActive = true, IsClinician = true }));
            var patientId = await CreatePatientAsync(sp, "Encounter Patient");
            var booking = Ok(await sp.GetRequiredService<IBookingService>().CreateBookingAsync(new BookingCreateUpdateDto { PatientId = patientId, Date = DateTime.Today, DoctorEmployeeId = doctor.Id }));

            // /encounter/{booking}: the visit form loads, then Save visit.
            await using var ui = await SignedInUiAsync(sp, clinic);
            // The visit's fields look the template up through the injected IServiceProvider.
            ui.Services.AddScoped(_ => sp.GetRequiredService<ValmeRexProfileService>());
            // The page is opened by booking id. Once the template's field label shows, the visit
            // form has loaded and Save can be raised.
            var page = ui.Render<EncounterPage>(p => p.Add(e => e.BookingId, booking.Id));
            page.WaitForAssertion(() => Assert.Contains("General Appearance", page.Markup), TimeSpan.FromSeconds(15));
            // Save is raised through the PatientBar's OnSave callback on the renderer's
            // dispatcher, the same path as the bar's button.
            await page.InvokeAsync(() => page.FindComponent<PatientBar>().Instance.OnSave.InvokeAsync());
            var visit = Assert.Single(Ok(await sp.GetRequiredService<IExaminationService>().GetExaminationsByPatientAsync(patientId)));
            Assert.Equal(doctor.Id, visit.EmployeeId);
        });
    }

    [Fact]
    public async Task Editing_an_examination_replaces_its_diagnoses_and_prescriptions_and_deleting_it_leaves_the_history()
    {
        var clinic = await server.CreateClinicAsync("Examination Rules Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var (booking, diagnosisId, medicationId) = await PrepareVisitAsync(sp, "Laila Rules");
            var examinations = sp.GetRequiredService<IExaminationService>();
            var dto = new ExaminationCreateUpdateDto
            {
                BookingId = booking.Id, Date = DateTime.Now, DiagnosisIds = [diagnosisId],
                Prescriptions = [new PrescriptionCreateDto { MedicationId = medicationId, Duration = 5 }]
            };
            // The first create sends the DTO with no Id. The same instance is then reused for
            // every update call below.
            var created = (await examinations.CreateExaminationAsync(dto)).Response!;

            // Update needs an id; an unknown id is not found and creates nothing.
            Assert.False((await examinations.UpdateExaminationAsync(dto)).Valid);
            // A random id is unknown to this clinic, so UpsertAsync is refused instead of creating
            // a row. The later single-visit assertion confirms nothing was added.
            dto.Id = Guid.NewGuid();
            Assert.False((await examinations.UpsertAsync(dto)).Valid);

            // With the real id the upsert edits the visit. An empty DiagnosisIds removes the
            // diagnosis, and the new prescription replaces the old one, leaving one prescription
            // of 10 days.
            dto.Id = created.Id;
            dto.DiagnosisIds = [];
            dto.Prescriptions = [new PrescriptionCreateDto { MedicationId = medicationId, Duration = 10, Notes = "Twice daily" }];
            var edited = await examinations.UpsertAsync(dto);
            Assert.True(edited.Valid, edited.GetErrorMessage());
            var visit = Assert.Single((await examinations.GetExaminationsByPatientAsync(booking.PatientId!.Value)).Response!);
            Assert.Empty(visit.Diagnoses);
            Assert.Equal(10, Assert.Single(visit.Prescriptions).Duration);
            Assert.Equal(booking.Id, visit.BookingId);

            Assert.True((await examinations.DeleteExaminationAsync(created.Id)).Valid);
            Assert.Empty((await examinations.GetExaminationsByPatientAsync(booking.PatientId.Value)).Response!);
            // A second delete of the same id is refused, so deleting a missing row reports a
            // failure instead of passing silently.
            Assert.False((await examinations.DeleteExaminationAsync(created.Id)).Valid);
        });
    }

    [Fact]
    public async Task A_pathway_enrolment_starts_today()
    {
        var clinic = await server.CreateClinicAsync("J07 Pathways");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var pathways = sp.GetRequiredService<ValmeRexalPathwayService>();
            var pathway = Ok(await pathways.CreateOrUpdateAsync(new ClinicalPathwayCreateUpdateDto { Name = "Hypertension follow-up", IsActive = true }));
            // The enrol dialog of /clinical-pathways fills in the pathway and the patient only.
            var enrolment = Ok(await pathways.EnrollPatientAsync(new PatientPathwayCreateDto
            {
                PatientId = await CreatePatientAsync(sp, "Pathway Patient"), ClinicalPathwayId = pathway.Id
            }));
            // Only the pathway and the patient are given, so StartDate must be filled in with
            // today's date.
            Assert.Equal(DateTime.Today, enrolment.StartDate);
        });
    }

    [Fact]
    public async Task A_file_attached_on_the_encounter_before_the_first_save_is_listed_when_the_saved_visit_is_reopened()
    {
        var clinic = await server.CreateClinicAsync("J07 Attachments");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var documents = sp.GetRequiredService<IDocumentService>();
            var patientId = await CreatePatientAsync(sp, "Attachment Patient");
            // As the encounter's Attachments tab uploads before the visit's first save.
            await documents.UploadDocumentAsync(new DocumentUploadDto
            {
                PatientId = patientId, FileName = "referral.pdf", ContentType = "application/pdf", FileData = [1, 2, 3], Category = "Encounter"
            });
            // The tab of the visit reopened after its save, which now has an examination id.
            await using var ui = Ui(sp);
            // ExaminationId is a new Guid that no document carries. The tile must still be found
            // through the patient's upload in the Encounter category.
            var tab = ui.Render<AttachmentsTab>(p => p.Add(t => t.PatientId, patientId).Add(t => t.ExaminationId, Guid.NewGuid()));
            // The selector matches titles that end in _referral.pdf, so the stored name keeps the
            // original file name after some prefix.
            tab.WaitForAssertion(() => Assert.Single(tab.FindAll(".enc-attach-tile[title$='_referral.pdf']")), TimeSpan.FromSeconds(15));
            // /documents and the patient's Documents tab name the category through L.
            Assert.False(sp.GetRequiredService<IStringLocalizer<AppStrings>>()["Encounter"].ResourceNotFound);
        });
    }

    [Fact]
    public async Task An_adverse_event_and_a_service_order_saved_as_their_pages_do_are_listed()
    {
        var clinic = await server.CreateClinicAsync("J07 Orders");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patientId = await JobSteps.CreatePatientAsync(sp, "Adel Ordered");
            // The staff record created here is the one the user's EmployeeId resolves to, so the
            // order's RequestedByName comes back as that record's name.
            await JobSteps.CreateStaffRecordAsync(sp, clinic, "Dr Orders");

            // The pages list with Guid.Empty; the order is requested by the signed-in user's staff record.
            var events = sp.GetRequiredService<IAdverseEventService>();
            JobSteps.Ok(await events.CreateAdverseEventAsync(new AdverseEventDto { PatientId = patientId, EventType = "Medication", Description = "Rash" }));
            // Guid.Empty as the patient id must return this clinic's event, and a single match
            // shows it does.
            Assert.Equal("Rash", Assert.Single(JobSteps.Ok(await events.GetPatientAdverseEventsAsync(Guid.Empty))).Description);
            var user = await sp.GetRequiredService<IAuthService>().GetUserForTenantAsync(clinic.UserId, clinic.TenantId);
            var orders = sp.GetRequiredService<IServiceOrderService>();
            // Guid.Empty is sent when the user has no EmployeeId.
            JobSteps.Ok(await orders.CreateOrderAsync(new ServiceOrderDto { PatientId = patientId, RequestedByEmployeeId = user!.EmployeeId ?? Guid.Empty, OrderNumber = "SO-1", OrderDescription = "Chest X-ray" }));
            Assert.Equal("Dr Orders", Assert.Single(JobSteps.Ok(await orders.GetPatientOrdersAsync(Guid.Empty))).RequestedByName);
        });
    }

    [Fact]
    public async Task A_clinical_rule_saved_with_a_category_lists_that_category()
    {
        var clinic = await server.CreateClinicAsync("J07 Rule Category");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // The rule form of /clinical-alerts sets the Category (a ClinicalRuleType name) and lists it.
            var cds = sp.GetRequiredService<ValmeRexalDecisionSupportService>();
            Ok(await cds.CreateRuleAsync(new ClinicalRuleDto { Name = "Fever with rash", Category = "DiagnosisSuggestion", Condition = "rash", Message = "Consider measles" }));
            // The rule is picked by name because the clinic also holds default rules. Its Category
            // string must come back unchanged.
            Assert.Equal("DiagnosisSuggestion", Assert.Single(Ok(await cds.GetRulesAsync()), r => r.Name == "Fever with rash").Category);
        });
    }

    [Fact]
    public async Task Each_clinic_lists_only_its_own_clinical_rules()
    {
        // Rule ids from both clinics are pooled. NotEmpty shows at least one rule exists, and all
        // ids being distinct shows no rule is shared between the clinics.
        var ruleIds = new List<Guid>();
        foreach (var name in new[] { "J07 Rules A", "J07 Rules B" })
        {
            var clinic = await server.CreateClinicAsync(name);
            // InTenantAsync returns the rule ids projected inside each clinic's scope.
            ruleIds.AddRange(await server.InTenantAsync(clinic.TenantId, async sp =>
                (await sp.GetRequiredService<ValmeRexalDecisionSupportService>().GetRulesAsync()).Response!.Select(r => r.Id)));
        }
        // Each new clinic gets its own default rules and sees no other clinic's.
        Assert.NotEmpty(ruleIds);
        Assert.Equal(ruleIds.Count, ruleIds.Distinct().Count());
    }

    [Fact]
    public async Task Going_back_from_a_started_examination_shows_the_waiting_list_again()
    {
        var clinic = await server.CreateClinicAsync("J07 Waiting Back");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var (booking, _, _) = await PrepareVisitAsync(sp, "Hoda Waiting");

            // /examinations/new?bookingId=… opens the form; Back returns to /examinations on the same page.
            await using var ui = await SignedInUiAsync(sp, clinic);
            // The profile service is taken from the tenant scope and registered in the bUnit
            // container, so the form's fields can find the template.
            ui.Services.AddScoped(_ => sp.GetRequiredService<ValmeRexProfileService>());
            ui.Services.AddScoped<ValmeRex.Shared.UI.Services.BackNavigation>();
            var navigation = ui.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>();
            // Navigating before the render puts bookingId in the query string that the page reads
            // on its first load, so it opens straight into the form.
            navigation.NavigateTo($"/examinations/new?bookingId={booking.Id}");
            var page = ui.Render<ValmeRex.Shared.UI.Pages.Clinical.Examinations>();
            page.WaitForAssertion(() => Assert.Contains("General Appearance", page.FindComponent<ValmeRex.Shared.UI.Components.Examination.ExaminationForm>().Markup), TimeSpan.FromSeconds(15));
            // Navigating to /examinations inside InvokeAsync lets the page react on the
            // dispatcher. The form must then disappear, and the prepared patient's booking must
            // show in the list again.
            await page.InvokeAsync(() => navigation.NavigateTo("/examinations"));
            page.WaitForAssertion(() => Assert.Empty(page.FindComponents<ValmeRex.Shared.UI.Components.Examination.ExaminationForm>()), TimeSpan.FromSeconds(15));
            page.WaitForAssertion(() => Assert.Contains("Hoda Waiting", page.Markup), TimeSpan.FromSeconds(15));
        });
    }
}
