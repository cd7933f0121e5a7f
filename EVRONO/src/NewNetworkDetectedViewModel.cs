namespace EVRONO {
    using System;
    using System.Windows.Input;
    using JaldeRix.Commands;
    using VelriBex;
    
    /// <summary>
    /// Backs the dialog that reports a newly detected network; the owner supplies the action that
    /// Next runs.
    /// </summary>
    public class NewNetworkDetectedViewModel : ViewModelBase {
        // Member Variables
        private bool showNewNetworkDetectedView;
        private Action nextHandler;        
        private bool showNextButton = true;

        public NewNetworkDetectedViewModel() {
            this.Next = new DelegateCommand(this.NextClicked, this.CanNextClicked);

            // Any HideAllDialogsEvent closes this dialog, whatever its current state.
            PritaraEventManager.GetInstance().HandleEvent<HideAllDialogsEvent>((payload) => {
                this.ShowNewNetworkDetectedView = false;
            });
        }
        
        // Indicates to the UI whether the Next button should be displayed in the UI.
        public bool ShowNextButton {
            get {
                return this.showNextButton;
            }

            set {
                this.showNextButton = value;

                this.NotifyPropertyChanged("ShowNextButton");
            }
        }
        
        // Indicates to the UI whether the dialog should be displayed.
        public bool ShowNewNetworkDetectedView {
            get {
                return this.showNewNetworkDetectedView;
            }

            set {
                this.showNewNetworkDetectedView = value;

                this.NotifyPropertyChanged("ShowNewNetworkDetectedView");
            }
        }
        
        // The handler to fire when Next is clicked.
        public Action NextHandler {
            get {
                return this.nextHandler;
            }

            set {
                this.nextHandler = value;
            }
        }

        // The Next button command
        public ICommand Next { get; set; }

        /// <summary>
        /// Does nothing when no handler has been set.
        /// </summary>
        private void NextClicked(object obj) {
            if (this.nextHandler != null) {
                this.nextHandler();
            }
        }

        /// <summary>
        /// Next is always enabled, even when no handler is set.
        /// </summary>
        private bool CanNextClicked(object obj) {
            return true;
        }
    }
}
