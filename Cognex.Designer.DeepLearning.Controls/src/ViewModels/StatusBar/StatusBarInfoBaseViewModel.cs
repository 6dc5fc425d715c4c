/*
 * Builds the info item of a tool status bar: a tooltip that joins a needs-training message, a
 * tool-specific message and an image-count message. Each part is held in its own property and
 * refreshed by its own update method. Any database change refreshes all three parts, while a
 * NeedsTraining change on the tool status refreshes only the training part. UpdateToolTip then
 * joins the parts. Subclasses supply the middle line by overriding UpdateToolSpecificStatus, and
 * Cleanup removes both event handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Controls;
using ViDi2.Training;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar
{
    using Cognex.Designer.DeepLearning.Controls.ViewModels.Tools;

    public class StatusBarInfoBaseViewModel : ToolStatusBarItemViewModel
    {
        protected readonly IToolPillObservable ParentTool;
        protected readonly IDatabase Database;
        protected readonly IStatus Status;

        public StatusBarInfoBaseViewModel(DeepLearningToolViewModel parent, IDatabase database, IGetToolInfo toolInfo) : base(parent, toolInfo)
        {
            if (database == null)
            {
                throw new ArgumentNullException("database");
            }

            ParentTool = parent.ObservableTool;
            Database = database;

            // Status is set only when the parent's tool is an ITool. Otherwise it stays null, no
            // status subscription is made, and the tooltip holds just the image count.
            if (TrainingTool != null)
            {
                Status = TrainingTool.Status;
                UpdateNeedsTrainingStatus();
            }

            // ObservableStatus is the same object as Status, so this subscription exists exactly
            // when a status was captured.
            if (ObservableStatus != null)
            {
                ObservableStatus.PropertyChanged += ObservableStatusOnPropertyChanged;
            }

            Icon = Icons["Info"] as Canvas;

            Database.Changed += DatabaseOnChanged;

            // UpdateToolSpecificStatus is not called here, so ToolSpecificStatus stays null until
            // the first database change.
            UpdateImageCountStatus();
            UpdateToolTip();
        }

        /// <summary>
        /// Convenience overload that passes a DefaultToolInfoService as the tool info source.
        /// </summary>
        public StatusBarInfoBaseViewModel(DeepLearningToolViewModel parent, IDatabase database) : this(parent, database, new DefaultToolInfoService())
        {
        }

        public override void Cleanup()
        {
            if(Database != null)
            {
                Database.Changed -= DatabaseOnChanged;
            }

            if(ObservableStatus != null)
            {
                ObservableStatus.PropertyChanged -= ObservableStatusOnPropertyChanged;
            }
        }

        private ITool TrainingTool { get { return ParentTool as ITool; } }
        private INotifyPropertyChanged ObservableStatus { get { return Status; } }

        private void DatabaseOnChanged(ICollection<ViewKey> unused)
        {
            UpdateNeedsTrainingStatus();
            UpdateToolSpecificStatus();
            UpdateImageCountStatus();
            UpdateToolTip();
        }

        private void ObservableStatusOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Other status properties are ignored; the image count depends only on the database.
            if (propertyChangedEventArgs.PropertyName == "NeedsTraining")
            {
                UpdateNeedsTrainingStatus();
                UpdateToolTip();
            }
        }

        private string NeedsTrainingStatus { get; set; }
        private string ImageCountStatus { get; set; }
        protected string ToolSpecificStatus { get; set; }

        protected virtual void UpdateToolTip()
        {
            StringBuilder stringBuilder = new StringBuilder();

            if (TrainingTool != null)
            {
                // AppendLine(null) still writes a line break, so an unset part yields an empty
                // line. Example: with the training text set and the tool-specific text empty, the
                // tooltip is the training line, an empty line, then the image count.
                stringBuilder.AppendLine(NeedsTrainingStatus);
                stringBuilder.AppendLine(ToolSpecificStatus);
            }

            stringBuilder.Append(ImageCountStatus);

            ToolTip = stringBuilder.ToString();
        }

        protected virtual void UpdateToolSpecificStatus()
        {
            ToolSpecificStatus = "";
        }

        private void UpdateNeedsTrainingStatus()
        {
            // Without a status, NeedsTrainingStatus keeps its previous value, which is null at
            // first.
            if(Status != null)
            {
                NeedsTrainingStatus = ToolInfo.GetTrainingStatusString(Status);
            }
        }

        private void UpdateImageCountStatus()
        {
            ImageCountStatus = ToolInfo.GetImageCountString(Database, TrainingTool);
        }
    }
}
