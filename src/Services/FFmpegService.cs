/*
 * Wraps the ffmpeg and ffprobe executables in an ffmpeg folder under the application base
 * directory. GetVideoInfoAsync turns ffprobe's JSON into a VideoInfo. CompressAsync builds one
 * ffmpeg command from the CompressionMode's preset values and turns its -progress output into a
 * 0–1 fraction. ValidateOutputAsync probes the result again and compares it with the source info
 * and the same preset. The hardware-encoder probe result is kept per instance, so once a probe
 * completes, later calls return the stored answer without starting ffmpeg.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using SupervisionAssistant.VideoCompressor.Models;

namespace SupervisionAssistant.VideoCompressor.Services;

/// <summary>
/// FFmpeg 编解码服务 —— 负责按预设模式压缩视频，保证音画同步与画质。
///
/// 关键参数说明：
///   -c:v libx264          使用 H.264 软编码（CPU 编码）；硬件模式下为 h264_nvenc
///   -crf                  恒定画质因子：值越小质量越高（18=无损级，23=默认）
///   -preset               编码速度预设（ultrafast < superfast < veryfast < faster < fast < medium < slow < slower < veryslow）
///   -c:a aac              AAC 音频编码
///   -b:a                  音频码率
///   -ar                   音频采样率（按预设明确指定）
///   -ac                   声道数（按预设明确指定）
///   -r                    输出帧率（教育录像 25/30fps 足够流畅）
///   -vf scale             视频缩放，控制分辨率
///   -pix_fmt yuv420p      兼容性像素格式
///   -movflags +faststart  视频元数据前置，方便浏览器/播放器快速开始播放（重要！）
/// </summary>
public class FFmpegService
{
    /// <summary>
    /// Fixed to the ffmpeg subfolder of AppContext.BaseDirectory at construction; FfmpegPath and
    /// FfprobePath are rebuilt from it on each access.
    /// </summary>
    private readonly string _ffmpegDir;
    /// <summary>
    /// Null until the first probe runs; after that it holds the cached answer, including false when
    /// ffmpeg is missing or the probe throws. A cancelled probe caches nothing.
    /// </summary>
    private bool? _nvencAvailable;

    public FFmpegService()
    {
        _ffmpegDir = Path.Combine(AppContext.BaseDirectory, "ffmpeg");
    }

    private string FfmpegPath => Path.Combine(_ffmpegDir, "ffmpeg.exe");
    private string FfprobePath => Path.Combine(_ffmpegDir, "ffprobe.exe");

    // ─── 环境检测 ───

    /// <summary>检查 FFmpeg 可执行文件是否存在。</summary>
    public bool IsFFmpegAvailable() => File.Exists(FfmpegPath) && File.Exists(FfprobePath);

    /// <summary>
    /// 检测系统是否支持 h264_nvenc 硬件编码（首次检测后缓存结果）
    /// </summary>
    public async Task<bool> IsNvencAvailableAsync(CancellationToken ct = default)
    {
        // A false from a missing executable or a failed probe is kept as well, so an ffmpeg added
        // later is only noticed by a new service instance.
        if (_nvencAvailable.HasValue)
            return _nvencAvailable.Value;

        if (!File.Exists(FfmpegPath))
        {
            _nvencAvailable = false;
            return false;
        }

        // The exception filter below catches only when ct is not cancelled. A cancellation
        // propagates and leaves the cache null, so the next call probes again. Any other failure
        // stores false.
        try
        {
            // Encodes a tiny synthetic 0.1 s, 256x256 source through h264_nvenc into the null
            // muxer; only the exit code is used, and a zero exit is taken as encoder support.
            using var proc = new Process
            {
                StartInfo = new ProcessStartInfo(FfmpegPath,
                    "-hide_banner -loglevel error -f lavfi -i nullsrc=s=256x256:d=0.1 " +
                    "-pix_fmt yuv420p -c:v h264_nvenc -f null -")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };
            proc.Start();

            // 必须并发消费两个管道，否则 stderr 满了会阻塞进程 → WaitForExit 永不返回
            var stdoutTask = proc.StandardOutput.ReadToEndAsync(ct);
            var stderrTask = proc.StandardError.ReadToEndAsync(ct);

            // Waits for exit and then for both readers, so both pipes are fully drained before
            // ExitCode is read.
            await proc.WaitForExitAsync(ct);
            await Task.WhenAll(stdoutTask, stderrTask);

            _nvencAvailable = proc.ExitCode == 0;
        }
        catch when (!ct.IsCancellationRequested)
        {
            // 打不开 ffmpeg 或检测出错 → 不支持
            _nvencAvailable = false;
        }

        // Reached only after the exit-code check or the catch has set the cache, so Value is not
        // null here.
        return _nvencAvailable.Value;
    }

    /// <summary>
    /// 获取视频文件信息（使用 ffprobe JSON 输出）
    /// </summary>
    public async Task<VideoInfo> GetVideoInfoAsync(string filePath, CancellationToken ct = default)
    {
        if (!File.Exists(filePath))
            throw new FileNotFoundException("视频文件不存在", filePath);

        var fileInfo = new FileInfo(filePath);
        // The path is wrapped in double quotes so spaces survive argument splitting. Duration
        // comes from the container section; codec, size, frame rate and audio fields come from
        // each stream.
        var args = $"-v error -show_entries format=duration " +
                   $"-show_entries stream=codec_type,width,height,r_frame_rate,codec_name,sample_rate,channels " +
                   $"-of json \"{filePath}\"";

        var output = await RunFfprobeAsync(args, ct);
        using var jsonDoc = JsonDocument.Parse(output);
        var root = jsonDoc.RootElement;

        // Fields default to 0 or empty and stay that way when ffprobe omits them; for example, an
        // audio-only file yields Width 0 and FrameRate 0.
        double durationSeconds = 0;
        int width = 0, height = 0, sampleRate = 0, channels = 0;
        double frameRate = 0;
        string videoCodec = "", audioCodec = "";

        // format section
        if (root.TryGetProperty("format", out var format))
        {
            // The duration is a JSON string, parsed with the invariant culture so a decimal point
            // reads the same under any locale; an unparsable value leaves 0.
            if (format.TryGetProperty("duration", out var dur))
                double.TryParse(dur.GetString(), NumberStyles.Any, CultureInfo.InvariantCulture, out durationSeconds);
        }

        // streams section
        if (root.TryGetProperty("streams", out var streams))
        {
            // Every stream is visited, and later streams of the same type overwrite what earlier
            // ones set, so with two video streams the last one's size and codec win.
            foreach (var stream in streams.EnumerateArray())
            {
                var codecType = stream.TryGetProperty("codec_type", out var type) ? type.GetString() : "";
                if (codecType == "video")
                {
                    if (stream.TryGetProperty("width", out var w)) width = w.GetInt32();
                    if (stream.TryGetProperty("height", out var h)) height = h.GetInt32();
                    if (stream.TryGetProperty("r_frame_rate", out var fr))
                    {
                        // r_frame_rate is a fraction string: "30000/1001" gives about 29.97. A
                        // null string falls back to "30/1", and a zero denominator such as "0/0"
                        // leaves frameRate at 0.
                        var fpsParts = (fr.GetString() ?? "30/1").Split('/');
                        if (fpsParts.Length == 2 &&
                            double.TryParse(fpsParts[0], out var num) &&
                            double.TryParse(fpsParts[1], out var den) && den > 0)
                            frameRate = num / den;
                    }
                    if (stream.TryGetProperty("codec_name", out var cn)) videoCodec = cn.GetString() ?? "";
                }
                else if (codecType == "audio")
                {
                    if (stream.TryGetProperty("sample_rate", out var sr))
                    {
                        // A string value is parsed with int.TryParse, leaving sampleRate at 0 if
                        // it is not a whole number.
                        var srStr = sr.GetString();
                        if (srStr != null) int.TryParse(srStr, out sampleRate);
                        else if (sr.ValueKind == JsonValueKind.Number) sampleRate = sr.GetInt32();
                    }
                    if (stream.TryGetProperty("channels", out var ch)) channels = ch.GetInt32();
                    if (stream.TryGetProperty("codec_name", out var ac)) audioCodec = ac.GetString() ?? "";
                }
            }
        }

        return new VideoInfo
        {
            FilePath = filePath,
            FileSize = fileInfo.Length,
            DurationSeconds = durationSeconds,
            Width = width,
            Height = height,
            FrameRate = frameRate,
            VideoCodec = videoCodec,
            AudioSampleRate = sampleRate,
            AudioChannels = channels,
            AudioCodec = audioCodec
        };
    }

    /// <summary>
    /// 用指定参数压缩视频。参数分两部分：
    ///   1) 视频：H.264 编码 + YUV420P 像素格式 —— QuickTime / 浏览器 / WPF MediaElement 兼容
    ///   2) 音频：独立 AAC 编码，声道与采样率按预设明确指定
    /// 使用 FFmpeg 的 -progress pipe 参数实时输出进度。
    /// </summary>
    /// <param name="useHardwareAcceleration">
    /// true 时用 h264_nvenc（-rc constqp -qp {crf}），否则用 libx264。
    /// </param>
    public async Task CompressAsync(
        string inputPath,
        string outputPath,
        CompressionMode mode,
        double durationSeconds,
        IProgress<double>? progress,
        CancellationToken ct,
        bool useHardwareAcceleration = false)
    {
        // Both existence checks run before anything is created, so a missing ffmpeg or input fails
        // without making the output directory.
        if (!File.Exists(FfmpegPath))
            throw new FileNotFoundException(
                "找不到 FFmpeg 可执行文件。\n" +
                $"预期路径：{FfmpegPath}\n" +
                "请从 https://www.gyan.dev/ffmpeg/builds/ 下载并放入 ffmpeg/ 目录。");

        if (!File.Exists(inputPath))
            throw new FileNotFoundException("输入文件不存在", inputPath);

        // 确保输出目录存在
        var outputDir = Path.GetDirectoryName(outputPath);
        // For a bare file name there is no directory part, so nothing is created and ffmpeg writes
        // relative to the current directory.
        if (!string.IsNullOrEmpty(outputDir) && !Directory.Exists(outputDir))
            Directory.CreateDirectory(outputDir);

        // 从预设获取参数
        var crf = mode.GetCrf();
        // The size limits feed the scale filter here and are checked again by ValidateOutputAsync,
        // so both read the same CompressionMode methods.
        var maxWidth = mode.GetMaxWidth();
        var maxHeight = mode.GetMaxHeight();
        var frameRate = mode.GetFrameRate();
        var audioBitrate = mode.GetAudioBitrate();
        var preset = mode.GetPreset();
        var audioChannels = mode.GetAudioChannels();
        var audioSampleRate = mode.GetAudioSampleRate();

        // 视频参数：硬件模式下用 GPU 编码（h264_nvenc），否则用 libx264 ——
        // 这样命令出错时用户能在日志里看到到底用的哪个编码器。
        var videoArgs = useHardwareAcceleration
            ? $"-c:v h264_nvenc -rc constqp -qp {crf} -preset p5 -profile:v main -level 4.0"
            : $"-c:v libx264 -crf {crf} -preset {preset} -profile:v main -level 4.0";

        // The filter caps each side at the preset limit without upscaling and keeps the aspect
        // ratio. For example, a 1920x1080 source with a 1280x720 limit becomes 1280x720, while
        // 640x360 stays 640x360; pad then rounds odd sizes up to even. -y overwrites an existing
        // output without asking. The same args string is reused in the failure message below.
        var args = string.Join(" ",
            // 输入
            $"-i \"{inputPath}\"",

            // ━━━ 视频缩放 ━━━
            // scale=min(宽,iw):min(高,ih) —— 原始分辨率更小时不放大
            // force_original_aspect_ratio=decrease —— 按比例缩小不超过边界
            // pad=...ceil(iw/2)*2 —— 宽高补偿为偶数（H.264 要求）
            $"-vf \"scale='min({maxWidth},iw)':'min({maxHeight},ih)':" +
            $"force_original_aspect_ratio=decrease," +
            $"pad=ceil(iw/2)*2:ceil(ih/2)*2\"",

            // ━━━ 视频编码 ━━━
            "-pix_fmt yuv420p",           // 兼容性像素格式
            videoArgs,                    // NVENC / libx264 由 useHardwareAcceleration 决定
            $"-r {frameRate}",            // 帧率

            // ━━━ 音频编码 ━━━
            // -ac 和 -ar 明确按预设指定
            $"-c:a aac -b:a {audioBitrate}k " +
            $"-ac {audioChannels} -ar {audioSampleRate}",

            // ━━━ 元数据优化 ━━━
            "-movflags +faststart",       // 元数据前置 → 浏览器/WPF MediaElement 即时播放
            "-progress pipe:1 -nostats",  // 进度输出到 stdout，禁止普通统计日志

            // 输出
            $"-y \"{outputPath}\""
        );

        // Redirecting both pipes requires UseShellExecute false; CreateNoWindow keeps a console
        // window from appearing.
        using var proc = new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = FfmpegPath,
                Arguments = args,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            },
            EnableRaisingEvents = true
        };

        // A Win32Exception from Start, such as an executable that cannot be run, is rewrapped with
        // the path so the caller gets one readable message.
        try { proc.Start(); }
        catch (System.ComponentModel.Win32Exception wex)
        {
            throw new InvalidOperationException(
                $"无法启动 FFmpeg 进程。\n路径：{FfmpegPath}\n错误：{wex.Message}\n" +
                "请确认 ffmpeg.exe 未被杀毒软件拦截，且依赖的 VC++ 运行时已安装。", wex);
        }

        // 关键：STDOUT/STDERR 必须并发消费，否则任一管道写满
        // 都会把 FFmpeg 自己阻塞，导致 WaitForExit 永不返回。
        using var stderrCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // The stderr reader gets its own linked source so it can be stopped after ffmpeg exits
        // without touching the caller's token; cancelling ct still stops it too.
        var stderrTask = ConsumeStderrAsync(proc, stderrCts.Token);

        // Stays empty if the stderr drain below times out, and the failure summary is then empty
        // as well.
        string stderrError = "";

        // 读取进度（stdout 格式为 key=value 行，结束标志 progress=end）
        try
        {
            string? line;
            // Only out_time_ms lines are used, and the value is divided by 1,000,000 as
            // microseconds: 90,000,000 against a 180 s duration reports 0.5.
            while ((line = await proc.StandardOutput.ReadLineAsync(ct)) != null)
            {
                if (!line.StartsWith("out_time_ms=")) continue;

                var timeMsStr = line["out_time_ms=".Length..].Trim();
                if (!long.TryParse(timeMsStr, out var timeMs))
                    continue;

                // With a duration of 0, no intermediate progress is reported. Math.Min holds the
                // fraction at 1 if the encoded time runs past the probed duration.
                if (durationSeconds > 0)
                {
                    var currentSec = timeMs / 1_000_000.0;
                    var p = Math.Min(1.0, currentSec / durationSeconds);
                    progress?.Report(p);
                }
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // On cancellation the whole process tree is killed and the stderr reader is stopped
            // before rethrowing, so ffmpeg stops encoding instead of running on after the caller
            // gave up.
            if (!proc.HasExited) proc.Kill(true);
            stderrCts.Cancel();
            throw;
        }

        // Stdout can reach end-of-stream just before the process exits, so the exit is still
        // awaited, with the same kill-on-cancel handling.
        try { await proc.WaitForExitAsync(ct); }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            if (!proc.HasExited) proc.Kill(true);
            stderrCts.Cancel();
            throw;
        }

        // FFmpeg 退出后，stderr 管道必须关闭才会 EOF。
        // 超时后取消 stderr 的兜底 CTS —— 否则我们会永久阻塞在 await stderrTask。
        var timeoutMs = 3000;
        // Gives the stderr reader 3 seconds after exit to reach end-of-stream. If it loses the
        // race, its source is cancelled and stderrTask is not awaited again, so stderrError stays
        // empty.
        var drain = Task.Delay(timeoutMs, CancellationToken.None);
        if (await Task.WhenAny(stderrTask, drain) == stderrTask)
        {
            stderrError = await stderrTask;
        }
        else
        {
            stderrCts.Cancel();
        }

        // On a non-zero exit, up to 10 stderr lines containing a keyword are kept; "rror" matches
        // both "Error" and "error". With no match, the last 500 characters of stderr are used.
        if (proc.ExitCode != 0)
        {
            // stderr 会混杂大量 banner/统计行，只取可能的错误关键词段落，避免静默丢失异常信息
            var trimmed = stderrError.Split('\n', StringSplitOptions.RemoveEmptyEntries)
                                     .Where(l => l.Contains("rror", StringComparison.OrdinalIgnoreCase) ||
                                                 l.Contains("fail", StringComparison.OrdinalIgnoreCase) ||
                                                 l.Contains("Invalid", StringComparison.OrdinalIgnoreCase) ||
                                                 l.Contains("No such", StringComparison.OrdinalIgnoreCase) ||
                                                 l.Contains("could not", StringComparison.OrdinalIgnoreCase) ||
                                                 l.Contains("denied", StringComparison.OrdinalIgnoreCase))
                                     .Take(10);
            var summary = string.Join("\n", trimmed);
            if (string.IsNullOrWhiteSpace(summary))
                summary = stderrError.Length > 500 ? stderrError[^500..] : stderrError;

            // 让用户看到 FFmpeg 完整命令 + 错误摘要，方便上报 Bug
            var fullCommand = $"{FfmpegPath} {args}";
            // The message carries the full command line, so the exact encoder and filter arguments
            // can be rerun by hand.
            throw new InvalidOperationException(
                $"FFmpeg 退出代码 {proc.ExitCode}。\n" +
                $"命令：{fullCommand}\n\n" +
                $"错误摘要：\n{summary}");
        }

        // Reported only after a zero exit, so progress reaches 1 even when the duration was 0 or
        // the last progress line fell short.
        progress?.Report(1.0);
    }

    /// <summary>
    /// 压缩完成后，对比原始与压缩后文件的元数据作为质量验证。
    /// 验证项：时长差异 ≤ 1秒、音频规格符合预设、分辨率不超上限、文件大小。
    /// </summary>
    /// <returns>(IsValid, Summary) — 验证是否通过及摘要信息</returns>
    public async Task<(bool IsValid, string Summary)> ValidateOutputAsync(
        string outputPath, VideoInfo source, CompressionMode mode, CancellationToken ct)
    {
        // 一次 ffprobe 查询时长+音频规格
        var newInfo = await GetVideoInfoAsync(outputPath, ct);

        // Every check runs and each failure adds one line; the result is valid only when the list
        // stays empty.
        var issues = new List<string>();

        // 1. 时长一致性（必须一致）
        if (Math.Abs(newInfo.DurationSeconds - source.DurationSeconds) > 1.0)
            issues.Add($"⚠ 时长不一致：原始 {source.DurationFormatted}，压缩后 {newInfo.DurationFormatted}");

        // 2. 音频采样率（应与预设一致）
        var expectedAudioRate = mode.GetAudioSampleRate();
        // Sample rate and channels must equal the preset exactly, because CompressAsync forces
        // them with -ar and -ac; an output without audio probes as 0 and fails both checks.
        if (newInfo.AudioSampleRate != expectedAudioRate)
            issues.Add($"⚠ 音频采样率：{newInfo.AudioSampleRate}Hz（应为 {expectedAudioRate}Hz）");

        // 3. 音频声道（应与预设一致）
        var expectedChannels = mode.GetAudioChannels();
        if (newInfo.AudioChannels != expectedChannels)
            issues.Add($"⚠ 音频声道：{newInfo.AudioChannels}（应为 {expectedChannels}）");

        // 4. 分辨率不超过预设上限
        var maxWidth = mode.GetMaxWidth();
        var maxHeight = mode.GetMaxHeight();
        // Each side is checked against its own limit, matching the scale filter's per-side min.
        if (newInfo.Width > maxWidth || newInfo.Height > maxHeight)
            issues.Add($"⚠ 分辨率过大：{newInfo.Width}×{newInfo.Height}（应 ≤{maxWidth}×{maxHeight}）");

        // 5. 压缩效果
        if (!mode.IsArchive() && newInfo.FileSize > 524_288_000L)
            issues.Add($"⚠ 文件仍然较大：{FormatFileSize(newInfo.FileSize)}（目标 < 200 MB）");

        if (issues.Count == 0)
            return (true, "✓ 质量验证全部通过");

        return (false, string.Join("\n", issues));
    }

    /// <summary>
    /// 获取视频时长（秒）
    /// </summary>
    public async Task<double> GetDurationAsync(string filePath, CancellationToken ct)
    {
        // noprint_wrappers=1:nokey=1 makes ffprobe print only the bare duration value. Anything
        // unparsable, such as "N/A", returns 0.
        var args = $"-v error -show_entries format=duration -of default=noprint_wrappers=1:nokey=1 \"{filePath}\"";
        var output = await RunFfprobeAsync(args, ct);
        return double.TryParse(output.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0;
    }

    // ─── 内部帮助方法 ───

    private async Task<string> RunFfprobeAsync(string args, CancellationToken ct)
    {
        using var proc = new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = FfprobePath,
                Arguments = args,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            }
        };

        // Stdout is read to the end before the exit is awaited. Stderr is read only for a non-zero
        // exit, and its text becomes the exception message.
        proc.Start();
        var output = await proc.StandardOutput.ReadToEndAsync(ct);
        await proc.WaitForExitAsync(ct);

        if (proc.ExitCode != 0)
        {
            var stderr = await proc.StandardError.ReadToEndAsync(ct);
            throw new InvalidOperationException($"ffprobe 错误（Exit {proc.ExitCode}）：{stderr}");
        }

        return output;
    }

    /// <summary>
    /// 持续排空 FFmpeg 的 stderr 管道（日志/banner/统计）。
    /// 不消费的话一旦写满管道 FFmpeg 会阻塞，表现为「压缩中」永远无结束。
    /// 返回完整累积文本，失败时让调用方得到真实错误原因。
    /// </summary>
    private static async Task<string> ConsumeStderrAsync(Process proc, CancellationToken ct)
    {
        var sb = new StringBuilder();
        try
        {
            string? line;
            // Cancellation is swallowed so the lines collected so far are still returned; other
            // read errors propagate to whoever awaits the task.
            while ((line = await proc.StandardError.ReadLineAsync(ct)) != null)
            {
                sb.AppendLine(line);
            }
        }
        catch (OperationCanceledException)
        {
            // 取消时直接返回已累积内容
        }
        return sb.ToString();
    }

    // ─── 静态工具方法 ───

    /// <summary>
    /// 估算压缩后文件大小（字节），用于 UI 预览
    /// 公式：时长 × 预设经验码率（视频 + 音频）→ 除以 8 得到字节数
    /// </summary>
    public static long EstimateOutputBytes(double durationSeconds, CompressionMode mode)
    {
        // 经验码率（kbps）：视频 + 音频
        var combinedKbps = mode switch
        {
            CompressionMode.HighQuality => 514,
            CompressionMode.Standard => 384,
            CompressionMode.Compact => 248,
            CompressionMode.Fast => 624,
            CompressionMode.Archive => 1528,
            _ => 384
        };
        // kbps × 1000 gives bits per second, and dividing by 8 gives bytes: 600 s in Standard is
        // 600 × 384 × 1000 / 8 = 28,800,000 bytes. Modes not listed use the same 384 rate.
        return (long)(durationSeconds * combinedKbps * 1000 / 8.0);
    }

    public static string GetDefaultOutputPath(string inputPath)
    {
        // GetDirectoryName returns null for a root path, hence the fallback to the current
        // directory.
        var dir = Path.GetDirectoryName(inputPath) ?? ".";
        var name = Path.GetFileNameWithoutExtension(inputPath);
        // The output sits beside the input with an .mp4 extension whatever the input's type, and
        // CompressAsync's -y overwrites an existing file of that name.
        return Path.Combine(dir, $"{name}_压缩.mp4");
    }

    /// <summary>
    /// Uses 1024-based units, and the first matching arm wins: 1,572,864 bytes is "1.5 MB" and
    /// 1,073,741,824 bytes is "1.00 GB".
    /// </summary>
    public static string FormatFileSize(long bytes) => bytes switch
    {
        >= 1_073_741_824L => $"{bytes / 1024.0 / 1024 / 1024:F2} GB",
        >= 1024L * 1024 => $"{bytes / 1024.0 / 1024:F1} MB",
        >= 1024L => $"{bytes / 1024.0:F1} KB",
        _ => $"{bytes} B"
    };
}
