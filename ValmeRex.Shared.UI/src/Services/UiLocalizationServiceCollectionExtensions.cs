/*
 * Registers ClinicMudLocalizer as MudBlazor's localizer and wraps the existing ISnackbar
 * registration. The original implementation is re-registered under its concrete type, and a
 * factory then builds a LocalizingSnackbar around it with the same lifetime. Must run after
 * AddMudServices.
 */
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Registers the shared MudBlazor translations and wraps the registered snackbar so that
/// its messages are localized.
/// </summary>
public static class UiLocalizationServiceCollectionExtensions
{
    public static IServiceCollection AddClinicUiLocalization(this IServiceCollection services)
    {
        services.AddTransient<MudLocalizer, ClinicMudLocalizer>();

        // Takes the last ISnackbar registration. A factory or instance registration has no
        // ImplementationType and throws here as well.
        var snackbar = services.LastOrDefault(
            descriptor => descriptor.ServiceType == typeof(ISnackbar));
        var implementation = snackbar?.ImplementationType;
        if (implementation is null)
            throw new InvalidOperationException("Call AddMudServices() before AddClinicUiLocalization().");

        services.Remove(snackbar!);
        // Registering the concrete type lets the wrapper resolve the original without resolving
        // ISnackbar again, which would return the wrapper itself.
        services.Add(new ServiceDescriptor(implementation, implementation, snackbar!.Lifetime));
        services.Add(new ServiceDescriptor(
            typeof(ISnackbar),
            provider => new LocalizingSnackbar(
                (ISnackbar)provider.GetRequiredService(implementation),
                provider.GetRequiredService<Microsoft.Extensions.Localization.IStringLocalizer<AppStrings>>()),
            snackbar.Lifetime));
        return services;
    }
}
