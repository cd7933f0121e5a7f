/*
 * Backs the application menu. It exposes commands and bindable flags for path maps, tamper
 * detection, video, restore and exit, and turns each command into events on the shared Pritara
 * event manager or into calls to callbacks supplied by the owner. Path-map and video flags are
 * read live from the assigned AlgorithmLayer, so they stay false until it is set. Confirmation
 * dialogs are raised as GlobalButtonDialogEvent, and their button commands close the dialog by
 * firing a second event with Show = false. Tamper state arrives only through TamperSettingEvent,
 * while the menu asks the owner to change it through a callback.
 */
using System;
using System.Windows.Input;
using JaldeRix.Commands;
using UniversalModel;
using VelriBex;
using EVRONO.Windows;

namespace EVRONO
{
    /// <summary>
    /// MenuViewModel produces the ViewModel for the menu of the EVRONO.
    /// </summary>
    public class MenuViewModel : ViewModelBase
    {
        /// <summary>
        /// Receives the new polling state when path-map polling changes here or a new algorithm
        /// layer is assigned; null is allowed and skipped.
        /// </summary>
        private Action<bool> showPathMapsCallBack;
        /// <summary>
        /// Invoked only after the device reports a successful path-map reset; null is allowed and
        /// skipped.
        /// </summary>
        private Action resetPathMapsCallBack;
        /// <summary>
        /// Holds the last tamper state reported by TamperSettingEvent; TamperDetectionExecute
        /// requests its inverse.
        /// </summary>
        private bool isTamperDetectionEnabled;

        /// <summary>
        /// Constructs a MenusViewModel with a callback to update the path maps
        /// </summary>
        /// <param name="showPathMaps">Callback used to update the path maps.</param>
        /// <param name="resetPathMaps">Callback used to reset people path counts.</param>
        public MenuViewModel(Action<bool> showPathMaps, Action resetPathMaps, Action<bool> showTamperDetection)
        {
            showPathMapsCallBack = showPathMaps;
            resetPathMapsCallBack = resetPathMaps;
            showTamperDetectionCallBack = showTamperDetection;
            Restore = new DelegateCommand(RestoreExecute, (object o) => true);
            // Executable only once an algorithm layer with path-map support is present.
            ResetPathMap = new DelegateCommand(ResetPathMapExecute, ResetPathMapCanExecute);
            // Handed to the error dialog as its retry handler, so a failed reset runs again
            // without another confirmation.
            RetryResetPathMapOnCounter = new DelegateCommand((object o) =>
            {
                ResetPathMapOnCounter();
            }, (object o) => true);
            Video = new DelegateCommand(ExecuteShowVideo, CanExecuteShowVideo);
            TamperDetection = new DelegateCommand(TamperDetectionExecute, (object o) => true);
            ExitTool = new DelegateCommand(ExecuteExitApp, (object o) => true);

            // Each incoming tamper setting overwrites both flags. The enabled setter raises its
            // own notification, but the supported flag has a private auto-setter and needs the
            // explicit one.
            PritaraEventManager.GetInstance().HandleEvent<TamperSettingEvent>((TamperSettingEvent payload) =>
            {
                IsTamperDetectionEnabled = payload.Enable;
                IsTamperDetectionSupported = payload.Available;
                NotifyPropertyChanged("IsTamperDetectionSupported");
            });

            // Any dialog being shown closes the menu options pop-up; events that hide a dialog are
            // ignored.
            PritaraEventManager.GetInstance().HandleEvent<GlobalButtonDialogEvent>((GlobalButtonDialogEvent payload) =>
            {
                if (payload.Show == true)
                    ShowMenuOptions = false;
            });
        }

        public ICommand InstallationSettings { get; set; }
        public ICommand Backup { get; set; }
        public ICommand Restore { get; set; }
        public ICommand Tuning { get; set; }
        public ICommand TamperDetection { get; set; }
        public ICommand Video { get; set; }
        public ICommand Warnings { get; set; }
        public ICommand ResetPathMap { get; set; }
        public ICommand Help { get; set; }
        public ICommand ExitTool { get; set; }

        private bool showMenu = false;
        public bool ShowMenu
        {
            get { return showMenu; }
            set { showMenu = value; NotifyPropertyChanged("ShowMenu"); }
        }

        private bool showMenuOptions = false;
        /// <summary>
        /// Cleared after a path-map, reset, video or exit choice, when the tamper state changes,
        /// and whenever a dialog opens, so the options pop-up closes.
        /// </summary>
        public bool ShowMenuOptions
        {
            get { return showMenuOptions; }
            set { showMenuOptions = value; NotifyPropertyChanged("ShowMenuOptions"); }
        }

        #region PathMap

        public bool IsPathMapSupported
        {
            get
            {
                // False until AlgorithmLayer is assigned.
                return AlgorithmLayer != null && AlgorithmLayer.DeviceModel.IsPathMapSupported == true;
            }
        }

        public bool IsPathMapEnabled
        {
            get
            {
                // True only when the device supports path maps and its path-map model is polling;
                // otherwise false, including before a layer is set.
                bool isPathMapEnabled = AlgorithmLayer != null && 
                    AlgorithmLayer.DeviceModel.IsPathMapSupported == true && 
                    AlgorithmLayer.DeviceModel.PathMapModel.PollingEnabled == true;
                return isPathMapEnabled;
            }
            set
            {
                // Writes only when the value differs, so the owner callback fires only on an
                // actual change. Example: polling is already true and true is set, so nothing is
                // written and no callback runs. With no layer or no support the write is dropped,
                // but the options pop-up still closes.
                if (AlgorithmLayer != null && AlgorithmLayer.DeviceModel.IsPathMapSupported == true && AlgorithmLayer.DeviceModel.PathMapModel.PollingEnabled != value)
                {
                    AlgorithmLayer.DeviceModel.PathMapModel.PollingEnabled = value;
                    if (showPathMapsCallBack != null)
                        showPathMapsCallBack(value);
                }
                ShowMenuOptions = false;
            }
        }
        #endregion
        #region Tamper Detection

        public bool IsTamperDetectionSupported { get; private set; }

        public bool IsTamperDetectionEnabled 
        { 
            get
            {
                return isTamperDetectionEnabled;
            }
            // The setter is private, so only TamperSettingEvent changes this value; it also closes
            // the options pop-up.
            private set
            {
                isTamperDetectionEnabled = value;
                ShowMenuOptions = false;
                NotifyPropertyChanged("IsTamperDetectionEnabled");
            }
        }
        #endregion
        #region Video

        public bool VideoEnabled 
        { 
            get
            {
                // False until AlgorithmLayer is assigned.
                return AlgorithmLayer != null && AlgorithmLayer.DeviceModel.IsVideoSupported;
            }
        }

        private UniversalModel.PeopleCounterAlgorithmLayer algorithmLayer = null;

        internal UniversalModel.PeopleCounterAlgorithmLayer AlgorithmLayer
        {
            get { return algorithmLayer; }
            set 
            { 
                // Expects a non-null layer, because its DeviceModel is read at once when the
                // path-map callback is present. The owner is sent the current polling state, or
                // false when path maps are unsupported, and the dependent bindings are then
                // refreshed.
                algorithmLayer = value;
                if (showPathMapsCallBack != null)
                    showPathMapsCallBack(algorithmLayer.DeviceModel.IsPathMapSupported == true ? algorithmLayer.DeviceModel.PathMapModel.PollingEnabled : false);
                NotifyPropertyChanged("IsPathMapSupported");
                NotifyPropertyChanged("IsPathMapEnabled");
                NotifyPropertyChanged("VideoEnabled");
                ResetPathMap.CanExecute(null);
            }
        }

        #endregion

        private ICommand RetryResetPathMapOnCounter { get; set; }

        #region Actions

        private void RestoreExecute(object obj)
        {
            PritaraEventManager.GetInstance().FireEvent<ShowDialogEvent>(new ShowDialogEvent()
                {
                    Show = true,
                    DialogType = typeof(RestoreViewModel)
                });
        }

        /// <summary>
        /// Closes the options and asks for confirmation. Yes, the default button, hides the dialog
        /// and then starts the reset; No, the cancel button, only hides it.
        /// </summary>
        private void ResetPathMapExecute(object obj)
        {
            ShowMenuOptions = false;
            GlobalButtonDialogEvent confirmationDialog = new GlobalButtonDialogEvent();
            confirmationDialog.Width = 310;
            confirmationDialog.Height = 145;
            confirmationDialog.Title = Resource.PATHMAP_RESET_CONFIRM_TITLE;
            confirmationDialog.Message = Resource.PATHMAP_RESET_CONFIRM_MESSAGE;
            confirmationDialog.LeftButtonText = Resource.BUTTON_CONFIRM_YES;
            confirmationDialog.RightButtonText = Resource.BUTTON_CONFIRM_NO;
            confirmationDialog.LeftButtonIsDefault = true;
            confirmationDialog.RightButtonIsCancel = true;
            confirmationDialog.Show = true;
            confirmationDialog.LeftButtonCommand = new DelegateCommand(
                (object o) =>
                {
                    PritaraEventManager.GetInstance().FireEvent<GlobalButtonDialogEvent>(new GlobalButtonDialogEvent()
                    {
                        Show = false
                    });
                    ResetPathMapOnCounter();
                },
                (object o) =>
                {
                    return true;
                }
            );
            confirmationDialog.RightButtonCommand = new DelegateCommand(
                (object o) =>
                {
                    PritaraEventManager.GetInstance().FireEvent<GlobalButtonDialogEvent>(new GlobalButtonDialogEvent()
                    {
                        Show = false
                    });
                },
                (object o) =>
                {
                    return true;
                }
            );
            PritaraEventManager.GetInstance().FireEvent<GlobalButtonDialogEvent>(confirmationDialog);
        }

        private bool ResetPathMapCanExecute(object arg)
        {
            return AlgorithmLayer != null && AlgorithmLayer.DeviceModel.IsPathMapSupported == true;
        }

        /// <summary>
        /// Clears any earlier error dialog and shows the saving dialog before asking the path-map
        /// model to reset. The completion handler clears both dialogs whatever the result. On
        /// success it runs the reset callback; on failure it shows an error dialog with only a
        /// Retry button, which is wired to RetryResetPathMapOnCounter so that a retry repeats this
        /// method directly.
        /// </summary>
        private void ResetPathMapOnCounter()
        {
            PritaraEventManager.GetInstance().FireEvent<GlobalErrorDialogEvent>(new GlobalErrorDialogEvent()
                {
                    Show = false
                });
            PritaraEventManager.GetInstance().FireEvent<GlobalSaveCounterSettingsDialogEvent>(new GlobalSaveCounterSettingsDialogEvent()
                {
                    Show = true
                });
            AlgorithmLayer.DeviceModel.PathMapModel.ResetPathMaps((result) =>
            {
                PritaraEventManager.GetInstance().FireEvent<GlobalSaveCounterSettingsDialogEvent>(new GlobalSaveCounterSettingsDialogEvent()
                    {
                        Show = false
                    });
                PritaraEventManager.GetInstance().FireEvent<GlobalErrorDialogEvent>(new GlobalErrorDialogEvent()
                    {
                        Show = false
                    });
                if (result == true)
                {
                    if (resetPathMapsCallBack != null)
                    {
                        resetPathMapsCallBack();
                    }
                }
                else
                {
                    GlobalErrorDialogEvent errorDialog = new GlobalErrorDialogEvent();
                    errorDialog.Show = true;
                    errorDialog.ErrorTitle = Resource.PATHMAP_RESET_FAIL_TITLE;
                    errorDialog.ErrorDescription = Resource.PATHMAP_RESET_FAIL_DESCRIPTION;
                    errorDialog.ErrorCode = Resource.PATHMAP_RESET_FAIL_ERROR_CODE;
                    errorDialog.ShowRetryButton = true;
                    errorDialog.RetryHandler = RetryResetPathMapOnCounter;
                    errorDialog.ShowDoneButton = false;
                    errorDialog.DoneHandler = null;
                    PritaraEventManager.GetInstance().FireEvent<GlobalErrorDialogEvent>(errorDialog);
                }
            });
        }

        /// <summary>
        /// Asks for the video window through an event and closes the options pop-up.
        /// </summary>
        private void ExecuteShowVideo(object obj)
        {
            PritaraEventManager.GetInstance().FireEvent<ShowVideoWindowEvent>(new ShowVideoWindowEvent()
            {
                Show = true,
            });
            ShowMenuOptions = false;
        }

        private bool CanExecuteShowVideo(object obj)
        {
            return true;
        }

        /// <summary>
        /// Receives the requested tamper state; the displayed state changes only when a
        /// TamperSettingEvent arrives in reply.
        /// </summary>
        private Action<bool> showTamperDetectionCallBack;

        private void TamperDetectionExecute(object obj)
        {
            // Requests the inverse of the last reported state: for example, if false was reported,
            // true is requested.
            showTamperDetectionCallBack(!isTamperDetectionEnabled);
        }

        /// <summary>
        /// Confirms before disconnecting. Yes hides the dialog and fires ConnectionDisconnectEvent;
        /// No only hides it. The options pop-up is closed before the dialog is raised.
        /// </summary>
        private void ExecuteExitApp(object obj)
        {
            GlobalButtonDialogEvent disconnectConfirm = new GlobalButtonDialogEvent();
            disconnectConfirm.Title = Resource.DISCONNECT_DEVICE_TITLE;
            disconnectConfirm.Message = Resource.DISCONNECT_DEVICE_MESSAGE;
            disconnectConfirm.LeftButtonText = Resource.BUTTON_CONFIRM_YES;
            disconnectConfirm.RightButtonText = Resource.BUTTON_CONFIRM_NO;
            disconnectConfirm.Height = 100;
            disconnectConfirm.Width = 360;
            disconnectConfirm.LeftButtonIsDefault = true;
            disconnectConfirm.RightButtonIsCancel = true;
            disconnectConfirm.Show = true;

            disconnectConfirm.LeftButtonCommand = new DelegateCommand(
                (object obj2) =>
                {
                    PritaraEventManager.GetInstance().FireEvent<GlobalButtonDialogEvent>(new GlobalButtonDialogEvent()
                    {
                        Show = false
                    });
                    PritaraEventManager.GetInstance().FireEvent<ConnectionDisconnectEvent>(new ConnectionDisconnectEvent());
                }, 
                (object obj2) => 
                {
                    return true;
                });

            disconnectConfirm.RightButtonCommand = new DelegateCommand(
                (object obj2) =>
                {
                    PritaraEventManager.GetInstance().FireEvent<GlobalButtonDialogEvent>(new GlobalButtonDialogEvent()
                    {
                        Show = false
                    });
                },
                (object obj2) =>
                {
                    return true;
                });
            ShowMenuOptions = false;

            PritaraEventManager.GetInstance().FireEvent<GlobalButtonDialogEvent>(disconnectConfirm);
        }

        #endregion
    }
}
