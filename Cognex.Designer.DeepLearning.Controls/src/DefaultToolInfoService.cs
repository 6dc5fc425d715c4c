using System.Xml;
using ViDi2.Training;

namespace Cognex.Designer.DeepLearning.Controls
{
    /// <summary>
    /// Answers from the tool's status, its parameters and its database summary: image counts from the
    /// summary's counts, distinct features or tags from its feature metrics (one entry per labeled
    /// name). A read tool counts as pretrained until it is ready with a training that used images.
    /// </summary>
    public class DefaultToolInfoService : IGetToolInfo
    {
        public string NeedsTrainingText => "Needs training";

        public string TrainedText => "Trained";

        public int GetNumberOfDistinctFeatures(IBlueTool blueTool)
        {
            return blueTool.Database.Summary("").SelectNodes("database_summary/feature_metrics/feature").Count;
        }

        public string GetTrainingStatusString(IStatus status)
        {
            return status.NeedsTraining ? NeedsTrainingText : TrainedText;
        }

        /// <summary>
        /// "total/labeled/trained" with a training tool, otherwise the total alone.
        /// </summary>
        public string GetImageCountString(IDatabase database, ITool trainingTool)
        {
            XmlNode counts = database.Summary("").SelectSingleNode("database_summary/counts");
            string total = counts.Attributes["total"].Value;
            return trainingTool != null ? $"{total}/{counts.Attributes["labeled"].Value}/{counts.Attributes["trained"].Value}" : total;
        }

        public int GetNumberOfDistinctTags(IGreenTool greenTool)
        {
            return greenTool.Database.Summary("").SelectNodes("database_summary/feature_metrics/feature").Count;
        }

        public bool GetPretrainedStatus(IBlueTool ocrTool, IStatus status)
        {
            return !(status.IsReady && ocrTool.Database.Summary("").SelectSingleNode("database_summary/counts/@trained").Value != "0");
        }

        public bool GetIsInSupervisedMode(IRedTool redTool)
        {
            return redTool.Parameters.Supervised;
        }
    }
}
