/*
 * Displays the number of distinct features of a tool as status-bar text, taking the count from
 * ToolInfo.GetNumberOfDistinctFeatures. The text is computed once in the constructor and
 * recomputed on each Changed event of the tool's database until Cleanup removes the handler.
 */
using System;
using System.Collections.Generic;
using ViDi2.Training;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar
{
    using Cognex.Designer.DeepLearning.Controls.ViewModels.Tools;

    public class StatusBarFeaturesIndicatorViewModel : ToolStatusBarItemViewModel
    {
        private readonly IBlueTool _blueTool;

        public StatusBarFeaturesIndicatorViewModel(DeepLearningToolViewModel parent, IBlueTool blueTool)
            : base(parent)
        {
            // A null tool is rejected before the constructor dereferences its Database.
            if (blueTool == null)
            {
                throw new ArgumentException("blueTool");
            }

            _blueTool = blueTool;

            ToolTip = Properties.Resources.LabeledFeatures;
            // Uses the parent's tool-type icon rather than a named icon from the Icons dictionary.
            Icon = Parent.ToolIcon;

            CountFeatures();

            _blueTool.Database.Changed += DatabaseOnChanged;
        }

        /// <summary>
        /// The handler is removed when the tool view model is cleaned up; until then the database
        /// keeps this object alive.
        /// </summary>
        public override void Cleanup()
        {
            if (_blueTool?.Database != null)
            {
                _blueTool.Database.Changed -= DatabaseOnChanged;
            }
        }

        /// <summary>
        /// The changed view keys are ignored; every change triggers a full recount.
        /// </summary>
        private void DatabaseOnChanged(ICollection<ViewKey> unused)
        {
            CountFeatures();
        }

        private void CountFeatures()
        {
            ItemText = ToolInfo.GetNumberOfDistinctFeatures(_blueTool).ToString();
        }
    }
}
