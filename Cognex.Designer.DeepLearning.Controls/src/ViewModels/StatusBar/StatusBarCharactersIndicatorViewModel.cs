/*
 * Reads the tool's database summary XML, counts the required features and how many of those have
 * labels and training, and shows the three counts as the item text. The constructor fills the text
 * once and then subscribes to the database Changed event. Every change rebuilds the counts from a
 * fresh summary, and Cleanup removes the subscription.
 */
using System.Windows.Controls;
using System.Xml;
using ViDi2.Training;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar
{
    using Cognex.Designer.DeepLearning.Controls.ViewModels.Tools;

    /// <summary>
    /// Text is "required/labeled/trained" over required features only, for example 10 required, 8
    /// labeled and 5 trained gives "10/8/5".
    /// </summary>
    public class StatusBarCharactersIndicatorViewModel : ToolStatusBarItemViewModel
    {
        private readonly IBlueTool _ocrTool;

        public StatusBarCharactersIndicatorViewModel(DeepLearningToolViewModel parent, IBlueTool ocrTool)
            : base(parent)
        {
            if (ocrTool == null)
            {
                // A null tool is rejected here, before any line reads its database.
                throw new System.ArgumentException("ocrTool");
            }

            _ocrTool = ocrTool;

            Icon = Parent.ToolIcon;
            ToolTip = Properties.Resources.CharactersUsedLabeledTrained;

            // The text is filled before subscribing, so it is correct even if the database never
            // changes.
            UpdateCharacters();

            _ocrTool.Database.Changed += DatabaseOnChanged;
        }

        public override void Cleanup()
        {
            if (_ocrTool?.Database != null)
            {
                _ocrTool.Database.Changed -= DatabaseOnChanged;
            }
        }

        private void DatabaseOnChanged(System.Collections.Generic.ICollection<ViewKey> viewKeys)
        {
            UpdateCharacters();
        }

        private void UpdateCharacters()
        {
            // The counts start at zero on each call, so every refresh recounts the whole summary
            // rather than adding to earlier totals.
            int requiredFeatureCount = 0;
            int labeledFeatureCount = 0;
            int trainedFeatureCount = 0;

            XmlDocument document = _ocrTool.Database.Summary("");
            XmlNodeList featureMetrics = document.SelectNodes("database_summary/feature_metrics/feature");

            // With no feature nodes the counts stay at zero, and the text reads "0/0/0".
            if (featureMetrics != null)
            {
                for (int i = 0; i < featureMetrics.Count; i++)
                {
                    // Only an exact "true" marks a feature as required, because the comparison is
                    // case-sensitive; a missing attribute skips the feature.
                    if (featureMetrics[i].Attributes["required"]?.Value != "true")
                    {
                        continue;
                    }

                    requiredFeatureCount++;

                    // A missing attribute counts as labeled, since only an exact "0" is excluded;
                    // the same applies to trained below.
                    if (featureMetrics[i].Attributes["labeled"]?.Value != "0")
                    {
                        labeledFeatureCount++;
                    }

                    if (featureMetrics[i].Attributes["trained"]?.Value != "0")
                    {
                        trainedFeatureCount++;
                    }
                }
            }

            // Labeled and trained are counted only inside the required branch, so neither can
            // exceed the first number.
            ItemText = $"{requiredFeatureCount}/{labeledFeatureCount}/{trainedFeatureCount}";
        }
    }
}
