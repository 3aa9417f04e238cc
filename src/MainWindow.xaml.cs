/*
 * Routes user input from the main window into the view model that the XAML sets as DataContext.
 * Dropped files go to HandleDrop, and clicks on the drop area run the file-selection command. The
 * view model's token-settings request opens a modal dialog. A blue border on the drop area marks a
 * file drag, and gray restores it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SupervisionAssistant.VideoCompressor.Models;
using SupervisionAssistant.VideoCompressor.ViewModels;

namespace SupervisionAssistant.VideoCompressor;

/// <summary>
/// 视频压缩独立工具主窗口
/// </summary>
public partial class MainWindow : Window
{
    private readonly MainViewModel _viewModel;

    public MainWindow()
    {
        InitializeComponent();
        // The cast needs a MainViewModel as DataContext. Any other type throws here, and a null
        // DataContext makes the subscription below fail.
        _viewModel = (MainViewModel)DataContext;

        // 订阅 Token 设置事件
        _viewModel.TokenSettingsRequested += ShowTokenDialog;
    }

    /// <summary>
    /// 拖放进入窗口
    /// </summary>
    private void Window_DragEnter(object sender, DragEventArgs e)
    {
        // Only file drags are accepted and highlighted; other data shows the no-drop cursor.
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            e.Effects = DragDropEffects.Copy;
            // 高亮拖放区域
            DropZone.BorderBrush = new SolidColorBrush(Color.FromRgb(0, 120, 212));
        }
        else
        {
            e.Effects = DragDropEffects.None;
        }
    }

    /// <summary>
    /// 拖放离开窗口
    /// </summary>
    private void Window_DragLeave(object sender, DragEventArgs e)
    {
        DropZone.BorderBrush = new SolidColorBrush(Color.FromRgb(176, 176, 176));
    }

    /// <summary>
    /// 拖放放下文件
    /// </summary>
    private void Window_Drop(object sender, DragEventArgs e)
    {
        // Reset here as well so the highlight clears when the drag ends with a drop.
        DropZone.BorderBrush = new SolidColorBrush(Color.FromRgb(176, 176, 176));

        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            var files = (string[])e.Data.GetData(DataFormats.FileDrop);
            _viewModel.HandleDrop(files);
        }
    }

    /// <summary>
    /// 拖放区域点击选择文件
    /// </summary>
    private void DropZone_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Clicks are ignored during compression, so no new file can be picked mid-run.
        if (_viewModel.State != CompressionState.Compressing)
        {
            _viewModel.SelectFileCommand.Execute(null);
        }
    }

    /// <summary>
    /// 显示 Token 设置对话框
    /// </summary>
    private void ShowTokenDialog()
    {
        var tokenWindow = new TokenSettingsWindow(_viewModel)
        {
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };
        tokenWindow.ShowDialog();
    }
}
