using System.Windows.Input;
using System.Windows.Media;
using JaldeRix.Commands;
using VelriBex;
namespace EVRONO
{
    /// <summary>
    /// The view model for the individual register
    /// </summary>
    public class RegisterViewModel : ViewModelBase
    {
        /// <summary>
        /// The model
        /// </summary>
        private readonly RegisterModel model;

        /// <summary>
        /// indicates whether we can move this register
        /// </summary>
        private bool canMove;

        /// <summary>
        /// The count
        /// </summary>
        private long userCount;

        /// <summary>
        /// The count from the system
        /// </summary>
        private long systemCount;

        /// <summary>
        /// Whether we are subtracting this
        /// </summary>
        private bool subtract;

        /// <summary>
        /// Whether to show the move up button
        /// </summary>
        private bool showUp;

        /// <summary>
        /// Whether to show the move down button
        /// </summary>
        private bool showDown;

        /// <summary>
        /// Whether to show the delete button
        /// </summary>
        private bool showDelete;

        /// <summary>
        /// Whether to show the edit button
        /// </summary>
        private bool showEdit;

        /// <summary>
        /// Whether this register should take the focus
        /// </summary>
        private bool giveFocus;

        /// <summary>
        /// Initializes a new instance of the RegisterViewModel class
        /// </summary>
        /// <param name="rm">The model for this view model</param>
        public RegisterViewModel(RegisterModel rm)
        {
            this.model = rm;
            // Move buttons start hidden until UpdateUpDownButtons runs with both commands set.
            this.ShowUp = false;
            this.ShowDown = false;
        }

        /// <summary>
        /// Gets or sets the edit button command
        /// </summary>
        public ICommand EditButton { get; set; }

        /// <summary>
        /// Gets or sets the delete button command
        /// </summary>
        public ICommand DeleteButton { get; set; }

        /// <summary>
        /// Gets or sets the move up command
        /// </summary>
        public ICommand MoveUpCommand { get; set; }

        /// <summary>
        /// Gets or sets the move dowm command
        /// </summary>
        public ICommand MoveDownCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to show the move up button
        /// </summary>
        public bool ShowUp
        {
            get
            {
                return this.showUp;
            }
            set
            {
                this.showUp = value;
                this.NotifyPropertyChanged("ShowUp");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the move down button
        /// </summary>
        public bool ShowDown
        {
            get
            {
                return this.showDown;
            }

            set
            {
                this.showDown = value;
                this.NotifyPropertyChanged("ShowDown");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the delete button
        /// </summary>
        public bool ShowDelete
        {
            get
            {
                return this.showDelete;
            }

            set
            {
                this.showDelete = value;
                this.NotifyPropertyChanged("ShowDelete");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the edit button
        /// </summary>
        public bool ShowEdit
        {
            get
            {
                return this.showEdit;
            }

            set
            {
                this.showEdit = value;
                this.NotifyPropertyChanged("ShowEdit");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this register should take the focus
        /// </summary>
        public bool GiveFocus
        {
            get
            {
                return this.giveFocus;
            }

            set
            {
                this.giveFocus = value;
                this.NotifyPropertyChanged("GiveFocus");
            }
        }

        /// <summary>
        /// Gets the model for the view model
        /// </summary>
        public RegisterModel Model
        {
            get { return this.model; }
        }

        /// <summary>
        /// Gets the identity for the model
        /// </summary>
        public string Identity
        {
            get { return this.model.Identity; }
        }

        /// <summary>
        /// Gets the colour using the model translator
        /// </summary>
        public Brush Colour
        {
            // The colour and type brushes come from the model each time they are read and carry no
            // change notification.
            get { return this.model.ToColour(); }
        }

        /// <summary>
        /// Gets the type colour using the model translator
        /// </summary>
        public Brush TypeColour
        {
            get { return this.model.ToTypeColour(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether we can move the register
        /// </summary>
        public bool CanMove
        {
            get
            {
                return this.canMove;
            }

            set
            {
                this.canMove = value;
                this.NotifyPropertyChanged("CanMove");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this register is in the registers
        /// </summary>
        public bool InUse { get; set; }

        /// <summary>
        /// Gets the type using the model translator
        /// </summary>
        public string RegisterType
        {
            get { return this.model.ToType(); }
        }

        /// <summary>
        /// Gets or sets the user count
        /// </summary>
        public long UserCount
        {
            get
            {
                return this.userCount;
            }
            set
            {
                // The count setters raise change notifications only when the value actually
                // changes, keeping frequent count updates from redrawing unchanged rows.
                if (this.userCount != value)
                {
                    this.userCount = value;
                    this.NotifyPropertyChanged("UserCount");
                }
            }
        }

        /// <summary>
        /// Gets or sets the system count
        /// </summary>
        public long SystemCount
        {
            get
            {
                return this.systemCount;
            }

            set
            {
                if (this.systemCount != value)
                {
                    this.systemCount = value;
                    this.NotifyPropertyChanged("SystemCount");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this register will be subtracted in the outputs
        /// </summary>
        public bool Subtract
        {
            get
            {
                return this.subtract;
            }

            set
            {
                this.subtract = value;
                this.NotifyPropertyChanged("Subtract");
            }
        }

        /// <summary>
        /// Update the up and down buttons
        /// </summary>
        public void UpdateUpDownButtons()
        {
            // Both commands must be assigned before the buttons can be updated; otherwise the
            // current visibility stays as it is.
            if (this.MoveUpCommand != null && this.MoveDownCommand != null)
            {
                // Each button is shown only when its command can run for this register, for
                // example the top item would get no up button if CanExecute refuses it.
                this.ShowUp = (this.MoveUpCommand as DelegateCommand).CanExecute(this);
                this.ShowDown = (this.MoveDownCommand as DelegateCommand).CanExecute(this);
            }
        }
    }
}
