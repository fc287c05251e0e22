using System.ComponentModel;

namespace uFdiDtm.DeviceUI.ViewModel
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged on the calling thread.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
