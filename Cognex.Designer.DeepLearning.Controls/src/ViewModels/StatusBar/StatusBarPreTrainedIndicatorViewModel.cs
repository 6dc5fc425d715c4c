/*
 * Shows a pretrained-tool icon on the status bar whenever ToolInfo.GetPretrainedStatus reports
 * true for the tool and its status. Visibility is computed once in the constructor and again on
 * each database change. It is also recomputed on each IsReady change of the status captured at
 * construction. Cleanup detaches both handlers.
 */
using System.Windows.Controls;
using ViDi2.Training;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar
{
    using Cognex.Designer.DeepLearning.Controls.ViewModels.Tools;

    public class StatusBarPreTrainedIndicatorViewModel : ToolStatusBarItemViewModel
    {
        private readonly IBlueTool _ocrTool;
        private readonly IStatus _status;

        public StatusBarPreTrainedIndicatorViewModel(DeepLearningToolViewModel parent, IBlueTool ocrTool)
            : base(parent)
        {
            if (ocrTool == null)
            {
                throw new System.ArgumentException("ocrTool");
            }

            _ocrTool = ocrTool;
            // The status object is captured once; both the visibility check and the
            // PropertyChanged subscription use this instance.
            _status = ocrTool.Status;

            Icon = Icons["PreTrained"] as Canvas;
            ToolTip = Properties.Resources.UsingPretrainedTool;

            UpdatePreTrainedIndicator();

            _ocrTool.Database.Changed += DatabaseOnChanged;

            if (ObservableStatus != null)
            {
                ObservableStatus.PropertyChanged += ObservableStatusOnPropertyChanged;
            }
        }

        public override void Cleanup()
        {
            if (_ocrTool?.Database != null)
            {
                _ocrTool.Database.Changed -= DatabaseOnChanged;
            }

            if (ObservableStatus != null)
            {
                ObservableStatus.PropertyChanged -= ObservableStatusOnPropertyChanged;
            }
        }

        /// <summary>
        /// Exposes _status as INotifyPropertyChanged for subscribing. It is null when the tool
        /// reports no status, and then only database changes update the indicator.
        /// </summary>
        private System.ComponentModel.INotifyPropertyChanged ObservableStatus { get { return _status; } }

        private void ObservableStatusOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only IsReady changes recompute visibility; other status properties are ignored.
            if (propertyChangedEventArgs.PropertyName == "IsReady")
            {
                UpdatePreTrainedIndicator();
            }
        }

        private void DatabaseOnChanged(System.Collections.Generic.ICollection<ViewKey> viewKeys)
        {
            UpdatePreTrainedIndicator();
        }

        private void UpdatePreTrainedIndicator()
        {
            IsVisible = ToolInfo.GetPretrainedStatus(_ocrTool, _status);
        }
    }
}
