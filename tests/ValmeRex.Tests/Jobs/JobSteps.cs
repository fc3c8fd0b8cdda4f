using Bunit;
using MudBlazor.Services;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ValmeRex.Tests.Jobs;

/// <summary>Steps several job tests share, called as a page would from a clinic's scope.</summary>
internal static class JobSteps
{
    public static T Ok<T>(OperationResult<T> result)
    {
        Assert.True(result.Valid, result.GetErrorMessage());
        return result.Response!;
    }

    public static async Task<Guid> CreatePatientAsync(IServiceProvider sp, string name)
    {
        var patients = sp.GetRequiredService<IPatientService>();
        var created = await patients.CreatePatientAsync(new PatientCreateUpdateDto
        {
            Code = await patients.GetNextPatientCodeAsync(),
            Name = name,
            BirthDate = new DateTime(1980, 1, 1),
            Phone01 = "01000000000"
        });
        Assert.True(created.Valid, created.GetErrorMessage());
        return created.Response!.Id;
    }

    /// <summary>A renderer for a page or component over the clinic's scope, as the web UI renders it.</summary>
    public static BunitContext Ui(IServiceProvider sp)
    {
        var ui = new BunitContext();
        ui.JSInterop.Mode = JSRuntimeMode.Loose;
        ui.Services.AddMudServices();
        ui.Services.AddFallbackServiceProvider(sp);
        return ui;
    }
}
