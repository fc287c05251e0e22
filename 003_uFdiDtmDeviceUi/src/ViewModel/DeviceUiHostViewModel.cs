namespace uFdiDtm.DeviceUI.ViewModel
{
    /// <summary>
    /// View model of the window that hosts a device UI.
    /// </summary>
    public class DeviceUiHostViewModel : ViewModelBase
    {
        private bool _IsShowProgressView;

        /// <summary>
        /// True while a long operation, such as a commit, runs.
        /// </summary>
        public bool IsShowProgressView
        {
            get { return _IsShowProgressView; }
            set
            {
                _IsShowProgressView = value;
                OnPropertyChanged("IsShowProgressView");
            }
        }
    }
}
