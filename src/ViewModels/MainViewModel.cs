/*
 * Runs a queue-based video compression workflow for a WPF window. Files from the dialog or a drop
 * are filtered into `Queue`, and the first waiting item is probed to fill the display fields.
 * `StartCompression` then takes waiting items one at a time through `CompressItemAsync`, which
 * probes, compresses, validates and re-probes each file via `FFmpegService`. `State` drives the
 * derived visibility flags, and the single `_cts` lets the running batch be cancelled.
 * `_customOutputDir` redirects output paths for existing and later items. Token and URL editing
 * and the upload share one `SettingsService` instance.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Windows;
using SupervisionAssistant.VideoCompressor.Models;
using SupervisionAssistant.VideoCompressor.Services;
using Microsoft.Win32;

namespace SupervisionAssistant.VideoCompressor.ViewModels;

public partial class MainViewModel : ObservableObject
{
    private readonly FFmpegService _ffmpeg = new();
    private readonly SettingsService _settings = new();
    /// <summary>
    /// Assigned in the constructor rather than inline because it needs `_settings`, and a field
    /// initializer cannot refer to another instance field.
    /// </summary>
    private readonly UploadService _uploadService;
    /// <summary>
    /// Holds the token source of the current or last run. It stays null until the first Start,
    /// `Reset` sets it back to null, and `CancelCompression` cancels whichever instance it holds.
    /// </summary>
    private CancellationTokenSource? _cts;

    public MainViewModel()
    {
        _uploadService = new UploadService(_settings);
        // Any change to the duration or the selected mode refreshes `EstimatedSize`. This includes
        // the assignments made while a file is being analysed.
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is nameof(DurationSeconds) or nameof(SelectedMode))
                UpdateEstimate();
        };
        // The queue-derived properties have no setters, so adding, removing or clearing items must
        // raise them here. An item's status change does not fire `CollectionChanged`, which is why
        // the batch loop raises `QueueSummary` itself.
        Queue.CollectionChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(HasMultipleQueueItems));
            OnPropertyChanged(nameof(QueueSummary));
        };
        // Started without awaiting because a constructor cannot await. Failures are caught inside
        // the method, so nothing escapes unobserved.
        _ = DetectHardwareAccelAsync();
    }

    private async Task DetectHardwareAccelAsync()
    {
        try
        {
            HardwareAccelAvailable = await _ffmpeg.IsNvencAvailableAsync();
            // The saved preference counts only when a GPU was detected. When none is found this
            // assigns false to a property that already holds false, so no change event fires and
            // the stored preference is not overwritten.
            UseHardwareAccel = HardwareAccelAvailable && _settings.HardwareAcceleration;
            HardwareAccelHint = HardwareAccelAvailable
                ? "⚡ 硬件加速（NVIDIA NVENC，编码速度提升 3~5 倍）"
                : "⚡ 硬件加速（无可用 NVIDIA GPU 或显卡驱动过旧，需 ≥610）";
        }
        catch
        {
            // `UseHardwareAccel` is left at its initial false. Compression also checks
            // `HardwareAccelAvailable`, so no hardware encoding is requested.
            HardwareAccelAvailable = false;
            HardwareAccelHint = "⚡ 硬件加速（无可用 NVIDIA GPU 或显卡驱动过旧，需 ≥610）";
        }
    }

    /// <summary>视图监听：请求打开 Token 设置（视图需要 Owner 才能弹出窗口）</summary>
    public event Action? TokenSettingsRequested;

    // ===== 批量队列 =====
    public ObservableCollection<BatchItem> Queue { get; } = new();
    public bool HasMultipleQueueItems => Queue.Count > 1;
    /// <summary>
    /// Counts only `Completed` items against the whole queue. For example, 2 completed out of 5
    /// queued shows 2/5; failed and canceled items never add to the first number.
    /// </summary>
    public string QueueSummary =>
        $"批量队列（{Queue.Count(i => i.Status == BatchItemStatus.Completed)}/{Queue.Count}）";

    /// <summary>
    /// Depends only on `State`; `OnStateChanged` raises it. It is false while verifying, so the bar
    /// hides between the end of encoding and the next item.
    /// </summary>
    public bool ProgressVisible => State is CompressionState.Analyzing or CompressionState.Compressing;

    public bool IsNotCompressing => State != CompressionState.Compressing;

    [RelayCommand]
    private void SelectFile()
    {
        var dialog = new OpenFileDialog
        {
            Title = "选择视频文件（可多选）",
            Filter = "视频文件|*.mp4;*.avi;*.mov;*.mkv;*.wmv;*.flv;*.webm|所有文件|*.*",
            FilterIndex = 1,
            Multiselect = true
        };
        // Cancelling the dialog enqueues nothing.
        if (dialog.ShowDialog() == true)
            EnqueueFiles(dialog.FileNames);
    }

    /// <summary>
    /// Dropped files pass through the same extension, existence and duplicate filtering as files
    /// chosen in the dialog.
    /// </summary>
    public void HandleDrop(string[] files) => EnqueueFiles(files);

    [RelayCommand]
    private void ChangeOutputPath()
    {
        // The dialog picks one full file name, but only its folder is kept for the other items.
        var dialog = new SaveFileDialog
        {
            Title = "选择输出位置（所选文件夹将应用于队列内全部文件）",
            Filter = "MP4 视频|*.mp4|所有文件|*.*",
            DefaultExt = ".mp4",
            FileName = Path.GetFileName(OutputPath),
            InitialDirectory = Path.GetDirectoryName(OutputPath)
        };
        if (dialog.ShowDialog() == true)
        {
            OutputPath = dialog.FileName;
            _customOutputDir = Path.GetDirectoryName(dialog.FileName);
            // 把自定义输出目录应用到全部待处理项（保持文件名）
            var waiting = Queue.Where(i => i.Status == BatchItemStatus.Waiting).ToList();
            // With three waiting items and D:\out\x.mp4 chosen, the first gets exactly
            // D:\out\x.mp4. The other two get their default output names placed in D:\out.
            // Completed, failed or canceled items keep their old paths.
            for (var i = 0; i < waiting.Count; i++)
                waiting[i].OutputPath = i == 0 ? dialog.FileName : RedirectToCustomDir(waiting[i].FilePath);
        }
    }

    /// <summary>
    /// Returns the default output path for the input. When a custom folder is set, it returns only
    /// that path's file name placed in the custom folder.
    /// </summary>
    private string RedirectToCustomDir(string inputPath)
    {
        var def = FFmpegService.GetDefaultOutputPath(inputPath);
        return string.IsNullOrEmpty(_customOutputDir)
            ? def
            : Path.Combine(_customOutputDir, Path.GetFileName(def));
    }

    [RelayCommand]
    private async Task StartCompression()
    {
        // A second Start while analysing or compressing returns without effect.
        if (State is CompressionState.Analyzing or CompressionState.Compressing) return;
        // Canceled items, and after a failed run failed ones too, are reset to Waiting so a second
        // Start retries them along with any untouched items.
        foreach (var x in Queue.Where(i => i.Status == BatchItemStatus.Canceled ||
                                           (State == CompressionState.Failed && i.Status == BatchItemStatus.Failed)))
        { x.Status = BatchItemStatus.Waiting; x.StatusText = "⏳ 等待中"; x.Progress = 0; }
        // Returns before a token source is created, so with nothing to do `State` and the status
        // text stay as they were.
        if (!Queue.Any(i => i.Status == BatchItemStatus.Waiting)) return;

        // A fresh token source is created for each run so that an earlier cancellation cannot stop
        // this one.
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;
        var doneCount = 0;
        var failedCount = 0;
        State = CompressionState.Compressing;
        IsComplete = false;

        try
        {
            // Each pass re-reads the queue, so files queued by `EnqueueFiles` during the run are
            // reached too. The loop ends because `CompressItemAsync` marks every item `Processing`
            // first and then moves it to Completed, Failed or Canceled.
            while (Queue.FirstOrDefault(i => i.Status == BatchItemStatus.Waiting) is { } item)
            {
                // Checks between items. A cancellation during an item surfaces instead as the
                // exception rethrown by `CompressItemAsync`.
                ct.ThrowIfCancellationRequested();
                if (await CompressItemAsync(item, ct)) doneCount++; else failedCount++;
                OnPropertyChanged(nameof(QueueSummary));
            }
            // Example: three items, two done and one failed, give `Failed` with "完成 2 个，失败 1 个"
            // and `IsComplete` true, because some output exists.
            if (failedCount == 0)
            {
                State = CompressionState.Completed;
                StatusMessage = Queue.Count > 1 ? $"✓ 全部压缩完成（共 {doneCount} 个文件）" : "✓ 压缩完成！";
                IsComplete = doneCount > 0;
            }
            else
            {
                State = CompressionState.Failed;
                StatusMessage = $"✗ 完成 {doneCount} 个，失败 {failedCount} 个（详见队列列表）";
                IsComplete = doneCount > 0;
            }
        }
        catch (OperationCanceledException)
        {
            // The interrupted item is now Canceled, so this counts only untouched items. `Ready`
            // keeps Start usable, and the next Start also resets the canceled item to `Waiting`.
            var remaining = Queue.Count(i => i.Status == BatchItemStatus.Waiting);
            State = remaining > 0 ? CompressionState.Ready : CompressionState.Idle;
            StatusMessage = remaining > 0 ? $"已取消，剩余 {remaining} 个文件未处理" : "已取消压缩";
            Progress = 0;
        }
    }

    /// <summary>
    /// Returns true on success and false on an ordinary failure, so the loop goes on to the next
    /// item. Cancellation is rethrown so that the whole batch stops.
    /// </summary>
    private async Task<bool> CompressItemAsync(BatchItem item, CancellationToken ct)
    {
        var startTime = DateTime.Now;
        // The position is 1-based. With five items and this one at index 1, the prefix is "[2/5]
        // "; a single-item queue gets no prefix.
        var pos = Queue.IndexOf(item) + 1;
        var prefix = Queue.Count > 1 ? $"[{pos}/{Queue.Count}] " : "";
        try
        {
            item.Status = BatchItemStatus.Processing;
            item.StatusText = "🔍 分析中...";
            StatusMessage = prefix + "正在分析：" + item.FileName;
            Progress = 0; ProgressText = ""; ElapsedText = "";

            // Each item is re-probed with the batch token so that cancelling during the probe also
            // works. The shared display fields then switch to the current item.
            var info = await _ffmpeg.GetVideoInfoAsync(item.FilePath, ct);
            VideoInfo = info;
            SourceFilePath = info.FilePath;
            SourceFileDisplay = info.FileName;
            SourceFileSize = FFmpegService.FormatFileSize(info.FileSize);
            DurationSeconds = info.DurationSeconds;
            DurationDisplay = info.DurationFormatted;
            OutputPath = item.OutputPath;
            UpdateEstimate();

            StatusMessage = prefix + "正在压缩：" + item.FileName;
            // `Progress<T>` posts callbacks to the synchronization context captured here, so the
            // bound properties are set on that context rather than on the encoding thread.
            var progress = new Progress<double>(p =>
            {
                Progress = p;
                item.Progress = p;
                var elapsed = DateTime.Now - startTime;
                ProgressText = $"{p * 100:F0}%";
                item.StatusText = $"▶ 压缩中 {p * 100:F0}%";
                // Whole minutes come from TotalMinutes, so a run past one hour keeps counting
                // (75:00) instead of starting again from 00.
                ElapsedText = $"已用时 {(int)elapsed.TotalMinutes:D2}:{elapsed.Seconds:D2}";
                if (p > 0.01)
                {
                    // Assumes a constant rate: the total time is elapsed/p. At 30% after 60 s this
                    // gives 60/0.3 − 60 = 140 s, shown as "02:20". The `p > 0.01` guard avoids
                    // huge or infinite values near the start.
                    var remaining = TimeSpan.FromSeconds(elapsed.TotalSeconds / p - elapsed.TotalSeconds);
                    ElapsedText += $"  预计剩余 {(int)remaining.TotalMinutes:D2}:{remaining.Seconds:D2}";
                }
            });

            // Hardware encoding is requested only when the user toggle is on and detection found a
            // usable GPU.
            await _ffmpeg.CompressAsync(info.FilePath, item.OutputPath, SelectedMode,
                info.DurationSeconds, progress, ct, UseHardwareAccel && HardwareAccelAvailable);

            State = CompressionState.Verifying;
            StatusMessage = prefix + "正在验证：" + item.FileName;
            item.StatusText = "🔍 验证中...";
            Progress = 1.0;

            // The check result does not decide the outcome. A failed check still marks the item
            // Completed with `Success = true`, and its message is only displayed.
            var (passed, message) = await _ffmpeg.ValidateOutputAsync(item.OutputPath, info, SelectedMode, ct);
            // A second probe reads the real size, dimensions, audio format and duration of the
            // written file.
            var output = await _ffmpeg.GetVideoInfoAsync(item.OutputPath, ct);
            LastResult = new CompressionResult
            {
                Success = true,
                OutputPath = item.OutputPath,
                OutputSize = output.FileSize,
                OutputWidth = output.Width,
                OutputHeight = output.Height,
                OutputAudioSampleRate = output.AudioSampleRate,
                OutputAudioChannels = output.AudioChannels,
                OutputDuration = output.DurationSeconds,
                Elapsed = DateTime.Now - startTime,
                FileSize = info.FileSize,
                QualityCheckPassed = passed,
                QualityCheckMessage = message
            };
            OriginalSizeDisplay = FFmpegService.FormatFileSize(info.FileSize);
            CompressedSizeDisplay = FFmpegService.FormatFileSize(output.FileSize);
            SavingsDisplay = $"节省 {LastResult.SavingsPercent:F1}%";
            QualityCheckDisplay = message;

            item.Status = BatchItemStatus.Completed;
            item.Progress = 1.0;
            item.StatusText = $"✓ 完成（{FFmpegService.FormatFileSize(output.FileSize)}，节省 {LastResult.SavingsPercent:F0}%）";
            // Returns to `Compressing` so that the batch state, and the re-entry guard in
            // `StartCompression`, hold while the loop moves to the next item.
            State = CompressionState.Compressing;
            return true;
        }
        catch (OperationCanceledException)
        {
            item.Status = BatchItemStatus.Canceled;
            item.StatusText = "■ 已取消";
            // The partial output of a canceled item is removed, and errors from the delete are
            // swallowed so the cancellation still propagates.
            if (File.Exists(item.OutputPath)) try { File.Delete(item.OutputPath); } catch { /* ignore */ }
            throw;
        }
        catch (Exception ex)
        {
            var parts = new List<string>();
            var cur = ex;
            // Flattens the exception chain into "outer → inner → innermost", so a wrapped FFmpeg
            // or IO error stays visible in the queue list.
            while (cur != null) { parts.Add(cur.Message); cur = cur.InnerException; }
            var detail = string.Join(" → ", parts);
            item.Status = BatchItemStatus.Failed;
            item.StatusText = "✗ 失败：" + detail;
            StatusMessage = "✗ " + item.FileName + " 压缩失败：" + detail;
            State = CompressionState.Compressing;
            return false;
        }
    }

    [RelayCommand]
    private void CancelCompression()
    {
        // Only signals the token. `StartCompression`'s cancellation handler later replaces
        // `Cancelling` with `Ready` or `Idle`.
        _cts?.Cancel();
        State = CompressionState.Cancelling;
        StatusMessage = "正在取消...";
    }

    [RelayCommand]
    private void OpenOutputFolder()
    {
        // Acts only on the last successful result whose file still exists. Explorer's `/select,`
        // argument opens the folder with that file highlighted.
        if (LastResult?.Success == true && File.Exists(LastResult.OutputPath))
        {
            var dir = Path.GetDirectoryName(LastResult.OutputPath);
            if (!string.IsNullOrEmpty(dir))
                System.Diagnostics.Process.Start("explorer.exe", $"/select,\"{LastResult.OutputPath}\"");
        }
    }

    [RelayCommand]
    private async Task UploadToServer()
    {
        // Uploads only the most recent successful output, not every completed queue item.
        if (LastResult?.Success != true || !File.Exists(LastResult.OutputPath))
        {
            StatusMessage = "没有可上传的文件";
            return;
        }

        try
        {
            StatusMessage = "正在上传...";
            var progress = new Progress<double>(p =>
            {
                StatusMessage = $"正在上传... {p * 100:F0}%";
            });

            // The output's file name without its extension is passed as the second argument, and
            // upload progress is shown through the status text.
            await _uploadService.UploadAsync(LastResult.OutputPath, Path.GetFileNameWithoutExtension(LastResult.OutputPath), progress);
            StatusMessage = "✓ 上传成功！";
        }
        catch (Exception ex)
        {
            StatusMessage = $"✗ 上传失败：{ex.Message}";
        }
    }

    [RelayCommand]
    private void Reset()
    {
        // Cancels any running batch and then restores every display field to its declared default.
        _cts?.Cancel();
        _cts = null;
        Queue.Clear();
        _customOutputDir = null;
        State = CompressionState.Idle;
        SourceFilePath = null;
        SourceFileDisplay = "拖放视频文件到此处，或点击选择文件";
        SourceFileSize = "";
        DurationSeconds = 0;
        DurationDisplay = "";
        VideoInfo = null;
        OutputPath = "";
        // Cleared explicitly because `UpdateEstimate` never clears `EstimatedSize`; with zero
        // duration it simply does nothing.
        EstimatedSize = "";
        Progress = 0;
        ProgressText = "";
        ElapsedText = "";
        StatusMessage = "";
        IsComplete = false;
        LastResult = null;
        OriginalSizeDisplay = "";
        CompressedSizeDisplay = "";
        SavingsDisplay = "";
        QualityCheckDisplay = "";
    }

    [RelayCommand]
    private void OpenTokenSettings()
    {
        // Rebuilds one editable URL from the stored base and endpoint, falling back to the
        // built-in parts for any that are unset. The event then lets the view open its window with
        // an owner.
        BearerToken = _settings.GetBearerToken() ?? "";
        UploadUrl = (_settings.UploadBaseUrl ?? "http://localhost:5141") +
                    (_settings.UploadEndpoint ?? "/api/class-video-review/tasks");
        TokenSettingsRequested?.Invoke();
    }

    [RelayCommand]
    private void SaveTokenSettings()
    {
        // A blank or whitespace-only token removes the stored token instead of saving an empty
        // one.
        if (!string.IsNullOrWhiteSpace(BearerToken))
            _settings.SetBearerToken(BearerToken.Trim());
        else
            _settings.ClearBearerToken();

        // 解析 URL：从 URL 中提取基础地址和端点路径
        var url = UploadUrl.Trim();
        var lastSlash = url.LastIndexOf('/');
        if (lastSlash > "http://".Length)
        {
            _settings.UploadBaseUrl = url[..lastSlash];
            _settings.UploadEndpoint = url[lastSlash..];
        }

        StatusMessage = "✓ Token 设置已保存";
    }

    /// <summary>
    /// `async void` because it is called from synchronous handlers. The awaited analysis catches
    /// its own exceptions.
    /// </summary>
    private async void EnqueueFiles(string[] files)
    {
        // Keeps existing files whose lowercased extension is in `VideoExtensions`. It also drops
        // paths already in the queue, compared case-insensitively.
        var newOnes = files
            .Where(f => File.Exists(f) && VideoExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
            .Where(f => !Queue.Any(q => string.Equals(q.FilePath, f, StringComparison.OrdinalIgnoreCase)))
            .ToList();
        if (newOnes.Count == 0)
        {
            // An empty input array returns silently without changing the status.
            if (files.Length > 0) StatusMessage = "未添加新文件（不支持的格式或已在队列中）";
            return;
        }

        foreach (var f in newOnes)
        {
            Queue.Add(new BatchItem
            {
                FilePath = f,
                SizeDisplay = FFmpegService.FormatFileSize(new FileInfo(f).Length),
                OutputPath = RedirectToCustomDir(f)
            });
        }

        // While a batch runs (verifying or cancelling included), new items are only queued; the
        // running loop will reach them, and re-analysing here would overwrite the display of the
        // file being compressed.
        if (State is CompressionState.Analyzing or CompressionState.Compressing
            or CompressionState.Verifying or CompressionState.Cancelling) // 正在压缩时不干扰
        {
            StatusMessage = $"已加入队列 {newOnes.Count} 个文件，将依次压缩";
            return;
        }
        // Analyses the first waiting item in the queue, which may be an earlier file rather than
        // one just added.
        await LoadFirstPendingAsync();   // 分析队首文件，设置向导区
    }

    private async Task LoadFirstPendingAsync()
    {
        // With no waiting item the display and `State` are left as they were.
        var item = Queue.FirstOrDefault(i => i.Status == BatchItemStatus.Waiting);
        if (item is null) return;
        try
        {
            State = CompressionState.Analyzing;
            StatusMessage = "正在分析视频文件...";
            IsComplete = false;
            LastResult = null;

            // No token is passed, so `CancelCompression` cannot interrupt this analysis.
            var info = await _ffmpeg.GetVideoInfoAsync(item.FilePath);
            VideoInfo = info;
            SourceFilePath = info.FilePath;
            SourceFileDisplay = Queue.Count > 1 ? $"{info.FileName}（队列共 {Queue.Count} 个文件）" : info.FileName;
            SourceFileSize = FFmpegService.FormatFileSize(info.FileSize);
            DurationSeconds = info.DurationSeconds;
            DurationDisplay = info.DurationFormatted;
            OutputPath = item.OutputPath;
            UpdateEstimate();

            State = CompressionState.Ready;
            // Multiple files get the batch prompt. A single file's message depends on whether the
            // probe reported that it needs compression.
            StatusMessage = Queue.Count > 1
                ? $"共 {Queue.Count} 个文件待压缩，点击「开始压缩」依次处理"
                : info.NeedsCompression ? "准备就绪，点击「开始压缩」" : "源视频已在目标范围内，但仍可进一步压缩";
        }
        catch (Exception ex)
        {
            // Marks both the item and `State` as Failed. The next Start therefore resets this item
            // to `Waiting` and retries it.
            item.Status = BatchItemStatus.Failed;
            item.StatusText = "✗ 分析失败：" + ex.Message;
            State = CompressionState.Failed;
            StatusMessage = "✗ 分析失败：" + ex.Message;
        }
    }

    private void UpdateEstimate()
    {
        // Without a loaded file or with zero duration the previous estimate is kept.
        if (VideoInfo != null && DurationSeconds > 0)
        {
            var estimated = FFmpegService.EstimateOutputBytes(DurationSeconds, SelectedMode);
            EstimatedSize = $"预计压缩后：约 {FFmpegService.FormatFileSize(estimated)}";
        }
    }

    // ========== Properties ==========

    [ObservableProperty]
    private CompressionState _state = CompressionState.Idle;

    [ObservableProperty]
    private string _sourceFileDisplay = "拖放视频文件到此处，或点击选择文件";

    [ObservableProperty]
    private string _sourceFileSize = "";

    [ObservableProperty]
    private string? _sourceFilePath;

    [ObservableProperty]
    private double _durationSeconds;

    [ObservableProperty]
    private string _durationDisplay = "";

    [ObservableProperty]
    private VideoInfo? _videoInfo;

    [ObservableProperty]
    private CompressionMode _selectedMode = CompressionMode.Standard;

    [ObservableProperty]
    private bool _hardwareAccelAvailable = false;

    [ObservableProperty]
    private bool _useHardwareAccel = false;

    [ObservableProperty]
    private string _hardwareAccelHint = "⚡ 硬件加速（检测中...）";

    /// <summary>
    /// The generated hook runs only on an actual value change and persists the toggle to settings.
    /// </summary>
    partial void OnUseHardwareAccelChanged(bool value) => _settings.HardwareAcceleration = value;

    [ObservableProperty]
    private string _outputPath = "";

    [ObservableProperty]
    private string _estimatedSize = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ProgressVisible))]
    [NotifyPropertyChangedFor(nameof(IsNotCompressing))]
    private double _progress;

    [ObservableProperty]
    private string _progressText = "";

    [ObservableProperty]
    private string _elapsedText = "";

    [ObservableProperty]
    private string _statusMessage = "";

    [ObservableProperty]
    private bool _isComplete;

    [ObservableProperty]
    private CompressionResult? _lastResult;

    [ObservableProperty]
    private string _originalSizeDisplay = "";

    [ObservableProperty]
    private string _compressedSizeDisplay = "";

    [ObservableProperty]
    private string _savingsDisplay = "";

    [ObservableProperty]
    private string _qualityCheckDisplay = "";
    /// <summary>
    /// Null until the user chooses an output location, and cleared by `Reset`. Files queued later
    /// are also redirected into it.
    /// </summary>
    private string? _customOutputDir;

    [ObservableProperty]
    private string _bearerToken = "";

    [ObservableProperty]
    private string _uploadUrl = "http://localhost:5141/api/class-video-review/tasks";

    /// <summary>
    /// Compared against lowercased extensions, so ".MP4" is accepted as well.
    /// </summary>
    private static readonly string[] VideoExtensions = [".mp4", ".avi", ".mov", ".mkv", ".wmv", ".flv", ".webm"];

    // ========== Computed ==========

    public List<CompressionMode> AvailableModes { get; } =
        [CompressionMode.HighQuality, CompressionMode.Standard, CompressionMode.Compact,
         CompressionMode.Fast, CompressionMode.Archive];

    /// <summary>
    /// The two derived properties are not generated members, so they must be raised whenever
    /// `State` changes.
    /// </summary>
    partial void OnStateChanged(CompressionState value)
    {
        OnPropertyChanged(nameof(ProgressVisible));
        OnPropertyChanged(nameof(IsNotCompressing));
    }
}
