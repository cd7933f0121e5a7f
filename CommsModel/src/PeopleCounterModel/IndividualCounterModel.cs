/*
 * Holds one counter register, identified by its flash ID, with a type, display name, relay flag
 * and script. Assigning the DISABLED type resets the name, relay flag and script, and several
 * methods depend on that side effect. SwapEntriesDataNotFlashID moves the contents of two counters
 * across while each keeps its flash ID, which is how counters are reordered. FriendlyName builds a
 * display string from a type prefix and the script's own description.
 */
using System;

using System.Windows;


using System.Reflection;
using DorlaTia.BlackfinCore;



namespace PeopleCounterModel
{
    // this model holds all the counter settings for an individual counter, plus a bit of extra info for the interface (name)

    public class IndividualCounterModel
    {
        // this method is used when reordering counters - it just swaps everything except the flash ID across
        internal static void SwapEntriesDataNotFlashID(IndividualCounterModel counter1, IndividualCounterModel counter2)
        {
            if (counter1 == null)
            {
                throw new ArgumentNullException("register1", MethodInfo.GetCurrentMethod().Name + " register1 can not be null");
            }
            if (counter2 == null)
            {
                throw new ArgumentNullException("register2", MethodInfo.GetCurrentMethod().Name + " register2 can not be null");
            }


            // Equal counters, including the same instance passed twice, are left unchanged.
            if (counter1.Equals(counter2) == true)
            {
                return;
            }


            UInt16 counter1FlashID = counter1.CounterFlashID;
            UInt16 counter2FlashID = counter2.CounterFlashID;


            // copy 1 > temp
            IndividualCounterModel temp = new IndividualCounterModel(UInt16.MaxValue);

            // In each copy the type is assigned after the name and relay flag, and assigning
            // DISABLED resets the counter. A disabled counter therefore always ends up with an
            // empty name, relay off and a reset script.
            temp.CounterName = counter1.CounterName;
            temp.CounterType = counter1.CounterType;
            temp.RelayOutputEnabled = counter1.RelayOutputEnabled;
            temp.CounterType = counter1.CounterType;

            // Scripts are deep-copied only for types other than DISABLED; a disabled counter keeps
            // the script that was just reset.
            if (counter1.CounterType != AvailableCounterTypes.DISABLED)
            {
                temp.CounterScript = CounterScriptModel.Copy(counter1.CounterScript);
            }


            // reset 1
            counter1.ResetIndividualCounterModel();


            // copy 2 > 1
            counter1.CounterFlashID = counter1FlashID;

            counter1.CounterName = counter2.CounterName;
            counter1.RelayOutputEnabled = counter2.RelayOutputEnabled;
            counter1.CounterType = counter2.CounterType;

            if (counter2.CounterType != AvailableCounterTypes.DISABLED)
            {
                counter1.CounterScript = CounterScriptModel.Copy(counter2.CounterScript);
            }


            // reset 2
            counter2.ResetIndividualCounterModel();

            // copy temp > 2
            counter2.CounterFlashID = counter2FlashID;

            counter2.CounterName = temp.CounterName;
            counter2.RelayOutputEnabled = temp.RelayOutputEnabled;
            counter2.CounterType = temp.CounterType;

            if (temp.CounterType != AvailableCounterTypes.DISABLED)
            {
                counter2.CounterScript = CounterScriptModel.Copy(temp.CounterScript);
            }
        }


        /// <summary>
        /// Starts as DISABLED. The setter resets the counter whenever DISABLED is assigned, even if
        /// the type was already DISABLED.
        /// </summary>
        private AvailableCounterTypes m_counterType = AvailableCounterTypes.DISABLED;
        internal AvailableCounterTypes CounterType
        {
            get
            {
                return m_counterType;
            }
            set
            {
                m_counterType = value;

                if (m_counterType == AvailableCounterTypes.DISABLED)
                {
                    ResetIndividualCounterModel();
                }
            }
        }

        internal Boolean RelayOutputEnabled { get; set; }   
        internal String CounterName { get; set; }
        internal CounterScriptModel CounterScript { get; private set; }
        internal UInt16 CounterFlashID { get; private set; }
        /// <summary>
        /// Offset of the flash ID from FKE_COUNTER_RULE00, cast to UInt16. Example: flash ID RULE00
        /// + 2 gives 2. An ID below RULE00 wraps around to a large value.
        /// </summary>
        internal UInt16 CounterIndex 
        { 
            get 
            {
                return (UInt16)(CounterFlashID - (ushort)Flash_Countlines.FKE_COUNTER_RULE00);
            } 
        }




        /// <summary>
        /// The reset runs first, so CounterScript exists before the flash ID is set; the ID can
        /// only be changed from inside this class.
        /// </summary>
        internal IndividualCounterModel(UInt16 flashID)
        {
            ResetIndividualCounterModel();
            CounterFlashID = flashID;
        }


        /// <summary>
        /// Reuses the existing script instance and creates one only when none exists. The type and
        /// flash ID are left unchanged.
        /// </summary>
        private void ResetIndividualCounterModel()
        {
            CounterName = String.Empty;
            RelayOutputEnabled = false;

            if (CounterScript != null)
            {
                CounterScript.ResetScriptModel();
            }
            else
            {
                CounterScript = new CounterScriptModel();
            }
        }


        /// <summary>
        /// Compares type, flash ID, name and script, but not RelayOutputEnabled. The scripts must
        /// either both be null or both be present.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            
            IndividualCounterModel register = obj as IndividualCounterModel;
            if (register == null)
            {
                return false;
            }


            if ((register.CounterScript == null && CounterScript != null) ||
                (register.CounterScript != null && CounterScript == null))
            {
                return false;
            }


            if (register.CounterScript != null && CounterScript != null)
            {
                return register.CounterType == CounterType &&
                       register.CounterFlashID == CounterFlashID &&
                       String.Equals(register.CounterName, CounterName) &&
                       register.CounterScript.Equals(CounterScript) == true;
            }


            return register.CounterType == CounterType &&
                   register.CounterFlashID == CounterFlashID &&
                   String.Equals(register.CounterName, CounterName);
        }

        public override int GetHashCode()
        {
            // Hashes the same fields Equals compares, so equal counters get equal hashes.
            return CounterType.GetHashCode() ^
                   CounterName.GetHashCode() ^
                   CounterScript.GetHashCode() ^
                   CounterFlashID.GetHashCode();
        }


        public override string ToString()
        {
            if (CounterScript != null)
            {
                return "Flash ID " + CounterFlashID +
                       " Index " + CounterIndex +
                       " Name "  + CounterName +
                       " Type "  + CounterType +
                       " Script " + CounterScript.CreateCounterScriptString();
            }
            else
            {
                return "Flash ID " + CounterFlashID +
                       " Index " + CounterIndex +
                       " Name "  + CounterName +
                       " Type "  + CounterType +
                       " No Script ";
            }
        }



        // this is where all the basic text properties are set up, make sure the strings have
        // a space at the end!

        public static string AlternativeFriendlyName = "Alternative Register: ";
        public static string ExternalRegisterFriendlyName = "External Register: ";
        public static string BasicLineFriendlyName = "Line Register: ";
        public static string CustomRegisterFriendlyName = "Custom Register: ";
        public static string DisabledRegisterFriendlyName = "Disabled Register: ";
        public static string SequentialRegisterFriendlyName = "Sequential Register: ";
        public static string SummationRegisterFriendlyName = "Summation Register: ";


        public static string CorruptRegisterFriendlyName = "Corrupt Register: ";

        public static string TamperRegisterFriendlyName = "Tamper Register";



        // this method returns a friendly string that describes this particular register
        internal String FriendlyName()
        {
            // A type outside the listed cases leaves the prefix empty, so only the script text is
            // returned.
            String fullText = String.Empty;
            switch (CounterType)
            {
                case AvailableCounterTypes.ALTERNATIVE:
                    {
                        fullText = AlternativeFriendlyName;
                        break;
                    }
                case AvailableCounterTypes.BASIC_EXTERNAL:
                    {
                        fullText = ExternalRegisterFriendlyName;
                        break;
                    }
                case AvailableCounterTypes.BASIC_LINE:
                    {
                        fullText = BasicLineFriendlyName;
                        break;
                    }
                case AvailableCounterTypes.CUSTOM:
                    {
                        fullText = CustomRegisterFriendlyName;
                        break;
                    }
                case AvailableCounterTypes.DISABLED:
                    {
                        fullText = DisabledRegisterFriendlyName;
                        break;
                    }
                case AvailableCounterTypes.SEQUENTIAL:
                    {
                        fullText = SequentialRegisterFriendlyName;
                        break;
                    }
                case AvailableCounterTypes.SUMMATION:
                    {
                        fullText = SummationRegisterFriendlyName;
                        break;
                    }
                case AvailableCounterTypes.CORRUPT:
                    {
                        fullText = CorruptRegisterFriendlyName;
                        break;
                    }
                case AvailableCounterTypes.TAMPER:
                    {
                        fullText = TamperRegisterFriendlyName;
                        break;
                    }
            }

            // The script's own description follows the type prefix.
            fullText += CounterScript.FriendlyString();

            return fullText;
        }
    }
}
