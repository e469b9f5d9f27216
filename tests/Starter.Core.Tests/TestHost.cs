/*
 * Gives each test an isolated environment for the core services. TestSettings supplies both the
 * settings and the path interface, and TestHost pairs it with a fresh temp root, a uniquely named
 * folder under MIRROR_ROOT and a lazily built container. Tests change Settings, optionally publish
 * a JSON or XML manifest set into the mirror folder, then resolve services through Get. The
 * container is built on the first Get or Provider access. Dispose removes the provider, both
 * folders and a matching folder under local application data.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Starter.Core.Abstractions.Services;
using Starter.Core.Logging;

namespace Starter.Core.Tests;

/// <summary>
/// One object implements both ISettingsProvider and IPathProvider. Tests get defaults such as
/// DefaultMirror localhost:8443, ManifestName app.json and StarterPaths Starter.exe unless they
/// override them.
/// </summary>
public sealed class TestSettings : ISettingsProvider, IPathProvider
{
    public string AssemblyName { get; set; } = string.Empty;
    public string[] SatelliteAssemblies { get; set; } = [];
    public bool CheckSingleton { get; set; }
    public string DomainSource { get; set; } = string.Empty;
    public string DefaultMirror { get; set; } = "localhost:8443";
    public string RelativeSource { get; set; } = string.Empty;
    public bool InformErrors { get; set; }
    public string DomainLgSource { get; set; } = "logs.starter.test";
    public bool CleanDirectory { get; set; }
    public string[] RetainFiles { get; set; } = [];
    public string ManifestName { get; set; } = "app.json";
    public string TargetLocation { get; set; } = string.Empty;
    public string TempFilesLocation { get; set; } = string.Empty;
    public string LogsIndexName { get; set; } = "tests";
    public string[] StarterPaths { get; set; } = ["Starter.exe"];
    public string[] UpdatedStarterPaths { get; set; } = [];
    public string LogFilePath { get; set; } = string.Empty;
}

/// <summary>
/// One test's own mirror folder, target and temp folders, settings and container, joined as a
/// caller joins them.
/// </summary>
public sealed class TestHost : IDisposable
{
    /// <summary>
    /// The field initializer runs before the constructor body, so the unique temp root exists when
    /// the target, temp and log paths are built from it.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("starter-tests-").FullName;
    private ServiceProvider? _provider;

    public TestHost()
    {
        // The random name serves as AssemblyName, as the mirror subfolder and, with a trailing
        // slash, as RelativeSource, which keeps hosts apart from each other.
        var name = "t" + Guid.NewGuid().ToString("N");
        // Without MIRROR_ROOT the constructor throws at once, naming the script that runs the
        // tests.
        var mirrorRoot = Environment.GetEnvironmentVariable("MIRROR_ROOT")
            ?? throw new InvalidOperationException("Run the tests through stubs/run.sh");
        MirrorFolder = Directory.CreateDirectory(Path.Combine(mirrorRoot, name)).FullName;
        Settings = new TestSettings
        {
            AssemblyName = name,
            RelativeSource = name + "/",
            TargetLocation = Path.Combine(_root, "target"),
            TempFilesLocation = Path.Combine(_root, "temp"),
            LogFilePath = Path.Combine(_root, "starter.log")
        };
    }

    public string MirrorFolder { get; }
    public TestSettings Settings { get; }

    /// <summary>
    /// GetRequiredService throws when the type was never registered, so a test fails at resolution,
    /// not later on null.
    /// </summary>
    public T Get<T>() where T : notnull => Provider.GetRequiredService<T>();

    /// <summary>
    /// The container is built once on first access and then cached. The same Settings instance is
    /// registered for both interfaces, so services share one settings object. Logging is forced
    /// into this host's own log file.
    /// </summary>
    public ServiceProvider Provider => _provider ??= new ServiceCollection()
        .AddSingleton<ISettingsProvider>(Settings)
        .AddSingleton<IPathProvider>(Settings)
        .RegisterLogging((options, _) =>
        {
            options.LogFilePath = Settings.LogFilePath;
            options.ForceFileLogging = true;
        })
        .RegisterCore()
        .BuildServiceProvider();

    /// <summary>
    /// Writes app.json and 1.0/app.manifest.json (SHA256). A path ending in .gz is published
    /// compressed, with the content as its original; Starter.exe goes to StarterFiles.
    /// </summary>
    public void PublishJson(params (string Path, byte[] Content)[] files)
    {
        // For a .gz path the entry describes the compressed bytes and adds Original, holding the
        // path minus its last three characters and the hash of the uncompressed content. For
        // example, data.txt.gz gets Original.Path data.txt.
        object Entry(string path, byte[] stored, byte[] original) => path.EndsWith(".gz")
            ? (object)new { Length = stored.Length, Hash = Sha256(stored), Compressed = true, Original = new { Path = path[..^3], Hash = Sha256(original) } }
            : new { Length = stored.Length, Hash = Sha256(stored) };

        var dependencies = new Dictionary<string, object>();
        var starterFiles = new Dictionary<string, object>();
        foreach (var (path, content) in files)
        {
            // Files are stored under 1.0, gzipped when the name ends in .gz. Only an exact
            // Starter.exe goes to StarterFiles, every other path goes to Dependencies, and a
            // repeated path overwrites the earlier entry.
            var stored = path.EndsWith(".gz") ? Gzip(content) : content;
            WriteMirrorFile("1.0/" + path, stored);
            (path == "Starter.exe" ? starterFiles : dependencies)[path] = Entry(path, stored, content);
        }

        // Both manifests declare version 1.2, the version the rule tests show is needed for
        // StarterFiles to count. app.json reaches the application manifest through
        // AssemblyManifest.
        WriteMirrorFile("app.json", JsonSerializer.SerializeToUtf8Bytes(new
        {
            Name = "Sample", Version = "1.0.0", ManifestVersion = "1.2", AssemblyManifest = "1.0/app.manifest.json"
        }));
        WriteMirrorFile("1.0/app.manifest.json", JsonSerializer.SerializeToUtf8Bytes(new
        {
            ManifestVersion = "1.2", HashAlgorithm = "SHA256", Dependencies = dependencies, StarterFiles = starterFiles
        }));
    }

    /// <summary>
    /// Writes app.application and 1.0\app.manifest (SHA1); the first file is a dependentAssembly,
    /// the others are file elements.
    /// </summary>
    public void PublishXml(params (string Path, byte[] Content)[] files)
    {
        const string Head = """<?xml version="1.0" encoding="utf-8"?><asmv1:assembly xmlns:asmv1="urn:schemas-microsoft-com:asm.v1" xmlns="urn:schemas-microsoft-com:asm.v2" xmlns:dsig="http://www.w3.org/2000/09/xmldsig#">""";
        // Each digest is the Base64 SHA1 of the content, tagged with the xmldsig sha1 method.
        static string Hash(byte[] content) =>
            $"""<hash><dsig:DigestMethod Algorithm="http://www.w3.org/2000/09/xmldsig#sha1" /><dsig:DigestValue>{Convert.ToBase64String(SHA1.HashData(content))}</dsig:DigestValue></hash>""";

        var manifest = Head;
        for (var i = 0; i < files.Length; i++)
        {
            var (path, content) = files[i];
            // On disk, backslashes become forward slashes so the file lands in nested folders,
            // while the manifest keeps the path exactly as passed.
            WriteMirrorFile("1.0/" + path.Replace('\\', '/'), content);
            // Index 0 becomes the dependentAssembly and every later file a file element. With no
            // files the manifest has neither.
            manifest += i == 0
                ? $"""<dependency><dependentAssembly dependencyType="install" codebase="{path}" size="{content.Length}">{Hash(content)}</dependentAssembly></dependency>"""
                : $"""<file name="{path}" size="{content.Length}">{Hash(content)}</file>""";
        }

        WriteMirrorFile("1.0/app.manifest", System.Text.Encoding.UTF8.GetBytes(manifest + "</asmv1:assembly>"));
        WriteMirrorFile("app.application", System.Text.Encoding.UTF8.GetBytes(Head +
            """<assemblyIdentity name="Sample.application" version="1.0.0.0" /><description publisher="Example" product="Sample" />""" +
            """<dependency><dependentAssembly dependencyType="install" codebase="1.0\app.manifest" size="1" /></dependency></asmv1:assembly>"""));
        // Points ManifestName at the XML deployment manifest just written, replacing the app.json
        // default.
        Settings.ManifestName = "app.application";
    }

    public void WriteMirrorFile(string path, byte[] content) => WriteFile(MirrorFolder, path, content);

    public static void WriteFile(string folder, string path, byte[] content)
    {
        var file = Path.Combine(folder, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllBytes(file, content);
    }

    /// <summary>
    /// A given seed always yields the same bytes, so content is repeatable. Tests pass different
    /// seeds when they need files with different content.
    /// </summary>
    public static byte[] Bytes(int length, int seed = 1)
    {
        var bytes = new byte[length];
        new Random(seed).NextBytes(bytes);
        return bytes;
    }

    private static string Sha256(byte[] content) => Convert.ToBase64String(SHA256.HashData(content));

    private static byte[] Gzip(byte[] content)
    {
        using var output = new MemoryStream();
        // The GZipStream is closed before ToArray so its final block and trailer are flushed.
        // ToArray still works after the close disposes the MemoryStream.
        using (var gzip = new GZipStream(output, CompressionLevel.Fastest))
        {
            gzip.Write(content);
        }

        return output.ToArray();
    }

    public void Dispose()
    {
        // Besides the temp root and mirror folder, any LocalApplicationData folder named after
        // this host's AssemblyName is deleted, so nothing stored there outlives the test.
        _provider?.Dispose();
        Directory.Delete(_root, true);
        Directory.Delete(MirrorFolder, true);
        var cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Settings.AssemblyName);
        if (Directory.Exists(cache))
        {
            Directory.Delete(cache, true);
        }
    }
}
