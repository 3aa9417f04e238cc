/*
 * Two WPF value converters for bindings. The first shows an element only when a bound
 * CompressionState matches one of the state names in the comma-separated converter parameter. The
 * second negates a bool in both directions.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SupervisionAssistant.VideoCompressor.Models;
namespace SupervisionAssistant.VideoCompressor.Converters;

/// <summary>
/// 压缩状态到可见性的转换器
/// </summary>
public class CompressionStateToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not CompressionState state)
            return Visibility.Collapsed;

        // A missing or non-string parameter collapses the element. For example, "Ready, Completed"
        // splits into two names, and each name is trimmed before parsing.
        if (parameter is not string stateList) return Visibility.Collapsed;
        string[] states = stateList.Split(',');
        foreach (string stateStr in states)
        {
            // Names that fail to parse are skipped instead of throwing.
            if (Enum.TryParse<CompressionState>(stateStr.Trim(), out var targetState) && state == targetState)
            {
                return Visibility.Visible;
            }
        }
        return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// 反转布尔值转换器
/// </summary>
public class InverseBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any non-bool input, including null, yields true.
        return value is bool b ? !b : true;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Inverting back lets two-way bindings round-trip. A non-bool value throws.
        return value is bool b ? !b : throw new NotSupportedException();
    }
}
