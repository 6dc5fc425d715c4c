/*
 * Declares the contracts shared by deep learning sub-tasks and blocks. A sub-task exposes its
 * runtime and training workspaces, streams, devices, mode and image inputs, and raises events when
 * the mode, training device or stream name changes. A block exposes the stream, tool and controls
 * it works on. The device and stream delegates pass the sub-task first, then the new value, then
 * the old one.
 */
using Cognex.Designer.Core;
using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.Designer.Sequences;
using Cognex.Designer.Sequences.Internal.Blocks;
using System.ComponentModel;
using ViDi2;
using ILicensable = ViDi2.ILicensable;

namespace Cognex.Designer.DeepLearning
{
   public interface IDeepLearningSubTask : IApplicationComponent, IProjectComponentContainer, IProjectComponent, INotifyPropertyChanged
   {
      string AddedFilename { get; }
      System.Collections.Generic.IEnumerable<DeepLearningBlockBase> ChildDeepLearningBlocks { get; }
      IControl Control { get; }
      IImage Image { get; }
      bool IsRemoving { get; }
      string StreamName { get; set; }
      string[] AvailableStreams { get; }
      /// <summary>
      /// Two mode properties are declared here. The interface itself gives no rule linking Mode and
      /// InternalMode, so implementations decide how they relate.
      /// </summary>
      DeepLearningMode InternalMode { get; set; }
      int[] SelectedGPUList { get; set; }
      DeepLearningMode Mode { get; set; }
      RuntimeDevice RuntimeDevice { get; }
      string RuntimeDeviceName { get; set; }
      ISample Sample { get; }
      IStream Stream { get; }
      TrainingDevice TrainingDevice { get; }
      string TrainingDeviceName { get; set; }
      string RuntimeWorkspacePath { get; }
      string TrainingWorkspaceArchivePath { get; }
      /// <summary>
      /// Runtime members use the ViDi2 types and training members use the ViDi2.Training types, so
      /// each stream and workspace has a separate property for each side.
      /// </summary>
      ViDi2.Training.IStream TrainingStream { get; }
      ViDi2.Training.IWorkspace TrainingWorkspace { get; }
      IWorkspace Workspace { get; }
      string WorkspaceName { get; }

      /// <summary>
      /// Handlers receive only the new mode. The previous mode is not passed, unlike the device and
      /// stream events.
      /// </summary>
      event ModeChangedEventHandler ModeChanged;
      event TrainingDeviceChanged TrainingDeviceChangedEvent;
      event StreamNameChanged StreamNameChangedEvent;

      void ChangeInputImageFromDatabase(string filename);
      DeepLearningBlockBase GetBlockByName(string name);
      InputsBlock GetInputsBlock();
      void SaveWorkspace();
      void UpdateRuntimeWorkspace();
      void ConnectImagePin(DeepLearningBlockBase block);
      string ImageFileFilters { get; }
      ViDi2.Training.UI.ViewModels.CdbFileHandler DatabaseFileHandler { get; }
      void Execute();
      ViewUpdater ViewUpdater { get; }
      PinCollection Inputs { get; }
      void CloneStream();
      void AddEmptyStream();
      void RemoveStream();
      void RenameStream(string newName);
   }

   public interface IDeepLearningBlockBase
   {
      IStream Stream { get; }
      ViDi2.Training.IStream TrainingStream { get; }
      ITool Tool { get; }
      ViDi2.Training.ITool TrainingTool { get; }
      ViDi2.Training.IControl TrainingControl { get; }
      ViDi2.Runtime.IControl RuntimeControl { get; }
      IWorkspace Workspace { get; }
      ISample Sample { get; }
      /// <summary>
      /// Unlike the other members of this interface, this is an action rather than a getter.
      /// </summary>
      void InitializeTool();
   }

   /// <summary>
   /// A single-member contract for anything that can hand out its current sample.
   /// </summary>
   public interface ISampleProvider
   {
      ISample Sample { get; }
   }

   public delegate void ModeChangedEventHandler(DeepLearningMode newMode);

   /// <summary>
   /// The new device comes before the old one in the argument order.
   /// </summary>
   public delegate void TrainingDeviceChanged(IDeepLearningSubTask subTask, TrainingDevice newTrainingDevice, TrainingDevice oldDevice);

   /// <summary>
   /// Same order as the device delegate: sub-task, then the new stream name, then the old one.
   /// </summary>
   public delegate void StreamNameChanged(IDeepLearningSubTask subTask, string newStream, string oldStream);
}
