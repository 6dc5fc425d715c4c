using System.Windows.Controls;
using Cognex.Designer.DeepLearning.VisionPro;

namespace Cognex.Designer.DeepLearning.Controls.VisionPro
{
    /// <summary>
    /// Shows the records of a sub task's last run: the overall record's sub-records, one per block. The sub task is
    /// the control's DataContext.
    /// </summary>
    public partial class DeepLearningRecordControl : UserControl
    {
        public DeepLearningRecordControl()
        {
            InitializeComponent();
        }

        public void InitializeRecordViewModel(DeepLearningVisionProSubTask subTask)
        {
            DataContext = subTask;
        }

        /// <summary>Lets go of the sub task when it is the one shown.</summary>
        public void CleanUpAfterOldSubTask(DeepLearningSubTaskBase subTask)
        {
            if (DataContext == subTask)
                DataContext = null;
        }

        public void SwitchToNewSubTask(DeepLearningVisionProSubTask subTask)
        {
            DataContext = subTask;
        }
    }
}
