/*
 * Builds the list of compute devices a sub-task can use and keeps SelectedGpus as a text summary
 * of which entries are selected. InitializeGpus rebuilds the entries from the sub-task's
 * ComputeDevices: an "all" entry first, a no-GPU entry when no device exists, then one entry per
 * device. It then applies the selection parsed from an initial string and computes the summary.
 * Each entry's PropertyChanged calls UpdateSelectedGpus and raises Checkable, so toggling any
 * entry refreshes the summary. Selecting the "all" entry marks every entry as selected.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.Sequences;
using ViDi2;
using Cognex.Designer.DeepLearning.IDE.Properties;
using Cognex.ServiceLocator;

namespace Cognex.Designer.DeepLearning.IDE.Internal.View.ViewModel
{
    public class GpuListViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as an empty array so that Gpus, Checkable and UpdateSelectedGpus can be used
        /// before InitializeGpus runs.
        /// </summary>
        private GpuViewModel[] _gpus = new GpuViewModel[] { };
        private string _selectedGpus;
        public GpuListViewModel()
        { }
        public GpuViewModel[] Gpus
        {
            get { return _gpus; }
            private set
            {
                if (_gpus != value)
                {
                    _gpus = value;
                    OnPropertyChanged();
                }
            }
        }

        public string SelectedGpus
        {
            get { return _selectedGpus; }
            set
            {
                if (_selectedGpus != value)
                {
                    _selectedGpus = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool Checkable
        {
            get
            {
                // Returns false when the "all" entry is selected.
                if (Gpus.Any(g => g.Selected && g.Name == ViDi2.Helper.AllGPU))
                    return false;

                // Otherwise the result depends on the count of selected entries. For example, 0
                // selected gives true, 1 gives false and 2 gives true.
                return Gpus.Where(g => g.Selected).Count() != 1;
            }
        }

        internal void InitializeGpus(IDeepLearningSubTask subTask, string initialValue)
        {
            // When the sub-task or its Control is null, the current entries are kept, but the
            // initial selection is still applied to them below.
            if (subTask != null && subTask.Control != null)
            {
                foreach (GpuViewModel gvm in Gpus)
                {
                    // The old entries are unsubscribed so that they no longer drive updates after
                    // being replaced.
                    gvm.PropertyChanged -= Gpu_PropertyChanged;
                }

                var devices = subTask.Control.ComputeDevices;

                var gpus = new List<GpuViewModel>();

                var all = new GpuViewModel { ID = ViDi2.Helper.AllGPUId, Name = ViDi2.Helper.AllGPU, Selected = false };
                all.PropertyChanged += Gpu_PropertyChanged;
                gpus.Add(all);

                // With no devices, a no-GPU entry is added so the list offers more than the "all"
                // entry.
                if (devices.Count == 0)
                {
                    var cpu = new GpuViewModel { ID = ViDi2.Helper.NoGPUId, Name = ViDi2.Helper.NoGPU, Selected = false };
                    cpu.PropertyChanged += Gpu_PropertyChanged;

                    gpus.Add(cpu);
                }

                foreach (var ci in devices)
                {
                    var gvm = new GpuViewModel { ID = ci.Index, Name = ci.Name, Selected = false };
                    gvm.PropertyChanged += Gpu_PropertyChanged;
                    gpus.Add(gvm);
                }

                Gpus = gpus.ToArray();
            }

            var newSelection = ViDi2.Helper.ToDeviceList(initialValue);
            // An empty parsed selection selects every entry. Each change fires
            // Gpu_PropertyChanged, and selecting the "all" entry first selects the rest from
            // inside UpdateSelectedGpus.
            if (newSelection.Count == 0)
            {
                foreach (GpuViewModel gvm in Gpus)
                {
                    gvm.Selected = true;
                }
            }
            else
            {
                // Everything is cleared first, so only entries whose ID is in the parsed list end
                // up selected.
                foreach (GpuViewModel gvm in Gpus)
                {
                    gvm.Selected = false;
                }
                foreach (GpuViewModel gvm in Gpus.Where(g => newSelection.Contains(g.ID)))
                {
                    gvm.Selected = true;
                }
            }
            // Recomputes the summary once more, so SelectedGpus also matches the final state when
            // no flag changed.
            UpdateSelectedGpus();
        }

        private void Gpu_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateSelectedGpus();
            RaisePropertyChanged("Checkable");
        }

        public void UpdateSelectedGpus()
        {
            var builder = new StringBuilder();
            int selectedCount = 0;
            foreach (var gvm in Gpus)
            {
                if (gvm.Selected)
                {
                    if (builder.Length > 0)
                        builder.Append(',');

                    builder.Append(gvm.ID);
                    selectedCount++;
                }
            }

            // The summary is chosen in this order: a lone no-GPU selection, then the "all" entry,
            // then nothing selected. Otherwise the selected IDs are joined with commas, so IDs 0
            // and 2 give "0,2".
            if (selectedCount == 1 && Gpus.Any(g => g.Selected && g.ID == ViDi2.Helper.NoGPUId))
            {
                SelectedGpus = ViDi2.Helper.NoGPU;
            }
            else if (Gpus.Any(g => g.Name == ViDi2.Helper.AllGPU && g.Selected))
            {
                // Each flag that changes here re-enters UpdateSelectedGpus through
                // Gpu_PropertyChanged. This stops because Selected notifies only on a real change.
                foreach (var gpu in Gpus)
                {
                    gpu.Selected = true;
                }
                SelectedGpus = ViDi2.Helper.AllGPU;
            }
            else if (Gpus.Length != 0 && selectedCount == 0)
            {
                // Reached when entries exist but none is selected.
                SelectedGpus = Resources.UnavailableGPU;
            }
            else if (selectedCount == 0)
            {
                // Reached only when the list has no entries at all.
                SelectedGpus = ViDi2.Helper.NoGPU;
            }
            else
            {
                // The text is built from each entry's ID in list order, not from its Name.
                SelectedGpus = builder.ToString();
            }
        }

        /// <summary>
        /// Event signaled when a property value change occurs
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes PropertyChanged event. 
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises PropertyChanged with an explicit name. Gpu_PropertyChanged uses it for Checkable,
        /// whose value is computed and has no setter that could notify.
        /// </summary>
        private void RaisePropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }

    public class GpuViewModel : INotifyPropertyChanged
    {
        public int ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Identifies the "all" entry by comparing its Name, not its ID.
        /// </summary>
        public bool IsAll { get { return this.Name == ViDi2.Helper.AllGPU; } }

        private bool _selected;

        public bool Selected
        {
            get { return _selected; }
            set
            {
                // Notifying only on a real change is what ends the re-entrant updates in
                // GpuListViewModel.UpdateSelectedGpus.
                if (_selected != value)
                {
                    _selected = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Returns the ID, the same value that UpdateSelectedGpus writes into the summary string.
        /// </summary>
        public override string ToString()
        {
            return ID.ToString();
        }

        /// <summary>
        /// Event signaled when a property value change occurs
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes PropertyChanged event. 
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
