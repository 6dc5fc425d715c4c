/*
 * Hosts the record control for one deep learning sub task. It sets the control's view model from
 * the constructor's subject, then passes each change of Subject to the control so it can release
 * the outgoing sub task and bind the incoming one.
 */
using Cognex.Designer.Core;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.IDE.Documents;

namespace Cognex.Designer.DeepLearning.IDE.VisionPro.Internal.Document
{
    /// <summary>
    /// Interaction logic for DeepLearningRecordEditor.xaml
    /// </summary>
    public partial class DeepLearningRecordEditor : DocumentEditor
    {

         public DeepLearningRecordEditor(IDevEnvModeProvider modeProvider, DeepLearningVisionProSubTask subject) 
            : base(modeProvider)
        {
            // Must run before RecordControl is used, because that field is created from the XAML.
            InitializeComponent();
           
            RecordControl.InitializeRecordViewModel(subject);

            Subject = subject;
        }

        protected override void OnSubjectChanging(object value)
        {
           RecordControl.CleanUpAfterOldSubTask(value as DeepLearningSubTaskBase);            
  
            base.OnSubjectChanging(value);
        }

        protected override void OnSubjectChanged()
        {
            RecordControl.SwitchToNewSubTask(Subject as DeepLearningVisionProSubTask);         

            base.OnSubjectChanged();
        }
    }
}
