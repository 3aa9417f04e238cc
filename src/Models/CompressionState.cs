namespace SupervisionAssistant.VideoCompressor.Models;

/// <summary>
/// 视频压缩状态枚举
/// </summary>
public enum CompressionState
{
    /// <summary>
    /// 等待选择视频
    /// </summary>
    Idle,

    /// <summary>
    /// 正在分析视频
    /// </summary>
    Analyzing,

    /// <summary>
    /// 已选择视频，准备压缩
    /// </summary>
    Ready,

    /// <summary>
    /// 正在压缩
    /// </summary>
    Compressing,

    /// <summary>
    /// 正在进行质量检验
    /// </summary>
    Verifying,

    /// <summary>
    /// 压缩完成
    /// </summary>
    Completed,

    /// <summary>
    /// 压缩失败
    /// </summary>
    Failed,

    /// <summary>
    /// 正在取消
    /// </summary>
    Cancelling
}
