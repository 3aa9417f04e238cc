/*
 * Checks at startup whether FFmpeg can be found and, if not, shows a warning naming the folder
 * where ffmpeg.exe and ffprobe.exe should go; startup is not stopped either way.
 */
using System.IO;
using System.Windows;
using SupervisionAssistant.VideoCompressor.Services;

namespace SupervisionAssistant.VideoCompressor;

/// <summary>
/// 视频压缩独立工具 - 应用程序入口
/// </summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // 检查 FFmpeg 是否可用
        var ffmpeg = new FFmpegService();
        if (!ffmpeg.IsFFmpegAvailable())
        {
            // The folder shown is the ffmpeg subfolder of the application's base directory.
            var searchDir = Path.Combine(AppContext.BaseDirectory, "ffmpeg");
            MessageBox.Show(
                $"未找到 FFmpeg 可执行文件。\n\n" +
                $"请从 https://www.gyan.dev/ffmpeg/builds/ 下载 ffmpeg.exe 和 ffprobe.exe，\n" +
                $"放置到以下目录：\n{searchDir}",
                "FFmpeg 未安装",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
    }
}
