using System;
using System.Threading;

namespace CommsModel
{
    internal sealed partial class CommsManager
    {
        // Create a timer to send pings across the network, and see if the network is still 'working':
        private Timer checkUnitPresentTimer;

        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread; it reads CommsObjects, which throws
        /// once the manager has shut down.
        /// </summary>
        private void CheckUnitsPresentTimerCallback(Object state)
        {
            // If we haven't had any update for 20 seconds, it's likely dead.
            foreach (var commsObject in this.CommsObjects)
            {
                // MinValue means no time was ever recorded, so such units are skipped; one unit
                // silent for over 20 seconds is enough to stop the timer and rediscover.
                if (commsObject.LastPingResponseTime < System.DateTime.UtcNow.AddSeconds(-20)
                    && commsObject.LastPingResponseTime != System.DateTime.MinValue)
                {
                    // Disable timer if we have a disconnection occurred.
                    checkUnitPresentTimer.Change(System.Threading.Timeout.Infinite, Timeout.Infinite);
                    // The timer is not restarted here; StartUnitCheckTimer has to be called again
                    // after rediscovery.
                    m_connectionPoint.RediscoverUnits();
                    if (RediscoverOccuredEvent != null)
                    {
                        RediscoverOccuredEvent();
                    }
                    return;
                }
            }
            // Otherwise, broadcast another ping
            BroadcastPing();
        }
    }
}
