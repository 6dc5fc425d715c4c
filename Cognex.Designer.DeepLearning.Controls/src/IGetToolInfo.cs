/*
 * Contract for turning deep-learning tool and database state into display data: status texts,
 * training-status strings, image counts, distinct feature or tag counts, and pretrained or
 * supervised flags.
 */
using Cognex.Designer.DeepLearning;
using ViDi2.Training;

namespace Cognex.Designer.DeepLearning.Controls
{
    public interface IGetToolInfo
    {
        /// <summary>
        /// The status-bar training indicator compares GetTrainingStatusString's result against this
        /// text to choose its not-trained icon.
        /// </summary>
        string NeedsTrainingText { get; }

        string TrainedText { get; }
        int GetNumberOfDistinctFeatures(IBlueTool blueTool);
        string GetTrainingStatusString(IStatus status);
        string GetImageCountString(IDatabase database, ITool trainingTool);
        int GetNumberOfDistinctTags(IGreenTool greenTool);
        bool GetPretrainedStatus(IBlueTool ocrTool, IStatus status);
        bool GetIsInSupervisedMode(IRedTool redTool);

    }
}
