/*
 * Registers, as an MEF export, a document provider that builds the record editor for a
 * DeepLearningVisionProSubTask asked for under the "Record" path. CanOpen reports whether a
 * subject and path match; CreateDocument then builds the editor, which takes its view model from
 * the subject, and sets Path and Subject on it. It offers no property or toolbox panel.
 */
using System;
using System.Composition;
using Cognex.Designer.Core;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.IDE.ToolWindows;

namespace Cognex.Designer.DeepLearning.IDE.VisionPro.Internal.Document
{
    /// <summary>
    /// Allow creating an editor document
    /// </summary>
    [Export(typeof(IDocumentProvider))]
    public class DeepLearningRecordDocumentProvider : DocumentProvider<DeepLearningVisionProSubTask>
    {
        /// <summary>
        /// Path key shared with ViewRecordMenuItem; CanOpen and CreateDocument both compare against
        /// it with ordinal, case-sensitive string equality.
        /// </summary>
        public static readonly string RecordEditorPath = "Record";

        [ImportingConstructor]
        public DeepLearningRecordDocumentProvider(IDevEnvModeProvider modeProvider) : base(modeProvider, false)
        {
            
        }

        public override bool CanOpen(IApplicationComponent subject, string path)
        {
            return subject is DeepLearningVisionProSubTask && path == RecordEditorPath;
        }

        public override DocumentEditor CreateDocument(IApplicationComponent subject, string path)
        {
            DocumentEditor document = null;

            if (subject is DeepLearningVisionProSubTask && path == RecordEditorPath)
            {
                document = new DeepLearningRecordEditor(ModeProvider, (DeepLearningVisionProSubTask)subject);
            }
            else
            {
                // A null subject, a subject of another type, or any other path ends here, so
                // callers should check CanOpen first.
                throw new ArgumentException(@"subject");
            }

            document.Path = path;
            document.Subject = subject;

            return document;
        }
    
        protected override EditorContent GetPropertyEdit()
        {
            return null;
        }

        protected override EditorContent GetToolboxEdit()
        {
            return null;
        }
    }
}
