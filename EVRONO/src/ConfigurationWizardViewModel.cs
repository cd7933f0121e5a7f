using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using JaldeRix;
using JaldeRix.Commands;
using VelriBex;
using UniversalModel;
using CommsModel;
using Resource = EVRONO.Windows.Resource;

namespace EVRONO
{
	/// <summary>
	/// The ConfigurationWizardViewModel is a Lightweight version of the UnitConfigurationViewModel. It requires the model only for determining
	/// the number of units to represent, and sending the saving data to the PeopleCounterAlgorithmLayer.
	/// This class uses the ConfigurationWizard to alter the Height, X position, Y position, and Direction of entering or exiting for the.
	/// Worker(Unit) or Master people counters.
	/// </summary>
	public class ConfigurationWizardViewModel : ViewModelBase
	{
		/// <summary>
		/// this is the Model that is required for the ConfigurationWizardModel.
		/// </summary>
		private readonly PeopleCounterAlgorithmLayer model;

		/// <summary>
		/// The ICommand to be used for the restore button to the selected Worker(Unit) or Master.
		/// </summary>
		private ICommand restoreButton;

		/// <summary>
		/// The ICommand to be used for the Saving buttonto the selected Worker(Unit), or Master.
		/// </summary>
		private ICommand savingButton;

		/// <summary>
		/// The title to be displayed at the top of the dialog.
		/// </summary>
		private String title;

		/// <summary>
		/// The unit measure String to be displayed if the user has selected Imperial or Metric.
		/// </summary>
		private String unitMeasure;
	
		/// <summary>
		/// Variable to determine when the saving is in progress.
		/// </summary>
		private bool isSaving;
	
		/// <summary>
		/// ObservableCollection instance to determine the units, i.e Metric or Imperial, that the displayed values should display.
		/// </summary>
		private ObservableCollection<UnitsOfMeasurement> unitsOfMeasurement;

		/// <summary>
		/// Boolean instance to determine if the UnitsCombo enabled should be set to true or false. This is determined if one the current sensors are
		/// showing and error.
		/// </summary>
		private bool unitsComboEnabled;

		/// <summary>
		/// UnitOfMeasurement which indicates the currently selected classes like Imperial or Metric.
		/// </summary>
		private UnitsOfMeasurement selectedUnits;

		/// <summary>
		/// An instance of the UnitConfigurationViewModel which indicates the currently selected Worker(Unit), or Master.
		/// </summary>
		private UnitConfigurationViewModel selectedUnit;

		/// <summary>
		/// Boolean indicating when to display the Config Wizard.
		/// </summary>
		private bool showConfigWizardView;

		/// <summary>
		/// The ObservableCollection of UnitConfigurationViewModel instances pertaining to the worker(Unit) and Master.
		/// </summary>
		private ObservableCollection<UnitConfigurationViewModel> units;

		/// <summary>
		/// A CommsManager reference to be passed back to the ConfigurationWizard's Restore method.
		/// </summary>
		private CommsManager commsManager;

		/// <summary>
		/// RestoreViewModel instance that is used to open a restore dialog.
		/// </summary>
		private RestoreViewModel restoreViewModel;
		
		/// <summary>
		/// Title under normal conditions.
		/// </summary>
		private readonly string titleNormalTitle = Resource.CONFIGURATIONWIZARD_TITLE;

		/// <summary>
		/// Title while in the save state.
		/// </summary>
		private readonly string titleSavingSetting = Resource.SAVE_SETTINGS;

		/// <summary>
		/// Initializes a new instance of the ConfigurationWizardViewModel class.
		/// </summary>
		/// <param name="model">
		/// The PeopleCounterAlgorithmLayer instance used to allow the ConfigurationWizardViewModel to communicate with the model object.
		/// </param>
		/// <param name="comms">
		/// An instance of the CommsManager.
		/// </param>
		/// <param name="restoreVM">
		/// An instance of the RestoreViewModel.
		/// </param>
		[SuppressMessage("Microsoft.Contracts", "Ensures-2", Justification = "Contracts not used at the moment.")]
		[SuppressMessage("Microsoft.Contracts", "Requires-1", Justification = "Contracts not used at the moment.")]
		internal ConfigurationWizardViewModel(PeopleCounterAlgorithmLayer model, CommsManager comms, RestoreViewModel restoreVM)
		{
			if (model == null)
			{
				throw new ArgumentException("model can not be null");
			}

			// Units is created before the error callback below is built, because that callback
			// walks Units every time any unit reports a change.
			Units = new ObservableCollection<UnitConfigurationViewModel>();
			this.model = model;
			this.commsManager = comms;
			this.restoreViewModel = restoreVM;

			this.UnitsOfMeasurement = new ObservableCollection<UnitsOfMeasurement>
			{ 
				new UnitsOfMeasurement 
				{
					Measurement = JaldeRix.UnitOfMeasurement.METRE, 
					MeasurementString = Resource.METRIC
				},

				new UnitsOfMeasurement 
				{
					Measurement = JaldeRix.UnitOfMeasurement.YARD, 
					MeasurementString = Resource.IMPERIAL
				} 
			};

			// The setter runs at once and calls UpdateUnitValues, which finds Units still empty at
			// this point, so no unit is told about the starting units of measurement here.
			this.SelectedUnits = this.UnitsOfMeasurement[0];

			// One view model is made per master or counting node. The list is read once here, so
			// nodes that join later are not shown until a new wizard is built.
			foreach (CommsObjectState c in this.model.GroupModel.MasterAndCountingNodes)
			{
				// The lambda runs whenever a unit's error state may have changed. It recomputes
				// the error state across all units, and does not rely only on the unit that fired.
				this.Units.Add(new UnitConfigurationViewModel(c, () =>
				{
																	 bool noUnitsHasError = true;
                                                                     foreach (UnitConfigurationViewModel u in Units)
                                                                     {
                                                                         if (u.GetViewModelErrorState() == ErrorInfoType.Error)
                                                                         {
                                                                             noUnitsHasError = false;
                                                                         }
                                                                     }

                                                                     UnitsComboEnabled = noUnitsHasError;
                                                                     // The guard is needed because SavingButton is still
                                                                     // null while the constructor adds units, and a
                                                                     // callback fired then must not throw.
                                                                     if (SavingButton != null)
                                                                     {
                                                                         ((DelegateCommand)this.SavingButton).RaiseCanExecuteChanged();
                                                                     }
                                                                 }));
			}

            // The backing field is set directly so that no change notification is raised during
            // construction. The single NotifyPropertyChanged(null) further down refreshes every
            // binding.
            unitsComboEnabled = true;

            // validate if there are errors in any of the units, if so disable the units combo.
            foreach (UnitConfigurationViewModel u in Units)
            {
                if (u.GetViewModelErrorState() == ErrorInfoType.Error)
                {
                    unitsComboEnabled = false;
                }
            }

            // Both commands must exist before ShowConfigWizardView is first set, because its
            // setter casts them to DelegateCommand without a null check.
            this.SavingButton = new DelegateCommand(SavingButtonClicked, this.CanClickSave);
            this.RestoreButton = new DelegateCommand(this.RestoreButtonClicked, this.CanClickRestore);
            this.Title = titleNormalTitle;

			// A null property name tells WPF that every property has changed, so all bindings
			// re-read their values in one pass.
			NotifyPropertyChanged(null);
			((DelegateCommand)this.savingButton).RaiseCanExecuteChanged();

			// When a HideAllDialogsEvent arrives, the wizard is closed through the
			// ShowConfigWizardView setter, which also stops every unit flashing.
			PritaraEventManager.GetInstance().HandleEvent<HideAllDialogsEvent>(payload => this.ShowConfigWizardView = false);
		}

		/// <summary>
		/// Gets or sets the Saving button command.
		/// </summary>
		public ICommand SavingButton
		{
			get
			{
				return this.savingButton;
			}

			set
			{
				this.savingButton = value;
			}
		}

		#region General and Unit Configuration Properties code

		/// <summary>
		/// Gets or sets an instance of the UnitConfigurationViewModel that is the current selected.
		/// If the current unit selected was not nothing then the flashlights on the Worker(Unit) and Master should be set to a visibility state
		/// to false.
		/// Then update the Visibility state to the new UnitConfigurationViewModel instance so that the Worker(Unit) or Master can begin flashing
		/// </summary>
		public UnitConfigurationViewModel SelectedUnit
		{
			get
			{
				return this.selectedUnit;
			}

			set
			{
				// Picking the same unit again leaves its flashing untouched. A non-null value is
				// required, because it is dereferenced without a check.
				if (!ReferenceEquals(this.selectedUnit, value))
				{
					if (this.selectedUnit != null && (this.selectedUnit.Flashlights == Visibility.Visible))
					{
                        // The old unit's LEDs are stopped before the new unit's start, so only one
                        // unit flashes at a time.
                        this.model.StopFlashingLEDs(this.selectedUnit.Model);
                        this.selectedUnit.Flashlights = Visibility.Collapsed;
					}

					this.selectedUnit = value;
                    this.selectedUnit.Flashlights = Visibility.Visible;
                    this.model.StartFlashingLEDs(this.selectedUnit.Model);
                }
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the config wizard.
		/// If this flag is set to false, we need to not show this view. Check if there was a setting changed and now discard those changes.
		/// If this flag is set to true, then the wizard is about to be shown. Populate interesting values.
		/// </summary>
		public bool ShowConfigWizardView
		{
			get
			{
				return this.showConfigWizardView;
			}

			set
			{
				this.showConfigWizardView = value;
				
				if (this.showConfigWizardView)
				{
					((DelegateCommand)this.savingButton).RaiseCanExecuteChanged();
					((DelegateCommand)this.restoreButton).RaiseCanExecuteChanged();
				}

                // LEDs are stopped for every unit whenever this is set, both on opening and on
                // closing. An InvalidOperationException from the model is swallowed so that
                // showing or hiding the view still completes.
                try
                {
                    foreach (UnitConfigurationViewModel unitVM in this.Units)
                    {
                        this.model.StopFlashingLEDs(unitVM.Model);
                    }
                }
                catch (InvalidOperationException)
                {
                    // do nothing for now
                }
				
				this.NotifyPropertyChanged("ShowConfigWizardView");
			}
		}

		/// <summary>
		/// Gets or sets the Restore button command.
		/// </summary>
		public ICommand RestoreButton
		{
			get
			{
				return this.restoreButton;
			}

			set
			{
				this.restoreButton = value;
			}
		}
	#endregion
	
		#region ObservableCollection
		/// <summary>
		/// Gets the Units.
		/// </summary>
		public ObservableCollection<UnitConfigurationViewModel> Units
		{
			get
			{
				return this.units;
			}

			private set
			{
				this.units = value;
			}
		}
	    #endregion

		#region UnitsOfMeasurement
		/// <summary>
		/// Gets or sets the UnitsOfMeasurement which contains the enum and the enum's string.
		/// This would be used if someone wanted to change the string. The localization only needs to be done in one place now
		/// </summary>
		public ObservableCollection<UnitsOfMeasurement> UnitsOfMeasurement
		{
			get
			{
				return this.unitsOfMeasurement;
			}

			set
			{
				this.unitsOfMeasurement = value;
				// The notification is raised under the name "UnitsListEnum", not under this
				// property's own name.
				this.NotifyPropertyChanged("UnitsListEnum");
			}
		}
		#endregion
	
		/// <summary>
		/// Gets or sets a value indicating whether we are in the process of saving. Ie, waiting for feedback from the wrokers that they
		/// successfully saved.
		/// </summary>
		public bool IsSaving
		{
			get
			{
				return this.isSaving;
			}

			set
			{
				this.isSaving = value;
				((DelegateCommand)this.SavingButton).RaiseCanExecuteChanged();
				this.NotifyPropertyChanged("IsSaving");
			}
		}

		/// <summary>
		/// Gets the number of units shown by the configuration wizard, or "0" when no units of measurement are set.
		/// </summary>
		public string NumberOfUnits
		{
			get
			{
				// This checks UnitsOfMeasurement for null, but the count it reports is taken from
				// Units.
				if (this.UnitsOfMeasurement == null)
				{
					return "0";
				}

				return Units.Count.ToString(CultureInfo.CurrentCulture);
			}
		}

		#region SelectedUnits is UnitOfMeasurement

		/// <summary>
		/// Gets or sets UnitsOfMeasurement which indicates the currently selected classes like Imperial or Metric.
		/// </summary>
		public UnitsOfMeasurement SelectedUnits
		{
			get
			{
				return this.selectedUnits;
			}

			set
			{
				this.selectedUnits = value;
				// Any value other than Metric is treated as Imperial. MainViewModel's static
				// setting is updated as well, so the choice reaches the rest of the application.
				if (this.selectedUnits.Measurement == JaldeRix.UnitOfMeasurement.METRE)
				{ 
					this.UnitMeasure = Resource.CM;
					MainViewModel.CurrentUnitsOfMeasurement = JaldeRix.UnitOfMeasurement.METRE;
				}
				else
				{
					this.UnitMeasure = Resource.INCHES;
					MainViewModel.CurrentUnitsOfMeasurement = JaldeRix.UnitOfMeasurement.YARD;
				}

				// UnitMeasure's own setter raises no notification, so the change is announced
				// here.
				this.NotifyPropertyChanged("UnitMeasure");

				// This must run after CurrentUnitsOfMeasurement is set, so that each unit converts
				// its values against the new setting.
				this.UpdateUnitValues();
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets unitMeasure which stores the currently selected measurement.
		/// </summary>
		public string UnitMeasure
		{
			get
			{
				return this.unitMeasure;
			}

			set
			{
				this.unitMeasure = value;
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating the title to be display at the top, i.e. saving, configuration wizard.
		/// </summary>
		public string Title
		{
			get
			{
				return this.title;
			}

			set
			{
				this.title = value;
				this.NotifyPropertyChanged("Title");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the UnitsCombo should be enabled or disabled.
		/// </summary>
		public bool UnitsComboEnabled
		{
			get
			{
				return this.unitsComboEnabled;
			}

			set
			{
				this.unitsComboEnabled = value;
				NotifyPropertyChanged("UnitsComboEnabled");
			}
		}
		
		/// <summary>
        /// Gets or sets the handle to a method invoked when a save is finished.
		/// </summary>
        internal Action<Dictionary<CommsObjectState, Tuple<short, short, short>>> SaveCompleted 
		{ 
			get; 
			
			set; 
		}

		/// <summary>
		/// Gets or sets an instance of the CommsManager.
		/// </summary>
		internal CommsManager CommsManagerInstance
		{ 
			get 
			{ 
				return this.commsManager;
			}
			
			set
			{ 
				this.commsManager = value; 
			} 
		}

		/// <summary>
		/// This method will send off the units to be saved.
		/// </summary>
		/// <param name="value">
		/// A PeopleCounterAlgorithmLayer instance, i.e model. This may change at some point.
		/// </param>
		public void SavingButtonClicked(object value)
		{
		    // IsSaving and the title are set even when no SaveCompleted handler is attached. In
		    // that case nothing is saved and they are not reset here.
		    this.IsSaving = true;
		    this.Title = titleSavingSetting;

		    if (this.SaveCompleted != null)
		    {
                // Values are keyed by each unit's CommsObjectState. Two units sharing a model
                // would make Add throw an ArgumentException.
                Dictionary<CommsObjectState, Tuple<short, short, short>> unitsValues = new
                      Dictionary<CommsObjectState, Tuple<short, short, short>>();

                foreach (UnitConfigurationViewModel u in Units)
                {
                    // Parse incoming string to a short.
                    short x = short.Parse(u.PositionX, NumberStyles.Integer, CultureInfo.InvariantCulture);
                    // short.Parse throws on empty, non-numeric or out-of-range text, for example
                    // "40000", because short tops out at 32767. Saving is expected only after
                    // CanClickSave has ruled out error states.
                    short y = short.Parse(u.PositionY, NumberStyles.Integer, CultureInfo.InvariantCulture);
                    short height = short.Parse(u.Height, NumberStyles.Integer, CultureInfo.InvariantCulture);
                    // The tuple order is (x, y, height).
                    unitsValues.Add(u.Model, new Tuple<short, short, short>(x, y, height));
                }

                // Stop flashing when closed.
                foreach (UnitConfigurationViewModel unitVM in this.Units)
                {
                    this.model.StopFlashingLEDs(unitVM.Model);
                }

                // The handler receives the values only after every unit's LEDs have been stopped.
                SaveCompleted.Invoke(unitsValues);
		    }
		}

		/// <summary>
		/// This method is used when the Restore button is clicked. This Restore button, when the settings are saved, should revert back
		/// to the unit's initial settings when the dialog was opened. This is sort of an undo button.
		/// </summary>
		/// <param name="value">
		/// value is always null because RestoreButtonClicked on the Configuration wizard does not use a ICommand 'string' as a parameter.
		/// </param>
		public void RestoreButtonClicked(object value)
		{
            // The wizard is hidden first, which stops the flashing, and the restore dialog is
            // opened after that.
            this.ShowConfigWizardView = false;
		    this.restoreViewModel.RestoreFromWizard(this.CommsManagerInstance, this.model);
		}

		#region Error State Code

		/// <summary>
		/// This method is used to to show overall errors on the Configuration Wizard. For instance, if one the connected Worker(Unit), or 
		/// Master display errors, then we  want to disable the SavingButton command so they don't save incorrect settings
		/// </summary>
		public void CheckIfAnyErrorsUpdateStatusButton()
		{
            bool noUnitsHasError = true;
            foreach (UnitConfigurationViewModel u in Units)
            {
                if (u.GetViewModelErrorState() == ErrorInfoType.Error)
                {
                    noUnitsHasError = false;
                }
            }

            UnitsComboEnabled = noUnitsHasError;
		    // This writes the isSaving field directly, bypassing the IsSaving setter and its
		    // notification, and the value stored is the no-error flag.
		    isSaving = noUnitsHasError;

		    if (this.SavingButton != null)
		    {
                ((DelegateCommand)this.SavingButton).RaiseCanExecuteChanged();
		    }
		}
		#endregion

        /// <summary>
		/// This method is used to check the current state of the Save button. The button is only allowed to be used when the Worker(Unit), and Master
		/// contain no errors.
		/// </summary>
		/// <param name="value">
		/// value is always null because CanClickSave on the Configuration wizard does not use a ICommand 'string' as a parameter.
		/// </param>
		/// <returns>
		/// The return value is a boolean indicating that the save button is usable or not usable.
		/// </returns>
		internal bool CanClickSave(object value)
		{
			bool noUnitsHasError = true;
            foreach (UnitConfigurationViewModel u in Units)
            {
                if (u.GetViewModelErrorState() == ErrorInfoType.Error)
                {
                    noUnitsHasError = false;
                    // One unit in error is enough to block saving, so the loop stops at the first
                    // one found.
                    break;
                }
            }
            
			return noUnitsHasError;
		}
	
        /// <summary>
		/// This method is used to determine when the restore button is clickable. Regardless of error state, this button should allow the user to restore a unit
		/// that is set to the same state since the dialog opened.
		/// </summary>
		/// <param name="value">
		/// value is always null because CanClickRestore on the Configuration wizard does not use a ICommand 'string' as a parameter.
		/// </param>
		/// <returns>
		/// The return value is a boolean indicating that the restore button should be usable or not usable.
		/// </returns>
		internal bool CanClickRestore(object value)
		{
			// Restore is always enabled, whatever error state the units are in.
			return true;
		}

		/// <summary>
		/// This method is used to trigger each unit configuration to update it's values when the selected units of measurement change.
		/// </summary>
		private void UpdateUnitValues()
		{
			foreach (UnitConfigurationViewModel u in Units)
			{
				u.UnitsOfMeasurementChanged();
			}
		}
	}
}
