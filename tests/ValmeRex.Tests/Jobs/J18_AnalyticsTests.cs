/*
 * Tests that the analytics services build their figures from a clinic's own data: payments,
 * invoice items, expenses, bookings, examinations, surveys and slot templates. Each test makes a
 * new clinic through the shared server fixture and works inside that clinic's tenant scope. It
 * seeds records with the helpers at the bottom (a patient, an issued and paid invoice, an expense,
 * a booking at a given hour today), then asks an analytics service for a date range and asserts
 * exact numbers. Because every record is dated today, the From/To window around today holds all of
 * them.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ValmeRex.Tests.Jobs;

/// <summary>
/// Tests in this xUnit collection share the one ServerFixture and do not run in parallel with each
/// other, so every test keeps its data apart by creating its own clinic.
/// </summary>
[Collection(ServerCollection.Name)]
public sealed class J18_AnalyticsTests(ServerFixture server)
{
    /// <summary>
    /// Yesterday at midnight, so the window already includes today's bookings, payments and
    /// expenses from their first minute.
    /// </summary>
    private static readonly DateTime From = DateTime.Today.AddDays(-1);
    /// <summary>
    /// Two days ahead at midnight, so everything seeded at today's hours 9 to 12 falls well inside
    /// the window.
    /// </summary>
    private static readonly DateTime To = DateTime.Today.AddDays(2);

    [Fact]
    public async Task Revenue_and_no_show_figures_are_computed_from_the_clinics_data()
    {
        var clinic = await server.CreateClinicAsync("J18 Analytics");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patient = await AddPatientAsync(sp, "Karim Analytics");
            // Items bill 1 × 200 + 2 × 50 = 300 here but only 250 is paid. The second invoice
            // bills 200 and is paid 50, so payments total 300 while items total 500.
            await BillAsync(sp, patient, 250m, ("Consultation", 1, 200m), ("X-ray", 2, 50m));
            await BillAsync(sp, patient, 50m, ("Consultation", 1, 200m));
            // With 300 paid in and this 120 expense, the net profit asserted below is 300 − 120 =
            // 180.
            await AddExpenseAsync(sp, 120m);
            var bookings = sp.GetRequiredService<IBookingService>();
            // Three bookings at 10, 11 and 12 today: the first is marked examined, the second
            // absent, the third is left as booked.
            var kept = await BookAsync(sp, patient, 10);
            var missed = await BookAsync(sp, patient, 11);
            await BookAsync(sp, patient, 12);
            Assert.True((await bookings.MarkAsExaminedAsync(kept)).Valid);
            Assert.True((await bookings.MarkAsAbsentAsync(missed)).Valid);

            var revenue = await sp.GetRequiredService<IRevenueAnalyticsService>().GetAnalyticsAsync(From, To);
            Assert.True(revenue.Valid, revenue.GetErrorMessage());
            // TotalRevenue is 250 + 50 = 300, the payments recorded, not the 500 billed on the
            // invoice items.
            Assert.Equal(300m, revenue.Response!.TotalRevenue);
            Assert.Equal(120m, revenue.Response.TotalExpenses);
            Assert.Equal(180m, revenue.Response.NetProfit);
            var consultation = revenue.Response.RevenueByService.Single(s => s.ServiceName == "Consultation");
            // By-service figures come from the invoice items instead: Consultation is billed once
            // on each invoice, 200 + 200 = 400 over 2 items.
            Assert.Equal((400m, 2), (consultation.Revenue, consultation.Count));
            // X-ray is one item of quantity 2 at 50, so 2 × 50 = 100.
            Assert.Equal(100m, revenue.Response.RevenueByService.Single(s => s.ServiceName == "X-ray").Revenue);
            // However the window is split into months, the monthly points add up to the same 300
            // as the total.
            Assert.Equal(300m, revenue.Response.MonthlyTrend.Sum(t => t.Revenue));

            var noShows = await sp.GetRequiredService<INoShowAnalyticsService>().GetAnalyticsAsync(From, To);
            Assert.True(noShows.Valid, noShows.GetErrorMessage());
            // All three bookings count as appointments, whatever state they are in; only the one
            // marked absent counts as a no-show.
            Assert.Equal(3, noShows.Response!.TotalAppointments);
            Assert.Equal(1, noShows.Response.NoShowCount);
            // One no-show in three appointments is 1/3, held as 0.333, to three decimal places.
            Assert.Equal(0.333m, noShows.Response.NoShowRate);
            // The only patient in the list is the one with the absent booking, and the value
            // beside them is their count of 1.
            Assert.Equal(1, Assert.Single(noShows.Response.TopNoShowPatients).Value);
        });
    }

    /// <summary>Another clinic's invoices, expenses and bookings never enter this clinic's figures.</summary>
    [Fact]
    public async Task Figures_hold_only_the_clinics_own_data()
    {
        // This neighbour clinic gets a 500 payment, a 70 expense and an absent booking, none of
        // which may reach the empty clinic created next.
        var other = await server.CreateClinicAsync("J18 Other");
        await server.InTenantAsync(other.TenantId, async sp =>
        {
            var patient = await AddPatientAsync(sp, "Other Patient");
            await BillAsync(sp, patient, 500m, ("Consultation", 1, 500m));
            await AddExpenseAsync(sp, 70m);
            Assert.True((await sp.GetRequiredService<IBookingService>().MarkAsAbsentAsync(await BookAsync(sp, patient, 9))).Valid);
        });

        var clinic = await server.CreateClinicAsync("J18 Empty");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var revenue = (await sp.GetRequiredService<IRevenueAnalyticsService>().GetAnalyticsAsync(From, To)).Response!;
            // With no visits the average revenue per visit comes back as 0, not as an error from
            // dividing by zero visits.
            Assert.Equal((0m, 0m, 0m, 0m), (revenue.TotalRevenue, revenue.TotalExpenses, revenue.NetProfit, revenue.AverageRevenuePerVisit));
            Assert.Empty(revenue.RevenueByService);
            var noShows = (await sp.GetRequiredService<INoShowAnalyticsService>().GetAnalyticsAsync(From, To)).Response!;
            // Zero appointments give a no-show rate of 0.
            Assert.Equal((0, 0, 0m), (noShows.TotalAppointments, noShows.NoShowCount, noShows.NoShowRate));
        });
    }

    [Fact]
    public async Task Staff_performance_counts_completed_visits_and_their_rating()
    {
        var clinic = await server.CreateClinicAsync("J18 Staff");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // Dr Rated gets two examinations; Dr Idle, created later, gets none.
            var doctor = JobSteps.Ok(await sp.GetRequiredService<IEmployeeService>().CreateEmployeeAsync(new EmployeeCreateUpdateDto { Name = "Dr Rated", IsActive = true, IsClinician = true }));
            var patient = await AddPatientAsync(sp, "Rated Patient");
            var examinations = sp.GetRequiredService<IExaminationService>();
            // BookAsync is called without a doctor here, so the bookings name none. The two
            // appointments reach Dr Rated only through each examination's EmployeeId.
            var seen = await BookAsync(sp, patient, 10);
            var visit = JobSteps.Ok(await examinations.CreateExaminationAsync(new ExaminationCreateUpdateDto { BookingId = seen, Date = DateTime.Now, EmployeeId = doctor.Id }));
            JobSteps.Ok(await examinations.CreateExaminationAsync(new ExaminationCreateUpdateDto { BookingId = await BookAsync(sp, patient, 11), Date = DateTime.Now, EmployeeId = doctor.Id }));
            JobSteps.Ok(await sp.GetRequiredService<IEmployeeService>().CreateEmployeeAsync(new EmployeeCreateUpdateDto { Name = "Dr Idle", IsActive = true, IsClinician = true }));
            // Only the first booking is marked examined, so one of Dr Rated's two appointments is
            // completed.
            Assert.True((await sp.GetRequiredService<IBookingService>().MarkAsExaminedAsync(seen)).Valid);
            // The single survey rates the first visit 4, so the average over rated visits is 4.0.
            JobSteps.Ok(await sp.GetRequiredService<ISatisfactionSurveyService>().CreateSurveyAsync(new SatisfactionSurveyCreateDto { PatientId = patient, ExaminationId = visit.Id, OverallRating = 4 }));

            // /analytics, Staff performance tab.
            var staff = JobSteps.Ok(await sp.GetRequiredService<IStaffAnalyticsService>().GetStaffPerformanceAsync(From, To)).ToList();
            var rated = staff.Single(s => s.EmployeeName == "Dr Rated");
            // Completion rate is completed over total: 1 / 2 = 0.5.
            Assert.Equal((2, 1, 0.5, 4.0), (rated.TotalAppointments, rated.CompletedAppointments, rated.CompletionRate, rated.AverageRating));
            // A clinician with no appointments is still listed, with a total of 0.
            Assert.Equal(0, staff.Single(s => s.EmployeeName == "Dr Idle").TotalAppointments);
        });
    }

    /// <summary>
    /// Each range here ends at today's midnight while the visit and the payment happen later today.
    /// The asserts expect them to count anyway, so the services must treat an end date as covering
    /// that whole day.
    /// </summary>
    [Fact]
    public async Task A_visit_of_today_counts_for_its_doctor_with_its_invoice_when_the_range_ends_today()
    {
        var clinic = await server.CreateClinicAsync("J18 Today");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var doctor = JobSteps.Ok(await sp.GetRequiredService<IEmployeeService>().CreateEmployeeAsync(new EmployeeCreateUpdateDto { Name = "Dr Today", IsActive = true, IsClinician = true }));
            var patient = await AddPatientAsync(sp, "Today Patient");
            // This booking names the doctor, and the examination records the same doctor, dated
            // now.
            var visit = JobSteps.Ok(await sp.GetRequiredService<IExaminationService>().CreateExaminationAsync(new ExaminationCreateUpdateDto { BookingId = await BookAsync(sp, patient, 10, doctor.Id), Date = DateTime.Now, EmployeeId = doctor.Id }));
            var billing = sp.GetRequiredService<IBillingService>();
            // The invoice is tied to the examination through ExaminationId, which is how its 300
            // is credited to Dr Today by provider and by staff member.
            var invoice = await billing.CreateInvoiceAsync(new InvoiceCreateDto
            {
                PatientId = patient, ExaminationId = visit.Id, Items = [new InvoiceItemCreateDto { Description = "Consultation", Quantity = 1, UnitPrice = 300m }]
            });
            Assert.True(await billing.IssueInvoiceAsync(invoice.Id));
            Assert.NotNull(await billing.RecordPaymentAsync(new PaymentCreateDto { InvoiceId = invoice.Id, Amount = 300m, Method = PaymentMethod.Cash }));

            // /staff-performance and /revenue-analytics with their default To: today at midnight.
            var staff = JobSteps.Ok(await sp.GetRequiredService<IStaffPerformanceService>().GetAllPerformanceAsync(DateTime.Today.AddMonths(-1), DateTime.Today)).Single(s => s.EmployeeName == "Dr Today");
            // One visit and its 300 payment count for the doctor in a range from a month ago to
            // today.
            Assert.Equal((1, 300m), (staff.PatientsSeenThisMonth, staff.RevenueThisMonth));
            var revenue = JobSteps.Ok(await sp.GetRequiredService<IRevenueAnalyticsService>().GetAnalyticsAsync(DateTime.Today.AddMonths(-3), DateTime.Today));
            // The average per visit is 300 paid / 1 visit = 300.
            Assert.Equal((1, 300m), (revenue.TotalVisits, revenue.AverageRevenuePerVisit));
            var provider = Assert.Single(revenue.RevenueByProvider);
            Assert.Equal(("Dr Today", 300m), (provider.ProviderName, provider.Revenue));

            // /analytics' Staff performance and Financial tabs with To = today.
            var analytics = JobSteps.Ok(await sp.GetRequiredService<IStaffAnalyticsService>().GetStaffPerformanceAsync(DateTime.Today, DateTime.Today)).Single(s => s.EmployeeName == "Dr Today");
            // With From and To both set to today, the single visit and its 300 still count.
            Assert.Equal((1, 300m), (analytics.TotalAppointments, analytics.Revenue));
            var financial = JobSteps.Ok(await sp.GetRequiredService<IFinancialReportService>().GetFinancialSummaryAsync(DateTime.Today, DateTime.Today));
            // The financial summary counts the one invoice and the one payment, each for 300.
            Assert.Equal((300m, 300m, 1, 1), (financial.TotalRevenue, financial.TotalPayments, financial.InvoiceCount, financial.PaymentCount));
        });
    }

    /// <summary>/analytics' Resources tab reads the rate as a fraction of a 16-slot day.</summary>
    [Fact]
    public async Task Resource_utilization_is_each_schedules_share_of_a_16_slot_day()
    {
        // The asserts treat each slot as half an hour in a 16-slot day. Dr Hany's two Wednesday
        // templates cover 9–13 and 14–16, six hours or 12 slots, so 12 / 16 = 0.75. Room 2 holds
        // only the 14–16 template, 4 slots, so 4 / 16 = 0.25. Dr Salma has no template and gets 0.
        var clinic = await server.CreateClinicAsync("J18 Resources");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var employees = sp.GetRequiredService<IEmployeeService>();
            var scheduling = sp.GetRequiredService<ISchedulingService>();
            var doctor = JobSteps.Ok(await employees.CreateEmployeeAsync(new EmployeeCreateUpdateDto { Name = "Dr Hany", IsActive = true, IsClinician = true }));
            JobSteps.Ok(await employees.CreateEmployeeAsync(new EmployeeCreateUpdateDto { Name = "Dr Salma", IsActive = true, IsClinician = true }));
            var room = JobSteps.Ok(await scheduling.CreateRoomAsync(new RoomDto { Name = "Room 2" }));
            JobSteps.Ok(await scheduling.CreateSlotTemplateAsync(new ScheduleSlotTemplateDto { EmployeeId = doctor.Id, DayOfWeek = DayOfWeek.Wednesday, StartTime = TimeSpan.FromHours(9), EndTime = TimeSpan.FromHours(13) }));
            // Only this second template names a room, so Room 2's figure counts just its two
            // hours.
            JobSteps.Ok(await scheduling.CreateSlotTemplateAsync(new ScheduleSlotTemplateDto { EmployeeId = doctor.Id, RoomId = room.Id, DayOfWeek = DayOfWeek.Wednesday, StartTime = TimeSpan.FromHours(14), EndTime = TimeSpan.FromHours(16) }));

            // A fixed Wednesday, so that both DayOfWeek.Wednesday templates apply on the day asked
            // for.
            var wednesday = new DateTime(2026, 12, 16);
            var utilization = sp.GetRequiredService<IResourceUtilizationService>();
            var doctors = JobSteps.Ok(await utilization.GetDoctorUtilizationAsync(wednesday));
            // The 12 counted as booked are Dr Hany's 12 template slots; the 4 available are the
            // rest of the 16-slot day.
            Assert.Equal((4, 12, 0.75m), doctors.Where(d => d.EmployeeName == "Dr Hany").Select(d => (d.AvailableSlots, d.BookedSlots, d.UtilizationRate)).Single());
            Assert.Equal(0m, doctors.Single(d => d.EmployeeName == "Dr Salma").UtilizationRate);
            Assert.Equal(0.25m, JobSteps.Ok(await utilization.GetRoomUtilizationAsync(wednesday)).Single(r => r.RoomName == "Room 2").UtilizationRate);
        });
    }

    /// <summary>
    /// Creates a patient and returns its id, failing the test with the service's error message if
    /// the create is not valid.
    /// </summary>
    private static async Task<Guid> AddPatientAsync(IServiceProvider sp, string name)
    {
        // Six hex digits of a new Guid ("N" gives hex digits with no hyphens) keep each patient's
        // name distinct while the given prefix stays readable.
        var created = await sp.GetRequiredService<IPatientService>().CreatePatientAsync(new PatientCreateUpdateDto
        {
            Name = name + " " + Guid.NewGuid().ToString("N")[..6], BirthDate = new DateTime(1990, 1, 1), Phone01 = "01001234567"
        });
        Assert.True(created.Valid, created.GetErrorMessage());
        return created.Response!.Id;
    }

    /// <summary>
    /// Creates an invoice from the given (description, quantity, price) items, issues it, then
    /// records one cash payment of paid. The payment may be less than the items' total, as in the
    /// partly paid invoices above.
    /// </summary>
    private static async Task BillAsync(IServiceProvider sp, Guid patientId, decimal paid, params (string Description, int Quantity, decimal Price)[] items)
    {
        var billing = sp.GetRequiredService<IBillingService>();
        var invoice = await billing.CreateInvoiceAsync(new InvoiceCreateDto
        {
            PatientId = patientId,
            Items = items.Select(i => new InvoiceItemCreateDto { Description = i.Description, Quantity = i.Quantity, UnitPrice = i.Price }).ToList()
        });
        // Issuing comes before the payment is recorded, and both steps are asserted to succeed.
        Assert.True(await billing.IssueInvoiceAsync(invoice.Id));
        Assert.NotNull(await billing.RecordPaymentAsync(new PaymentCreateDto { InvoiceId = invoice.Id, Amount = paid, Method = PaymentMethod.Cash }));
    }

    /// <summary>
    /// Each call creates its own "Supplies" category and then one expense of the given amount.
    /// </summary>
    private static async Task AddExpenseAsync(IServiceProvider sp, decimal amount)
    {
        var expenses = sp.GetRequiredService<IExpenseService>();
        var category = await expenses.CreateCategoryAsync(new ExpenseCategoryDto { Name = "Supplies", IsActive = true });
        Assert.True(category.Valid, category.GetErrorMessage());
        var expense = await expenses.CreateExpenseAsync(new ExpenseCreateDto
        {
            CategoryId = category.Response!.Id, Title = "Gloves", Amount = amount, ExpenseDate = DateTime.Today
        });
        Assert.True(expense.Valid, expense.GetErrorMessage());
    }

    /// <summary>
    /// Books a 30-minute slot at the given hour today and returns the booking id; the doctor is
    /// optional and stays null unless passed.
    /// </summary>
    private static async Task<Guid> BookAsync(IServiceProvider sp, Guid patientId, int hour, Guid? doctorId = null)
    {
        var start = DateTime.Today.AddHours(hour);
        var booking = await sp.GetRequiredService<IBookingService>().CreateBookingAsync(new BookingCreateUpdateDto
        {
            PatientId = patientId, Date = start, StartDate = start, EndDate = start.AddMinutes(30), DurationMinutes = 30, DoctorEmployeeId = doctorId
        });
        Assert.True(booking.Valid, booking.GetErrorMessage());
        return booking.Response!.Id;
    }
}
