/*
 * One-way converter that maps a status text to a display string. Text containing "processing"
 * gives the Processing0 resource, and text containing "building model" gives Training0. Any other
 * text gives the bare placeholder "{0}".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Cognex.Designer.DeepLearning.IDE.Internal.View
{
    public class DescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string val = value as string;
            string resultStr = "";
            // A null or non-string value is rejected with NotSupportedException instead of being
            // converted.
            if (val == null)
                throw new System.NotSupportedException();
            // Contains is case-sensitive, and "processing" is tested first, so text holding both
            // phrases maps to Processing0.
            if (val.Contains("processing"))
            {
                resultStr = Properties.Resources.Processing0;
            }
            else if (val.Contains("building model"))
            {
                resultStr = Properties.Resources.Training0;
            }
            else
            {
                resultStr = "{0}";
            }

            return resultStr;
        }

        /// <summary>
        /// Only one-way bindings are supported: converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
