using Microsoft.Extensions.DependencyInjection;

namespace ValmeRex.Data.Repositories;

public static class RepositoryServiceCollectionExtensions
{
    /// <summary>
    /// Registers the repositories that the offline desktop services use, over the scoped EF
    /// DbContext that the host registers (the local ClientDbContext).
    /// </summary>
    public static IServiceCollection AddOfflineCoreClientRepositories(this IServiceCollection services)
    {
        services.AddScoped(typeof(IRepository<>), typeof(Repository<>));
        services.AddScoped<IPatientRepository, PatientRepository>();
        services.AddScoped<IBookingRepository, BookingRepository>();
        services.AddScoped<IBookingResourceRepository, BookingResourceRepository>();
        services.AddScoped<ITreatmentSeriesRepository, TreatmentSeriesRepository>();
        services.AddScoped<IExaminationRepository, ExaminationRepository>();
        services.AddScoped<IMedicationRepository, MedicationRepository>();
        services.AddScoped<IEnumerationFactoryRepository, EnumerationFactoryRepository>();
        return services;
    }
}
