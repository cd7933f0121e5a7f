using System.Windows.Media;
using PeopleCounterModel;
using UniversalModel;
using Resource = EVRONO.Windows.Resource;

namespace EVRONO
{
    /// <summary>
    /// One row of the registers list: a register (counter) on the unit, the count line it counts
    /// when it is a line register, and how the row is labelled and coloured.
    /// </summary>
    public class RegisterModel
    {
        /// <summary>
        /// The colours count lines are drawn in, by line index; the ground plane uses the same ones.
        /// </summary>
        internal static readonly Brush[] LineColours = { Brushes.DodgerBlue, Brushes.OrangeRed, Brushes.LimeGreen, Brushes.Gold, Brushes.MediumOrchid, Brushes.Turquoise, Brushes.HotPink, Brushes.SandyBrown };

        /// <summary>
        /// The build version of the unit the register is on.
        /// </summary>
        private readonly string buildVersion;

        /// <summary>
        /// Initializes a new instance of the RegisterModel class.
        /// </summary>
        /// <param name="counterModel">The register, or null for a count line without one</param>
        /// <param name="countLineModel">The count line the register counts, or null</param>
        /// <param name="buildVersion">The build version of the unit</param>
        internal RegisterModel(IndividualCounterModel counterModel, IndividualCountLineModel countLineModel, string buildVersion)
        {
            this.CounterModel = counterModel;
            this.CountLineModel = countLineModel;
            this.buildVersion = buildVersion;
        }

        /// <summary>
        /// Gets the register, or null.
        /// </summary>
        internal IndividualCounterModel CounterModel { get; private set; }

        /// <summary>
        /// Gets the count line, or null.
        /// </summary>
        internal IndividualCountLineModel CountLineModel { get; private set; }

        /// <summary>
        /// Gets the type of the register. Builds without registers (up to the CAN IO support build)
        /// count on lines alone, so every row there is a line register.
        /// </summary>
        internal AvailableCounterTypes CounterType
        {
            get
            {
                if (this.CounterModel != null && BuildVersionValidator.BuildRevisionGreaterThan(this.buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
                {
                    return this.CounterModel.CounterType;
                }

                return AvailableCounterTypes.BASIC_LINE;
            }
        }

        /// <summary>
        /// Gets the name shown for the row: the register's name, or the count line's when there is
        /// no register.
        /// </summary>
        public string Identity
        {
            get
            {
                if (this.CounterModel != null && BuildVersionValidator.BuildRevisionGreaterThan(this.buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
                {
                    return this.CounterModel.CounterName;
                }

                return this.CountLineModel != null ? this.CountLineModel.Name : string.Empty;
            }
        }

        /// <summary>
        /// Gets the colour of the row: its count line's colour, or grey for a register that counts
        /// no single line.
        /// </summary>
        /// <returns>The brush for the row</returns>
        public Brush ToColour()
        {
            if (this.CountLineModel == null)
            {
                return Brushes.Gray;
            }

            return LineColours[this.CountLineModel.Index % LineColours.Length];
        }

        /// <summary>
        /// Gets the colour that marks the register's type.
        /// </summary>
        /// <returns>The brush for the type</returns>
        public Brush ToTypeColour()
        {
            switch (this.CounterType)
            {
                case AvailableCounterTypes.BASIC_LINE:
                    return Brushes.SteelBlue;
                case AvailableCounterTypes.BASIC_EXTERNAL:
                    return Brushes.Teal;
                case AvailableCounterTypes.SEQUENTIAL:
                    return Brushes.DarkOrange;
                case AvailableCounterTypes.ALTERNATIVE:
                    return Brushes.MediumPurple;
                case AvailableCounterTypes.SUMMATION:
                    return Brushes.SeaGreen;
                case AvailableCounterTypes.TAMPER:
                    return Brushes.Firebrick;
                default:
                    return Brushes.Gray;
            }
        }

        /// <summary>
        /// Gets the name of the register's type.
        /// </summary>
        /// <returns>The type name</returns>
        public string ToType()
        {
            switch (this.CounterType)
            {
                case AvailableCounterTypes.BASIC_LINE:
                    return Resource.ADDREGISTER_BASIC;
                case AvailableCounterTypes.SEQUENTIAL:
                    return Resource.ADDREGISTER_SEQUENTIAL;
                case AvailableCounterTypes.ALTERNATIVE:
                    return Resource.ADDREGISTER_ALTERNATIVE;
                case AvailableCounterTypes.SUMMATION:
                    return Resource.ADDREGISTER_SUMMATION;
                case AvailableCounterTypes.TAMPER:
                    return Resource.MAINMENU_TAMPER_DETECTION;
                case AvailableCounterTypes.BASIC_EXTERNAL:
                    return IndividualCounterModel.ExternalRegisterFriendlyName.TrimEnd(' ', ':');
                case AvailableCounterTypes.CORRUPT:
                    return IndividualCounterModel.CorruptRegisterFriendlyName.TrimEnd(' ', ':');
                default:
                    return IndividualCounterModel.CustomRegisterFriendlyName.TrimEnd(' ', ':');
            }
        }
    }
}
