/*
 * Runs one update pass from the command line. The settings file named by the first argument feeds
 * both provider interfaces, logging and core services are registered, and Serilog is configured
 * from the built container. The updater is then driven through Init and CheckForUpdates, and, only
 * when an update is needed, DownloadUpdate, VerifyDownloadedFiles and InstallUpdate, before
 * Cleanup. The exit code is 0 on success and 1 when Init yields nothing or verification fails.
 */
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Starter.Core;
using Starter.Core.Abstractions.Services;
using Starter.Core.Logging;
using Starter.Core.Models;
using Starter.Example;

var settings = ExampleSettings.Load(args[0]);

var services = new ServiceCollection();
// The same settings object is registered under both interfaces, so both resolve to one instance.
services.AddSingleton<ISettingsProvider>(settings);
services.AddSingleton<IPathProvider>(settings);
services.RegisterLogging((options, _) =>
{
    options.LogFilePath = settings.LogFilePath;
    options.ForceFileLogging = settings.ForceFileLogging;
});
services.RegisterCore();

await using var provider = services.BuildServiceProvider();
// Configured only after the container is built, because the Serilog settings are resolved from it.
Log.Logger = new LoggerConfiguration()
    .ReadFrom.Settings(provider.GetRequiredService<SerilogSettings>())
    .CreateLogger();

try
{
    var updater = provider.GetRequiredService<IUpdater>();

    var manifests = await updater.Init();
    if (manifests is null)
    {
        Console.WriteLine("Init failed: no domain or no manifests");
        return 1;
    }

    Console.WriteLine($"Domain: {provider.GetRequiredService<IDomainReplacement>().Domain}");
    Console.WriteLine($"Manifest version: {manifests.DeploymentManifest.Version}");

    var payload = updater.CheckForUpdates(manifests);
    Console.WriteLine($"Update needed: {payload.NeedUpdate}");

    if (payload.NeedUpdate)
    {
        Console.WriteLine($"To fetch: {payload.FilesToDownload.Count} files, {payload.TotalSize} bytes");
        Action<ProgressInfo> progress = info => Console.WriteLine($"Progress: {info.Value} of {info.Maximum} bytes");

        await updater.DownloadUpdate(payload, progress);
        var verified = await updater.VerifyDownloadedFiles(payload, progress);
        Console.WriteLine($"Verified: {verified}");
        if (!verified)
        {
            return 1;
        }

        await updater.InstallUpdate();
    }

    updater.Cleanup(manifests.ApplicationManifest);
    Console.WriteLine("Done");
    return 0;
}
finally
{
    await Log.CloseAndFlushAsync();
}
