using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;

namespace PeopleCounterModel
{
    /// <summary>
    /// A list of Counter script stacks
    /// </summary>
    /// <remarks>The GUI and internal methods should 
    /// only ever process data here.  Knowledge of script and counter 
    /// internal implementation should only be within this model.
    /// </remarks>
    internal class CounterScriptModel
    {
        /// <summary>
        /// Makes a deep copy by writing the model out as script text and parsing it back, so the
        /// copy shares no stacks with the source.
        /// </summary>
        static internal CounterScriptModel Copy(CounterScriptModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model", MethodInfo.GetCurrentMethod().Name  +
                    " model can not be null");
            }
            // Only valid models are copied, because the text round trip needs stack strings that
            // ParseStackString accepts.
            if (!model.CheckScriptModel())
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name  +
                    " model is invalid");
            }

            CounterScriptModel retval = new CounterScriptModel();
            foreach (CounterScriptStack stack in model.m_ScriptStacks)
            {
                CounterScriptStack copy = new CounterScriptStack();
                copy.ParseStackString(stack.CreateStackString());
                retval.m_ScriptStacks.Add(copy);
            }

            return retval;
        }

        private readonly List<CounterScriptStack> m_ScriptStacks = new List<CounterScriptStack>();
        /// <summary>
        /// One or more stacks, each a comma-separated list of operands (L, E or C with a number, G,
        /// A) and operator symbols, ended by a semicolon. Example: "L1,L2,&amp;;" is one stack.
        /// </summary>
        private static readonly String SCRIPT_REGEX_MATCH =
            @"(?:(?:L[0-9]+,|E[0-9]+,|C[0-9]+,|G,|A,|\x26,|\x7C,|\x21,|\x2A,|\x2D,|T,|H,|S,)*" +
            @"(?:L[0-9]+|E[0-9]+|C[0-9]+|G|A|\x26|\x7C|\x21|\x2A|\x2D|T|H|S);$)+";
        /// <summary>
        /// Default Constructor
        /// </summary>
        internal CounterScriptModel()
        {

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
       
            var csm = obj as CounterScriptModel;

            if (csm == null)
            { 
                return false;
            }

            // Stacks are compared in order, so the same stacks in a different order are not equal.
            if (this.m_ScriptStacks.Count != csm.m_ScriptStacks.Count)
            {
                return false;
            }

            for (int i = 0; i < m_ScriptStacks.Count; i++)
            {
                if (!this.m_ScriptStacks[i].Equals(csm.m_ScriptStacks[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Override of Object.GetHashCode
        /// </summary>
        /// <returns> Hash code</returns>
        public override int GetHashCode()
        {
            int hashCode = 0;
            foreach (CounterScriptStack stack in m_ScriptStacks)
            {
                // XOR ignores stack order, which stays consistent with Equals because equal models
                // always have equal hashes.
                hashCode ^= stack.GetHashCode();
            }
            return hashCode;
        }

        /// <summary>
        /// Resets the script model to clear all stacks
        /// </summary>
        internal void ResetScriptModel()
        {
            m_ScriptStacks.Clear();
        }

        /// <summary>
        /// Add a stack to the script model
        /// </summary>
        /// <param name="stack">The stack to add</param>
        /// <exception cref="System.ArgumentNullException">
        /// If a null stack is passed
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// If an invalid stack is passed
        /// </exception>
        internal void AddCounterScriptStack(CounterScriptStack stack)
        { 
            if (stack == null)
            {
                throw new ArgumentNullException("stack", MethodInfo.GetCurrentMethod().Name  +
                    " stack should not be null");
            }
            if (!stack.CheckStack())
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name  +
                    " can not add invalid stack");
            }
            // This check allows a total of exactly 64, one more than the counter parsers allow.
            if (TotalPersistantStateOperatorCount() + stack.TotalPersistantStateOperatorCount()
                > 64)
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name  +
                    " can not have more than 64 persistant operators in the system");
            }

            m_ScriptStacks.Add(stack);
        }

        /// <summary>
        /// Remove a stack from the script model
        /// </summary>
        /// <param name="stack">The stack to remove</param>
        internal void RemoveCounterScriptStack(CounterScriptStack stack)
        {
            // Removal uses the stack's Equals, so it drops the first stack that compares equal,
            // not necessarily the same instance.
            m_ScriptStacks.Remove(stack);
        }

        /// <summary>
        /// Get the number of stacks in the script model
        /// </summary>
        /// <returns>The number of stacks in the script model</returns>
        internal int GetNumStacks()
        {
            return m_ScriptStacks.Count;
        }

        /// <summary>
        /// Get all the stacks in the script model
        /// </summary>
        /// <returns>A list of Counter Script stacks</returns>
        internal List<CounterScriptStack> GetAllStacks()
        {
            // The live list is returned, so callers can change the stacks without going through
            // AddCounterScriptStack's checks.
            return m_ScriptStacks;
        }

        /// <summary>
        /// Get the number of counter script operators throughout all stacks
        /// </summary>
        /// <returns>Count of all operators in all script models</returns>
        internal int TotalOperatorCount()
        {
            int retval = 0;
            foreach(CounterScriptStack stack in m_ScriptStacks)
            {
                retval += stack.OperatorCount();
            }
            return retval;
        }

        /// <summary>
        /// Get the number of counter a specific counter script operator throughout all stacks
        /// </summary>
        /// <param name="opType">Type of operator to count</param>
        /// <returns>Count of all a specific operator in all script models</returns>
        internal int TotalOperatorTypeCount(CounterScriptOperatorType opType)
        {
            if (opType == null)
            {
                throw new ArgumentNullException("opType", MethodInfo.GetCurrentMethod().Name +
                    " opType can not be null");
            }
            int retval = 0;
            foreach (CounterScriptStack stack in m_ScriptStacks)
            {
                retval += stack.OperatorTypeCount(opType);
            }
            return retval;
        }

        /// <summary>
        /// Get the total number of persistant operators within all stacks
        /// </summary>
        /// <returns>The total number of persistant stateful operators</returns>
        internal int TotalPersistantStateOperatorCount()
        {
            // THEN, LATCH and ONE_SHOT keep state on the sensor; these three are the operators
            // counted against the 64 limit.
            int retval = 0;
            retval += TotalOperatorTypeCount(CounterScriptOperatorType.OP_THEN);
            retval += TotalOperatorTypeCount(CounterScriptOperatorType.OP_LATCH);
            retval += TotalOperatorTypeCount(CounterScriptOperatorType.OP_ONE_SHOT);
            return retval;
        }

        /// <summary>
        /// Get the total number of operands within all stacks
        /// </summary>
        /// <returns>The total number of operands in all all stacks</returns>
        internal int TotalOperandCount()
        {
            int retval = 0;
            foreach (CounterScriptStack stack in m_ScriptStacks)
            {
                retval += stack.OperandCount();
            }
            return retval;
        }

        /// <summary>
        /// Parses a counter script into stacks
        /// </summary>
        /// <param name="script">The counter script to parse</param>
        /// <remarks>ASSUMPTIONS, THIS HEAVILY RELIES ON STRING PARSING AND OUR REGEX!  SO CLOSE
        /// ATTENTION NEEDS TO BE PAID TO THAT</remarks>
        /// <exception cref="System.ArgumentException">
        /// If null or empty string passed
        /// </exception>
        /// <exception cref="InvalidScriptStackException">
        /// If an invalid script is passed
        /// </exception>
        internal void ParseCounterScript(String script)
        {
            if(String.IsNullOrEmpty(script))
            {
                throw new ArgumentException(MethodInfo.GetCurrentMethod().Name + 
                    " ParseCounterScript script can not be null or empty", "script");
            }
            if (String.IsNullOrWhiteSpace(script))
            {
                throw new ArgumentException(MethodInfo.GetCurrentMethod().Name  +
                    " ParseCounterScript script can not be null or whitespace", "script");
            }
            // A script longer than 55 characters is rejected before the regex runs.
            if (script.Length > 55)
            {
                throw new InvalidScriptStackException(MethodInfo.GetCurrentMethod().Name  +
                    " ParseCounterScript Script too long");
            }
            // IsMatch is not anchored at the start, so this checks that some trailing part of the
            // script fits the stack format.
            if (!Regex.IsMatch(script, SCRIPT_REGEX_MATCH))
            {
                throw new InvalidScriptStackException(MethodInfo.GetCurrentMethod().Name +  
                    " ParseCounterScript Invalid script format");
            }

            //each semicolon terminates one counter script stack
            char [] delimiters = new char[] {';'};
            // A script ending in ';' gives an empty last element after Split; the loop skips it.
            string [] scriptElements = script.Split(delimiters);

            if (scriptElements.Length < 1)
            {
                throw new InvalidScriptStackException(MethodInfo.GetCurrentMethod().Name  +
                    " ParseCounterScript no valid stacks");
            }

            foreach(String element in scriptElements)
            {
                if (String.IsNullOrEmpty(element) || String.IsNullOrWhiteSpace(element))
                {
                    continue;
                }

                CounterScriptStack stack = new CounterScriptStack();
                // The semicolon removed by Split is put back because each stack string is parsed
                // with its terminator.
                stack.ParseStackString(element + ";");
                // Stacks are added here without the 64-operator check that AddCounterScriptStack
                // makes.
                m_ScriptStacks.Add(stack);
            }
        } 

        /// <summary>
        /// Create a counter script model string from the model
        /// </summary>
        /// <returns>A string that one could construct other models from</returns>
        internal String CreateCounterScriptString()
        {
            string retval = String.Empty;
            foreach (CounterScriptStack stack in m_ScriptStacks)
            {
                // Each stack string already ends in ';', so joining them yields text
                // ParseCounterScript can read back.
                retval += stack.CreateStackString();
            }
            return retval;
        }

        /// <summary>
        /// Create a human readable string that is scrolled in the counter
        /// </summary>
        /// <returns>A human readable string</returns>
        internal String FriendlyString()
        {
            string retval = String.Empty;
            foreach(CounterScriptStack stack in m_ScriptStacks )
            {
                // A semicolon follows every stack, including the last one.
                retval += stack.FriendlyString() + ";";
            }
            return retval;
        }

        /// <summary>
        /// Checks that the script stacks are proper in a basic fashion
        /// </summary>
        /// <returns>If the script stacks are proper in a basic fashion</returns>
        internal bool CheckScriptModel()
        {
            // An empty model counts as invalid, so every valid model has at least one stack.
            if (m_ScriptStacks.Count == 0)
            {
                return false;
            }
            foreach (CounterScriptStack stack in m_ScriptStacks)
            {
                if (!stack.CheckStack())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Whether or not the counter script model contains a specific operand
        /// </summary>
        /// <param name="op">The operand to check for</param>
        /// <returns>True iff the script model contains the operand</returns>
        /// <exception cref="System.ArgumentNullException">
        /// If the operand is null
        /// </exception>
        internal bool ContainsOperand(CounterScriptOperand op)
        {
            if (op == null)
            {
                throw new ArgumentNullException("op", MethodInfo.GetCurrentMethod().Name +
                    " op can not be null");
            }
            foreach(CounterScriptStack stack in m_ScriptStacks)
            {
                if (stack.ContainsOperand(op))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Changes the index of the specific operand in counter script
        /// </summary>
        /// <param name="op">The operand to change(knowing its type)</param>
        /// <param name="newIndex">The new index for the operand</param>
        /// <remarks>If duplicate operands, all will be changed</remarks>
        /// <exception cref="System.ArgumentNullException">
        /// If the operand is null
        /// </exception>
        internal void ChangeAllOperandIndexes(CounterScriptOperand op, int newIndex)
        {
            if (op == null)
            {
                throw new ArgumentNullException("op", MethodInfo.GetCurrentMethod().Name +
                    " op can not be null");
            }

            foreach (CounterScriptStack stack in m_ScriptStacks)
            {
                // Every stack is updated, so all matching operands change, including duplicates.
                stack.ChangeOperandIndex(op, newIndex);
            }
        }
    }
}
