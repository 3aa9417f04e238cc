/*
 * Covers token settings and uploading through the real MainViewModel. Token settings are saved to
 * the test data folder and checked for plaintext, then reloaded by a second view model. Uploads go
 * to the stub upload server, run as a separate dotnet process on a free loopback port. A raw
 * TcpListener plays a server that answers only after more than 100 seconds. Each upload case first
 * saves the token and URL through SaveTokenSettings, then awaits UploadToServerCommand and checks
 * StatusMessage and the files the stub stored.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using SupervisionAssistant.VideoCompressor.Models;
using SupervisionAssistant.VideoCompressor.ViewModels;
using Xunit;
using static SupervisionAssistant.VideoCompressor.Tests.TestSupport;

namespace SupervisionAssistant.VideoCompressor.Tests;

/// <summary>
/// Token 设置与上传：真实的 MainViewModel、SettingsService、UploadService，上传到本机启动的审核服务器替身
/// </summary>
public class UploadJobTests
{
    /// <summary>
    /// Setting the two properties alone does not persist them. The save command stores them, and
    /// each upload case below calls this first.
    /// </summary>
    private static void SaveTokenSettings(MainViewModel vm, string token, string url)
    {
        vm.BearerToken = token;
        vm.UploadUrl = url;
        vm.SaveTokenSettingsCommand.Execute(null);
    }

    [Fact]
    public void TokenSettings_AreSavedEncrypted_AndShownBackByANewViewModel()
    {
        const string url = "http://127.0.0.1:5999/review/api/tasks";
        var vm = new MainViewModel();
        // The token is given with surrounding spaces and is expected back trimmed.
        SaveTokenSettings(vm, " secret-token ", url);
        Assert.Equal("✓ Token 设置已保存", vm.StatusMessage);
        // The saved settings.json under DataHome must not contain the token in plain text.
        Assert.DoesNotContain("secret-token", File.ReadAllText(Path.Combine(DataHome, "SupervisionAssistant", "settings.json")));

        // A fresh view model starts from the saved file. Opening the settings raises
        // TokenSettingsRequested and reloads the fields from what was saved.
        var reopened = new MainViewModel();
        var requested = false;
        reopened.TokenSettingsRequested += () => requested = true;
        reopened.OpenTokenSettingsCommand.Execute(null);

        Assert.True(requested);
        Assert.Equal(("secret-token", url), (reopened.BearerToken, reopened.UploadUrl));

        // 对话框取消：编辑未保存，再次打开时仍是已保存的值
        reopened.BearerToken = "edited";
        reopened.OpenTokenSettingsCommand.Execute(null);
        Assert.Equal("secret-token", reopened.BearerToken);
    }

    [Fact]
    public void Upload_SendsTheOutputWithTheToken_AndReportsTheServersAnswer() => UiThread.Run(async () =>
    {
        var dir = NewFolder();
        var uploads = Path.Combine(dir, "uploads");
        // Disposing the server at the end of the test kills the stub process.
        using var server = StubUploadServer.Start("review-token", uploads);
        var vm = new MainViewModel();
        // With nothing compressed yet, the upload only reports that there is nothing to send.
        await vm.UploadToServerCommand.ExecuteAsync(null);
        Assert.Equal("没有可上传的文件", vm.StatusMessage);

        vm.HandleDrop([MakeVideo(dir, "lesson.mp4", 320, 240, 1)]);
        await Until(() => vm.State != CompressionState.Analyzing);
        await vm.StartCompressionCommand.ExecuteAsync(null);
        SaveTokenSettings(vm, "review-token", server.Url);
        var messages = new List<string>();
        // Every StatusMessage change is recorded, so the transient 100% progress message can be
        // checked after the upload ends.
        vm.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(vm.StatusMessage)) messages.Add(vm.StatusMessage); };

        await vm.UploadToServerCommand.ExecuteAsync(null);

        Assert.Equal("✓ 上传成功！", vm.StatusMessage);
        Assert.Contains("正在上传... 100%", messages);
        // The stub makes one GUID-named folder per task. The task name is expected to be the
        // output's base name, and the stored bytes must equal the compressed file.
        var task = Assert.Single(Directory.GetDirectories(uploads));
        Assert.Equal("lesson_压缩", File.ReadAllText(Path.Combine(task, "taskName.txt")));
        Assert.Equal(File.ReadAllBytes(vm.LastResult!.OutputPath), File.ReadAllBytes(Path.Combine(task, "lesson_压缩.mp4")));

        // 慢速连接：服务器超过 100 秒（HttpClient 的默认超时）才收完请求并答复，上传仍须成功
        var slow = new TcpListener(IPAddress.Loopback, 0);
        slow.Start();
        var slowServer = Task.Run(async () =>
        {
            using var client = await slow.AcceptTcpClientAsync();
            await Task.Delay(TimeSpan.FromSeconds(105));
            var stream = client.GetStream();
            while (client.Available > 0) _ = await stream.ReadAsync(new byte[client.Available]);
            await stream.WriteAsync("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\n{}"u8.ToArray());
        });
        SaveTokenSettings(vm, "review-token", $"http://127.0.0.1:{((IPEndPoint)slow.LocalEndpoint).Port}/api/class-video-review/tasks");
        await vm.UploadToServerCommand.ExecuteAsync(null);
        // The listener is stopped once the upload has returned. Awaiting the server task
        // afterwards surfaces any exception it threw.
        slow.Stop();
        Assert.Equal("✓ 上传成功！", vm.StatusMessage);
        await slowServer;

        SaveTokenSettings(vm, "wrong-token", server.Url);
        await vm.UploadToServerCommand.ExecuteAsync(null);
        // With the wrong token the stub answers 401, which must appear in the failure message.
        Assert.StartsWith("✗ 上传失败：上传失败（HTTP 401）", vm.StatusMessage);

        SaveTokenSettings(vm, "", server.Url);
        await vm.UploadToServerCommand.ExecuteAsync(null);
        // An empty token is rejected with its own message. The single-folder check shows neither
        // the 401 attempt nor this one stored a task.
        Assert.Equal("✗ 上传失败：请先设置上传 Token。", vm.StatusMessage);
        Assert.Single(Directory.GetDirectories(uploads));
    });

    /// <summary>在空闲的 127.0.0.1 端口上以独立进程运行 stubs/UploadServer，测试结束时结束进程</summary>
    private sealed class StubUploadServer : IDisposable
    {
        private readonly Process _process;

        private StubUploadServer(Process process, string url)
        {
            _process = process;
            Url = url;
        }

        public string Url { get; }

        /// <summary>
        /// Binds port 0 to learn a free port and releases it, then passes that port to the stub
        /// through --urls.
        /// </summary>
        public static StubUploadServer Start(string token, string uploadDir)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The stub's DLL path comes from an AssemblyMetadata entry keyed UploadServerDll.
            // Single throws if it is missing or repeated.
            var dll = typeof(UploadJobTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .Single(a => a.Key == "UploadServerDll").Value!;
            var psi = new ProcessStartInfo("dotnet")
            {
                ArgumentList = { dll, "--urls", $"http://127.0.0.1:{port}", "--Token", token, "--UploadDir", uploadDir },
                Environment = { ["Logging__LogLevel__Default"] = "Warning" }
            };
            var server = new StubUploadServer(Process.Start(psi)!, $"http://127.0.0.1:{port}/api/class-video-review/tasks");

            // Retries a TCP connect every 100 ms. The exception filter lets the SocketException
            // escape once 30 s pass or the process has exited, failing the test.
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                try { using var probe = new TcpClient("127.0.0.1", port); return server; }
                catch (SocketException) when (DateTime.UtcNow < deadline && !server._process.HasExited) { Thread.Sleep(100); }
            }
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree. The process is then awaited before its
            // handle is disposed.
            _process.Kill(true);
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}
