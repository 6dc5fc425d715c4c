/*
 * Displays the number of distinct tags of a green tool as status-bar text, computed by
 * ToolInfo.GetNumberOfDistinctTags. The count is taken once at construction and again on every
 * Changed event of the tool's database, until Cleanup removes the handler.
 */
using System.Collections.Generic;
using ViDi2.Training;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar
{
    using Cognex.Designer.DeepLearning.Controls.ViewModels.Tools;

    public class StatusBarTagsIndicatorViewModel : ToolStatusBarItemViewModel
    {
        private readonly IGreenTool _greenTool;

        public StatusBarTagsIndicatorViewModel(DeepLearningToolViewModel parent, IGreenTool greenTool)
            : base(parent)
        {
            // A null tool is rejected before the constructor dereferences its Database.
            if (greenTool == null)
            {
                throw new System.ArgumentException("greenTool");
            }

            _greenTool = greenTool;

            ToolTip = Properties.Resources.DistinctTags;
            Icon = Parent.ToolIcon;

            CountTags();

            _greenTool.Database.Changed += DatabaseOnChanged;
        }

        /// <summary>
        /// The handler is removed when the tool view model is cleaned up; the database keeps this
        /// item alive while it is subscribed.
        /// </summary>
        public override void Cleanup()
        {
            if (_greenTool?.Database != null)
            {
                _greenTool.Database.Changed -= DatabaseOnChanged;
            }
        }

        /// <summary>
        /// The changed view keys are not used; each change recounts all tags.
        /// </summary>
        private void DatabaseOnChanged(ICollection<ViewKey> viewKeys)
        {
            CountTags();
        }

        private void CountTags()
        {
            ItemText = ToolInfo.GetNumberOfDistinctTags(_greenTool).ToString();
        }
    }
}
