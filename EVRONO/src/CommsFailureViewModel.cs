/*
 * Backs a communication-failure error screen. The constructor subscribes to FatalCommsErrorEvent
 * through the event manager instance, and each event copies its code, description, title and done
 * command onto bindable properties before its show flag is applied. Retry is fixed off and the
 * done button fixed on, so showing the screen labels the done button as close.
 */
using System.Windows.Input;
using JaldeRix.Commands;
using VelriBex;
using EVRONO.Windows;

namespace EVRONO
{
    public sealed class CommsFailureViewModel : ViewModelBase
    {
        private string errorTitle = string.Empty;
        private string errorDescription = string.Empty;
        private string errorCode = string.Empty;
        private bool showErrorScreen;
        /// <summary>
        /// Holds the cancel text only until the screen is first shown; showing it switches to the
        /// close text.
        /// </summary>
        private string doneButtonText = Resource.BUTTONTEXT_CANCEL;
        private ICommand done;

        internal CommsFailureViewModel()
        {
            // Each instance subscribes when it is created, so every instance receives every later
            // fatal comms event.
            PritaraEventManager.GetInstance().HandleEvent<FatalCommsErrorEvent>(HandleShowError);
        }


        public bool ShowDoneButton
        {
            get { return true; }
        }

        public ICommand Done
        {
            get { return done; }
            set
            {
                done = value;
                NotifyPropertyChanged("Done");
            }
        }

        public ICommand Retry
        {
            get { return null; }
        }

        public bool ShowRetryButton
        {
            get { return false; }
        }

        public string ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; NotifyPropertyChanged("ErrorCode"); }
        }

        public string ErrorDescription
        {
            get { return errorDescription; }
            set { errorDescription = value; NotifyPropertyChanged("ErrorDescription"); }
        }

        public string ErrorTitle
        {
            get { return errorTitle; }
            set { errorTitle = value; NotifyPropertyChanged("ErrorTitle"); }
        }

        public string DoneButtonText
        {
            get { return doneButtonText; }
            set { doneButtonText = value; NotifyPropertyChanged("DoneButtonText"); }
        }

        public bool ShowErrorScreen
        {
            get { return showErrorScreen;}
            set
            {
                showErrorScreen = value;
                if (value && ShowDoneButton)
                {
                    // ShowRetryButton is always false, so showing the screen always picks the
                    // close text; hiding it leaves the text unchanged.
                    DoneButtonText = ShowRetryButton ? Resource.BUTTONTEXT_CANCEL : Resource.BUTTONTEXT_CLOSE;
                }

                NotifyPropertyChanged("ShowErrorScreen");
            }
        }



        private void HandleShowError(FatalCommsErrorEvent evt)
        {
            ErrorCode = evt.ErrorCode;
            ErrorDescription = evt.ErrorDescription;
            ErrorTitle = evt.ErrorTitle;
            Done = evt.DoneHandler;
            // The show flag is applied last, so the code, description, title and done command are
            // already current when the screen's visibility changes.
            ShowErrorScreen = evt.Show;
        }
    }
}
