/*
 * Checks rules of the core services. Each test builds its own TestHost, adjusts its TestSettings
 * where needed, resolves one service from the host's container and asserts on what it returns or
 * writes. Every host has its own temp root, mirror folder and container, and the host is disposed
 * at the end of the test. Settings changes and written files therefore stay within one test.
 */
using Starter.Core.Abstractions.Infrastructure;
using Starter.Core.Abstractions.Services;

namespace Starter.Core.Tests;

public class RuleTests
{
    [Fact]
    public async Task ConstructUrl_ReplacesOnlyTheTokenHostKeepingPortAndPath()
    {
        using var host = new TestHost();
        var replacement = host.Get<IDomainReplacement>();
        // Before InitAsync has run, ConstructUrl is expected to throw, even for a well-formed URL
        // that contains the token.
        Assert.Throws<ArgumentException>(() => replacement.ConstructUrl("https://[domain]/a", "[domain]"));

        // DefaultMirror is set before InitAsync, so the expectations below require the mirror read
        // during initialisation to be mirror.example.
        host.Settings.DefaultMirror = "mirror.example";
        await replacement.InitAsync();

        // Only a host equal to the token is swapped, so port 8443, path and query survive. A URL
        // whose host is another name passes through unchanged, and an empty URL still throws after
        // initialisation.
        Assert.Equal("https://mirror.example:8443/a/b?c=1", replacement.ConstructUrl("https://[domain]:8443/a/b?c=1", "[domain]"));
        Assert.Equal("https://mirror.example/", replacement.ConstructUrl("https://[domain]/", "[domain]"));
        Assert.Equal("https://other.example/a", replacement.ConstructUrl("https://other.example/a", "[domain]"));
        Assert.Throws<ArgumentException>(() => replacement.ConstructUrl(string.Empty, "[domain]"));
    }

    /// <summary>
    /// An empty name and a name ending in .txt are expected to fall back to AssemblyName plus
    /// .application. The name app.json is kept as given and is not a fallback.
    /// </summary>
    [Theory]
    [InlineData("", true)]
    [InlineData("app.txt", true)]
    [InlineData("app.json", false)]
    public void ManifestSource_FallsBackToAssemblyNameApplication(string manifestName, bool fallback)
    {
        using var host = new TestHost();
        host.Settings.ManifestName = manifestName;

        var source = host.Get<IManifestSource>();

        Assert.Equal(fallback, source.IsFallback);
        Assert.Equal(fallback ? host.Settings.AssemblyName + ".application" : manifestName, source.ManifestName);
    }

    /// <summary>
    /// For version 1.2 the starterFiles entry is the starter and bin/Starter.exe stays a
    /// dependency. For 1.1 or a null version, starterFiles is ignored and the StarterPaths match
    /// moves bin/Starter.exe out of the dependencies. In the last row, a starter entry that differs
    /// from a dependency only in case removes that dependency.
    /// </summary>
    [Theory]
    [InlineData("1.2", "Launcher.exe", "App.dll,bin/Starter.exe")]
    [InlineData("1.1", "bin/Starter.exe", "App.dll")]
    [InlineData(null, "bin/Starter.exe", "App.dll")]
    [InlineData("1.2", "BIN/starter.exe", "App.dll", "BIN/starter.exe")]
    public void JsonManifest_StarterFilesCountOnlyFromVersion12(string? manifestVersion, string starter, string dependencies, string launcher = "Launcher.exe")
    {
        using var host = new TestHost();
        // The backslash pattern bin\Starter* is expected to match the forward-slash dependency
        // path bin/Starter.exe.
        host.Settings.StarterPaths = [@"bin\Starter*"];
        var entry = """{ "Length": 1, "Hash": "x" }""";
        // The double-dollar raw string takes double braces as holes, so single braces stay literal
        // JSON. A null version is written as the JSON literal null, not as a string.
        var json = $$"""
            { "manifestVersion": {{(manifestVersion is null ? "null" : $"\"{manifestVersion}\"")}}, "hashAlgorithm": "SHA1",
              "dependencies": { "App.dll": {{entry}}, "bin/Starter.exe": {{entry}} },
              "starterFiles": { "{{launcher}}": {{entry}} } }
            """;

        var manifest = host.Get<IManifestFactory>().CreateApplicationManifest(json, "1.0")!;

        Assert.Equal(starter, Assert.Single(manifest.StarterDependencies).RelativePath);
        // Paths are sorted before joining, so the check does not depend on the order the factory
        // returns them in.
        Assert.Equal(dependencies, string.Join(",", manifest.Dependencies.Select(d => d.RelativePath).Order()));
    }

    /// <summary>
    /// A codebase of app\1.0\app.manifest must give app\1.0, while a bare file name gives an empty
    /// deployment path.
    /// </summary>
    [Theory]
    [InlineData(@"app\1.0\app.manifest", @"app\1.0")]
    [InlineData("app.manifest", "")]
    public void XmlDeploymentManifest_DeploymentPathDropsTheFileName(string codebase, string deploymentPath)
    {
        using var host = new TestHost();
        host.Settings.ManifestName = "app.application";
        var xml = $"""
            <assembly xmlns="urn:schemas-microsoft-com:asm.v2"><assemblyIdentity version="2.0.0.0" />
            <dependency><dependentAssembly dependencyType="install" codebase="{codebase}" /></dependency></assembly>
            """;

        var manifest = host.Get<IManifestFactory>().CreateDeploymentManifest(xml)!;

        Assert.Equal(codebase, manifest.ApplicationManifestPath);
        Assert.Equal(deploymentPath, manifest.DeploymentPath);
        Assert.Equal("2.0.0.0", manifest.Version);
    }

    [Fact]
    public void ChunkSize_StaysWithinItsBounds()
    {
        using var host = new TestHost();
        var chunks = host.Get<IChunkSizeManager>();

        // After one increase the size must lie above 1 MiB and at most 10 MiB. Fifty more
        // increases must land exactly on the 10 MiB ceiling, and a hundred decreases exactly on
        // the 128 KiB floor.
        chunks.IncreaseChunkSize();
        Assert.InRange(chunks.ChunkSize, 1024 * 1024 + 1, 10 * 1024 * 1024);
        for (var i = 0; i < 50; i++)
            chunks.IncreaseChunkSize();
        Assert.Equal(10 * 1024 * 1024, chunks.ChunkSize);

        for (var i = 0; i < 100; i++)
            chunks.DecreaseChunkSize();
        Assert.Equal(128 * 1024, chunks.ChunkSize);
    }

    [Fact]
    public async Task Decompression_BadArchiveLeavesNoPartialOutputAndKeepsTheArchive()
    {
        using var host = new TestHost();
        var folder = host.Settings.TempFilesLocation;
        // The .gz file holds plain text, so decompressing it must fail. The awaited call must
        // still finish without throwing, leave no bad.txt and keep the archive in place.
        TestHost.WriteFile(folder, "bad.txt.gz", "not gzip at all"u8.ToArray());

        await host.Get<IDecompressionService>().DecompressAllFiles(folder);

        Assert.False(File.Exists(Path.Combine(folder, "bad.txt")));
        Assert.True(File.Exists(Path.Combine(folder, "bad.txt.gz")));
    }

    [Fact]
    public async Task DomainLookup_ReplacesACachedDomainThatFailsItsStatusCheck()
    {
        using var host = new TestHost();
        var cache = host.Get<IDomainCache>();
        // The cached localhost:1 entry is expected to fail its status check. The lookup should
        // then return DefaultMirror, localhost:8443 by default, and overwrite the cache entry with
        // it.
        cache.SaveDomain("mirrors.starter.test", "localhost:1");

        var result = await host.Get<IDomainLookup>().GetAvailableDomain("mirrors.starter.test");

        Assert.Equal("localhost:8443", result.Domain);
        Assert.True(cache.TryGetDomain("mirrors.starter.test", out var cached));
        Assert.Equal("localhost:8443", cached);
    }
}
