/*
 * Tests that each listed task, run against the silenced unit 2, ends FAIL with its own time-out
 * text instead of waiting forever. Every task is given the short time-out, and ExecuteSilenced
 * makes the unit answer again afterwards.
 */
using System.Collections.Generic;
using Xunit;

namespace CommsModel.Tests
{
    /// <summary>
    /// A unit that does not answer: each job's task ends FAIL with its own time-out error, not a hang.
    /// </summary>
    [Collection("units")]
    public sealed class SilentUnitTests
    {
        private readonly UnitLink link;

        public SilentUnitTests(UnitLink link)
        {
            this.link = link;
        }

        [Fact]
        public void EachJobsTaskFailsWithItsTimeOut()
        {
            // Each task is paired with the only error text its outcome may hold.
            var tasks = new Dictionary<ICommsTask, string>
            {
                { new GetFlashCommsTask(new ushort[] { 3 }), "Get flash task timed out" },
                { new GetBuildVersionCommsTask(), "Get Build task timed out" },
                { new GetUnitTimeCommsTask(), "Get time task timed out" },
                { new GetErrorStateCommsTask(), "Get error state task timed out" },
                { new GetCountLogIndicesCommsTask(), "Get count log indices timed out" },
                { new FlashLEDsCommsTask(true), "flash LEDs task timed out" },
                { new GetColdfireSettings(), "Get coldfire settings task timed out" },
            };
            foreach (KeyValuePair<ICommsTask, string> task in tasks)
            {
                // ShortTimeOut is 300, so each task gives up quickly.
                task.Key.TimeOut = UnitLink.ShortTimeOut;

                QueueOutcome outcome = this.link.ExecuteSilenced(this.link[2], task.Key);

                Assert.Equal(CommsTaskResult.FAIL, outcome.Result);
                // The outcome must hold exactly one error text across all units.
                Assert.Equal(new[] { task.Value }, outcome.ErrorTexts);
            }
        }
    }
}
