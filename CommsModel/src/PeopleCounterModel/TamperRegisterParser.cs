using System;
using System.Collections.Generic;
using System.Reflection;

namespace PeopleCounterModel
{
    /// <summary>
    /// Data structure populated by the tampter register parser.  Really just a bag of data.
    /// </summary>
    internal class TamperRegisterParserInfo
    {
        /// <summary>
        /// Return the counter name for the basic counter.
        /// </summary>
        internal String CounterName
        {
            get;
            set;
        }
    }

    /// <summary>
    /// This class is used to interpret a tamper register used by the DVS-300.
    /// This register is looking at active tampering.
    /// Uses the A operand.
    /// </summary>
    internal static class TamperRegisterParser
    {
        /// <summary>
        /// Returns null when there is no free disabled counter; otherwise it sets that counter up
        /// as a tamper register.
        /// </summary>
        internal static IndividualCounterModel CreateTamperRegister(CountersModel counterModel, TamperRegisterParserInfo parserInfo)
        {
            // Check that the parameters are intact
            if (counterModel == null)
            {
                throw new ArgumentNullException("counterModel", MethodBase.GetCurrentMethod().Name + " counterModel can not be null");
            }
            if (parserInfo == null)
            {
                throw new ArgumentNullException("parserInfo", MethodBase.GetCurrentMethod().Name + " parserInfo can not be null");
            }
            if (String.IsNullOrEmpty(parserInfo.CounterName))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " parserInfo.CounterName can not be null or empty");
            }
            if (String.IsNullOrWhiteSpace(parserInfo.CounterName))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " parserInfo.CounterName can not be null or whitespace");
            }

            // Check that we have a free counter (indicating unused)
            IndividualCounterModel availableCounter = counterModel.GetFreeDisabledCounter();
            if (availableCounter != null)
            {
                ModifyTamperRegister(counterModel, availableCounter, parserInfo);
                return availableCounter;
            }
            else
            {
                return null;
            }
        }

        internal static void ModifyTamperRegister(CountersModel model, IndividualCounterModel counterToModify, TamperRegisterParserInfo info)
        {
            // Check that the parameters are intact
            if (counterToModify == null)
            {
                throw new ArgumentNullException("counterToModify", MethodBase.GetCurrentMethod().Name + " counterToModify can not be null");
            }
            if (info == null)
            {
                throw new ArgumentNullException("parserInfo", MethodBase.GetCurrentMethod().Name + " info can not be null");
            }
            if (String.IsNullOrEmpty(info.CounterName))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " info.CounterName can not be null or empty");
            }
            if (String.IsNullOrWhiteSpace(info.CounterName))
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " info.CounterName can not be null or whitespace");
            }

            // We know we're going to remove this counter, so see
            // how many persistant state operators it takes up
            int numOperatorsForCounterToModify = counterToModify.CounterScript.TotalPersistantStateOperatorCount();

            // Create the new script
            CounterScriptStack script = new CounterScriptStack();
            // The script is the single A operand and holds no persistent operators, so the check
            // below can fail only when the model is already at its limit.
            script.PushOperand(new CounterScriptOperand { OperandType = CounterScriptOperand.OP.A });

            // Check that we don't exceed the persistent state machine operatore limits
            if ((model.GetTotalPersistantOperators() - numOperatorsForCounterToModify) + script.TotalPersistantStateOperatorCount() < 64)
            {
                counterToModify.CounterType = AvailableCounterTypes.TAMPER;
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
        /// Only the counter name is returned, and the script must be valid and hold no more than
        /// one stack.
        /// </summary>
        internal static TamperRegisterParserInfo ExtractTamperRegisterInformation(IndividualCounterModel tamperRegister)
        {
            // Check that the parameters are intact
            if (tamperRegister == null)
            {
                throw new ArgumentNullException("basicCounter", MethodBase.GetCurrentMethod().Name + " tamperRegister can not be null");
            }
            if (tamperRegister.CounterScript == null)
            {
                throw new NullReferenceException(MethodBase.GetCurrentMethod().Name + " counter script can not be null");
            }
            if (tamperRegister.CounterType != AvailableCounterTypes.TAMPER)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " not a tamper register");
            }
            if (!tamperRegister.CounterScript.CheckScriptModel())
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " can not parse invalid script");
            }
            if (tamperRegister.CounterScript.GetNumStacks() > 1)
            {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " can not process more than one stack");
            }
            // The A operands are looked up, but nothing returned depends on them.
            List<CounterScriptOperand> tamperOperands = tamperRegister.CounterScript.GetAllStacks()[0].GetOperandsByType(CounterScriptOperand.OP.A);
            
            TamperRegisterParserInfo info = new TamperRegisterParserInfo { CounterName = tamperRegister.CounterName };

            return info;
        }
    }
}
