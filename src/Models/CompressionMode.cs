namespace SupervisionAssistant.VideoCompressor.Models;

/// <summary>
/// 压缩模式枚举
/// </summary>
public enum CompressionMode
{
    /// <summary>
    /// 高质量 (CRF 26)
    /// </summary>
    HighQuality,

    /// <summary>
    /// 标准 (CRF 28)
    /// </summary>
    Standard,

    /// <summary>
    /// 小文件 (CRF 30)
    /// </summary>
    Compact,

    /// <summary>
    /// 快速模式 (CRF 26, medium preset)
    /// </summary>
    Fast,

    /// <summary>
    /// 高质量备档 (1080p, 24fps, 高分辨率音频，面向归档与复核)
    /// </summary>
    Archive
}
