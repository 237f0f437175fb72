// Stand-in for the ports hub and the GitHub API, for runs on this machine: one small HTTPS server on
// localhost with a self-signed certificate. It serves the files of a data folder ("{hub}" in a JSON file
// becomes its own address) and answers the GitHub client's repository and release calls from the
// release folders under data/github/<owner>/<name>/<tag>/.
// Usage: PortsHub <data folder> <port> <certificate PEM to write>
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.StaticFiles;

var data = Path.GetFullPath(args[0]) + Path.DirectorySeparatorChar;
var port = int.Parse(args[1]);
var hub = $"https://localhost:{port}";

using var key = RSA.Create(2048);
var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
var names = new SubjectAlternativeNameBuilder();
names.AddDnsName("localhost");
request.CertificateExtensions.Add(names.Build());
using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
File.WriteAllText(args[2], certificate.ExportCertificatePem());

var builder = WebApplication.CreateBuilder();
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(port, listen => listen.UseHttps(new X509Certificate2(certificate.Export(X509ContentType.Pfx)))));
var app = builder.Build();
string Repo(string owner, string name) => Path.Combine(data, "github", owner, name);

app.MapGet("/repos/{owner}/{name}", (string owner, string name) => Directory.Exists(Repo(owner, name))
    ? Results.Json(new { full_name = $"{owner}/{name}", description = (string?)null, stargazers_count = 0, html_url = $"{hub}/{owner}/{name}" })
    : Results.NotFound());

app.MapGet("/repos/{owner}/{name}/releases", (string owner, string name) => !Directory.Exists(Repo(owner, name)) ? Results.NotFound() : Results.Json(
    Directory.GetDirectories(Repo(owner, name)).OrderDescending().Select(folder => new
    {
        tag_name = Path.GetFileName(folder),
        body = "",
        html_url = $"{hub}/{owner}/{name}/releases/{Path.GetFileName(folder)}",
        draft = false,
        prerelease = false,
        assets = Directory.GetFiles(folder).Order().Select(file => new
        {
            name = Path.GetFileName(file),
            browser_download_url = $"{hub}/github/{owner}/{name}/{Path.GetFileName(folder)}/{Path.GetFileName(file)}",
            size = new FileInfo(file).Length,
            digest = "sha256:" + Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(file))).ToLowerInvariant()
        })
    })));

app.MapGet("/{**path}", (string path) =>
{
    var file = Path.GetFullPath(Path.Combine(data, path));
    if (!file.StartsWith(data) || !File.Exists(file)) return Results.NotFound();
    if (file.EndsWith(".json")) return Results.Text(File.ReadAllText(file).Replace("{hub}", hub), "application/json");
    return Results.File(file, new FileExtensionContentTypeProvider().TryGetContentType(file, out var type) ? type : "application/octet-stream");
});

app.Run();
