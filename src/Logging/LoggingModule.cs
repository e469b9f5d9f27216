/*
 * Registers the logging services in DI: one ElasticSink singleton that is also exposed as
 * IRemoteLogStash, the client properties enricher, LoggingConfiguration options filled by the
 * caller's delegate, SerilogSettings, and Serilog as the logging provider.
 */
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Starter.Core.Abstractions.Logging;
using Starter.Core.Abstractions.Services;
using Starter.Core.Logging.Enrichers;
using Starter.Core.Logging.Formatters;
using Starter.Core.Logging.Sinks;

namespace Starter.Core.Logging;

public static class LoggingModule {
    public static IServiceCollection RegisterLogging(this IServiceCollection services, Action<LoggingConfiguration, IServiceProvider> options) {
        services.AddSingleton<ElasticSink>(
            provider => new ElasticSink(settingsProvider: provider.GetRequiredService<ISettingsProvider>()));

        // Resolving through ElasticSink hands out the same instance, so code holding
        // IRemoteLogStash acts on the sink that receives log events.
        services.AddSingleton(
            provider => (IRemoteLogStash)provider.GetRequiredService<ElasticSink>());

        services.AddSingleton<ClientPropertiesEnricher>();

        services.AddOptions<LoggingConfiguration>().Configure(options);

        services.AddSingleton<SerilogSettings>();

        services.AddLogging((svc) => { svc.AddSerilog(); });

        return services;
    }
}
