using System;
namespace SupervisionAssistant.VideoCompressor.Models;

/// <summary>
/// 压缩结果
/// </summary>
public class CompressionResult
{
    /// <summary>
    /// 是否成功
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// 输出文件路径
    /// </summary>
    public string OutputPath { get; init; } = string.Empty;

    /// <summary>
    /// 输出文件大小（字节）
    /// </summary>
    public long OutputSize { get; init; }

    /// <summary>
    /// 原始文件大小（字节）
    /// </summary>
    public long FileSize { get; set; }

    /// <summary>
    /// 节省空间百分比
    /// </summary>
    public double SavingsPercent => FileSize > 0 
        ? (1.0 - (double)OutputSize / FileSize) * 100 
        : 0;

    /// <summary>
    /// 输出视频宽度
    /// </summary>
    public int OutputWidth { get; init; }

    /// <summary>
    /// 输出视频高度
    /// </summary>
    public int OutputHeight { get; init; }

    /// <summary>
    /// 输出音频采样率
    /// </summary>
    public int OutputAudioSampleRate { get; init; }

    /// <summary>
    /// 输出音频声道数
    /// </summary>
    public int OutputAudioChannels { get; init; }

    /// <summary>
    /// 输出视频时长（秒）
    /// </summary>
    public double OutputDuration { get; init; }

    /// <summary>
    /// 质量检验是否通过
    /// </summary>
    public bool? QualityCheckPassed { get; init; }

    /// <summary>
    /// 质量检验消息
    /// </summary>
    public string? QualityCheckMessage { get; init; }

    /// <summary>
    /// 错误消息（如果失败）
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// 压缩耗时
    /// </summary>
    public TimeSpan Elapsed { get; init; }
}
