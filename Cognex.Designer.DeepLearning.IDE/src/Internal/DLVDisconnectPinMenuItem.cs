/*
 * Adds a "_Disconnect" context menu entry in category "0New" at order 0, with its caption looked
 * up through the sequences IDE resource type. It derives from DisconnectPinMenuItem, and
 * composition supplies the mode provider to its constructor. Whether the entry is visible or
 * enabled is whatever the base returns for the same subject.
 */
using Cognex.Designer.IDE.Explorer.ContextMenu;
using Cognex.Designer.Sequences.IDE.Internal.Editors.Context.MenuItems;
using Cognex.Designer.Editor.Modes;
using Resource = Cognex.Designer.Sequences.IDE.Properties.Resources;
using System.Composition;
using Cognex.Designer.DeepLearning.Internal;
using Cognex.Designer.DeepLearning.IDE.Internal.View;

namespace Cognex.Designer.DeepLearning.IDE.Internal
{
    [ExportContextMenuEntry(typeof(Resource), @"_Disconnect", CategorySet = "0New", OrderSet = 0)]
    [Shared]
    public class DLVDisconnectPinMenuItem : DisconnectPinMenuItem
    {
        /// <summary>
        /// Composition supplies the IDevEnvModeProvider, which is passed on to the base unchanged.
        /// </summary>
        [ImportingConstructor]
        public DLVDisconnectPinMenuItem(IDevEnvModeProvider modeProvider)
            : base(modeProvider) { }

        protected override bool InternalGetIsVisible(object subject)
        {
            return base.InternalGetIsVisible(subject);
        }

        protected override bool InternalGetIsEnabled(object subject)
        {
            return base.InternalGetIsEnabled(subject);
        }

    }
}
