/*
 * Drives application-wide overlays: an error screen, a connection-paused notice, a two-button
 * dialog and a waiting dialog. The constructor subscribes handlers on the PritaraEventManager
 * singleton. Other code shows or hides an overlay by raising an event and needs no reference to
 * this object. Each handler copies event fields into bindable properties, and each setter calls
 * NotifyPropertyChanged for the view. Handlers assign content before the Show flag, so text and
 * commands are already current when visibility flips. Field values persist between events, so a
 * later event changes only what its handler assigns.
 */
using System.Windows;
using System.Windows.Input;
using VelriBex;
using EVRONO.Windows;

namespace EVRONO
{
	public sealed class GlobalDialogsViewModel : ViewModelBase
	{
		bool showErrorScreen;
		bool showConnectionPaused;
		bool showRetryButton;
		bool showDoneButton;
		string errorTitle = string.Empty;
		string errorDescription = string.Empty;
		string errorCode = string.Empty;
		/// <summary>
		/// Starts as the cancel text, so the Done button has a label before any error event. The
		/// ShowErrorScreen setter may replace it each time the screen is shown.
		/// </summary>
		string doneButtonText = Resource.BUTTONTEXT_CANCEL;
		ICommand retry;
		ICommand done;

		bool showGlobalButtonDialog;
		/// <summary>
		/// Starts fully opaque. HandleGlobalButtonDialog overwrites it with 1.0 or 0.0 on every
		/// button dialog event.
		/// </summary>
		double globalButtonModalOpacity = 1.0;
		ICommand buttonDialogLeftButtonCommand;
		ICommand buttonDialogRightButtonCommand;
		Visibility buttonDialogRightButtonVisibility;
		Visibility buttonDialogLeftButtonVisibility;
		bool buttonDialogLeftButtonIsDefault;
		bool buttonDialogLeftButtonIsCancel;
		bool buttonDialogRightButtonIsDefault;
		bool buttonDialogRightButtonIsCancel;
		string buttonDialogRightButtonText = string.Empty;
		string buttonDialogLeftButtonText = string.Empty;
		string buttonDialogTitle = string.Empty;
		string buttonDialogMessage = string.Empty;
		/// <summary>
		/// A 325 by 200 size holds only until the first button dialog event, which always
		/// overwrites both width and height from the event.
		/// </summary>
		int buttonDialogWidth = 325;
		int buttonDialogHeight = 200;
		ICommand buttonOK;

		bool showWaitingDialog;
		string waitingDialogMessage = string.Empty;

		/// <summary>
		/// Registers ten handlers, one per event type. Overlays react only to events raised after
		/// construction, so the instance has to exist before anything publishes them.
		/// </summary>
		internal GlobalDialogsViewModel()
		{
			PritaraEventManager.GetInstance().HandleEvent<GlobalCollectingCounterSettingsDialogEvent>(HandleShowCollecting);
			PritaraEventManager.GetInstance().HandleEvent<GlobalSaveCounterSettingsDialogEvent>(HandleShowSaving);
			PritaraEventManager.GetInstance().HandleEvent<GlobalErrorDialogEvent>(HandleShowError);
			PritaraEventManager.GetInstance().HandleEvent<ConnectionInterruptedEvent>(HandleConnectionPaused);
			PritaraEventManager.GetInstance().HandleEvent<ConnectionReestablishedEvent>(HandleConnectionReestablished);
			PritaraEventManager.GetInstance().HandleEvent<RestartNetworkValidationEvent>(HandleRestartNetworkEvent);
			PritaraEventManager.GetInstance().HandleEvent<ResumeNetworkValidationEvent>(HandleResumeNetworkValidationEvent);
			PritaraEventManager.GetInstance().HandleEvent<GlobalButtonDialogEvent>(HandleGlobalButtonDialog);
			PritaraEventManager.GetInstance().HandleEvent<HideAllDialogsEvent>(HandleHideAllDialogsEvent);
			PritaraEventManager.GetInstance().HandleEvent<GlobalWaitingDialogEvent>(HandleGlobalWaitingDialog);
		}

		public bool ShowConnectionPaused
		{
			get { return showConnectionPaused; }
			set
			{
				showConnectionPaused = value;
				NotifyPropertyChanged("ShowConnectionPaused");
			}
		}

		public bool ShowDoneButton
		{
			get { return showDoneButton; }
			set
			{
				showDoneButton = value;
				NotifyPropertyChanged("ShowDoneButton");
			}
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
			get { return retry; }
			set
			{
				retry = value;
				NotifyPropertyChanged("Retry");
			}
		}

		public bool ShowRetryButton
		{
			get { return showRetryButton; }
			set
			{
				showRetryButton = value;
				NotifyPropertyChanged("ShowRetryButton");
			}
		}

		public string ErrorCode
		{
			get { return errorCode; }
			set
			{
				errorCode = value;
				NotifyPropertyChanged("ErrorCode");
			}
		}

		public string DoneButtonText
		{
			get { return doneButtonText; }
			set
			{
				doneButtonText = value;
				NotifyPropertyChanged("DoneButtonText");
			}
		}

		public string ErrorDescription
		{
			get { return errorDescription; }
			set
			{
				errorDescription = value;
				NotifyPropertyChanged("ErrorDescription");
			}
		}

		public string ErrorTitle
		{
			get { return errorTitle; }
			set
			{
				errorTitle = value;
				NotifyPropertyChanged("ErrorTitle");
			}
		}

		/// <summary>
		/// Showing the error screen with the Done button visible also relabels that button. If
		/// Retry is visible, Done reads as Cancel, because Retry is the main action. Otherwise it
		/// reads as Close. For example, ShowRetryButton true and ShowDoneButton true give the
		/// cancel text, and ShowRetryButton false gives the close text. Hiding the screen, or
		/// showing it with Done hidden, leaves the label as it was.
		/// </summary>
		public bool ShowErrorScreen
		{
			get { return showErrorScreen; }
			set
			{
				showErrorScreen = value;
				if (value && ShowDoneButton)
				{
					DoneButtonText = ShowRetryButton ? Resource.BUTTONTEXT_CANCEL : Resource.BUTTONTEXT_CLOSE;
				}
				NotifyPropertyChanged("ShowErrorScreen");
			}
		}

		public bool ShowGlobalButtonDialog
		{
			get { return showGlobalButtonDialog; }
			set
			{
				showGlobalButtonDialog = value;
				NotifyPropertyChanged("ShowGlobalButtonDialog");
			}
		}
		public double GlobalButtonModalOpacity
		{
			get { return globalButtonModalOpacity; }
			set
			{
				globalButtonModalOpacity = value;
				NotifyPropertyChanged("GlobalButtonModalOpacity");
			}
		}
		public string ButtonDialogRightButtonText
		{
			get { return buttonDialogRightButtonText; }
			set
			{
				buttonDialogRightButtonText = value;
				NotifyPropertyChanged("ButtonDialogRightButtonText");
			}
		}
		public ICommand ButtonDialogRightButtonCommand
		{
			get { return buttonDialogRightButtonCommand; }
			set
			{
				buttonDialogRightButtonCommand = value;
				NotifyPropertyChanged("ButtonDialogRightButtonCommand");
			}
		}
		public Visibility ButtonDialogRightButtonVisibility
		{
			get { return buttonDialogRightButtonVisibility; }
			set
			{
				buttonDialogRightButtonVisibility = value;
				NotifyPropertyChanged("ButtonDialogRightButtonVisibility");
			}
		}
		public Visibility ButtonDialogLeftButtonVisibility
		{
			get { return buttonDialogLeftButtonVisibility; }
			set
			{
				buttonDialogLeftButtonVisibility = value;
				NotifyPropertyChanged("ButtonDialogLeftButtonVisibility");
			}
		}
		public string ButtonDialogLeftButtonText
		{
			get { return buttonDialogLeftButtonText; }
			set
			{
				buttonDialogLeftButtonText = value;
				NotifyPropertyChanged("ButtonDialogLeftButtonText");
			}
		}
		public ICommand ButtonDialogLeftButtonCommand
		{
			get { return buttonDialogLeftButtonCommand; }
			set
			{
				buttonDialogLeftButtonCommand = value;
				NotifyPropertyChanged("ButtonDialogLeftButtonCommand");
			}
		}
		public string ButtonDialogTitle
		{
			get { return buttonDialogTitle; }
			set
			{
				buttonDialogTitle = value;
				NotifyPropertyChanged("ButtonDialogTitle");
			}
		}
		public bool ButtonDialogLeftButtonIsDefault
		{
			get { return buttonDialogLeftButtonIsDefault; }
			set
			{
				buttonDialogLeftButtonIsDefault = value;
				NotifyPropertyChanged("ButtonDialogLeftButtonIsDefault");
			}
		}
		public bool ButtonDialogLeftButtonIsCancel
		{
			get { return buttonDialogLeftButtonIsCancel; }
			set
			{
				buttonDialogLeftButtonIsCancel = value;
				NotifyPropertyChanged("ButtonDialogLeftButtonIsCancel");
			}
		}
		public bool ButtonDialogRightButtonIsDefault
		{
			get { return buttonDialogRightButtonIsDefault; }
			set
			{
				buttonDialogRightButtonIsDefault = value;
				NotifyPropertyChanged("ButtonDialogRightButtonIsDefault");
			}
		}
		public bool ButtonDialogRightButtonIsCancel
		{
			get { return buttonDialogRightButtonIsCancel; }
			set
			{
				buttonDialogRightButtonIsCancel = value;
				NotifyPropertyChanged("ButtonDialogRightButtonIsCancel");
			}
		}
		public string ButtonDialogMessage
		{
			get { return buttonDialogMessage; }
			set
			{
				buttonDialogMessage = value;
				NotifyPropertyChanged("ButtonDialogMessage");
			}
		}

		public bool ShowWaitingDialog
		{
			get { return showWaitingDialog; }
			set
			{
				showWaitingDialog = value;
				NotifyPropertyChanged("ShowWaitingDialog");
			}
		}

		public string WaitingDialogMessage
		{
			get { return waitingDialogMessage; }
			set
			{
				waitingDialogMessage = value;
				NotifyPropertyChanged("WaitingDialogMessage");
			}
		}

		public int ButtonDialogWidth
		{
			get { return buttonDialogWidth; }
			set
			{
				buttonDialogWidth = value;
				NotifyPropertyChanged("ButtonDialogWidth");
			}
		}
		public int ButtonDialogHeight
		{
			get { return buttonDialogHeight; }
			set
			{
				buttonDialogHeight = value;
				NotifyPropertyChanged("ButtonDialogHeight");
			}
		}

		/// <summary>
		/// Sets the message only when showing. A hide event leaves the previous text in place, so
		/// it does not change while the dialog closes. This handler, HandleShowSaving and
		/// HandleGlobalWaitingDialog all drive the same ShowWaitingDialog flag. A hide from any one
		/// of them closes the dialog, whichever event opened it.
		/// </summary>
		void HandleShowCollecting(GlobalCollectingCounterSettingsDialogEvent evt)
		{
			if (evt.Show)
			{
				WaitingDialogMessage = Resource.COMMUNICATING_WITH_COUNTER;
			}

			ShowWaitingDialog = evt.Show;
		}

		/// <summary>
		/// Same pattern as HandleShowCollecting, with the saving message. A hide event clears the
		/// shared waiting flag without touching the text.
		/// </summary>
		void HandleShowSaving(GlobalSaveCounterSettingsDialogEvent evt)
		{
			if (evt.Show)
			{
				WaitingDialogMessage = Resource.SAVING_TO_COUNTER;
			}

			ShowWaitingDialog = evt.Show;
		}

		/// <summary>
		/// ShowRetryButton and ShowDoneButton must be set before ShowErrorScreen, because that
		/// setter reads both to choose the Done label. Moving the last line up would label the
		/// button from the previous event's flags. Retry and Done take the event's commands as
		/// given, whether or not their buttons are shown.
		/// </summary>
		void HandleShowError(GlobalErrorDialogEvent evt)
		{
			ErrorCode = evt.ErrorCode;
			ErrorDescription = evt.ErrorDescription;
			ErrorTitle = evt.ErrorTitle;
			ShowRetryButton = evt.ShowRetryButton;
			Retry = evt.RetryHandler;
			Done = evt.DoneHandler;
			ShowDoneButton = evt.ShowDoneButton;
			ShowErrorScreen = evt.Show;
		}

		/// <summary>
		/// The paused flag is set only here. Reconnection, restarting validation and resuming
		/// validation each clear it, as does HandleHideAllDialogsEvent.
		/// </summary>
		void HandleConnectionPaused(ConnectionInterruptedEvent cie)
		{
			ShowConnectionPaused = true;
		}

		void HandleConnectionReestablished(ConnectionReestablishedEvent cre)
		{
			ShowConnectionPaused = false;
		}

		void HandleRestartNetworkEvent(RestartNetworkValidationEvent rnve)
		{
			ShowConnectionPaused = false;
		}

		void HandleResumeNetworkValidationEvent(ResumeNetworkValidationEvent obj)
		{
			ShowConnectionPaused = false;
		}

		/// <summary>
		/// Clears the error screen, waiting dialog and connection notice. ShowGlobalButtonDialog is
		/// not touched, so an open button dialog stays open. Titles, messages and commands also
		/// stay as they are, ready to be overwritten by the next event.
		/// </summary>
		void HandleHideAllDialogsEvent(HideAllDialogsEvent hade)
		{
			ShowErrorScreen = false;
			ShowWaitingDialog = false;
			ShowConnectionPaused = false;
		}

		/// <summary>
		/// Copies every dialog setting from the event on each call, so nothing from an earlier
		/// button dialog carries over. Even a hide event replaces texts, commands and size with
		/// whatever that event carries.
		/// </summary>
		void HandleGlobalButtonDialog(GlobalButtonDialogEvent evt)
		{
			ButtonDialogTitle = evt.Title;
			ButtonDialogMessage = evt.Message;
			buttonOK=evt.LeftButtonCommand;
			ButtonDialogLeftButtonText = evt.LeftButtonText;
			ButtonDialogLeftButtonCommand = evt.LeftButtonCommand;
			ButtonDialogRightButtonText = evt.RightButtonText;
			ButtonDialogRightButtonCommand = evt.RightButtonCommand;
			ButtonDialogLeftButtonVisibility = evt.LeftButtonVisibility;
			ButtonDialogRightButtonVisibility = evt.RightButtonVisibility;
			ButtonDialogLeftButtonIsDefault = evt.LeftButtonIsDefault;
			ButtonDialogLeftButtonIsCancel = evt.LeftButtonIsCancel;
			ButtonDialogRightButtonIsDefault = evt.RightButtonIsDefault;
			ButtonDialogRightButtonIsCancel = evt.RightButtonIsCancel;
			ButtonDialogWidth = evt.Width;
			ButtonDialogHeight = evt.Height;
			// ShowModal maps to full opacity and its absence to zero. For example, ShowModal false
			// sets GlobalButtonModalOpacity to 0.0 while the dialog itself is still shown or
			// hidden by evt.Show.
			GlobalButtonModalOpacity = evt.ShowModal ? 1.0 : 0.0;

			// Set the button default and cancel properties before actually displaying the dialog
			ShowGlobalButtonDialog = evt.Show;
		}


		/// <summary>
		/// Unlike the collecting and saving handlers, this one assigns the message on hide as well
		/// as show. A hide event therefore replaces the text with whatever message it carries.
		/// </summary>
		void HandleGlobalWaitingDialog(GlobalWaitingDialogEvent evt)
		{
			WaitingDialogMessage = evt.Message;
			ShowWaitingDialog = evt.Show;
		}
	}
}
