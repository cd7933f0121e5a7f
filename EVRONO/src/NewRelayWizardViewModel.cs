/*
 * Drives a dialog in which the user marks one unit as master, and the dialog then hands back that
 * master and the remaining units. The constructor wraps each non-tool comms object in a
 * UnitViewModel, skipping objects with a particular main-image build. Toggling a unit's master
 * state flashes or stops that unit's LEDs on the network layer and re-evaluates whether Next can
 * run. Next stops every unit's LEDs and passes master and slaves to RelayMasterAssignedHandler,
 * which the owner must set.
 */
namespace EVRONO {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using JaldeRix.Commands;
    using CommsModel;
    using VelriBex;
    using UniversalModel;

    public class NewRelayWizardViewModel : ViewModelBase {
        private bool showRelayView = false;
        private NetworkLayerModel model;
        private CommsManager commsManager;

        /// <summary>
        /// Both arguments are required; passing null throws ArgumentException.
        /// </summary>
        internal NewRelayWizardViewModel(CommsManager commsManager, NetworkLayerModel networkLayer) {
            if (commsManager == null) {
                throw new ArgumentException("Communications manager can not be null");
            }

            if (networkLayer == null) {
                throw new ArgumentException("Network layer can not be null");
            }

            this.Next = new DelegateCommand(this.NextClicked, this.CanClickNext);
            this.commsManager = commsManager;
            this.model = networkLayer;

            this.Units = new ObservableCollection<UnitViewModel>();

            // The unit list is built once here, so units that connect later do not appear in this
            // dialog.
            foreach (CommsObjectState commState in this.commsManager.CommsObjectsMinusTools) {              
                if (commState.MainImage.Build != BuildVersionValidator.MajorCANIOBuildVersion) {
                    UnitViewModel unitModel = new UnitViewModel(commState);
                    // Keeps the Next button and the physical LEDs in step with each checkbox
                    // change.
                    unitModel.MasterStateChangedHandler = (state, commsObject) => {
                        (this.Next as DelegateCommand).RaiseCanExecuteChanged();

                        if (state) {
                            this.model.StartFlashingLEDs(commsObject);
                        } else {
                            this.model.StopFlashingLEDs(commsObject);
                        }
                    };

                    this.Units.Add(unitModel);
                }
            }

            // Any global hide request closes this dialog through the ShowRelayView setter, which
            // also stops the LEDs.
            PritaraEventManager.GetInstance().HandleEvent<HideAllDialogsEvent>((payload) => {
                this.ShowRelayView = false;
            });
        }

        public ICommand Next { get; set; }

        public ObservableCollection<UnitViewModel> Units { get; set; }

        public bool ShowRelayView {
            get {
                return this.showRelayView;
            }

            set {
                this.showRelayView = value;

                // Refreshes Next on opening, because master flags may have changed since the
                // button was last evaluated.
                if (this.showRelayView) {
                    (this.Next as DelegateCommand).RaiseCanExecuteChanged();
                }

                // LEDs are stopped both when the dialog opens and when it closes, so no unit
                // flashes from an earlier session; a stop on an unconnected unit throws, and the
                // loop goes on with the next unit.
                foreach (UnitViewModel unit in this.Units) {
                    try {
                        this.model.StopFlashingLEDs(unit.CommsObject);
                    } catch (InvalidOperationException) {
                        // Ignore as this occurs when all units are not connected.
                    }
                }

                this.NotifyPropertyChanged("ShowRelayView");    
            }
        }

        internal Action<CommsObjectState, IEnumerable<CommsObjectState>> RelayMasterAssignedHandler { get; set; }

        /// <summary>
        /// Runs nothing when no handler is set. The master is the last unit in Units marked
        /// IsMaster, and each unmarked unit goes to the slaves list.
        /// </summary>
        public void NextClicked(object o) {
            if (this.RelayMasterAssignedHandler != null) {
                CommsObjectState master = null;
                List<CommsObjectState> slaves = new List<CommsObjectState>();

                // Determine the master and the slaves
                foreach (var unit in this.Units) {
                    if (unit.IsMaster) {
                        master = unit.CommsObject;
                    } else {
                        slaves.Add(unit.CommsObject);
                    }

                    // Unlike the ShowRelayView setter, this loop does not catch
                    // InvalidOperationException from StopFlashingLEDs. In that case the exception
                    // propagates and the handler is not called.
                    this.model.StopFlashingLEDs(unit.CommsObject);
                }
                
                this.RelayMasterAssignedHandler(master, slaves);
            }
        }

        /// <summary>
        /// True as soon as any unit is marked master; false when Units is empty.
        /// </summary>
        internal bool CanClickNext(object o) {
            bool masterIsSet = false;

            foreach (var unit in this.Units) {
                if (unit.IsMaster) {
                    masterIsSet = true;
                }
            }

            return masterIsSet;
        }
    }
}
