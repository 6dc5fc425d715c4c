/*
 * Enum editor registered as "DLMode" for DeepLearningMode. It offers every value of the enum
 * except Remote, so Remote can't be chosen from this editor.
 */
using Cognex.Designer.IDE.TypeEditors;
using Cognex.Designer.IDE.TypeEditors.Internal;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cognex.Designer.DeepLearning.IDE.Internal.View
{
    [ExportTypeEditor("DLMode", typeof(DeepLearningMode))]
    public class DeepLearningModeEditor : EnumEditor
    {
        public override void Attach(object initialValue, Type expectedDataType, object[] options)
        {
            base.Attach(initialValue, expectedDataType, options);

            // Enum.GetValues returns the values in declaration order, so the list keeps that order
            // minus Remote. This runs after base.Attach, so this list replaces any items the base
            // set.
            List<DeepLearningMode> enumList = ((DeepLearningMode[])Enum.GetValues(typeof(DeepLearningMode))).ToList();
            enumList.Remove(DeepLearningMode.Remote);
            SetItemSource(enumList, typeof(DeepLearningMode));
        }
    }
}
