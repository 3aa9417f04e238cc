/*
 * Shared test plumbing. A module initializer points XDG_DATA_HOME at a per-process temporary
 * folder before any test runs, so settings written by the app stay out of the user's real folder.
 * Helpers create scratch folders, generate clips with the bundled ffmpeg, and poll conditions.
 * UiThread stands in for the WPF dispatcher by pumping posted callbacks on the test thread. The
 * assembly attribute disables parallel runs, so tests share the one settings folder one at a time.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SupervisionAssistant.VideoCompressor.Tests;

/// <summary>
/// 测试环境：设置保存到临时目录（不碰用户真实设置），输入视频由 ffmpeg 的 lavfi 源生成
/// </summary>
internal static class TestSupport
{
    /// <summary>
    /// The process id keeps the folders of two concurrent test runs apart.
    /// </summary>
    public static readonly string TempRoot = Path.Combine(Path.GetTempPath(), "VideoCompressorTests-" + Environment.ProcessId);
    public static readonly string DataHome = Path.Combine(TempRoot, "data");

    [ModuleInitializer]
    internal static void UseTempSettings()
    {
        // SettingsService 取 LocalApplicationData，Linux 上即 $XDG_DATA_HOME（目录须已存在，否则得到空路径）
        Directory.CreateDirectory(DataHome);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
    }

    public static string NewFolder()
    {
        // The folder name is the first 8 hex characters of a new GUID.
        var dir = Path.Combine(TempRoot, Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>用 testsrc2 + sine 生成带立体声 48 kHz 音轨的测试视频</summary>
    public static string MakeVideo(string dir, string name, int width, int height, int seconds)
    {
        var path = Path.Combine(dir, name);
        var ffmpeg = Path.Combine(AppContext.BaseDirectory, "ffmpeg", "ffmpeg.exe");
        // This generates 30 fps testsrc2 video plus a 440 Hz, 48 kHz sine made stereo by -ac 2,
        // encoded as mpeg4/aac. The -y flag overwrites an existing file at the path.
        var psi = new ProcessStartInfo(ffmpeg,
            $"-hide_banner -loglevel error -y -f lavfi -i testsrc2=s={width}x{height}:r=30:d={seconds} " +
            $"-f lavfi -i sine=frequency=440:sample_rate=48000:duration={seconds} -ac 2 " +
            $"-c:v mpeg4 -q:v 5 -c:a aac \"{path}\"")
        { RedirectStandardError = true };
        using var proc = Process.Start(psi)!;
        // Stderr is read to the end before WaitForExit so a full pipe cannot block ffmpeg. The
        // text becomes the assertion message on a non-zero exit code.
        var err = proc.StandardError.ReadToEnd();
        proc.WaitForExit();
        Assert.True(proc.ExitCode == 0, err);
        return path;
    }

    /// <summary>等待 async void 的拖放处理等后台流程走到指定状态</summary>
    public static async Task Until(Func<bool> condition, int seconds = 60)
    {
        // Polls every 20 ms and fails after the given seconds, 60 by default. Inside UiThread each
        // Delay continuation is posted back to the queue, so other callbacks run between checks.
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "等待超时");
            await Task.Delay(20);
        }
    }
}

/// <summary>
/// 单线程同步上下文，代替 WPF Dispatcher：Progress 回调与 await 后续按投递顺序在同一线程执行
/// </summary>
internal sealed class UiThread : SynchronizationContext
{
    /// <summary>
    /// Holds callbacks posted from any thread. They are run in order by Run on the thread that
    /// called it.
    /// </summary>
    private readonly BlockingCollection<(SendOrPostCallback Callback, object? State)> _queue = new();

    public override void Post(SendOrPostCallback d, object? state)
    {
        // 测试结束后才到的回调（例如仍在进行的硬件检测）直接丢弃
        try { _queue.Add((d, state)); } catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Installs this context and starts the body, which runs synchronously up to its first await.
    /// The loop then executes posted callbacks until the body's task ends and the queue drains.
    /// GetResult rethrows any exception from the body, failing the test. The previous context is
    /// restored even on failure.
    /// </summary>
    public static void Run(Func<Task> body)
    {
        var previous = Current;
        var context = new UiThread();
        SetSynchronizationContext(context);
        try
        {
            var task = body();
            // TaskScheduler.Default runs the completion continuation on the thread pool rather
            // than through this context's own queue. It fires on success, fault or cancellation
            // alike.
            task.ContinueWith(_ => context._queue.CompleteAdding(), TaskScheduler.Default);
            foreach (var (callback, state) in context._queue.GetConsumingEnumerable())
                callback(state);
            task.GetAwaiter().GetResult();
        }
        finally
        {
            SetSynchronizationContext(previous);
        }
    }
}
