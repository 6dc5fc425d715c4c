/*
 * Shows an image-count text on the status bar for a database, formatted by
 * ToolInfo.GetImageCountString. The constructor subscribes to the database's Changed event and
 * then calls the handler directly with null to fill in the first text. Cleanup unsubscribes.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using ViDi2.Training;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar
{
    using Cognex.Designer.DeepLearning.Controls.ViewModels.Tools;

    public class StatusBarImagesIndicatorViewModel : ToolStatusBarItemViewModel
    {
        private readonly IToolPillObservable _parentTool;
        private readonly IDatabase _database;

        public StatusBarImagesIndicatorViewModel(DeepLearningToolViewModel parent, IDatabase database)
            : base(parent)
        {
            if (database == null)
            {
                throw new System.ArgumentException("database");
            }

            // Captured once, so a later UpdateTool call on the parent does not change which tool
            // this item reports on.
            _parentTool = parent.ObservableTool;
            _database = database;

            // When the parent's observable tool is not an ITool, the tooltip describes only a
            // total count, instead of total, labeled and trained counts.
            ToolTip = TrainingTool != null ? Properties.Resources.ImagesTotalLabeledTrained : Properties.Resources.TotalImages;
            Icon = Icons["ImageCount"] as Canvas;

            _database.Changed += DatabaseOnChanged;
            DatabaseOnChanged(null);
        }

        public override void Cleanup()
        {
            if (_database != null)
            {
                _database.Changed -= DatabaseOnChanged;
            }
        }

        private void DatabaseOnChanged(ICollection<ViewKey> unused)
        {
            ItemText = ToolInfo.GetImageCountString(_database, TrainingTool);
        }

        /// <summary>
        /// Null whenever the captured observable tool does not implement ITool; GetImageCountString
        /// then receives null as its tool.
        /// </summary>
        private ITool TrainingTool { get { return _parentTool as ITool; } }
    }
}
