/*
 * Integration tests for patient documents, each run in its own clinic tenant on the shared server
 * fixture. They save and issue medical certificates, create one through the template service, and
 * render both through the report renderer as PDF or HTML. Other tests cover FHIR export logs and
 * payloads, consent signature and witness rules, custom form versions, document search across
 * scopes and tenants, and survey edits that keep their answers. AddPatientAsync is the shared step
 * that creates each patient with the next patient code. Tests that compare printed dates or words
 * first switch the thread culture to English, so the expected strings match what is rendered.
 */
using System.Globalization;
using System.Text;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Reporting;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ValmeRex.Tests.Jobs;

[Collection(ServerCollection.Name)]
public sealed class J12_DocumentsTests(ServerFixture server)
{
    [Fact]
    public async Task A_certificate_is_created_issued_and_downloaded_as_pdf()
    {
        var clinic = await server.CreateClinicAsync("J12 Certificates");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patient = await AddPatientAsync(sp, "Mona Certified");
            var certificates = sp.GetRequiredService<IMedicalCertificateService>();

            // As the /certificates page saves its dialog and then issues the row.
            var saved = await certificates.CreateOrUpdateAsync(new MedicalCertificateCreateUpdateDto
            {
                PatientId = patient.Id, CertificateType = MedicalCertificateType.FitToWork,
                Diagnosis = "Acute tonsillitis", SickLeaveDays = 3, Recommendations = "Rest at home",
                ValidFrom = DateTime.Today, ValidTo = DateTime.Today.AddDays(3)
            });
            // If the save fails, the service's error message becomes the assertion message.
            Assert.True(saved.Valid, saved.GetErrorMessage());
            // A saved certificate starts as Draft, and only IssueAsync moves it to Issued.
            Assert.Equal(MedicalCertificateStatus.Draft, saved.Response.Status);
            Assert.True((await certificates.IssueAsync(saved.Response.Id)).Valid);
            var listed = Assert.Single((await certificates.GetByPatientAsync(patient.Id)).Response);
            Assert.Equal(MedicalCertificateStatus.Issued, listed.Status);

            // The row's Print button opens /print/MedicalCertificate/{id}, which renders and downloads the PDF,
            // here in English (a language another test picks stays the process default).
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en");
            var render = sp.GetRequiredService<IReportRenderService>();
            var pdf = await render.RenderAsync(ReportTypes.MedicalCertificate, listed.Id);
            Assert.True(pdf.Valid, pdf.GetErrorMessage());
            Assert.Equal("application/pdf", pdf.Response.ContentType);
            // A PDF file begins with the ASCII bytes "%PDF-", so the first five bytes are decoded
            // and checked.
            Assert.StartsWith("%PDF-", Encoding.ASCII.GetString(pdf.Response.Data, 0, 5));

            // The third argument asks for HTML, which lets the rendered text be searched.
            var html = await render.RenderAsync(ReportTypes.MedicalCertificate, listed.Id, "html");
            Assert.True(html.Valid, html.GetErrorMessage());
            var text = Encoding.UTF8.GetString(html.Response.Data);
            Assert.Contains("Mona Certified", text);
            Assert.Contains("Acute tonsillitis", text);
            Assert.Contains(listed.CertificateNumber, text);
            // The type prints as words, the status by name, with the issue date.
            Assert.Contains(">Fit to work<", text);
            Assert.Contains(">Issued<", text);
            // IssueDate is formatted as a short date in the English culture set above, matching
            // how the page prints it.
            Assert.Contains(listed.IssueDate.ToString("d"), text);
            // From, To, the number of days and the recommendations the dialog saved.
            Assert.Contains(DateTime.Today.AddDays(3).ToString("d"), text);
            // The three sick-leave days appear as an element that holds only 3.
            Assert.Contains(">3<", text);
            Assert.Contains("Rest at home", text);

            // Another clinic's document search does not find this clinic's documents.
            await sp.GetRequiredService<IDocumentService>().UploadDocumentAsync(new DocumentUploadDto { PatientId = patient.Id, FileName = "sick-note.pdf", FileData = [1] });
            var neighbour = await server.CreateClinicAsync("J12 Neighbour");
            await server.InTenantAsync(neighbour.TenantId, async other =>
                Assert.Empty(await other.GetRequiredService<IDocumentService>().SearchDocumentsAsync("sick-note")));
        });
    }

    [Fact]
    public async Task A_certificate_from_a_template_lists_and_prints_its_own_type_dates_and_days()
    {
        var clinic = await server.CreateClinicAsync("J12 Template Certificate");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patient = await AddPatientAsync(sp, "Hala Templated");
            // As /certificates' "New from template" saves Medical fitness for five days.
            var made = JobSteps.Ok(await sp.GetRequiredService<ICertificateService>().CreateCertificateAsync(new MedicalCertificateCreateDto
            {
                PatientId = patient.Id, Type = "FitToWork", StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(4), NumberOfDays = 5
            }));
            var listed = Assert.Single(JobSteps.Ok(await sp.GetRequiredService<IMedicalCertificateService>().GetByPatientAsync(patient.Id)));
            Assert.Equal((MedicalCertificateType.FitToWork, DateTime.Today, DateTime.Today.AddDays(4), 5), (listed.CertificateType, listed.ValidFrom, listed.ValidTo, listed.SickLeaveDays));
            // The template path must still stamp an issue date instead of leaving the default
            // value.
            Assert.NotEqual(default, listed.IssueDate);
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en");
            // The id returned by the template service must be one the renderer can load.
            var html = JobSteps.Ok(await sp.GetRequiredService<IReportRenderService>().RenderAsync(ReportTypes.MedicalCertificate, made.Id, "html"));
            Assert.Contains(">Fit to work<", Encoding.UTF8.GetString(html.Data));
        });
    }

    [Fact]
    public async Task A_patient_exported_on_the_fhir_page_is_listed_with_its_resource_id_on_the_integrations_tab()
    {
        var clinic = await server.CreateClinicAsync("J12 FHIR");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patient = await AddPatientAsync(sp, "Fadi Exported");
            JobSteps.Ok(await sp.GetRequiredService<IFhirService>().ExportPatientAsync(patient.Id));
            // The clinic is new, so the export writes the only log row, keyed by the patient id.
            var log = Assert.Single(JobSteps.Ok(await sp.GetRequiredService<IFhirIntegrationService>().GetExportLogsAsync()));
            Assert.Equal(patient.Id, log.ResourceId);

            // The integrations tab's own export names the patient's gender by its code.
            var db = sp.GetRequiredService<ClinicDbContext>();
            (await db.Patients.SingleAsync(p => p.Id == patient.Id)).GenderId = Guid.Parse("22222222-2222-2222-2222-222222222222");
            // The gender id is written straight to the clinic database and saved before the
            // integrations export reads the patient.
            await db.SaveChangesAsync();
            var exported = JobSteps.Ok(await sp.GetRequiredService<IFhirIntegrationService>().ExportResourceAsync(new FhirExportRequestDto { ResourceType = "Patient", ResourceId = patient.Id }));
            // The stored request payload is checked, not the returned log. The match expects
            // compact JSON with no spaces.
            Assert.Contains("\"gender\":\"female\"", (await db.Set<FhirExportLog>().SingleAsync(l => l.Id == exported.Id)).RequestPayload);
        });
    }

    [Fact]
    public async Task A_consent_follows_its_templates_signature_and_witness_rules()
    {
        var clinic = await server.CreateClinicAsync("J12 Consents");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patient = await AddPatientAsync(sp, "Omar Consenting");
            var consents = sp.GetRequiredService<IConsentService>();
            // The template requires both a signature and a witness and stays valid for 30 days.
            // These rules drive the refusals below.
            var template = (await consents.CreateTemplateAsync(new ConsentTemplateDto
            {
                Name = "Extraction consent", Type = nameof(ConsentType.GeneralTreatment), Language = "en",
                BodyTemplate = "I agree to the extraction of tooth 36.", RequiresSignature = true,
                RequiresWitness = true, ValidForDays = 30
            })).Response;
            // A data URI with an image/png prefix is the shape the signature must have.
            const string signature = "data:image/png;base64,iVBORw0KGgo=";
            // This local factory varies only the signature, the signer and the witness, so each
            // refused call below lacks exactly one of them.
            ConsentFormCreateDto Form(string? sig, string? signer, string? witness) => new()
            {
                PatientId = patient.Id, ConsentTemplateId = template.Id, Type = nameof(ConsentType.GeneralTreatment),
                IsGranted = true, SignatureData = sig, SignedByName = signer, WitnessName = witness
            };

            Assert.False((await consents.CreateConsentAsync(Form(null, "Omar", "Nurse Hala"))).Valid);
            Assert.False((await consents.CreateConsentAsync(Form(signature, "Omar", null))).Valid);
            Assert.False((await consents.CreateConsentAsync(Form(signature, null, "Nurse Hala"))).Valid);
            // A signature that is not an image data URI is refused even when the signer and
            // witness are present.
            Assert.False((await consents.CreateConsentAsync(Form("not-an-image", "Omar", "Nurse Hala"))).Valid);
            // A refusal needs neither signature nor witness.
            var refusal = Form(null, null, null);
            refusal.IsGranted = false;
            Assert.True((await consents.CreateConsentAsync(refusal)).Valid);

            // Here the creating user's id is passed as well.
            var granted = await consents.CreateConsentAsync(Form(signature, "Omar", "Nurse Hala"), clinic.UserId);
            Assert.True(granted.Valid, granted.GetErrorMessage());
            // The consent text is copied from the template body.
            Assert.Equal("I agree to the extraction of tooth 36.", granted.Response.ConsentText);
            Assert.NotNull(granted.Response.ExpiryDate);
            // The expiry is the local date plus ValidForDays (30). Only the dates are compared, so
            // the time of day does not matter.
            Assert.Equal(DateTime.Now.AddDays(30).Date, granted.Response.ExpiryDate!.Value.Date);
            // Two consents are listed, the refusal and the granted one, so none of the refused
            // forms was stored.
            Assert.Equal(2, (await consents.GetPatientConsentsAsync(patient.Id)).Response.Count());

            var html = await sp.GetRequiredService<IReportRenderService>().RenderAsync(ReportTypes.ConsentForm, granted.Response.Id, "html");
            Assert.True(html.Valid, html.GetErrorMessage());
            Assert.Contains("Omar Consenting", Encoding.UTF8.GetString(html.Response.Data));
        });
    }

    [Fact]
    public async Task The_custom_forms_list_shows_the_version_and_the_document_search_the_patient()
    {
        var clinic = await server.CreateClinicAsync("J12 Forms");
        // InTenantAsync returns the patient out of this scope, so the later scope can compare
        // names.
        var patient = await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var forms = sp.GetRequiredService<ICustomFormService>();
            var form = JobSteps.Ok(await forms.CreateFormAsync(new CustomFormCreateDto { Name = "Intake", FormType = nameof(CustomFormType.PatientIntake), Category = "Orthopaedics" }));
            Assert.Equal("Orthopaedics", form.Category);
            // The update sends only a new name, and the form's version still rises from 1 to 2.
            Assert.Equal(2, JobSteps.Ok(await forms.UpdateFormAsync(form.Id, new CustomFormCreateDto { Name = "Intake v2" })).Version);
            var patient = await AddPatientAsync(sp, "Dina Documented");
            await sp.GetRequiredService<IDocumentService>().UploadDocumentAsync(new DocumentUploadDto { PatientId = patient.Id, FileName = "x-ray.pdf", FileData = [1] });
            return patient;
        });
        // /documents, opened later, searches every patient's documents.
        await server.InTenantAsync(clinic.TenantId, async sp =>
            Assert.Equal(patient.Name, Assert.Single(await sp.GetRequiredService<IDocumentService>().SearchDocumentsAsync("x-ray")).PatientName));
    }

    [Fact]
    public async Task Renaming_a_survey_on_the_surveys_page_keeps_its_answers()
    {
        var clinic = await server.CreateClinicAsync("J12 Surveys");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var surveys = sp.GetRequiredService<ISurveyService>();
            var created = JobSteps.Ok(await surveys.CreateSurveyAsync(new SurveyDto
            {
                Title = "Visit feedback", Description = "Asked after each visit",
                Questions = [new SurveyQuestionDto { QuestionText = "How was the visit?", Type = "Rating", DisplayOrder = 1 }]
            }));
            var question = Assert.Single(created.Questions);
            JobSteps.Ok(await surveys.SubmitResponseAsync(new SurveySubmitDto
            {
                SurveyId = created.Id, Answers = [new SurveyAnswerDto { SurveyQuestionId = question.Id, RatingValue = 4 }]
            }));

            // The /surveys page edits the listed row and saves it whole.
            var row = Assert.Single(JobSteps.Ok(await surveys.GetAllSurveysAsync()), s => s.Id == created.Id);
            row.Title = "Visit feedback 2026";
            JobSteps.Ok(await surveys.UpdateSurveyAsync(row));

            // After the rename, there is still one response with one answer, so updating the
            // survey did not replace the question the answer points to.
            var answer = Assert.Single(Assert.Single(JobSteps.Ok(await surveys.GetSurveyResponsesAsync(created.Id))).Answers);
            Assert.Equal((question.Id, 4), (answer.SurveyQuestionId, answer.RatingValue));
        });
    }

    /// <summary>
    /// Other test classes can reach this helper because it is internal and static. It returns the
    /// created patient's DTO.
    /// </summary>
    internal static async Task<PatientDto> AddPatientAsync(IServiceProvider sp, string name)
    {
        var patients = sp.GetRequiredService<IPatientService>();
        var created = await patients.CreatePatientAsync(new PatientCreateUpdateDto
        {
            Code = await patients.GetNextPatientCodeAsync(), Name = name, BirthDate = new DateTime(1985, 4, 12),
            Phone01 = "01000000" + Random.Shared.Next(100, 999)
        });
        Assert.True(created.Valid, created.GetErrorMessage());
        return created.Response;
    }
}
