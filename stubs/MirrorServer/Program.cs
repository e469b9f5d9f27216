// Stand-in for the update mirror server: serves the files of MIRROR_ROOT as they are (byte ranges
// honoured) over HTTPS on localhost:8443, and appends each body posted to /log/ClientsSoft as one
// line to MIRROR_LOG. The certificate comes as PEM files named by MIRROR_CERT and MIRROR_KEY.
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.FileProviders;

var root = Path.GetFullPath(Environment.GetEnvironmentVariable("MIRROR_ROOT")!);
var logFile = Environment.GetEnvironmentVariable("MIRROR_LOG")!;
var certificate = X509Certificate2.CreateFromPemFile(
    Environment.GetEnvironmentVariable("MIRROR_CERT")!, Environment.GetEnvironmentVariable("MIRROR_KEY"));

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(8443, listen => listen.UseHttps(certificate)));
var app = builder.Build();

var logLock = new object();
app.MapPost("/log/ClientsSoft", async (HttpRequest request) =>
{
    using var reader = new StreamReader(request.Body);
    var line = (await reader.ReadToEndAsync()).ReplaceLineEndings(" ");
    lock (logLock)
    {
        File.AppendAllText(logFile, line + Environment.NewLine);
    }

    return Results.Ok();
});

app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(root),
    ServeUnknownFileTypes = true
});

app.Run();
