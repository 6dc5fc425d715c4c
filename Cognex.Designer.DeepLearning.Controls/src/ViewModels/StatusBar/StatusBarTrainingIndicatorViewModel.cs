/*
 * Shows a tool's training state in the status bar as a tooltip and icon. The constructor caches
 * the status and sets the initial state, then subscribes so each NeedsTraining change reruns
 * UpdateStatus; Cleanup removes that subscription.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Cognex.Designer.DeepLearning.Controls.ViewModels.Tools;
using ViDi2.Training;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar
{
 	public class StatusBarTrainingIndicatorViewModel : ToolStatusBarItemViewModel
	{
		private readonly IStatus _status;
		private readonly Canvas _notTrainedIcon;
		private readonly Canvas _trainedIcon;

		public StatusBarTrainingIndicatorViewModel(DeepLearningToolViewModel parent, ITool trainingTool) : base(parent)
		{
			if (trainingTool == null)
				throw new ArgumentException("trainingTool");

			_status = trainingTool.Status;

			_trainedIcon = Icons["Trained"] as Canvas;
			_notTrainedIcon = Icons["NeedsTraining"] as Canvas;	
			
			UpdateStatus();

			// Null only when the tool has no status; then nothing is subscribed and the indicator
			// keeps its initial state.
			if (ObservableStatus != null)
				ObservableStatus.PropertyChanged += ObservableStatusOnPropertyChanged;
		}

		public override void Cleanup()
		{
			if (ObservableStatus != null)
				ObservableStatus.PropertyChanged -= ObservableStatusOnPropertyChanged;
		}

		private INotifyPropertyChanged ObservableStatus => _status;

		private void ObservableStatusOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (propertyChangedEventArgs.PropertyName == "NeedsTraining")
			{
				UpdateStatus();
			}
		}

		private void UpdateStatus()
		{
			ToolTip = ToolInfo.GetTrainingStatusString(_status);
           
			// The icon follows the tooltip text: only an exact match with NeedsTrainingText shows
			// the not-trained icon, and any other string shows the trained one.
			if (ToolTip == ToolInfo.NeedsTrainingText)
			{
				Icon = _notTrainedIcon;
			}
			else
			{
				Icon = _trainedIcon;
			}
		}
	}
}
