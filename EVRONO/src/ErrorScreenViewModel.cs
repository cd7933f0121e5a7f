using System;
using System.Windows.Input;

using JaldeRix;
using JaldeRix.Commands;
using VelriBex;
using System.Windows;
using Resource = EVRONO.Windows.Resource;

namespace EVRONO
{
    /// <summary>
    /// View Model responsible for the wizard's error screen, set by MainWizardViewModel.
    /// Error dialogs fired as a GlobalErrorDialogEvent are shown by GlobalDialogsViewModel.
    /// </summary>
    public class ErrorScreenViewModel : ViewModelBase
    {
        /// <summary>
        /// Error title default
        /// </summary>
        private string errorTitle = Resource.ERROR_SCREEN_DEFAULT_TITLE;

        /// <summary>
        /// Error desciption default
        /// </summary>
        private string errorDescription = Resource.ERROR_SCREEN_DEFAULT_DESCRIPTION;

        /// <summary>
        /// Error code default
        /// </summary>
        private string errorCode = Resource.ERROR_SCREEN_DEFAULT_ERROR_CODE;

        /// <summary>
        /// Default to true so atleast one of the buttons are enabled
        /// </summary>
        private bool showRetryButton = true;

        /// <summary>
        /// default to false so atleast one of the buttons are enabled
        /// </summary>
        private bool showDoneButton = false;

        /// <summary>
        /// Default to false, no errors
        /// </summary>
        private bool showErrorScreen = false;

        /// <summary>
        /// Button text for done button - default will be Cancel as the buttons appear for cancel operations
        /// </summary>
        private string doneButtonText = Resource.BUTTONTEXT_CANCEL;

        /// <summary>
        /// handler will be passed to the command when show dialog event is fired
        /// it is a command binded to another view model (source view model)
        /// </summary>
        private Action retryHandler;

        /// <summary>
        /// handler will be passed to the command when show dialog event is fired
        /// it is a command binded to another view model (source view model)
        /// </summary>
        private Action doneHandler;

        /// <summary>
        /// Initializes a new instance of the ErrorScreenViewModel class
        /// </summary>
        public ErrorScreenViewModel()
        {
            // initialize commands
            this.Retry = new DelegateCommand(this.RetryClicked, this.CanRetryClicked);
            this.Done = new DelegateCommand(this.DoneClicked, this.CanDoneClicked);

            // subscribe for events
            PritaraEventManager.GetInstance().HandleEvent<HideAllDialogsEvent>(
                (HideAllDialogsEvent payload) =>
                    {
                        this.ShowErrorScreen = false;
                    });
        }

        /// <summary>
        /// Gets or sets the error title
        /// </summary>
        public string ErrorTitle
        {
            get
            {
                return this.errorTitle;
            }

            set 
            {
                this.errorTitle = value;
                this.NotifyPropertyChanged("ErrorTitle");
            }
        }
        
        /// <summary>
        /// Gets or sets the error description
        /// </summary>
        public string ErrorDescription
        {
            get
            {
                return this.errorDescription;
            }

            set 
            {
                this.errorDescription = value;
                this.NotifyPropertyChanged("ErrorDescription");
            }
        }

        /// <summary>
        /// Gets or sets the error code
        /// </summary>
        public string ErrorCode
        {
            get
            {
                return this.errorCode;
            }

            set 
            {
                this.errorCode = value;
                this.NotifyPropertyChanged("ErrorCode");
            }
        }

        /// <summary>
        /// Gets or sets the done button text
        /// </summary>
        public string DoneButtonText
        {
            get
            {
                return this.doneButtonText;
            }

            set
            {
                this.doneButtonText = value;
                this.NotifyPropertyChanged("DoneButtonText");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show retry button in dialog or not
        /// </summary>
        public bool ShowRetryButton
        {
            get
            {
                return this.showRetryButton;
            }

            set
            {
                this.showRetryButton = value;
                this.NotifyPropertyChanged("ShowRetryButton");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show done button in dialog or not
        /// </summary>
        public bool ShowDoneButton
        {
            get
            {
                return this.showDoneButton;
            }

            set
            {
                this.showDoneButton = value;
                this.NotifyPropertyChanged("ShowDoneButton");
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether to open error screen
        /// </summary>
        public bool ShowErrorScreen
        {
            get
            {
                return this.showErrorScreen;
            }

            set
            {
                this.showErrorScreen = value;

                // The done text is only chosen on open, from the flags set beforehand: Cancel when
                // Retry is also shown, Close when Done is the only button.
                if (value && this.ShowDoneButton)
                {
                    this.DoneButtonText = this.ShowRetryButton ? Resource.BUTTONTEXT_CANCEL : Resource.BUTTONTEXT_CLOSE;
                }

                this.NotifyPropertyChanged("ShowErrorScreen");
            }
        }

        /// <summary>
        /// Gets or sets the retry hanlder
        /// </summary>
        public Action RetryHandler
        {
            get
            {
                return this.retryHandler;
            }

            set
            {
                this.retryHandler = value;
            }
        }

        /// <summary>
        /// Gets or sets the done handler
        /// </summary>
        public Action DoneHandler
        {
            get
            {
                return this.doneHandler;
            }

            set
            {
                this.doneHandler = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the retry command
        /// </summary>
        public ICommand Retry { get; set; }
        
        /// <summary>
        /// Gets or sets the Done command
        /// </summary>
        public ICommand Done { get; set; }
        
        /// <summary>
        /// Execute when the retry button is clicked
        /// </summary>
        /// <param name="obj">unused</param>
        private void RetryClicked(object obj)
        {
            // If no handler is set, the button does nothing and the dialog stays open.
            if (this.retryHandler != null)
            {
                this.retryHandler();
            }
        }

        /// <summary>
        /// determines when the retry button is clickable
        /// </summary>
        /// <param name="obj">unused</param>
        /// <returns>true if the button should be clickable</returns>
        private bool CanRetryClicked(object obj)
        {
            return true;
        }

        /// <summary>
        /// Execute when the done button is clicked
        /// </summary>
        /// <param name="obj">unused</param>
        private void DoneClicked(object obj)
        {
            if (this.doneHandler != null)
            {
                this.doneHandler();
            }
        }

        /// <summary>
        /// determines when the done button is clickable
        /// </summary>
        /// <param name="obj">unused</param>
        /// <returns>true if the button should be clickable</returns>
        private bool CanDoneClicked(object obj)
        {
            return true;
        }
    }
}
