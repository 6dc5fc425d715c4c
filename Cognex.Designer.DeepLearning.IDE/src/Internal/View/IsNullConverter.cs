/*
 * Provides one-way WPF value converters that turn a bound value into a bool. Two of them test the
 * value for null. The third tells whether a bound workspace has more than one stream. Each
 * ConvertBack throws, so binding back through these converters fails.
 */
using System;
using System.Windows.Data;

namespace Cognex.Designer.DeepLearning.IDE.Internal.View
{
    public class IsNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any object, including an empty string, counts as not null.
            return value == null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Message reads "IsNullConverter can only be used OneWay"; two-way bindings fail here.
            throw new InvalidOperationException(nameof(IsNullConverter) + $" can only be used {BindingMode.OneWay}.");
        }
    }

}

namespace Cognex.Designer.DeepLearning.IDE.Internal.View
{
    /// <summary>
    /// Inverse of IsNullConverter: true for any non-null value.
    /// </summary>
    public class IsNotNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new InvalidOperationException(nameof(IsNotNullConverter) + $" can only be used {BindingMode.OneWay}.");
        }
    }
}

namespace Cognex.Designer.DeepLearning.IDE.Internal.View
{
    /// <summary>
    /// True only for a workspace with more than one stream, for example 2 names gives true and 1
    /// gives false.
    /// </summary>
    public class IsNotLastStreamConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }

            // Values of any other type give false rather than an error.
            var workspace = value as ViDi2.Training.IWorkspace;
            if (workspace == null)
            {
                return false;
            }

            return workspace.Streams.Names.Count > 1;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new InvalidOperationException(nameof(IsNotLastStreamConverter) + $" can only be used {BindingMode.OneWay}.");
        }
    }
}
