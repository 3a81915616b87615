/*
 * Checks UpdateService against a small HTTP server on loopback that serves copies of the
 * update-server files from a fresh folder. The feed address reaches UpdateService through the
 * SCREENRECORDER_UPDATE_URL environment variable. Each check is started with StartCheck and
 * awaited through PendingCheck. One test follows a newer version through download and cleanup. The
 * other expects no update for the running version or for a server that has stopped.
 */
using System.Net;
using ScreenRecorder.App.Models;
using ScreenRecorder.App.Services;
using Xunit;

namespace ScreenRecorder.App.Tests;

/// <summary>Serves a copy of stubs/update-server on loopback, as a static file server would.</summary>
public sealed class UpdateServiceTests : IDisposable
{
    private readonly HttpListener _server = new();
    private readonly string _root = TestSetup.NewFolder();
    private readonly string _address;

    public UpdateServiceTests()
    {
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "update-server")))
            File.Copy(file, Path.Combine(_root, Path.GetFileName(file)));
        // Port 0 lets the system pick a free port, which is read and then released for
        // HttpListener to take.
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        _address = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _server.Prefixes.Add(_address);
        _server.Start();
        // Runs unawaited in the background until the listener stops.
        _ = ServeAsync();
    }

    private async Task ServeAsync()
    {
        while (_server.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _server.GetContextAsync();
            }
            catch (Exception)
            {
                // GetContextAsync throws once the listener is stopped or closed, and that ends the
                // loop.
                return;
            }
            // Request paths map straight to files in the copied folder, so /update.json maps to
            // update.json in _root; any other path gets a 404.
            string file = Path.Combine(_root, context.Request.Url!.AbsolutePath.TrimStart('/'));
            if (File.Exists(file))
                await context.Response.OutputStream.WriteAsync(await File.ReadAllBytesAsync(file));
            else
                context.Response.StatusCode = 404;
            context.Response.Close();
        }
    }

    private static Task<AvailableUpdate?> CheckAsync(string feedUrl)
    {
        Environment.SetEnvironmentVariable("SCREENRECORDER_UPDATE_URL", feedUrl);
        UpdateService.StartCheck();
        return UpdateService.PendingCheck;
    }

    [Fact]
    public async Task ANewerVersionIsOfferedAndItsInstallerDownloadedAndCleanedUp()
    {
        var update = await CheckAsync(_address + "update.json");

        Assert.Equal(new Version(1, 1, 0), update!.Version);
        Assert.Equal(new Uri(_address + "ScreenRecorderSetup.exe"), update.DownloadUrl);
        string installer = await UpdateService.DownloadAsync(update);
        Assert.Equal(File.ReadAllBytes(Path.Combine(_root, "ScreenRecorderSetup.exe")), File.ReadAllBytes(installer));
        UpdateService.CleanupLeftovers();
        Assert.False(File.Exists(installer));
    }

    [Fact]
    public async Task NoUpdateIsOfferedForTheRunningVersionOrAFeedThatCannotBeReached()
    {
        File.WriteAllText(Path.Combine(_root, "update.json"), """{"version": "1.0.0", "url": "ScreenRecorderSetup.exe"}""");

        Assert.Null(await CheckAsync(_address + "update.json"));
        _server.Stop();
        Assert.Null(await CheckAsync(_address + "update.json"));
    }

    public void Dispose() => _server.Close();
}
