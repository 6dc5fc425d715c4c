// Stand-in for the host IDE's SDK: the sequence editor's pin creation, clipboard (with its notifications to plug-ins) and pin disconnection.
using System;
using System.Collections.Generic;
using System.Linq;
using Cognex.Designer.Core;
using Cognex.Designer.Core.Internal.Serialization;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.IDE.Explorer.Internal.MenuItems;
using Cognex.Designer.Sequences.Internal;

namespace Cognex.Designer.Sequences.Internal.Blocks
{
    public interface IInputPinCreator
    {
        Pin CreateInputPin(Type t, string name = null);
        bool CanCreateInputPin(Type type);
    }
}

namespace Cognex.Designer.Sequences.IDE.Internal.Actions
{
    /// <summary>Told by the sequence editor's clipboard before and after each copy, cut and paste.</summary>
    public interface IClipboardNotifications
    {
        void Copying(IEnumerable<IBlock> blocks);
        void Copied(IEnumerable<IBlock> blocks);
        void Cutting(IEnumerable<IBlock> blocks);
        void Cut(IEnumerable<IBlock> blocks);
        void Pasting(IEnumerable<ProjectContent> projectComponents);
        void Pasted(IEnumerable<IBlock> blocks);
    }

    /// <summary>The sequence editor's clipboard: copying keeps the blocks' saved content, pasting builds new components from it.</summary>
    public class SequenceClipboard
    {
        private readonly IEnumerable<IClipboardNotifications> _notifications;
        private List<ProjectContent> _contents = new List<ProjectContent>();

        public SequenceClipboard(IEnumerable<IClipboardNotifications> notifications) { _notifications = notifications.ToList(); }

        public void Copy(IEnumerable<IBlock> blocks)
        {
            var copied = blocks.ToList();
            foreach (var n in _notifications) n.Copying(copied);
            var context = new ExportContext(copied.OfType<IExportable>());
            _contents = copied.Select(b => ProjectContentFactories.ToContent(b, context, true)).ToList();
            foreach (var n in _notifications) n.Copied(copied);
        }

        /// <summary>Builds the copied components; <paramref name="add"/> puts each where it is pasted (and names it).</summary>
        public IList<IProjectComponent> Paste(Action<IProjectComponent> add)
        {
            foreach (var n in _notifications) n.Pasting(_contents);
            var pasted = _contents.Select(ProjectContentFactories.CreateInstance).ToList();
            pasted.ForEach(add);
            foreach (var n in _notifications) n.Pasted(pasted.OfType<IBlock>().ToList());
            return pasted;
        }
    }
}

namespace Cognex.Designer.Sequences.IDE.Internal.Editors.Context.MenuItems
{
    /// <summary>Removes the link of a pin from its sub task.</summary>
    public class DisconnectPinMenuItem : SingleSubjectMenuItem
    {
        public DisconnectPinMenuItem(IDevEnvModeProvider modeProvider) : base(modeProvider) { }

        protected override bool InternalGetIsVisible(object subject) => subject is Pin;
        protected override bool InternalGetIsEnabled(object subject) => LinkOf(subject as Pin) != null;
        protected override void InternalExecuteDefault(object subject) => ((SubTask)((Block)((Pin)subject).Parent).Parent).RemoveChild(LinkOf((Pin)subject));

        private static SequenceLink LinkOf(Pin pin) =>
            ((pin?.Parent as Block)?.Parent as SubTask)?.ChildComponents.OfType<SequenceLink>().FirstOrDefault(l => l.SourcePin == pin || l.DestinationPin == pin);
    }
}
