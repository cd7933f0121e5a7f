using System;
using System.Collections.Generic;
using System.Linq;
namespace PeopleCounterModel
{
    /// <summary>
    /// Input for building an alternative counter: a name and the lines to combine, which must
    /// number at least two.
    /// </summary>
    internal class AltCounterParserInfo
    {
        internal string CounterName { get; set; }
        internal List<IndividualCountLineModel> LineList { get; set; }

        internal AltCounterParserInfo()
        {
            this.LineList = new List<IndividualCountLineModel>();
            this.CounterName = string.Empty;
        }
    }

    internal static class AltCounterParser
    {
        internal static IndividualCounterModel CreateAltCounter(CountersModel model, AltCounterParserInfo info)
        {
            if (info == null) throw new ArgumentNullException("info", System.Reflection.MethodBase.GetCurrentMethod().Name + " info can not be null");
            if (model == null) throw new ArgumentNullException("model", System.Reflection.MethodBase.GetCurrentMethod().Name + " model can not be null");
            // The IsNullOrEmpty check is covered by the whitespace check that follows; both throw
            // the same exception type.
            if (string.IsNullOrEmpty(info.CounterName)) throw new InvalidOperationException(System.Reflection.MethodBase.GetCurrentMethod().Name + " info.CounterName can not be null or empty");
            if (string.IsNullOrWhiteSpace(info.CounterName)) throw new InvalidOperationException(System.Reflection.MethodBase.GetCurrentMethod().Name + " info.CounterName can not be null or white space");
            if (info.LineList.Count < 2) throw new InvalidOperationException(System.Reflection.MethodBase.GetCurrentMethod().Name + " must be at least two lines");

            // Reuses a free, disabled counter. A null return means no counter is available, not an
            // error.
            IndividualCounterModel result = model.GetFreeDisabledCounter();

            //If we have a free and disabled counter, use that
            if (result != null)
            {
                AltCounterParser.ModifyAltCounter(model, result, info);

                return result;
            }

            //otherwise, we are out of available counters
            return null;
        }

        internal static void ModifyAltCounter(CountersModel model, IndividualCounterModel counterToModify, AltCounterParserInfo info)
        {
            if (counterToModify == null) throw new ArgumentNullException("counterToModify", System.Reflection.MethodBase.GetCurrentMethod().Name + " counterToModify can not be null");
            if (info == null) throw new ArgumentNullException("info", System.Reflection.MethodBase.GetCurrentMethod().Name + " info can not be null");
            if (string.IsNullOrEmpty(info.CounterName)) throw new InvalidOperationException(System.Reflection.MethodBase.GetCurrentMethod().Name + " info.CounterName can not be null or empty");
            if (string.IsNullOrWhiteSpace(info.CounterName)) throw new InvalidOperationException(System.Reflection.MethodBase.GetCurrentMethod().Name + " info.CounterName can not be null or white space");
            if (info.LineList.Count < 2) throw new InvalidOperationException(System.Reflection.MethodBase.GetCurrentMethod().Name + " must be at least two lines");

            //Work out the weight of the original counter script in the total persistant operator count
            int prePersistantOperatorsCount = counterToModify.CounterScript.TotalPersistantStateOperatorCount();

            //Next, generate a new script
            CounterScriptStack script = new CounterScriptStack();

            //Push the first two lines
            script.PushOperand(new CounterScriptOperand() { OperandType = CounterScriptOperand.OP.L, OperandIndex = info.LineList[0].Index });
            script.PushOperand(new CounterScriptOperand() { OperandType = CounterScriptOperand.OP.L, OperandIndex = info.LineList[1].Index });
            // Builds a postfix expression, L0 L1 OR L2 OR and so on. With three lines it becomes
            // L0 L1 OR L2 OR G INT_MUL ONE_SHOT.
            script.PushOperator(new CounterScriptOperator() { Operator = CounterScriptOperatorType.OP_OR });

            //Push all the remaining lines
            for (int i = 2; i < info.LineList.Count; ++i)
            {
                script.PushOperand(new CounterScriptOperand() { OperandType = CounterScriptOperand.OP.L, OperandIndex = info.LineList[i].Index });
                script.PushOperator(new CounterScriptOperator() { Operator = CounterScriptOperatorType.OP_OR });
            }

            script.PushOperand(new CounterScriptOperand() { OperandType = CounterScriptOperand.OP.G });
            script.PushOperator(new CounterScriptOperator() { Operator = CounterScriptOperatorType.OP_INT_MUL });
            script.PushOperator(new CounterScriptOperator() { Operator = CounterScriptOperatorType.OP_ONE_SHOT }); //use persistant operator

            //We need to check that this will not cause us to exceed the 64 operator limit on a device
            //To check, we work out what the amount of persistant operators is without this counter
            //We then add the amount of persistant operators this counter requires
            //If it exceeds our total then this is not allowed and we throw

            if (((model.GetTotalPersistantOperators() - prePersistantOperatorsCount) + script.TotalPersistantStateOperatorCount()) >= 64)
            {
                throw new InvalidScriptStackException("Modifying script will exceed persistant state operators");
            }

            //Now we need to assigne these counter to the selected counter
            counterToModify.CounterType = AvailableCounterTypes.ALTERNATIVE;
            counterToModify.CounterName = info.CounterName;
            counterToModify.CounterScript.ResetScriptModel();
            counterToModify.CounterScript.AddCounterScriptStack(script);
        }

        /// <summary>
        /// Inverse of ModifyAltCounter: it recovers the name and lines from an alternative
        /// counter's single stack.
        /// </summary>
        internal static AltCounterParserInfo ExtractAltCounterInformation(CountLinesModel model, IndividualCounterModel counter)
        {
            if (model == null) throw new ArgumentNullException("model", System.Reflection.MethodBase.GetCurrentMethod().Name + " model can not be null");
            if (counter == null) throw new ArgumentNullException("counter", System.Reflection.MethodBase.GetCurrentMethod().Name + " counter can not be null");
            if (counter.CounterScript == null) throw new NullReferenceException(System.Reflection.MethodBase.GetCurrentMethod().Name + " counter script can not be null");
            if (counter.CounterType != AvailableCounterTypes.ALTERNATIVE) throw new InvalidOperationException(System.Reflection.MethodBase.GetCurrentMethod().Name + " not a alternative line counter");
            if (!counter.CounterScript.CheckScriptModel()) throw new InvalidOperationException(System.Reflection.MethodBase.GetCurrentMethod().Name + " can not parse invalid script");
            if (counter.CounterScript.GetNumStacks() > 1) throw new InvalidOperationException(System.Reflection.MethodBase.GetCurrentMethod().Name + " can not process more than one stack");

            //Note: because we know that there can only ever be one stack, we access the first stack only explictly
            AltCounterParserInfo result = new AltCounterParserInfo();

            var operands = counter.CounterScript.GetAllStacks()[0].GetOperandsByType(CounterScriptOperand.OP.L);

            foreach (var item in operands)
            {
                // Each operand index is used directly as an index into CountLines, so indices must
                // refer to existing lines or this throws.
                result.LineList.Add(model.CountLines[item.OperandIndex]);
            }

            result.CounterName = counter.CounterName;

            return result;
        }
    }

    internal class BasicCounterParserInfo
    {
        internal string CounterName { get; set; }
        internal int LineNumber { get; set; }
    }
}
