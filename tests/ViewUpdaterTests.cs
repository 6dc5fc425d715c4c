/*
 * Records two uniform images, bright and then dark, and then clears the classify block's marking
 * output. It runs the view updater and checks the progress texts it reports. It also checks that
 * the shown image matches the last recorded one and that the marking is computed again. Finally it
 * checks that the mode and busy status are restored.
 */
using System.Collections.Generic;
using System.Linq;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.Properties;
using Cognex.Designer.DeepLearning.VisionPro;
using Xunit;

namespace DeepLearning.Tests
{
    public class ViewUpdaterTests
    {
        [Fact]
        public void UpdateViewReprocessesTheDatabaseWithProgress()
        {
            using (var host = new TestHost())
            {
                var subTask = host.AddSubTask();
                var classify = TestHost.AddBlock<DeepLearningVisionProGreenBlock>(subTask, "Classify");
                subTask.Mode = DeepLearningMode.Record;
                subTask.Inputs[DeepLearningSubTaskBase.ImagePinName].Value = TestHost.Image(20, 20, (x, y) => 250);
                subTask.Execute();
                subTask.Inputs[DeepLearningSubTaskBase.ImagePinName].Value = TestHost.Image(20, 20, (x, y) => 5);
                subTask.Execute();
                var last = subTask.AddedFilename;
                // The marking is cleared so the one read after the update must have been produced
                // by it.
                classify.Outputs[DeepLearningBlockBase.MarkingOutputPinName].Value = null;

                var texts = new List<string>();
                var updater = subTask.ViewUpdater;
                // Only Description and ETA changes are collected; for ETA, the fuzzy text is
                // stored.
                updater.Progress.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "Description" || e.PropertyName == "ETA")
                        texts.Add(e.PropertyName == "ETA" ? updater.Progress.FuzzyETA : updater.Progress.Description);
                };
                // Wait blocks until the update ends, so the assertions see its final state.
                updater.StartUpdateView("");
                updater.Wait();

                Assert.Contains(Resources.UpdatingViewOnImage + last, texts);
                Assert.Contains(Resources.EstimatingTimeRemaining, texts);
                // The exact ETA depends on timing, so any count from 0 to 59 seconds is accepted,
                // using the singular unit only when the count is 1.
                Assert.Contains(texts, t => Enumerable.Range(0, 60).Any(n => t == string.Format(Resources._01Remaining, n, n != 1 ? Resources.Seconds : Resources.Second)));
                Assert.Equal(subTask.TrainingStream.Database.GetImage(last).Width, subTask.Image.Width);
                var marking = (ViDi2.IGreenMarking)classify.Outputs[DeepLearningBlockBase.MarkingOutputPinName].Value;
                Assert.Equal("dark", marking.Views[0].BestTag.Name);
                // After the update the sub task is back in Record mode and no longer busy.
                Assert.Equal(DeepLearningMode.Record, subTask.InternalMode);
                Assert.False(updater.Status.IsBusy);
            }
        }
    }
}
