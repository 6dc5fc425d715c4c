/*
 * Keeps deep learning training workspaces alive across copy, cut and paste of sequence blocks.
 * When blocks are copied or cut, it exports each sub task's training workspace and stores the
 * bytes together with the training control that owned it. When content is pasted, it gives each
 * pasted sub task a workspace. After a cut, it brings back a workspace that was marked for
 * deletion. Otherwise it adds a fresh copy under a new name. Copied or Cut must run before Pasting
 * for the lookup to succeed, and the Shared export keeps that state in one instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Composition;
using System.IO;
using System.Linq;
using Cognex.Designer.Core;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.Editor;
using Cognex.Designer.IDE.Internal;
using Cognex.Designer.Sequences.IDE.Internal.Actions;
using ViDi2;
using ViDi2.Training;
using IControl = ViDi2.Training.IControl;
using Cognex.Designer.Core.ObjectModel.Internal;
using Cognex.Designer.Devices.Internal;

using Cognex.ServiceLocator;

namespace Cognex.Designer.DeepLearning.IDE.Internal
{
    [Export(typeof(IClipboardNotifications))]
    [Shared]
    class ClipboardNotificationsDeepLearningSubTask : IClipboardNotifications
    {

        /// <summary>
        /// Keyed by workspace name. Each value pairs the training control the workspace came from
        /// with its exported bytes. It is emptied at each Copied or Cut, so it holds only the
        /// latest clipboard operation.
        /// </summary>
        Dictionary<string, Tuple<IControl, byte[]>> clipboardWorkspaces = new Dictionary<string, Tuple<IControl, byte[]>>();
        /// <summary>
        /// False after Cut, which makes Pasting first look for the cut workspace before creating a
        /// new one.
        /// </summary>
        bool isCopy = true;


        public void Copied(IEnumerable<Sequences.IBlock> blocks)
        {
            isCopy = true;
            clipboardWorkspaces.Clear();
            blocks.OfType<DeepLearningSubTaskBase>().ToList().ForEach(b =>
            {
                // Only sub task blocks are captured, and other blocks are ignored. The export is
                // stored as a byte array so Pasting can add it back through a MemoryStream.
                var s = new Tuple<IControl, byte[]>(b.TrainingWorkspace.Control, b.TrainingWorkspace.Export(false).ToArray());
                // Dictionary.Add throws if two copied sub tasks share a workspace name.
                clipboardWorkspaces.Add(b.WorkspaceName, s);
            });
        }

        public void Copying(IEnumerable<Sequences.IBlock> blocks)
        {
            // ignore
        }

        /// <summary>
        /// Captures the same data as Copied; only the flag differs.
        /// </summary>
        public void Cut(IEnumerable<Sequences.IBlock> blocks)
        {
            isCopy = false;
            clipboardWorkspaces.Clear();
            blocks.OfType<DeepLearningSubTaskBase>().ToList().ForEach(b =>
            {
                var s = new Tuple<IControl, byte[]>(b.TrainingWorkspace.Control, b.TrainingWorkspace.Export(false).ToArray());
                clipboardWorkspaces.Add(b.WorkspaceName, s);
            });
        }

        public void Cutting(IEnumerable<Sequences.IBlock> blocks)
        {
            // ignore
        }

        public void Pasted(IEnumerable<Sequences.IBlock> blocks)
        {
            //ignore
        }

        public void Pasting(IEnumerable<ProjectContent> projectComponents)
        {
            foreach (var c in projectComponents)
            {
                // IsAssignableFrom also accepts every subclass of DeepLearningSubTaskBase.
                var type = SystemTypeResolver.TypeFromName(c.ContentTypeId);
                if (typeof(DeepLearningSubTaskBase).IsAssignableFrom(type))
                {
                    bool found = false;
                    var contentWorkspaceName = (c.Content["WorkspaceName"] as string);
                    if (!isCopy)
                    {
                        // The name the cut workspace carries while it is marked for deletion: the
                        // deleting prefix followed by the original name.
                        var deletedWorkspaceName = DeepLearningSubTaskBase.DeletingPrefix + contentWorkspaceName;
                        // search for the workspace marked for deletion
                        foreach (var w in clipboardWorkspaces)
                        {
                            if (w.Value.Item1.Workspaces.Names.Contains(deletedWorkspaceName))
                            {
                                // Only the display name is restored, and the pasted content keeps
                                // its original WorkspaceName, so the cut workspace is reused as
                                // is.
                                w.Value.Item1.Workspaces[deletedWorkspaceName].DisplayName = contentWorkspaceName;
                                found = true;
                                break;
                            }
                        }
                    }
                    if (!found)
                    {
                        // A new name made of "." and a fresh GUID keeps the pasted copy from
                        // clashing with the source workspace, which still exists after a copy.
                        c.Content["WorkspaceName"] = "." + Guid.NewGuid().ToString();
                        // Looked up by the original name; the indexer throws KeyNotFoundException
                        // if the last Copied or Cut did not capture it.
                        var s = clipboardWorkspaces[contentWorkspaceName];
                        // The bytes are added back to the same training control they were exported
                        // from.
                        using (var ms = new MemoryStream(s.Item2))
                            s.Item1.Workspaces.Add(c.Content["WorkspaceName"] as string, ms);
                    }
                }
            }
        }
    }
}
