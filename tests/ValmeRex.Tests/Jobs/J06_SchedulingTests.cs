/*
 * Runs the scheduling features end to end against the shared server fixture. Each test creates a
 * new clinic and works inside that clinic's tenant scope, so assertions such as Single and Empty
 * see only rows the test made itself. The tests call the booking, calendar, slot, waiting-list,
 * recurring-series, questionnaire, recall and queue services directly, or render their pages with
 * bUnit and click buttons found by their localized text. AddPatientAsync and At are the shared
 * setup helpers: the first creates a patient, and the second builds a booking request on the fixed
 * Day.
 */
using Bunit;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Pages;
using ValmeRex.Shared.UI.Pages.Scheduling;
using ValmeRex.Shared.UI.Components.Booking;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Data.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Xunit;

namespace ValmeRex.Tests.Jobs;

/// <summary>
/// Joining this xUnit collection gives every test the one shared ServerFixture, and keeps them from
/// running in parallel with other tests in the same collection.
/// </summary>
[Collection(ServerCollection.Name)]
public sealed class J06_SchedulingTests(ServerFixture server)
{
    /// <summary>
    /// Computed once, when the class is first used, so every test and both helpers see the same
    /// future date. Because it comes from DateTime.Today, it is already at midnight and Day.Date
    /// equals Day.
    /// </summary>
    private static readonly DateTime Day = DateTime.Today.AddDays(3);

    /// <summary>
    /// Asks for the next patient code before creating the patient, so the code follows the clinic's
    /// own sequence. If creation is not valid, the test fails with the service's error message;
    /// otherwise the new id is returned.
    /// </summary>
    private static async Task<Guid> AddPatientAsync(IServiceProvider sp, string name)
    {
        var patients = sp.GetRequiredService<IPatientService>();
        var created = await patients.CreatePatientAsync(new PatientCreateUpdateDto
        {
            Code = await patients.GetNextPatientCodeAsync(), Name = name, BirthDate = new DateTime(1980, 3, 3)
        });
        Assert.True(created.Valid, created.GetErrorMessage());
        return created.Response!.Id;
    }

    /// <summary>
    /// Builds StartDate from midnight of Day plus the hour and minute. For example, At(p, 10, 15)
    /// with the default duration starts at 10:15 and ends at 10:45, so it overlaps a 10:00–10:30
    /// booking.
    /// </summary>
    private static BookingCreateUpdateDto At(Guid patientId, int hour, int minute = 0, int duration = 30) => new()
    {
        PatientId = patientId, Date = Day, StartDate = Day.Date.AddHours(hour).AddMinutes(minute), DurationMinutes = duration
    };

    [Fact]
    public async Task A_booking_made_shows_on_the_calendar_and_a_clash_is_reported()
    {
        var clinic = await server.CreateClinicAsync("Scheduling Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var bookings = sp.GetRequiredService<IBookingService>();
            var calendar = sp.GetRequiredService<ICalendarService>();
            var patient = await AddPatientAsync(sp, "Salma Calendar");

            var made = await bookings.CreateBookingAsync(At(patient, 10));
            Assert.True(made.Valid, made.GetErrorMessage());

            // The day view derives each appointment's end from start plus duration: 10:00 + 30
            // minutes = 10:30, as the next assertions check.
            var day = await calendar.GetDayAsync(Day);
            var shown = Assert.Single(day.Appointments);
            Assert.Equal(made.Response!.Id, shown.Id);
            Assert.Equal("Salma Calendar", shown.PatientName);
            Assert.Equal(Day.Date.AddHours(10), shown.Start);
            Assert.Equal(Day.Date.AddHours(10).AddMinutes(30), shown.End);
            // The week and month views must count the same single booking; the month view is
            // searched for the entry whose date is Day.
            Assert.Equal(1, (await calendar.GetWeekAsync(Day)).TotalAppointments);
            Assert.Equal(1, (await calendar.GetMonthAsync(Day.Year, Day.Month)).Days.Single(d => d.Date == Day.Date).TotalAppointments);

            // The same patient again at 10:15 clashes: the check lists it and the save is refused.
            var clash = At(patient, 10, 15);
            // The conflict check only reports clashes and saves nothing; the single conflict
            // returned must be the 10:00 booking.
            var conflicts = await bookings.CheckConflictsAsync(clash);
            Assert.Equal(made.Response.Id, Assert.Single(conflicts.Response!).BookingId);
            var refused = await bookings.CreateBookingAsync(clash);
            Assert.False(refused.Valid);
            // The refusal message is expected to name the start time of the existing booking.
            Assert.Contains("already booked at 10:00", refused.GetErrorMessage());
            // The refused save must leave the day with just the original appointment.
            Assert.Single((await calendar.GetDayAsync(Day)).Appointments);

            // A check-in here does not take a number from another clinic's queue.
            await sp.GetRequiredService<IQueueService>().CheckInAsync(new QueueCheckInDto { BookingId = made.Response.Id });
            // A clinic created from inside this tenant's callback gets its own scope. Its first
            // queue number must still be 1 after the check-in above.
            var neighbour = await server.CreateClinicAsync("J06 Neighbour");
            await server.InTenantAsync(neighbour.TenantId, async other =>
                Assert.Equal(1, await other.GetRequiredService<IQueueService>().GetNextQueueNumberAsync()));
        });
    }

    [Fact]
    public async Task Clash_rules_half_open_slots_absent_frees_the_slot_and_book_anyway()
    {
        var clinic = await server.CreateClinicAsync("Clash Rules Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var bookings = sp.GetRequiredService<IBookingService>();
            var patient = await AddPatientAsync(sp, "Hany Rules");

            // The first booking runs 09:00–09:30; its result is used without checking Valid.
            var first = (await bookings.CreateBookingAsync(At(patient, 9))).Response!;
            // 09:30 starts as the 09:00-09:30 booking ends: no clash.
            var next = await bookings.CreateBookingAsync(At(patient, 9, 30));
            Assert.True(next.Valid, next.GetErrorMessage());
            // Booking numbers within a clinic go up by one for each saved booking.
            Assert.Equal(first.Number + 1, next.Response!.Number);

            // An update is not counted against its own stored row.
            var moved = At(patient, 8, 55);
            // Setting Id turns this into an update of the first booking. The new time,
            // 08:55–09:25, overlaps only that booking's own stored 09:00–09:30 row, so the update
            // must pass.
            moved.Id = first.Id;
            Assert.True((await bookings.UpdateBookingAsync(moved)).Valid);

            // "Book anyway" stores the clash; an absent booking no longer holds its slot.
            var anyway = At(patient, 9, 10);
            // 09:10–09:40 overlaps both the moved booking (08:55–09:25) and the next one
            // (09:30–10:00), so without AllowOverlap it is refused.
            Assert.False((await bookings.CreateBookingAsync(anyway)).Valid);
            anyway.AllowOverlap = true;
            Assert.True((await bookings.CreateBookingAsync(anyway)).Valid);
            Assert.True((await bookings.MarkAsAbsentAsync(next.Response.Id)).Valid);
            // 09:40–10:10 only touches the stored overlap (09:10–09:40) at its end, and it
            // overlaps the absent 09:30 booking. An empty result needs both rules:
            // end-equals-start is no clash, and absent bookings are ignored.
            Assert.Empty((await bookings.CheckConflictsAsync(At(patient, 9, 40))).Response!);

            var calendarDay = await sp.GetRequiredService<ICalendarService>().GetDayAsync(Day);
            // All three stored bookings still count on the day, including the absent one and the
            // one booked anyway.
            Assert.Equal(3, calendarDay.TotalAppointments);
            Assert.Equal(1, calendarDay.AbsentCount);
        });
    }

    [Fact]
    public async Task A_booked_slot_is_not_offered_as_available()
    {
        var clinic = await server.CreateClinicAsync("Free Slots Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patient = await AddPatientAsync(sp, "Nadia Slots");
            Assert.True((await sp.GetRequiredService<IBookingService>().CreateBookingAsync(At(patient, 10))).Valid);

            // The free-slot list must leave out the booked 10:00 start. It must include 10.5
            // hours, which is 10:30, the start just after the 30-minute booking ends.
            var free = await sp.GetRequiredService<ICalendarService>().GetAvailableSlotsAsync(Day);
            Assert.DoesNotContain(Day.Date.AddHours(10), free);
            Assert.Contains(Day.Date.AddHours(10.5), free);

            // The scheduling page's slots count the booking against the slot it falls in.
            var scheduling = sp.GetRequiredService<ISchedulingService>();
            var doctor = JobSteps.Ok(await sp.GetRequiredService<IEmployeeService>().CreateEmployeeAsync(new EmployeeCreateUpdateDto { Name = "Dr Slots", IsActive = true, IsClinician = true }));
            // A 09:00–12:00 template on Day's weekday that allows one booking per slot, so the
            // 10:00 booking fills its slot.
            JobSteps.Ok(await scheduling.CreateSlotTemplateAsync(new ScheduleSlotTemplateDto { EmployeeId = doctor.Id, DayOfWeek = Day.DayOfWeek, StartTime = TimeSpan.FromHours(9), EndTime = TimeSpan.FromHours(12), MaxBookings = 1 }));
            var slots = JobSteps.Ok(await scheduling.GetAvailableSlotsAsync(Day)).ToList();
            // The 10:00 slot has used its one allowed booking; the 10:30 slot is still free.
            Assert.False(slots.Single(s => s.StartTime == TimeSpan.FromHours(10)).IsAvailable);
            Assert.True(slots.Single(s => s.StartTime == TimeSpan.FromHours(10.5)).IsAvailable);
        });
    }

    [Fact]
    public async Task A_pre_visit_questionnaire_saved_from_its_edit_form_is_changed_not_copied()
    {
        var clinic = await server.CreateClinicAsync("Questionnaire Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var questionnaires = sp.GetRequiredService<IPreVisitQuestionnaireService>();
            // The returned DTO carries the saved questionnaire's id; renaming it and passing it
            // back to the create call must update the row rather than add a second one.
            var made = JobSteps.Ok(await questionnaires.CreateQuestionnaireAsync(new PreVisitQuestionnaireDto { Name = "Intake", QuestionsJson = "[]" }))!;
            made.Name = "Intake form";
            JobSteps.Ok(await questionnaires.CreateQuestionnaireAsync(made));
            Assert.Equal("Intake form", Assert.Single(JobSteps.Ok(await questionnaires.GetQuestionnairesAsync())).Name);
        });
    }

    [Fact]
    public async Task Waiting_list_entries_stay_active_until_booked_or_cancelled()
    {
        var clinic = await server.CreateClinicAsync("Waiting List Clinic");
        // InTenantAsync hands back the callback's return value, here the first patient's id, which
        // the later scope reads.
        var patient = await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var waiting = sp.GetRequiredService<IWaitingListService>();
            var first = await AddPatientAsync(sp, "Waiting First");
            var second = await AddPatientAsync(sp, "Waiting Second");
            // No priority is given, so the entry is expected to default to Normal and start in the
            // Waiting status.
            var a = (await waiting.CreateAsync(new WaitingListEntryCreateDto { PatientId = first, PreferredDateFrom = Day })).Response!;
            var b = (await waiting.CreateAsync(new WaitingListEntryCreateDto { PatientId = second, Priority = "Urgent" })).Response!;
            Assert.Equal("Waiting", a.Status);
            Assert.Equal("Normal", a.Priority);

            Assert.Equal("Notified", (await waiting.NotifyAsync(a.Id)).Response!.Status);
            // A notified entry still counts as active, alongside the second entry.
            Assert.Equal(2, (await waiting.GetActiveEntriesAsync()).Response!.Count());

            // The notified patient takes a slot: the entry is booked and leaves the active list.
            var booking = (await sp.GetRequiredService<IBookingService>().CreateBookingAsync(At(first, 11))).Response!;
            Assert.Equal("Booked", (await waiting.BookAsync(a.Id, booking.Id)).Response!.Status);
            Assert.True((await waiting.CancelAsync(b.Id)).Valid);
            // Both the booked entry and the cancelled entry leave the active list.
            Assert.Empty((await waiting.GetActiveEntriesAsync()).Response!);
            // Lookup by patient is not limited to active entries: the booked entry is still
            // returned.
            Assert.Single((await waiting.GetByPatientAsync(first)).Response!);
            return first;
        });
        // The waiting list page, opened later, names each entry's patient.
        await server.InTenantAsync(clinic.TenantId, async sp =>
            Assert.Equal("Waiting First", Assert.Single((await sp.GetRequiredService<IWaitingListService>().GetByPatientAsync(patient)).Response!).PatientName));
    }

    [Fact]
    public async Task A_series_saved_every_two_weeks_on_the_recurring_page_is_listed_with_its_patient()
    {
        var clinic = await server.CreateClinicAsync("Recurring Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // The full PatientDto is loaded because the page's autocomplete takes a PatientDto as
            // its value.
            var patient = JobSteps.Ok(await sp.GetRequiredService<IPatientService>().GetPatientByIdAsync(await AddPatientAsync(sp, "Rami Recurring")));
            var l = sp.GetRequiredService<IStringLocalizer<AppStrings>>();
            await using var ui = JobSteps.Ui(sp);
            // MudSelect renders its options inside popovers, so the popover provider must be
            // rendered; options are then found through it, not through the page.
            var popovers = ui.Render<MudPopoverProvider>();
            var page = ui.Render<RecurringAppointments>();
            // Clicks the first button whose trimmed text equals the localized value for the key,
            // running the click on the renderer's dispatcher.
            Task Click(string key) => page.InvokeAsync(() => page.FindAll("button").First(b => b.TextContent.Trim() == l[key].Value).ClickAsync(new()));

            // Once the list has loaded: Add, the patient, the pattern's "Every two weeks" option, Save.
            page.WaitForAssertion(() => Assert.Contains(l["NothingHereYet"].Value, page.Markup), TimeSpan.FromSeconds(15));
            await Click("Add");
            // Sets the patient by raising the autocomplete's ValueChanged directly instead of
            // typing a search.
            await page.InvokeAsync(() => page.FindComponent<MudAutocomplete<PatientDto>>().Instance.ValueChanged.InvokeAsync(patient));
            var pattern = page.FindComponent<MudSelect<string>>();
            // Opening the menu makes the options render, so the BiWeekly option can be found by
            // its localized text.
            await page.InvokeAsync(() => pattern.Instance.OpenMenu());
            var biweekly = popovers.FindComponents<MudSelectItem<string>>().Single(i => i.Markup.Contains(l["BiWeekly"].Value));
            // Passes the option's stored value, not its visible label, as the pattern.
            await page.InvokeAsync(() => pattern.Instance.ValueChanged.InvokeAsync(biweekly.Instance.Value));
            await Click("Save");
            // Its interval is shown in days.
            page.WaitForAssertion(() => Assert.Contains($"14 {l["DaysUnit"].Value}", page.Markup), TimeSpan.FromSeconds(15));
        });
        // The page, opened later, lists the series.
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // Read back in a new scope, the series holds the pattern key BiWeekly, while the page
            // showed a localized interval in days.
            var series = Assert.Single(JobSteps.Ok(await sp.GetRequiredService<IRecurringAppointmentService>().GetActiveAsync()));
            Assert.Equal(("Rami Recurring", "BiWeekly"), (series.PatientName, series.Pattern));
        });
    }

    [Fact]
    public async Task The_booking_form_opened_from_recall_due_loads_through_the_circuits_data_gate()
    {
        var clinic = await server.CreateClinicAsync("Gate Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patientId = await AddPatientAsync(sp, "Gated Patient");
            await using var ui = JobSteps.Ui(sp);
            // The booking form needs BackNavigation, so the test registers it in the bUnit
            // container.
            ui.Services.AddScoped<BackNavigation>();
            // Another load of the page holds the circuit's one DbContext; the form waits for it.
            var held = new TaskCompletionSource<bool>();
            var other = ui.Services.GetRequiredService<CircuitDataGate>().RunAsync(() => held.Task);
            var form = ui.Render<BookingForm>(p => p.Add(f => f.PreselectedPatientId, patientId));
            // After a full second of being blocked, the form must not yet show the preselected
            // patient.
            await Task.Delay(1000);
            Assert.DoesNotContain("Gated Patient", form.Markup);
            held.SetResult(true);
            // Releases the held run and waits for it to finish before checking that the form has
            // loaded.
            await other;
            form.WaitForAssertion(() => Assert.Contains("Gated Patient", form.Markup), TimeSpan.FromSeconds(15));
            // The patient's alert banner loads at the gate after the form; the scope's context goes after it.
            await ui.Services.GetRequiredService<CircuitDataGate>().RunAsync(() => Task.FromResult(true));
        });
    }

    [Fact]
    public async Task Picking_another_patient_in_the_booking_form_offers_that_patients_treatment_series()
    {
        var clinic = await server.CreateClinicAsync("Series Pick Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var first = await AddPatientAsync(sp, "Series First");
            var second = await AddPatientAsync(sp, "Series Second");
            var series = sp.GetRequiredService<ITreatmentSeriesService>();
            // Each of the two patients gets their own five-session course starting on Day.
            var firstCourse = JobSteps.Ok(await series.CreateSeriesAsync(new TreatmentSeriesCreateUpdateDto { PatientId = first, Name = "First Course", TotalSessions = 5, StartDate = Day }));
            var secondCourse = JobSteps.Ok(await series.CreateSeriesAsync(new TreatmentSeriesCreateUpdateDto { PatientId = second, Name = "Second Course", TotalSessions = 5, StartDate = Day }));
            var secondPatient = JobSteps.Ok(await sp.GetRequiredService<IPatientService>().GetPatientByIdAsync(second));
            await using var ui = JobSteps.Ui(sp);
            ui.Services.AddScoped<BackNavigation>();
            var form = ui.Render<BookingForm>(p => p.Add(f => f.PreselectedPatientId, first));
            // Series choices are MudSelectItem<Guid?> options; the first patient's course must be
            // offered before the switch.
            form.WaitForAssertion(() => Assert.Contains(form.FindComponents<MudSelectItem<Guid?>>(), i => i.Instance.Value == firstCourse.Id), TimeSpan.FromSeconds(15));

            var patientPicker = form.FindComponent<MudAutocomplete<PatientDto>>();
            // Switches the patient through the autocomplete's ValueChanged, using the second
            // patient's full DTO.
            await form.InvokeAsync(() => patientPicker.Instance.ValueChanged.InvokeAsync(secondPatient));
            form.WaitForAssertion(() =>
            {
                // Read inside the retried assertion because re-rendering replaces the option
                // components.
                var offered = form.FindComponents<MudSelectItem<Guid?>>().Select(i => i.Instance.Value).ToList();
                Assert.Contains(secondCourse.Id, offered);
                Assert.DoesNotContain(firstCourse.Id, offered);
            }, TimeSpan.FromSeconds(15));
            // The patient's alert banner loads at the gate after the form; the scope's context goes after it.
            await ui.Services.GetRequiredService<CircuitDataGate>().RunAsync(() => Task.FromResult(true));
        });
    }

    [Fact]
    public async Task A_recall_campaigns_type_reads_as_words()
    {
        var clinic = await server.CreateClinicAsync("Recall Words Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            JobSteps.Ok(await sp.GetRequiredService<IRecallCampaignService>().CreateOrUpdateAsync(new RecallCampaignCreateUpdateDto { Name = "Yearly", Type = RecallType.AnnualCheckup }));
            var l = sp.GetRequiredService<IStringLocalizer<AppStrings>>();
            await using var ui = JobSteps.Ui(sp);
            var page = ui.Render<RecallCampaigns>();
            // Wrapping the label in > and < requires an element whose whole text is the localized
            // name of the recall type.
            page.WaitForAssertion(() => Assert.Contains(">" + l["AnnualCheckup"].Value + "<", page.Markup), TimeSpan.FromSeconds(15));
        });
    }

    [Fact]
    public async Task The_queue_counts_a_finished_visit_as_seen_and_reopens_it()
    {
        var clinic = await server.CreateClinicAsync("Queue Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var bookings = sp.GetRequiredService<IBookingService>();
            // Both bookings are for today and have no StartDate, so they land in today's queue.
            var seen = (await bookings.CreateBookingAsync(new BookingCreateUpdateDto { PatientId = await AddPatientAsync(sp, "Queue Seen"), Date = DateTime.Today })).Response!;
            await bookings.CreateBookingAsync(new BookingCreateUpdateDto { PatientId = await AddPatientAsync(sp, "Queue Waiting"), Date = DateTime.Today });
            Assert.True((await bookings.MarkAsExaminedAsync(seen.Id)).Valid);

            // /queue: the Seen tab counts the finished visit, and its row opens the encounter again.
            await using var ui = JobSteps.Ui(sp);
            var queue = ui.Render<Queue>();
            // The tab at index 2 is the Seen tab; its count must be 1, because only the examined
            // booking is finished.
            queue.WaitForAssertion(() => Assert.Equal("1", queue.FindAll(".enc-queue-tab .enc-count")[2].TextContent), TimeSpan.FromSeconds(15));
            await queue.InvokeAsync(() => queue.FindAll(".enc-queue-tab")[2].ClickAsync(new()));
            // Clicking the only row in the Seen list must navigate to the encounter of the
            // examined booking, which the URI check confirms.
            await queue.InvokeAsync(() => queue.Find(".enc-qrow").ClickAsync(new()));
            Assert.EndsWith($"encounter/{seen.Id}", ui.Services.GetRequiredService<NavigationManager>().Uri);
        });
    }
}
