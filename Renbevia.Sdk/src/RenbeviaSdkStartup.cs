/*
 * Extension that binds a configuration section to SdkApiOptions by its ClientDomain and ApiDomain
 * keys; it registers no other services.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Renbevia.Sdk;

public static class RenbeviaSdkStartup
{
    public static IServiceCollection AddRenbeviaSdk(this IServiceCollection services, IConfigurationSection section)
    {
        services.Configure<SdkApiOptions>(section);
        return services;
    }
}
