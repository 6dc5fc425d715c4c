/*
 * Runs a background pass over a deep learning sub-task's training database and reports it through
 * the IToolPillObservable progress and status members. StartUpdateView runs DoUpdateView on a
 * task: first each listed image is fed through the sub-task in Tweaking mode, then each child
 * block's training tool processes the database and its results are updated, while Progress points
 * at the active tool's progress. Errors caught inside the run are stored in LastErrorMessage and
 * rethrown by Wait once the task finishes. Interrupt cancels through the shared token source and
 * replaces it so later runs start fresh.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cognex.Designer.DeepLearning.Properties;
using ViDi2;
using ViDi2.Training;
using IProgress = ViDi2.Training.IProgress;
using Exception = System.Exception;

namespace Cognex.Designer.DeepLearning
{

    public class ViewUpdater : IToolPillObservable
    {
        protected class ViewUpdaterProgress : IProgress
        {
            #region IProgress Members

            public event PropertyChangedEventHandler PropertyChanged;

            string _description;
            public string Description
            {
                get { return _description; }
                set { _description = value; this.RaisePropertyChanged("Description"); }
            }
            TimeSpan _eta;
            public TimeSpan ETA
            {
                get { return _eta; }
                // The ETA setter also raises FuzzyETA so any text bound to it refreshes.
                set { _eta = value; this.RaisePropertyChanged("ETA"); this.RaisePropertyChanged("FuzzyETA"); }
            }
            double _value;
            public double Value
            {
                get { return _value; }
                set { _value = value; this.RaisePropertyChanged("Value"); }
            }

            /// <summary>
            /// Example: 90 minutes gives TotalHours 1.5, shown as 1 hour; 2 min 5 s shows 2
            /// minutes; 45 s shows 45 seconds. TimeSpan.MaxValue means no estimate yet.
            /// </summary>
            public string FuzzyETA
            {
                get
                {
                    var eta = this.ETA;
                    if (eta == TimeSpan.MaxValue)
                        return Resources.EstimatingTimeRemaining;
                    var strLeft = Resources._01Remaining;
                    if (eta.TotalHours >= 1)
                        return string.Format(strLeft, (int)eta.TotalHours, (int)eta.TotalHours != 1 ? Resources.Hours : Resources.Hour);
                    if (eta.Minutes > 0)
                        return string.Format(strLeft, eta.Minutes, eta.Minutes != 1 ? Resources.Minutes : Resources.Minute);
                    return string.Format(strLeft, eta.Seconds, eta.Seconds != 1 ? Resources.Seconds : Resources.Second);
                }
            }

            public void RaisePropertyChanged(string prop)
            {
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }

            #endregion
        }

        /// <summary>
        /// Setting these properties raises no PropertyChanged, so changes are announced only by the
        /// outer RaisePropertyChanged("Status") calls.
        /// </summary>
        protected class ViewUpdaterStatus : IStatus
        {
            public ViewUpdaterStatus()
            {
                IsBusy = false;
                IsReady = false;
            }

            public bool IsBusy { get; set; }

            public bool IsReady { get; set; }

            public bool NeedsTraining { get; set; }

            public string LastErrorMessage { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        protected IDeepLearningSubTask _subTask;

        protected ViewUpdaterProgress _viewUpdaterProgress = new ViewUpdaterProgress();
        protected ViewUpdaterStatus _status = new ViewUpdaterStatus();

        public ViewUpdater(IDeepLearningSubTask subTask)
        {
            _subTask = subTask;
            // _progress starts on the local progress object; DoUpdateView swaps it to each tool's
            // progress and restores it at the end.
            _progress = _viewUpdaterProgress;
        }
        IProgress _progress;


        protected CancellationTokenSource source = new CancellationTokenSource();

        protected void DoUpdateView(string filter)
        {
            // Restored in finally, because the image loop forces Tweaking mode.
            var savedMode = _subTask.InternalMode;
            try
            {
                // A null filter becomes an empty string before List and Process receive it.
                if (filter == null)
                    filter = "";
                _status.IsBusy = true;
                _status.IsReady = true;
                _viewUpdaterProgress.Value = 0;
                _viewUpdaterProgress.ETA = TimeSpan.MaxValue;
                RaisePropertyChanged("Status");

                var startTime = DateTime.Now;
                foreach (var view in _subTask.TrainingStream.Database.List(filter, "", true))
                {
                    // Cancellation is checked only between images, so the current image always
                    // finishes.
                    if (source.Token.IsCancellationRequested)
                        break;
                    _viewUpdaterProgress.Description = Resources.UpdatingViewOnImage + view.Filename;
                    _subTask.ChangeInputImageFromDatabase(view.Filename);

                    _subTask.InternalMode = DeepLearningMode.Tweaking;

                    RaisePropertyChanged("Progress");
                    try
                    {
                        // A failure on one image is recorded and the loop moves to the next image;
                        // only the latest message survives.
                        RunImageThroughTools();
                    }
                    catch (Exception e)
                    {
                        _status.LastErrorMessage = e.Message;
                    }

                    // Each image adds 1/count, with the list fetched again for the count. Example:
                    // 4 images give 0.25, 0.5 and so on; ETA is elapsed/Value minus elapsed, so 10
                    // s elapsed at 0.25 gives 40 − 10 = 30 s left.
                    _viewUpdaterProgress.Value += 1.0 / _subTask.TrainingStream.Database.List(filter, "", true).Count;
                    _viewUpdaterProgress.ETA = TimeSpan.FromSeconds((DateTime.Now - startTime).TotalSeconds / _viewUpdaterProgress.Value - (DateTime.Now - startTime).TotalSeconds);
                }
                // Timing and progress restart for the tool phase.
                startTime = DateTime.Now;
                _viewUpdaterProgress.Value = 0;
                _viewUpdaterProgress.ETA = TimeSpan.MaxValue;
                foreach (var block in _subTask.ChildDeepLearningBlocks)
                {
                    if (source.Token.IsCancellationRequested)
                        break;

                    if (block.TrainingTool is null)
                    {
                        // Throwing skips the remaining blocks; the outer catch stores the message.
                        throw new InvalidArgumentException("Training tool is null");
                    }

                    // The Progress setter raises PropertyChanged, so observers follow this tool's
                    // progress.
                    Progress = block.TrainingTool.Progress;
                    block.TrainingTool.Database.Process(filter, true, _subTask.SelectedGPUList.ToList());
                    // Processing must finish before the marking for the sub-task's added image is
                    // read.
                    block.TrainingTool.Wait();

                    block.UpdateResults(_subTask.Image, block.TrainingTool.Database.GetMarking(_subTask.AddedFilename));
                }
            }
            catch (Exception ex)
            {
                _status.LastErrorMessage = ex.Message;
            }
            finally
            {
                // Runs on success, error or cancellation: clears the flags, restores the mode and
                // the local progress, then announces Status.
                _status.IsBusy = false;
                _status.IsReady = false;
                _viewUpdaterProgress.Value = 0;
                _subTask.InternalMode = savedMode;
                Progress = _viewUpdaterProgress;
                RaisePropertyChanged("Status");
            }
        }

        protected void RaisePropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        #region IToolPillObservable Members

        public event PropertyChangedEventHandler PropertyChanged;
        public string Name => Resources.Database;
        public IProgress Progress { get => _progress; private set { _progress = value; RaisePropertyChanged("Progress"); } }
        public ViDi2.Training.IStatus Status => _status;
        public string TypeStr => "ViewUpdater";
        public IDatabase Database => _subTask.TrainingStream?.Database;

        #endregion

        Task task;
        public virtual void StartUpdateView(string viewFilter)
        {
            // The token passed to StartNew stops a task cancelled before it starts from ever
            // running DoUpdateView. Calling again overwrites task, so Wait observes only the
            // latest run.
            task = Task.Factory.StartNew(() =>
            {
                DoUpdateView(viewFilter);
            }, source.Token);
        }
        protected virtual void RunImageThroughTools()
        {
            _subTask.Execute();
        }

        public void Interrupt()
        {
            try
            {
                source.Cancel();
                Wait();
            }
            finally
            {
                // Disposed and replaced even if Wait throws, so the next StartUpdateView gets an
                // uncancelled token.
                source.Dispose();
                source = new CancellationTokenSource();
            }
        }

        public void Wait()
        {
            // Exceptions that escaped DoUpdateView come out of task.Wait; errors it caught come
            // back through LastErrorMessage, which is cleared once thrown so a second Wait does
            // not repeat it.
            task?.Wait();
            if (_status?.LastErrorMessage != null)
            {
                var msg = _status.LastErrorMessage;
                _status.LastErrorMessage = null;
                throw new Exception(msg);
            }
        }

        public bool Wait(TimeSpan time)
        {
            // True when there is no task or it finished within time; a stored error is thrown even
            // when the wait timed out.
            var res = task == null || task.Wait(time);
            if (_status?.LastErrorMessage != null)
            {
                var msg = _status.LastErrorMessage;
                _status.LastErrorMessage = null;
                throw new Exception(msg);
            }
            return res;
        }
    }
}
