/*
 * Holds one queued file for data binding. The path and size text are fixed when the item is
 * created. Status, progress and status text raise change notifications as the queue works through
 * the file.
 */
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SupervisionAssistant.VideoCompressor.Models;

/// <summary>
/// 批量队列中的单个文件项 —— 包含文件信息和进度状态
/// </summary>
public partial class BatchItem : ObservableObject
{
    /// <summary>原始文件路径</summary>
    public required string FilePath { get; init; }

    /// <summary>文件名（仅文件名，不含路径）</summary>
    public string FileName => Path.GetFileName(FilePath);

    /// <summary>文件大小显示文本</summary>
    public required string SizeDisplay { get; init; }

    /// <summary>
    /// Changing Status also raises a change notification for IsProcessing, so bindings on that
    /// computed flag refresh.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsProcessing))]
    private BatchItemStatus _status = BatchItemStatus.Waiting;

    /// <summary>当前文件的处理进度 [0,1]</summary>
    [ObservableProperty]
    private double _progress;

    public bool IsProcessing => Status == BatchItemStatus.Processing;

    /// <summary>状态文本（显示在队列中）</summary>
    [ObservableProperty]
    private string _statusText = "⏳ 等待中";

    /// <summary>压缩完成后的输出文件路径（跳过或失败时为空）</summary>
    public string OutputPath { get; set; } = "";
}
