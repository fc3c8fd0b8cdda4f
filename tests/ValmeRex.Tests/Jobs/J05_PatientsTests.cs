using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ValmeRex.Tests.Jobs;

[Collection(ServerCollection.Name)]
public sealed class J05_PatientsTests(ServerFixture server)
{
    [Fact]
    public async Task A_patient_added_is_found_by_name_and_phone_and_an_empty_name_is_refused()
    {
        var clinic = await server.CreateClinicAsync("Patients Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patients = sp.GetRequiredService<IPatientService>();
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
                var found = await patients.SearchPatientsAsync(term);
                Assert.True(found.Valid, found.GetErrorMessage());
                Assert.True(found.Response!.Any(p => p.Id == id), term);
            }
            Assert.DoesNotContain((await patients.SearchPatientsAsync("محمود")).Response!, p => p.Id == id);

            foreach (var blank in new[] { "", "   " })
            {
                var refused = await patients.CreatePatientAsync(new PatientCreateUpdateDto
                {
                    Code = await patients.GetNextPatientCodeAsync(), Name = blank, BirthDate = new DateTime(1990, 1, 1)
                });
                Assert.False(refused.Valid);
            }
            Assert.Single((await patients.GetAllPatientsAsync()).Response!);
        });
    }
}
