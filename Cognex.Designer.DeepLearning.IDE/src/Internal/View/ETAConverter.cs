/*
 * One-way converter for a remaining-time value. TimeSpan.MaxValue is shown as the Estimating text
 * followed by "...", and any other TimeSpan passes through unchanged. The result can therefore be
 * either a string or a TimeSpan.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Cognex.Designer.DeepLearning.IDE.Internal.View
{
    public class ETAConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-TimeSpan value throws NotSupportedException.
            if (!(value is TimeSpan))
                throw new System.NotSupportedException();

            var val = (TimeSpan)value;
            if (TimeSpan.MaxValue.Equals(val))
                return Properties.Resources.Estimating + "...";

            return val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
