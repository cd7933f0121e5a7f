using System;
using System.Collections.Generic;
using System.Reflection;

namespace PeopleCounterModel
{
    /// <summary>
    /// Abstract helper class to parse the counter scripts used for basic line counters
    /// </summary>
    internal static class BasicCounterParser
    {
        /// <summary>
        /// Create and parse a basic line counter
        /// </summary>
        /// <param name="counterModel">The counter list</param>
        /// <param name="parserInfo">Information on how to parse the basic line counter</param>
        /// <returns>A fully parsed basic counter, ready for use in a counter model</returns>
        /// <exception cref="ArgumentNullException">
        /// If any of the inputs are null
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// If any of the inputs are invalid
        /// </exception>
        internal static IndividualCounterModel CreateBasicCounter(CountersModel counterModel, 
            BasicCounterParserInfo parserInfo)
        {
            // Both the model and the parser info are checked before a free counter is taken, so
            // bad input never claims a counter.
            if (counterModel == null)
            {
                throw new ArgumentNullException("counterModel", MethodInfo.GetCurrentMethod().Name +
                    " counterModel can not be null");
            }
            if (parserInfo == null)
            {
                throw new ArgumentNullException("parserInfo", MethodInfo.GetCurrentMethod().Name  +
                    " parserInfo can not be null");
            }
            if (String.IsNullOrEmpty(parserInfo.CounterName))
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name  +
                    " parserInfo.CounterName can not be null or empty");
            }
            // IsNullOrEmpty above already rejects empty names, so this check only adds the case of
            // a name made purely of whitespace.
            if (String.IsNullOrWhiteSpace(parserInfo.CounterName))
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name  +
                    " parserInfo.CounterName can not be null or whitespace");
            }
            //first see if you can create a new counter
            IndividualCounterModel retval = counterModel.GetFreeDisabledCounter(); 
            // A null return means every counter is already in use; callers must check for null
            // rather than expect an exception.
            if (retval == null) //no counters available
            {
                return null;
            }
            // The free counter is handed over unchanged if ModifyBasicCounter throws, so a failure
            // here leaves it disabled and still free.
            ModifyBasicCounter(counterModel, retval, parserInfo);
            return retval;
        }

        /// <summary>
        /// Modify a basic line counter
        /// </summary>
        /// <param name="model">The counter list</param>
        /// <param name="counterToModify">The counter to modify</param>
        /// <param name="info">Information on how to modify the basic line counter</param>
        /// <exception cref="ArgumentNullException">
        /// If any of the inputs are null
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// If any of the inputs are invalid
        /// </exception>
        internal static void ModifyBasicCounter(CountersModel model,
            IndividualCounterModel counterToModify, 
            BasicCounterParserInfo info)
        {
            if (counterToModify == null)
            {
                throw new ArgumentNullException("counterToModify", MethodInfo.GetCurrentMethod().Name +
                    " counterToModify can not be null");
            }
            if (info == null)
            {
                throw new ArgumentNullException("parserInfo", MethodInfo.GetCurrentMethod().Name  +
                    " info can not be null");
            }
            if (String.IsNullOrEmpty(info.CounterName))
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name  +
                    " info.CounterName can not be null or empty");
            }
            // Whitespace-only names pass IsNullOrEmpty, so they are caught here instead.
            if (String.IsNullOrWhiteSpace(info.CounterName))
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name  +
                    " info.CounterName can not be null or whitespace");
            }

            //check for changes in the number of counter scripts
            int curNumPersOps = counterToModify.CounterScript.TotalPersistantStateOperatorCount();
            // The new stack is built and counted before the counter is touched, so a rejected
            // change leaves the old script in place.
            CounterScriptStack stack = new CounterScriptStack();

            CounterScriptOperand operand1 = new CounterScriptOperand();
                operand1.OperandType = CounterScriptOperand.OP.L;
                // The line number is stored unchecked; any integer is accepted here, and only the
                // script regex later limits it to digits.
                operand1.OperandIndex = info.LineNumber;

            stack.PushOperand(operand1);
            // The counter's own stateful operators are subtracted first so they are not counted
            // twice. Example: model total 10, this counter 3, new stack 0 gives 10 - 3 + 0 = 7.
            int estimatedFinalNumPersOps = model.GetTotalPersistantOperators() - curNumPersOps + 
                            stack.TotalPersistantStateOperatorCount();
            
            // The sensor allows fewer than 64 stateful operators across all counters, so 64 itself
            // is rejected here.
            if (estimatedFinalNumPersOps >= 64)
            {
                throw new InvalidScriptStackException("Modifying script will exceed persistant state operators");
            }
            counterToModify.CounterType = AvailableCounterTypes.BASIC_LINE;
            counterToModify.CounterName = info.CounterName;
            // The old stacks are cleared before the new one is added, so the counter ends up
            // holding exactly one line stack.
            counterToModify.CounterScript.ResetScriptModel();
            
            //create a script entry for line
            counterToModify.CounterScript.AddCounterScriptStack(stack);
        }

        /// <summary>
        /// Extract black box structure with information on how to modify a basic line counter
        /// </summary>
        /// <param name="basicCounter">The counter to convert to a BasicCounterParserInfo structure</param>
        /// <returns>Data on how to modify the basic line counter</returns>
        /// <exception cref="ArgumentNullException">
        /// If any of the inputs are null
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// If any of the inputs are invalid
        /// </exception>
        internal static BasicCounterParserInfo ExtractBasicCounterInformation(IndividualCounterModel basicCounter)
        {
            if (basicCounter == null)
            {
                throw new ArgumentNullException("basicCounter", MethodInfo.GetCurrentMethod().Name  +
                    " basicCounter can not be null");
            }
            if (basicCounter.CounterScript == null)
            {
                // This throws NullReferenceException rather than ArgumentNullException for a
                // missing script.
                throw new NullReferenceException(MethodInfo.GetCurrentMethod().Name +
                    " counter script can not be null");
            }
            if (basicCounter.CounterType != AvailableCounterTypes.BASIC_LINE)
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name  +
                    " not a basic line counter");
            }
            // CheckScriptModel fails on an empty script, so a valid script here holds at least one
            // stack.
            if (!basicCounter.CounterScript.CheckScriptModel())
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name  +
                    " can not parse invalid script");
            }
            // A basic line counter holds exactly one stack; a second stack means the script came
            // from a more complex counter.
            if (basicCounter.CounterScript.GetNumStacks() > 1)
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name  +
                    " can not process more than one stack");
            }
            
            //can only have one stack!  Check that one stack is a line stack and nothing else
            List<CounterScriptOperand> operandLine = basicCounter.CounterScript.GetAllStacks()[0].
                                                        GetOperandsByType(CounterScriptOperand.OP.L);

            BasicCounterParserInfo retval = new BasicCounterParserInfo();
          
            retval.CounterName = basicCounter.CounterName;
                
            //first do line number
            retval.LineNumber = operandLine[0].OperandIndex;

            return retval;
        }
    }
}
