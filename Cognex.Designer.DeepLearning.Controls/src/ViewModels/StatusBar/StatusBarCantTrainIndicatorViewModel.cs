/*
 * Shows a cannot-train warning icon on a tool's status bar when the tool's database has a nonzero
 * labeled count but some required feature has no labeled instances. The constructor sets the icon
 * and tooltip and computes visibility once. It then subscribes to the database's Changed event, so
 * each database change reruns the same check. The check reads the database's XML summary and
 * derives visibility from the counts/@labeled attribute and the per-feature required and labeled
 * attributes.
 */
using System.Windows.Controls;
using System.Xml;
using ViDi2.Training;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar
{
    using Cognex.Designer.DeepLearning.Controls.ViewModels.Tools;

    public class StatusBarCantTrainIndicatorViewModel : ToolStatusBarItemViewModel
    {
        private readonly IBlueTool _ocrTool;

        public StatusBarCantTrainIndicatorViewModel(DeepLearningToolViewModel parent, IBlueTool ocrTool)
            : base(parent)
        {
            if (ocrTool == null)
            {
                throw new System.ArgumentException("ocrTool");
            }

            _ocrTool = ocrTool;

            Icon = Icons["CannotTrain"] as Canvas;
            ToolTip = Properties.Resources.NotReadyToTrainallRequiredCharactersAreNot;

            UpdateCantTrainIndicator();

            // The handler is attached only after the first update, so it does not rerun the
            // constructor's own calculation.
            _ocrTool.Database.Changed += DatabaseOnChanged;
        }

        /// <summary>
        /// The handler is removed when the tool view model is cleaned up; while subscribed, the
        /// database keeps this object reachable.
        /// </summary>
        public override void Cleanup()
        {
            if (_ocrTool?.Database != null)
            {
                _ocrTool.Database.Changed -= DatabaseOnChanged;
            }
        }

        private void DatabaseOnChanged(System.Collections.Generic.ICollection<ViewKey> viewKeys)
        {
            UpdateCantTrainIndicator();
        }

        private void UpdateCantTrainIndicator()
        {
            XmlDocument document = _ocrTool.Database.Summary("");

            XmlNodeList featureMetrics = document.SelectNodes("database_summary/feature_metrics/feature");
            // Selected as an attribute node, so its Value is the raw attribute text.
            XmlNode labeledCount = document.SelectSingleNode("database_summary/counts/@labeled");

            bool noImages = false;
            bool missingRequiredFeature = false;

            if (labeledCount != null)
            {
                // A missing counts/@labeled attribute leaves noImages false, so the warning can
                // still show. Only the exact string "0" counts as no labeled images.
                noImages = (labeledCount.Value == "0");
            }

            if (featureMetrics != null)
            {
                for (int i = 0; i < featureMetrics.Count; i++)
                {
                    // Features without required="true" are skipped. The loop stops at the first
                    // required feature whose labeled attribute is exactly "0", because one such
                    // feature is enough to decide the result.
                    if (featureMetrics[i].Attributes["required"]?.Value == "true")
                    {
                        //we have to make sure the value exists
                        if (featureMetrics[i].Attributes["labeled"]?.Value == "0")
                        {
                            missingRequiredFeature = true;
                            break;
                        }
                    }
                }
            }

            // Example: labeled="5" and one required feature with labeled="0" gives a visible icon.
            // labeled="0" hides the icon whatever the features say.
            IsVisible = !noImages && missingRequiredFeature;
        }
    }
}
