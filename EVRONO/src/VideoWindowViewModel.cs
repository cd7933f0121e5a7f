using System.Windows.Input;
using System.Windows.Media.Imaging;
using JaldeRix.Commands;
using UniversalModel;
using VelriBex;
using System.Windows;
using System;

namespace EVRONO
{
	/// <summary>
	/// VideoWindow class for the VideoWindow interface,
	/// Manages all the data bindings between the VideoWindowViewModel and the VideoWindowView
	/// </summary>
    public class VideoWindowViewModel : ViewModelBase
	{

		private readonly VideoModel model;

		private BitmapSource videoImage;
		private bool showVideoWindow;
		private bool isStreaming;
		private bool isRecording;
		private bool inError;

		/// <summary>
		/// Constructor for VideoWindow ViewModel
		/// </summary>
		/// <param name="videoModel">The model providing the video stream</param>
		internal VideoWindowViewModel(VideoModel videoModel)
		{
			model = videoModel;

			// The model keeps these delegates, so frames and monitor results reach this view model
			// from that point on.
			model.LiveVideoFrameHandler = VideoFrameHandler;
			model.BackgroundMonitoringEvent = BackgroundMonitor;

			// Register for messages that toggle the display of the video window
			PritaraEventManager.GetInstance().HandleEvent<ShowVideoWindowEvent>(
				(ShowVideoWindowEvent payload) =>
				{
					this.ShowVideoWindow = payload.Show;

					// Work out where the video window should initially appear
					FrameworkElement mainWindow = Application.Current.MainWindow;
					FrameworkElement rightPanel = mainWindow.FindName("rightPanelGrid") as FrameworkElement;
					FrameworkElement videoWindow = mainWindow.FindName("videoWindow") as FrameworkElement;

					// By default the window's right edge sits just left of the right panel. For
					// example, with a 1000 wide main window, a 300 wide panel and a 640 wide video
					// window, only 60 is left, which is under 140. The offset then becomes 1000 -
					// 640 - 140 = 220.
					InitialRightOffset = rightPanel.ActualWidth;

					int minimumLeftSpace = 140;
					if (mainWindow.ActualWidth - rightPanel.ActualWidth - videoWindow.Width < minimumLeftSpace)
						InitialRightOffset = mainWindow.ActualWidth - videoWindow.Width - minimumLeftSpace;

					// A main window narrower than the video window plus 140 would give a negative
					// offset, so the offset is held at zero.
					if (InitialRightOffset < 0)
						InitialRightOffset = 0;

					// InitialRightOffset is an auto property with no change notice of its own, so
					// it is raised here by hand.
					NotifyPropertyChanged("InitialRightOffset");
				});


			// Create the dialog closed handler command object, this command is registered with the dialog so 
			// that a Close on the dialog can be converted to the correct command behaviour.
			// This action command implements the required close behaviour.
			DialogClosedCommand = new DelegateCommand(o =>
			{
				ShowVideoWindow = false;
				return;
			}, o => true);

			PlayVideoCommand = new DelegateCommand(o =>
			{
				StartVideoStream();
				return;
			}, o => true);

			PauseVideoCommand = new DelegateCommand(o =>
			{
				StopVideoStream();
				return;
			}, o => true);



			// Register for messages to close all dialogs
			PritaraEventManager.GetInstance().HandleEvent<HideAllDialogsEvent>(
				(HideAllDialogsEvent payload) =>
				{
					this.ShowVideoWindow = false;
				});
		}

		/// <summary>
		/// Returns or sets a flag indicating whether to show the video window container or not
		/// </summary>
		public bool ShowVideoWindow
		{
			get { return showVideoWindow; }
			set
			{
				// Setting this property always starts or stops the stream, even when the value
				// does not change.
				showVideoWindow = value;
				if (showVideoWindow)
					StartVideoStream();
				else
					StopVideoStream();

				NotifyPropertyChanged("ShowVideoWindow");
			}
		}

		/// <summary>
		/// Returns or sets the calculated right offset in the main window from which the video
		/// window should initialize the first time it is shown.
		/// </summary>
		public double InitialRightOffset
		{
			get;
			set;
		}

		/// <summary>
		/// Returns or sets the video data to be displayed in the image widget
		/// </summary>
		public BitmapSource VideoImage
		{
			get { return videoImage; }
			set 
			{ 
				videoImage = value;
				NotifyPropertyChanged("VideoImage");
			}
		}

		/// <summary>
		/// Returns or sets the command to be executed when the user closes the dialog. This command
		/// will be registered with the appropriate dialog control and will react to events from the
		/// dialog. In this case it signals that the dialog has been closed and now hides the dialog
		/// appropriately.
		/// </summary>
		public ICommand DialogClosedCommand { get; set; }

		/// <summary>
		/// Returns or sets the command to be executed when the user pauses the video. It stops
		/// the video stream.
		/// </summary>
		public ICommand PauseVideoCommand { get; set; }

		/// <summary>
		/// Returns or sets the command to be executed when the user plays the video. It starts
		/// the video stream.
		/// </summary>
		public ICommand PlayVideoCommand { get; set; }

		/// <summary>
		/// Field exposing the streaming state to clients
		/// </summary>
		public bool IsStreaming
		{
			get { return isStreaming; }
			set { isStreaming = value; NotifyPropertyChanged("IsStreaming"); }
		}

		/// <summary>
		/// Field exposing the recording state to clients
		/// </summary>
		public bool IsRecording 
		{
			get { return isRecording; }
			set 
			{ 
				isRecording = value;
				NotifyPropertyChanged("IsRecording");
				NotifyPropertyChanged("CanShowVideo");
			}
		}

		/// <summary>
		/// Field exposing the error state to clients
		/// </summary>
		public bool InError 
		{
			get { return inError; }
			set
			{
				inError = value;
				NotifyPropertyChanged("InError");
				NotifyPropertyChanged("CanShowVideo");
			}
		}

		/// <summary>
		/// Field exposing whether the video window can be displayed or not
		/// </summary>
		public bool CanShowVideo
		{
			// CanShowVideo is derived, so the IsRecording and InError setters raise its change
			// notice.
			get { return !InError && !IsRecording; }
		}

		/// <summary>
		/// Helper method to start the video stream on the unit and start processing video data
		/// </summary>
		public void StartVideoStream()
		{
			model.LiveVideoStreamOn();

			IsStreaming = true;
		}

		/// <summary>
		/// Helper method to stop the video stream on the unit and stop processing video data
		/// </summary>
		public void StopVideoStream()
		{
			model.LiveVideoStreamOff();

			IsStreaming = false;
		}


		/// <summary>
		/// Handler for processing stream status messages in the UI
		/// </summary>
		/// <param name="status">The status found in the video frame</param>
		/// <param name="frame">The video frame of data</param>
		private void VideoFrameHandler(VideoModel.LiveVideoStatus status, DorlaTia.BlackfinCore.VideoSessionFrame frame)
		{
			try
			{
				// A new frame shows that the unit is streaming again, so both the recording and
				// the error flags are cleared.
				if (status == VideoModel.LiveVideoStatus.FrameOK && frame.Frame != null)
				{
					VideoImage = frame.Frame.GetBitmap();

					InError = false;
					IsRecording = false;				
				}
				else if (status == VideoModel.LiveVideoStatus.Recording)
				{
				
					IsRecording = true;
				}
				else if (status == VideoModel.LiveVideoStatus.Error)
				{
				
					InError = true;
				}			
			}
			catch (Exception)
			{		
					
			}
		}



		/// <summary>
		/// Handler monitor to turn video off/on automatically.
		/// </summary>
		/// <param name="result">Background monitor result.</param>
		private void BackgroundMonitor(CommsModel.CommsTaskResult result)
		{
			// Check with the model to see if stream is recording
			if (model.PreviousVideoStatus != null && model.VideoStatus != null)
			{
				// These checks act only on a change between two monitor results. A recording that
				// has just ended restarts the stream, and one that has just begun stops it.
				if (!model.VideoStatus.IsRecording && model.PreviousVideoStatus.IsRecording)
				{
					IsRecording = false;
					InError = false;
					StartVideoStream();
				}
				if (model.VideoStatus.IsRecording && !model.PreviousVideoStatus.IsRecording)
				{
					// The stream is stopped before IsRecording is set, so the UI hides the video
					// only after the stream is off.
					StopVideoStream();
					InError = false;
					IsRecording = true;
				}
			}
		}
	}
}
