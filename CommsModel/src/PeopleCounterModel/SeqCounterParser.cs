using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PeopleCounterModel
{
    /// <summary>
    /// Data structure used by the SeqCounterParser.  A bag of data.
    /// </summary>
    internal class SeqCounterParserInfo
    {
        internal String CounterName
        {
            get;
            set;
        }

        internal List<IndividualCountLineModel> LineList
        {
            get;
            set;
        }

        internal SeqCounterParserInfo()
        {
            LineList = new List<IndividualCountLineModel>();
            CounterName = String.Empty;
        }
    }

    /// <summary>
    /// This is used to interpret the common sequential counter from DVS-300.
    /// Sequential counter is a single script that changes based on a sequence of lines.
    /// First and second lines are connected together with the THEN logic operator, all following lines are
    /// connected to the previous using the THEN logic operator as well.  When finishing the script
    /// it is multiplied by the GATE operator.
    /// </summary>
    internal static class SeqCounterParser
    {
        /// <summary>
        /// Returns null, changing nothing, when the model has no free disabled counter. Otherwise
        /// it can throw from ModifySeqCounter after the free counter has already been taken.
        /// </summary>
        internal static IndividualCounterModel CreateSeqCounter(CountersModel model, SeqCounterParserInfo info)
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
            // A sequence needs at least two lines, because the first THEN joins LineList[0] and
            // LineList[1].
            if (info.LineList.Count < 2)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " must be at least two lines");
            }

            // Check that we have a free counter (indicating unused)
            IndividualCounterModel availableCounter = model.GetFreeDisabledCounter();
            if (availableCounter != null)
            {
                ModifySeqCounter(model, availableCounter, info);
                return availableCounter;
            }
            else
            {
                return null;
            }
        }

        internal static void ModifySeqCounter(CountersModel model, IndividualCounterModel counterToModify, SeqCounterParserInfo info)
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
            if (info.LineList.Count < 2)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " must be at least two lines");
            }

            // We know we're going to remove this counter, so see
            // how many persistant state operators it takes up
            int numOperatorsForCounterToModify = counterToModify.CounterScript.TotalPersistantStateOperatorCount();

            // Create the new script
            // Uses a sequential union
            CounterScriptStack script = new CounterScriptStack();
            // Builds L a,L b,THEN,L c,THEN,...,G,INT_MUL. Three lines give 3 THEN operators toward
            // the limit.
            script.PushOperand(new CounterScriptOperand { OperandType = CounterScriptOperand.OP.L, OperandIndex = info.LineList[0].Index });
            script.PushOperand(new CounterScriptOperand { OperandType = CounterScriptOperand.OP.L, OperandIndex = info.LineList[1].Index });
            script.PushOperator(new CounterScriptOperator { Operator = CounterScriptOperatorType.OP_THEN });

            for (int i = 2; i < info.LineList.Count; i++)
            {
                script.PushOperand(new CounterScriptOperand { OperandType = CounterScriptOperand.OP.L, OperandIndex = info.LineList[i].Index });
                script.PushOperator(new CounterScriptOperator { Operator = CounterScriptOperatorType.OP_THEN });
            }
            // Multiple all by gate line
            script.PushOperand(new CounterScriptOperand { OperandType = CounterScriptOperand.OP.G });
            script.PushOperator(new CounterScriptOperator { Operator = CounterScriptOperatorType.OP_INT_MUL });

            // Check that we don't exceed the persistent state machine operatore limits
            if ((model.GetTotalPersistantOperators() - numOperatorsForCounterToModify) + script.TotalPersistantStateOperatorCount() < 64)
            {
                counterToModify.CounterType = AvailableCounterTypes.SEQUENTIAL;
                counterToModify.CounterName = info.CounterName;
                counterToModify.CounterScript.ResetScriptModel();
                counterToModify.CounterScript.AddCounterScriptStack(script);
                return;
            }
            else
            {
                throw new InvalidScriptStackException("Modifying script will exceed persistant state operators");
            }
        }

        /// <summary>
        /// Rebuilds the line list from the script's L operands in script order, looking each index
        /// up in model.CountLines; the gate operand is not returned.
        /// </summary>
        internal static SeqCounterParserInfo ExtractSeqCounterInformation(CountLinesModel model, IndividualCounterModel counter)
        {
            // Check that the parameters are intact
            if (model == null)
            {
                throw new ArgumentNullException("model", MethodBase.GetCurrentMethod().Name + " model can not be null");
            }
            if (counter == null)
            {
                throw new ArgumentNullException("counter", MethodBase.GetCurrentMethod().Name + " counter can not be null");
            }
            if (counter.CounterScript == null)
            {
                throw new NullReferenceException(MethodBase.GetCurrentMethod().Name + " counter script can not be null");
            }
            if (counter.CounterType != AvailableCounterTypes.SEQUENTIAL)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " not a sequential line counter");
            }
            if (!counter.CounterScript.CheckScriptModel())
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " can not parse invalid script");
            }
            if (counter.CounterScript.GetNumStacks() > 1)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " can not process more than one stack");
            }

            SeqCounterParserInfo info = new SeqCounterParserInfo();

            // GetOperandsByType returns script order, so the lines come back in the order the
            // sequence was built.
            List<CounterScriptOperand> lineArgumentList = counter.CounterScript.GetAllStacks()[0].GetOperandsByType(CounterScriptOperand.OP.L);
            foreach (CounterScriptOperand lineArgument in lineArgumentList)
            {
                info.LineList.Add(model.CountLines[lineArgument.OperandIndex]);
            }

            info.CounterName = counter.CounterName;

            return info;
        }
    }
}
