/*
 * Registers the core services in the dependency injection container and returns the same
 * collection so calls can be chained. Most services are singletons, so every consumer in a
 * container shares one instance and any state inside it. The chunk size manager is built by hand
 * with its starting size and bounds. The manifest factories are transient, and each request for
 * IManifestFactory builds a fresh ManifestFactoryHandler and returns whatever its Create call
 * produces.
 */
using DomainResolver.Interfaces;
using DomainResolver.Services;
using Microsoft.Extensions.DependencyInjection;
using Starter.Core.Abstractions.Infrastructure;
using Starter.Core.Abstractions.Services;
using Starter.Core.Infrastructure;
using Starter.Core.Infrastructure.Json;
using Starter.Core.Infrastructure.Xml;
using Starter.Core.Services;

namespace Starter.Core;

public static class CoreModule
{
    public static IServiceCollection RegisterCore(this IServiceCollection services)
    {
        services.AddSingleton<IDomainTxtRetriever, DomainTxtRetriever>();

        services.AddSingleton<IDomainLookup, DomainLookup>();

        services.AddSingleton<IDomainReplacement, DomainReplacement>();

        services.AddSingleton<IMirrorChecker, MirrorChecker>();

        services.AddSingleton<IDomainCache, FileDomainCache>();

        services.AddSingleton<IErrorManager, ErrorManager>();

        services.AddSingleton<IHttpClientPool, HttpClientPool>();
        // A factory lambda is needed because the constructor takes plain numbers the container
        // cannot supply. The constructor throws ArgumentOutOfRangeException if MBSize lies outside
        // MinChunkSize..MaxChunkSize, and that error appears on first resolution, not at
        // registration.
        services.AddSingleton<IChunkSizeManager, ChunkSizeManager>(_ => new ChunkSizeManager(
            initialSize: Constants.MBSize,
            minSize: Constants.MinChunkSize,
            maxSize: Constants.MaxChunkSize
        ));

        services.AddSingleton<IRestClient, RestClient>();

        services.AddSingleton<IConnectionStrings, ConnectionStrings>();

        services.AddSingleton<IUpdater, Updater>();

        // Registered only as its concrete type, so consumers must ask for FileHash itself rather
        // than an interface.
        services.AddSingleton<FileHash>();

        services.AddSingleton<IUpdateResolver, UpdateResolver>();

        services.AddSingleton<IDecompressionService, DecompressionService>();

        services.AddSingleton<IDirectoryCleaner, DirectoryCleaner>();

        services.AddSingleton<IFileIntegrityChecker, FileIntegrityChecker>();

        services.AddSingleton<IDownloadManager, DownloadManager>();

        services.AddSingleton<IDownloader, HttpDownloader>();

        services.AddSingleton<IManifestSource, ManifestSource>();

        services.AddTransient<XmlManifestFactory>();
        services.AddTransient<JsonManifestFactory>();
        services.AddTransient<ManifestFactoryHandler>();
        // The concrete factory is picked when it is resolved, not when it is registered, because
        // this runs once per request.
        services.AddTransient<IManifestFactory>(s => s.GetRequiredService<ManifestFactoryHandler>().Create());

        return services;
    }
}
