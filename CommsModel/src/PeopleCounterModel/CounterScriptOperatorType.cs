using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace PeopleCounterModel
{
    /// <summary>
    /// A very simple structure that represents a Counter Script Operator type
    /// </summary>
    internal class CounterScriptOperatorType
    {
        /// <summary>
        /// Enum for the counter script operators
        /// </summary>
        internal enum OP
        {
            AND,
            OR,
            NOT,
            INT_MUL,
            MINUS,
            THEN,
            LATCH,
            ONE_SHOT
        }

        /// <summary>
        /// Enum for the operator type (binary or unary)
        /// </summary>
        internal enum OPType
        {
            BINARY,
            UNARY
        }
        
        //Static All Operators List Impl Detail
        static internal readonly CounterScriptOperatorType OP_AND = new CounterScriptOperatorType(OP.AND, OPType.BINARY,
                                                                    "&");
        static internal readonly CounterScriptOperatorType OP_OR = new CounterScriptOperatorType(OP.OR, OPType.BINARY,
                                                                    "|");
        static internal readonly CounterScriptOperatorType OP_NOT = new CounterScriptOperatorType(OP.NOT, OPType.UNARY,
                                                                    "!");
        static internal readonly CounterScriptOperatorType OP_INT_MUL = new CounterScriptOperatorType(OP.INT_MUL, OPType.BINARY,
                                                                    "*");
        /// <summary>
        /// MINUS is a unary operator, not a binary subtraction.
        /// </summary>
        static internal readonly CounterScriptOperatorType OP_MINUS = new CounterScriptOperatorType(OP.MINUS, OPType.UNARY,
                                                                    "-");
        /// <summary>
        /// THEN, LATCH and ONE_SHOT are the stateful operators counted against the sensor's
        /// 64-operator limit.
        /// </summary>
        static internal readonly CounterScriptOperatorType OP_THEN = new CounterScriptOperatorType(OP.THEN, OPType.BINARY,
                                                                    "T");
        static internal readonly CounterScriptOperatorType OP_LATCH = new CounterScriptOperatorType(OP.LATCH, OPType.UNARY,
                                                                    "H");
        static internal readonly CounterScriptOperatorType OP_ONE_SHOT = new CounterScriptOperatorType(OP.ONE_SHOT, OPType.UNARY,
                                                                    "S");
        /// <summary>
        /// The static fields above are set in declaration order before the static constructor runs,
        /// so every entry added there is already non-null.
        /// </summary>
        static private readonly IList<CounterScriptOperatorType> m_AllOperators = new List<CounterScriptOperatorType>();
        //Static property
        static internal readonly ReadOnlyCollection<CounterScriptOperatorType> AllOperators = null;

        /// <summary>
        /// Static constructor, fills the list of all operators
        /// </summary>
        static CounterScriptOperatorType()
        {
            m_AllOperators.Add(OP_AND);
            m_AllOperators.Add(OP_OR);
            m_AllOperators.Add(OP_NOT);
            m_AllOperators.Add(OP_INT_MUL);
            m_AllOperators.Add(OP_MINUS);
            m_AllOperators.Add(OP_THEN);
            m_AllOperators.Add(OP_LATCH);
            m_AllOperators.Add(OP_ONE_SHOT);
            // AllOperators gives a read-only view of this list, and parsing relies on it holding
            // every operator.
            AllOperators = new ReadOnlyCollection<CounterScriptOperatorType>(m_AllOperators);
        }

        /// <summary>
        /// The structure of the operator enum
        /// </summary>
        internal OP Operator { get; private set; }

        /// <summary>
        /// The structure of the operator type enum
        /// </summary>
        internal OPType OperatorType { get; private set; }

        /// <summary>
        /// The structure of the operator symbol
        /// </summary>
        internal String OperatorSymbol { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="op">Operator value</param>
        /// <param name="opType">Operator Type</param>
        /// <param name="opSymbol">Operator Symbol, can not be null nor white space</param>
        internal CounterScriptOperatorType(OP op, OPType opType, String opSymbol)
        {
            if (String.IsNullOrEmpty(opSymbol))
            {
                throw new ArgumentException("opSymobol can not be null or empty", "opSymbol");
            }
            if (String.IsNullOrWhiteSpace(opSymbol))
            {
                throw new ArgumentException("opSymobol can not be null or white space", "opSymbol");
            }

            Operator = op;
            OperatorType = opType;
            OperatorSymbol = opSymbol;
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
            var other = obj as CounterScriptOperatorType;

            if(other == null)
            {
                return false;
            }
            // The symbol is compared as well as the enum values, so two types with the same OP but
            // different symbols are not equal.
            return other.Operator == Operator &&
                other.OperatorType == OperatorType &&
                String.Equals(other.OperatorSymbol, OperatorSymbol);
        }

        /// <summary>
        /// Override of Object.GetHashCode
        /// </summary>
        /// <returns> Hash code</returns>
        public override int GetHashCode()
        {
            // The constructor never allows an empty OperatorSymbol, so this never throws on null.
            return Operator.GetHashCode() ^ OperatorType.GetHashCode() ^
                OperatorSymbol.GetHashCode();
        }

        /// <summary>
        /// toString override - converts CounterScriptOperatorType into a display-ready string that one can reconstruct the ops from
        /// </summary>
        /// <returns>String representation of the Operator</returns>
        public override String ToString()
        {
            // The symbol is written into script text, so changing it changes the script format
            // that is read back.
            return OperatorSymbol;
        }

        /// <summary>
        /// Create a human readable string that is scrolled in the counter
        /// </summary>
        /// <returns>A human readable string</returns>
        internal String FriendlyString()
        {
            string retVal = String.Empty;
            switch (Operator)
            {
                case OP.AND:
                    retVal = "AND";
                    break;
                case OP.INT_MUL:
                    // Multiply and minus show their symbols, while the logical and timing
                    // operators show words.
                    retVal = "*";
                    break;
                case OP.LATCH:
                    retVal = "Latch";
                    break;
                case OP.MINUS:
                    retVal = "-";
                    break;
                case OP.NOT:
                    retVal = "NOT";
                    break;
                case OP.ONE_SHOT:
                    retVal = "One Shot";
                    break;
                case OP.OR:
                    retVal = "OR";
                    break;
                case OP.THEN:
                    retVal = "Then";
                    break;
                default:
                    break;
            }
            return retVal;
        }

    }
}
