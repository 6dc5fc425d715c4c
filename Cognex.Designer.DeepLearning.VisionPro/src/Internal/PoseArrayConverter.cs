/*
 * Type converter that turns a single 2D linear transform, or a PMAlign, SearchMax or PMRedLine
 * results collection, into an array of poses. ConvertFrom and ConvertTo share the same type
 * dispatch. Each routes a results collection to a GetPoses overload that reads the pose of every
 * result in order. Unrecognized inputs produce null rather than an exception.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Cognex.VisionPro;
using Cognex.VisionPro.PMAlign;
using Cognex.VisionPro.SearchMax;
using Cognex.VisionPro.PMRedLine;

namespace Cognex.Designer.DeepLearning.VisionPro.Internal {
    class PoseArrayConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Uses exact type equality, so subclasses of these types are not accepted, unlike the
            // assignability check in the image converter.
            return
                sourceType == typeof(CogTransform2DLinear) ||
                sourceType == typeof(CogPMAlignResults) ||
                sourceType == typeof(CogSearchMaxResults) ||
                sourceType == typeof(CogPMRedLineResults);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(CogTransform2DLinear[]);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            CogTransform2DLinear[] result = null;
            // The null-conditional lets a null value fall through every branch and return null.
            Type valueType = value?.GetType();
            if (valueType == typeof(CogTransform2DLinear)) {
                // A lone transform becomes a one-element array.
                result = new[] { value as CogTransform2DLinear };
            }
            else if (valueType == typeof(CogPMAlignResults)) {
                // The cast selects the matching GetPoses overload, and it cannot fail because the
                // type was just checked.
                result = GetPoses(value as CogPMAlignResults);
            }
            else if (valueType == typeof(CogSearchMaxResults)) {
                result = GetPoses(value as CogSearchMaxResults);
            }
            else if (valueType == typeof(CogPMRedLineResults)) {
                result = GetPoses(value as CogPMRedLineResults);
            }
            return result;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            CogTransform2DLinear[] result = null;
            // Only CogTransform2DLinear[] is produced, and other destinations return null without
            // inspecting the value.
            if (destinationType == typeof(CogTransform2DLinear[]))
            {
                Type valueType = value?.GetType();
                if (valueType == typeof(CogTransform2DLinear)) {
                    result = new[] { value as CogTransform2DLinear };
                }
                else if (valueType == typeof(CogPMAlignResults)) {
                    result = GetPoses(value as CogPMAlignResults);
                }
                else if (valueType == typeof(CogSearchMaxResults)) {
                    result = GetPoses(value as CogSearchMaxResults);
                }
                else if (valueType == typeof(CogPMRedLineResults)) {
                    result = GetPoses(value as CogPMRedLineResults);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null for null results and an empty array for zero results. Otherwise index i
        /// holds the pose of result i, so three PMAlign matches give a three-element array in
        /// result order.
        /// </summary>
        CogTransform2DLinear[] GetPoses(CogPMAlignResults results) {
            CogTransform2DLinear[] result = null;
            if(results != null) {
                result = new CogTransform2DLinear[results.Count];
                for(int i = 0; i < results.Count; i++) {
                    result[i] = results[i].GetPose();
                }
            }
            return result;
        }

        /// <summary>
        /// Same mapping as the PMAlign overload, applied to SearchMax results.
        /// </summary>
        CogTransform2DLinear[] GetPoses(CogSearchMaxResults results) {
            CogTransform2DLinear[] result = null;
            if(results != null) {
                result = new CogTransform2DLinear[results.Count];
                for(int i = 0; i < results.Count; i++) {
                    result[i] = results[i].GetPose();
                }
            }
            return result;
        }

        /// <summary>
        /// Same mapping again for PMRedLine results; the three overloads differ only in collection
        /// type.
        /// </summary>
        CogTransform2DLinear[] GetPoses(CogPMRedLineResults results) {
            CogTransform2DLinear[] result = null;
            if (results != null) {
                result = new CogTransform2DLinear[results.Count];
                for (int i = 0; i < results.Count; i++) {
                    result[i] = results[i].GetPose();
                }
            }
            return result;
        }
    }
}
