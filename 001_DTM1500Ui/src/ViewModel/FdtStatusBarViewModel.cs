/*
 * Backs a status bar that shows communication state, data source, dataset state, user role, device
 * health and whether the active edit context has unsaved changes. Construction reads DtmInfo
 * through UpdateStatusBarInfo, which maps the DTM state onto communication and data-source updates
 * and then subscribes to the edit context manager. The four Update methods that take a value may
 * be called from any thread. Each does its work when already on the dispatcher thread; otherwise
 * it re-posts itself with BeginInvoke, so the properties they set change only on that thread.
 * Icons are BitmapImages loaded from pack URIs in the UI assembly's Resources folder.
 */
using System;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using uDTM.DataTypes; 
using uFdiDtm.DeviceUI.ViewModel;
using uFdiDtm.DeviceUI.Model;
using System.Windows;
using uDTM.Common;


namespace DTM1500.Ui.ViewModel
{
    public class FdtStatusBarViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Read by UpdateStatusBarInfo and again by UpdateDataSourceState for the Datasetunlocked
        /// case; cleared by Dispose.
        /// </summary>
        private DtmInfo _DtmInfo;
        private Dispatcher _Dispatcher;
        private EditContextManager _EditContextManager;
        /// <summary>
        /// Kept so OnEditContextChanged can query HasChanges and Dispose can detach the Changed
        /// handler.
        /// </summary>
        private EditContext _ActiveEditContext;
        private string _CommunicationStatus;
        private ImageSource _CommStatusIcon;
        private ImageSource _InstanceDataSetState;
        private ImageSource _DatasourceState;
        private string _DataSourceStatus;
        private string _DtmDatasetTooltip;
        private string _User;
        private ImageSource _DeviceHealth;
        private string _DeviceHealthTooltip;
        private ImageSource _ChangesInDevice;
        private ImageSource _DirectMode;

        /// <summary>
        /// Holds display text, not the raw status: UpdateCommunicationStatus stores Disconnected in
        /// place of NotConnected.
        /// </summary>
        public string CommunicationStatus
        {
            get { return _CommunicationStatus; }
            set
            {
                _CommunicationStatus = value;
                OnPropertyChanged("CommunicationStatus");
            }
        }

        public ImageSource CommStatusIcon
        {
            get { return _CommStatusIcon; }
            set
            {
                _CommStatusIcon = value;
                OnPropertyChanged("CommStatusIcon");
            }
        }

        public ImageSource InstanceDataSetState
        {
            get { return _InstanceDataSetState; }
            set
            {
                _InstanceDataSetState = value;
                OnPropertyChanged("InstanceDataSetState");
            }
        }

        public ImageSource DatasourceState
        {
            get { return _DatasourceState; }
            set
            {
                _DatasourceState = value;
                OnPropertyChanged("DatasourceState");
            }
        }

        public string DataSourceStatus
        {
            get { return _DataSourceStatus; }
            set
            {
                _DataSourceStatus = value;
                OnPropertyChanged("DataSourceStatus");
            }
        }

        public string DtmDataSetTooltip
        {
            get { return _DtmDatasetTooltip; }
            set
            {
                _DtmDatasetTooltip = value;
                OnPropertyChanged("DtmDataSetTooltip");
            }
        }

        /// <summary>
        /// The stored value differs from the assigned one: the level is mapped through GetUserLevel
        /// and prefixed, so assigning "operator" makes the getter return "User Role: Operator".
        /// </summary>
        public string User
        {
            get { return _User; }
            set
            {
                var userlevel = GetUserLevel(value);
                _User = string.Format("User Role: {0}", userlevel);
                OnPropertyChanged("User");
            }
        }

        /// <summary>
        /// UpdateDeviceStatus always sets this and DeviceHealthTooltip together.
        /// </summary>
        public ImageSource DeviceHealth
        {
            get { return _DeviceHealth; }
            set
            {
                _DeviceHealth = value;
                OnPropertyChanged("DeviceHealth");
            }
        }

        public string DeviceHealthTooltip
        {
            get { return _DeviceHealthTooltip; }
            set
            {
                _DeviceHealthTooltip = value;
                OnPropertyChanged("DeviceHealthTooltip");
            }
        }


        private Visibility _CommunicationInProgress = Visibility.Collapsed;
        public Visibility CommunicationInProgress
        {
            get { return _CommunicationInProgress; }
            set
            {
                // Assignments are dropped unless the status is currently Connected; e.g. setting
                // Visible while Disconnected leaves the field unchanged and raises no
                // notification.
                if (_CommunicationStatus == CommunicationStatusConst.Connected)
                {
                    _CommunicationInProgress = value;
                    OnPropertyChanged("CommunicationInProgress");
                }
            }
        }

        /// <summary>
        /// Within this class, assigned only by OnEditContextChanged and Dispose; null means the
        /// active context reports no changes.
        /// </summary>
        public ImageSource ChangesInDevice
        {
            get { return _ChangesInDevice; }
            set
            {
                _ChangesInDevice = value;
                OnPropertyChanged("ChangesInDevice");
            }
        }

        public ImageSource DirectMode
        {
            get { return _DirectMode; }
            set
            {
                _DirectMode = value;
                OnPropertyChanged("DirectMode");
            }
        }

        /// <summary>
        /// The dispatcher must be non-null, since every Update method calls CheckAccess on it.
        /// </summary>
        public FdtStatusBarViewModel(DtmInfo dtmInfo, Dispatcher dispatcher, EditContextManager editContextManager)
        {
            _DtmInfo = dtmInfo;
            _Dispatcher = dispatcher;
            _EditContextManager = editContextManager;
            // Reads _DtmInfo.StateMachine without a null check, so dtmInfo must be non-null here.
            UpdateStatusBarInfo();
        }

        /// <summary>
        /// Runs on the caller's thread; User is assigned directly, while the other updates marshal
        /// themselves to the dispatcher.
        /// </summary>
        public void UpdateStatusBarInfo()
        {
            // User changes only when the whole chain down to FDTUserInformation exists; otherwise
            // it keeps its earlier value, which is null on first construction.
            if (_DtmInfo != null && _DtmInfo.UserInfo != null && _DtmInfo.UserInfo.FDTUserInformation != null)
            {
                User = _DtmInfo.UserInfo.FDTUserInformation.UserLevel.ToString();
            }
            // The six open and close states of the FDT, XML and new-device-type variants are
            // treated as offline.
            switch(_DtmInfo.StateMachine)
                {
                case DTMState.FDT_ST_OPEN:
                case DTMState.XML_ST_OPEN:
                case DTMState.NEWDEVTYPE_ST_OPEN:
                case DTMState.FDT_ST_CLOSE:
                case DTMState.XML_ST_CLOSE:
                case DTMState.NEWDEVTYPE_ST_CLOSE:
                    UpdateCommunicationStatus(CommunicationStatusConst.NotConnected);
                    UpdateDataSourceState("Dataset");
                    break;
                // Only the communication status changes here; the data source keeps its earlier
                // value.
                case DTMState.DEV_ST_OPEN:
                    UpdateCommunicationStatus(CommunicationStatusConst.Standby);
                    break;

                // The only state that shows Connected together with the Device data source.
                case DTMState.ONLINE_ST_OPEN:
                    UpdateCommunicationStatus(CommunicationStatusConst.Connected);
                    UpdateDataSourceState("Device");
                    break;
                default:
                     UpdateCommunicationStatus(CommunicationStatusConst.NotConnected);
                     UpdateDataSourceState("Dataset");
                    break;
            }
            UpdateDtmDatasetState(_DtmInfo.DtmDataState);
            // Health always starts at code 0, which UpdateDeviceStatus shows as Intermediate.
            UpdateDeviceStatus(0);

            // Subscribed last; the handler only moves the Changed subscription and records the
            // context, and does not refresh ChangesInDevice itself.
            if (_EditContextManager != null)
            {
                _EditContextManager.ActiveEditContextChanged += ActiveEditContextChanged;
            }
        }

        private void ActiveEditContextChanged(EditContext oldContext, EditContext newContext)
        {
            if (oldContext != null)
            {
                oldContext.Changed -= OnEditContextChanged;
            }
            if (newContext != null)
            {
                newContext.Changed += OnEditContextChanged;
            }
            _ActiveEditContext = newContext;
        }

        private void OnEditContextChanged()
        {
            // Also covers a re-posted call that runs after Dispose has cleared the context,
            // returning before the dispatcher is touched.
            if (_ActiveEditContext == null)
            {
              return;
            }
            // CheckAccess is true only on the dispatcher's thread; elsewhere the method queues
            // itself with BeginInvoke and returns at once, so the icon changes asynchronously.
            if (_Dispatcher.CheckAccess())
            {
                // A context with changes shows the changed-by-user icon; one without clears the
                // image to null.
                ChangesInDevice = _ActiveEditContext.HasChanges ? new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/value is changed by user.ico")): null;
            }
            else
            {
                _Dispatcher.BeginInvoke(new InvokeDelegate(() =>
                {
                    OnEditContextChanged();
                }));
            }
        }

        public void UpdateCommunicationStatus(string status)
        {
            // A null or empty status is ignored, leaving every status field unchanged.
            if (string.IsNullOrEmpty(status))
            {
                return;
            }
            if (_Dispatcher.CheckAccess())
            {
                if (status != CommunicationStatusConst.Connected)
                {
                    // Collapsed before CommunicationStatus is replaced, because the
                    // CommunicationInProgress setter accepts values only while the status is still
                    // Connected.
                    CommunicationInProgress = Visibility.Collapsed;
                }
                // Only the text is renamed; GetCommStatusIcon still receives the original value.
                // NotConnected gives the text "Disconnected" with the Disconnected icon, while
                // Aborted stays "Aborted" with the DisconnectedDisturbed icon.
                CommunicationStatus = status == CommunicationStatusConst.NotConnected ? CommunicationStatusConst.Disconnected : status;
                CommStatusIcon = GetCommStatusIcon(status);
            }
            else
            {
                // The lambda captures status, so the re-posted call uses the same value.
                _Dispatcher.BeginInvoke(new InvokeDelegate(() =>
                {
                    UpdateCommunicationStatus(status);
                }));
            }
        }

        public void UpdateDtmDatasetState(string state)
        {
            if (_Dispatcher.CheckAccess())
            {
                // Any state other than DtmDataState.AllDataLoaded, including null, shows the
                // dataset-unequal icon; only a fully loaded dataset clears it.
                InstanceDataSetState = state != DtmDataState.AllDataLoaded ? new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/DataSetUnequalDevice.ico"))
                                                                           : null;
                // A null state has no matching case and yields "Initial Data".
                DtmDataSetTooltip = GetDtmDatasetString(state);
            }
            else
            {
                _Dispatcher.BeginInvoke(new InvokeDelegate(() =>
                {
                    UpdateDtmDatasetState(state);
                }));
            }
        }

        public void UpdateDataSourceState(string datasourceState)
        {
            if (string.IsNullOrEmpty(datasourceState))
            {
                return;
            }

            // Recognises four exact, case-sensitive values; any other non-empty string still
            // becomes DataSourceStatus but leaves the previous icon in place.
            if (_Dispatcher.CheckAccess())
            {
                DataSourceStatus = datasourceState;
                if (datasourceState.Equals("Dataset"))
                {
                    DatasourceState = new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/database.ico"));
                }
                else if (datasourceState.Equals("Datasetlocked"))
                {
                    DatasourceState = new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/Locked.ico"));
                }
                else if (datasourceState.Equals("Device"))
                {
                    DatasourceState = new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/device.ico"));
                }
                else if (datasourceState.Equals("Datasetunlocked"))
                {
					// Unlocked resolves to Device or Dataset from the current DTM state and
					// overwrites the "Datasetunlocked" text set above; e.g. in ONLINE_ST_OPEN it
					// shows "Device" with the device icon.
					if(_DtmInfo.StateMachine == DTMState.ONLINE_ST_OPEN)
					{
						DatasourceState = new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/device.ico"));
						DataSourceStatus = "Device";
					}
					else
					{
						DatasourceState = new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/database.ico"));
						DataSourceStatus = "Dataset";
					}
                }
            }
            else
            {
                _Dispatcher.BeginInvoke(new InvokeDelegate(() =>
                {
                    UpdateDataSourceState(datasourceState);
                }));
            }
        }

        public void UpdateDeviceStatus(int status)
        {
            if (_Dispatcher.CheckAccess())
            {
                // Code 0 and every value outside 1 to 5 share the passive diagnosis icon and
                // "Intermediate", so UpdateDeviceStatus(7) looks the same as
                // UpdateDeviceStatus(0).
                switch (status)
                {
                    case 0:
                        DeviceHealth = new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/device diagnosis passiv.ico"));
                        DeviceHealthTooltip = "Intermediate";
                        break;
                    case 1: //Failure
                        DeviceHealth = new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/device failure.ico"));
                        DeviceHealthTooltip = "Failure";
                        break;
                    case 2: //Check function
                        DeviceHealth = new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/device under test.ico"));
                        DeviceHealthTooltip = "Function Check";
                        break;
                    case 3: //Out of Specification
                        DeviceHealth = new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/device off specification.ico"));
                        DeviceHealthTooltip = "Out of Specification";
                        break;
                    case 4:  //Maintenance required
                        DeviceHealth = new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/device maintenance required.ico"));
                        DeviceHealthTooltip = "Maintenance Required";
                        break;
                    case 5:
                        DeviceHealth = new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/device ok.ico"));
                        DeviceHealthTooltip = "Good";
                        break;
                    default:
                        DeviceHealth = new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/device diagnosis passiv.ico"));
                        DeviceHealthTooltip = "Intermediate";
                        break;
                }
            }
            else
            {
                _Dispatcher.BeginInvoke(new InvokeDelegate(() =>
                {
                    UpdateDeviceStatus(status);
                }));
            }
        }

        /// <summary>
        /// Standby and InvalidDevice share the standby icon; NotConnected and unlisted statuses
        /// such as Disconnected or Disturbed fall to the Disconnected icon.
        /// </summary>
        private ImageSource GetCommStatusIcon(string status)
        {
            switch (status)
            {
                case CommunicationStatusConst.Connected:
                    return new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/Connected.ico"));
                case CommunicationStatusConst.NotConnected:
                    return new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/Disconnected.ico"));
                case CommunicationStatusConst.Aborted:
                    return new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/DisconnectedDisturbed.ico"));
                case CommunicationStatusConst.Standby:
                case CommunicationStatusConst.InvalidDevice:
                    return new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/Standby.ico"));
                default:
                    return new BitmapImage(new Uri("pack://application:,,,/DTM1500.Ui;component/Resources/Disconnected.ico"));
            }
        }

        /// <summary>
        /// Case-sensitive mapping to tooltip text; unknown values and null fall back to "Initial
        /// Data", the same text as "default".
        /// </summary>
        private string GetDtmDatasetString(string state)
        {
            switch (state)
            {
                case "default":
                    {
                        return "Initial Data";
                    }
                case "validModified":
                    {
                        return "Valid Modified";
                    }
                case "invalidModified":
                    {
                        return "Invalid Modified";
                    }
                case "allDataLoaded":
                    {
                        return "AllDataLoaded";
                    }
                case "zombie":
                    {
                        return "Zombie";
                    }
                default:
                    {
                        return "Initial Data";
                    }
            }
        }

        /// <summary>
        /// Unrecognised levels, including null and differently cased names, are shown as
        /// Administrator, the same as the exact "Administrator" value.
        /// </summary>
        private string GetUserLevel(string value)
        {
            switch (value)
            {
                case "planningEngineer":
                    {
                        return "Planning Engineer";
                    }
                case "operator":
                    {
                        return "Operator";
                    }
                case "observer":
                    {
                        return "Observer";
                    }
                case "maintenance":
                    {
                        return "Maintenance";
                    }
                case "Administrator":
                    {
                        return "Administrator";
                    }
                default:
                    {
                        return "Administrator";
                    }
            }

        }


        #region IDisposable Members
      
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Image properties are cleared through their setters, so bindings are notified before the
        /// references go; text properties such as CommunicationStatus and the tooltips are left as
        /// they are.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_EditContextManager != null)
                {
                    // Detaching here stops further context switches from reaching this instance.
                    _EditContextManager.ActiveEditContextChanged -= ActiveEditContextChanged;
                    _EditContextManager = null;
                }
                if (_ActiveEditContext != null)
                {
                    _ActiveEditContext.Changed -= OnEditContextChanged;
                    _ActiveEditContext = null;
                }
                CommStatusIcon = null; 
                ChangesInDevice = null;
                DirectMode = null;
                DeviceHealth = null;
                InstanceDataSetState = null;
                DatasourceState = null;                
                _DtmInfo = null;
                // The Update methods call CheckAccess on this field, so none of them may run after
                // Dispose.
                _Dispatcher = null;
            }
        }

        #endregion

    }

    /// <summary>
    /// String values compared with == and switch in this view model; NotConnected is an input value
    /// that the status bar displays as Disconnected.
    /// </summary>
    public class CommunicationStatusConst
    {
        public const string Connected          = "Connected";
        public const string Disconnected       = "Disconnected";
        public const string NotConnected       = "NotConnected";
        public const string Disturbed          = "Disturbed";
        public const string Standby            = "Standby";
        public const string Aborted            = "Aborted";
        public const string InvalidDevice       = "InvalidDevice";
    }

    public class DeviceHealthConst
    {
        public const string Failure             = "Failure";
        public const string Checkfunction       = "Check function";
        public const string Outofspecification  = "Out of specification";
        public const string Maintenancerequired = "Maintenance required";
        public const string Diagnosisactive     = "Diagnosis active";
        public const string Good                = "Good";
    }
}
