/*
 * Checks both log outputs of one domain lookup. The local log file must show the failed
 * status.json request with its host replaced by [domain]. The mirror's log endpoint must receive a
 * JSON entry carrying the session, version and index fields.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Serilog;
using Starter.Core.Abstractions.Services;
using Starter.Core.Logging;

namespace Starter.Core.Tests;

[CollectionDefinition(nameof(LoggingTests), DisableParallelization = true)]
public class LoggingCollection;

/// <summary>
/// Sets the process-wide Log.Logger, so it runs alone.
/// </summary>
[Collection(nameof(LoggingTests))]
public class LoggingTests
{
    [Fact]
    public async Task Logging_FileHidesHostsAndRemoteEndpointGetsEnrichedEntries()
    {
        using var host = new TestHost();
        host.Settings.DomainSource = "mirrors.starter.test";
        // Built from the host's SerilogSettings, in the same way as the example program.
        Log.Logger = new LoggerConfiguration().ReadFrom.Settings(host.Get<SerilogSettings>()).CreateLogger();
        try
        {
            await host.Get<IDomainReplacement>().InitAsync();
        }
        finally
        {
            // Flushing before reading ensures every local entry has been written.
            await Log.CloseAndFlushAsync();
        }

        var lines = File.ReadAllLines(host.Settings.LogFilePath);
        Assert.Contains(lines, line => Regex.IsMatch(line, @"^\W?\[\d\d:\d\d:\d\d ERR\] .+ https://\[domain\]/status\.json$"));
        Assert.DoesNotContain(lines, line => line.Contains("https://localhost"));

        var mirrorLog = Environment.GetEnvironmentVariable("MIRROR_LOG")!;
        JsonElement? entry = null;
        // The remote entry can land after the flush, so the log is polled up to 50 times, 100 ms
        // apart, for about 5 seconds.
        for (var i = 0; i < 50 && entry is null; i++, await Task.Delay(100))
        {
            entry = File.Exists(mirrorLog)
                ? File.ReadLines(mirrorLog).Select(l => (JsonElement?)JsonDocument.Parse(l).RootElement)
                    .FirstOrDefault(e => e!.Value.GetProperty("AssemblyName").GetString()!.Contains(host.Settings.AssemblyName))
                : null;
        }

        Assert.NotNull(entry);
        Assert.True(entry.Value.TryGetProperty("SessionGuid", out _));
        Assert.True(entry.Value.TryGetProperty("AppVersion", out _));
        Assert.Equal("starter-tests", entry.Value.GetProperty("indexname").GetString());
    }
}
