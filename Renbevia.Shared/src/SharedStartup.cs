/*
 * Registers the shared services as singletons and has MediatR scan this assembly for request
 * handlers. It returns the same collection so registrations can be chained.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Renbevia.Shared.Services;
using Renbevia.Shared.Services.Implementations;

namespace Renbevia.Shared;

public static class SharedStartup
{
  public static IServiceCollection AddRenbeviaShared(this IServiceCollection services)
  {
    services
      .AddSingleton<IBlobStorageHelper, BlobStorageHelper>()
      .AddSingleton<IClientUrlGenerator, ClientUrlGenerator>()
      .AddSingleton<MessagingNameResolver>();

    services.AddMediatR(
      config =>
      {
        // BlobStorageHelper serves only as a marker that selects which assembly to scan.
        config.RegisterServicesFromAssemblyContaining<BlobStorageHelper>();
      });

    return services;
  }
}
