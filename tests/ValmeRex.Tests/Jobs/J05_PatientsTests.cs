/*
 * Exercises the patient services and the patient UI components against the shared test server,
 * each test in a clinic it creates for itself. A test calls CreateClinicAsync, then runs its steps
 * inside InTenantAsync, resolving services from the scope that call hands it; service results are
 * checked through Valid, Response and GetErrorMessage. UI steps render components with bUnit over
 * that scope and wait on their markup, with button and label texts looked up through the
 * localizer. A further InTenantAsync scope is opened where a rendered component may still be
 * loading through the previous scope's context.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Bunit;
using MudBlazor;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Patient;
using ValmeRex.Shared.UI.Components.PatientRecord;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Xunit;

namespace ValmeRex.Tests.Jobs;

/// <summary>
/// The tests share one ServerFixture through the xUnit collection, so they never run in parallel
/// with each other; their counts (Assert.Single, Assert.Empty) hold only because each test makes a
/// new clinic.
/// </summary>
[Collection(ServerCollection.Name)]
public sealed class J05_PatientsTests(ServerFixture server)
{
    [Fact]
    public async Task A_patient_added_is_found_by_name_and_phone_and_an_empty_name_is_refused()
    {
        // A fresh clinic has no patients, which the Assert.Single on GetAllPatientsAsync below
        // depends on.
        var clinic = await server.CreateClinicAsync("Patients Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patients = sp.GetRequiredService<IPatientService>();
            // The name has spaces on both ends; the assertion that follows expects the saved name
            // to be trimmed.
            var created = await patients.CreatePatientAsync(new PatientCreateUpdateDto
            {
                Code = await patients.GetNextPatientCodeAsync(),
                Name = "  أحمد عبد الله  ",
                BirthDate = new DateTime(1985, 5, 20),
                Phone01 = "01001234567"
            });
            Assert.True(created.Valid, created.GetErrorMessage());
            Assert.Equal("أحمد عبد الله", created.Response!.Name);
            var id = created.Response.Id;

            // By name, with the hamza left out, and by phone, in ASCII and Arabic-Indic digits.
            foreach (var term in new[] { "أحمد", "احمد", "عبد الله", "0100 123", "١٢٣٤٥٦٧" })
            {
                // Each term must find the patient: a hamza-less spelling, the second name, an
                // ASCII phone prefix with a space in it, and the phone's last seven digits in
                // Arabic-Indic form.
                var found = await patients.SearchPatientsAsync(term);
                Assert.True(found.Valid, found.GetErrorMessage());
                // The term is the assertion message, so a failure names the search that missed.
                Assert.True(found.Response!.Any(p => p.Id == id), term);
            }
            // A name that appears nowhere in the patient must not match it.
            Assert.DoesNotContain((await patients.SearchPatientsAsync("محمود")).Response!, p => p.Id == id);

            // Exactly one patient, so no search above and no other step created a second record.
            Assert.Single((await patients.GetAllPatientsAsync()).Response!);
        });

        // An empty name is refused by the new-patient form (/patients/new) before anything is saved.
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // The localizer gives the texts in the current culture, so buttons and fields are
            // found by what the user would see.
            var l = sp.GetRequiredService<IStringLocalizer<AppStrings>>();
            await using var ui = JobSteps.Ui(sp);
            // Registered on the bUnit context before any component is rendered, since the form
            // resolves it from there.
            ui.Services.AddScoped<BackNavigation>();
            // MudBlazor fields open their popovers inside a MudPopoverProvider, so one is rendered
            // ahead of the form.
            ui.Render<MudPopoverProvider>();
            var form = ui.Render<PatientForm>();
            // Save and Name query the markup on every call, so each check sees the form as last
            // rendered rather than a stale element.
            AngleSharp.Dom.IElement Save() => form.FindAll("button").Single(b => b.TextContent.Trim() == l["Save"].Value);
            AngleSharp.Dom.IElement Name() => form.FindComponents<MudTextField<string>>().Single(f => f.Instance.Label == l["PatientName"].Value).Find("input");
            // An untouched form must already keep Save disabled.
            form.WaitForAssertion(() => Assert.True(Save().HasAttribute("disabled")), TimeSpan.FromSeconds(15));
            // A real name first, then only spaces: the field becomes dirty, so validation runs,
            // and whitespace alone must count as an empty name.
            await form.InvokeAsync(() => Name().InputAsync(new ChangeEventArgs { Value = "Mona" }));
            await form.InvokeAsync(() => Name().InputAsync(new ChangeEventArgs { Value = "   " }));
            form.WaitForAssertion(() => Assert.Contains(l["NameIsRequired"].Value, form.Markup), TimeSpan.FromSeconds(15));
            Assert.True(Save().HasAttribute("disabled"));
            // The history section shows once the form's last load is done; the scope's context goes after it.
            form.WaitForAssertion(() => Assert.NotEmpty(form.FindComponents<MedicalHistoryFields>()), TimeSpan.FromSeconds(15));
        });
        // A fresh scope: the form may still be loading its lists through the first scope's context.
        await server.InTenantAsync(clinic.TenantId, async sp =>
            Assert.Single((await sp.GetRequiredService<IPatientService>().GetAllPatientsAsync()).Response!));
    }

    [Fact]
    public async Task Patient_rules_names_chronic_conditions_allergies_and_merge()
    {
        var clinic = await server.CreateClinicAsync("Patient Rules Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patients = sp.GetRequiredService<IPatientService>();
            // The first three chronic lookups; the test indexes 0 to 2, so the lookup list must
            // hold at least three.
            var chronics = (await sp.GetRequiredService<ILookupService>().GetChronicsAsync()).Take(3).Select(c => c.Id).ToList();
            var dto = new PatientCreateUpdateDto
            {
                Code = await patients.GetNextPatientCodeAsync(), Name = "Nour Rules", BirthDate = new DateTime(1970, 2, 2),
                ChronicIds = [chronics[0], chronics[1]]
            };
            // Created with conditions {A, B}, where A and B are chronics[0] and chronics[1].
            var nour = (await patients.CreatePatientAsync(dto)).Response!;

            // A second patient under the same name (any case) is refused.
            var twin = await patients.CreatePatientAsync(new PatientCreateUpdateDto
            {
                Code = await patients.GetNextPatientCodeAsync(), Name = "NOUR rules ", BirthDate = new DateTime(1971, 1, 1)
            });
            // "NOUR rules " differs from "Nour Rules" only in case and a trailing space, and must
            // still be refused.
            Assert.False(twin.Valid);

            // Chronic conditions {A, B} edited to {B, C}: A goes, C comes, B keeps its record.
            var conditions = sp.GetRequiredService<IPatientConditionService>();
            // The record id of B before the edit, to show later that B's row survives.
            var keptRow = (await conditions.GetPatientConditionsAsync(nour.Id)).Response!.Single(c => c.ChronicId == chronics[1]).Id;
            // The same DTO with the patient's Id, so UpdatePatientAsync edits Nour instead of
            // creating anyone.
            dto.Id = nour.Id;
            dto.ChronicIds = [chronics[1], chronics[2]];
            var updated = await patients.UpdatePatientAsync(dto);
            Assert.True(updated.Valid, updated.GetErrorMessage());
            // Both sides are ordered, as only the set of chronics is checked, not their order.
            Assert.Equal(new[] { chronics[1], chronics[2] }.Order(), updated.Response!.Chronics.Select(c => c.Id).Order());
            // B's old record id is still listed, so the update kept that row instead of deleting
            // and re-adding it.
            Assert.Contains((await conditions.GetPatientConditionsAsync(nour.Id)).Response!, c => c.Id == keptRow);

            // An allergy shows while active and drops from the patient's list once resolved.
            var allergies = sp.GetRequiredService<IAllergyService>();
            var allergy = new PatientAllergyCreateUpdateDto
            {
                PatientId = nour.Id, AllergenName = "Penicillin", Type = AllergyType.Drug, Severity = AllergySeverity.Severe, Status = AllergyStatus.Active
            };
            var saved = await allergies.CreateOrUpdateAsync(allergy);
            Assert.True(saved.Valid, saved.GetErrorMessage());
            Assert.Equal("Penicillin", Assert.Single((await allergies.GetByPatientAsync(nour.Id)).Response!).AllergenName);
            // With the saved Id, the second CreateOrUpdateAsync changes this allergy instead of
            // adding one.
            allergy.Id = saved.Response!.Id;
            allergy.Status = AllergyStatus.Resolved;
            Assert.True((await allergies.CreateOrUpdateAsync(allergy)).Valid);
            // Resolved, the allergy no longer shows in the patient's list.
            Assert.Empty((await allergies.GetByPatientAsync(nour.Id)).Response!);

            // Merge, as the merge page does it: log the merge, then mark the pair merged.
            var other = (await patients.CreatePatientAsync(new PatientCreateUpdateDto
            {
                Code = await patients.GetNextPatientCodeAsync(), Name = "Nour R.", BirthDate = new DateTime(1970, 2, 2)
            })).Response!;
            var merge = sp.GetRequiredService<IPatientMergeService>();
            // A reported pair starts Pending; A is Nour, so Nour is the survivor of the merge
            // below.
            var pair = (await merge.ReportDuplicateAsync(new DuplicatePatientCandidateDto
            {
                PatientAId = nour.Id, PatientBId = other.Id, ConfidenceScore = 0.9, MatchingFields = "BirthDate"
            })).Response!;
            Assert.Equal(DuplicateDetectionStatus.Pending, pair.Status);
            var logged = await merge.MergePatientsAsync(new PatientMergeLogDto
            {
                SurvivorPatientId = pair.PatientAId, RetiredPatientId = pair.PatientBId, MergedByEmployeeId = null, Notes = "Merged from duplicate detection"
            });
            Assert.True(logged.Valid, logged.GetErrorMessage());
            // Marking the pair Merged is what takes it off the Pending list checked next.
            Assert.True((await merge.ResolveDuplicateAsync(pair.Id, DuplicateDetectionStatus.Merged)).Valid);
            Assert.Empty((await merge.GetDuplicateCandidatesAsync(DuplicateDetectionStatus.Pending)).Response!);
            // The one log entry names the survivor by its saved name, "Nour Rules".
            Assert.Equal("Nour Rules", Assert.Single((await merge.GetMergeLogsAsync()).Response!).SurvivorPatientName);

            // Another clinic opens neither this patient's care plan, care episode, health goal,
            // relationship nor SDOH screening by its id, and reads none of the patient's timeline.
            var plan = (await sp.GetRequiredService<ICarePlanService>().CreateAsync(new CarePlanCreateDto { PatientId = nour.Id, Title = "Diet", StartDate = DateTime.Today })).Response!;
            var episode = (await sp.GetRequiredService<ICareEpisodeService>().CreateEpisodeAsync(new CareEpisodeCreateUpdateDto { PatientId = nour.Id, Name = "Knee", StartDate = DateTime.Today })).Response!;
            var goal = (await sp.GetRequiredService<IHealthGoalService>().CreateGoalAsync(new PatientHealthGoalDto { PatientId = nour.Id, GoalType = "Weight" })).Response!;
            var link = (await sp.GetRequiredService<IPatientRelationshipService>().CreateRelationshipAsync(new PatientRelationshipCreateUpdateDto { PatientId = nour.Id, RelatedPatientId = other.Id, RelationshipType = (int)RelationshipType.Parent })).Response!;
            var sdoh = (await sp.GetRequiredService<ISdohScreeningService>().CreateOrUpdateAsync(new SdohScreeningCreateUpdateDto { PatientId = nour.Id, ScreeningDate = DateTime.Today })).Response!;
            // The timeline event is added through the context directly; no timeline service call
            // creates it.
            var db = sp.GetRequiredService<ServerDbContext>(); // one event stored directly, as Rebuild stores them
            db.Add(new PatientTimelineEvent { PatientId = nour.Id, EventType = "Visit", Title = "Seen", EventDate = DateTime.Today });
            await db.SaveChangesAsync();
            // A second clinic, whose scope must not reach anything of the first clinic's patient.
            var neighbour = await server.CreateClinicAsync("J05 Neighbour");
            await server.InTenantAsync(neighbour.TenantId, async other =>
            {
                // Each call from the neighbour's scope names an id of the first clinic and must
                // fail; the timeline read must come back empty.
                Assert.False((await other.GetRequiredService<ICarePlanService>().GetByIdAsync(plan.Id)).Valid);
                Assert.False((await other.GetRequiredService<ICareEpisodeService>().CompleteEpisodeAsync(episode.Id)).Valid);
                Assert.False((await other.GetRequiredService<IHealthGoalService>().UpdateGoalAsync(goal.Id, goal)).Valid);
                Assert.False((await other.GetRequiredService<IPatientRelationshipService>().DeleteRelationshipAsync(link.Id)).Valid);
                Assert.False((await other.GetRequiredService<ISdohScreeningService>().DeleteAsync(sdoh.Id)).Valid);
                Assert.Empty((await other.GetRequiredService<IPatientTimelineService>().GetTimelineAsync(nour.Id)).Response!);
            });
        });
    }

    [Fact]
    public async Task Rebuild_lists_the_patients_booking_visit_prescription_and_invoice_on_the_timeline_newest_first()
    {
        var clinic = await server.CreateClinicAsync("J05 Timeline");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patientId = await JobSteps.CreatePatientAsync(sp, "Huda Timeline");
            // The booking is two days back and the visit one day back, so their timeline dates
            // differ.
            var booking = JobSteps.Ok(await sp.GetRequiredService<IBookingService>().CreateBookingAsync(new BookingCreateUpdateDto { PatientId = patientId, Date = DateTime.Today.AddDays(-2) }));
            var medication = JobSteps.Ok(await sp.GetRequiredService<IMedicationService>().CreateMedicationAsync(new MedicationCreateUpdateDto { Name = "Paracetamol 500", IsActive = true }));
            JobSteps.Ok(await sp.GetRequiredService<IExaminationService>().CreateExaminationAsync(new ExaminationCreateUpdateDto
            {
                BookingId = booking.Id, PatientId = patientId, Date = DateTime.Today.AddDays(-1), PositiveData = "Tonsillitis",
                Prescriptions = [new PrescriptionCreateDto { MedicationId = medication.Id, Duration = 5 }]
            }));
            // The invoice result is used directly for its InvoiceNumber in the expected titles.
            var invoice = await sp.GetRequiredService<IBillingService>().CreateInvoiceAsync(new InvoiceCreateDto
            {
                PatientId = patientId, Items = [new() { Description = "Consultation", Quantity = 1, UnitPrice = 200m }]
            });

            // /patient-timeline: Rebuild, twice; the second replaces the first's events.
            var timeline = sp.GetRequiredService<IPatientTimelineService>();
            Assert.True((await timeline.RebuildTimelineAsync(patientId)).Valid);
            // Rebuilt a second time; the exact list of four events below fails if the first
            // rebuild's events were kept.
            Assert.True((await timeline.RebuildTimelineAsync(patientId)).Valid);
            var events = JobSteps.Ok(await timeline.GetTimelineAsync(patientId)).ToList();
            // Equal to its own copy sorted by date descending, so the list comes newest first.
            Assert.Equal(events.OrderByDescending(e => e.Date), events);
            // Compared after ordering the strings: Booking, Invoice, Prescription and Visit, each
            // once.
            Assert.Equal([$"Booking #{booking.Number}", $"Invoice {invoice.InvoiceNumber}", "Prescription Paracetamol 500", "Visit Tonsillitis"],
                events.Select(e => $"{e.EventType} {e.Title}").Order());
        });
    }

    [Fact]
    public async Task A_pregnancy_is_recorded_and_a_package_sold_and_used_on_the_patient_panels()
    {
        var clinic = await server.CreateClinicAsync("J05 Panels");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patientId = await JobSteps.CreatePatientAsync(sp, "Salma Panels");
            var package = JobSteps.Ok(await sp.GetRequiredService<IBillingPackageService>().CreatePackageAsync(
                new BillingPackageCreateUpdateDto { Name = "Physio five", SessionCount = 5, Price = 500, IsActive = true }));
            var l = sp.GetRequiredService<IStringLocalizer<AppStrings>>();
            await using var ui = JobSteps.Ui(sp);
            ui.Render<MudPopoverProvider>();
            // Clicks the first button in the panel whose trimmed text is the localized key.
            Task Click<T>(IRenderedComponent<T> panel, string key) where T : IComponent =>
                panel.InvokeAsync(() => panel.FindAll("button").First(b => b.TextContent.Trim() == l[key].Value).ClickAsync(new MouseEventArgs()));

            // /pregnancy-tracking: Add, an LMP ten weeks back, Save.
            var pregnancy = ui.Render<PatientPregnancyPanel>(p => p.Add(x => x.PatientId, patientId));
            // Before Add the empty panel shows NoDataAvailable, which also shows its first load is
            // done.
            pregnancy.WaitForAssertion(() => Assert.Contains(l["NoDataAvailable"].Value, pregnancy.Markup), TimeSpan.FromSeconds(15));
            await Click(pregnancy, "Add");
            // The date is set by raising the picker's DateChanged: an LMP 70 days, ten weeks,
            // back.
            await pregnancy.InvokeAsync(() => pregnancy.FindComponent<MudDatePicker>().Instance.DateChanged.InvokeAsync(DateTime.Today.AddDays(-70)));
            await Click(pregnancy, "Save");
            // The due date shown must be today plus 210 days: the LMP 70 days back plus 280 days.
            pregnancy.WaitForAssertion(() => Assert.Contains(DateTime.Today.AddDays(210).ToString("d"), pregnancy.Markup), TimeSpan.FromSeconds(15));

            // /patient-packages: Add, the billing package, Save; a session used shows 1 / 5.
            var packages = ui.Render<PatientPackagesPanel>(p => p.Add(x => x.PatientId, patientId));
            packages.WaitForAssertion(() => Assert.Contains(l["NoDataAvailable"].Value, packages.Markup), TimeSpan.FromSeconds(15));
            await Click(packages, "Add");
            // The package is chosen by raising the select's ValueChanged with the package's Id.
            await packages.InvokeAsync(() => packages.FindComponent<MudSelect<Guid>>().Instance.ValueChanged.InvokeAsync(package.Id));
            await Click(packages, "Save");
            // A new sale shows 0 used of the package's SessionCount of 5.
            packages.WaitForAssertion(() => Assert.Contains("0 / 5", packages.Markup), TimeSpan.FromSeconds(15));
            await Click(packages, "DeductSession");
            // One DeductSession click moves the count to 1 / 5.
            packages.WaitForAssertion(() => Assert.Contains("1 / 5", packages.Markup), TimeSpan.FromSeconds(15));
        });
    }

    [Fact]
    public async Task In_a_clinic_with_branches_a_page_starts_its_first_load_after_the_shells_branch_picker()
    {
        var clinic = await server.CreateClinicAsync("Branch Shell Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var branches = sp.GetRequiredService<ValmeRexBranchService>();
            // Two branches, North as the main one, so the shell has a picker to show.
            foreach (var (name, main) in new[] { ("North", true), ("South", false) })
                JobSteps.Ok(await branches.CreateBranchAsync(new ClinicBranchDto { Name = name, IsMainBranch = main }));
        });

        // The shell's branch picker and the page (/patients, /bookings ...) load on the circuit's one
        // DbContext, so the picker's load is over before the page's first load starts.
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            await using var ui = await JobSteps.SignedInUiAsync(sp, clinic);
            // The shell finds the picker's service with GetService, which the renderer answers itself.
            ui.Services.AddSingleton(sp.GetRequiredService<BranchSelection>());
            // The routed page is FirstLoadProbe, rendered with no route values.
            var view = ui.Render<HybridRouteView>(p => p.Add(v => v.RouteData, new RouteData(typeof(FirstLoadProbe), new Dictionary<string, object?>())));
            // The picker shows only once the shell has loaded the branches.
            view.WaitForAssertion(() => Assert.NotEmpty(view.FindAll(".branch-picker")), TimeSpan.FromSeconds(15));
            // The probe read 2 branches in OnInitialized, so the page's first load began after the
            // picker's load; had it begun first, the probe would hold 0.
            Assert.Equal(2, view.FindComponent<FirstLoadProbe>().Instance.BranchesAtFirstLoad);
        });
    }

    [Fact]
    public async Task Patient_accounts_lists_every_account_saved()
    {
        var clinic = await server.CreateClinicAsync("J05 Accounts");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var accounts = sp.GetRequiredService<IPatientAccountService>();
            foreach (var (name, number) in new[] { ("Amal Account", "ACC-1"), ("Omar Account", "ACC-2") })
                JobSteps.Ok(await accounts.CreateAccountAsync(new PatientAccountDto { PatientId = await JobSteps.CreatePatientAsync(sp, name), AccountNumber = number }));
            // The edit form saves a listed account back with its Id, which changes that account.
            var edited = JobSteps.Ok(await accounts.GetAccountsAsync()).Single(a => a.AccountNumber == "ACC-1");
            edited.AccountNumber = "ACC-1B";
            // Saved back with its Id, the listed account is changed, not added as a third.
            JobSteps.Ok(await accounts.CreateAccountAsync(edited));
            // Two accounts remain, ACC-1 now read as ACC-1B.
            Assert.Equal(["ACC-1B", "ACC-2"], JobSteps.Ok(await accounts.GetAccountsAsync()).Select(a => a.AccountNumber).Order());

            await using var ui = JobSteps.Ui(sp);
            var page = ui.Render<ValmeRex.Shared.UI.Pages.Patient.PatientAccounts>();
            // The page must list both saved accounts, the edited one under its new number.
            page.WaitForAssertion(() => Assert.True(page.Markup.Contains("ACC-1B") && page.Markup.Contains("ACC-2")), TimeSpan.FromSeconds(15));
        });
    }

    /// <summary>A page that notes how many branches the shell had loaded when its own first load began.</summary>
    private sealed class FirstLoadProbe : ComponentBase
    {
        /// <summary>
        /// The same BranchSelection the shell fills, registered on the renderer in the branch test.
        /// </summary>
        [Inject] private BranchSelection Branches { get; set; } = null!;

        /// <summary>
        /// -1 until the first load, so a probe never initialized differs from one that saw no
        /// branches.
        /// </summary>
        public int BranchesAtFirstLoad { get; private set; } = -1;

        /// <summary>
        /// The count of branches at the page's first load, the number the branch test checks.
        /// </summary>
        protected override void OnInitialized() => BranchesAtFirstLoad = Branches.Branches.Count;
    }
}
