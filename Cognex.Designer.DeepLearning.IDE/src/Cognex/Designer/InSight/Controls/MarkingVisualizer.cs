/*
 * Shows the sample behind an IMarking in a fixed-size SampleViewer. Setting Subject stores the
 * object and refreshes the viewer at once, so Visualize has nothing to do. The refresh looks up
 * the current document's deep learning sub task and finds the child component whose name matches
 * the marking's tool name. It shows that component's sample when the component is an
 * ISampleProvider. In every other case the viewer is reset to an empty tool name and no sample.
 */
using System;
using System.ComponentModel;
using System.Composition;
using System.Windows;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.Core;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.IDE.Visualization;
using Cognex.Designer.UI.Utils;
using ViDi2;
using ViDi2.UI;
using ViDi2.Training;
using Size = System.Windows.Size;
using Cognex.Designer.Core.ObjectModel.Internal;

namespace Cognex.Designer.InSight.Controls
{
    /// <summary>
    /// Registered as the visualizer for IMarking subjects; the document manager is injected so each
    /// refresh can read the document that is current at that moment.
    /// </summary>
    [ExportVisualizer(typeof(IMarking))]
    public class MarkingVisualizer : IVisualizer
    {
        /// <summary>
        /// Built once in the constructor and returned as VisualizerContent, so every refresh
        /// updates this same control.
        /// </summary>
        private readonly SampleViewer _sampleViewer;
        private IDocumentManager _docManager;
        private object _subject;

        [ImportingConstructor]
        public MarkingVisualizer(IDocumentManager documentManager)
        {
            _docManager = documentManager;

            _sampleViewer = new SampleViewer();
            _sampleViewer.Height = 240;
            _sampleViewer.Width = 320;
            // -1 is also the only view index UpdateDisplay ever assigns.
            _sampleViewer.ViewIndex = -1;

            // Merges the default style dictionary from the ViDi.NET.UI assembly into the viewer's
            // own resources, so only this control picks up those styles.
            ResourceDictionary d = new ResourceDictionary();
            d.Source = new Uri("pack://application:,,,/ViDi.NET.UI;component/Styles/DefaultStyle.xaml");
            _sampleViewer.Resources.MergedDictionaries.Add(d);

        }

        bool IVisualizer.IsActionVisualizer
        {
            get { return false; }
        }

        bool IVisualizer.IsComplex
        {
            get { return false; }
        }

        object IVisualizer.VisualizerContent
        {
            get { return _sampleViewer; }
        }

        Size IVisualizer.DefaultSize
        {
            // 20 units wider and taller than the 320 x 240 viewer.
            get { return new Size(340, 260); }
        }

        Size IVisualizer.IconSize
        {
            get { return new Size(128, 128); }
        }

        object IVisualizer.Subject
        {
            // Setting the subject is what triggers a display update. A non-IMarking value,
            // including null, clears the viewer rather than throwing.
            set
            {
                _subject = value;
                Marking = _subject as IMarking;
                UpdateDisplay();
            }
            get { return _subject; }
        }

        private IMarking Marking { get; set; }

        void IVisualizer.Visualize()
        {
        }

        /// <summary>
        /// Starts from empty defaults (no sample, empty tool name, view index -1) and overwrites
        /// them only on a successful lookup, then assigns all three to the viewer together.
        /// </summary>
        void UpdateDisplay()
        {
            ISample sample = null;
            string toolName = string.Empty;
            int viewIndex = -1;

            IMarking marking = _subject as IMarking;
            if (marking != null)
            {
                toolName = marking.ToolName;
                // Any current document subject other than a DeepLearningSubTaskBase leaves no sample.
                DeepLearningSubTaskBase subTask = _docManager.CurrentDocument.Subject as DeepLearningSubTaskBase;

                ISampleProvider sampleProvider = null;
                // A missing sub task is replaced by an empty array, so the loop simply does not
                // run.
                foreach (IProjectComponent component in subTask?.ChildComponents ?? new IProjectComponent[0])
                {
                    // Stops at the first component whose name equals the tool name, even when that
                    // component is not a sample provider. In that case sample stays null.
                    if (component.Name == marking.ToolName)
                    {
                        sampleProvider = component as ISampleProvider;
                        if (sampleProvider == null)
                            break;

                        sample = sampleProvider.Sample;
                        break;
                    }
                }
            }

            // Reached with the defaults when the subject is not an IMarking, which clears whatever
            // was shown before.
            _sampleViewer.ToolName = toolName;
            _sampleViewer.ViewIndex = viewIndex;
            _sampleViewer.Sample = sample;
        }
    }
}
