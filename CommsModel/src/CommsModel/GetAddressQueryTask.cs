/*
 * Queries a device's count log for the address entries of one log type within an index range, then
 * keeps the first and last entries returned on the task itself so the caller can read them after a
 * pass. A reply that succeeds but carries no entry list is reported as a failure.
 */
namespace CommsModel
{
	using System;
	using GeneralMessage = DorlaTia.BlackfinCore.CountLogCommands.GeneralLogAddressPacketEventArgs;
	using DorlaTia.BlackfinCore;
	using static DorlaTia.BlackfinCore.CountLogCommands;
	using System.Linq;

	// Comms task used to execute a APP_LOG2_ADDRESS_QUERY command
	internal sealed class GetAddressQueryTask : ICommsTask
	{
		// Value to query index start for log - internal member storage
		private GeneralLogType logType;
		private uint startIndex;
		/// <summary>
		/// Defaults of 0 and uint.MaxValue ask for the whole index range of the log.
		/// </summary>
		private uint endIndex = uint.MaxValue;

		public GetAddressQueryTask(GeneralLogType logType, uint startIndex = 0, uint endIndex = uint.MaxValue)
		{
			this.TimeOut = 10000;
			this.logType = logType;
			this.startIndex = startIndex;
			this.endIndex = endIndex;
		}

		public int TimeOut { get; set; }

		/// <summary>
		/// Set only after a successful reply with an entry list; an empty list leaves both
		/// properties at their type's default value.
		/// </summary>
		public AddressEntry FirstEntry { get; set; }

		public AddressEntry LastEntry { get; set; }

		public void ExecuteTask(CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler, CommsTaskQueueCancellationToken cancelToken)
		{
			var results = new GeneralMessage();
			GeneralMessage.ReplyHandler reply = null;
			CommsTaskQueueCancellationToken.CanceledDelegate cancelHandler = null;
			reply = (PacketEventArgs.Result result, GeneralMessage resultArgs) =>
			{
				results.ReplyHandlerEvent -= reply;
				cancelToken.CanceledEvent -= cancelHandler;

				switch (result)
				{
					case PacketEventArgs.Result.SUCCEEDED:
						// A null entry list counts as failure even though the transfer succeeded;
						// an empty list still passes.
						if (resultArgs.AddressInfo.Entries != null)
						{
							FirstEntry = resultArgs.AddressInfo.Entries.FirstOrDefault();
							LastEntry = resultArgs.AddressInfo.Entries.LastOrDefault();
							handler(CommsTaskResult.PASS, new StandardCommsTaskResultPayload());
						}
						else
						{
							handler(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Get address query task request failed" });
						}
						break;
					case PacketEventArgs.Result.CANCELLED:
						handler(CommsTaskResult.CANCELED, new StandardCommsTaskResultPayload() { Cancelled = true, InfoString = "Get address query task cancelled" });
						break;
					case PacketEventArgs.Result.TIMED_OUT:
						handler(CommsTaskResult.FAIL, new StandardCommsTaskResultPayload() { Error = true, InfoString = "Get address query task timed out" });
						break;
				}
			};

			cancelHandler = (string reason) =>
			{
				cancelToken.CanceledEvent -= cancelHandler;
				results.Cancel();
			};

			cancelToken.CanceledEvent += cancelHandler;
			results.ReplyHandlerEvent += reply;
			// The stored log type, index range and TimeOut are all passed unchanged to the address
			// query.
			commsObject.CoreVbf.CountLogCommands.WriteAppLog2AddressQuery(logType, startIndex, endIndex, TimeOut, results);
		}
	}
}
