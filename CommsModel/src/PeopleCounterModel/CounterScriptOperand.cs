using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace PeopleCounterModel
{
    /// <summary>
    /// A Counter Script Operand abstraction
    /// </summary>
    internal class CounterScriptOperand
    {
        /// <summary>
        /// Each alternative is anchored, so the whole string must be a single operand. Example:
        /// "L12" matches, "L12," does not.
        /// </summary>
        internal static readonly String OPERAND_REGEX_MATCH = @"^L[0-9]+$|^E[0-9]+$|^C[0-9]+$|^G$|^A$";
        internal enum OP
        {
            L,
            E,
            C,
            G,
            A
        }

        internal OP OperandType { get; set; }

        internal int OperandIndex { get; set; }

        internal static CounterScriptOperand CreateOperandFromString(String opString)
        {
            if (String.IsNullOrEmpty(opString))
            {
                throw new ArgumentException("opString can not be null or empty", "opString");
            }
            if (String.IsNullOrWhiteSpace(opString))
            {
                throw new ArgumentException("opString can not be null or white space", "opString");
            }

            if (Regex.IsMatch(opString, OPERAND_REGEX_MATCH))
            {
                CounterScriptOperand retval = new CounterScriptOperand();
                // The regex has already fixed the first letter, so only one of these tests can
                // succeed and the else branch is never reached.
                if (opString.IndexOf('L') != -1)
                {
                    retval.OperandType = OP.L;
                }
                else if (opString.IndexOf('E') != -1)
                {
                    retval.OperandType = OP.E;
                }
                else if (opString.IndexOf('C') != -1)
                {
                    retval.OperandType = OP.C;
                }
                else if (opString.IndexOf('G') != -1)
                {
                    retval.OperandType = OP.G;
                }
                else if (opString.IndexOf('A') != -1)
                {
                    retval.OperandType = OP.A;
                }
                else
                {
                    throw new InvalidOperationException("CreateOperandFromString: Invalid operand");
                }

                //Anything that is not G or A will follow a value
                if ((retval.OperandType != OP.G) && (retval.OperandType != OP.A))
                {
                    // A very long digit run passes the regex but makes Int32.Parse throw
                    // OverflowException.
                    retval.OperandIndex = Int32.Parse(opString.Substring(1));
                }

                return retval;
            }

            // Text that is not an operand returns null rather than throwing.
            return null;
        }
        /// <summary>
        /// Default Constructor
        /// </summary>
        internal CounterScriptOperand()
        {
            OperandIndex = 0;
        }

        /// <summary>
        /// toString override - converts CounterScriptOperand into a display-ready one that to can create another operand from
        /// </summary>
        /// <returns>String to allow for one to recreate itself from</returns>
        public override String ToString()
        {
            if ((OperandType == OP.G) ||
                (OperandType == OP.A))
            {
                return OperandType.ToString();
            }
            // This output is the text form used in scripts, so it must stay readable by
            // CreateOperandFromString. Example: L with index 3 gives "L3".
            return OperandType.ToString() + OperandIndex.ToString();
        }

        /// <summary>
        /// Create a human readable string that is scrolled in the counter
        /// </summary>
        /// <returns>A human readable string</returns>
        internal String FriendlyString()
        {
            string retval = string.Empty;
            switch (OperandType)
            {
                case OP.C:
                    retval = "Counter";
                    break;
                case OP.E:
                    retval = "External";
                    break;
                case OP.G:
                    retval = String.Empty;
                    break;
                case OP.L:
                    retval = "Line";
                    break;
                case OP.A:
                    retval = String.Empty;
                    break;
                default:
                    break;
            }

            //Anything that is not G or A will follow a value
            if ((OperandType != OP.G) && (OperandType != OP.A))
            {
                // G and A print as an empty string because they carry no index.
                retval += " " + OperandIndex.ToString();
            }
            return retval;
        }

        /// <summary>
        /// Override of <see cref="Object"/>.Equals
        /// </summary>
        /// <param name="obj">object to which to compate</param>
        /// <returns>True if equal, false otherwise</returns>
        public override bool Equals(object obj)
        {
            if(obj == null)
            {
                return false;
            }

            var cso = obj as CounterScriptOperand;

            if(cso == null)
            {
                return false;
            }

            // Index is compared even for G and A, so their unused index must stay 0 for equal
            // operands to match.
            return (cso.OperandType == OperandType) && (cso.OperandIndex == OperandIndex);
        }

        /// <summary>
        /// Override of Object.GetHashCode
        /// </summary>
        /// <returns> Hash code</returns>
        public override int GetHashCode()
        {
           return OperandType.GetHashCode() ^ OperandIndex.GetHashCode();
        }
    }
}
