/*
 * Checks the reports the system renders: a prescription built from an examination, a printed
 * e-prescription, the daily bookings report with its status counts, each clinic's own header
 * details, and a prescription template edited in the web report designer. Records are made through
 * the services with BookAsync and MedicationAsync below and with AddPatientAsync from the
 * documents tests, then rendered through IReportRenderService either as a PDF, checked by its byte
 * structure, or as HTML, searched for the saved values. Only the designer test leaves the service
 * provider and uses HTTP, first through an API client with the clinic's token and then through a
 * browser-like client.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.RegularExpressions;
using ValmeRex.Reporting;
using ValmeRex.Reporting.DTOs;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ValmeRex.Tests.Jobs;

[Collection(ServerCollection.Name)]
public sealed class J13_ReportsTests(ServerFixture server)
{
    [Fact]
    public async Task A_prescription_pdf_holds_the_patients_medications()
    {
        var clinic = await server.CreateClinicAsync("J13 Prescriptions");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patient = await J12_DocumentsTests.AddPatientAsync(sp, "Samir Prescribed");
            var booking = await BookAsync(sp, patient.Id, DateTime.Today);
            // Two prescriptions, each on a freshly created medication, are attached to an
            // examination on today's booking; only one of them has notes.
            var examination = await sp.GetRequiredService<IExaminationService>().CreateExaminationAsync(new ExaminationCreateUpdateDto
            {
                BookingId = booking.Id, Date = DateTime.Today, SubjectiveData = "Sore throat",
                Prescriptions =
                [
                    new PrescriptionCreateDto { MedicationId = await MedicationAsync(sp, "Amoxiclavix 625"), Duration = 7, Notes = "after meals" },
                    new PrescriptionCreateDto { MedicationId = await MedicationAsync(sp, "Paracetolix 500"), Duration = 3 }
                ]
            });
            Assert.True(examination.Valid, examination.GetErrorMessage());

            // The /reports page's Prescription tab renders the chosen examination.
            var render = sp.GetRequiredService<IReportRenderService>();
            var pdf = await render.RenderPrescriptionAsync(examination.Response.Id);
            Assert.True(pdf.Valid, pdf.GetErrorMessage());
            Assert.Equal("application/pdf", pdf.Response.ContentType);
            // Latin1 maps each byte to exactly one character, so the binary parts of the PDF
            // survive the conversion and its markers can be searched as text.
            var raw = Encoding.Latin1.GetString(pdf.Response.Data);
            Assert.StartsWith("%PDF-", raw);
            // The word boundary keeps /Pages from counting, so at least one real page object must
            // be present.
            Assert.True(Regex.Matches(raw, @"/Type\s*/Page\b").Count >= 1);
            // The last 32 characters must hold the end-of-file marker, which shows the file was
            // written through to its end.
            Assert.Contains("%%EOF", raw[^32..]);

            // The same examination rendered as HTML must name the patient, both medications and
            // the note.
            var html = Encoding.UTF8.GetString((await render.RenderPrescriptionAsync(examination.Response.Id, "html")).Response.Data);
            Assert.Contains("Samir Prescribed", html);
            Assert.Contains("Amoxiclavix 625", html);
            Assert.Contains("Paracetolix 500", html);
            Assert.Contains("after meals", html);
        });
    }

    [Fact]
    public async Task An_e_prescription_made_on_e_prescribing_prints_its_number_prescriber_date_and_items()
    {
        var clinic = await server.CreateClinicAsync("J13 E-prescription");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patient = await J12_DocumentsTests.AddPatientAsync(sp, "Erx Printed");
            var doctor = JobSteps.Ok(await sp.GetRequiredService<IEmployeeService>().CreateEmployeeAsync(new EmployeeCreateUpdateDto { Name = "Dr Writer", IsActive = true, IsClinician = true }));
            var created = JobSteps.Ok(await sp.GetRequiredService<IEPrescribingService>().CreatePrescriptionAsync(new EPrescriptionDto
            {
                PatientId = patient.Id, PrescribedByEmployeeId = doctor.Id,
                Items = [new EPrescriptionItemDto { MedicationId = await MedicationAsync(sp, "Cefalexor 500"), Dosage = "1 capsule", Frequency = "every 8 hours", DurationDays = 5 }]
            }));

            // The row's Print button opens /print/EPrescription/{id}.
            var html = Encoding.UTF8.GetString(JobSteps.Ok(await sp.GetRequiredService<IReportRenderService>().RenderAsync(ReportTypes.EPrescription, created.Id, "html")).Data);
            Assert.Contains(created.PrescriptionNumber, html);
            Assert.Contains("Dr Writer", html);
            Assert.Contains("Cefalexor 500", html);
            Assert.Contains("every 8 hours", html);
            // The default DateTime, formatted as a short date, must not appear, which shows the
            // prescription's date was filled in and not left unset.
            Assert.DoesNotContain(default(DateTime).ToString("d"), html);
        });
    }

    [Fact]
    public async Task The_daily_bookings_report_counts_only_that_days_bookings_by_status()
    {
        var clinic = await server.CreateClinicAsync("J13 Daily");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var bookings = sp.GetRequiredService<IBookingService>();
            // A day two days ahead; the clinic is new, so only the bookings made in this test can
            // fall on it.
            var day = DateTime.Today.AddDays(2);
            var seen = await BookAsync(sp, (await J12_DocumentsTests.AddPatientAsync(sp, "Day Seen")).Id, day);
            var absent = await BookAsync(sp, (await J12_DocumentsTests.AddPatientAsync(sp, "Day Absent")).Id, day);
            // Fifteen hours into the same day, so it still counts for that day and stays pending;
            // the next booking is on the following day and must be left out.
            await BookAsync(sp, (await J12_DocumentsTests.AddPatientAsync(sp, "Day Waiting")).Id, day.AddHours(15));
            await BookAsync(sp, (await J12_DocumentsTests.AddPatientAsync(sp, "Other Day")).Id, day.AddDays(1));
            Assert.True((await bookings.MarkAsExaminedAsync(seen.Id)).Valid);
            Assert.True((await bookings.MarkAsAbsentAsync(absent.Id)).Valid);

            var report = await sp.GetRequiredService<IReportService>().GetDailyBookingReportAsync(day);
            // Three bookings fall on the day, one examined, one marked absent and one untouched,
            // which gives the totals (3, 1, 1, 1).
            Assert.Equal((3, 1, 1, 1), (report.TotalBookings, report.CompletedCount, report.PendingCount, report.AbsentCount));

            // /rprint/DailyBookings?date=… renders the same figures.
            var render = sp.GetRequiredService<IReportRenderService>();
            // The date parameter is passed as text in yyyy-MM-dd form.
            var parameters = new Dictionary<string, string> { ["date"] = day.ToString("yyyy-MM-dd") };
            var html = await render.RenderParametricAsync(ReportTypes.DailyBookings, parameters, "html");
            Assert.True(html.Valid, html.GetErrorMessage());
            var text = Encoding.UTF8.GetString(html.Response.Data);
            Assert.Contains("Day Seen", text);
            Assert.Contains("Day Waiting", text);
            Assert.DoesNotContain("Other Day", text);
            // Without a format argument the same parameters produce a PDF.
            var pdf = await render.RenderParametricAsync(ReportTypes.DailyBookings, parameters);
            Assert.StartsWith("%PDF-", Encoding.Latin1.GetString(pdf.Response.Data, 0, 5));

            // An unknown report name and an examination id that matches nothing both come back
            // invalid rather than throwing.
            Assert.False((await render.RenderParametricAsync("NoSuchReport", parameters)).Valid);
            Assert.False((await render.RenderPrescriptionAsync(Guid.NewGuid())).Valid);
        });
    }

    [Fact]
    public async Task Each_clinic_prints_its_own_name_and_the_address_it_saved_not_another_clinics()
    {
        // Two clinics are created so that each one's printout can be told apart from the other's.
        var clinics = new[] { await server.CreateClinicAsync("J13 Address One"), await server.CreateClinicAsync("J13 Address Two") };
        // Maps each tenant id to the name its clinic was created with, for the lookup in the
        // second loop.
        var names = new Dictionary<Guid, string> { [clinics[0].TenantId] = "J13 Address One", [clinics[1].TenantId] = "J13 Address Two" };
        // /clinic-settings' Details tab saves the address and phone as clinic-wide settings.
        foreach (var clinic in clinics)
            await server.InTenantAsync(clinic.TenantId, sp => sp.GetRequiredService<IUserSettingsService>()
                .SetSettingsAsync(new() { ["clinic.address"] = $"{clinic.TenantId} Street", ["clinic.phone"] = "0100" }));

        // Rendering starts only after both clinics' settings are saved; each saved address
        // contains its own tenant id, so finding that text shows the report read this clinic's
        // setting.
        foreach (var clinic in clinics)
            await server.InTenantAsync(clinic.TenantId, async sp =>
            {
                // The report is rendered with an empty parameter set, since only the header
                // content is checked.
                var html = await sp.GetRequiredService<IReportRenderService>().RenderParametricAsync(ReportTypes.DailyBookings, new Dictionary<string, string>(), "html");
                var text = Encoding.UTF8.GetString(html.Response.Data);
                Assert.Contains($"{clinic.TenantId} Street", text);
                Assert.Contains(names[clinic.TenantId], text);
            });
    }

    [Fact]
    public async Task A_template_edited_in_the_report_designer_prints_with_the_edit()
    {
        var clinic = await server.CreateClinicAsync("J13 Designer");
        // The report designer page opens the clinic's editable copy in the designer frame.
        var templateId = await server.InTenantAsync(clinic.TenantId, async sp =>
            JobSteps.Ok(await sp.GetRequiredService<IReportTemplateService>().GetOrCreateEditableTemplateIdAsync(ReportTypes.Prescription)));
        // The API client carries the clinic's access token and asks for a handoff ticket.
        using var api = server.CreateClient(clinic.AccessToken);
        var handoff = await ServerFixture.PostAsync<WebHandoffTicketResponse>(api, "api/client-session/handoff", new WebHandoffTicketRequest());
        using var browser = J02Accounts.Browser(server);
        // The browser-like client visits the ticket's redemption URL before any designer request,
        // and the designer page and template calls after it are expected to succeed.
        await browser.GetAsync(handoff.RedemptionUrl);
        Assert.Equal(HttpStatusCode.OK, (await browser.GetAsync("designer/index.html")).StatusCode);
        var template = await browser.GetFromJsonAsync<ReportTemplateDetailDto>($"_fr/templates/{templateId}");
        // The edit renames the element whose Text attribute is exactly Medication; if that text
        // were absent, Replace would change nothing and the final assertion would fail.
        var edited = template!.FrxContent.Replace("Text=\"Medication\"", "Text=\"Drug (edited)\"");
        // The edited template goes back by PUT under the same id, as plain string content.
        Assert.Equal(HttpStatusCode.OK, (await browser.PutAsync($"_fr/templates/{templateId}", new StringContent(edited))).StatusCode);

        // A new scope of the same clinic renders a prescription, which must now use the edited
        // copy.
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var booking = await BookAsync(sp, (await J12_DocumentsTests.AddPatientAsync(sp, "Designer Patient")).Id, DateTime.Today);
            var examination = JobSteps.Ok(await sp.GetRequiredService<IExaminationService>().CreateExaminationAsync(new ExaminationCreateUpdateDto
            {
                BookingId = booking.Id, Date = DateTime.Today,
                Prescriptions = [new PrescriptionCreateDto { MedicationId = await MedicationAsync(sp, "Paracetolix 500"), Duration = 3 }]
            }));
            var html = await sp.GetRequiredService<IReportRenderService>().RenderPrescriptionAsync(examination.Id, "html");
            Assert.Contains("Drug (edited)", Encoding.UTF8.GetString(html.Response.Data));
        });
    }

    /// <summary>
    /// Shared with other test classes; it books the patient at the given date and time and fails
    /// the test if the booking is refused.
    /// </summary>
    internal static async Task<BookingDto> BookAsync(IServiceProvider sp, Guid patientId, DateTime date)
    {
        var booking = await sp.GetRequiredService<IBookingService>().CreateBookingAsync(new BookingCreateUpdateDto { PatientId = patientId, Date = date });
        Assert.True(booking.Valid, booking.GetErrorMessage());
        return booking.Response;
    }

    private static async Task<Guid> MedicationAsync(IServiceProvider sp, string name)
    {
        // Every medication gets the same strength and dosage form; only the name varies, and it is
        // used as the generic name too.
        var created = await sp.GetRequiredService<IMedicationService>().CreateMedicationAsync(new MedicationCreateUpdateDto
        {
            Name = name, GenericName = name, Strength = "500 mg", DosageForm = "Tablet", IsActive = true
        });
        Assert.True(created.Valid, created.GetErrorMessage());
        return created.Response.Id;
    }
}
