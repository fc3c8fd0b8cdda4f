/*
 * Checks that dashboard statistics and recent activities count only the current clinic's data. One
 * clinic gets three patients, each booked today, and one booking each is marked examined and
 * absent. The expected totals are read back through IDashboardService, and a second, empty clinic
 * must count none of them.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ValmeRex.Tests.Jobs;

[Collection(ServerCollection.Name)]
public sealed class J04_DashboardTests(ServerFixture server)
{
    [Fact]
    public async Task Dashboard_shows_the_clinics_own_patients_and_todays_bookings()
    {
        var clinic = await server.CreateClinicAsync("Dashboard Clinic");
        // The second clinic gets no data; it is only used for the isolation check at the end.
        var other = await server.CreateClinicAsync("Other Dashboard Clinic");

        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patients = sp.GetRequiredService<IPatientService>();
            var bookings = sp.GetRequiredService<IBookingService>();
            var ids = new List<Guid>();
            foreach (var name in new[] { "Dash One", "Dash Two", "Dash Three" })
            {
                var created = await patients.CreatePatientAsync(new PatientCreateUpdateDto
                {
                    Code = await patients.GetNextPatientCodeAsync(), Name = name, BirthDate = new DateTime(1990, 1, 1)
                });
                Assert.True(created.Valid, created.GetErrorMessage());
                ids.Add(created.Response!.Id);
            }
            var today = DateTime.Today;
            var booked = new List<BookingDto>();
            for (var i = 0; i < 3; i++)
            {
                var made = await bookings.CreateBookingAsync(new BookingCreateUpdateDto
                {
                    PatientId = ids[i], Date = today, StartDate = today.AddHours(9 + i), DurationMinutes = 30
                });
                Assert.True(made.Valid, made.GetErrorMessage());
                booked.Add(made.Response!);
            }
            // One examined and one absent leave the third booking untouched, which is the single
            // pending booking counted below.
            Assert.True((await bookings.MarkAsExaminedAsync(booked[0].Id)).Valid);
            Assert.True((await bookings.MarkAsAbsentAsync(booked[1].Id)).Valid);
        });

        var stats = await server.InTenantAsync(clinic.TenantId, sp =>
            sp.GetRequiredService<IDashboardService>().GetDashboardStatsAsync());
        Assert.Equal(3, stats.TotalPatients);
        // All three patients were created during this run, so all of them count as new this month.
        Assert.Equal(3, stats.NewPatientsThisMonth);
        Assert.Equal(3, stats.TotalBookingsToday);
        Assert.Equal(1, stats.CompletedExaminationsToday);
        Assert.Equal(1, stats.AbsentBookingsToday);
        Assert.Equal(1, stats.PendingBookingsToday);

        var activities = await server.InTenantAsync(clinic.TenantId, async sp =>
            (await sp.GetRequiredService<IDashboardService>().GetRecentActivitiesAsync(10)).ToList());
        Assert.Contains(activities, a => a.Type == "Patient" && a.Subject == "Dash Three");
        Assert.Contains(activities, a => a.Type == "Booking");

        // Another clinic's dashboard counts none of them.
        var otherStats = await server.InTenantAsync(other.TenantId, sp =>
            sp.GetRequiredService<IDashboardService>().GetDashboardStatsAsync());
        Assert.Equal(0, otherStats.TotalPatients);
        Assert.Equal(0, otherStats.TotalBookingsToday);
    }
}
