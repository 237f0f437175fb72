using System.ComponentModel;
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using SeldeRix.Core;
using SeldeRix.Core.Services;
using SeldeRix.Desktop.ViewModels;
using SeldeRix.Desktop.ViewModels.Models;

namespace SeldeRix.Desktop;

// What the cards, rows and menus do: download, play, link, remove, covers and the self-update.
public partial class MainWindow
{
    /// <summary>The primary action of a card: play a web game, play a ready port, else download it.</summary>
    internal async void Primary(object? item)
    {
        // This is an async void handler, so its exceptions are caught here and shown in the footer
        // instead of escaping.
        try
        {
            if (item is WebGameItem web) PlayWeb(web.Game);
            else if (item is PortItem { Playable: true } ready) Play(ready);
            else if (item is PortItem port) await DownloadAsync(port);
        }
        catch (Exception exception)
        {
            Model.FooterText = L["Error"] + ": " + exception.Message;
        }
    }

    internal async void LoadCover(object? item)
    {
        // Runs only for cards still without artwork, so covers already shown are not reloaded.
        if (item is not CardItem { Artwork: null } card) return;
        // Covers are cached by URL. Failures are cached as null, so a broken URL is fetched once.
        // A URL rejected by SafeHttpUrl is neither fetched nor cached.
        if (!Model.Covers.TryGetValue(card.CoverUrl, out var cover) && WebGame.SafeHttpUrl(card.CoverUrl))
        {
            try { cover = new Bitmap(new MemoryStream(await Model.Http.GetByteArrayAsync(card.CoverUrl))); }
            catch (Exception) { cover = null; } // no cover: the placeholder stays
            Model.Covers[card.CoverUrl] = cover;
        }
        card.Artwork = cover;
    }

    private async Task DownloadAsync(PortItem item)
    {
        var port = item.Port;
        ProjectInfo project;
        // The lookup dialog is shown without awaiting it. Its Cancellation cancels the GitHub
        // lookup, and finally closes it whichever way the lookup ends.
        var checking = new OperationDialog(port.Name, L["Loading"], L);
        _ = checking.ShowDialog(this);
        try { project = await new GitHubClient(Model.Http, Model.Preferences.GitHubApiUrl).GetProjectAsync(port.Repository, checking.Cancellation.Token); }
        catch (LauncherException exception) { Model.FooterText = L[exception.Code]; return; }
        catch (OperationCanceledException) { return; }
        catch (HttpRequestException) { Model.FooterText = L["NetworkError"]; return; }
        finally { checking.Close(); }

        var choice = new AssetDialog(port.Name, project.Release.Assets, L);
        await choice.ShowDialog(this);
        // Dismissing the asset choice stops here, before anything is added to the library.
        if (choice.Selected is not { } asset) return;
        Model.Library.Add(port);
        var download = new DownloadItem(L, port.Name);
        // Inserted at index 0 so the newest download is listed first.
        Model.Downloads.Insert(0, download);
        try
        {
            var result = await new Installer(Model.Http).DownloadAsync(port, project.Release, asset, Model.Preferences.GamesFolder,
                new Progress<TransferProgress>(download.Report), download.Cancellation.Token);
            // An archive-only result has no executable. A single executable is taken directly, and
            // more than one asks the user.
            var executable = result.ArchiveOnly ? null : result.Executables.FirstOrDefault();
            if (!result.ArchiveOnly && result.Executables.Count > 1)
            {
                var pick = new ExecutableDialog(result.Executables, L);
                await pick.ShowDialog(this);
                executable = pick.Selected;
            }
            // The installed size sums every file under the install directory, recursively.
            var size = new DirectoryInfo(result.Directory).EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length);
            Model.Library.Put(new LibraryEntry(port, executable, result.Directory, result.Version, true, InstalledSizeBytes: size));
            download.End(L["Complete"], result.Directory);
            // Without an executable, the user is told to link one through Import.
            Model.FooterText = executable is null ? L["NeedImport"] : L["Downloaded"];
        }
        catch (OperationCanceledException) { download.End(L["CancelState"]); }
        catch (LauncherException exception) { download.End(L[exception.Code]); }
        catch (Exception exception) when (exception is HttpRequestException or IOException or InvalidDataException) { download.End(L["Error"]); }
        // Re-read after success and after handled failures, so the card matches the library.
        item.Entry = Model.Library.Find(port);
    }

    private void Play(PortItem item)
    {
        var entry = item.Entry!;
        if (!File.Exists(entry.Executable))
        {
            Model.FooterText = L["MissingExe"];
            return;
        }
        // Runs in the install directory, else the executable's folder, so relative game paths
        // resolve.
        Process.Start(new ProcessStartInfo(entry.Executable) { WorkingDirectory = entry.Directory ?? Path.GetDirectoryName(entry.Executable)!, UseShellExecute = false });
        // Records the launch time on a copy of the entry.
        Model.Library.Put(entry with { LastPlayed = DateTimeOffset.Now });
        Model.FooterText = L["Started"];
    }

    private void PlayWeb(WebGame game)
    {
        if (!game.CanPlay)
        {
            if (game.HasProject) OpenExternal(game.ProjectUrl);
            return;
        }
        // SeldeRix.WebGameHost is built beside the desktop; where .NET Framework does not run natively, Mono runs it.
        var host = Path.Combine(AppContext.BaseDirectory, "SeldeRix.WebGameHost.exe");
        // ArgumentList quotes each argument separately, so names with spaces arrive intact. Under
        // mono, the host path is mono's first argument.
        var start = OperatingSystem.IsWindows() ? new ProcessStartInfo(host) : new ProcessStartInfo("mono") { ArgumentList = { host } };
        start.ArgumentList.Add(game.PlayUrl);
        start.ArgumentList.Add(game.Name);
        // The optional trailing "en" is passed only when the UI is in English.
        if (L.English) start.ArgumentList.Add("en");
        Process.Start(start);
    }

    /// <summary>
    /// Shell execution opens URLs and folders with their default handler.
    /// </summary>
    private static void OpenExternal(string target) => Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });

    private void LibraryTableOptions_Click(object? sender, RoutedEventArgs e)
    {
        // The row's buttons bind CommandParameter to the row item itself.
        if (sender is not Button { CommandParameter: PortItem item } button) return;
        var menu = new MenuFlyout();
        menu.Items.Add(MenuAction(L["Import"], async () =>
        {
            var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions { Title = L["Import"] });
            // A cancelled picker, or a file with no local path, leaves the library unchanged.
            if (files.FirstOrDefault()?.TryGetLocalPath() is not { } path) return;
            Model.Library.Import(item.Port, path);
            Model.FooterText = L["Linked"];
            ShowPage();
        }));
        menu.Items.Add(MenuAction(L["OpenFolder"], () =>
        {
            // Directory.Exists gives false for null, so Entry is non-null inside the call.
            if (Directory.Exists(item.Entry?.Directory)) OpenExternal(item.Entry.Directory);
            return Task.CompletedTask;
        }));
        menu.Items.Add(MenuAction(L["Remove"], async () =>
        {
            if (!await new ChoiceDialog(L["Remove"], L["ConfirmRemove"], L["Remove"], L["Cancel"]).ShowDialog<bool>(this)) return;
            Model.Library.Remove(item.Port);
            Model.FooterText = L["Removed"];
            ShowPage();
        }));
        FlyoutBase.SetAttachedFlyout(button, menu);
        FlyoutBase.ShowAttachedFlyout(button);
    }

    private MenuItem MenuAction(string header, Func<Task> action)
    {
        var item = new MenuItem { Header = header };
        // This is an async void handler, so each menu action's errors go to the footer.
        item.Click += async (_, _) =>
        {
            try { await action(); }
            catch (Exception exception) { Model.FooterText = L["Error"] + ": " + exception.Message; }
        };
        return item;
    }

    private async Task CheckUpdateAsync()
    {
        if (!Model.Preferences.AutoCheckUpdates) return;
        // The same client serves both the manifest and the installer download.
        var updates = new UpdateService(Model.Http, Model.Http, Path.Combine(MainViewModel.DataFolder, "Updates"));
        try
        {
            var version = typeof(MainWindow).Assembly.GetName().Version!;
            // Only Major.Minor.Build is compared, so the assembly's revision number plays no part.
            var manifest = await updates.CheckAsync(Model.Preferences.UpdateManifestUrl, $"{version.Major}.{version.Minor}.{version.Build}");
            if (manifest is null) return;
            // The update closes this window, so it is not offered while a download is active.
            if (Model.Downloads.Any(d => d.Active))
            {
                Model.FooterText = L["UpdateBusyDownloads"];
                return;
            }
            var offer = new ChoiceDialog(L["LauncherUpdate"], $"{L["UpdateAvailable"]} {manifest.Version}", L["InstallUpdate"], L["Cancel"]);
            if (!await offer.ShowDialog<bool>(this)) return;
            var progress = new OperationDialog(L["LauncherUpdate"], L["DownloadingUpdate"], L);
            _ = progress.ShowDialog(this);
            string installer;
            try
            {
                installer = await updates.DownloadAsync(manifest, new Progress<double>(percent =>
                    progress.SetMessage(percent < 100 ? $"{L["DownloadingUpdate"]} {percent:0}%" : L["VerifyingUpdate"])), progress.Cancellation.Token);
            }
            finally { progress.Close(); }
            // The helper waits for this process to exit, so the window closes right after the
            // helper is launched.
            UpdateService.LaunchHelper(updates.PrepareInstall(installer, Environment.ProcessPath!, Environment.ProcessId));
            Close();
        }
        catch (OperationCanceledException) { Model.FooterText = L["UpdateCanceled"]; }
        catch (LauncherException exception) { Model.FooterText = L[exception.Code]; }
        catch (Win32Exception) { Model.FooterText = L["updateLaunchFailed"]; }
        catch (HttpRequestException) { } // hub out of reach: the footer keeps the catalog state
    }
}
