/*
 * Commits the pending edits of whichever edit context the EditContextManager reports as active,
 * exposed as a WPF ICommand. The constructor subscribes to the manager's active-context event.
 * Each switch moves the Changed subscription from the old context to the new one and raises
 * CanExecuteChanged, so bound controls re-query CanExecute whenever the context or its changes
 * differ. Execute shows the host's progress view, starts an asynchronous commit and hides the view
 * when the commit ends or fails to start.
 */
using System;
using System.Windows.Input;
using uDTMBase.Common;
using uFdiDtm.DeviceUI.Model;
using System.Windows.Threading;

namespace DTM1500.Ui.ViewModel.Commands
{
    class ApplyCommand : ICommand, IDisposable
    {
        private EditContextManager editContextManager;
        Dispatcher dispatcher;
        /// <summary>
        /// Null until ActiveEditContextChanged first runs, which keeps CanExecute false and makes
        /// Execute log an error and return.
        /// </summary>
        private EditContext _activeEditContext;
        private ILogger _Log;

        public event EventHandler CanExecuteChanged;

        public ApplyCommand(Dispatcher dispatcher, EditContextManager editContextManager, ILogger log)
        {
            this.editContextManager = editContextManager;
            // The manager's event now holds a reference to this command, so Dispose is needed to
            // detach it.
            this.editContextManager.ActiveEditContextChanged += ActiveEditContextChanged;
            this.dispatcher = dispatcher;
            _Log = log;
        }

        private void ActiveEditContextChanged(EditContext oldContext, EditContext newContext)
        {
            _Log.Info("ApplyCommand (+) ActiveEditContextChanged");
            if (oldContext != null)
            {
                oldContext.Changed -= EditContextChanged;
            }
            if (newContext != null)
            {
                newContext.Changed += EditContextChanged;
            }
            _activeEditContext = newContext;
            RaiseCanExecuteChanged();
            _Log.Info("ApplyCommand (+) CanExecute");
        }

        public bool CanExecute(object parameter)
        {
            return (_activeEditContext != null && _activeEditContext.HasChanges);
        }

        private void EditContextChanged()
        {
            RaiseCanExecuteChanged();
        }

        private void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                // Invoke blocks the raising thread until the handlers have run on the dispatcher
                // thread, so Changed events raised on worker threads still notify bound controls
                // on their own thread.
                dispatcher.Invoke(new Action(() =>
                {
                    // Checked again because every handler may have been removed between the outer
                    // check and the dispatched call.
                    if (CanExecuteChanged != null)
                    {
                        CanExecuteChanged(this, new EventArgs());
                    }
                }));
            }
        }

        public void Execute(object parameter)
        {
            _Log.Info("ApplyCommand (+) Execute");

            if (_activeEditContext == null)
            {
                _Log.Error("ApplyCommand::Execute:not able to load editContext manager.EditContextManager is null");
                return;
            }
            EditContext editContext = _activeEditContext;

            // Stays visible until the callback's finally block or the catch below resets it.
            editContext.DeviceUiHostViewModel.IsShowProgressView = true;

            try
            {
                editContext.BeginCommit((asyncResult) =>
                    {
                        try
                        {
                            // Ends the commit on the context it started on, even if the active
                            // context has changed since.
                            editContext.EndCommit(asyncResult);
                        }
                        catch (Exception ex)
                        {
                            // EndCommit failures are logged here and not rethrown, so they never
                            // leave the callback.
                            _Log.Exception("ApplyCommand::Execute:not able to load editContext manager.EditContextManager is null {ex.Message}", ex);
                        }
                        finally
                        {
                            editContext.DeviceUiHostViewModel.IsShowProgressView = false;
                        }

                    }, null);
            }
            catch (Exception ex)
            {
                // Reached when BeginCommit itself throws, so the view is reset here rather than
                // relying on the callback.
                _Log.Error(string.Format("ApplyCommand::Execute:EditContext's BeginCommit is failed \n {0}", ex.ToString()));
                editContext.DeviceUiHostViewModel.IsShowProgressView = false;
            }
            _Log.Info("ApplyCommand (-)  Execute");
        }

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // The null checks let Dispose run twice: the second call finds both fields cleared and
            // does nothing.
            if (disposing)
            {
                if (editContextManager != null)
                {
                    editContextManager.ActiveEditContextChanged -= ActiveEditContextChanged;
                    editContextManager = null;
                }
                if (_activeEditContext != null)
                {
                    // Only the current context is still attached; earlier ones were detached as
                    // each switch happened.
                    _activeEditContext.Changed -= EditContextChanged;
                    _activeEditContext = null;
                }

            }
        }

        #endregion
    }
}
