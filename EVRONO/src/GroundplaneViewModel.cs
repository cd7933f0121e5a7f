/*
 * Drives the ground-plane screen for one people-counter group: assigning AlgorithmLayerModel
 * rebuilds the bound collections of fields of view, targets and count lines from the device model,
 * and the methods below toggle streams, path maps and dialogs on those collections. Count-line
 * edits start in a right-click context menu built in code and pass through ContextMenu_Click into
 * the count-line view models. They then go back to the device through SaveBackCountlines, or
 * through a confirmation dialog for deletes. Signals between screens go through the
 * PritaraEventManager singleton, both as events this class handles and as dialog events it fires.
 * A second class keeps the warning count for the indicator at the top left.
 */
using CommsModel;
using JaldeRix;
using JaldeRix.Commands;
using VelriBex;
using PeopleCounterModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using UniversalModel;
using Resource = EVRONO.Windows.Resource;


namespace EVRONO
{
    /// <summary>
    /// Most actions below read algorithmLayerModel directly, so AlgorithmLayerModel must be
    /// assigned before the context menu, saves or dialogs are used.
    /// </summary>
    public sealed class GroundplaneViewModel : ViewModelBase
    {
        /// <summary>
        /// Only handed on to EditCounterSettingsViewModel when the counter settings dialog is
        /// built.
        /// </summary>
        NetworkLayerModel networkLayer;
        PeopleCounterAlgorithmLayer algorithmLayerModel;
        /// <summary>
        /// Set by SetupCounterSettingsDialog; the dialog is shown through its
        /// ShowCounterSettingsDialog flag.
        /// </summary>
        EditCounterSettingsViewModel selectedCounter;

        GroundPlaneWarningsIndicatorViewModel groundPlaneWarningsIndicatorViewModel;
		GroundPlaneCountsViewModel groundPlaneCountsViewModel;
        bool showGroundPlaneRightPanel = false;
        Boolean showPathmaps = false;
        /// <summary>
        /// The count line that was right-clicked last; ContextMenu_Click applies flip, reset,
        /// delete or settings to it.
        /// </summary>
        CountlineViewModel currentCountLine;
        /// <summary>
        /// The last context menu built, kept so its click handlers can be removed before the next
        /// one replaces it.
        /// </summary>
        ContextMenu cm;
        CountLineSettingsViewModel countLineSettingViewModel;

        VideoWindowViewModel videoWindowViewModel;
        PathMapDataWrapper pathmapData;
        
        /// <summary>
        /// Changed to internal to avoid ballooning the public API of this assembly
        /// </summary>
        internal GroundplaneViewModel()
        {
			// Created once here and then cleared and refilled in place, so bindings to these two
			// collections keep the same instances.
			this.FieldOfViews = new System.Collections.ObjectModel.ObservableCollection<IFOV>();
			this.AllTargets = new System.Collections.ObjectModel.ObservableCollection<TargetsViewModel>();
			
			//for the groundplane counts for each count line:
			groundPlaneCountsViewModel = new GroundPlaneCountsViewModel();
            // Lets the counts panel open the same count-line settings dialog as the context menu's
            // settings entry.
            groundPlaneCountsViewModel.EditBasicRegisterHandler = (CountLine) => { ShowEditBasicCountlineDialog(CountLine); }; 
			
			//for the error dialogs and messages at the top left
			groundPlaneWarningsIndicatorViewModel = new GroundPlaneWarningsIndicatorViewModel();
            groundPlaneWarningsIndicatorViewModel.NumWarnings = 0;

            // Created here so ClearDisplay, called from the AlgorithmLayerModel setter, has a
            // collection to clear on the first assignment.
            this.Countlines = new System.Collections.ObjectModel.ObservableCollection<CountlineViewModel>();

            // Units are read from MainViewModel, so a change only needs a property notification
            // here for bindings to read the new value.
            PritaraEventManager.GetInstance().HandleEvent<UnitsOfMeasurementChangedEvent>((payload) =>
            {
                this.NotifyPropertyChanged("CurrentUnitsOfMeasurement");
            }
            );
            // Rebuilds the count-line list whenever counter settings change elsewhere.
            PritaraEventManager.GetInstance().HandleEvent<CounterSettingsUpdateEvent>(CounterSettingsChangedHandler);
            PritaraEventManager.GetInstance().HandleEvent<HideAllDialogsEvent>((payload) =>
            {
                //To avoid this leaking up into MainViewModel which has global dialogs, explicitly hide the countline settings dialog here.
                if (this.CountLineSettingViewModel != null)
                    this.CountLineSettingViewModel.ShowDialog = false;
            });

            // Both commands can always execute; they are handed to the error dialog that is fired
            // when a count-line write fails.
            this.RetryCountlineWrite = new DelegateCommand(ExecuteRetryCountlineSave, (o) => { return true; });
            this.DoneCountlineWrite = new DelegateCommand(ExecuteDoneCountlineSave, (o) => { return true; });
            
            // A null property name tells bindings that every property may have changed.
            this.NotifyPropertyChanged(null);
		}

        public GroundPlaneWarningsIndicatorViewModel GroundPlaneWarningsIndicatorViewModel
        {
            get { return groundPlaneWarningsIndicatorViewModel; }
        }

        public System.Collections.ObjectModel.ObservableCollection<IFOV> FieldOfViews
        {get; private set;}
        
        public GroundPlaneCountsViewModel GroundPlaneCountsViewModel
        {
            get { return groundPlaneCountsViewModel; }
        }

        public CountLineSettingsViewModel CountLineSettingViewModel
        {
            get { return countLineSettingViewModel; }
            set { countLineSettingViewModel = value;  NotifyPropertyChanged("CountLineSettingViewModel"); }
        }
        
        public Boolean ShowGroundPlaneRightPanel
        {
            get { return showGroundPlaneRightPanel; }
            set { showGroundPlaneRightPanel = value;
                // Only turning the panel on prepares the counts view; turning it off just
                // notifies.
                if(showGroundPlaneRightPanel)
                    groundPlaneCountsViewModel.AboutToShow();
                NotifyPropertyChanged("ShowGroundPlaneRightPanel"); 
            }
        }
        
        public Boolean ShowPathmaps
        {
            get { return showPathmaps; }
            set { showPathmaps = value; NotifyPropertyChanged("ShowPathmaps"); }

        }
        
		public System.Collections.ObjectModel.ObservableCollection<TargetsViewModel> AllTargets
        { get; private set; }

        public ICommand RetryCountlineWrite { get; set; }

        public ICommand DoneCountlineWrite { get; set; }

        public UnitOfMeasurement CurrentUnitsOfMeasurement
        {
            // Reads the application-wide setting held by MainViewModel.
            get { return MainViewModel.CurrentUnitsOfMeasurement; }
        }

        public EditCounterSettingsViewModel SelectedCounter
        {
            get { return selectedCounter; }
            set { selectedCounter = value; NotifyPropertyChanged("SelectedCounter"); }
        }


        public VideoWindowViewModel VideoWindowViewModel
        {
            get { return this.videoWindowViewModel; }
        }
        
        public System.Collections.ObjectModel.ObservableCollection<CountlineViewModel> Countlines
        { get; private set; }
        
        public PathMapDataWrapper PathmapData
        {
            get { return pathmapData; }
            private set { pathmapData = value; NotifyPropertyChanged("PathmapData"); }
        }

        /// <summary>
        /// Set without any change notification, unlike AlgorithmLayerModel.
        /// </summary>
        internal NetworkLayerModel NetworkModel
        {
            get { return networkLayer; }
            set { networkLayer = value; }
	    }
        
	    internal PeopleCounterAlgorithmLayer AlgorithmLayerModel
	    {
	     	get { return algorithmLayerModel; }
	     	set { algorithmLayerModel = value;
				
				// Clears the old collections first, then swaps in a fresh Countlines instance;
				// FieldOfViews and AllTargets keep their instances and are refilled below.
				this.ClearDisplay();
                this.Countlines = new System.Collections.ObjectModel.ObservableCollection<CountlineViewModel>();

                // Assigning null leaves the display empty and skips all rebuilding.
                if (algorithmLayerModel != null)
                {
                    this.GroundPlaneCountsViewModel.AlgorithmLayer = algorithmLayerModel;
                    // The video window is only created when the group has video units; otherwise
                    // the previous instance stays in place. Its model then watches for recordings
                    // until the device model's shutdown cleans it up.
                    if (algorithmLayerModel.GroupModel.VideoUnits.Count > 0)
                    {
                        videoWindowViewModel = new VideoWindowViewModel(algorithmLayerModel.DeviceModel.VideoModel);
                        algorithmLayerModel.DeviceModel.VideoModel.StartBackgroundMonitor();
                    }

                    // Each master or counting node gets one FOV view model, and StopFlashingLEDs
                    // is called for that node.
                    foreach (CommsModel.CommsObjectState fovModel in algorithmLayerModel.GroupModel.MasterAndCountingNodes)
                    {
                        this.FieldOfViews.Add(new FOVViewModel(fovModel));
                        try
                        {
                            algorithmLayerModel.StopFlashingLEDs(fovModel);
                        }
                        catch (System.InvalidOperationException)
                        {
                            //nothing to do, this is the expected result when r0 has requests from outside !flipcurrentconfig, which
                            //is reserved to the CAN Network as of 9.0.x
                        }
                    }

                    // Only the master node gets a target view model, so AllTargets holds exactly
                    // one entry after a non-null assignment.
                    AllTargets.Add(new TargetsViewModel(algorithmLayerModel.GroupModel.Master));
                    
                    foreach (IndividualCountLineModel countLine in algorithmLayerModel.DeviceModel.CountLines.CountLines)
                    {
                        // Null slots in the device's count-line list are skipped, so Countlines
                        // can hold fewer entries than that list.
                        if (countLine != null)
                        {
                            this.Countlines.Add(new CountlineViewModel(countLine));
                        }
                    }
                }
                // Countlines was replaced by a new instance, so a full notification is needed for
                // bindings to pick it up.
                NotifyPropertyChanged(null);
            }
	    }

        #region methods
        
        /// <summary>
        /// Changed to internal to avoid ballooning the public API of this assembly
        /// </summary>
        internal void ShowPathMapsChanged(bool show)
        {
            this.ShowPathmaps = show;
        }

        /// <summary>
        /// Changed to internal to avoid ballooning the public API of this assembly
        /// </summary>
        internal void ResetPathMapsChanged()
        {
            // Clears the path map through the property so bindings are notified.
            this.PathmapData = null;
        }
        
        /// <summary>
        /// Changed to internal to avoid ballooning the public API of this assembly
        /// </summary>
        internal void ClearDisplay()
        {
            // Clearing notifies each collection's bindings; the null notification then refreshes
            // the other properties too.
            FieldOfViews.Clear();
            AllTargets.Clear();
            Countlines.Clear();
            this.NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Changed to internal to avoid ballooning the public API of this assembly
        /// </summary>
        internal void TurnOnTargetStreams()
        {
            // AllTargets holds only the master's target once AlgorithmLayerModel has been set.
            foreach (TargetsViewModel model in AllTargets)
            {
                model.Streaming = true;
            }
        }

        /// <summary>
        /// Changed to internal to avoid ballooning the public API of this assembly
        /// </summary>
        internal void TurnOffTargetStreams()
        {
            foreach (TargetsViewModel model in AllTargets)
            {
                model.Streaming = false;
            }
        }

        /// <summary>
        /// Changed to internal to avoid ballooning the public API of this assembly
        /// </summary>
        internal void TurnOnWarmupStream()
        {
            // Each entry is cast to FOVViewModel; the AlgorithmLayerModel setter only ever adds
            // that type.
            foreach (IFOV fov in FieldOfViews)
            {
            	(fov as FOVViewModel).TurnOnWarmupStream();
            }
        }
                
        /// <summary>
        /// Changed to internal to avoid ballooning the public API of this assembly
        /// </summary>
        internal void TurnOffWarmupStream()
        {
            foreach (IFOV fov in FieldOfViews)
            {
            	(fov as FOVViewModel).TurnOffWarmupStream();
            }
        }
        
        /// <summary>
        /// Changed to internal to avoid ballooning the public API of this assembly
        /// </summary>
        internal void UpdatePathMapData(Point origin, byte[] bitmap, Tuple<short, short> heightWidth, List<List<Point>> boundaries)
        {
            // Each update wraps the arrays in a new PathMapDataWrapper, and the property setter
            // notifies bindings.
            PathmapData = new PathMapDataWrapper(origin, bitmap, heightWidth, boundaries);
        }

        internal void SaveBackCountlines()
        {
            // Any earlier error dialog is hidden before the saving dialog is shown, so a retry
            // from that error dialog replaces it rather than stacking another one.
            PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent() { Show = false });
            PritaraEventManager.GetInstance().FireEvent(new GlobalSaveCounterSettingsDialogEvent() { Show = true });

            // The callback first hides the saving dialog whatever the result; PASS then stops
            // there, FAIL raises an error dialog with Retry and Done, and any other result just
            // ends.
            algorithmLayerModel.DeviceModel.WriteCountlineAndCounterSettings((result) =>
            {
               PritaraEventManager.GetInstance().FireEvent(new GlobalSaveCounterSettingsDialogEvent() { Show = false });

               switch (result)
               {
                   case CommsTaskResult.PASS:
                       return;
               }

               switch (result)
               {
                   case CommsTaskResult.FAIL:
                       var evt = new GlobalErrorDialogEvent();
                       evt.Show = true;
                       evt.ErrorTitle = Resource.COUNTLINE_WRITE_FAIL_TITLE;
                       evt.ErrorDescription = Resource.COUNTLINE_WRITE_FAIL_DESCRIPTION;
                       evt.ErrorCode = Resource.COUNTLINE_WRITE_FAIL_ERROR_CODE;
                       evt.ShowRetryButton = true;
                       // Retry runs SaveBackCountlines again, which hides this error dialog before
                       // writing; Done only hides it.
                       evt.RetryHandler = this.RetryCountlineWrite;
                       evt.ShowDoneButton = true;
                       evt.DoneHandler = this.DoneCountlineWrite;
                       PritaraEventManager.GetInstance().FireEvent(evt);
                       break;
                   default:
                       break;
               }
            });
        }

        internal void SetupCounterSettingsDialog(IFOV fov)
        {
            // Only FOVViewModel entries carry the model the settings dialog needs.
            var model = (fov as FOVViewModel).Model;
            
            // A new editor is built on each call from the FOV's model and the current algorithm
            // and network layers.
            EditCounterSettingsViewModel editCounter = new EditCounterSettingsViewModel(model, algorithmLayerModel, networkLayer);
            SelectedCounter = editCounter;
            SelectedCounter.ShowCounterSettingsDialog = true;
            // Announces to the rest of the window that a modal dialog is now open.
            PritaraEventManager.GetInstance().FireEvent(new ModalDialogEvent() { Show = true });
        }
        
        internal void CountLines_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CountlineControl c = (CountlineControl)sender;
            // Remembers which line was clicked; the menu's click handler acts on this field, not
            // on its own sender.
            currentCountLine = (CountlineViewModel)c.DataContext;
            
            // Removes ContextMenu_Click from the previous menu's items and their child buttons
            // before that menu is replaced.
            if (cm != null)
            {
                foreach (Control item in cm.Items)
                {
                    MenuItem menuItem = item as MenuItem;
                    if (menuItem != null)
                    {
                        foreach (Control child in menuItem.Items)
                        {
                        	Button menuItemButton = child as Button;
                            if (menuItemButton != null)
                            {
                            	menuItemButton.Click -= new RoutedEventHandler(ContextMenu_Click);
                            }
                        }
                        
                        menuItem.Click -= new RoutedEventHandler(ContextMenu_Click);
                    }
                }
            }
            cm = new ContextMenu();
            
            // Setup button styles and fonts for context menu items
            Style theButtStyle = (Style)Application.Current.Resources["ContextMenuButtonStyleWpf"];
            Style separatorStyle = (Style)Application.Current.Resources["SepStyle1"];
            FontFamily iconFontFamily = (FontFamily)Application.Current.Resources["i2_SymbolFont"];
            FontFamily descriptionFamilyFont = (FontFamily)Application.Current.Resources["i2_GeneralFont"];

            // Create flip option
            Button flipButton = CreateButton(theButtStyle, iconFontFamily, descriptionFamilyFont, "\uF074", Resource.CONTEXTMENU_FLIP);
            // Flip is enabled only when more than one count line is shown; with a single line the
            // entry is greyed out.
            MenuItem cmFlip = new MenuItem
            {
                Header = flipButton,
                Tag = "flip",
                IsEnabled = this.Countlines.Count > 1
            };
            // Each button's Tag points back at its MenuItem so ContextMenu_Click can reach the
            // action tag from a button click.
            flipButton.Tag = cmFlip;
            
            // Create reset option
            MenuItem cmReset = new MenuItem();
            Button cmResetButton = CreateButton(theButtStyle, iconFontFamily, descriptionFamilyFont, "\uF021", Resource.CONTEXTMENU_RESET);
            cmResetButton.Tag = cmReset;
            cmReset.Header = cmResetButton;
            // These string tags are the keys ContextMenu_Click switches on, so they must match its
            // cases.
            cmReset.Tag = "reset";

            // Create delete option
            MenuItem cmDelete = new MenuItem();
            Button cmDeleteButton = CreateButton(theButtStyle, iconFontFamily, descriptionFamilyFont, "\uF00D", Resource.CONTEXTMENU_DELETE);
            cmDeleteButton.Tag = cmDelete;
            cmDelete.Header = cmDeleteButton;
            cmDelete.Tag = "delete";
            // Delete is greyed out when CanDeleteCountLine refuses, and DeleteCountLine checks
            // again before acting.
            cmDelete.IsEnabled = (CanDeleteCountLine(currentCountLine));

            // The settings entry and its separator go at the top only when the master's build
            // revision is newer than the CAN IO minimum build.
            if (BuildVersionValidator.BuildRevisionGreaterThan(algorithmLayerModel.GroupModel.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            { // Create settings option

                MenuItem cmSettings = new MenuItem();
                Button cmSettingsButton = CreateButton(theButtStyle, iconFontFamily, descriptionFamilyFont, "\uF040", Resource.CONTEXTMENU_EDIT);
                cmSettings.Header = cmSettingsButton;
                cmSettings.Tag = "settings";
                cmSettingsButton.Tag = cmSettings;
                cmSettingsButton.IsEnabled = true;
                cm.Items.Add(cmSettings);
                // Create separator
                var sep2 = new Separator();
                sep2.Style = separatorStyle;
                cm.Items.Add(sep2);
            }

            // Add items to menu
            cm.Items.Add(cmFlip);
            cm.Items.Add(cmReset);

            // Create separator
            var sep = new Separator();
            sep.Style = separatorStyle;
            cm.Items.Add(sep);

            cm.Items.Add(cmDelete);

            // Show the menu
            cm.IsOpen = true;
            // GetPosition(null) gives the pointer position relative to the window root, used here
            // as the menu's offsets.
            cm.HorizontalOffset = e.GetPosition(null).X;
            cm.VerticalOffset = e.GetPosition(null).Y;

            // Marking the event handled stops it from routing on to other handlers.
            e.Handled = true;
        }

        /// <summary>
        /// Returns a flat button with an icon glyph and a label side by side; the caller must set
        /// Tag to the owning MenuItem for a click to do anything.
        /// </summary>
        internal Button CreateButton(Style theButtStyle, FontFamily iconFontFamily, FontFamily descriptionFamilyFont, string iconString, string descriptionString)
        {
            //Create icon label
            TextBlock icon = new TextBlock
            {
                FontFamily = iconFontFamily,
                Margin = new Thickness(10.0, 0, 8.0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Text = iconString,
                TextAlignment = TextAlignment.Left,
                FontSize = 14.0,
            };
            
            //Create description label
            TextBlock description = new TextBlock
            {
                Text = descriptionString,
                FontFamily = descriptionFamilyFont,
                FontSize = 14.0,
            };

            // Setup stack panel
            StackPanel sp = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = { icon, description },
                HorizontalAlignment = HorizontalAlignment.Left,
            };

            //Need to use a button instead of a menu item style because text buttons are different heights
            Button button = new Button
            {
                Width = 100.0,
                Style = theButtStyle,
                BorderThickness = new Thickness(0),
                Content = sp,
                HorizontalContentAlignment = HorizontalAlignment.Left,
            };

            // Every button routes its click here; the menu item's tag decides the action.
            button.Click += new RoutedEventHandler(ContextMenu_Click);

            return button;
        }

        private void ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            // The sender may be the MenuItem itself or a Button whose Tag holds it.
            MenuItem menuItem = sender as MenuItem;
            ContextMenu menu = null;
            
            if (menuItem == null)
            {
                Button button = sender as Button;
                if (button != null)
                {
                    menuItem = button.Tag as MenuItem;
                }
            }
            if (menuItem != null && menuItem.Tag != null)
            {
                // Only set once a tagged item is found, so a click that resolves to no tagged item
                // leaves the menu open.
                menu = (ContextMenu)menuItem.Parent;

                switch (menuItem.Tag.ToString())
                {
                    // Flip and reset change the line in place and write straight to the device
                    // without asking.
                    case "flip":
                        currentCountLine.Flip();
                        SaveBackCountlines();
                        break;
                    case "reset":
                        currentCountLine.Reset();
                        SaveBackCountlines();
                        break;
                    // Delete shows a confirmation first; nothing changes until Yes is chosen.
                    case "delete":
                        DeleteCountLine(currentCountLine);
                        break;
                    // Settings opens the dialog for the line's model together with its basic
                    // counter, if any.
                    case "settings":
                        ShowEditBasicCountlineDialog(currentCountLine.Model);
                        break;
                    default:
                        break;
                }
            }

            if (menu != null)
            {
                menu.IsOpen = false;
            }
        }

        /// <summary>
        /// A line can be deleted only when more than one enabled count line remains and no counters
        /// depend on it. If the line has a basic counter and that counter is the only register in
        /// use, deleting is refused.
        /// </summary>
        private bool CanDeleteCountLine(CountlineViewModel countline)
        {
            // Null means no basic counter is bound to this line's index.
            IndividualCounterModel counterModel = algorithmLayerModel.DeviceModel.Counters.GetBasicCounterForLine(countline.Model.Index);
            
            // Counters depending on the line itself always count; those depending on its basic
            // counter are added only when such a counter exists.
            int totalDependants = algorithmLayerModel.DeviceModel.Counters.GetDependantCounters(countline.Model).Count;
            if (counterModel != null)
            {
                var basicCountsWithoutSystemCounter =
                    from c in algorithmLayerModel.DeviceModel.Counters.Counters
                    where c.CounterType != AvailableCounterTypes.DISABLED
                    select c;

                // This count includes every counter that isn't DISABLED, not only basic ones: with
                // a basic counter on the line and one active counter in total, deletion is
                // refused.
                if (basicCountsWithoutSystemCounter.Count() == 1)
                    return false;
                totalDependants += algorithmLayerModel.DeviceModel.Counters.GetDependantCounters(counterModel, CountersModel.DepedancySearchType.C_TYPE_ONLY).Count;
            }

            // Find the number of countlines that are enabled
            var enabledCountLines =
                from l in algorithmLayerModel.DeviceModel.CountLines.CountLines
                where l.Enabled == true
                select l;
               
            // For example, three enabled lines and no dependants give true; two enabled lines with
            // one dependant, or a single enabled line, give false.
            return enabledCountLines.Count() > 1 && totalDependants == 0;
        }

        private void DeleteCountLine(CountlineViewModel countline)
        {
            // Checked again so that a call from any path is refused when the line can't be
            // deleted.
            if (!CanDeleteCountLine(countline))
                return;

            // Masters at or below the CAN IO minimum build always need the system counts reset;
            // newer ones need it only when the line has a basic counter.
            bool resetSysCounts = !BuildVersionValidator.BuildRevisionGreaterThan(this.algorithmLayerModel.GroupModel.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion);
            
            IndividualCounterModel associatedCounterModel = algorithmLayerModel.DeviceModel.Counters.GetBasicCounterForLine(countline.Model.Index);
            if (associatedCounterModel != null)
                resetSysCounts = true;

            GlobalButtonDialogEvent globalDialogEvent = new GlobalButtonDialogEvent();
            globalDialogEvent.Show = true;
            globalDialogEvent.Title = Resource.COUNTLINE_DELETE_CONFIRM_TITLE;
            // The message tells the user whether the system counts will be reset.
            globalDialogEvent.Message = resetSysCounts ? Resource.COUNTLINE_DELETE_CONFIRM_DESCRIPTION : Resource.COUNTLINE_DELETE_CONFIRM_DESCRIPTION_NO_RESET;
            globalDialogEvent.LeftButtonText = Resource.BUTTON_CONFIRM_YES;
            globalDialogEvent.RightButtonText = Resource.BUTTON_CONFIRM_NO;
            globalDialogEvent.LeftButtonIsDefault = true;
            globalDialogEvent.RightButtonIsCancel = true;
            globalDialogEvent.Show = true;
            
            // No, the cancel button, only hides the dialog by firing a fresh hidden dialog event.
            globalDialogEvent.RightButtonCommand = new DelegateCommand(
                                                                    (o) =>
                                                                    {
                                                                        PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent() { Show = false });
                                                                    },
                                                                    (o) =>
                                                                    {
                                                                        return true;
                                                                    });

            // Yes hides the dialog, removes the basic counter if there is one, removes the line,
            // then saves with the reset flag chosen above.
            globalDialogEvent.LeftButtonCommand = new DelegateCommand((o) =>
                                                                    {
                                                                        PritaraEventManager.GetInstance().FireEvent(new GlobalButtonDialogEvent() { Show = false });
                                                                        if (associatedCounterModel != null)
                                                                        {
                                                                            //Remove FIRST so that the basic count is not counted when the count line is removed
                                                                            algorithmLayerModel.DeviceModel.Counters.RemoveCounterLeaveAssociatedEntities(associatedCounterModel);
                                                                        }
                                                                        algorithmLayerModel.DeviceModel.CountLines.RemoveCountLine(countline.Model);
                                                                        // Saved through the counts panel rather than this
                                                                        // class's SaveBackCountlines, passing the reset flag
                                                                        // and null as the second argument.
                                                                        this.GroundPlaneCountsViewModel.SaveBackCountlines(resetSysCounts, null); 	
                                                                    },
                                                                    (o) =>
                                                                    {
                                                                        return true;
                                                                    });

            PritaraEventManager.GetInstance().FireEvent(globalDialogEvent);
        }

        private void ShowEditBasicCountlineDialog(IndividualCountLineModel countline)
        {
            IndividualCounterModel associatedCounterModel = null;
            // Stays null when the line has no basic counter, and is passed on as is.
            associatedCounterModel = algorithmLayerModel.DeviceModel.Counters.GetBasicCounterForLine(countline.Index);

            // A new settings view model replaces any earlier one; the HideAllDialogsEvent handler
            // closes it through ShowDialog.
            CountLineSettingViewModel = new CountLineSettingsViewModel(algorithmLayerModel, countline, associatedCounterModel);
            CountLineSettingViewModel.ShowDialog = true;
        }
        
		private void ExecuteRetryCountlineSave(object obj)
        {
			 this.SaveBackCountlines(); 
		}

        private void ExecuteDoneCountlineSave(object obj)
        {
            PritaraEventManager.GetInstance().FireEvent(new GlobalErrorDialogEvent() { Show = false });
        }

        void CounterSettingsChangedHandler(CounterSettingsUpdateEvent evt)
        {
            // The event is ignored until a layer has been assigned.
            if (algorithmLayerModel != null)
            {
				// Unlike the AlgorithmLayerModel setter, this refills the existing collection, so
				// bindings see the change without a full property notification.
				this.Countlines.Clear();
                
                foreach (IndividualCountLineModel countLine in this.algorithmLayerModel.DeviceModel.CountLines.CountLines)
                { //sync counters
                    if (countLine != null)
                    {
                        this.Countlines.Add(new CountlineViewModel(countLine));
                    }
                }
            }
        }
        #endregion
    }
    
    /// <summary>
    /// Keeps a warning count for the top-left indicator and exposes flags derived from it.
    /// </summary>
    public class GroundPlaneWarningsIndicatorViewModel : ViewModelBase
    {
        private Action clickHandler;
        private int numWarnings;

        public GroundPlaneWarningsIndicatorViewModel()
        {
            // Each warnings event replaces the count with unit warnings plus position warnings;
            // for example, 2 unit and 1 position warning give 3.
            PritaraEventManager.GetInstance().HandleEvent<WarningsChangedEvent>((model) =>
            {
                this.NumWarnings = model.Warnings.UnitWarnings.Count + model.Warnings.PositionWarnings.Count;
            }
            );

            numWarnings = 0;
            this.Click = new DelegateCommand(Clicked, (o) => { return true; });
        }

        /// <summary>
        /// Set by the owner; Click does nothing until it is assigned.
        /// </summary>
        public Action ClickHandler
        {
            get { return clickHandler; }
            set { clickHandler = value; }
        }

        public ICommand Click { get; set; }

        public int NumWarnings
        {
            get { return numWarnings; }
            set 
            { 
                numWarnings = value;
                this.NotifyPropertyChanged("NumWarnings");
                // The two derived flags have no setters, so the count's setter raises their
                // notifications too; with 1 warning, WarningsVisible is true and MultipleWarnings
                // false.
                this.NotifyPropertyChanged("MultipleWarnings");
                this.NotifyPropertyChanged("WarningsVisible");
            }
        }

        public bool WarningsVisible
        {
            get { return numWarnings > 0; }
        }

        public bool MultipleWarnings
        {
            get { return numWarnings > 1; }
        }
        
        void Clicked(object obj)
        {
            if (clickHandler != null)
            {
                clickHandler();
            }
        }
    }
}
