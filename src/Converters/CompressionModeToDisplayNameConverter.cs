/*
 * Lets XAML bindings show a CompressionMode through its GetDisplayName extension; any other value,
 * null included, becomes an empty string, and converting back always throws NotSupportedException.
 */
using System.Globalization;
using System.Windows.Data;
using SupervisionAssistant.VideoCompressor.Models;
namespace SupervisionAssistant.VideoCompressor.Converters;

/// <summary>
/// 压缩模式到显示名称的转换器（XAML 无法直接调用扩展方法 GetDisplayName）
/// </summary>
public class CompressionModeToDisplayNameConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is CompressionMode mode ? mode.GetDisplayName() : "";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
