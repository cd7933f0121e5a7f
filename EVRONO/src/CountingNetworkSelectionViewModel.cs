namespace EVRONO {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Input;
    using JaldeRix.Commands;
    using UniversalModel;
    using VelriBex;
    using Resource = EVRONO.Windows.Resource;

    /// <summary>
    /// One counting network offered for selection, named after its master.
    /// </summary>
    public class CountingNetworkViewModel {
        internal CountingNetworkViewModel(AlgorithmLayerBase algorithmLayer) {
            this.AlgorithmLayer = algorithmLayer;
        }

        /// <summary>
        /// Gets the network's name, from its master's CAN ID.
        /// </summary>
        public string Name {
            get {
                return Resource.MASTER + " (#" + this.AlgorithmLayer.GroupModel.Master.CanID.ToString(CultureInfo.InvariantCulture) + ")";
            }
        }

        internal AlgorithmLayerBase AlgorithmLayer { get; private set; }
    }

    /// <summary>
    /// Lets the user choose which of the people counting networks found on the connection to set
    /// up, the only kind the program sets up; the owner supplies the handler that Next passes the
    /// chosen network to.
    /// </summary>
    public class CountingNetworkSelectionViewModel : ViewModelBase {
        private bool showCountingNetworkSelectionView;
        private CountingNetworkViewModel selectedNetwork;

        internal CountingNetworkSelectionViewModel(ReadOnlyCollection<AlgorithmLayerBase> algorithmLayers) {
            this.Networks = new List<CountingNetworkViewModel>();
            foreach (AlgorithmLayerBase layer in algorithmLayers.OfType<PeopleCounterAlgorithmLayer>()) {
                this.Networks.Add(new CountingNetworkViewModel(layer));
            }

            this.Next = new DelegateCommand(this.NextClicked, o => this.selectedNetwork != null);

            PritaraEventManager.GetInstance().HandleEvent<HideAllDialogsEvent>((payload) => {
                this.ShowCountingNetworkSelectionView = false;
            });
        }

        // The networks to choose from.
        public List<CountingNetworkViewModel> Networks { get; private set; }

        // The network the user has chosen; Next is enabled once there is one.
        public CountingNetworkViewModel SelectedNetwork {
            get {
                return this.selectedNetwork;
            }

            set {
                this.selectedNetwork = value;
                (this.Next as DelegateCommand).RaiseCanExecuteChanged();
                this.NotifyPropertyChanged("SelectedNetwork");
            }
        }

        // Indicates to the UI whether the dialog should be displayed.
        public bool ShowCountingNetworkSelectionView {
            get {
                return this.showCountingNetworkSelectionView;
            }

            set {
                this.showCountingNetworkSelectionView = value;
                this.NotifyPropertyChanged("ShowCountingNetworkSelectionView");
            }
        }

        // The Next button command
        public ICommand Next { get; private set; }

        // Called with the chosen network when Next is clicked.
        internal Action<AlgorithmLayerBase> SelectedCountingNetworkHandler { get; set; }

        private void NextClicked(object obj) {
            if (this.SelectedCountingNetworkHandler != null && this.selectedNetwork != null) {
                this.SelectedCountingNetworkHandler(this.selectedNetwork.AlgorithmLayer);
            }
        }
    }
}
