/*
 * Integration tests for the medication workflow, each run against its own new clinic inside the
 * shared server fixture. Service-level tests load the catalog, record allergies, interactions and
 * medication statements, then call CheckInteractionsAsync to see which interaction and allergy
 * alerts come back. UI tests render pages and dialogs with bUnit and drive them through component
 * callbacks and localized button labels. Each UI test then reads the saved record back through the
 * matching service. Cross-tenant checks open a second clinic and show that it sees none of the
 * first clinic's data.
 */
using Bunit;
using MudBlazor;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Pages;
using ValmeRex.Shared.UI.Pages.Medications;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using ValmeRex.Shared.UI.Components.Encounters;
using Xunit;

using static ValmeRex.Tests.Jobs.JobSteps;

namespace ValmeRex.Tests.Jobs;

/// <summary>
/// All test classes tagged with this collection share one ServerFixture instance, and xUnit runs
/// them one after another. Every test still creates its own clinic, so the data of one test does
/// not appear in another test's counts.
/// </summary>
[Collection(ServerCollection.Name)]
public sealed class J08_MedicationsTests(ServerFixture server)
{
    [Fact]
    public async Task A_prescription_is_checked_against_the_patients_allergies_and_interactions()
    {
        // A fresh clinic gives this test an empty tenant, so the counts and Single assertions
        // below only see what this test creates.
        var clinic = await server.CreateClinicAsync("J08 Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // The catalog update (Medications page) loads the stand-in's CSV into the medication list.
            var catalog = Ok(await sp.GetRequiredService<IMedicationCatalogUpdateService>().UpdateCatalogAsync());
            // TotalSource counts the rows read from the catalog source (12 here), not how many
            // were added. The rerun test shows that a second pass adds and updates nothing.
            Assert.Equal(12, catalog.TotalSource);
            // The lookup needs the exact catalog name because FindMedicationAsync keeps only exact
            // matches from the search results.
            var ibuprofen = await FindMedicationAsync(sp, "Ibuprofen 400mg 20 F.C. Tab");
            Assert.Equal("Ibuprofen", ibuprofen.GenericName);
            var diclofenac = await FindMedicationAsync(sp, "Diclofenac Sodium 75mg/3ml 3 Amp");

            var patientId = await CreatePatientAsync(sp, "J08 Patient");
            var drugs = sp.GetRequiredService<IDrugInteractionService>();
            Ok(await drugs.AddAllergyAsync(new PatientAllergyCreateDto
            {
                PatientId = patientId, AllergenName = "Amoxicillin", AllergenType = "Drug", Reaction = "Rash", Severity = "Severe"
            }));
            // The allergies page's form names the two medications.
            var nsaids = Ok(await sp.GetRequiredService<IAllergyService>().CreateInteractionAsync(new DrugInteractionDto
            {
                MedicationName1 = ibuprofen.Name, MedicationName2 = diclofenac.Name, Severity = InteractionSeverity.Major, Description = "Two NSAIDs"
            }));
            // Diclofenac becomes an active current medication, so the patient is already taking it
            // when ibuprofen is checked below.
            Ok(await sp.GetRequiredService<IMedicationStatementService>().CreateStatementAsync(new MedicationStatementDto
            {
                PatientId = patientId, MedicationId = diclofenac.Id, MedicationName = diclofenac.Name, Status = MedicationStatementStatus.Active
            }));

            // The Rx tab checks the new drug first, then those already on the prescription.
            var check = Ok(await drugs.CheckInteractionsAsync(patientId, [ibuprofen.Name, "Amoxicillin 500mg 16 Caps"]));

            // Ibuprofen and Amoxicillin are the drugs being prescribed. Diclofenac only comes from
            // the active statement. The NSAID pair is still found, which shows the check also
            // screens the patient's current medications.
            Assert.True(check.HasInteractions);
            // The match is made on the stored interaction's id, so any other interaction the check
            // returns does not break the assertion.
            var interaction = Assert.Single(check.Interactions, i => i.Id == nsaids.Id);
            // The ordered pair fixes the direction: CheckedDrugName is the drug being prescribed
            // and OtherDrugName is the current medication it meets.
            Assert.Equal((ibuprofen.Name, diclofenac.Name), (interaction.CheckedDrugName, interaction.OtherDrugName));
            Assert.Equal(InteractionSeverity.Major, interaction.Severity);
            // The allergen "Amoxicillin" matches the longer catalog name "Amoxicillin 500mg 16
            // Caps". An allergy therefore alerts on any drug whose name contains the allergen, not
            // only on an identical name.
            var alert = Assert.Single(check.AllergyAlerts);
            Assert.Equal(("Amoxicillin 500mg 16 Caps", "Amoxicillin"), (alert.DrugName, alert.AllergenName));
            // Another clinic does not see this patient's allergies.
            var neighbour = await server.CreateClinicAsync("J08 Neighbour");
            // The neighbour clinic asks for the same patient id in its own tenant and gets an
            // empty list, so allergies are scoped to the tenant that recorded them.
            await server.InTenantAsync(neighbour.TenantId, async other =>
                Assert.Empty(Ok(await other.GetRequiredService<IDrugInteractionService>().GetPatientAllergiesAsync(patientId))));
        });
    }

    /// <summary>
    /// Covers the rules behind the catalog and allergy screening. A catalog rerun changes nothing,
    /// interaction names match regardless of case, a duplicate active allergy is refused, and
    /// stopped drugs and deactivated allergies are not screened.
    /// </summary>
    [Fact]
    public async Task Catalog_rerun_changes_nothing_and_refused_or_inactive_records_do_not_alert()
    {
        var clinic = await server.CreateClinicAsync("J08 Rules");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var update = sp.GetRequiredService<IMedicationCatalogUpdateService>();
            Ok(await update.UpdateCatalogAsync());
            var rerun = Ok(await update.UpdateCatalogAsync());
            // The second run over the same source reports 0 added and 0 updated, so repeating the
            // catalog update is idempotent.
            Assert.Equal((0, 0), (rerun.Added, rerun.Updated));
            var metformin = await FindMedicationAsync(sp, "Metformin 850mg 30 Tab");
            var omeprazole = await FindMedicationAsync(sp, "Omeprazole 20mg 14 Caps");
            // The interaction database form adds a pair by name.
            var pair = Ok(await sp.GetRequiredService<IDrugInteractionService>().AddInteractionAsync(new DrugInteractionDto
            {
                Drug1Name = metformin.Name, Drug2Name = omeprazole.Name.ToUpperInvariant(), Severity = InteractionSeverity.Minor
            }));

            var patientId = await CreatePatientAsync(sp, "J08 Rules Patient");
            var drugs = sp.GetRequiredService<IDrugInteractionService>();
            var allergy = Ok(await drugs.AddAllergyAsync(new PatientAllergyCreateDto { PatientId = patientId, AllergenName = "Penicillin", Severity = "Moderate" }));
            // The same allergen again, in another case, is refused while the first is active.
            Assert.False((await drugs.AddAllergyAsync(new PatientAllergyCreateDto { PatientId = patientId, AllergenName = "PENICILLIN" })).Valid);

            // A stopped drug is not screened.
            Ok(await sp.GetRequiredService<IMedicationStatementService>().CreateStatementAsync(new MedicationStatementDto
            {
                PatientId = patientId, MedicationId = omeprazole.Id, MedicationName = omeprazole.Name, Status = MedicationStatementStatus.Stopped
            }));
            // Omeprazole is on file only as Stopped, so metformin alone reports no interaction.
            // Only active statements take part in the screening.
            Assert.False(Ok(await drugs.CheckInteractionsAsync(patientId, [metformin.Name])).HasInteractions);

            // Two interacting drugs on the same prescription are reported once.
            var check = Ok(await drugs.CheckInteractionsAsync(patientId, [metformin.Name, omeprazole.Name]));
            // With both drugs in the prescribed list, the pair could be found once from each side.
            // Single requires it to be reported exactly once.
            var interaction = Assert.Single(check.Interactions, i => i.Id == pair.Id);
            // The first name in the prescribed list becomes the checked drug and the second
            // becomes the other drug, even though omeprazole was stored in upper case.
            Assert.Equal((metformin.Name, omeprazole.Name), (interaction.CheckedDrugName, interaction.OtherDrugName));

            // A deactivated allergy no longer alerts and may be recorded again.
            Assert.Single(Ok(await drugs.CheckInteractionsAsync(patientId, ["Penicillin V 250 mg"])).AllergyAlerts);
            // Deactivation returns a valid result, and from then on the allergy no longer takes
            // part in screening.
            Assert.True((await drugs.DeactivateAllergyAsync(allergy.Id)).Valid);
            Assert.Empty(Ok(await drugs.CheckInteractionsAsync(patientId, ["Penicillin V 250 mg"])).AllergyAlerts);
            // The same allergen can be recorded again because the only active Penicillin allergy
            // was just deactivated.
            Ok(await drugs.AddAllergyAsync(new PatientAllergyCreateDto { PatientId = patientId, AllergenName = "Penicillin" }));
        });
    }

    [Fact]
    public async Task An_interaction_between_two_names_not_on_the_medication_list_is_saved_and_warns()
    {
        var clinic = await server.CreateClinicAsync("J08 Unlisted");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // The interaction database form of /drug-interactions names two drugs the clinic does not list.
            var drugs = sp.GetRequiredService<IDrugInteractionService>();
            // Neither drug exists in the medication list, yet the interaction is stored by name
            // alone.
            var pair = Ok(await drugs.AddInteractionAsync(new DrugInteractionDto { Drug1Name = "Zentrofil", Drug2Name = "Morvaxane", Severity = InteractionSeverity.Major }));
            // The new patient has no statements, so any interaction found must come from the two
            // names prescribed together.
            var check = Ok(await drugs.CheckInteractionsAsync(await CreatePatientAsync(sp, "J08 Unlisted Patient"), ["Zentrofil", "Morvaxane"]));
            Assert.Equal(pair.Id, Assert.Single(check.Interactions).Id);
        });
    }

    [Fact]
    public async Task An_e_prescription_is_created_on_the_e_prescribing_page()
    {
        var clinic = await server.CreateClinicAsync("J08 E-prescribing");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var l = sp.GetRequiredService<IStringLocalizer<AppStrings>>();
            var patient = Ok(await sp.GetRequiredService<IPatientService>().GetPatientByIdAsync(await CreatePatientAsync(sp, "Erx Patient")));
            // The staff record ties the signed-in user to "Dr Writer". The prescription saved
            // through the UI takes its PrescribedByName from that record.
            await JobSteps.CreateStaffRecordAsync(sp, clinic, "Dr Writer");
            await using var ui = await JobSteps.SignedInUiAsync(sp, clinic);
            // MudBlazor renders popovers and dialogs through these providers. Without them, the
            // autocomplete menus and the Add dialog would have nowhere to appear.
            ui.Render<MudPopoverProvider>();
            var dialogs = ui.Render<MudDialogProvider>();
            var page = ui.Render<EPrescribing>();
            // The patient is set by invoking the autocomplete's ValueChanged directly, which skips
            // typing and waiting for search results.
            await page.InvokeAsync(() => page.FindComponent<MudAutocomplete<PatientDto>>().Instance.ValueChanged.InvokeAsync(patient));
            // Buttons are found by their localized text, so the test keeps working in whatever
            // culture the localizer resolves.
            await page.InvokeAsync(() => page.FindAll("button").First(b => b.TextContent.Trim() == l["Add"].Value).ClickAsync(new()));

            // The Add dialog: a medication name and a duration unit, then Save.
            dialogs.WaitForAssertion(() => dialogs.FindComponent<MudSelect<DurationUnit?>>(), TimeSpan.FromSeconds(15));
            // The dialog has several string text fields, so the medication name field is picked by
            // its localized label rather than by position.
            var name = dialogs.FindComponents<MudTextField<string>>().Single(f => f.Instance.Label == l["MedicationName"].Value);
            await dialogs.InvokeAsync(() => name.Instance.ValueChanged.InvokeAsync("Paracetolix 500"));
            await dialogs.InvokeAsync(() => dialogs.FindComponent<MudSelect<DurationUnit?>>().Instance.ValueChanged.InvokeAsync(DurationUnit.Weeks));
            await dialogs.InvokeAsync(() => dialogs.FindAll("button").Single(b => b.TextContent.Trim() == l["Save"].Value).ClickAsync(new()));
            // Single confirms that one Save produced exactly one prescription for this patient.
            var created = Assert.Single(Ok(await sp.GetRequiredService<IEPrescribingService>().GetPatientPrescriptionsAsync(patient.Id)));
            // DurationUnit is compared through ToString, so the saved unit must be Weeks. The
            // prescriber name comes from the staff record created above.
            Assert.Equal(("Paracetolix 500", "Weeks", "Dr Writer"), (created.MedicationName, created.DurationUnit.ToString(), created.PrescribedByName));
        });
    }

    [Fact]
    public async Task A_refill_is_requested_for_an_e_prescription_chosen_on_the_refills_page()
    {
        var clinic = await server.CreateClinicAsync("J08 Refills");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var l = sp.GetRequiredService<IStringLocalizer<AppStrings>>();
            var patient = Ok(await sp.GetRequiredService<IPatientService>().GetPatientByIdAsync(await CreatePatientAsync(sp, "Refill Patient")));
            // The prescription is created directly through the service, so the refill dialog has
            // exactly one e-prescription to offer.
            var rx = Ok(await sp.GetRequiredService<IEPrescribingService>().CreatePrescriptionAsync(new EPrescriptionDto { PatientId = patient.Id, MedicationName = "Metformin 850" }));
            // This UI context is not signed in. Requesting a refill needs no staff record.
            await using var ui = JobSteps.Ui(sp);
            ui.Render<MudPopoverProvider>();
            var dialogs = ui.Render<MudDialogProvider>();
            var page = ui.Render<PrescriptionRefills>();
            await page.InvokeAsync(() => page.FindComponent<MudAutocomplete<PatientDto>>().Instance.ValueChanged.InvokeAsync(patient));
            await page.InvokeAsync(() => page.FindAll("button").First(b => b.TextContent.Trim() == l["Add"].Value).ClickAsync(new()));

            // The Request refill dialog: the patient's e-prescription, then Submit.
            dialogs.WaitForAssertion(() => dialogs.FindComponent<MudSelect<Guid>>(), TimeSpan.FromSeconds(15));
            // Choosing the value by id picks the e-prescription without opening the select's menu.
            await dialogs.InvokeAsync(() => dialogs.FindComponent<MudSelect<Guid>>().Instance.ValueChanged.InvokeAsync(rx.Id));
            await dialogs.InvokeAsync(() => dialogs.FindAll("button").Single(b => b.TextContent.Trim() == l["Submit"].Value).ClickAsync(new()));
            var refill = Assert.Single(Ok(await sp.GetRequiredService<IPrescriptionRefillService>().GetByPatientAsync(patient.Id)));
            // The first refill on a prescription is numbered 1 and carries that prescription's
            // medication name.
            Assert.Equal(("Metformin 850", 1), (refill.MedicationName, refill.RefillNumber));
        });
    }

    [Fact]
    public async Task What_the_medication_patient_and_pharmacy_forms_save_is_listed_and_screened()
    {
        var clinic = await server.CreateClinicAsync("J08 Forms");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // Each form starts from a fresh dto and saves it as it is.
            var medications = sp.GetRequiredService<IMedicationService>();
            var cefalexin = Ok(await medications.CreateMedicationAsync(new MedicationCreateUpdateDto { Name = "Cefalexin 500mg" }));
            // Contains by id shows that the item the form saved appears in the full list.
            Assert.Contains(Ok(await medications.GetAllMedicationsAsync()), m => m.Id == cefalexin.Id);
            var prescribing = sp.GetRequiredService<IEPrescribingService>();
            var pharmacy = Ok(await prescribing.CreatePharmacyAsync(new PharmacyDto { Name = "Corner Pharmacy" }));
            Assert.Contains(Ok(await prescribing.GetPharmaciesAsync()), p => p.Id == pharmacy.Id);

            // An allergy typed on the patient form is screened when the drug is prescribed.
            var patientId = await CreatePatientAsync(sp, "J08 Forms Patient");
            // The allergy here is only a free-text entry in the medical history, not a
            // PatientAllergy record.
            Ok(await sp.GetRequiredService<IPatientMedicalHistoryService>().SaveMedicalHistoryAsync(
                new PatientMedicalHistoryDto { PatientId = patientId, Allergies = ["Cefalexin"] }));
            var check = Ok(await sp.GetRequiredService<IDrugInteractionService>().CheckInteractionsAsync(patientId, [cefalexin.Name]));
            // The alert names the history entry "Cefalexin" as its allergen, so allergies typed on
            // the patient form are screened too.
            Assert.Equal("Cefalexin", Assert.Single(check.AllergyAlerts).AllergenName);
        });
    }

    [Fact]
    public async Task The_prescription_tab_warns_only_for_the_drug_that_meets_an_allergy()
    {
        var clinic = await server.CreateClinicAsync("J08 Rx Tab");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var medications = sp.GetRequiredService<IMedicationService>();
            // Both medications are created active, which the tab's search seems to need in order
            // to offer them. Paracetamol is the one searched for below.
            var ibuprofen = Ok(await medications.CreateMedicationAsync(new MedicationCreateUpdateDto { Name = "Ibuprofen 400mg", IsActive = true }));
            Ok(await medications.CreateMedicationAsync(new MedicationCreateUpdateDto { Name = "Paracetamol 500mg", IsActive = true }));
            var patientId = await CreatePatientAsync(sp, "J08 Rx Tab Patient");
            // The allergy matches ibuprofen, which is already on the visit, and does not match
            // paracetamol.
            Ok(await sp.GetRequiredService<IDrugInteractionService>().AddAllergyAsync(new PatientAllergyCreateDto { PatientId = patientId, AllergenName = "Ibuprofen" }));
            // The visit starts with one prescription, so a count of 2 later means paracetamol was
            // appended to this same list.
            var visit = new ExaminationCreateUpdateDto { Prescriptions = [new PrescriptionCreateDto { MedicationId = ibuprofen.Id }] };

            // Paracetamol, added after ibuprofen, goes on without an allergy prompt.
            await using var ui = JobSteps.Ui(sp);
            // A dialog provider is present, so an allergy prompt could open if the tab raised one.
            ui.Render<MudDialogProvider>();
            var tab = ui.Render<RxTab>(p => p.Add(t => t.Dto, visit).Add(t => t.PatientId, patientId));
            // Typing into the search input fills the combo list. WaitForElement then waits for the
            // first matching item.
            await tab.InvokeAsync(() => tab.Find("input[type=search]").InputAsync(new ChangeEventArgs { Value = "Paracetamol" }));
            var paracetamol = tab.WaitForElement(".enc-combo-item");
            // Not awaited: a prompt would wait for an answer.
            _ = tab.InvokeAsync(() => paracetamol.MouseDownAsync(new MouseEventArgs()));
            // If paracetamol had triggered a prompt, the unawaited handler would sit waiting on
            // the dialog and the count would stay 1 until the 15-second timeout.
            tab.WaitForAssertion(() => Assert.Equal(2, visit.Prescriptions.Count), TimeSpan.FromSeconds(15));
        });
    }

    [Fact]
    public async Task The_prescription_tab_sends_to_the_pharmacy_as_the_signed_in_users_staff_record()
    {
        var clinic = await server.CreateClinicAsync("J08 Rx Pharmacy");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var amoxicillin = Ok(await sp.GetRequiredService<IMedicationService>().CreateMedicationAsync(new MedicationCreateUpdateDto { Name = "Amoxicillin 500mg", IsActive = true }));
            var prescribing = sp.GetRequiredService<IEPrescribingService>();
            // A pharmacy exists in the clinic, so the tab has somewhere to send the prescription.
            Ok(await prescribing.CreatePharmacyAsync(new PharmacyDto { Name = "Corner Pharmacy" }));
            await JobSteps.CreateStaffRecordAsync(sp, clinic, "Dr Sender");
            var patientId = await CreatePatientAsync(sp, "J08 Rx Pharmacy Patient");

            var l = sp.GetRequiredService<IStringLocalizer<AppStrings>>();
            await using var ui = await JobSteps.SignedInUiAsync(sp, clinic);
            // The prescription carries a duration of 5. The send button acts on this visit's
            // single prescription.
            var visit = new ExaminationCreateUpdateDto { Prescriptions = [new PrescriptionCreateDto { MedicationId = amoxicillin.Id, Duration = 5 }] };
            var tab = ui.Render<RxTab>(p => p.Add(t => t.Dto, visit).Add(t => t.PatientId, patientId));
            // The tab loads the medication's name asynchronously. Clicking before it appears could
            // send before the row is ready.
            tab.WaitForAssertion(() => Assert.Contains(amoxicillin.Name, tab.Find(".enc-rx-name").TextContent), TimeSpan.FromSeconds(15));
            await tab.InvokeAsync(() => tab.FindAll("button").Single(b => b.TextContent.Trim() == l["EncSendToPharmacy"].Value).ClickAsync(new()));
            // The e-prescription the tab sent is attributed to "Dr Sender", the staff record of
            // the signed-in user, not to a name typed in the tab.
            Assert.Equal("Dr Sender", Assert.Single(Ok(await prescribing.GetPatientPrescriptionsAsync(patientId))).PrescribedByName);
        });
    }

    /// <summary>
    /// The search may return partial matches, so only the entry whose name equals the argument
    /// exactly is kept. Assert.Single fails if there is none or more than one.
    /// </summary>
    private static async Task<MedicationDto> FindMedicationAsync(IServiceProvider sp, string name)
    {
        var found = Ok(await sp.GetRequiredService<IMedicationService>().SearchMedicationsAsync(name));
        return Assert.Single(found, m => m.Name == name);
    }
}
