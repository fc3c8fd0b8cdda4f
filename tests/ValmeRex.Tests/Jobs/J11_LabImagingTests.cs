/*
 * Integration tests that drive imaging orders, lab orders, outside-lab settings and dental lab
 * cases through their services, each inside a clinic tenant made just for that test. Every test
 * creates a clinic on the shared server fixture and runs its steps in that clinic's service scope,
 * so its rows start empty and single-result assertions hold. The imaging test also opens a second
 * clinic's scope to check that ids from the first clinic are refused there. The other tests check
 * stored state: a cancelled status, an encrypted key read back through Data Protection, and the
 * dates stamped as a case moves through its stages.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

using static ValmeRex.Tests.Jobs.JobSteps;

namespace ValmeRex.Tests.Jobs;

[Collection(ServerCollection.Name)]
public sealed class J11_LabImagingTests(ServerFixture server)
{
    [Fact]
    public async Task An_imaging_order_moves_through_its_stages()
    {
        var clinic = await server.CreateClinicAsync("J11 Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patientId = await CreatePatientAsync(sp, "J11 Patient");
            var imaging = sp.GetRequiredService<IImagingOrderService>();
            var order = Ok(await imaging.CreateOrderAsync(new ImagingOrderCreateDto
            {
                PatientId = patientId, Modality = ImagingModality.XRay, BodyPart = "Chest", ClinicalIndication = "Cough", Priority = ImagingPriority.Urgent
            }));
            Assert.Equal((ImagingOrderStatus.Ordered, "J11 Patient"), (order.Status, order.PatientName));
            // The order number must carry an IMG- prefix and today's UTC date in yyyyMMdd form,
            // followed by a dash and a suffix.
            Assert.StartsWith($"IMG-{DateTime.UtcNow:yyyyMMdd}-", order.OrderNumber);

            // The imaging-orders queue advances the order: Ordered → Scheduled → InProgress.
            foreach (var next in new[] { ImagingOrderStatus.Scheduled, ImagingOrderStatus.InProgress })
            {
                // The order has to be in the pending queue before each move, both while Ordered
                // and while Scheduled.
                Assert.Contains(Ok(await imaging.GetPendingOrdersAsync()), o => o.Id == order.Id);
                order = Ok(await imaging.UpdateOrderStatusAsync(order.Id, next));
                Assert.Equal(next, order.Status);
            }
            // Reaching InProgress is expected to stamp the performed date.
            Assert.NotNull(order.PerformedDate);

            // The patient's panel writes the report, which closes the order.
            order = Ok(await imaging.ReportResultAsync(new ImagingResultUpdateDto
            {
                OrderId = order.Id, Findings = "Clear lung fields", Impression = "Normal chest"
            }));
            // Comparing value tuples checks status and impression in one assertion, and the
            // message shows both values.
            Assert.Equal((ImagingOrderStatus.Reported, "Normal chest"), (order.Status, order.Impression));
            Assert.NotNull(order.ReportedDate);
            // Once it is reported, the order leaves the pending queue.
            Assert.DoesNotContain(Ok(await imaging.GetPendingOrdersAsync()), o => o.Id == order.Id);
            // The patient is new, so their history must hold exactly this one order.
            var history = Assert.Single(Ok(await imaging.GetOrdersByPatientAsync(patientId)));
            Assert.Equal(("Clear lung fields", ImagingOrderStatus.Reported), (history.Findings, history.Status));

            // Another clinic can neither delete this patient's growth measurement nor deactivate
            // their wearable by its id.
            var growth = Ok(await sp.GetRequiredService<IGrowthChartService>().AddMeasurementAsync(new GrowthMeasurementCreateDto { PatientId = patientId, WeightKg = 70 }));
            var band = Ok(await sp.GetRequiredService<IWearableDeviceService>().RegisterDeviceAsync(new WearableDeviceDto { PatientId = patientId, DeviceName = "Band", DeviceType = "Fitness" }));
            // The neighbour is a separate tenant, so ids from this clinic must not reach its rows.
            var neighbour = await server.CreateClinicAsync("J11 Neighbour");
            await server.InTenantAsync(neighbour.TenantId, async other =>
            {
                // An invalid result means the delete was refused and did not succeed across
                // tenants.
                Assert.False((await other.GetRequiredService<IGrowthChartService>().DeleteMeasurementAsync(growth.Id)).Valid);
                Assert.False((await other.GetRequiredService<IWearableDeviceService>().DeactivateDeviceAsync(band.Id)).Valid);
            });
        });
    }

    [Fact]
    public async Task A_cancelled_lab_order_stays_cancelled_when_its_result_is_verified()
    {
        var clinic = await server.CreateClinicAsync("J11 Lab Cancel");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patientId = await CreatePatientAsync(sp, "J11 Cancel Patient");
            var labs = sp.GetRequiredService<ILabService>();
            var test = await labs.CreateTestTemplateAsync(new CreateLabTestTemplateDto { Code = "HB", Name = "Haemoglobin", Unit = "g/dL", Cost = 40 });
            var doctor = Ok(await sp.GetRequiredService<IEmployeeService>().CreateEmployeeAsync(new EmployeeCreateUpdateDto { Name = "Dr J11 Lab", IsActive = true, IsClinician = true }));
            var order = await labs.CreateOrderAsync(new CreateLabOrderDto { PatientId = patientId, TestIds = [test.Id], OrderedById = doctor.Id, Priority = "Routine" });
            // Cancelling returns a plain bool instead of a result wrapper.
            Assert.True(await labs.CancelOrderAsync(order.Id));

            // The order has one test, so it has exactly one result. The verify call's own outcome
            // is not checked; only the order status that follows matters.
            await labs.VerifyResultAsync(new VerifyLabResultDto { Id = Assert.Single(order.Results).Id });
            // The status is a string here, unlike the enums the other services use.
            Assert.Equal("Cancelled", (await labs.GetOrderAsync(order.Id)).Status);
        });
    }

    [Fact]
    public async Task An_outside_labs_api_key_is_stored_encrypted()
    {
        var clinic = await server.CreateClinicAsync("J11 Lab Key");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var saved = Ok(await sp.GetRequiredService<ILabIntegrationService>().CreateOrUpdateLabConfigAsync(
                new ExternalLabConfigCreateUpdateDto { LabName = "Nile Lab", LabCode = "NL", ApiKey = "lab-secret-123", IsActive = true }));
            // The raw entity is read from the server database so the stored column is seen, not
            // the DTO.
            var stored = await sp.GetRequiredService<ServerDbContext>().Set<ExternalLabConfig>().SingleAsync(c => c.Id == saved.Id);
            Assert.NotEqual("lab-secret-123", stored.ApiKeyEncrypted);
            // The purpose string must match the one the service protects with. Data Protection
            // refuses to unprotect under a different purpose, so this line proves both the
            // encryption and its purpose.
            Assert.Equal("lab-secret-123", sp.GetRequiredService<IDataProtectionProvider>().CreateProtector("ValmeRex.LabIntegration.ApiKey").Unprotect(stored.ApiKeyEncrypted!));
        });
    }

    [Fact]
    public async Task A_lab_case_is_validated_and_stamps_the_dates_of_its_stages()
    {
        var clinic = await server.CreateClinicAsync("J11 Lab");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patientId = await CreatePatientAsync(sp, "J11 Lab Patient");
            var cases = sp.GetRequiredService<ILabCaseService>();
            // A name made only of whitespace counts as empty and is refused.
            Assert.False((await cases.SaveLabAsync(new DentalLabDto { Name = "  " })).Valid);
            var lab = Ok(await cases.SaveLabAsync(new DentalLabDto { Name = "Smile Lab" }));

            var today = DateTime.Today;
            // Each refused case starts from this valid baseline and changes one field, so a
            // failure points to that field.
            LabCaseDto New() => new() { PatientId = patientId, DentalLabId = lab.Id, CaseType = LabCaseType.Crown, Teeth = "14" };
            var badTooth = New(); badTooth.Teeth = "14, 99";
            var negative = New(); negative.LabCost = -1m;
            // The due date falls one day before the sent date.
            var dueBeforeSent = New(); dueBeforeSent.SentDate = today; dueBeforeSent.DueDate = today.AddDays(-1);
            // A random id matches no patient.
            var noPatient = New(); noPatient.PatientId = Guid.NewGuid();
            foreach (var refused in new[] { badTooth, negative, dueBeforeSent, noPatient })
                Assert.False((await cases.SaveCaseAsync(refused)).Valid);

            // A draft with a sent date goes out as Sent.
            var labCase = New(); labCase.Teeth = " 14; 15 "; labCase.SentDate = today; labCase.DueDate = today.AddDays(5); labCase.LabCost = 800m;
            // " 14; 15 " comes back as "14,15": entries split on the semicolon, trimmed, then
            // joined with a bare comma. Because a sent date was set, the draft is saved as Sent.
            var saved = Ok(await cases.SaveCaseAsync(labCase));
            Assert.Equal((LabCaseStatus.Sent, "14,15", "Smile Lab"), (saved.Status, saved.Teeth, saved.LabName));
            // Querying with the exact due date still lists the case, so the due day itself counts.
            Assert.Contains(Ok(await cases.GetDueAsync(today.AddDays(5))), c => c.Id == saved.Id);

            saved = Ok(await cases.SetStatusAsync(saved.Id!.Value, LabCaseStatus.InLab));
            saved = Ok(await cases.SetStatusAsync(saved.Id!.Value, LabCaseStatus.Received));
            // Moving to Received stamps the local date, DateTime.Today, not UTC.
            Assert.Equal(today, saved.ReceivedDate);
            // A received case no longer appears as due.
            Assert.DoesNotContain(Ok(await cases.GetDueAsync(today.AddDays(5))), c => c.Id == saved.Id);
            saved = Ok(await cases.SetStatusAsync(saved.Id!.Value, LabCaseStatus.Fitted));
            Assert.Equal((LabCaseStatus.Fitted, today), (saved.Status, saved.FittedDate));

            // A fitted case is closed: it leaves the open list but stays in the history.
            Assert.DoesNotContain(Ok(await cases.GetCasesAsync()), c => c.Id == saved.Id);
            Assert.Contains(Ok(await cases.GetCasesAsync(openOnly: false, patientId: patientId)), c => c.Id == saved.Id);
        });
    }
}
