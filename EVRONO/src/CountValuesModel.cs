using System;
using System.Collections.Generic;
using System.Linq;
using CommsModel;
using DorlaTia.BlackfinCore;

namespace EVRONO
{
    /// <summary>
    /// The live counts of the master unit, one per register in the order the unit reports them.
    /// System counts are the unit's own; user counts are the system counts less the offset taken
    /// when the user last reset them, so a user reset needs no write to the unit.
    /// </summary>
    internal sealed class CountValuesModel
    {
        /// <summary>
        /// How long the unit has to confirm a reset of its counts, in ms.
        /// </summary>
        private const int ResetCountsTimeout = 10000;

        /// <summary>
        /// The master unit whose counts are read.
        /// </summary>
        private readonly CommsObjectState master;

        /// <summary>
        /// The system counts at the last user reset, by register.
        /// </summary>
        private List<long> userCountsOffset = new List<long>();

        /// <summary>
        /// Initializes a new instance of the CountValuesModel class: listens to the master's counts
        /// and has the master stream them.
        /// </summary>
        /// <param name="master">The master unit</param>
        internal CountValuesModel(CommsObjectState master)
        {
            this.master = master;
            this.SystemCounts = new List<long>();
            this.UserCounts = new List<long>();
            this.master.CurrentCountsDataEvent += this.CurrentCountsReceived;
            this.master.CoreVbf.ToggleStream(Commands.PEOPLE_COUNTER, true);
        }

        /// <summary>
        /// Handler for new count values.
        /// </summary>
        /// <param name="sender">The model whose counts changed</param>
        internal delegate void CountLineValuesUpdated(CountValuesModel sender);

        /// <summary>
        /// Raised whenever the counts change.
        /// </summary>
        internal event CountLineValuesUpdated CountLineValuesUpdatedEvent;

        /// <summary>
        /// Gets the unit's counts.
        /// </summary>
        internal List<long> SystemCounts { get; private set; }

        /// <summary>
        /// Gets the counts since the user last reset them.
        /// </summary>
        internal List<long> UserCounts { get; private set; }

        /// <summary>
        /// Stops listening to the master's counts.
        /// </summary>
        internal void Cleanup()
        {
            this.master.CurrentCountsDataEvent -= this.CurrentCountsReceived;
        }

        /// <summary>
        /// Sets the user counts back to zero by taking the current system counts as their offset.
        /// </summary>
        internal void ResetUserCountsOffset()
        {
            this.userCountsOffset = new List<long>(this.SystemCounts);
            this.UpdateUserCounts();
        }

        /// <summary>
        /// Asks the master to reset its counts. The handler gets true once the unit confirms; the
        /// user counts then restart from zero as well.
        /// </summary>
        /// <param name="handler">Called with whether the reset succeeded</param>
        internal void ResetSystemCounts(Action<bool> handler)
        {
            var args = new PeopleCounterCommands.PeopleCounterPacketEventArgs();
            PeopleCounterCommands.PeopleCounterPacketEventArgs.ReplyHandler replyHandler = null;
            replyHandler = (result, replyArgs) =>
            {
                replyArgs.ReplyHandlerEvent -= replyHandler;
                bool pass = result == PacketEventArgs.Result.SUCCEEDED;
                if (pass)
                {
                    this.userCountsOffset = new List<long>();
                }

                handler(pass);
            };

            args.ReplyHandlerEvent += replyHandler;
            this.master.CoreVbf.PeopleCounterCommands.WriteResetStreamCountsAsync(ResetCountsTimeout, args);
        }

        /// <summary>
        /// Takes in the counts the master streams.
        /// </summary>
        /// <param name="e">The counts</param>
        private void CurrentCountsReceived(CommsObjectState.CurrentCountsDataEventArgs e)
        {
            this.SystemCounts = e.Counts.Select(c => (long)c).ToList();
            this.UpdateUserCounts();
        }

        /// <summary>
        /// Works out the user counts from the system counts and raises the update.
        /// </summary>
        private void UpdateUserCounts()
        {
            this.UserCounts = this.SystemCounts.Select((count, i) => count - (i < this.userCountsOffset.Count ? this.userCountsOffset[i] : 0)).ToList();
            if (this.CountLineValuesUpdatedEvent != null)
            {
                this.CountLineValuesUpdatedEvent(this);
            }
        }
    }
}
