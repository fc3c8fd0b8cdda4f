/*
 * Binds SmsOptions from the Sms section and picks the ISmsSender implementation from the Provider
 * value.
 */
using ValmeRex.Services.Messaging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace ValmeRex.Services.Messaging;

public static class SmsGatewayRegistration
{
    public static IServiceCollection AddSmsGateway(this IServiceCollection services, IConfiguration configuration)
    {
        var section = configuration.GetSection(SmsOptions.SectionName);
        services.AddOptions<SmsOptions>().Bind(section);

        var timeout = TimeSpan.FromSeconds(30);
        // Reads the raw key, not the bound default, so an absent Provider is null. Trimming and
        // lowercasing let " Twilio " or "TWILIO" match. Any other value, including Fake or null,
        // registers no sender here.
        switch (section["Provider"]?.Trim().ToLowerInvariant())
        {
            case "log":
                services.AddSingleton<ISmsSender, LoggingSmsSender>();
                break;
            case "infobip":
                services.AddHttpClient<ISmsSender, InfobipSmsSender>(client => client.Timeout = timeout);
                break;
            case "twilio":
                services.AddHttpClient<ISmsSender, TwilioSmsSender>(client => client.Timeout = timeout);
                break;
            case "http":
                services.AddHttpClient<ISmsSender, HttpSmsSender>(client => client.Timeout = timeout);
                break;
        }

        return services;
    }
}
