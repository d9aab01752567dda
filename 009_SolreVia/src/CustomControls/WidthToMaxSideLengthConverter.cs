/*
 * Clamps a bound double to a floor of 20 so a side length never drops below it; conversion runs
 * one way only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SolreVia.CustomControls
{
   /// <summary>
   /// 最小边长值转换器
   /// 图片的极限拖拽时会出现变形，需要记录最小值
   /// </summary>
    class WidthToMaxSideLengthConverter:IValueConverter
    {
        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value produced by the binding source.</param><param name="targetType">The type of the binding target property.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double)
            {
                double val = (double)value;
                // Example: 12.5 becomes 20, exactly 20 stays 20, and 35 passes through unchanged.
                return val <= 20 ? 20d : val;
            }
            else
            {
                // Any non-double input, such as null or a boxed int, yields null, which the
                // binding treats as its null value.
                return null;
            }
        }
        /// <summary>
        /// Converts a value back; not supported.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param><param name="targetType">The type to convert to.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any binding that tries to convert back fails here, so this converter only suits
            // one-way or one-time bindings.
            throw new NotSupportedException();
        }
    }

}
