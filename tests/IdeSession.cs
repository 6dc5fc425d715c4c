using System;
using System.Collections.Generic;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.IDE.Internal.Actions;
using Cognex.Designer.DeepLearning.IDE.VisionPro.Internal.Document;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.Sequences.IDE.Internal.Controls;

namespace DeepLearning.Tests
{
    /// <summary>A host session (TestHost) with the IDE on top: its services and the parts of the IDE and plug-in assemblies, composed as the host does.</summary>
    public sealed class IdeSession : IDisposable
    {
        public IdeSession(bool withDevices = true)
        {
            Host = new TestHost(withDevices);
            Ide = new IdeApplication();
            Composition = Ide.Compose(typeof(DocumentEditor).Assembly, typeof(SequenceEditor).Assembly, typeof(DeepLearningService).Assembly,
                typeof(DeepLearningVisionProSubTask).Assembly, typeof(TrainingWorkspaceActions).Assembly, typeof(DeepLearningRecordDocumentProvider).Assembly);
        }

        public TestHost Host { get; }
        public IdeApplication Ide { get; }
        public IList<string> Composition { get; }

        public void Dispose() => Host.Dispose();
    }
}
