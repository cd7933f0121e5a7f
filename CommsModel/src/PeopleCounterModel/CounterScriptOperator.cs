using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace PeopleCounterModel
{
    /// <summary>
    /// A Counter Script Operator abstraction (OO Style)
    /// </summary>
    internal class CounterScriptOperator
    {
        /// <summary>
        /// The symbols here must match the OperatorSymbol values in CounterScriptOperatorType; a
        /// symbol missing from either place is never parsed.
        /// </summary>
        internal static readonly String OPERATOR_REGEX_MATCH = @"^\x26$|^\x7C$|^\x21$|^\x2A$|^\x2D$|^T$|^H$|^S$";

        internal static CounterScriptOperator CreateOperatorFromString(String opString)
        {
            if (String.IsNullOrEmpty(opString))
            {
                throw new ArgumentException("opString can not be null or empty", "opString");
            }
            if (String.IsNullOrWhiteSpace(opString))
            {
                throw new ArgumentException("opString can not be null or white space", "opString");
            }

            //run regex match
            if (Regex.IsMatch(opString, OPERATOR_REGEX_MATCH))
            {
                CounterScriptOperator retval = new CounterScriptOperator();

                //build operator
                foreach (CounterScriptOperatorType opStruct in CounterScriptOperatorType.AllOperators)
                {
                    // The comparison is ordinal and case-sensitive. Example: "t" does not match
                    // THEN.
                    if (String.Equals(opStruct.OperatorSymbol, opString))
                    {
                        retval.Operator = opStruct;
                        return retval;
                    }
                }
            }
            // Null is returned both for text that fails the regex and for a symbol that has no
            // operator type.
            return null;
        }

        /// <summary>
        /// The operator value
        /// </summary>
        internal CounterScriptOperatorType Operator { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        internal CounterScriptOperator() 
        { 
            Operator = null;
        }                                  

        /// <summary>
        /// toString override - converts CounterScriptOperator into a display-ready one that to can create another operator from
        /// </summary>
        /// <returns>String containing the value of the operator, empty if it does not exist</returns>
        public override String ToString()
        {
            return (Operator != null) ? Operator.ToString() : String.Empty;
        }

        /// <summary>
        /// Create a human readable string that is scrolled in the counter
        /// </summary>
        /// <returns>A human readable string</returns>
        internal String FriendlyString()
        {
            // An operator made by the default constructor has a null Operator, and this call
            // throws on it.
            return Operator.FriendlyString();
        }

        /// <summary>
        /// Override of <see cref="Object"/>.Equals
        /// </summary>
        /// <param name="obj">object to which to compate</param>
        /// <returns>True if equal, false otherwise</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var cso = obj as CounterScriptOperator;

            if (cso == null)
            {
                return false;
            }

            // As in FriendlyString, a null Operator on this side throws instead of returning
            // false.
            return Operator.Equals(cso.Operator);
        }

        /// <summary>
        /// Override of Object.GetHashCode
        /// </summary>
        /// <returns> Hash code</returns>
        public override int GetHashCode()
        {
            return Operator.GetHashCode();
        }

    }
}
