/*
 * Drives the updater end to end against a fresh TestHost per test and the files it publishes to
 * the mirror. The tests cover domain resolution and caching, manifest loading in both formats,
 * update detection, download, verification, install and cleanup. Each test sets up its own
 * settings and files, then asserts on files on disk, the payload and progress reports.
 */
using Starter.Core.Abstractions.Infrastructure;
using Starter.Core.Abstractions.Services;
using Starter.Core.Models;

namespace Starter.Core.Tests;

public class JobTests
{
    private static readonly byte[] Small = "small file"u8.ToArray();

    [Fact]
    public async Task Domains_ResolvePastUnreachableRecordAndCacheIt_OrFallBackToDefaultMirror()
    {
        using var host = new TestHost();
        // With no default mirror, success can only come from this source's TXT records.
        host.Settings.DomainSource = "mirrors.starter.test";
        host.Settings.DefaultMirror = string.Empty;

        Assert.True(await host.Get<IDomainReplacement>().InitAsync());
        Assert.Equal("localhost:8443", host.Get<IDomainReplacement>().Domain);
        // The resolved domain must also be cached under the source name.
        Assert.True(host.Get<IDomainCache>().TryGetDomain("mirrors.starter.test", out var cached));
        Assert.Equal("localhost:8443", cached);

        using var fallback = new TestHost();
        // A source that yields no usable domain must fall back to DefaultMirror.
        fallback.Settings.DomainSource = "none.starter.test";
        fallback.Settings.DefaultMirror = "default.example:8443";

        Assert.True(await fallback.Get<IDomainReplacement>().InitAsync());
        Assert.Equal("default.example:8443", fallback.Get<IDomainReplacement>().Domain);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Manifests_InitGivesThePairWithStarterFilesSplitOff(bool xml)
    {
        using var host = new TestHost();
        (string, byte[])[] files = [("App.dll", Small), ("Starter.exe", Small), (xml ? @"lib\Data.bin" : "lib/Data.bin", Small)];
        if (xml)
            host.PublishXml(files);
        else
            host.PublishJson(files);

        var pair = await host.Get<IUpdater>().Init();

        Assert.NotNull(pair);
        // The version string differs by format, with four parts from XML and three from JSON.
        Assert.Equal(xml ? "1.0.0.0" : "1.0.0", pair.DeploymentManifest.Version);
        // Starter.exe must be split into StarterDependencies and kept out of Dependencies.
        Assert.Equal("Starter.exe", Assert.Single(pair.ApplicationManifest.StarterDependencies).Name);
        // Sorted, because dependency order is not what is being asserted.
        Assert.Equal(["App.dll", "Data.bin"], pair.ApplicationManifest.Dependencies.Select(d => d.Name).Order());
    }

    [Fact]
    public async Task Check_ListsOnlyMissingAndDamagedFiles()
    {
        using var host = new TestHost();
        // Of the three published files, a.dll is written correctly, sub/b.dll gets other bytes of
        // the same length (seed 2), and c.dll is not written at all.
        host.PublishXml(("a.dll", Small), (@"sub\b.dll", TestHost.Bytes(300)), ("c.dll", TestHost.Bytes(500)));
        TestHost.WriteFile(host.Settings.TargetLocation, "a.dll", Small);
        TestHost.WriteFile(host.Settings.TargetLocation, "sub/b.dll", TestHost.Bytes(300, seed: 2));
        var updater = host.Get<IUpdater>();
        var pair = (await updater.Init())!;

        var payload = updater.CheckForUpdates(pair);

        Assert.True(payload.NeedUpdate);
        Assert.Equal(["b.dll", "c.dll"], payload.FilesToDownload.Select(d => d.Name).Order());
        // Only the two failing files count: 300 + 500 = 800 bytes.
        Assert.Equal(800, payload.TotalSize);

        TestHost.WriteFile(host.Settings.TargetLocation, "sub/b.dll", TestHost.Bytes(300));
        TestHost.WriteFile(host.Settings.TargetLocation, "c.dll", TestHost.Bytes(500));
        // Once both files hold the published bytes, nothing is left to update.
        Assert.False(updater.CheckForUpdates(pair).NeedUpdate);
    }

    [Fact]
    public async Task Download_FetchesWholeRangedAndCompressedFilesWithProgress()
    {
        using var host = new TestHost();
        // At 1536 × 1024 = 1,572,864 bytes, this is the file the test names as ranged.
        var large = TestHost.Bytes(1536 * 1024);
        var text = "compressed text "u8.ToArray();
        // data.txt.gz must arrive unpacked as data.txt, with the archive removed.
        host.PublishJson(("small.txt", Small), ("lib/large.bin", large), ("data.txt.gz", text));
        var updater = host.Get<IUpdater>();
        var payload = updater.CheckForUpdates((await updater.Init())!);
        var progress = new List<ProgressInfo>();

        await updater.DownloadUpdate(payload, progress.Add);

        var temp = host.Settings.TempFilesLocation;
        Assert.Equal(Small, File.ReadAllBytes(Path.Combine(temp, "small.txt")));
        Assert.Equal(large, File.ReadAllBytes(Path.Combine(temp, "lib", "large.bin")));
        Assert.Equal(text, File.ReadAllBytes(Path.Combine(temp, "data.txt")));
        Assert.False(File.Exists(Path.Combine(temp, "data.txt.gz")));
        // The last progress report must reach the full payload size on both counts.
        Assert.Equal(payload.TotalSize, progress[^1].Value);
        Assert.Equal(payload.TotalSize, progress[^1].Maximum);
    }

    [Fact]
    public async Task Verify_RefetchesADamagedFile_AndFailsOnAMirrorCopyThatDoesNotMatch()
    {
        using var host = new TestHost();
        host.PublishJson(("a.txt", Small), ("b.txt", TestHost.Bytes(100)));
        var updater = host.Get<IUpdater>();
        var payload = updater.CheckForUpdates((await updater.Init())!);
        await updater.DownloadUpdate(payload, _ => { });
        var damaged = Path.Combine(host.Settings.TempFilesLocation, "b.txt");
        // Damages b.txt by overwriting it with the small content.
        File.WriteAllBytes(damaged, Small);

        Assert.True(await updater.VerifyDownloadedFiles(payload, _ => { }));
        // Verification must re-fetch the damaged file and restore the published bytes.
        Assert.Equal(TestHost.Bytes(100), File.ReadAllBytes(damaged));

        // With the mirror copy replaced by different bytes, every re-fetch fails its hash, so
        // verification must now report false.
        host.WriteMirrorFile("1.0/b.txt", TestHost.Bytes(100, seed: 3));
        File.Delete(damaged);
        Assert.False(await updater.VerifyDownloadedFiles(payload, _ => { }));
    }

    [Fact]
    public async Task Install_CopiesTheTempFolderWithSubfoldersIntoTheTarget()
    {
        using var host = new TestHost();
        TestHost.WriteFile(host.Settings.TempFilesLocation, "app.dll", Small);
        TestHost.WriteFile(host.Settings.TempFilesLocation, "sub/deep/data.bin", TestHost.Bytes(10));
        // The older 5-byte app.dll must be overwritten, and the nested folders created.
        TestHost.WriteFile(host.Settings.TargetLocation, "app.dll", TestHost.Bytes(5));

        await host.Get<IUpdater>().InstallUpdate();

        Assert.Equal(Small, File.ReadAllBytes(Path.Combine(host.Settings.TargetLocation, "app.dll")));
        Assert.Equal(TestHost.Bytes(10), File.ReadAllBytes(Path.Combine(host.Settings.TargetLocation, "sub", "deep", "data.bin")));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Cleanup_DropsTempAndStaleFilesOnlyWhenCleanDirectoryIsSet(bool cleanDirectory)
    {
        using var host = new TestHost();
        host.Settings.CleanDirectory = cleanDirectory;
        host.Settings.RetainFiles = [@"keep\*.cfg"];
        host.Settings.UpdatedStarterPaths = ["Starter.exe"];
        host.Settings.LogFilePath = Path.Combine(host.Settings.TargetLocation, "starter.log");
        host.PublishXml(("app.dll", Small), (@"sub\data.bin", Small));
        // Each kept file is protected by a different setting: the manifest, the retain pattern,
        // UpdatedStarterPaths or the log file path.
        string[] kept = ["app.dll", "sub/data.bin", "keep/user.cfg", "Starter.exe", "starter.log"];
        // stale.dll is covered by none of them, so only its fate depends on CleanDirectory.
        foreach (var file in kept.Append("stale.dll"))
            TestHost.WriteFile(host.Settings.TargetLocation, file, Small);
        TestHost.WriteFile(host.Settings.TempFilesLocation, "app.dll", Small);
        var updater = host.Get<IUpdater>();

        updater.Cleanup((await updater.Init())!.ApplicationManifest);

        // The temp folder must be gone in both cases.
        Assert.False(Directory.Exists(host.Settings.TempFilesLocation));
        Assert.All(kept, file => Assert.True(File.Exists(Path.Combine(host.Settings.TargetLocation, file)), file));
        Assert.Equal(!cleanDirectory, File.Exists(Path.Combine(host.Settings.TargetLocation, "stale.dll")));
    }
}
