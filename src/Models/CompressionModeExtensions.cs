namespace SupervisionAssistant.VideoCompressor.Models;

/// <summary>
/// 压缩模式参数扩展
/// </summary>
public static class CompressionModeExtensions
{
    /// <summary>
    /// 获取压缩模式对应的 CRF 参数
    /// </summary>
    public static int GetCrf(this CompressionMode mode) => mode switch
    {
        CompressionMode.HighQuality => 26,
        CompressionMode.Standard => 28,
        CompressionMode.Compact => 30,
        CompressionMode.Fast => 26,  // 快速模式也使用26的CRF保证画质
        CompressionMode.Archive => 22,
        _ => 28
    };

    /// <summary>
    /// 获取压缩模式对应的编码预设
    /// </summary>
    public static string GetPreset(this CompressionMode mode) => mode switch
    {
        CompressionMode.Fast => "medium",  // 快速模式使用 medium 提高编码速度
        _ => "slow"
    };

    /// <summary>
    /// 获取压缩模式对应的最大宽度
    /// </summary>
    public static int GetMaxWidth(this CompressionMode mode) => mode switch
    {
        CompressionMode.Compact => 960,
        CompressionMode.Archive => 1920,
        _ => 1280
    };

    /// <summary>
    /// 获取压缩模式对应的最大高度
    /// </summary>
    public static int GetMaxHeight(this CompressionMode mode) => mode switch
    {
        CompressionMode.Compact => 540,
        CompressionMode.Archive => 1080,
        _ => 720
    };

    /// <summary>
    /// 获取压缩模式对应的帧率
    /// </summary>
    public static int GetFrameRate(this CompressionMode mode) => mode switch
    {
        CompressionMode.Compact => 12,
        CompressionMode.Archive => 24,
        _ => 15
    };

    /// <summary>
    /// 获取压缩模式对应的音频码率（kbps）
    /// </summary>
    public static int GetAudioBitrate(this CompressionMode mode) => mode switch
    {
        CompressionMode.Compact => 48,
        CompressionMode.Archive => 128,
        _ => 64
    };

    /// <summary>
    /// 获取压缩模式对应的音频声道数
    /// </summary>
    public static int GetAudioChannels(this CompressionMode mode) => mode switch
    {
        CompressionMode.Archive => 2,
        _ => 1
    };

    /// <summary>
    /// 获取压缩模式对应的音频采样率
    /// </summary>
    public static int GetAudioSampleRate(this CompressionMode mode) => mode switch
    {
        CompressionMode.Archive => 44100,
        _ => 16000
    };

    /// <summary>
    /// 是否为高质量备档模式
    /// </summary>
    public static bool IsArchive(this CompressionMode mode) => mode == CompressionMode.Archive;

    /// <summary>
    /// 获取压缩模式的显示名称
    /// </summary>
    public static string GetDisplayName(this CompressionMode mode) => mode switch
    {
        CompressionMode.HighQuality => "高质量 (CRF 26)",
        CompressionMode.Standard => "标准 (CRF 28)",
        CompressionMode.Compact => "小文件 (CRF 30)",
        CompressionMode.Fast => "快速模式 (CRF 26，编码快)",
        CompressionMode.Archive => "高质量备档 (1080p CRF 22)",
        _ => "未知"
    };
}
