/*
 * Drives the real MainViewModel with real FFmpeg on clips generated per test, each test wrapped in
 * UiThread.Run so progress callbacks and await continuations run on one pumped thread. Files enter
 * through HandleDrop, then AnalysedAsync polls until analysis has left the Analyzing state.
 * Batches run by awaiting StartCompressionCommand, which returns only after every queued item has
 * finished. The outputs are then probed again with FFmpegService. Saved settings land in the
 * temporary data folder that TestSupport sets up before any test runs.
 */
using SupervisionAssistant.VideoCompressor.Models;
using SupervisionAssistant.VideoCompressor.Services;
using SupervisionAssistant.VideoCompressor.ViewModels;
using Xunit;
using static SupervisionAssistant.VideoCompressor.Tests.TestSupport;

namespace SupervisionAssistant.VideoCompressor.Tests;

/// <summary>
/// 添加、选模式、硬件加速、批量压缩、失败重试、取消、重置：均通过真实的 MainViewModel 与 FFmpeg
/// </summary>
public class CompressionJobTests
{
    /// <summary>
    /// HandleDrop returns no task, so this polls State instead. The result may be Ready or Failed,
    /// and the broken-file test relies on Failed.
    /// </summary>
    private static async Task<MainViewModel> AnalysedAsync(params string[] files)
    {
        var vm = new MainViewModel();
        vm.HandleDrop(files);
        await Until(() => vm.State != CompressionState.Analyzing);
        return vm;
    }

    [Fact]
    public void Drop_QueuesOnlyNewSupportedFiles_AndAnalysesTheFirst() => UiThread.Run(async () =>
    {
        var dir = NewFolder();
        var video = MakeVideo(dir, "lesson.mp4", 640, 360, 2);
        var notes = Path.Combine(dir, "notes.txt");
        File.WriteAllText(notes, "不是视频");

        // The text file and the path that does not exist are both expected to stay out of the
        // queue. Only the one real video is added and analysed.
        var vm = await AnalysedAsync(video, notes, Path.Combine(dir, "missing.mp4"));

        Assert.Equal(CompressionState.Ready, vm.State);
        Assert.Equal(["lesson.mp4"], vm.Queue.Select(i => i.FileName));
        Assert.Equal("lesson.mp4", vm.SourceFileDisplay);
        Assert.Equal(FFmpegService.FormatFileSize(new FileInfo(video).Length), vm.SourceFileSize);
        // A 2-second clip shows as 0 minutes 2 seconds in this minutes-and-seconds format.
        Assert.Equal("0分2秒", vm.DurationDisplay);
        Assert.StartsWith("预计压缩后：约 ", vm.EstimatedSize);
        // The default output sits beside the source, with "_压缩" appended to the base name and an
        // .mp4 extension.
        Assert.Equal(Path.Combine(dir, "lesson_压缩.mp4"), vm.OutputPath);

        // Dropping a path that is already queued adds nothing. It only sets the status message.
        vm.HandleDrop([video]);
        Assert.Single(vm.Queue);
        Assert.Equal("未添加新文件（不支持的格式或已在队列中）", vm.StatusMessage);

        // A second file leaves the first one as the displayed source. QueueSummary counts finished
        // items over total items, so it reads 0/2 here.
        vm.HandleDrop([MakeVideo(dir, "second.mkv", 320, 240, 1)]);
        await Until(() => vm.State != CompressionState.Analyzing);
        Assert.True(vm.HasMultipleQueueItems);
        Assert.Equal("批量队列（0/2）", vm.QueueSummary);
        Assert.Equal("lesson.mp4（队列共 2 个文件）", vm.SourceFileDisplay);
    });

    [Fact]
    public void ModeChange_UpdatesTheEstimate() => UiThread.Run(async () =>
    {
        var vm = await AnalysedAsync(MakeVideo(NewFolder(), "clip.mp4", 320, 240, 10));
        // The estimate is duration × kbps × 1000 / 8 bytes, truncated by the long cast. For the 10
        // s clip at 384 kbps that is 480,000 bytes before FormatFileSize. The default mode is
        // expected to use 384 and Archive 1528.
        string Expected(int kbps) => $"预计压缩后：约 {FFmpegService.FormatFileSize((long)(vm.DurationSeconds * kbps * 1000 / 8))}";
        Assert.Equal(Expected(384), vm.EstimatedSize);

        // Only the property setter runs here, with no command, yet the estimate must already be
        // recomputed.
        vm.SelectedMode = CompressionMode.Archive;

        Assert.Equal(Expected(1528), vm.EstimatedSize);
    });

    [Fact]
    public void HardwareAccel_WithoutNvenc_ShowsHint_AndCheckboxIsSaved() => UiThread.Run(async () =>
    {
        var vm = new MainViewModel();
        // The test machine is assumed to have no usable NVENC. Once detection replaces the
        // "checking" hint, the feature must be reported unavailable and unchecked.
        await Until(() => vm.HardwareAccelHint != "⚡ 硬件加速（检测中...）");

        Assert.False(vm.HardwareAccelAvailable);
        Assert.False(vm.UseHardwareAccel);
        Assert.Equal("⚡ 硬件加速（无可用 NVIDIA GPU 或显卡驱动过旧，需 ≥610）", vm.HardwareAccelHint);

        // Each toggle must be persisted at once. A fresh SettingsService reads the value back from
        // the settings file.
        vm.UseHardwareAccel = true;
        Assert.True(new SettingsService().HardwareAcceleration);
        vm.UseHardwareAccel = false;
        Assert.False(new SettingsService().HardwareAcceleration);
    });

    [Fact]
    public void StartBatch_CompressesEachFileWithinTheModeLimits() => UiThread.Run(async () =>
    {
        var dir = NewFolder();
        var vm = await AnalysedAsync(MakeVideo(dir, "wide.mp4", 1920, 1080, 2), MakeVideo(dir, "small.mkv", 640, 360, 2));
        // Detection is awaited first, so the checkbox is set after NVENC has been reported
        // missing.
        await Until(() => vm.HardwareAccelHint != "⚡ 硬件加速（检测中...）");
        vm.SelectedMode = CompressionMode.Compact;
        // 勾选了但未检测到 NVENC：仍须用 libx264 完成
        vm.UseHardwareAccel = true;

        await vm.StartCompressionCommand.ExecuteAsync(null);

        Assert.Equal(CompressionState.Completed, vm.State);
        Assert.Equal("✓ 全部压缩完成（共 2 个文件）", vm.StatusMessage);
        Assert.Equal("批量队列（2/2）", vm.QueueSummary);
        Assert.True(vm.IsComplete);
        Assert.Equal("✓ 质量验证全部通过", vm.QualityCheckDisplay);
        // LastResult must describe the last item processed, which is Queue[1].
        Assert.Equal(vm.Queue[1].OutputPath, vm.LastResult!.OutputPath);
        Assert.Equal(FFmpegService.FormatFileSize(new FileInfo(vm.LastResult.OutputPath).Length), vm.CompressedSizeDisplay);
        Assert.StartsWith("节省 ", vm.SavingsDisplay);

        var probe = new FFmpegService();
        var wide = await probe.GetVideoInfoAsync(Path.Combine(dir, "wide_压缩.mp4"));
        var small = await probe.GetVideoInfoAsync(Path.Combine(dir, "small_压缩.mp4"));
        // Compact shrinks the 1920×1080 clip to 960×540 but leaves the 640×360 clip at its own
        // size.
        Assert.Equal((960, 540), (wide.Width, wide.Height));
        Assert.Equal((640, 360), (small.Width, small.Height));
        foreach (var output in new[] { wide, small })
        {
            Assert.Equal("h264", output.VideoCodec);
            // The sources are 30 fps, 48 kHz stereo, and Compact outputs are expected at 12 fps,
            // 16 kHz mono.
            Assert.Equal(12, output.FrameRate);
            Assert.Equal((16000, 1), (output.AudioSampleRate, output.AudioChannels));
        }
    });

    [Fact]
    public void FailedFile_DoesNotStopTheBatch_AndStartRetriesIt() => UiThread.Run(async () =>
    {
        var dir = NewFolder();
        var broken = Path.Combine(dir, "broken.mp4");
        // 4096 zero bytes under an .mp4 name cannot be read by ffprobe. Because this file is first
        // in the queue, its analysis failure leaves State at Failed.
        File.WriteAllBytes(broken, new byte[4096]);
        var vm = await AnalysedAsync(broken, MakeVideo(dir, "good.mp4", 320, 240, 1));
        Assert.Equal(CompressionState.Failed, vm.State);
        Assert.StartsWith("✗ 分析失败：", vm.StatusMessage);

        // The failed item does not stop the batch: the second file still completes. The overall
        // state stays Failed and the message reports both counts.
        await vm.StartCompressionCommand.ExecuteAsync(null);

        Assert.Equal(CompressionState.Failed, vm.State);
        Assert.Equal("✗ 完成 1 个，失败 1 个（详见队列列表）", vm.StatusMessage);
        Assert.Equal([BatchItemStatus.Failed, BatchItemStatus.Completed], vm.Queue.Select(i => i.Status));
        Assert.StartsWith("✗ 失败：ffprobe 错误", vm.Queue[0].StatusText);
        Assert.True(vm.IsComplete);

        // MakeVideo runs ffmpeg with -y, so this overwrites the broken file at the same path with
        // a valid clip. Starting again then brings the queue to 2 of 2.
        MakeVideo(dir, "broken.mp4", 320, 240, 1);
        await vm.StartCompressionCommand.ExecuteAsync(null);

        Assert.Equal(CompressionState.Completed, vm.State);
        Assert.Equal("批量队列（2/2）", vm.QueueSummary);
        Assert.True(File.Exists(Path.Combine(dir, "broken_压缩.mp4")));
    });

    [Fact]
    public void Cancel_StopsTheEncode_AndRemovesThePartialOutput() => UiThread.Run(async () =>
    {
        var dir = NewFolder();
        // A 30-second Archive encode leaves time to cancel while the first item is running, so the
        // second item is still Waiting.
        var vm = await AnalysedAsync(MakeVideo(dir, "long.mp4", 640, 360, 30), MakeVideo(dir, "next.mp4", 320, 240, 1));
        vm.SelectedMode = CompressionMode.Archive;

        var run = vm.StartCompressionCommand.ExecuteAsync(null);
        // Once progress is above zero, the partial output file already exists on disk.
        await Until(() => vm.Queue[0].Progress > 0);
        var partial = vm.Queue[0].OutputPath;
        Assert.True(File.Exists(partial));
        // The cancel message is set synchronously, before the awaited run returns.
        vm.CancelCompressionCommand.Execute(null);
        Assert.Equal("正在取消...", vm.StatusMessage);
        await run;

        // Cancelling returns the view model to Ready, not Failed. The running item is marked
        // Canceled, the untouched one stays Waiting, and the partial file must be deleted.
        Assert.Equal(CompressionState.Ready, vm.State);
        Assert.Equal("已取消，剩余 1 个文件未处理", vm.StatusMessage);
        Assert.Equal([BatchItemStatus.Canceled, BatchItemStatus.Waiting], vm.Queue.Select(i => i.Status));
        Assert.False(File.Exists(partial));
    });

    [Fact]
    public void Reset_ClearsQueueAndResult() => UiThread.Run(async () =>
    {
        var vm = await AnalysedAsync(MakeVideo(NewFolder(), "clip.mp4", 320, 240, 1));
        await vm.StartCompressionCommand.ExecuteAsync(null);
        Assert.True(vm.IsComplete);

        // Reset must empty the queue and clear the result. It restores the idle placeholder and
        // blank output, estimate and savings text.
        vm.ResetCommand.Execute(null);

        Assert.Empty(vm.Queue);
        Assert.Equal(CompressionState.Idle, vm.State);
        Assert.Equal("拖放视频文件到此处，或点击选择文件", vm.SourceFileDisplay);
        Assert.False(vm.IsComplete);
        Assert.Null(vm.LastResult);
        Assert.Equal(("", "", ""), (vm.OutputPath, vm.EstimatedSize, vm.SavingsDisplay));
    });
}
