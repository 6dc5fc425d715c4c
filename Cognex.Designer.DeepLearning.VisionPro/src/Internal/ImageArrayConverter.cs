/*
 * Type converter that wraps a single ICogImage in a one-element ICogImage[], so a lone image can
 * be supplied where an image array is expected.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Cognex.VisionPro;

namespace Cognex.Designer.DeepLearning.VisionPro.Internal {
    class ImageArrayConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Accepts any type that implements ICogImage, not only exact matches.
            return typeof(ICogImage).IsAssignableFrom(sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(ICogImage[]);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            ICogImage[] result = null;
            // A null value throws at GetType, while a non-image value falls through and returns
            // null.
            Type valueType = value.GetType();
            if (typeof(ICogImage).IsAssignableFrom(valueType)) {
                result = new[] { value as ICogImage };
            }
            return result;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            ICogImage[] result = null;
            // Any other destination type returns null rather than delegating to the base
            // converter.
            if (destinationType == typeof(ICogImage[])) {
                Type valueType = value.GetType();
                if(typeof(ICogImage).IsAssignableFrom(valueType)) {
                    result = new[] { value as ICogImage };
                }
            }
            return result;
        }
    }
}
