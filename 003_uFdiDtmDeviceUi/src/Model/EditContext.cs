/*
 * Keeps parameter values in two layers: edits made through the indexer sit over the committed
 * values. Commit folds the edits into the committed layer and Revert drops them. BeginCommit and
 * BeginRevert start that work as a Task, which is the IAsyncResult they return, and the matching
 * End call waits for it. One lock guards both dictionaries, and Changed is raised only after the
 * lock is released.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using uFdiDtm.DeviceUI.ViewModel;

namespace uFdiDtm.DeviceUI.Model
{
    /// <summary>
    /// Edited parameter values over the values last committed. Commit and revert run on a worker
    /// thread; every change raises Changed on the thread that made it.
    /// </summary>
    public class EditContext
    {
        private readonly object _Lock = new object();
        private readonly Dictionary<string, object> _Committed = new Dictionary<string, object>();
        /// <summary>
        /// A key here is an edit even when its value is null, so setting a parameter to null hides
        /// its committed value and makes HasChanges true.
        /// </summary>
        private readonly Dictionary<string, object> _Edited = new Dictionary<string, object>();
        private readonly DeviceUiHostViewModel _DeviceUiHostViewModel;

        public event Action Changed;

        public EditContext(DeviceUiHostViewModel deviceUiHostViewModel)
        {
            _DeviceUiHostViewModel = deviceUiHostViewModel;
        }

        public DeviceUiHostViewModel DeviceUiHostViewModel
        {
            get { return _DeviceUiHostViewModel; }
        }

        public bool HasChanges
        {
            get
            {
                lock (_Lock)
                {
                    return _Edited.Count > 0;
                }
            }
        }

        /// <summary>
        /// Gets the edited value, else the committed one, else null. Setting records an edit.
        /// </summary>
        public object this[string parameterName]
        {
            get
            {
                lock (_Lock)
                {
                    object value;
                    // Example: committed A=1 with edited A=2 gives 2; after Revert it gives 1; a
                    // name in neither layer gives null.
                    if (_Edited.TryGetValue(parameterName, out value) || _Committed.TryGetValue(parameterName, out value))
                    {
                        return value;
                    }
                    return null;
                }
            }
            set
            {
                lock (_Lock)
                {
                    _Edited[parameterName] = value;
                }
                // Raised on every set, even when the value is unchanged.
                OnChanged();
            }
        }

        public IAsyncResult BeginCommit(AsyncCallback callback, object state)
        {
            return Begin(Commit, callback, state);
        }

        public void EndCommit(IAsyncResult asyncResult)
        {
            End(asyncResult);
        }

        public IAsyncResult BeginRevert(AsyncCallback callback, object state)
        {
            return Begin(Revert, callback, state);
        }

        public void EndRevert(IAsyncResult asyncResult)
        {
            End(asyncResult);
        }

        private void Commit()
        {
            lock (_Lock)
            {
                foreach (KeyValuePair<string, object> edit in _Edited)
                {
                    _Committed[edit.Key] = edit.Value;
                }
                // Cleared only after copying and inside the same lock, so no reader sees an edit
                // missing from both layers.
                _Edited.Clear();
            }
            OnChanged();
        }

        private void Revert()
        {
            lock (_Lock)
            {
                _Edited.Clear();
            }
            OnChanged();
        }

        private void OnChanged()
        {
            // The local copy keeps a handler that another thread removes between the check and the
            // call from becoming a null call.
            Action handler = Changed;
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// Runs the work on the thread pool and calls back once it is done.
        /// </summary>
        private static IAsyncResult Begin(Action work, AsyncCallback callback, object state)
        {
            // state becomes the task's AsyncState, so the returned IAsyncResult carries it.
            // TaskScheduler.Default puts the work on the thread pool whatever scheduler the caller
            // runs under.
            Task task = Task.Factory.StartNew(s => work(), state, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
            if (callback != null)
            {
                // The callback gets the task itself, ready for EndCommit or EndRevert, and runs
                // whether the work succeeded or threw.
                task.ContinueWith(t => callback(t), TaskScheduler.Default);
            }
            return task;
        }

        /// <summary>
        /// Waits for the work and rethrows its exception, if any.
        /// </summary>
        private static void End(IAsyncResult asyncResult)
        {
            Task task = asyncResult as Task;
            if (task == null)
            {
                throw new ArgumentException("Not a result of this edit context.", "asyncResult");
            }
            // GetResult blocks until the task ends and rethrows the work's own exception rather
            // than an AggregateException.
            task.GetAwaiter().GetResult();
        }
    }
}
