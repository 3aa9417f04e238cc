/*
 * Modal dialog bound to the shared MainViewModel it receives. Save runs the view model's save
 * command and closes with a true result. Cancel closes with false without running that command.
 */
using System.Windows;
using SupervisionAssistant.VideoCompressor.ViewModels;

namespace SupervisionAssistant.VideoCompressor;

/// <summary>
/// Token 设置对话框
/// </summary>
public partial class TokenSettingsWindow : Window
{
    private readonly MainViewModel _viewModel;

    public TokenSettingsWindow(MainViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = _viewModel;
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.SaveTokenSettingsCommand.Execute(null);
        DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
