using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CommsModel;
using DorlaTia.BlackfinCore;
using UniversalModel;

namespace CommsModel.Tests
{
    /// <summary>
    /// Drives the validation state machines on the user interface thread as the program's wizard
    /// (MainWizardViewModel) does, and records each step as "PASS step" or "FAIL step result".
    /// </summary>
    internal static class Wizard
    {
        /// <summary>
        /// Network validation with a NetworkLayerModel built as the program builds it: a passed
        /// step continues, a CHECK_IDS failure continues (to SET_IDS); it stops once stopAt has
        /// passed or at any other failure.
        /// </summary>
        internal static List<string> ValidateNetwork(UnitLink comms, out NetworkLayerModel model,
            NetworkLayerModel.ValidationState stopAt = NetworkLayerModel.ValidationState.CREATE_GROUPINGS)
        {
            var steps = new List<string>();
            NetworkLayerModel created = null;
            comms.Wait<bool>(done =>
            {
                created = new NetworkLayerModel(comms.Comms, new TopologyBasedGroupingAlgorithm());
                created.AsyncOp = AsyncOperationManager.CreateOperation(null);
                created.ValidationStepPassed = state => Guard(steps, done, () =>
                {
                    steps.Add("PASS " + state);
                    if (state == stopAt)
                    {
                        done(true);
                    }
                    else
                    {
                        created.ContinueValidateNetworkLayer();
                    }
                });
                created.ValidationStepFailed = (state, result, errors) => Guard(steps, done, () =>
                {
                    steps.Add("FAIL " + state + " " + result);
                    if (state == NetworkLayerModel.ValidationState.CHECK_IDS)
                    {
                        created.ContinueValidateNetworkLayer();
                    }
                    else
                    {
                        done(false);
                    }
                });
                created.ValidationPausedEvent = () => steps.Add("PAUSED");
                created.ValidationResumedEvent = () => steps.Add("RESUMED");
                created.ValidationResetEvent = onlyTools => steps.Add("RESET");
                created.StartValidateNetworkLayer();
            });
            model = created;
            return steps;
        }

        /// <summary>
        /// A people counter layer's validation: a passed step continues up to
        /// SET_DIAGNOSTICS_STREAMING; a VALIDATE_POSITION failure is answered with SetUnitPositions
        /// (when positions are given), as the configuration wizard does, and a first failure to
        /// write them with Retry (ContinueValidateAlgorithmLayer); another failure stops. Each
        /// step is shown to seen (when given) before it is answered.
        /// </summary>
        internal static List<string> ValidateLayer(UnitLink comms, PeopleCounterAlgorithmLayer layer,
            Dictionary<CommsObjectState, Tuple<short, short, short>> positions = null, Action<string> seen = null)
        {
            var steps = new List<string>();
            comms.Wait<bool>(done =>
            {
                layer.ValidationStepPassed = state => Guard(steps, done, () =>
                {
                    steps.Add("PASS " + state);
                    seen?.Invoke(steps.Last());
                    if (state == PeopleCounterAlgorithmLayer.ValidationState.SET_DIAGNOSTICS_STREAMING)
                    {
                        done(true);
                    }
                    else
                    {
                        layer.ContinueValidateAlgorithmLayer();
                    }
                });
                layer.ValidationStepFailed = (state, result, errors) => Guard(steps, done, () =>
                {
                    steps.Add("FAIL " + state + " " + result);
                    seen?.Invoke(steps.Last());
                    if (state == PeopleCounterAlgorithmLayer.ValidationState.VALIDATE_POSITION && positions != null)
                    {
                        layer.SetUnitPositions(positions);
                    }
                    else if (state == PeopleCounterAlgorithmLayer.ValidationState.CONFIGURE_POSITION && steps.Count(s => s.StartsWith("FAIL CONFIGURE_POSITION")) == 1)
                    {
                        layer.ContinueValidateAlgorithmLayer();
                    }
                    else
                    {
                        done(false);
                    }
                });
                layer.ValidationPaused = () => steps.Add("PAUSED");
                layer.ValidationResumed = () => steps.Add("RESUMED");
                layer.ValidationReset = onlyTools => steps.Add("RESET");
                layer.StartValidateAlgorithmLayer();
            });
            return steps;
        }

        /// <summary>A validated network of the units and its people counter layer.</summary>
        internal static PeopleCounterAlgorithmLayer ValidatedLayer(UnitLink comms, out NetworkLayerModel model)
        {
            List<string> steps = ValidateNetwork(comms, out model);
            if (!steps.Contains("PASS CREATE_GROUPINGS") || !(model.AllAlgorithms[0] is PeopleCounterAlgorithmLayer))
            {
                throw new InvalidOperationException("network validation: " + string.Join(", ", steps));
            }
            var layer = (PeopleCounterAlgorithmLayer)model.AllAlgorithms[0];
            steps = ValidateLayer(comms, layer);
            if (!steps.Contains("PASS SET_DIAGNOSTICS_STREAMING"))
            {
                throw new InvalidOperationException("layer validation: " + string.Join(", ", steps));
            }
            return layer;
        }

        /// <summary>
        /// The unit's settings table as the program reads it after an external change: a fresh
        /// CommsObjectState on the unit's VirtualBlackfin filled by GetAllFlashCommsTask.
        /// </summary>
        internal static IList<BlackfinFlashEntry> ReadSettingsTable(UnitLink comms, CommsObjectState unit)
        {
            var fresh = new CommsObjectState(unit.CoreVbf);
            var queue = new PerCommsObjectCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();
            queue.AddTask(new GetAllFlashCommsTask());
            CommsTaskResult result = comms.Wait<CommsTaskResult>(done =>
                comms.Comms.ExecuteCommsTaskQueue(queue, new List<CommsObjectState> { fresh }, (r, errors) => done(r)));
            if (result != CommsTaskResult.PASS)
            {
                throw new InvalidOperationException("reading the settings table: " + result);
            }
            return fresh.FlashEntries;
        }

        /// <summary>Starts a write on the user interface thread and waits for its handler.</summary>
        internal static CommsTaskResult Write(UnitLink comms, Action<Action<CommsTaskResult>> write)
        {
            return comms.Wait<CommsTaskResult>(done => write(done));
        }

        private static void Guard(List<string> steps, Action<bool> done, Action step)
        {
            try
            {
                step();
            }
            catch (Exception e)
            {
                steps.Add("EXCEPTION " + e);
                done(false);
            }
        }
    }
}
