using System;
using System.IO;
namespace SupervisionAssistant.VideoCompressor.Models;

/// <summary>
/// 视频元数据信息
/// </summary>
public class VideoInfo
{
    /// <summary>
    /// 文件路径
    /// </summary>
    public string FilePath { get; init; } = string.Empty;

    /// <summary>
    /// 文件名
    /// </summary>
    public string FileName => Path.GetFileName(FilePath);

    /// <summary>
    /// 文件名（不含扩展名）
    /// </summary>
    public string FileNameWithoutExtension => Path.GetFileNameWithoutExtension(FilePath);

    /// <summary>
    /// 文件大小（字节）
    /// </summary>
    public long FileSize { get; init; }

    /// <summary>
    /// 视频时长（秒）
    /// </summary>
    public double DurationSeconds { get; init; }

    /// <summary>
    /// 视频宽度
    /// </summary>
    public int Width { get; init; }

    /// <summary>
    /// 视频高度
    /// </summary>
    public int Height { get; init; }

    /// <summary>
    /// 帧率
    /// </summary>
    public double FrameRate { get; init; }

    /// <summary>
    /// 视频编码
    /// </summary>
    public string VideoCodec { get; init; } = string.Empty;

    /// <summary>
    /// 音频编码
    /// </summary>
    public string AudioCodec { get; init; } = string.Empty;

    /// <summary>
    /// 音频采样率
    /// </summary>
    public int AudioSampleRate { get; init; }

    /// <summary>
    /// 音频声道数
    /// </summary>
    public int AudioChannels { get; init; }

    /// <summary>
    /// 格式化的时长显示
    /// </summary>
    public string DurationFormatted
    {
        get
        {
            // TimeSpan.FromSeconds throws for NaN or for values beyond the TimeSpan range.
            var ts = TimeSpan.FromSeconds(DurationSeconds);
            // Truncated TotalHours keeps counting past one day, e.g. 90000 seconds shows
            // "25小时0分0秒"; under one hour the hour part is left out.
            return ts.TotalHours >= 1 
                ? $"{(int)ts.TotalHours}小时{ts.Minutes}分{ts.Seconds}秒"
                : $"{ts.Minutes}分{ts.Seconds}秒";
        }
    }

    /// <summary>
    /// 是否需要压缩（规格超出阈值）
    /// </summary>
    public bool NeedsCompression => Width > 1280 || Height > 720 || FrameRate > 15 || FileSize > 200 * 1024 * 1024;
}
