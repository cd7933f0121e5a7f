using System;
using System.Collections.Generic;
using System.Reflection;

namespace PeopleCounterModel
{
    /// <summary>
    /// Carries the name and external input number between the GUI and a basic external counter.
    /// </summary>
    internal class BasicExternalCounterParserInfo
    {
        internal string CounterName { get; set; }

        internal int ExternalNumber { get; set; }
    }
    /// <summary>
    /// Abstract helper class to parse the counter scripts used for basic external counters
    /// </summary>
    internal static class BasicExternalCounterParser
    {
        /// <summary>
        /// Create and parse a basic external counter
        /// </summary>
        /// <param name="counterModel">The counter list</param>
        /// <param name="parserInfo">Information on how to parse the basic external counter</param>
        /// <returns>A fully parsed basic external counter, ready for use in a counter model</returns>
        /// <exception cref="ArgumentNullException">
        /// If any of the inputs are null
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// If any of the inputs are invalid
        /// </exception>
        internal static IndividualCounterModel CreateBasicExternalCounter(CountersModel counterModel,
            BasicExternalCounterParserInfo parserInfo)
        {
            if (counterModel == null)
            {
                throw new ArgumentNullException("counterModel", MethodInfo.GetCurrentMethod().Name +
                    " counterModel can not be null");
            }
            if (parserInfo == null)
            {
                throw new ArgumentNullException("parserInfo", MethodInfo.GetCurrentMethod().Name +
                    " parserInfo can not be null");
            }
            if (String.IsNullOrEmpty(parserInfo.CounterName))
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name +
                    " parserInfo.CounterName can not be null or empty");
            }
            // Whitespace-only names pass IsNullOrEmpty, so they are caught here.
            if (String.IsNullOrWhiteSpace(parserInfo.CounterName))
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name +
                    " parserInfo.CounterName can not be null or whitespace");
            }
            
            //first see if you can create a new counter
            IndividualCounterModel retval = counterModel.GetFreeDisabledCounter();
            // A null return means every counter is already in use; callers must check for null.
            if (retval == null) //no counters available
            {
                return null;
            }
            // If ModifyBasicExternalCounter throws, the free counter is left disabled and still
            // free.
            ModifyBasicExternalCounter(counterModel, retval, parserInfo);
            return retval;
        }

        /// <summary>
        /// Modify a basic external counter
        /// </summary>
        /// <param name="model">The counter list</param>
        /// <param name="counterToModify">The counter to modify</param>
        /// <param name="info">Information on how to modify the basic external counter</param>
        /// <exception cref="ArgumentNullException">
        /// If any of the inputs are null
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// If any of the inputs are invalid
        /// </exception>
        internal static void ModifyBasicExternalCounter(CountersModel model,
            IndividualCounterModel counterToModify,
            BasicExternalCounterParserInfo info)
        {
            if (counterToModify == null)
            {
                throw new ArgumentNullException("counterToModify", MethodInfo.GetCurrentMethod().Name +
                    " counterToModify can not be null");
            }
            if (info == null)
            {
                throw new ArgumentNullException("parserInfo", MethodInfo.GetCurrentMethod().Name +
                    " info can not be null");
            }
            if (String.IsNullOrEmpty(info.CounterName))
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name +
                    " info.CounterName can not be null or empty");
            }
            if (String.IsNullOrWhiteSpace(info.CounterName))
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name +
                    " info.CounterName can not be null or whitespace");
            }

            //check for changes in the number of counter scripts
            int curNumPersOps = counterToModify.CounterScript.TotalPersistantStateOperatorCount();
            // The stack is built and counted before the counter is changed, so a rejected change
            // leaves the old script unchanged.
            CounterScriptStack stack = new CounterScriptStack();

            CounterScriptOperand operand1 = new CounterScriptOperand();
                operand1.OperandType = CounterScriptOperand.OP.E;
                operand1.OperandIndex = info.ExternalNumber;

            stack.PushOperand(operand1);
            // The counter's current stateful operators are removed from the model total before the
            // new stack's are added. Example: total 20, this counter 2, new stack 0 gives 18.
            int estimatedFinalNumPersOps = model.GetTotalPersistantOperators() - curNumPersOps +
                            stack.TotalPersistantStateOperatorCount();

            // Reaching 64 stateful operators in total is rejected, the same limit used for line
            // counters.
            if (estimatedFinalNumPersOps >= 64)
            {
                throw new InvalidScriptStackException("Modifying script will exceed persistant state operators");
            }
            counterToModify.CounterType = AvailableCounterTypes.BASIC_EXTERNAL;
            counterToModify.CounterName = info.CounterName;
            // Clearing before adding leaves the counter with a single external stack.
            counterToModify.CounterScript.ResetScriptModel();

            //create a script entry for the external input
            counterToModify.CounterScript.AddCounterScriptStack(stack);
        }

        /// <summary>
        /// Extract black box structure with information on how to modify a basic external line counter
        /// </summary>
        /// <param name="basicExternalCounter">The counter to convert to a BasicExternalCounterParserInfo structure</param>
        /// <returns>Data on how to modify external counter</returns>
        /// <exception cref="ArgumentNullException">
        /// If any of the inputs are null
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// If any of the inputs are invalid
        /// </exception>
        internal static BasicExternalCounterParserInfo ExtractBasicExternalCounterInformation(
            IndividualCounterModel basicExternalCounter)
        {
            if (basicExternalCounter == null)
            {
                throw new ArgumentNullException("basicExternalCounter", MethodInfo.GetCurrentMethod().Name +
                    " basicExternalCounter can not be null");
            }
            // A missing script raises NullReferenceException rather than ArgumentNullException.
            if (basicExternalCounter.CounterScript == null)
            {
                throw new NullReferenceException(MethodInfo.GetCurrentMethod().Name +
                    " counter script can not be null");
            }
            if (basicExternalCounter.CounterType != AvailableCounterTypes.BASIC_EXTERNAL)
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name +
                    " not a basic line external counter");
            }
            // An empty script fails CheckScriptModel, so at least one stack exists past this
            // point.
            if (!basicExternalCounter.CounterScript.CheckScriptModel())
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name +
                    " can not parse invalid script");
            }
            // A basic external counter holds exactly one stack.
            if (basicExternalCounter.CounterScript.GetNumStacks() > 1)
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name +
                    " can not process more than one stack");
            }

            //can only have one stack!  Check that one stack is a external stack and nothing else
            List<CounterScriptOperand> externalOperands = basicExternalCounter.CounterScript.GetAllStacks()[0].
                                                        GetOperandsByType(CounterScriptOperand.OP.E);

            BasicExternalCounterParserInfo retval = new BasicExternalCounterParserInfo();

            retval.CounterName = basicExternalCounter.CounterName;

            //first do external number
            retval.ExternalNumber = externalOperands[0].OperandIndex;

            return retval;
        }
    }
}
