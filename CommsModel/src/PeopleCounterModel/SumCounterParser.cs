/*
 * Converts between a summation counter's script and a SumCounterParserInfo listing the counters it
 * adds up, each possibly negated. CreateSumCounter takes a free disabled counter from the
 * CountersModel and passes it to ModifySumCounter, which builds one script stack per listed
 * counter, a C operand with that counter's index followed by OP_MINUS when Subtraction is set, and
 * installs them only if the model's persistent-operator total stays under 64.
 * ExtractSumCounterInformation reverses this, reading the first C operand and any OP_MINUS from
 * each stack and resolving the index back to a counter in the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PeopleCounterModel
{
    /// <summary>
    /// Data structure used by the SumCounterParser.  A bag of data.
    /// </summary>
    internal class SumCounterParserInfo
    {
        /// <summary>
        /// Pairs one counter with whether its value is subtracted rather than added.
        /// </summary>
        internal class CounterGroup
        {
            internal IndividualCounterModel CounterModel
            {
                get;
                set;
            }

            internal Boolean Subtraction
            {
                get;
                set;
            }
        }

        internal String CounterName
        {
            get;
            set;
        }

        /// <summary>
        /// One entry per script stack, in stack order; create and modify both require at least one.
        /// </summary>
        internal List<CounterGroup> CounterList
        {
            get;
            set;
        }

        /// <summary>
        /// Starts with an empty list and empty name, which create and modify reject until both are
        /// filled in.
        /// </summary>
        internal SumCounterParserInfo()
        {
            CounterList = new List<CounterGroup>();
            CounterName = String.Empty;
        }
    }

    /// <summary>
    /// This class is used to interpret a sum counter used by the DVS-300.
    /// Sum counter is a summation of counters.
    /// Can hold multiple scripts that may or may not include subtractions.
    /// </summary>
    internal static class SumCounterParser
    {
        /// <summary>
        /// Returns null when GetFreeDisabledCounter returns null; otherwise returns that counter
        /// after ModifySumCounter has rewritten it, and any exception from the rewrite reaches the
        /// caller.
        /// </summary>
        internal static IndividualCounterModel CreateSumCounter(CountersModel model, SumCounterParserInfo info)
        {
            // Check that the parameters are intact
            if (info == null)
            {
                throw new ArgumentNullException("info", MethodBase.GetCurrentMethod().Name + " info can not be null");
            }
            if (model == null)
            {
                throw new ArgumentNullException("model", MethodBase.GetCurrentMethod().Name + " model can not be null");
            }
            if (String.IsNullOrEmpty(info.CounterName))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " info.CounterName can not be null or empty");
            }
            if (String.IsNullOrWhiteSpace(info.CounterName))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " info.CounterName can not be null or white space");
            }
            if (info.CounterList.Count < 1)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " must be at least one counter");
            }

            // Check that we have a free counter (indicating unused)
            IndividualCounterModel availableCounter = model.GetFreeDisabledCounter();
            if (availableCounter != null)
            {
                ModifySumCounter(model, availableCounter, info);
                return availableCounter;
            }
            else
            {
                return null;
            }
        }

        internal static void ModifySumCounter(CountersModel model, IndividualCounterModel counterToModify, SumCounterParserInfo info)
        {
            // Check that the parameters are intact
            if (counterToModify == null)
            {
                throw new ArgumentNullException("counterToModify", MethodBase.GetCurrentMethod().Name + " counterToModify can not be null");
            }
            if (info == null)
            {
                throw new ArgumentNullException("info", MethodBase.GetCurrentMethod().Name + " info can not be null");
            }
            if (String.IsNullOrEmpty(info.CounterName))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " info.CounterName can not be null or empty");
            }
            if (String.IsNullOrWhiteSpace(info.CounterName))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " info.CounterName can not be null or white space");
            }
            if (info.CounterList.Count < 1)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " must be at least one counter");
            }

            // We know we're going to remove this counter, so see
            // how many persistant state operators it takes up
            int numOperatorsForCounterToModify = counterToModify.CounterScript.TotalPersistantStateOperatorCount();
            int numOperatosForThisCounterScript = 0;

            List<CounterScriptStack> scripts = new List<CounterScriptStack>();
            // Create the new script
            // Uses a sum operator
            foreach (SumCounterParserInfo.CounterGroup counterGroup in info.CounterList)
            {
                // Each listed counter gets its own stack holding a C operand with that counter's
                // index, so n entries give n stacks; CounterModel must be set or reading its index
                // fails.
                CounterScriptStack script = new CounterScriptStack();
                script.PushOperand(new CounterScriptOperand { OperandType = CounterScriptOperand.OP.C, OperandIndex = counterGroup.CounterModel.CounterIndex });
                if (counterGroup.Subtraction)
                {
                    // A subtracted counter is written as its C operand followed by OP_MINUS, for
                    // example C3 then MINUS.
                    script.PushOperator(new CounterScriptOperator { Operator = CounterScriptOperatorType.OP_MINUS });
                }
                scripts.Add(script);
                // Accumulates the THEN, ONE_SHOT and LATCH operators of each new stack for the
                // budget check below.
                numOperatosForThisCounterScript += script.TotalPersistantStateOperatorCount();
            }

            // Check that we don't exceed the persistent state machine operatore limits
            if ((model.GetTotalPersistantOperators() - numOperatorsForCounterToModify) + numOperatosForThisCounterScript < 64)
            {
                counterToModify.CounterType = AvailableCounterTypes.SUMMATION;
                counterToModify.CounterName = info.CounterName;
                // The old script is cleared before the new stacks are added in CounterList order.
                counterToModify.CounterScript.ResetScriptModel();
                foreach (CounterScriptStack script in scripts)
                {
                    counterToModify.CounterScript.AddCounterScriptStack(script);
                }
                return;
            }
            else
            {
                throw new InvalidScriptStackException("Modifying script will exceed persistant state operators");
            }
        }

        /// <summary>
        /// Inverse of ModifySumCounter: each stack of the counter's script becomes one
        /// CounterGroup, in stack order.
        /// </summary>
        internal static SumCounterParserInfo ExtractSumCounterInformation(CountersModel model, IndividualCounterModel counter)
        {
            // Check that the parameters are intact
            if (model == null)
            {
                throw new ArgumentNullException("model", MethodBase.GetCurrentMethod().Name + " model can not be null");
            }
            // Every counter in the model must validate, not only the one being read.
            if (!model.ValidateAllCounters())
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " model invalid");
            }
            if (counter == null)
            {
                throw new ArgumentNullException("counter", MethodBase.GetCurrentMethod().Name + " counter can not be null");
            }
            if (counter.CounterScript == null)
            {
                throw new NullReferenceException(MethodBase.GetCurrentMethod().Name + " counter script can not be null");
            }
            if (counter.CounterType != AvailableCounterTypes.SUMMATION)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " not a summation counter");
            }
            if (!counter.CounterScript.CheckScriptModel())
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " can not parse invalid script");
            }

            SumCounterParserInfo info = new SumCounterParserInfo();

            foreach (CounterScriptStack script in counter.CounterScript.GetAllStacks())
            {
                // Need a new counter group per stack
                // find the count and see if it has a subtraction along with it
                SumCounterParserInfo.CounterGroup counterGroup = new SumCounterParserInfo.CounterGroup();

                // Takes the first C operand of the stack; a stack without one makes the list
                // indexer throw ArgumentOutOfRangeException.
                CounterScriptOperand counterArgument = script.GetOperandsByType(CounterScriptOperand.OP.C)[0];
                // Resolves by CounterIndex rather than list position; CounterModel stays null when
                // no counter has that index.
                IndividualCounterModel individualCounterModel = GetMatchingIndividualCounterModelByIndex(model, counterArgument.OperandIndex);
                counterGroup.CounterModel = individualCounterModel;
                // Any OP_MINUS anywhere in the stack marks the group as subtracted.
                if (script.OperatorTypeCount(CounterScriptOperatorType.OP_MINUS) > 0)
                {
                    counterGroup.Subtraction = true;
                }
                else
                {
                    counterGroup.Subtraction = false;
                }

                info.CounterList.Add(counterGroup);
            }

            info.CounterName = counter.CounterName;

            return info;
        }

        /// <summary>
        /// Linear search returning the first counter whose CounterIndex equals index, or null; it
        /// revalidates all counters on each call, so extraction validates the model once at the
        /// start and once more per stack.
        /// </summary>
        private static IndividualCounterModel GetMatchingIndividualCounterModelByIndex(CountersModel model, int index)
        {
            // Check that the parameters are intact
            if (model == null)
            {
                throw new ArgumentNullException("model", MethodBase.GetCurrentMethod().Name + " model can not be null");
            }
            if (!model.ValidateAllCounters())
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " model invalid");
            }

            foreach (IndividualCounterModel counter in model.Counters)
            {
                if (counter.CounterIndex == index)
                {
                    return counter;
                }
            }

            return null;
        }
    }
}
