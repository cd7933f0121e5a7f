using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using DorlaTia.BlackfinCore;
using static DorlaTia.BlackfinCore.WorldInfoCommands;

namespace Pritara.ApiExtensions {
	/// <summary>
	/// Model for monitoring path map data on a master/node network.
	/// </summary>
	internal class PathMapModel : PathMapDataSource {
		#region API REFERENCES
		/// <summary>
		/// Minimum firmware version required for access to pathmap data.
		/// </summary>
		public const ushort MinimumFirmwareRevision = 349;
		#endregion

		#region CONSTANTS
		/// <summary>
		/// Default polling interval, in milliseconds.
		/// </summary>
		private const int DefaultPollingIntervalMS = 5000;
		#endregion

		#region FIELDS
		/// <summary>
		/// Dispatch timer used to poll devices for path map data.
		/// </summary>
		private DispatcherTimer pollTimer;

		/// <summary>
		/// Flag to indicate whether a pathmap data request is in progress.
		/// </summary>
		private bool requestInProgress;
		#endregion

		#region LIFECYCLE
		/// <summary>
		/// Constructor that initializes the model.
		/// </summary>
		/// <param name="master">The virtual device for the master in a master/node network.</param>
		/// <param name="nodes">The master's nodes, including the master itself.</param>
		internal PathMapModel(VirtualBlackfin master, IEnumerable<VirtualBlackfin> nodes) {
			this.Master = master;
			this.Nodes = nodes;
		}
		#endregion

		#region INTERFACE
		/// <summary>
		/// Property to enable/disable continuous, asynchronous polling for path map data;
		/// provided for API programmer convenience.
		/// </summary>
		public bool PollingEnabled {
			get {
				// False if poll timer has not been started or has been stopped.
				return null != pollTimer && pollTimer.IsEnabled;
			}

			set {
				// Automatically setup polling logic if it has not already been done.
				if (value) {
					// The timer is created only once; enabling it again reuses it along with its
					// current interval.
					if (null == pollTimer) {
						SetupPolling();
					}

					pollTimer.Start();
				} else {
					if (null != pollTimer) {
						pollTimer.Stop();
					}
				}
			}
		}

		/// <summary>
		/// Property to allow read/write access to the polling interval for API programmer convenience.
		/// 
		/// A default of 5 seconds should be adequate for most uses of this API.
		/// Setting a shorter interval may not provide useful or timely information, since this API
		/// is based on asynchronous, focussed polling that occurs on the dispatch thread.
		/// </summary>
		public TimeSpan PollingInterval {
			get {
				// Setting or reading the interval before polling has been enabled once fails,
				// because the timer only exists after SetupPolling has run.
				return pollTimer.Interval;
			}

			set {
				pollTimer.Interval = value;
			}
		}
		#endregion

		#region IMPLEMENTATION: Properties
		/// <summary>
		/// Representation of the master in the master/node network.
		/// </summary>
		internal VirtualBlackfin Master { get; private set; }

		/// <summary>
		/// Master's nodes (including the master itself).
		/// </summary>
		internal IEnumerable<VirtualBlackfin> Nodes { get; private set; }
		#endregion

		#region IMPLEMENTATION: Reset pathmap counters
		/// <summary>
		/// Utility method for zeroing all path map counters on all devices in the master/node network.
		/// </summary>
		/// <param name="resultHandler">Delegate encapsulating mechanism for receiving reply
		/// from devices for result and feedback, because reset may not be instantaneous
		/// and must therefore be handled asynchronously.</param>
		internal void ResetPathMaps(Action<bool> resultHandler) {

			// Create a response handler that unregisters itself and reports the result.
			WorldInfoPacketEventArgs.ReplyHandler responseHandler = null;
			// The handler removes itself when it runs, so each reset reports exactly one result.
			responseHandler = (result, replyArgs) => {
				replyArgs.ReplyHandlerEvent -= responseHandler;

				if (null != resultHandler) {
					resultHandler(result == PacketEventArgs.Result.SUCCESS);
				}
			};

			// Register the response handler.
			WorldInfoPacketEventArgs args = new WorldInfoPacketEventArgs();
			args.ReplyHandlerEvent += responseHandler;

			// Timeout is 10000 ms. A null resultHandler still sends the reset; only the report is
			// skipped.
			Master.WorldInfoCommands.WriteWorldInfoResetAsync(10000, args); // 10s.
		}
		#endregion

		#region IMPLEMENTATION: Establishment of Polling
		/// <summary>
		/// Private method for setting up polling.
		/// </summary>
		private void SetupPolling() {
			// Capture the dispatcher for this thread, if there is one.
			Dispatcher disp = Dispatcher.FromThread(Thread.CurrentThread);
			// If the calling thread has no dispatcher, a background thread running its own
			// dispatcher is started, and this thread blocks until that dispatcher exists.
			if (null == disp) {
				// No dispatcher for this thread; start a background thread that runs one.
				AutoResetEvent wait = new AutoResetEvent(false);
				Thread dispatcherThread = new Thread(() => {
					disp = Dispatcher.CurrentDispatcher;
					wait.Set();
					Dispatcher.Run();
				});
				dispatcherThread.IsBackground = true;
				dispatcherThread.Start();

				// Wait for the dispatcher to be created.
				wait.WaitOne();
			}
			
			// Establish the polling timer. Use the captured dispatcher if it is available, or the current one if it isn't.
			if (null != disp) {
				pollTimer = new DispatcherTimer(DispatcherPriority.Background, disp);
			} else {
				// With no dispatcher found, the timer is bound to the dispatcher of the current
				// thread.
				pollTimer = new DispatcherTimer();
			}

			// Register the polling action and set the polling interval.
			pollTimer.Tick += PollingTick;
			// The default is 5000 ms, which is 5 seconds.
			this.PollingInterval = TimeSpan.FromMilliseconds(DefaultPollingIntervalMS);
		}

		/// <summary>
		/// Method to handle the polling tick.
		/// This starts the request for pathmap data.
		/// </summary>
		private void PollingTick(object sender, EventArgs args) {
			// Ticks and replies can overlap, so the flag is checked and set under one lock; a tick
			// that finds a chain of requests still running is dropped rather than starting a
			// second chain on the same dataset.
			lock (this) {
				// Do not allow more than one request to be in progress at a time.
				if (requestInProgress) {
					return;
				}
				requestInProgress = true;
			}
			
			// Update the whole system with each polling tick, starting with the master.
			PathMapDataSet dataset = new PathMapDataSet();
			dataset.GotInitZones = false;
			// Each tick builds a new dataset and always starts at the master with a Full map
			// request.
			RequestPathMapData(this.Master.CanID, dataset, RTCCMapType.Full);
		}

		/// <summary>
		/// Method to initiate a series of requests to obtain pathmap data.
		/// </summary>
		/// <param name="canID">Node ID of the node to which we are forming a request.</param>
		/// <param name="dataset">Container for data while the requests are in progress.</param>
		/// <param name="type">Type of map to be requested.</param>
		private void RequestPathMapData(byte canID, PathMapDataSet dataset, RTCCMapType type) {
			// Stop pathmap polling if the master firmware is too old.
			if (Master.Firmware.Revision < MinimumFirmwareRevision) {
				// Polling stops and the flag is cleared before the throw, so later ticks do not
				// fail again and a later re-enable can start a fresh chain.
				pollTimer.Stop();
				requestInProgress = false;
				throw new InvalidOperationException("Cannot request pathmap data from a master with firmware older than " + MinimumFirmwareRevision);
			}

			WorldInfoPacketEventArgs args = new WorldInfoPacketEventArgs();
			args.ReplyHandlerEvent += GotPathmapData;
			args.UserState = dataset;

			// The reply arrives through GotPathmapData. The dataset travels in UserState so that
			// each step of the chain adds to the same set. The timeout is 10000 ms.
			Master.WorldInfoCommands.WriteWorldInfoPathMapAsync(type, canID, 10000, args); // 10s.
		}
		#endregion

		#region IMPLEMENTATION: Pathmap data response handlers
		/// <summary>
		/// Delegate to handle requests for pathmap data (sequential).
		/// </summary>
		/// <param name="args">Event arguments for the Blackfin command, including property for pathmap returned by the command.</param>
		private void GotPathmapData(PacketEventArgs.Result result, WorldInfoPacketEventArgs args) {

			// Ignore replies that arrive after polling has been stopped.
			if ((null == args) || !pollTimer.IsEnabled) {
				lock (this) {
					requestInProgress = false;
				}
				return;
			}
			// The handler is removed from these args only after the check above, so a reply that
			// arrives while polling is off keeps its handler.
			args.ReplyHandlerEvent -= GotPathmapData;

			PathMapDataSet dataset = args.UserState as PathMapDataSet;

			// If we failed to get path map data, proceeding with the request would only result in further failure.
			if (result != PacketEventArgs.Result.SUCCESS) {
				// A failed reply ends the whole chain; whatever was gathered is dropped and
				// nothing is passed to listeners. Clearing the flag lets the next tick start again
				// from the master.
				lock (this) {
					requestInProgress = false;
				}
				return;
			}

			// Save the content of this path map response to the composite data set.
			byte pathmapId = args.PathMap.ID;
			// Each node is asked twice in turn: first the Full map, which creates its entry here,
			// then the Init map, whose reply only fills in the init fields of that same entry.
			if (!dataset.GotInitZones) {
				// Save the data so far, then request the init zones for the same node.
				dataset.Pathmaps.Add(pathmapId, args.PathMap);
				dataset.GotInitZones = true;
				RequestPathMapData(pathmapId, dataset, RTCCMapType.Init);
				return;
			} else {
				// Incorporate the new values into the record.
				PathMapData contribution = dataset.Pathmaps[pathmapId];
				contribution.InitNMap = args.PathMap.InitNMap;
				contribution.InitNFmax = args.PathMap.InitNFmax;
			}

			// Find the next node ID so that we know where to ask for zone info.
			// The nodes collection includes the master as the first entry.
			byte nextCanID = Nodes.Count() > 0 ? Nodes.First().CanID : (byte)0xFF;
			// The order of Nodes sets the order of polling; the node after the one that just
			// answered is asked next, and after the last node the chain ends. 0xFF marks the end
			// of the chain, so a node with that CAN ID would never be polled.
			for (int i = 0; i < Nodes.Count(); i++) {
				if (Nodes.ElementAt(i).CanID == pathmapId) {
					nextCanID = ((i < Nodes.Count() - 1) ? (Nodes.ElementAt(i + 1).CanID) : (byte)0xFF);
					break;
				}
			}

			// Go get the current map for the next node if there is one.
			if (0xFF != nextCanID) {
				dataset.GotInitZones = false;
				RequestPathMapData(nextCanID, dataset, RTCCMapType.Full);
				return;
			}

			// If not, deliver the composite data set.
			GotPathmapDataSet(dataset);
		}

		/// <summary>
		/// Method to handle final processing after the requests complete.
		/// </summary>
		/// <param name="dataset">The composite path map data set.</param>
		private void GotPathmapDataSet(PathMapDataSet dataset) {
			// The processor method takes a list; listify our resulting dictionary.
			var pathmapList = new List<PathMapData>();
			// Items are taken in the dictionary's enumeration order.
			foreach (KeyValuePair<byte, PathMapData> kvp in dataset.Pathmaps) {
				pathmapList.Add(kvp.Value);
			}
			
			// This will notify the client.
			this.ProcessPathMapData(pathmapList);

			// The flag is cleared only after listeners have been notified, so a tick that comes
			// during notification is dropped.
			lock (this) {
				requestInProgress = false;
			}
		}
		#endregion

		#region IMPLEMENTATION: Nested classes
		/// <summary>
		/// Private container for path map data.
		/// </summary>
		private class PathMapDataSet {
			/// <summary>
			/// Collection of path map data from each device, keyed by device CAN ID.
			/// </summary>
			public Dictionary<byte, PathMapData> Pathmaps { get; private set; }

			/// <summary>
			/// Flag indicating whether we got the init zones yet for these pathmaps.
			/// </summary>
			public bool GotInitZones { get; set; }

			/// <summary>
			/// Default constructor, used to initialize internal collection.
			/// </summary>
			public PathMapDataSet() {
				this.Pathmaps = new Dictionary<byte, PathMapData>();
				GotInitZones = false;
			}
		}
		#endregion
	}
}
