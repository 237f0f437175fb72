/*
 * Checks an HTTPS manifest for a newer launcher version, downloads and verifies the installer,
 * then hands installation to a PowerShell script. The expected sequence is CheckAsync, then
 * DownloadAsync with the returned manifest, then PrepareInstall and LaunchHelper, after which the
 * calling process exits. The script waits for that process id before it runs the installer. All
 * files are written under the given directory. Failures surface as LauncherException codes such as
 * updateInvalid, updateTooLarge and updateChecksum.
 */
using System.Security.Cryptography;
using System.Text.RegularExpressions;
namespace SeldeRix.Core;

public sealed class UpdateService
{
    const long MaxManifestBytes=128*1024L;
    const long MaxInstallerBytes=1024L*1024L*1024L;
    HttpClient http,downloadHttp;
    readonly string _directory;
    public UpdateService(HttpClient http,HttpClient downloadHttp,string directory){this.http=http;this.downloadHttp=downloadHttp;_directory=Path.GetFullPath(directory);}
    public async Task<LauncherUpdateManifest?> CheckAsync(string manifestUrl,string currentVersion,CancellationToken ct=default)
    {
        var uri=RequireHttps(manifestUrl);
        using var request=new HttpRequestMessage(HttpMethod.Get,uri);
        request.Headers.CacheControl=new(){NoCache=true};
        using var response=await http.SendAsync(request,HttpCompletionOption.ResponseHeadersRead,ct);
        response.EnsureSuccessStatusCode();
        // The Content-Length header may be absent, so the UTF-8 size of the body is checked again
        // after reading it.
        if(response.Content.Headers.ContentLength>MaxManifestBytes)throw new LauncherException("updateInvalid");
        var text=await response.Content.ReadAsStringAsync(ct);
        if(System.Text.Encoding.UTF8.GetByteCount(text)>MaxManifestBytes)throw new LauncherException("updateInvalid");
        var manifest=System.Text.Json.JsonSerializer.Deserialize<LauncherUpdateManifest>(text,JsonFiles.Options) ?? throw new LauncherException("updateInvalid");
        Validate(manifest);
        // Returns null unless the manifest version is strictly newer than currentVersion.
        return VersionComparer.Compare(manifest.Version,currentVersion)>0?manifest:null;
    }
    public async Task<string> DownloadAsync(LauncherUpdateManifest manifest,IProgress<double>? progress=null,CancellationToken ct=default)
    {
        Validate(manifest);
        Directory.CreateDirectory(_directory);
        // Characters outside this set are replaced, for example "1.2.0+beta/x" becomes
        // "1.2.0-beta-x", so the version cannot change the folder.
        var safeVersion=Regex.Replace(manifest.Version,"[^A-Za-z0-9._-]","-");
        var destination=Path.Combine(_directory,"SeldeRix-Ports-Setup-"+safeVersion+".exe");
        // The download goes to this temporary file and is moved into place only after the size and
        // hash checks pass. The finally block removes it on any failure.
        var partial=destination+".download";
        try
        {
            using var request=new HttpRequestMessage(HttpMethod.Get,RequireHttps(manifest.InstallerUrl));
            using var response=await downloadHttp.SendAsync(request,HttpCompletionOption.ResponseHeadersRead,ct);
            response.EnsureSuccessStatusCode();
            var contentLength=response.Content.Headers.ContentLength;
            if(contentLength>MaxInstallerBytes)throw new LauncherException("updateTooLarge");
            // When both sizes are known and differ, the download fails before any body is read. A
            // manifest size of 0 means unknown and skips every size check.
            if(manifest.SizeBytes>0&&contentLength is >0 and var actualSize&&actualSize!=manifest.SizeBytes)throw new LauncherException("updateChecksum");
            await using(var input=await response.Content.ReadAsStreamAsync(ct))
            await using(var output=new FileStream(partial,FileMode.Create,FileAccess.Write,FileShare.None,128*1024,true))
            {
                var buffer=new byte[128*1024];
                long total=0;
                while(true){
                    var read=await input.ReadAsync(buffer,ct);
                    if(read<=0)break;
                    total+=read;
                    // The byte count read is enforced as it streams, because the header can be
                    // missing or wrong.
                    if(total>MaxInstallerBytes)throw new LauncherException("updateTooLarge");
                    await output.WriteAsync(buffer.AsMemory(0,read),ct);
                    // The manifest size is preferred as the total, for example 50 MiB read of 200
                    // MiB reports 25. Values above 100 are clamped.
                    var expected=manifest.SizeBytes>0?manifest.SizeBytes:contentLength.GetValueOrDefault();
                    if(expected>0)progress?.Report(Math.Clamp(total*100.0/expected,0,100));
                }
            }
            var fileInfo=new FileInfo(partial);
            if(manifest.SizeBytes>0&&fileInfo.Length!=manifest.SizeBytes)throw new LauncherException("updateChecksum");
            string actual;
            await using(var stream=File.OpenRead(partial))
            {
                using var sha=SHA256.Create();
                actual=Convert.ToHexString(await sha.ComputeHashAsync(stream,ct)).ToLowerInvariant();
            }
            // Both sides are lowercase 64-character hex strings, since Validate ran first.
            if(!CryptographicOperations.FixedTimeEquals(System.Text.Encoding.ASCII.GetBytes(actual),System.Text.Encoding.ASCII.GetBytes(manifest.Sha256.ToLowerInvariant())))
                throw new LauncherException("updateChecksum");
            File.Move(partial,destination,true);
            return destination;
        }
        finally
        {
            if(File.Exists(partial))try{File.Delete(partial);}catch{}
        }
    }
    public string PrepareInstall(string installerPath,string applicationPath,int processId)
    {
        installerPath=Path.GetFullPath(installerPath);
        applicationPath=Path.GetFullPath(applicationPath);
        if(!File.Exists(installerPath))throw new FileNotFoundException(installerPath);
        Directory.CreateDirectory(_directory);
        // Creates a single-quoted PowerShell literal with inner quotes doubled, so "a'b" becomes
        // 'a''b' and is never expanded.
        string QuotePs(string value)=>"'"+value.Replace("'","''")+"'";
        var helper=Path.Combine(_directory,"apply-selderix-update.ps1");
        // The installer runs silently. The app is relaunched only if the exit code is 0 and the
        // app file still exists. The script then deletes itself.
        var script=string.Join(Environment.NewLine,[
            "$ErrorActionPreference = 'Stop'",
            $"try {{ Wait-Process -Id {processId} -ErrorAction SilentlyContinue }} catch {{ }}",
            "$installer = "+QuotePs(installerPath),
            "$app = "+QuotePs(applicationPath),
            "$p = Start-Process -FilePath $installer -ArgumentList '/VERYSILENT','/SUPPRESSMSGBOXES','/NORESTART','/CLOSEAPPLICATIONS' -Wait -PassThru",
            "if ($p.ExitCode -eq 0 -and (Test-Path -LiteralPath $app)) { Start-Process -FilePath $app }",
            "Remove-Item -LiteralPath $MyInvocation.MyCommand.Path -Force -ErrorAction SilentlyContinue",
            "exit $p.ExitCode",
            ""
        ]);
        File.WriteAllText(helper,script,new System.Text.UTF8Encoding(false));
        return helper;
    }
    public static void LaunchHelper(string helperPath)
    {
        // Prefers the full path to Windows PowerShell and falls back to resolving powershell.exe
        // by name.
        var powershell=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows),"System32","WindowsPowerShell","v1.0","powershell.exe");
        var host=File.Exists(powershell)?powershell:"powershell.exe";
        var startInfo=new System.Diagnostics.ProcessStartInfo
        {
            FileName=host,
            Arguments="-NoProfile -ExecutionPolicy Bypass -File \""+Path.GetFullPath(helperPath)+"\"",
            UseShellExecute=false,
            CreateNoWindow=true,
            WorkingDirectory=Path.GetDirectoryName(Path.GetFullPath(helperPath))!
        };
        // Disposing the handle does not stop the helper. Only a null result counts as a launch
        // failure.
        using var process = System.Diagnostics.Process.Start(startInfo);
        if (process is null)
            throw new LauncherException("updateLaunchFailed");
    }
    private static void Validate(LauncherUpdateManifest manifest)
    {
        // Accepts only schema 1, a version that can be parsed, an HTTPS installer URL, a 64-digit
        // hex SHA-256, and a size from 0 to 1 GiB.
        if(manifest.SchemaVersion!=1||VersionComparer.TryParse(manifest.Version)is null)throw new LauncherException("updateInvalid");
        RequireHttps(manifest.InstallerUrl);
        if(!Regex.IsMatch(manifest.Sha256??"","^[0-9a-fA-F]{64}$"))throw new LauncherException("updateInvalid");
        if(manifest.SizeBytes<0||manifest.SizeBytes>MaxInstallerBytes)throw new LauncherException("updateTooLarge");
    }
    private static Uri RequireHttps(string value)
    {
        // Rejects relative URIs, any scheme other than https, and URIs that carry user info.
        if(!Uri.TryCreate(value,UriKind.Absolute,out var uri)||uri.Scheme!=Uri.UriSchemeHttps||!string.IsNullOrEmpty(uri.UserInfo))
            throw new LauncherException("https");
        return uri;
    }
}
