/*
 * Creates one record of each kind through the application's services inside a new clinic, then
 * asks the report renderer for every report type in both html and pdf and checks each output. All
 * records share one patient, and several report types take that patient's id rather than an id of
 * their own record. Render failures are collected into a list instead of failing at once, so a
 * single run names every broken type and format before the final assertion.
 */
using System.Text;
using ValmeRex.Data.Models;
using ValmeRex.Reporting;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Tests.Jobs;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ValmeRex.Tests.Reporting;

/// <summary>
/// Each report type not covered by J12/J13 renders from one record made through the 005 services,
/// as html (holding a value of that record) and as pdf.
/// </summary>
[Collection(ServerCollection.Name)]
public sealed class ReportTypesTests(ServerFixture server)
{
    [Fact]
    public async Task Every_report_type_renders_its_record_as_html_and_pdf()
    {
        // The clinic comes from the HTTP onboarding flow of the shared server, and every service
        // call below runs in a scope bound to that clinic's tenant, so all records belong to it.
        var clinic = await server.CreateClinicAsync("Reports All Types");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patient = await J12_DocumentsTests.AddPatientAsync(sp, "Rania Reported");
            // The employee's id is used below as the lab order's OrderedById.
            var doctor = Ok(await sp.GetRequiredService<IEmployeeService>().CreateEmployeeAsync(
                new EmployeeCreateUpdateDto { Name = "Dr Karim Signer", IsActive = true, IsClinician = true }));
            // The booking dated today only supplies the examination's BookingId; the examination's
            // subjective note is the text the visit summary must show.
            var booking = await J13_ReportsTests.BookAsync(sp, patient.Id, DateTime.Today);
            var examination = Ok(await sp.GetRequiredService<IExaminationService>().CreateExaminationAsync(
                new ExaminationCreateUpdateDto { BookingId = booking.Id, Date = DateTime.Today, SubjectiveData = "Persistent wheezing" }));

            var invoice = await sp.GetRequiredService<IBillingService>().CreateInvoiceAsync(new InvoiceCreateDto
            {
                PatientId = patient.Id, Items = [new InvoiceItemCreateDto { Description = "Spirometry session", Quantity = 1, UnitPrice = 350 }]
            });
            var referral = await sp.GetRequiredService<IReferralService>().CreateReferralAsync(new ReferralDto
            {
                PatientId = patient.Id, ReferralDate = DateTime.Today, Reason = "Pulmonology opinion", ExternalDoctorName = "Dr Hala Lungwell"
            });
            // The period runs from one month back to tomorrow, so records made today fall inside
            // it; the statement html is only checked for the patient's name.
            var statement = Ok(await sp.GetRequiredService<IPatientStatementService>().GenerateStatementAsync(new PatientStatementCreateDto
            {
                PatientId = patient.Id, PeriodStart = DateTime.Today.AddMonths(-1), PeriodEnd = DateTime.Today.AddDays(1), Notes = "Statement for Rania"
            }));
            var labs = sp.GetRequiredService<ILabService>();
            // The template's name is the text both the requisition and the result report must
            // show, since both render from the same order.
            var test = await labs.CreateTestTemplateAsync(new CreateLabTestTemplateDto { Code = "FERR", Name = "Ferritin level", Unit = "ng/mL", Cost = 90 });
            var order = await labs.CreateOrderAsync(new CreateLabOrderDto
            {
                PatientId = patient.Id, TestIds = [test.Id], OrderedById = doctor.Id, Priority = "Routine", ClinicalNotes = "Fatigue work-up"
            });
            var vaccinations = sp.GetRequiredService<IVaccinationService>();
            var vaccine = Ok(await vaccinations.CreateVaccineAsync(new VaccineDto { Name = "Tetravax Booster", DoseCount = 1, StandardDoses = 1 }));
            // This result is checked but not kept: the immunization report is rendered by patient
            // id and must list the vaccine's name.
            Ok(await vaccinations.CreateRecordAsync(new VaccinationRecordCreateDto
            {
                PatientId = patient.Id, VaccineId = vaccine.Id, AdministeredDate = DateTime.Today, BatchNumber = "LOT-7731"
            }));
            // The pharmacy phone is a second expected value for the same e-prescription report, so
            // two cases below share this record.
            var ePrescription = Ok(await sp.GetRequiredService<IEPrescriptionService>().CreateOrUpdateAsync(new EPrescriptionCreateUpdateDto
            {
                PatientId = patient.Id, MedicationName = "Salbutamix Inhaler", Dosage = "2 puffs", Frequency = "as needed", Quantity = 1,
                PharmacyPhone = "0233334444"
            }));
            var insurance = sp.GetRequiredService<IInsuranceService>();
            var provider = await insurance.CreateProviderAsync(new InsuranceProviderDto { Name = "Nile Mutual Health", IsActive = true });
            // The policy starts a year back, before the claim's service date of today; the claim
            // report is checked for the provider's name rather than text typed on the claim.
            var policy = await insurance.CreatePolicyAsync(new InsurancePolicyDto
            {
                PolicyNumber = "POL-5521", PatientId = patient.Id, InsuranceProviderId = provider.Id, StartDate = DateTime.Today.AddYears(-1),
                CoveragePercentage = 80, IsPrimary = true
            });
            var claim = await insurance.CreateClaimAsync(new InsuranceClaimDto
            {
                InsurancePolicyId = policy.Id, InsuranceProviderId = provider.Id, PatientId = patient.Id, ServiceDate = DateTime.Today,
                ClaimedAmount = 350, ServiceDescription = "Spirometry session"
            });
            // The null-forgiving operator treats the response as present once Ok has asserted
            // success.
            var priorAuth = Ok(await sp.GetRequiredService<IPriorAuthorizationService>().CreateOrUpdateAsync(new PriorAuthCreateUpdateDto
            {
                PatientId = patient.Id, ServiceCode = "94010", ServiceDescription = "Bronchoscopy approval", Status = PriorAuthStatus.Pending
            }))!;
            var carePlan = Ok(await sp.GetRequiredService<ICarePlanService>().CreateAsync(new CarePlanCreateDto
            {
                PatientId = patient.Id, Title = "Asthma control plan", Goals = "No night symptoms", StartDate = DateTime.Today
            }));
            var procedure = Ok(await sp.GetRequiredService<IProcedureService>().CreateProcedureAsync(new ProcedureRecordDto
            {
                PatientId = patient.Id, ProcedureName = "Flexible bronchoscopy", ProcedureCode = "31622", ScheduledDate = DateTime.Today, Status = "Scheduled"
            }));
            // The measurement is reached through the patient id; the growth chart html must
            // contain the weight 61.5 as text.
            Ok(await sp.GetRequiredService<IGrowthChartService>().AddMeasurementAsync(new GrowthMeasurementCreateDto
            {
                PatientId = patient.Id, WeightKg = 61.5, HeightCm = 168, Notes = "Growth check"
            }));
            var medStatement = Ok(await sp.GetRequiredService<IMedicationStatementService>().CreateStatementAsync(new MedicationStatementDto
            {
                PatientId = patient.Id, MedicationName = "Montelukor 10", Dosage = "10 mg", Frequency = "nightly", DateAsserted = DateTime.Today,
                Status = MedicationStatementStatus.Active
            }));
            var treatmentPlan = Ok(await sp.GetRequiredService<ITreatmentPlanService>().SavePlanAsync(new TreatmentPlanSaveDto
            {
                PatientId = patient.Id, Title = "Breathing rehab", Items = [new TreatmentPlanItemDto { Description = "Pulmonary rehab course", Price = 1200 }]
            }));

            // (report type, entity id or null for the parametric one, a value the html must hold)
            var year = DateTime.Today.Year.ToString();
            // Eighteen cases, each rendered in two formats, make 36 renders; a null id marks the
            // parametric monthly report, which takes its inputs from a dictionary instead of an
            // entity.
            var cases = new (string Type, Guid? Id, string Expected)[]
            {
                (ReportTypes.Invoice, invoice.Id, "Spirometry session"),
                (ReportTypes.Referral, referral.Id, "Pulmonology opinion"),
                (ReportTypes.PatientStatement, statement.Id, "Rania Reported"),
                (ReportTypes.LabRequisition, order.Id, "Ferritin level"),
                (ReportTypes.LabResult, order.Id, "Ferritin level"),
                (ReportTypes.VisitSummary, examination.Id, "Persistent wheezing"),
                (ReportTypes.PatientVisitSummary, patient.Id, "Rania Reported"),
                (ReportTypes.ImmunizationRecord, patient.Id, "Tetravax Booster"),
                (ReportTypes.EPrescription, ePrescription.Id, "Salbutamix Inhaler"),
                (ReportTypes.EPrescription, ePrescription.Id, "0233334444"),
                (ReportTypes.InsuranceClaim, claim.Id, "Nile Mutual Health"),
                (ReportTypes.PriorAuthorization, priorAuth.Id, "Bronchoscopy approval"),
                (ReportTypes.CarePlan, carePlan.Id, "Asthma control plan"),
                (ReportTypes.ProcedureNote, procedure.Id, "Flexible bronchoscopy"),
                (ReportTypes.GrowthChart, patient.Id, "61.5"),
                (ReportTypes.MedicationStatement, medStatement.Id, "Montelukor 10"),
                (ReportTypes.TreatmentPlan, treatmentPlan.Id, "Pulmonary rehab course"),
                (ReportTypes.MonthlyStats, null, year),
            };

            var render = sp.GetRequiredService<IReportRenderService>();
            // Today's year and month are passed as strings, so the monthly report covers the
            // current month and its html must contain the year string.
            var monthly = new Dictionary<string, string> { ["year"] = year, ["month"] = DateTime.Today.Month.ToString() };
            var failures = new List<string>();
            foreach (var (type, id, expected) in cases)
            {
                foreach (var format in new[] { "html", "pdf" })
                {
                    // An entity id selects RenderAsync with that id; otherwise the parametric
                    // overload receives the year and month dictionary.
                    var result = id is { } entityId
                        ? await render.RenderAsync(type, entityId, format)
                        : await render.RenderParametricAsync(type, monthly, format);
                    // An invalid result records its error message and skips the content checks,
                    // since there is no data to inspect.
                    if (!result.Valid) { failures.Add($"{type}/{format}: {result.GetErrorMessage()}"); continue; }
                    var data = result.Response.Data;
                    // A pdf must begin with the bytes "%PDF-"; Latin-1 maps each byte to one
                    // character, and Math.Min keeps output shorter than five bytes from
                    // overrunning the array.
                    if (format == "pdf" && !Encoding.Latin1.GetString(data, 0, Math.Min(5, data.Length)).StartsWith("%PDF-"))
                        failures.Add($"{type}/pdf: no %PDF header");
                    // Html is decoded as UTF-8 and searched with an ordinal, case-sensitive
                    // Contains for the expected text.
                    if (format == "html" && !Encoding.UTF8.GetString(data).Contains(expected))
                        failures.Add($"{type}/html: lacks '{expected}'");
                }
            }
            // Asserting on the collected list makes the failure message show every type and format
            // that went wrong.
            Assert.Empty(failures);
        });
    }

    /// <summary>
    /// Unwraps a service OperationResult: a failed result stops the test with the service's error
    /// message as the assertion text, and a valid one yields its Response. Services that return
    /// entities directly are used without this helper.
    /// </summary>
    private static T Ok<T>(ValmeRex.Services.OperationResult<T> result)
    {
        Assert.True(result.Valid, result.GetErrorMessage());
        return result.Response;
    }
}
