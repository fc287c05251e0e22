/*
 * Discards the pending edits of the active edit context, exposed as a WPF ICommand that mirrors
 * ApplyCommand but calls BeginRevert and EndRevert. Enabling follows the manager's active-context
 * event and that context's Changed event, both re-raised as CanExecuteChanged on the dispatcher
 * thread. CanExecute is true only while an active context exists and reports changes. Execute
 * shows the progress view for the duration of the asynchronous revert and hides it when the revert
 * completes or cannot start.
 */
using System;
using System.Windows.Input;
using uDTMBase.Common;
using uFdiDtm.DeviceUI.Model;
using System.Windows.Threading;
namespace DTM1500.Ui.ViewModel.Commands
{
    class RevertCommand : ICommand, IDisposable
    {
        private EditContextManager editContextManager;
        private Dispatcher dispatcher;
        /// <summary>
        /// Null until the manager first reports a context; while null, CanExecute is false and
        /// Execute returns after logging.
        /// </summary>
        private EditContext _activeEditContext;
        private ILogger _Log;

        public event EventHandler CanExecuteChanged;

        public RevertCommand(Dispatcher dispatcher, EditContextManager editContextManager, ILogger log)
        {
            this.editContextManager = editContextManager;
            // This subscription keeps the command referenced by the manager until Dispose removes
            // it.
            this.editContextManager.ActiveEditContextChanged += ActiveEditContextChanged;
            this.dispatcher = dispatcher;
            _Log = log;
        }

        private void ActiveEditContextChanged(EditContext oldContext, EditContext newContext)
        {
            _Log.Info("RevertCommand (+) ActiveEditContextChanged");
            if (oldContext != null)
            {
                oldContext.Changed -= EditContextChanged;
            }
            if (newContext != null)
            {
                newContext.Changed += EditContextChanged;
            }
            // Stored after the Changed handlers are moved, so the CanExecute query raised next
            // already sees the new context.
            _activeEditContext = newContext;
            RaiseCanExecuteChanged();
            _Log.Info("RevertCommand (-) ActiveEditContextChanged");

        }

        private void EditContextChanged()
        {
            RaiseCanExecuteChanged();
        }

        private void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                // A synchronous Invoke: the calling thread waits until handlers finish on the UI
                // thread.
                dispatcher.Invoke(new Action(() =>
                {
                    // Repeated because the last handler can be detached before the queued call
                    // runs.
                    if (CanExecuteChanged != null)
                    {
                        CanExecuteChanged(this, new EventArgs());
                    }
                }));
            }
        }

        public bool CanExecute(object parameter)
        {
            return (_activeEditContext != null && _activeEditContext.HasChanges);
        }

        public void Execute(object parameter)
        {
            _Log.Info("RevertCommand (+) Execute");

            if (_activeEditContext == null)
            {
                _Log.Error("RevertCommand::Execute:not able to load editContext manager.EditContextManager is null");
                return;
            }
            EditContext editContext = _activeEditContext;
            // Reset either in the callback's finally block or in the catch below if the revert
            // cannot start.
            editContext.DeviceUiHostViewModel.IsShowProgressView = true;
            try
            {
                editContext.BeginRevert((asyncResult) =>
                {
                    try
                    {
                        // Ends the revert on the context it started on, even if the active
                        // context has changed since.
                        editContext.EndRevert(asyncResult);
                    }
                    catch (Exception ex)
                    {
                        // EndRevert failures are only logged, so nothing propagates out of the
                        // callback.
                        _Log.Exception("RevertCommand::Execute:not able to load editContext manager.EditContextManager is null {ex.Message}", ex);
                    }
                    finally
                    {
                        editContext.DeviceUiHostViewModel.IsShowProgressView = false;
                    }

                }, null);
            }
            catch (Exception ex)
            {
                // Runs when BeginRevert throws synchronously, so the progress view is hidden here
                // instead of in the callback.
                _Log.Error(string.Format("RevertCommand::Execute:EditContext's BeginRevert is failed \n {0}", ex.ToString()));
                editContext.DeviceUiHostViewModel.IsShowProgressView = false;

            }

            _Log.Info("RevertCommand (-) Execute");

        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Safe to call again: cleared fields make a second call a no-op.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (editContextManager != null)
                {
                    editContextManager.ActiveEditContextChanged -= ActiveEditContextChanged;
                    editContextManager = null;
                }
                if (_activeEditContext != null)
                {
                    // Earlier contexts were detached at each switch, so only the current one needs
                    // removing here.
                    _activeEditContext.Changed -= EditContextChanged;
                    _activeEditContext = null;
                }

            }
        }

        #endregion
    }
}
