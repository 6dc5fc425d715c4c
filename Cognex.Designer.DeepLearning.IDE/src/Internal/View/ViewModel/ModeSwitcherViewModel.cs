/*
 * Drives mode switching for a deep learning sub task: one command moves the sub task to its next
 * mode and another opens the sub task's database editor. Both commands are enabled only when the
 * environment is in program mode and the sub task's InternalMode is not Invalid, and both
 * conditions are read fresh from the service locator on each check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cognex.Designer.Core.ObjectModel;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.UI.Utils;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.IDE.Internal.Document;
using Cognex.ServiceLocator;

namespace Cognex.Designer.DeepLearning.IDE.Internal.View.ViewModel
{
    public class ModeSwitcherViewModel
    {
        /// <param name="model"></param>
        public ModeSwitcherViewModel(IDeepLearningSubTask model)
        {
            this.Model = model;
        }

        public IDeepLearningSubTask Model { get; }

        /// <summary>
        /// Each read returns a new RelayCommand that wraps the same action and check.
        /// </summary>
        public RelayCommand ChangeModeCommand
        {
            get
            {
                return new RelayCommand(x => DoChangeMode(), y => CanSwitchMode());
            }
        }

        public RelayCommand OpenDatabaseCommand
        {
            get
            {
                return new RelayCommand(x => DoOpenDatabase(), y => CanSwitchMode());
            }
        }

        private void DoChangeMode()
        {
            // Steps to the next enum value, wrapping to the first, and skips Invalid and Tweaking
            // (which only the sub task itself enters); e.g. from Record the next mode is Train.
            List<DeepLearningMode> modes = ((DeepLearningMode[])Enum.GetValues(typeof(DeepLearningMode))).ToList();
            // If the current mode is not in the list, IndexOf gives -1 and the first increment
            // lands on the first enum value.
            int index = modes.IndexOf(Model.Mode);
            DeepLearningMode newMode;
            do
            {
                 newMode = index == (modes.Count - 1) ? modes[0] : modes[++index];
            } while (newMode == DeepLearningMode.Invalid || newMode == DeepLearningMode.Tweaking);

            Model.Mode = newMode;
        }

        private void DoOpenDatabase()
        {
            IDocumentManager documentManager = Locator.Current.GetInstance<IDocumentManager>();
            // Asks the document manager for the editor at the database path of this sub task.
            documentManager.GetEditor(Model, DeepLearningBlockDocumentProvider.DatabasePath, true);
        }

        private bool CanSwitchMode()
        {
            bool isProgram = Locator.Current.GetInstance<IDevEnvModeProvider>().Mode == DevEnvMode.Program;
            bool hasValidMode = Model.InternalMode != DeepLearningMode.Invalid;
            return isProgram && hasValidMode;
        }
    }
}
