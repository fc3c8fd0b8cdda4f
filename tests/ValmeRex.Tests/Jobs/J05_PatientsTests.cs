using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Bunit;
using MudBlazor;
using MudBlazor.Services;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Components.Patient;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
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

            Assert.Single((await patients.GetAllPatientsAsync()).Response!);
        });

        // An empty name is refused by the new-patient form (/patients/new) before anything is saved.
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var l = sp.GetRequiredService<IStringLocalizer<AppStrings>>();
            await using var ui = new BunitContext();
            ui.JSInterop.Mode = JSRuntimeMode.Loose;
            ui.Services.AddMudServices();
            ui.Services.AddScoped<BackNavigation>();
            ui.Services.AddFallbackServiceProvider(sp);
            ui.Render<MudPopoverProvider>();
            var form = ui.Render<PatientForm>();
            AngleSharp.Dom.IElement Save() => form.FindAll("button").Single(b => b.TextContent.Trim() == l["Save"].Value);
            AngleSharp.Dom.IElement Name() => form.FindComponents<MudTextField<string>>().Single(f => f.Instance.Label == l["PatientName"].Value).Find("input");
            form.WaitForAssertion(() => Assert.True(Save().HasAttribute("disabled")));
            await form.InvokeAsync(() => Name().InputAsync(new ChangeEventArgs { Value = "Mona" }));
            await form.InvokeAsync(() => Name().InputAsync(new ChangeEventArgs { Value = "   " }));
            form.WaitForAssertion(() => Assert.Contains(l["NameIsRequired"].Value, form.Markup));
            Assert.True(Save().HasAttribute("disabled"));
            Assert.Single((await sp.GetRequiredService<IPatientService>().GetAllPatientsAsync()).Response!);
        });
    }
}
