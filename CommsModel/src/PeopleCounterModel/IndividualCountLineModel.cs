/*
 * Holds one count line: its definition key number, the firmware build version, enabled and relay
 * flags, count mode, points and display name. A static pair of methods converts between the
 * CountMode enum and the CountModeModel flag set used for editing. The constructor requires a
 * non-blank build version, which Index uses to pick the key base, and a new line starts disabled.
 * Disable, DisableKeepName and MoveDataToHereWithoutName are the steps CountLinesModel uses to
 * remove and compact lines. DataSectionEqual compares everything except the key number; Equals
 * also compares the number.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using System.Windows;

using DorlaTia.BlackfinCore;



namespace PeopleCounterModel
{
    // this model holds all the countlines data, plus a bit of extra data to help the interface (name) and the firmware (build version, number)
    // it can tell if two countlines have equal data sections, or if the whole model is equal

    internal class IndividualCountLineModel
    {
        // this method is used for current editing and data comparison
        internal static CountModeModel CreateCountModeModel(CountMode mode)
        {
            // Sets Immediate or Deferred, plus one sub-flag: IMMEDIATE_ANTI_DITHER sets
            // AntiDither, DEFERRED_COUNT_U_TURNS sets CountUTurns, DEFERRED_ONLY_COUNT_U_TURNS
            // sets CountUTurnsOnly, and plain DEFERRED sets SubModesDisabled. NOT_SET matches no
            // case, so the model comes back exactly as constructed.
            CountModeModel model = new CountModeModel();

            switch (mode)
            {
                case CountMode.IMMEDIATE:
                case CountMode.IMMEDIATE_ANTI_DITHER:
                    {
                        model.Deferred = false;
                        model.Immediate = true;

                        if (CountMode.IMMEDIATE_ANTI_DITHER == mode)
                        {
                            model.AntiDither = true;
                        }
                        else
                        {
                            model.AntiDither = false;
                        }
                        break;
                    }
                case CountMode.DEFERRED:
                case CountMode.DEFERRED_COUNT_U_TURNS:
                case CountMode.DEFERRED_ONLY_COUNT_U_TURNS:
                    {
                        model.Deferred = true;
                        model.Immediate = false;

                        if (CountMode.DEFERRED_COUNT_U_TURNS == mode)
                        {
                            model.CountUTurns = true;
                        }
                        else if (CountMode.DEFERRED_ONLY_COUNT_U_TURNS == mode)
                        {
                            model.CountUTurnsOnly = true;
                        }
                        else
                        {
                            model.SubModesDisabled = true;
                        }
                        break;
                    }
            }

            return model;
        }

        // this method being complementary to the one just above
        internal static CountMode CreateCountMode(CountModeModel model)
        {
            // Immediate is checked before Deferred, and CountUTurns before CountUTurnsOnly, so
            // those win when both are set. A model with neither Immediate nor Deferred set yields
            // IMMEDIATE, so NOT_SET is never returned.
            CountMode mode = CountMode.IMMEDIATE;

            if (model.Immediate)
            {
                mode = CountMode.IMMEDIATE;

                if (model.AntiDither)
                {
                    mode = CountMode.IMMEDIATE_ANTI_DITHER;
                }
            }
            else if (model.Deferred)
            {
                mode = CountMode.DEFERRED;

                if (model.CountUTurns)
                {
                    mode = CountMode.DEFERRED_COUNT_U_TURNS;
                }
                else if (model.CountUTurnsOnly)
                {
                    mode = CountMode.DEFERRED_ONLY_COUNT_U_TURNS;
                }
            }

            return mode;
        }

        internal ObservableCollection<Point> CountlinePoints { get; private set; }
        internal bool Enabled { get; set; }
        internal bool RelayOutputEnabled { get; set; }
        internal CountMode CountMode { get; set; }

        /// <summary>
        /// Flash key of this line's definition, fixed at construction and never copied between
        /// lines; Index is derived from it.
        /// </summary>
        internal UInt16 Number { get; private set; }
        internal String PhysicalParentBuildVersion { get; private set; }
        /// <summary>
        /// Zero-based slot: Number minus the first definition key of whichever layout the build
        /// version selects. Example: Number = FKE_COUNTER_LINEDEF00 + 3 on a newer build gives 3.
        /// Throws if the build version is blank.
        /// </summary>
        internal UInt16 Index 
        { 
            get 
            {
                if (String.IsNullOrEmpty(PhysicalParentBuildVersion) == true || String.IsNullOrWhiteSpace(PhysicalParentBuildVersion) == true)
                {
                    throw new InvalidOperationException(System.Reflection.MethodInfo.GetCurrentMethod().Name + " PhysicalParentBuildVersion must be populated");
                }

                if (UniversalModel.BuildVersionValidator.BuildRevisionGreaterThan(PhysicalParentBuildVersion, UniversalModel.BuildVersionValidator.CANIOSupportMinBuildVersion) == true)
                {
                    return (UInt16)(this.Number - (ushort)Flash_Countlines.FKE_COUNTER_LINEDEF00);
                }

                return (UInt16)(this.Number - (ushort)Flash_Countlines.FKE_LINEDEF0);
            } 
        }

        internal String Name { get; set; }


        /// <summary>
        /// A non-blank build version is required because Index and the layout checks depend on it.
        /// The new line starts disabled, with no points, mode NOT_SET and an empty name.
        /// </summary>
        internal IndividualCountLineModel(UInt16 lineNumber, string parentBuildVersion)
        {
            if (String.IsNullOrEmpty(parentBuildVersion) == true || String.IsNullOrWhiteSpace(parentBuildVersion) == true)
            {
                throw new InvalidOperationException(System.Reflection.MethodInfo.GetCurrentMethod().Name + " parentBuildVersion must be populated");
            }

            CountlinePoints = new ObservableCollection<Point>(); 
            Number = lineNumber;
            PhysicalParentBuildVersion = parentBuildVersion;
            Disable();
        }

        /// <summary>
        /// Keeps only the first and last points. Example: with five points p0 to p4, index 1 is
        /// removed three times, leaving p0 and p4. A line with two or fewer points is left
        /// unchanged.
        /// </summary>
        internal void Reset()
        {
            if (CountlinePoints != null)
            {
                if (CountlinePoints.Count > 2)
                {
                    Int32 initialNumPoints = CountlinePoints.Count;
                    for (Int32 pointsLoop = 0; pointsLoop < (initialNumPoints - 2); pointsLoop++)
                    {
                        CountlinePoints.RemoveAt(1);
                    }
                }
            }
        }

        internal void Flip()
        {
            if (CountlinePoints != null)
            {
                // flip the order of the countline points
                // the second one is now first, the first is second

                ObservableCollection<Point> oldPoints = new ObservableCollection<Point>();
                // Points are copied out first because the same collection is then cleared and
                // refilled in reverse; the instance is never replaced, so holders of
                // CountlinePoints see the change.
                foreach (Point point in CountlinePoints)
                {
                    oldPoints.Add(point);
                }


                CountlinePoints.Clear();
                foreach (Point point in oldPoints.Reverse())
                {
                    CountlinePoints.Add(point);
                }
            }
        }


        /// <summary>
        /// Full reset, including the name; used for newer builds, where the name lives in its own
        /// key.
        /// </summary>
        internal void Disable()
        {
            DisableKeepName();
            Name = String.Empty;
        }


        /// <summary>
        /// Clears flags, mode and points but leaves Name and Number, so the slot keeps its
        /// identity.
        /// </summary>
        internal void DisableKeepName()
        {
            Enabled = false;

            RelayOutputEnabled = false;

            CountMode = CountMode.NOT_SET;

            if (CountlinePoints != null)
            {
                CountlinePoints.Clear();
            }
        }


        /// <summary>
        /// Compares points pairwise by position, then name, flags, mode and build version. Number
        /// is not compared, so two different slots holding the same line count as equal. A null
        /// argument gives false.
        /// </summary>
        internal Boolean DataSectionEqual(IndividualCountLineModel countline)
        {
            if (countline == null)
            {
                return false;
            }


            if (CountlinePoints == null && countline.CountlinePoints != null ||
                CountlinePoints != null && countline.CountlinePoints == null)
            {
                return false;
            }


            if (CountlinePoints.Count != countline.CountlinePoints.Count)
            {
                return false;
            }

            for (Int32 i = 0; i < CountlinePoints.Count; ++i)
            {
                if ((CountlinePoints[i].X != countline.CountlinePoints[i].X) ||
                    (CountlinePoints[i].Y != countline.CountlinePoints[i].Y))
                {
                    return false;
                }
            }


            if (Name.Equals(countline.Name) == false ||
                Enabled != countline.Enabled ||
                RelayOutputEnabled != countline.RelayOutputEnabled ||
                CountMode != countline.CountMode ||
                PhysicalParentBuildVersion.Equals(countline.PhysicalParentBuildVersion) == false)
            {
                return false;
            }



            return true;
        }


        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Any obj that is not a line casts to null, which DataSectionEqual rejects before
            // countline.Number is read.
            IndividualCountLineModel countline = obj as IndividualCountLineModel;


            if (DataSectionEqual(countline) == true && Number == countline.Number)
            {
                return true;
            }


            return false;
        }

        /// <summary>
        /// Uses only fields that Equals also compares, not points or Number, so equal lines always
        /// get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode() ^
                   Enabled.GetHashCode() ^
                   RelayOutputEnabled.GetHashCode() ^
                   CountMode.GetHashCode() ^
                   PhysicalParentBuildVersion.GetHashCode();
        }


        // meh gui thing for copying all the properties over
        internal void MoveDataToHere(IndividualCountLineModel countline)
        {
            if (countline == null)
            {
                throw new ArgumentNullException("countline", System.Reflection.MethodInfo.GetCurrentMethod().Name + " countline can not be null");
            }

            // Copies the data section and then the name; Number is not copied, so this line keeps
            // its own slot.
            MoveDataToHereWithoutName(countline);

            Name = countline.Name;
        }


        // meh gui thing for copying all the properties over
        internal void MoveDataToHereWithoutName(IndividualCountLineModel countline)
        {
            if (countline == null)
            {
                throw new ArgumentNullException("countline", System.Reflection.MethodInfo.GetCurrentMethod().Name + " countline can not be null");
            }


            // Copies flags, mode and build version, then replaces this line's points with copies
            // of the source's. Number and Name stay, which lets CountLinesModel compaction keep
            // slot names fixed.
            Enabled = countline.Enabled;
            CountMode = countline.CountMode;
            RelayOutputEnabled = countline.RelayOutputEnabled;
            PhysicalParentBuildVersion = countline.PhysicalParentBuildVersion;

            CountlinePoints.Clear();
            foreach (Point point in countline.CountlinePoints)
            {
                CountlinePoints.Add(new Point(point.X, point.Y));
            }
        }



        public override string ToString()
        {
            String strPoints = String.Empty;
            foreach (Point point in CountlinePoints)
            {
                strPoints = strPoints + " X " + point.X + " Y " + point.Y;
            }

            return "Name " + Name +
                   " Enabled " + Enabled.ToString() +
                   " RelayOutputEnabled " + RelayOutputEnabled.ToString() +
                   " CountMode " + CountMode +
                   " Number " + Number.ToString() + 
                   " PhysicalParentBuildVersion " + PhysicalParentBuildVersion +
                   " CountlinePoints " + strPoints; 
        }
    }
}
