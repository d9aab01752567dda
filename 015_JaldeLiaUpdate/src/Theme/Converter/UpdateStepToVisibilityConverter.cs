/*
 * Shows an element only when the bound step's string form is one of the comma-separated names in
 * the converter parameter.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace JaldeLia.Update.Theme.Converter
{
    /// <summary>
    /// 更新步骤在参数（逗号分隔的步骤名）之中时显示，否则折叠
    /// </summary>
    public class UpdateStepToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Names are not trimmed: "Download,Install" matches Install, but "Download, Install"
            // only matches " Install". A null value always gives Collapsed.
            var steps = (parameter as string ?? string.Empty).Split(',');
            return steps.Contains(value?.ToString()) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter works one way only, and binding back throws.
            throw new NotSupportedException();
        }
    }
}
