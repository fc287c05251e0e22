using System;
using System.Windows.Input;
using System.Windows.Threading;
using DTM1500.Ui.ViewModel.Commands;
using uDTM.Common;
using uDTMBase.Common;
using uFdiDtm.DeviceUI.Model;

namespace DTM1500.Ui.ViewModel
{
    /// <summary>
    /// What a DTM's view binds: the status bar and the Apply and Revert commands.
    /// </summary>
    public class DtmUiViewModel : IDisposable
    {
        private readonly FdtStatusBarViewModel _StatusBar;
        private readonly ApplyCommand _ApplyCommand;
        private readonly RevertCommand _RevertCommand;

        /// <summary>
        /// editContextManager must not be null. Create this before setting its ActiveEditContext.
        /// </summary>
        public DtmUiViewModel(Dispatcher dispatcher, DtmInfo dtmInfo, EditContextManager editContextManager, ILogger log)
        {
            _StatusBar = new FdtStatusBarViewModel(dtmInfo, dispatcher, editContextManager);
            _ApplyCommand = new ApplyCommand(dispatcher, editContextManager, log);
            _RevertCommand = new RevertCommand(dispatcher, editContextManager, log);
        }

        public FdtStatusBarViewModel StatusBar
        {
            get { return _StatusBar; }
        }

        public ICommand ApplyCommand
        {
            get { return _ApplyCommand; }
        }

        public ICommand RevertCommand
        {
            get { return _RevertCommand; }
        }

        public void Dispose()
        {
            _StatusBar.Dispose();
            _ApplyCommand.Dispose();
            _RevertCommand.Dispose();
        }
    }
}
