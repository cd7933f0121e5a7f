namespace CommsModel
{
  /// <summary>
  /// Helper class to pass a cancellation signal to a CommsTaskQueue
  /// </summary>
  internal sealed class CommsTaskQueueCancellationToken
  {
    /// <summary>
    /// Cancel sets Canceled before raising the event, so handlers that read the flag see true.
    /// </summary>
    internal delegate void CanceledDelegate(string reason);
    internal event CanceledDelegate CanceledEvent;

    internal bool Canceled { get; private set; }

    /// <summary>
    /// Constructor
    /// </summary>
    internal CommsTaskQueueCancellationToken()
    {
      this.Canceled = false;
    }

    /// <summary>
    /// Cancel the queue
    /// </summary>
    /// <param name="reason"></param>
    internal void Cancel(string reason)
    {
      // Cancel can be called more than once, and each call raises the event again with its reason.
      this.Canceled = true;
      if (CanceledEvent != null)
      {
        CanceledEvent(reason);
      }
    }
  }
}
