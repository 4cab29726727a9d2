/*
 * Turns a bound value into a relative PNG path under ..\Icons\ClutColorBar named after the value's
 * text, for one-way WPF bindings. A null value throws at ToString, and ConvertBack always throws
 * NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DicomViewer.Converter
{
    /// <summary>
    ///     Convert display name to icon of colormapping profile name.
    /// </summary>
    public class DisplayNameToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = value.ToString();
            return string.Format("..\\Icons\\ClutColorBar\\{0}.png", name);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
